using System;

/// <summary>
/// Image format: v1 is the Classic format, v2 the MPFS2 format. The console's names are the same
/// values.
/// </summary>
public enum MPFSVer
{
    v1,
    v2,
    Classic = v1,
    MPFS2 = v2
}

/// <summary>
/// Output type: CCS is the binary image, the console's BIN.
/// </summary>
public enum MPFSTarget
{
    CCS,
    C18,
    ASM30,
    C32,
    BIN = CCS
}

/// <summary>
/// Width in bytes of an address in the image.
/// </summary>
public enum MPFSAddressing
{
    HDD = 4
}

/// <summary>
/// One file of the image: its stored name and data, and where both are placed.
/// </summary>
public class MPFSFileRecord
{
    public String fileName;
    public byte[] data;
    public int locData;
    public int locStr;
    public bool hasIndex;
    public bool isIndex;
    public bool isGZIPable;
    public bool isZipped;
    public DateTime fileDate;
}
