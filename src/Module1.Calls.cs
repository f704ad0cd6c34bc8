using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using AudioDeviceUtil;

internal partial class Module1 {
    [DllImport("kernel32.dll", EntryPoint = "WaitForSingleObject", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static uint WaitForSingleObject(void* hHandle, uint dwMilliseconds);

    [DllImport("user32.dll", EntryPoint = "PostThreadMessageA", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int PostThreadMessageA(uint idThread, uint Msg, ulong wParam, long lParam);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int pjsua_vid_preview_stop(int id);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int pjsua_conf_get_signal_level_avg(int slot, double* tx_levelDb, double* rx_levelDb, double* tx_levelDbPeak, double* rx_levelDbPeak, uint* tx_levelPeak, uint* rx_levelPeak);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe extern static int pjsua_conf_get_signal_level(int slot, uint* tx_level, uint* rx_level);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int pjsua_conf_adjust_rx_level(int slot, float level);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int pjsua_conf_adjust_tx_level(int slot, float level);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int pjsua_acc_set_online_status(int acc_id, int is_online);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int pjsua_start();

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int pjsua_acc_del(int acc_id);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int pjsua_call_is_active(int call_id);

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal extern static uint pjsua_call_get_max_count();

    [DllImport("pjsua", CallingConvention = CallingConvention.Cdecl)]
    [PreserveSig]
    [SuppressUnmanagedCodeSecurity]
    internal extern static int pjsua_call_get_conf_port(int call_id);

    internal unsafe static int OnPropertyValueChanged(CMMNotificationClient* client, char* pwstrDeviceId, _tagpropertykey key) => 0;

    internal unsafe static void StopMouseHook() { if (g_dwMouseHookThreadId != 0 && g_hMouseHookThread != null) { Module1.PostThreadMessageA(g_dwMouseHookThreadId, 18u, 0ul, 0L); Module1.WaitForSingleObject(g_hMouseHookThread, 10000u); Module1.CloseHandle(g_hMouseHookThread); g_hMouseHookThread = null; } }

    internal static int find_next_call()
    {
        int maxCount = (int)Module1.pjsua_call_get_max_count();
        for (int i = current_call + 1; i < maxCount; i++)
        {
            if (Module1.pjsua_call_is_active(i) != 0)
            {
                current_call = i;
                return 1;
            }
        }
        for (int i = 0; i < current_call; i++)
        {
            if (Module1.pjsua_call_is_active(i) != 0)
            {
                current_call = i;
                return 1;
            }
        }
        current_call = -1;
        return 0;
    }

    internal static void calc_remote_mouse_position(int videoWidth, int videoHeight, int windowWidth, int windowHeight, int mouseX, int mouseY, ref int remoteMouseX, ref int remoteMouseY)
    {
        if (windowWidth != 0 && windowHeight != 0)
        {
            remoteMouseX = (int)((double)videoWidth * mouseX / windowWidth);
            remoteMouseY = (int)((double)videoHeight * mouseY / windowHeight);
        }
        else
        {
            remoteMouseX = mouseX;
            remoteMouseY = mouseY;
        }
    }

    internal static int app_main()
    {
        int status = Module1.pjsua_start();
        if (status != 0)
        {
            app_destroy();
            return status;
        }
        return 0;
    }

    internal static int reCreateTransports()
    {
        DestroyTransportsAndLocalAccounts();
        return CreateTransportsAndLocalAccounts();
    }

    internal static int removeAccount(int accountId)
    {
        Module1.pjsua_acc_set_online_status(accountId, 0);
        return Module1.pjsua_acc_del(accountId);
    }

    internal static void play_2ndCallNotification(int acc_id, int call_id)
    {
        play_second_call_tone(call_id);
    }

    internal static void adjust_tx_level(int call_id, float level)
    {
        int confPort = Module1.pjsua_call_get_conf_port(call_id);
        if (confPort != -1)
        {
            Module1.pjsua_conf_adjust_tx_level(confPort, level);
        }
    }

    internal static void adjust_rx_level(int call_id, float level)
    {
        int confPort = Module1.pjsua_call_get_conf_port(call_id);
        if (confPort != -1)
        {
            Module1.pjsua_conf_adjust_rx_level(confPort, level);
        }
    }

    internal unsafe static int get_signal_level(int call_id, uint* tx_level, uint* rx_level)
    {
        int confPort = Module1.pjsua_call_get_conf_port(call_id);
        if (confPort == -1)
        {
            return -1;
        }
        return Module1.pjsua_conf_get_signal_level(confPort, tx_level, rx_level);
    }

    internal unsafe static int get_signal_level(int call_id, double* tx_levelDb, double* rx_levelDb, double* tx_levelDbPeak, double* rx_levelDbPeak, uint* tx_levelPeak, uint* rx_levelPeak)
    {
        int confPort = Module1.pjsua_call_get_conf_port(call_id);
        if (confPort == -1)
        {
            return -1;
        }
        return Module1.pjsua_conf_get_signal_level_avg(confPort, tx_levelDb, rx_levelDb, tx_levelDbPeak, rx_levelDbPeak, tx_levelPeak, rx_levelPeak);
    }

    internal static void ClosePreviewWindow(int captureDeviceId)
    {
        if (captureDeviceId != -1)
        {
            Module1.pjsua_vid_preview_stop(captureDeviceId);
            preview_capture_dev_id = ((captureDeviceId != preview_capture_dev_id) ? preview_capture_dev_id : (-1));
        }
    }

    internal static void ClosePreviewWindow()
    {
        int captureDeviceId = preview_capture_dev_id;
        if (preview_capture_dev_id != -1)
        {
            Module1.pjsua_vid_preview_stop(preview_capture_dev_id);
            preview_capture_dev_id = ((captureDeviceId != preview_capture_dev_id) ? preview_capture_dev_id : (-1));
        }
    }

    internal static void SetTemporarilyUnavailable([MarshalAs(UnmanagedType.U1)] bool temporarilyUnavailable)
    {
        global_temporarilyUnavailable = temporarilyUnavailable;
    }

    internal static void AsyncInvokeCompleted(IAsyncResult ar) { }
}
