using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

/// <summary>
/// The native side of the library: its globals, the native calls it makes and the functions around them.
/// </summary>
internal partial class Module1 {
    internal static int g_parentWindowHandle;

    internal static int g_msgUp;

    internal static uint g_dwMouseHookThreadId;

    internal unsafe static void* g_hMouseHookThread;

    internal unsafe static void* g_hMouseHook;

    /// <summary>-1: no call.</summary>
    internal static int current_call = -1;

    /// <summary>-1: no preview window.</summary>
    internal static int preview_capture_dev_id = -1;

    internal static bool global_temporarilyUnavailable;

    [DllImport("kernel32.dll", EntryPoint = "CreateThread", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* CreateThread(void* lpThreadAttributes, ulong dwStackSize, delegate* unmanaged[Cdecl]<void*, uint> lpStartAddress, void* lpParameter, uint dwCreationFlags, uint* lpThreadId);

    [DllImport("kernel32.dll", EntryPoint = "CloseHandle", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int CloseHandle(void* hObject);

    [DllImport("user32.dll", EntryPoint = "SetWindowsHookExA", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* SetWindowsHookExA(int idHook, delegate* unmanaged[Cdecl]<int, ulong, long, long> lpfn, void* hmod, uint dwThreadId);

    [DllImport("user32.dll", EntryPoint = "CallNextHookEx", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static long CallNextHookEx(void* hhk, int nCode, ulong wParam, long lParam);

    [DllImport("user32.dll", EntryPoint = "UnhookWindowsHookEx", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int UnhookWindowsHookEx(void* hhk);

    [DllImport("user32.dll", EntryPoint = "GetMessageA", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int GetMessageA(void* lpMsg, void* hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

    [DllImport("user32.dll", EntryPoint = "PostMessageA", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int PostMessageA(void* hWnd, uint Msg, ulong wParam, long lParam);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int pjsua_create();

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int pjsua_init(void* ua_cfg, void* log_cfg, void* media_cfg);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int pjsua_destroy();

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int pjsua_transport_create(int type, pjsua_transport_config* cfg, int* p_id);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int pjsua_transport_close(int id, int force);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int pjsua_enum_transports(int* id, uint* count);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int pjsua_acc_add_local(int tid, int is_default, int* p_acc_id);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int pjsua_acc_get_default();

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int pjsua_enum_accounts(int* ids, uint* count);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int pjsua_media_transports_create(pjsua_transport_config* cfg);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int pj_thread_is_registered();

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int pj_thread_register(sbyte* thread_name, long* desc, void** thread);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int pjsua_get_snd_dev(int* capture_dev, int* playback_dev);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int pjsua_set_snd_dev(int capture_dev, int playback_dev);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static void* pjsua_pool_create(sbyte* name, ulong init_size, ulong increment);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int pjmedia_tonegen_create(void* pool, uint clock_rate, uint channel_count, uint samples_per_frame, uint bits_per_sample, uint options, void** p_port);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int pjmedia_tonegen_play(void* tonegen, uint count, pjmedia_tone_desc* tones, uint options);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int pjsua_conf_add_port(void* pool, void* port, int* p_id);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int pjsua_conf_connect(int source, int sink);

    internal static int app_destroy()
    {
        return Module1.pjsua_destroy();
    }

    /// <summary>
    /// A UDP SIP transport and the local account on it, online and the default account.
    /// </summary>
    internal unsafe static int CreateTransportsAndLocalAccounts()
    {
        int transportId;
        int accountId = -1;
        // 1: PJSIP_TRANSPORT_UDP, with the default transport settings
        int status = Module1.pjsua_transport_create(1, null, &transportId);
        if (status == 0)
        {
            status = Module1.pjsua_acc_add_local(transportId, 1, &accountId);
        }
        if (status == 0)
        {
            status = Module1.pjsua_acc_set_online_status(accountId, 1);
        }
        return status;
    }

    internal unsafe static void DestroyTransportsAndLocalAccounts()
    {
        int* ids = stackalloc int[32];
        uint count = 32;
        if (Module1.pjsua_enum_accounts(ids, &count) == 0)
        {
            for (uint i = 0; i < count; i++)
            {
                removeAccount(ids[i]);
            }
        }
        count = 32;
        if (Module1.pjsua_enum_transports(ids, &count) == 0)
        {
            for (uint i = 0; i < count; i++)
            {
                Module1.pjsua_transport_close(ids[i], 0);
            }
        }
    }

    /// <summary>
    /// Plays the tones on the local sound device: a tone generator in a conference slot of its own,
    /// connected to slot 0. The slot stays until the stack is destroyed.
    /// </summary>
    internal unsafe static int play_tones(pjmedia_tone_desc* tones, uint count)
    {
        void* port = null;
        int slot = -1;
        void* pool = Module1.pjsua_pool_create(null, 512ul, 512ul);
        // 70007: PJ_ENOMEM
        int status = (pool == null) ? 70007 : Module1.pjmedia_tonegen_create(pool, 8000u, 1u, 160u, 16u, 0u, &port);
        if (status == 0)
        {
            status = Module1.pjmedia_tonegen_play(port, count, tones, 0u);
        }
        if (status == 0)
        {
            status = Module1.pjsua_conf_add_port(pool, port, &slot);
        }
        if (status == 0)
        {
            status = Module1.pjsua_conf_connect(slot, 0);
        }
        return status;
    }

    /// <summary>
    /// The call-waiting tone: two short beeps on the local sound device, not into the call.
    /// </summary>
    internal unsafe static int play_second_call_tone(int call_id)
    {
        pjmedia_tone_desc* tones = stackalloc pjmedia_tone_desc[2];
        tones[0] = new pjmedia_tone_desc { freq1 = 440, on_msec = 200, off_msec = 200 };
        tones[1] = tones[0];
        return play_tones(tones, 2u);
    }

    /// <summary>
    /// Makes the device the playback device and plays a one-second 440 Hz tone on it; a failure throws.
    /// </summary>
    internal unsafe static void systest_play_tone(int audioDevice)
    {
        int captureDevice;
        int playbackDevice;
        int status = Module1.pjsua_get_snd_dev(&captureDevice, &playbackDevice);
        if (status == 0)
        {
            status = Module1.pjsua_set_snd_dev(captureDevice, audioDevice);
        }
        if (status == 0)
        {
            pjmedia_tone_desc tone = new pjmedia_tone_desc { freq1 = 440, on_msec = 1000 };
            status = play_tones(&tone, 1u);
        }
        if (status != 0)
        {
            throw new ExternalException("systest_play_tone", status);
        }
    }

    /// <summary>
    /// Starts the mouse hook thread and returns once the hook is in place, or the thread has ended.
    /// </summary>
    internal unsafe static void StartMouseHook()
    {
        uint threadId;
        g_hMouseHookThread = Module1.CreateThread(null, 0ul, &MouseHookThread, null, 0u, &threadId);
        g_dwMouseHookThreadId = threadId;
        // 258: WAIT_TIMEOUT
        while (g_hMouseHook == null && Module1.WaitForSingleObject(g_hMouseHookThread, 10u) == 258u)
        {
        }
    }

    /// <summary>
    /// Installs the low-level mouse hook and pumps messages until WM_QUIT; the hook runs in GetMessageA.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    internal unsafe static uint MouseHookThread(void* parameter)
    {
        // 14: WH_MOUSE_LL
        void* hook = Module1.SetWindowsHookExA(14, &LowLevelMouseProc, null, 0u);
        if (hook == null)
        {
            return 1u;
        }
        g_hMouseHook = hook;
        // MSG: 48 bytes
        long* msg = stackalloc long[6];
        while (Module1.GetMessageA(msg, null, 0u, 0u) > 0)
        {
        }
        Module1.UnhookWindowsHookEx(hook);
        g_hMouseHook = null;
        return 0u;
    }

    /// <summary>
    /// Posts g_msgUp to the parent window for each left, right or middle button-up, with the button-up
    /// message in wParam and the pointer's position (MAKELPARAM(x, y)) in lParam.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    internal unsafe static long LowLevelMouseProc(int nCode, ulong wParam, long lParam)
    {
        // WM_LBUTTONUP, WM_RBUTTONUP, WM_MBUTTONUP
        if (nCode >= 0 && (wParam == 0x202ul || wParam == 0x205ul || wParam == 0x208ul))
        {
            // lParam points to an MSLLHOOKSTRUCT, which starts with the pointer's POINT
            int* pt = (int*)lParam;
            Module1.PostMessageA((void*)g_parentWindowHandle, (uint)g_msgUp, wParam, (uint)((ushort)pt[0] | ((ushort)pt[1] << 16)));
        }
        return Module1.CallNextHookEx(g_hMouseHook, nCode, wParam, lParam);
    }

    internal unsafe static void marshal_context_deleter(void* p)
    {
        NativeMemory.Free(p);
    }

    /// <summary>
    /// A std::exception_ptr is two pointers: a GCHandle to the exception and its shared reference count.
    /// </summary>
    internal unsafe static void __ExceptionPtrCopy(void* dest, void* src)
    {
        void** source = (void**)src;
        if (source[1] != null)
        {
            Interlocked.Increment(ref *(int*)source[1]);
        }
        ((void**)dest)[0] = source[0];
        ((void**)dest)[1] = source[1];
    }

    internal unsafe static void __ExceptionPtrDestroy(void* p)
    {
        void** target = (void**)p;
        if (target[1] != null && Interlocked.Decrement(ref *(int*)target[1]) == 0)
        {
            GCHandle.FromIntPtr((IntPtr)target[0]).Free();
            NativeMemory.Free(target[1]);
        }
        target[0] = null;
        target[1] = null;
    }
}
