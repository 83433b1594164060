/*
 * Drives the window in-process by filling the three path boxes and clicking Generate. It checks
 * the state label and log, then the image header, the six records and HTTPPrint.h, and finally
 * deletes the site folder.
 */
using System.IO;
using System.Text;
using MPFSv2;
using Xunit;

public class WindowTests
{
    [Fact]
    public void GenerateWritesTheImageAndShowsTheLog()
    {
        Site site = new Site();
        using (Form1 form = new Form1())
        {
            form.Show();
            form.txtSource.Text = site.Web;
            form.txtProject.Text = site.Project;
            form.txtOutput.Text = "image";
            form.btnGenerate.PerformClick();

            Assert.Equal("State: COMPLETE", form.lblState.Text);
            Assert.Contains("bytes generated", form.txtLog.Text);
        }
        byte[] img = site.Image;
        Assert.Equal("MPFS", Encoding.ASCII.GetString(img, 0, 4));
        Assert.Equal(6, Site.Count(img));
        Assert.True(File.Exists(Path.Combine(site.Project, "HTTPPrint.h")));
        Directory.Delete(site.Root, true);
    }
}
