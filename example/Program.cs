// One short run of the library on the stand-ins in stubs/: an agent and its call events, a test tone,
// two incoming calls handed over the way the native layer does, and the mouse hook.
using System;
using System.Runtime.InteropServices;
using System.Text;
using UccSipPhone;

unsafe
{
    using (var agent = new UccSipUserAgent(4000, 100, false))
    {
        agent.IncomingSipCallEvent += call => Console.WriteLine($"Incoming call {call.SipCallId} for account {call.PjSuaAccId}");
        agent.SipCallStateChangedEvent += call => Console.WriteLine($"Call {call.SipCallId} is now in state {call.PjSuaCallState}");

        agent.SystestPlayTone(1);

        int ownAccount = Native.pjsua_acc_get_default();
        foreach (int account in new[] { ownAccount, ownAccount + 1 })
        {
            string sipCallId = $"call-for-account-{account}@localhost";
            fixed (byte* id = Encoding.UTF8.GetBytes(sipCallId))
            {
                // 2: PJSIP_INV_STATE_INCOMING
                var info = new pjsua_call_info { id = 0, acc_id = account, state = 2, call_id = { ptr = (sbyte*)id, slen = sipCallId.Length } };
                agent.OnIncomingCall(new UccSipCallInfo(&info, false, 0, null, null, null, null, false, 0, 0, 0, false, -1, false));
            }
        }
    }

    const int parentWindow = 0x1234, msgUp = 0x8001;
    var hook = new UccMouseHook();
    hook.StartHook(parentWindow, msgUp);
    // MOUSEEVENTF_MOVE, then MOUSEEVENTF_LEFTUP
    Native.mouse_event(0x1, 100, 50, 0, 0);
    Native.mouse_event(0x4, 0, 0, 0, 0);
    long* msg = stackalloc long[6];
    // PM_REMOVE; MSG: hwnd, message, wParam, lParam
    if (Native.PeekMessageA(msg, parentWindow, 0, 0, 1) != 0)
    {
        Console.WriteLine($"Parent window got message 0x{(uint)msg[1]:X} (0x{msg[2]:X}) at x {msg[3] & 0xFFFF}, y {msg[3] >> 16}");
    }
    hook.StopHook();
}

/// <summary>What the native layer and the desktop do around the library.</summary>
static unsafe class Native
{
    [DllImport("pjsua")]
    public static extern int pjsua_acc_get_default();

    [DllImport("user32.dll")]
    public static extern void mouse_event(uint flags, uint dx, uint dy, uint data, nuint extraInfo);

    [DllImport("user32.dll")]
    public static extern int PeekMessageA(long* msg, nint hwnd, uint min, uint max, uint remove);
}
