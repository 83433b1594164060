/*
 * Runs an MPFS image generator either as a window or from the command line. With no arguments it
 * opens Form1; otherwise the last three arguments are the source directory, project directory and
 * output file, and every earlier argument is an option that sets the target format, image version,
 * reserve size or one of two file-type lists. Main passes these settings to Generate, which checks
 * the directories, configures an MPFSGen, writes the image and returns a Progress.State that Main
 * turns into exit code 0 or 1. Errors are reported in message boxes, not on the console.
 */
namespace MPFSv2
{
using System;
using System.IO;
using System.Windows.Forms;

internal static class Program
{
    const string ConsoleErrorTitle = "MPFS2 Console Error";

    /// <summary>
    /// Shown when there are one or two arguments, when a reserve value does not parse, or when a
    /// value-taking option reaches into the last three arguments.
    /// </summary>
    const string UsageText =
        "Usage: MPFS2 [options] <SourceDir> <ProjectDir> <OutputFile>\n" +
        "    /BIN\t\t(/b)\t: Output a BIN image (Default)\n" +
        "    /C18\t\t(/c)\t: Output a C18 image\n" +
        "    /ASM30\t(/s)\t: Output an ASM30 image\n" +
        "    /C32\t\t(/x)\t: Output a C32 image\n" +
        "    /classic\t\t(/1)\t: MPFSClassic format\n" +
        "    /mpfs2\t\t(/2)\t: MPFS2 format (Default)\n" +
        "    /reserve #\t(/r #)\t: EEPROM reserved space for Classic BINs (Default 64)\n" +
        "    /html \"...\"\t(/h)\t: File types to be parsed as HTML (\"*.bib, *.inc\")\n" +
        "    /xgzip \"...\"\t(/z)\t: File types to be excluded from GZIP (\"*.bib, *.inc\")\n" +
        "\n" +
        "SourceDir, ProjectDir, and OutputFile are required and should be enclosed in quotes.\n" +
        "OutputFile is placed relative to ProjectDir and *CANNOT* be a full path name.";

