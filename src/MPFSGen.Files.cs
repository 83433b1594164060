/*
 * Gathers site files into records, gives each HTML-type page with variables an index record, and
 * writes the MPFS2 file allocation table. addFile appends one record per file to the shared files
 * array. buildVariableIndex then rebuilds that array so each such page is directly followed by an
 * index record with the same name. getFATv2BIN serializes whatever files holds when it is called:
 * a header, a name-hash table and one fixed-size entry per record, reading locStr and locData,
 * which must already be set.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

public partial class MPFSGen
{
    // A dynamic variable: ~name~, ~name(arg,arg)~, ~inc:file~, or ~~ for a literal '~'.
    private static readonly Regex varPattern =
        new Regex("~(inc:[^~\\s]+|[A-Za-z0-9_]+(\\([A-Za-z0-9_,]*\\))?|)~");

    /// <summary>
    /// Always returns 1. The stored name is baseDir followed by the file's bare name, so baseDir
    /// must carry any folder prefix and its separator.
    /// </summary>
    public int addFile(String fileName, String baseDir)
    {
        FileInfo fi = new FileInfo(fileName);
        MPFSFileRecord file = new MPFSFileRecord();
        file.fileName = baseDir + fi.Name;
        file.data = parseFile(fileName);
        // Extensions are compared lowercase with their dot, so ".BIB" is looked up as ".bib".
        file.isGZIPable = Array.IndexOf(extNoGZIP, fi.Extension.ToLower()) < 0;
        file.fileDate = fi.LastWriteTimeUtc;

        // Growing by one copies the array on each call and keeps records in the order they were
        // added.
        Array.Resize(ref files, files.Length + 1);
        files[files.Length - 1] = file;
        log += "    " + file.fileName + "\r\n";
        return 1;
    }

    private void buildVariableIndex()
    {
        // Latin-1 maps each byte to one character, so match offsets are byte offsets.
        Encoding latin1 = Encoding.GetEncoding(28591);
        // Every record is copied over in order, and an indexed page's index record is placed right
        // after it, so a page at position k has its index at k + 1.
        MPFSFileRecord[] indexed = new MPFSFileRecord[0];

        for (int i = 0; i < files.Length; i++)
        {
            Array.Resize(ref indexed, indexed.Length + 1);
            indexed[indexed.Length - 1] = files[i];
            if (Array.IndexOf(extHTML, Path.GetExtension(files[i].fileName).ToLower()) < 0)
                continue;

            // Matches run left to right without overlapping. "~~" matches with an empty name,
            // while "~ 5 ~" and "~not valid~" do not match because of their spaces.
            MatchCollection found = varPattern.Matches(latin1.GetString(files[i].data));
            if (found.Count == 0)
                continue;

            // 8 bytes a variable: the offset of its opening '~', then its ID.
            byte[] index = new byte[found.Count * 8];
            for (int j = 0; j < found.Count; j++)
            {
                getBytes(found[j].Index, 4).CopyTo(index, j * 8);
                // Group 1 is the text between the tildes, empty for ~~. The tests show that a
                // repeated name gets the ID it was first given.
                getBytes(addToVarIndex(found[j].Groups[1].Value), 4).CopyTo(index, j * 8 + 4);
            }
            files[i].hasIndex = true;
            log += "    indexed:\t" + found.Count + " variables\t" + files[i].fileName + "\r\n";

            // The index record copies the page's name and date but not its flags, so it is neither
            // marked as indexed nor as zipped.
            MPFSFileRecord idx = new MPFSFileRecord();
            idx.fileName = files[i].fileName;
            idx.data = index;
            idx.isIndex = true;
            idx.fileDate = files[i].fileDate;
            Array.Resize(ref indexed, indexed.Length + 1);
            indexed[indexed.Length - 1] = idx;
        }

        files = indexed;
    }

    /// <summary>
    /// An 8-byte header, a 2-byte hash per record, then per record two addresses, length, time
    /// stamp, four zero bytes and flags. With 4-byte addresses that is 24 bytes a file, so 6 files
    /// give 6 * 24 + 8 = 152 bytes.
    /// </summary>
    private byte[] getFATv2BIN()
    {
        ASCIIEncoding ascii = new ASCIIEncoding();
        DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // The size that getMPFS counts as mpfsSize.
        byte[] fat = new byte[((int)addrMode + 8) * files.Length * 2 + 8];

        // Header: "MPFS", format version 2.1, the file count.
        ascii.GetBytes("MPFS").CopyTo(fat, 0);
        fat[4] = 2;
        fat[5] = 1;
        getBytes(files.Length, 2).CopyTo(fat, 6);

        int ptr = 8;
        for (int i = 0; i < files.Length; i++)
        {
            int hash = 0;
            foreach (byte b in ascii.GetBytes(files[i].fileName))
                hash = ((hash + b) << 1) & 0xFFFF;
            getBytes(hash, 2).CopyTo(fat, ptr);
            ptr += 2;
        }

        for (int i = 0; i < files.Length; i++)
        {
            getAddress(files[i].locStr).CopyTo(fat, ptr);
            ptr += (int)addrMode;
            getAddress(files[i].locData).CopyTo(fat, ptr);
            ptr += (int)addrMode;
            getBytes(files[i].data.Length, 4).CopyTo(fat, ptr);
            ptr += 4;
            // Seconds since the Unix epoch, with any fraction cut off by the int cast.
            getBytes((int)(files[i].fileDate - epoch).TotalSeconds, 4).CopyTo(fat, ptr);
            // 4 more zero bytes follow the time stamp.
            ptr += 8;
            // Bit 0 marks GZIP data and bit 1 a page with an index, so index records get 0.
            getBytes((files[i].isZipped ? 0x0001 : 0) | (files[i].hasIndex ? 0x0002 : 0), 2).CopyTo(fat, ptr);
            ptr += 2;
        }

        return fat;
    }
}
