using System.Runtime.CompilerServices;

// Native pjsua/pjmedia/pjlib structures, declared with only the members that this library reads or fills.

public unsafe struct pj_str_t
{
    public sbyte* ptr;
    public nint slen;
}

public struct pjsua_call_info
{
    public int id;
    public int acc_id;
    public pj_str_t call_id;
    public int state;
    public int last_status;
    public int media_status;
}

public unsafe struct pjmedia_aud_dev_info
{
    public fixed sbyte name[64];
    public uint input_count;
    public uint output_count;
}

public unsafe struct pjmedia_vid_dev_info
{
    public fixed sbyte name[64];
    public fixed sbyte driver[32];
    /// <summary>pjmedia_dir: 1 capture (encoding), 2 render (decoding), 3 both.</summary>
    public int dir;
    public uint fmt_cnt;
    public pjmedia_vid_dev_info_fmt fmt;
}

/// <summary>PJMEDIA_VID_DEV_INFO_FMT_CNT formats.</summary>
[InlineArray(128)]
public struct pjmedia_vid_dev_info_fmt
{
    private pjmedia_format _element0;
}

/// <summary>A format whose detail is the video one (det.vid).</summary>
public struct pjmedia_format
{
    public pjmedia_video_format_detail vid;
}

public struct pjmedia_video_format_detail
{
    public pjmedia_rect_size size;
    public pjmedia_ratio fps;
    public uint avg_bps;
    public uint max_bps;
}

public struct pjmedia_rect_size
{
    public uint w;
    public uint h;
}

public struct pjmedia_ratio
{
    public int num;
    public int denum;
}

internal struct pjmedia_tone_desc
{
    public short freq1;
    public short freq2;
    public short on_msec;
    public short off_msec;
    public short volume;
    public short flags;
}

internal struct pjsua_transport_config
{
    public uint port;
    public uint port_range;
}

/// <summary>
/// A thread registered with PJLIB: PJLIB keeps using the descriptor for as long as the thread calls
/// into it, so the node lives in native memory until the stack is destroyed.
/// </summary>
internal unsafe struct PjThreadInfo
{
    public fixed long desc[64];
    public void* thread;
    public PjThreadInfo* next;
}