    /// <summary>
    /// MessageBox.Show blocks, so a command-line run waits until the box is dismissed.
    /// </summary>
    static void ShowError(string message)
    {
        MessageBox.Show(message, ConsoleErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// TrimEnd strips all trailing separators and one is added back, so "C:\web" and "C:\web\\"
    /// both become "C:\web\".
    /// </summary>
    static string FullDir(string dir)
    {
        return Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
    }

    /// <summary>
    /// Windows Forms requires a single-threaded apartment on the UI thread.
    /// </summary>
    [STAThread]
    static int Main(string[] args)
    {
        int argCount = args.Length;
        // The GUI path always returns 0, whatever happens in the form.
        if (argCount == 0)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
            return 0;
        }

        if (argCount < 3)
        {
            ShowError(UsageText);
            return 1;
        }

        // Positional arguments are taken from the end, so any number of options can come first;
        // for "/c src proj out.c", sourceDir is "src".
        string sourceDir = args[argCount - 3];
        string projectDir = args[argCount - 2];
        string outputFile = args[argCount - 1];

        MPFSTarget target = MPFSTarget.BIN;
        MPFSVer version = MPFSVer.MPFS2;
        // -1 means not given, so Generate can use 64 for Classic BIN images.
        int reserve = -1;
        string htmlTypes = "*.htm, *.html, *.xml, *.cgi";
        string noGzipTypes = "*.bib, *.inc";

        for (int i = 0; i < args.Length - 3; i++)
        {
            // Lower-casing makes options case-insensitive, and a later option overrides an earlier
            // one, so "/c /x" gives C32.
            string option = args[i].ToLower();
            switch (option)
            {
                case "/bin":
                case "/b":
                    target = MPFSTarget.BIN;
                    break;
                case "/c18":
                case "/c":
                    target = MPFSTarget.C18;
                    break;
                case "/asm30":
                case "/s":
                    target = MPFSTarget.ASM30;
                    break;
                case "/c32":
                case "/x":
                    target = MPFSTarget.C32;
                    break;
                case "/classic":
                case "/1":
                    version = MPFSVer.Classic;
                    break;
                case "/mpfs2":
                case "/2":
                    version = MPFSVer.MPFS2;
                    break;
                case "/reserve":
                case "/r":
                    // Options that take a value consume the next argument, which must come before
                    // the positional arguments.
                    i++;
                    // A non-numeric value ends the run with the usage text and exit code 1.
                    if (!int.TryParse(args[i], out reserve))
                    {
                        ShowError(UsageText);
                        return 1;
                    }
                    break;
                case "/html":
                case "/h":
                    i++;
                    htmlTypes = args[i];
                    break;
                case "/xgzip":
                case "/z":
                    i++;
                    noGzipTypes = args[i];
                    break;
                // An extra positional argument also lands here, because everything before the last
                // three is read as an option.
                default:
                    ShowError("The command-line option \"" + option + "\" was not recognized.");
                    return 1;
            }
            // A value-taking option placed last has read a positional argument as its value.
            if (i >= argCount - 3)
            {
                ShowError(UsageText);
                return 1;
            }
        }

        // The log is discarded here.
        return Generate(sourceDir, projectDir, outputFile, target, version, reserve, htmlTypes,
            noGzipTypes, out _) == Progress.State.COMPLETE ? 0 : 1;
    }

    // The checks and the generation steps that the console and Form1 both run: the image is
    // written into projectDir, and for MPFS2 the HTTPPrint files when the variables changed.
    internal static Progress.State Generate(string sourceDir, string projectDir, string outputFile,
        MPFSTarget target, MPFSVer version, int reserve, string htmlTypes, string noGzipTypes,
        out string log)
    {
        log = "";
        // Each failed check returns CANCEL before anything is written.
        if (!Directory.Exists(sourceDir))
        {
            ShowError("The specified source directory does not exist:\n" + sourceDir);
            return Progress.State.CANCEL;
        }
        if (!Directory.Exists(projectDir))
        {
            ShowError("The specified project directory does not exist:\n" + projectDir);
            return Progress.State.CANCEL;
        }
        // Full paths, each ending in a separator, so a sibling such as "webproject" beside "web"
        // is not taken for a folder inside it.
        if (FullDir(projectDir).StartsWith(FullDir(sourceDir), StringComparison.Ordinal))
        {
            ShowError("The project directory is located in the source directory.  The generator \n" +
                "cannot run if the image is to be output in the source directory.  Please \n" +
                "select thebase project directory before continuing.");
            return Progress.State.CANCEL;
        }

        // Reserved space only applies to classic BIN images
        if (version == MPFSVer.Classic && target == MPFSTarget.BIN)
        {
            // Classic BIN with no /reserve gets 64, while an explicit "/r 0" stays 0.
            if (reserve < 0)
                reserve = 64;
        }
        else
        {
            // Every other combination ignores any /reserve value.
            reserve = 0;
        }

        // Settings go in this order: reserve and extension lists, then the source tree, then, for
        // MPFS2 only, the previous HTTPPrint.idx from the project directory, all before getMPFS
        // builds the image.
        MPFSGen generator = new MPFSGen(version, target);
        generator.reservedSpace = reserve;
        generator.addExtHTML(htmlTypes);
        generator.addExtNoGZIP(noGzipTypes);
        generator.addDirectory(sourceDir, "", version == MPFSVer.MPFS2);
        if (version == MPFSVer.MPFS2)
            generator.readHTTPIdx(projectDir + "\\HTTPPrint.idx");

        byte[] image = generator.getMPFS();
        // The output name is joined to projectDir with a backslash, and FileMode.Create replaces
        // any existing file.
        BinaryWriter writer = new BinaryWriter(new FileStream(projectDir + "\\" + outputFile, FileMode.Create));
        writer.Write(image);
        writer.Flush();
        writer.Close();

        // Both HTTPPrint files are rewritten only when varsChanged reports a change after the
        // image is built; otherwise they are left as they were.
        if (version == MPFSVer.MPFS2 && generator.varsChanged())
        {
            generator.writeHTTPPrint(projectDir + "\\HTTPPrint.h");
            generator.writeHTTPIdx(projectDir + "\\HTTPPrint.idx");
        }

        // The log is filled only on COMPLETE and stays empty on CANCEL.
        log = generator.getLog();
        return Progress.State.COMPLETE;
    }
}
}
