/*
 * Builds a five-file site under a unique temporary root, runs the console entry point on it, and
 * reads values back from the MPFS2 image. The readers decode little-endian integers and locate
 * entries by the table layout: an 8-byte header, 2-byte hashes, then 22-byte entries.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

// A folder of pages and a project folder beside it, and what the tests read back from an image.
public class Site
{
    public readonly string Root = Path.Combine(Path.GetTempPath(), "mpfs2-" + Guid.NewGuid().ToString("N"));
    public string Web { get { return Path.Combine(Root, "web"); } }
    public string Project;

    /// <summary>
    /// Mixes plain, argument, empty and include variables, a repeat of ~hello~, and tilde pairs
    /// with spaces that are not variables.
    /// </summary>
    public const string Page = "<p>~hello~ ~led(1,2)~ ~~ ~inc:header.inc~ ~ 5 ~not valid~ ~hello~</p>";

    public Site()
    {
        Project = Path.Combine(Root, "project");
        Directory.CreateDirectory(Path.Combine(Web, "sub"));
        Directory.CreateDirectory(Project);
        Write("index.htm", Page);
        Write("header.inc", "Header ~version~");
        // 200 copies of one line give a file that compresses well.
        Write("style.css", new StringBuilder().Insert(0, "body { color: red; }\n", 200).ToString());
        File.WriteAllBytes(Path.Combine(Web, "dev.bib"), new byte[] { 0x42, 0x03, 0x04, 0x43 });
        Write("sub/page.htm", "<p>sub page</p>");
    }

    public void Write(string name, string text)
    {
        File.WriteAllText(Path.Combine(Web, name), text);
    }

    public int Run(params string[] options)
    {
        string[] args = new string[options.Length + 3];
        options.CopyTo(args, 0);
        args[options.Length] = Web;
        args[options.Length + 1] = Project;
        // Options come first, then the source folder, project folder and output name in the last
        // three places.
        args[options.Length + 2] = "image";
        // Calls the program's entry point directly and casts its result to the exit code.
        return (int)typeof(MPFSv2.Program).Assembly.EntryPoint.Invoke(null, new object[] { args });
    }

    public byte[] Image { get { return File.ReadAllBytes(Path.Combine(Project, "image")); } }
    public string Text(string name) { return File.ReadAllText(Path.Combine(Project, name)); }

    public static uint Read(byte[] b, int at, int count)
    {
        uint v = 0;
        for (int i = count - 1; i >= 0; i--)
            v = (v << 8) | b[at + i];
        return v;
    }

    // The v2 FAT's entry for file i: its name, data, and flags.
    public static string Name(byte[] img, int i)
    {
        int at = (int)Read(img, FileEntry(img, i), 4);
        // The name runs from its string address to the next zero byte.
        return Encoding.ASCII.GetString(img, at, Array.IndexOf(img, (byte)0, at) - at);
    }
    public static byte[] Data(byte[] img, int i)
    {
        int e = FileEntry(img, i);
        byte[] data = new byte[Read(img, e + 8, 4)];
        Array.Copy(img, (int)Read(img, e + 4, 4), data, 0, data.Length);
        return data;
    }
    public static uint Flags(byte[] img, int i) { return Read(img, FileEntry(img, i) + 20, 2); }
    public static int Count(byte[] img) { return (int)Read(img, 6, 2); }
    /// <summary>
    /// Entry i starts after the 8-byte header and 2 bytes of hash per file. With 6 files, entry 1
    /// starts at 8 + 12 + 22 = 42.
    /// </summary>
    static int FileEntry(byte[] img, int i) { return 8 + Count(img) * 2 + i * 22; }

    /// <summary>
    /// Returns the first record with the name, so a page is found before the index record that
    /// follows it under the same name.
    /// </summary>
    public static int Find(byte[] img, string name)
    {
        for (int i = 0; i < Count(img); i++)
            if (Name(img, i) == name)
                return i;
        throw new Xunit.Sdk.XunitException(name + " is not in the image");
    }
}
