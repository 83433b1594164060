/*
 * Runs the console entry point through Site against a fresh temporary site and decodes what it
 * writes: MPFS2 and Classic images, the HTTPPrint files, and C18, C32 and ASM30 sources. xUnit
 * builds a new instance for each test, so each test gets its own Site, and Dispose deletes its
 * root folder afterwards. Image checks use Site's readers, which assume the MPFS2 table layout
 * with 4-byte addresses.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

public class ConsoleTests : IDisposable
{
    readonly Site site = new Site();

    public void Dispose()
    {
        Directory.Delete(site.Root, true);
    }

    [Fact]
    public void Mpfs2BinImageHoldsEveryFileWithItsIndex()
    {
        Assert.Equal(0, site.Run());
        byte[] img = site.Image;

        Assert.Equal("MPFS\u0002\u0001", Encoding.ASCII.GetString(img, 0, 6));
        // Five site files plus one index record. Among the default HTML types only index.htm holds
        // variables; sub/page.htm has none, and header.inc is not an HTML type.
        Assert.Equal(6, Site.Count(img));
        for (int i = 0; i < Site.Count(img); i++)
        {
            int hash = 0;
            foreach (byte b in Encoding.ASCII.GetBytes(Site.Name(img, i)))
                hash = ((hash + b) << 1) & 0xFFFF;
            Assert.Equal((uint)hash, Site.Read(img, 8 + i * 2, 2));
        }

        int css = Site.Find(img, "style.css");
        // Flag 1 is GZIP alone, and the decompressed text must equal the source.
        Assert.Equal(1u, Site.Flags(img, css));
        using (StreamReader gz = new StreamReader(new GZipStream(new MemoryStream(Site.Data(img, css)), CompressionMode.Decompress)))
            Assert.Equal(File.ReadAllText(Path.Combine(site.Web, "style.css")), gz.ReadToEnd());
        Assert.Equal(new byte[] { 0x42, 0x03, 0x04, 0x43 }, Site.Data(img, Site.Find(img, "dev.bib")));
        Assert.Equal("<p>sub page</p>", Encoding.ASCII.GetString(Site.Data(img, Site.Find(img, "sub/page.htm"))));

        int page = Site.Find(img, "index.htm");
        Assert.Equal(2u, Site.Flags(img, page));
        Assert.Equal(Site.Page, Encoding.ASCII.GetString(Site.Data(img, page)));
        DateTime written = File.GetLastWriteTimeUtc(Path.Combine(site.Web, "index.htm"));
        // The time stamp sits 12 bytes into the entry, after two 4-byte addresses and the length.
        Assert.Equal((uint)(written - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds,
            Site.Read(img, 8 + Site.Count(img) * 2 + page * 22 + 12, 4));

        // The index follows its page: each variable's '~' offset and ID; other tildes are text.
        Assert.Equal("index.htm", Site.Name(img, page + 1));
        Assert.Equal(0u, Site.Flags(img, page + 1));
        byte[] index = Site.Data(img, page + 1);
        // Offsets count characters of Page. "<p>" puts the first '~' at 3, "~hello~ " adds 8 to
        // reach 11, "~led(1,2)~ " adds 11 to reach 22, and "~~ " adds 3 to reach 25. The repeated
        // ~hello~ reuses ID 0.
        int[] offsets = { 3, 11, 22, 25, Site.Page.LastIndexOf("~hello~") };
        int[] ids = { 0, 1, 2, 3, 0 };
        Assert.Equal(offsets.Length * 8, index.Length);
        for (int v = 0; v < offsets.Length; v++)
        {
            Assert.Equal((uint)offsets[v], Site.Read(index, v * 8, 4));
            Assert.Equal((uint)ids[v], Site.Read(index, v * 8 + 4, 4));
        }
    }

    [Fact]
    public void HttpPrintFilesChangeOnlyWithTheVariables()
    {
        site.Run();
        // Names are listed by ID and joined with '|': hello, led(1,2), the empty name of ~~, and
        // the include.
        Assert.Equal("hello|led(1,2)||inc:header.inc", site.Text("HTTPPrint.idx"));
        DateTime old = new DateTime(2000, 1, 1);
        foreach (string name in new[] { "HTTPPrint.h", "HTTPPrint.idx" })
            File.SetLastWriteTime(Path.Combine(site.Project, name), old);

        // A run with unchanged variables leaves HTTPPrint.h's write time at the old value.
        site.Run();
        Assert.Equal(old, File.GetLastWriteTime(Path.Combine(site.Project, "HTTPPrint.h")));

        site.Write("index.htm", Site.Page.Replace("~led(1,2)~", ""));
        site.Run();
        // The removed variable keeps its ID 1 slot with a leading '~', so later IDs stay where
        // they were.
        Assert.Equal("hello|~led(1,2)||inc:header.inc", site.Text("HTTPPrint.idx"));
        string header = site.Text("HTTPPrint.h");
        Assert.DoesNotContain("HTTPPrint_led", header);
        // ID 2, the empty name, maps to HTTPPrint_(), and ID 3 maps to an include of header.inc.
        Assert.Contains("case 0x00000002:\r\n\t\t\tHTTPPrint_();", header);
        Assert.Contains("case 0x00000003:\r\n\t\t\tHTTPIncFile((ROM BYTE*)\"header.inc\");", header);
    }

    [Theory]
    [InlineData("/c18")]
    [InlineData("/c32")]
    [InlineData("/asm30")]
    public void SourceOutputsHoldTheBinImage(string option)
    {
        // A fixed seed gives the same 2000 bytes on every run and a larger image.
        byte[] noise = new byte[2000];
        new Random(1).NextBytes(noise);
        File.WriteAllBytes(Path.Combine(site.Web, "noise.bib"), noise);
        site.Run();
        // The BIN image is read now because the next run writes its source text to the same output
        // name.
        byte[] bin = site.Image;

        site.Run(option);
        string text = site.Text("image");
        // Only lowercase two-digit hex values are taken, in text order.
        MatchCollection hex = Regex.Matches(text, "0x([0-9a-f]{2})");
        // C sources end their last array with a filler 0x00.
        int count = option == "/asm30" ? hex.Count : hex.Count - 1;
        byte[] bytes = new byte[count];
        for (int i = 0; i < count; i++)
            bytes[i] = Convert.ToByte(hex[i].Groups[1].Value, 16);
        Assert.Equal(bin, bytes);
        // C18 splits the data into arrays of 1024 bytes.
        Assert.Equal(option == "/c18", text.Contains("ROM BYTE MPFS_000004[] ="));
    }

    [Fact]
    public void ClassicBinShiftsAddressesByTheReserve()
    {
        Assert.Equal(0, site.Run("/classic", "/bin", "/reserve", "32"));
        byte[] img = site.Image;
        string names = "";
        int at = 0;
        // Classic table records are 17 bytes: a flag byte, a 4-byte data address and a
        // 12-character space-padded name. Flag 0 is a file and 4 ends the table.
        for (; img[at] == 0; at += 17)
        {
            string name = Encoding.ASCII.GetString(img, at + 5, 12).TrimEnd();
            names += name + ",";
            // Addresses are shifted by the 32-byte reserve, so subtracting it gives the position
            // in the image file.
            int data = (int)Site.Read(img, at + 1, 4) - 32;
            // DEV.BIB is expected in a six-byte stored form rather than its raw four bytes. Other
            // files must match their source, found by lowercasing the stored name.
            byte[] expected = name == "DEV.BIB" ? new byte[] { 0x42, 0x03, 0x03, 0x03, 0x04, 0x43 }
                : File.ReadAllBytes(Path.Combine(site.Web, name.ToLower()));
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], img[data + i]);
            // Each file's data is followed by 0x04 and four 0xFF bytes.
            Assert.Equal(new byte[] { 4, 0xFF, 0xFF, 0xFF, 0xFF }, new ArraySegment<byte>(img, data + expected.Length, 5));
        }
        Assert.Equal(4, img[at]);
        Assert.Equal("END OF FAT", Encoding.ASCII.GetString(img, at + 5, 12).TrimEnd());
        // The trailing comma makes Split yield one extra empty entry, so this counts four names,
        // and the subfolder's page is left out.
        Assert.Equal(4, names.Split(',').Length - 1);
        Assert.DoesNotContain("PAGE.HTM", names);
    }

    [Theory]
    [InlineData("/c18", "\\{ 0x00, (MPFS_[0-9a-f]{4})", "static ROM unsigned char (MPFS_[0-9a-f]{4})\\[\\]")]
    [InlineData("/asm30", "paddr\\(_(MPFS_[0-9a-f]{4})\\)", "\r\n_(MPFS_[0-9a-f]{4}):")]
    public void ClassicSourceArraysMatchTheirFatNames(string option, string reference, string definition)
    {
        // Past file 4096 the names' first hex digit is in use.
        for (int i = 4; i < 4100; i++)
            site.Write("f" + i + ".txt", "x");
        Assert.Equal(0, site.Run("/classic", option));
        string text = site.Text("image");
        string[] refs = Names(text, reference);
        Assert.Equal(4100, refs.Length);
        // Comparing the sorted lists checks that each name referenced in the table has a
        // definition with the same name.
        Assert.Equal(refs, Names(text, definition));
    }

    static string[] Names(string text, string pattern)
    {
        // Group 1 of each match is collected and sorted, so comparisons ignore order but keep
        // duplicates.
        MatchCollection found = Regex.Matches(text, pattern);
        string[] names = new string[found.Count];
        for (int i = 0; i < names.Length; i++)
            names[i] = found[i].Groups[1].Value;
        Array.Sort(names);
        return names;
    }

    [Fact]
    public void SiblingProjectFolderWhoseNameStartsWithTheSourceIsAccepted()
    {
        // This project path begins with the source path as a string but lies beside it, not inside
        // it.
        site.Project = site.Web + "project";
        Directory.CreateDirectory(site.Project);
        Assert.Equal(0, site.Run());
        Assert.Equal("MPFS", Encoding.ASCII.GetString(site.Image, 0, 4));
    }

    [Fact]
    public void HtmlAndNoGzipListsAreOptions()
    {
        // The given lists replace the defaults: header.inc becomes an indexed page, index.htm gets
        // no index, and style.css is no longer zipped.
        site.Run("/html", "*.inc", "/xgzip", "*.css");
        byte[] img = site.Image;
        int inc = Site.Find(img, "header.inc");
        Assert.Equal(2u, Site.Flags(img, inc));
        Assert.Equal("header.inc", Site.Name(img, inc + 1));
        Assert.Equal(0u, Site.Flags(img, Site.Find(img, "index.htm")));
        Assert.Equal(0u, Site.Flags(img, Site.Find(img, "style.css")));
        // Only header.inc's ~version~ is left to list.
        Assert.Equal("version", site.Text("HTTPPrint.idx"));
    }
}
