/*
 * Builds UccSipCallInfo objects from hand-made native call info and std::string headers. It checks
 * the fields read from them and how Update merges a later snapshot of the same call. The helpers
 * here are also used by the user agent tests.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace UccSipPhone.Tests
{
    public unsafe class UccSipCallInfoTests
    {
        /// <summary>A native std::string: short text in its buffer, longer text behind its pointer.</summary>
        internal static std.basic_string StdString(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            // The capacity is never below 15, so short text counts as stored inline. For "uci-1",
            // the size is 5 and the capacity is 15.
            var text = new std.basic_string { _Mysize = (ulong)bytes.Length, _Myres = (ulong)Math.Max(bytes.Length, 15) };
            // Text of 16 bytes or more, such as the alert-info header here, goes to AllocHGlobal
            // memory behind _Ptr. Shorter text is copied into _Buf of the local value, which is
            // returned by value with the text inside it.
            sbyte* target = bytes.Length < 16 ? text._Buf : text._Ptr = (sbyte*)Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, (IntPtr)target, bytes.Length);
            return text;
        }

        internal static UccSipCallInfo CallInfo(int accountId, int state, string sipCallId, std.basic_string* uciCallId, std.basic_string* switchPhoneId, std.basic_string* alertInfo)
        {
            // The id bytes are pinned only inside this block, so the call info has to be built
            // before it ends. slen takes the character count, which equals the byte count only for
            // ASCII ids.
            fixed (byte* id = Encoding.UTF8.GetBytes(sipCallId))
            {
                var info = new pjsua_call_info { id = 2, acc_id = accountId, state = state, last_status = 180, call_id = { ptr = (sbyte*)id, slen = sipCallId.Length } };
                // The remaining arguments are fixed. The first test relies on them giving
                // AutoAnswer true, a hangup cause of 0 and a peer video width of 640.
                return new UccSipCallInfo(&info, true, 5, uciCallId, switchPhoneId, alertInfo, null, false, 0, 640, 480, false, -1, false);
            }
        }

        [Fact]
        public void BuiltFromTheStackInfoAndHeaders()
        {
            std.basic_string uciCallId = StdString("uci-1");
            std.basic_string alertInfo = StdString("<http://localhost/ring.wav>;info=alert-internal");

            // 2: PJSIP_INV_STATE_INCOMING
            var call = CallInfo(1, 2, "abc@localhost", &uciCallId, null, &alertInfo);

            Assert.True(call.Ringing);
            Assert.False(call.Disconnected);
            Assert.Equal(1, call.PjSuaAccId);
            Assert.Equal(2, call.PjSuaCallId);
            Assert.Equal(180, call.PjSuaCallReason);
            Assert.Equal("abc@localhost", call.SipCallId);
            Assert.Equal("uci-1", call.UciCallId);
            Assert.Null(call.UciCallIdSwitchPhone);
            Assert.Equal("<http://localhost/ring.wav>;info=alert-internal", call.AlertInfoHeaderValue);
            Assert.Null(call.AssertedIdentityHeaderValue);
            Assert.Equal(0, call.AsteriskHangupCauseCode);
            Assert.True(call.AutoAnswer);
            Assert.Equal(640, call.PeerVideoWidth);
            Assert.InRange(call.TimestampCreated, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public void UpdateMergesANewerSnapshotAndKeepsTheCallIdWhenItHasNone()
        {
            std.basic_string uciCallId = StdString("uci-1");
            var call = CallInfo(1, 2, "abc@localhost", &uciCallId, null, null);

            // 6: PJSIP_INV_STATE_DISCONNECTED
            call.Update(CallInfo(1, 6, "abc@localhost", null, null, null));

            Assert.True(call.Disconnected);
            Assert.False(call.Ringing);
            Assert.Equal("uci-1", call.UciCallId);

            std.basic_string switchPhoneId = StdString("uci-switch-2");
            call.Update(CallInfo(1, 6, "abc@localhost", null, &switchPhoneId, null));

            // A snapshot without a UCI call id leaves the earlier one in place, while a
            // switch-phone id that shows up later is taken over.
            Assert.Equal("uci-1", call.UciCallId);
            Assert.Equal("uci-switch-2", call.UciCallIdSwitchPhone);
        }
    }
}
