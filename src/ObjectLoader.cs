using System.Runtime.InteropServices;

public struct PQMEETING_DATA
{
    public int boxSize;
    public int imageSize;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = UnmanagedType.Struct)]
    public PMBoundingBox[] bbox;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6220800)]
    public byte[] pmData;
}

public struct PMBoundingBox
{
    public int class_id;
    public float cx, cy, w, h;


    public float prob;
}
