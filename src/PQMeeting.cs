/*
 * Wraps a native detection library through one unmanaged buffer that has the size and layout of
 * PQMEETING_DATA. Init allocates the buffer and InitCamera calls PMInit and stores its status.
 * Each Process call passes the buffer to PMProcessT and, when that returns 0, copies it back into
 * the managed data struct. GetPhoneInfo and GetComputerInfo then read detection slots 0 and 1 of
 * that copy. Stop releases the library and frees the buffer, so Init must run again before the
 * next Process. Because every struct is sequential, field order and array sizes decide how the
 * buffer's bytes map onto managed fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using UnityEngine.Rendering;

[StructLayout(LayoutKind.Sequential)]
public struct PMPoint
{
    int x;
    float v;
    int c;
}

/// <summary>
/// Four native pointers kept as IntPtr; nothing here dereferences them, they only give the struct
/// its size and offsets.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct PMFrameInfo
{
    IntPtr rgba;
    IntPtr gray;
    IntPtr mask;
    IntPtr edge;
}

[StructLayout(LayoutKind.Sequential)]
public struct PMBoundingBox
{
    /// <summary>
    /// A class_id of -1 marks an empty slot: GetPhoneInfo and GetComputerInfo test for it and
    /// otherwise hand class_id out as the status value.
    /// </summary>
    public int class_id;
    public float prob;
    public float x;
    public float y;
    public float cx;
    public float cy;
    public float w;
    public float h;
}

[StructLayout(LayoutKind.Sequential)]
public struct PMDebugFrames
{
    public PMFrameInfo frame;
    public byte ok;
    IntPtr lastPointers;
    int numLastPointers;
}

[StructLayout(LayoutKind.Sequential)]
public struct PMCalibrationInfo
{
    IntPtr calibrationPointers;
    public int numCalibrationPointers;
}

[StructLayout(LayoutKind.Sequential)]
internal struct PMBoundingBoxWidthCached
{
    public int id;
    public float x;
    public float y;
    public float w;
    public float h;
    public int phone_status;
    private int m_intersetTimes;

    /// <summary>
    /// The setter clamps the value: anything above 5 stores 6 and anything below 0 stores -1, so 9
    /// becomes 6 and -3 becomes -1. A default struct still holds 0, because that path never runs
    /// the setter.
    /// </summary>
    public int intersetTimes { get { return m_intersetTimes; } set { if (value > 5) { m_intersetTimes = 6; } else if (value < 0) { m_intersetTimes = -1; } else { m_intersetTimes = value; } } }

}

[StructLayout(LayoutKind.Sequential)]
public struct PQMEETING_DATA
{
    public int frameId;
    public PMFrameInfo frame;
    public PMDebugFrames debug_frames;
    public PMCalibrationInfo calibration_info;

    // 顺序为 phone computer
    public PMBoundingBox bbox0;
    public PMBoundingBox bbox1;
    public PMBoundingBox bbox2;
    public PMBoundingBox bbox3;
    public PMBoundingBox bbox4;
    public PMBoundingBox bbox5;
    public PMBoundingBox bbox6;
    public PMBoundingBox bbox7;
    public PMBoundingBox bbox8;
    public PMBoundingBox bbox9;
    public PMBoundingBox bbox10;
    public PMBoundingBox bbox11;
    public PMBoundingBox bbox12;
    public PMBoundingBox bbox13;
    public PMBoundingBox bbox14;
    public PMBoundingBox bbox15;
    public PMBoundingBox bbox16;
    public PMBoundingBox bbox17;
    public PMBoundingBox bbox18;
    public PMBoundingBox bbox19;
    public PMBoundingBox bbox20;
    public PMBoundingBox bbox21;
    public PMBoundingBox bbox22;
    public PMBoundingBox bbox23;

    /// <summary>
    /// These two fields sit between the boxes and boxSize only to keep the layout. ByValArray
    /// SizeConst 5 makes PtrToStructure create a five-entry _bbox_cached array, which is read
    /// through getCachedBox.
    /// </summary>
    private IntPtr boxTable;
    [MarshalAs(UnmanagedType.ByValArray,SizeConst = 5)]
    private PMBoundingBoxWidthCached[] _bbox_cached;

    public int boxSize;
    public int imageSize;
    /// <summary>
    /// The 6220800 bytes are inlined in the struct, so Marshal.SizeOf in Init counts them and every
    /// successful Process copies all of them into a new array.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6220800)]
    public byte[] pmData;

    /// <summary>
    /// Returns a zeroed entry when the array is null or the index lies outside it. The array is
    /// null after new PQMEETING_DATA() in Init and stays null until the first successful Process.
    /// </summary>
    internal PMBoundingBoxWidthCached getCachedBox(int index)
    {
        if (_bbox_cached != null)
        {
            if (index >= 0 && index < _bbox_cached.Length)
            {
                return _bbox_cached[index];
            }
        }

        return new PMBoundingBoxWidthCached();
    }

    /// <summary>
    /// Builds a new 24-element array on every access, in field order, so bbox[0] is bbox0 and
    /// bbox[1] is bbox1. Each indexing call such as data.bbox[0] copies all 24 boxes.
    /// </summary>
    public PMBoundingBox[] bbox
    {
        get
        {
            List<PMBoundingBox> res = new List<PMBoundingBox>();
            res.Add(bbox0);
            res.Add(bbox1);
            res.Add(bbox2);
            res.Add(bbox3);
            res.Add(bbox4);
            res.Add(bbox5);
            res.Add(bbox6);
            res.Add(bbox7);
            res.Add(bbox8);
            res.Add(bbox9);
            res.Add(bbox10);
            res.Add(bbox11);
            res.Add(bbox12);
            res.Add(bbox13);
            res.Add(bbox14);
            res.Add(bbox15);
            res.Add(bbox16);
            res.Add(bbox17);
            res.Add(bbox18);
            res.Add(bbox19);
            res.Add(bbox20);
            res.Add(bbox21);
            res.Add(bbox22);
            res.Add(bbox23);


            return res.ToArray();
        }
    }
}

public class PQMeeting
{
    /// <summary>
    /// Every DllImport below uses this name, and the runtime resolves it to the platform's native
    /// library file.
    /// </summary>
    public const string dllName = "PQMeeting_1080";

    private static PQMeeting m_Instance = null;


    /// <summary>
    /// Created on first access and the same object is returned afterwards; the null check takes no
    /// lock.
    /// </summary>
    public static PQMeeting instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new PQMeeting();
            }

            return m_Instance;
        }
    }

    private PQMEETING_DATA data;
    private IntPtr dataPtr;
    private Thread processThread;
    private int objId;

    /// <summary>
    /// Increments before returning. After 100000 is returned, the next call reaches 100001, resets
    /// to 0 and returns 0, so results run 1..100000 and then restart at 0.
    /// </summary>
    private int getObjId
    {
        get
        {
            objId++;
            if (objId > 100000)
            {
                objId = 0;
            }

            return objId;
        }
    }

    /// <summary>
    /// Null until InitCamera got status 1, and again after Stop sets init to 0. The caller receives
    /// a copy of the struct, but its pmData array is the same object until the next successful
    /// Process replaces it.
    /// </summary>
    public PQMEETING_DATA? imageData
    {
        get
        {
            if (init_ok)
            {
                return data;
            }

            return null;
        }
    }

    public IntPtr getRawDataPtr
    {
        get
        {
            // Adds the fixed offset 0x502 to the buffer's start address; the offset is counted in
            // bytes.
            return new IntPtr(dataPtr.ToInt64() + 0x502);
        }
    }

    public int rawDataLength
    {
        // Fixed product 1280 * 720 * 3 = 2764800.
        get { return 1280 * 720 * 3; }
    }

    [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern int PMInit(float prob = 0.5f, float iou = 0.5f, float point_dis = 0.0f);

    /// <summary>
    /// Process passes only the buffer and the debug flag, so save and both reset flags stay at
    /// their default 0.
    /// </summary>
    [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern int PMProcessT(IntPtr data, int debug = 0, int save = 0, int reset_phone = 0, int reset_lap = 0);

    [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern int PMRelease();

    [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
    private static extern int PMCheckDevice();

    /// <summary>
    /// Holds -999 until InitCamera stores PMInit's result, and Stop sets it to 0. Only the value 1
    /// counts as initialised.
    /// </summary>
    private int init = -999;
    public int get_init_status { get { return init; } }

    public bool init_ok
    {
        get { return init == 1; }
    }

    /// <summary>
    /// Resets the managed copy and replaces the unmanaged buffer. The old buffer is freed first, so
    /// calling Init again does not leak it. The size includes the inline pmData bytes.
    /// </summary>
    public void Init()
    {
        data = new PQMEETING_DATA();

        if (dataPtr != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(dataPtr);
        }

        dataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(PQMEETING_DATA)));
    }

    public void InitCamera()
    {
        UnityEngine.Debug.Log("初始化PMInit");
        // Only a return value of 1 makes init_ok true; every other value, including 0, takes the
        // failure log branch.
        init = PMInit(0.5f, 0.5f, 0.0f);

        if (init_ok)
        {
            UnityEngine.Debug.Log("识别初始化成功");
        }
        else
        {
            UnityEngine.Debug.Log("初始化检测程序失败失败");
        }
    }

    public void Process(Action call, int debug = 0)
    {
        try
        {
            // dataPtr must already come from Init. A zero pointer after Stop is still passed to
            // the native side as it is.
            var outcome = PMProcessT(dataPtr, debug);

            // On a non-zero outcome, data keeps the previous frame's contents and the callback
            // below still runs.
            if (outcome == 0)
            {
                // PtrToStructure builds a new struct from the whole buffer, including a new pmData
                // array and a five-entry cached-box array.
                data = (PQMEETING_DATA)Marshal.PtrToStructure(dataPtr, typeof(PQMEETING_DATA));
            }

            if (call != null)
            {
                call();
            }
        }
        catch (Exception e)
        {
            // An exception from the native call, the copy or the callback is logged here and not
            // rethrown to the caller.
            UnityEngine.Debug.Log(e);
        }
    }


    /// <summary>
    /// 获得手机 检测对象信息
    /// </summary>
    /// <param name="pos">位置 注意这里是相对地址</param>
    /// <returns>对象ID</returns>
    public int GetPhoneInfo(out Vector2 pos, out int phoneStatus, int phoneId = -1)
    {
        int ret = -1;

        // Uses slot 0, the phone slot according to the field-order note. If class_id is -1, the
        // method returns -1 and zero outputs; otherwise it returns the fixed id 1000 and the box
        // centre.
        var bbox = data.bbox[0];
        if (bbox.class_id == -1)
        {
            ret = -1;
            phoneStatus = -1;
            pos = Vector2.zero;
        }
        else
        {
            phoneStatus = bbox.class_id;

            pos.x = bbox.cx;
            pos.y = bbox.cy;

            ret = 1000;
        }

        return ret;
    }

    /// <summary>
    /// 获得电脑 检测对象信息
    /// </summary>
    /// <param name="pos">位置 注意这里是相对地址</param>
    /// <param name="c_w">电脑检测宽度</param>
    /// <param name="c_h">电脑检测高度</param>
    /// <returns>对象ID</returns>
    public int GetComputerInfo(out Vector2 pos, out int computerStatus, out float c_w, out float c_h, int computerId = -1)
    {
        int ret = -1;

        computerStatus = -1;
        pos = Vector2.zero;
        c_w = c_h = 0.0f;

        // Uses slot 1, the computer slot. It returns the fixed id 2000 with the box centre, width
        // and height, or -1 with zero outputs when class_id is -1.
        var bbox = data.bbox[1];
        if (bbox.class_id == -1)
        {
            ret = -1;
            computerStatus = -1;
            pos = Vector2.zero;
            c_w = c_h = 0.0f;
        }
        else
        {
            ret = 2000;
            computerStatus = bbox.class_id;

            pos.x = bbox.cx;
            pos.y = bbox.cy;

            c_h = bbox.h;
            c_w = bbox.w;
        }

        return ret;
    }

    public int CheckDevice()
    {
        return PMCheckDevice();
    }

    public int Stop()
    {
        // Setting init to 0 makes init_ok false and imageData null before the library is released.
        init = 0;
        UnityEngine.Debug.Log("释放");
        PMRelease();
        processThread = null;
        if (dataPtr != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(dataPtr);
        }

        // Zeroing the pointer lets a later Init skip the free and allocate a new buffer.
        dataPtr = IntPtr.Zero;
        return 0;
    }
}
