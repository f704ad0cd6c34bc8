/*
 * Runs the SIP user agent against the real pjsua stack, which all agents in the process share and
 * which the tests inspect through Module1 calls. It checks when the stack comes up and goes down,
 * and that events fire only for the stack's default account. A headless agent is checked not to
 * raise the TLS or wave events. The tone test runs on a new thread and checks that failures are
 * logged rather than thrown.
 */
using System.Collections.Generic;
using System.Threading;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace UccSipPhone.Tests
{
    public unsafe class UccSipUserAgentTests
    {
        private static UccSipCallInfo CallFor(int accountId)
        {
            // State 2 is an incoming invite, so the call counts as ringing; it carries no headers.
            return UccSipCallInfoTests.CallInfo(accountId, 2, "abc@localhost", null, null, null);
        }

        [Fact]
        public void FirstAgentBringsTheStackUpAndDisposeTakesItDown()
        {
            var first = new UccSipUserAgent(4000, 100, false);
            var second = new UccSipUserAgent(4000, 100, false);
            // Read after the agents exist, from the stack the first agent brought up.
            int account = Module1.pjsua_acc_get_default();
            var received = new List<UccSipUserAgent>();
            first.IncomingSipCallEvent += call => received.Add(first);
            second.IncomingSipCallEvent += call => received.Add(second);

            Assert.True(account >= 0);
            Assert.Equal(4u, Module1.pjsua_call_get_max_count());
            first.OnIncomingCall(CallFor(account));
            second.OnIncomingCall(CallFor(account));
            Assert.Equal(new[] { first, second }, received);

            // Disposing either agent takes the stack down, even while the other is still alive,
            // and the call limit drops to 0.
            second.Dispose();

            Assert.Equal(0u, Module1.pjsua_call_get_max_count());
            // Runs with the stack already down; the test only needs no exception here, and the
            // first agent's Dispose afterwards must cope as well.
            first.SystestPlayTone(1);
            first.Dispose();
            // A new agent after all have been disposed has to bring the stack up again.
            using (var again = new UccSipUserAgent(4000, 100, false))
            {
                Assert.Equal(4u, Module1.pjsua_call_get_max_count());
            }
        }

        [Fact]
        public void EventsAreRaisedForTheOwnAccountOnlyAndNotByAHeadlessAgent()
        {
            using var agent = new UccSipUserAgent(4000, 100, false);
            using var headless = new UccSipUserAgent(4000, 100, true);
            int own = Module1.pjsua_acc_get_default();
            var raised = new List<string>();
            foreach (var each in new[] { agent, headless })
            {
                string name = each == agent ? "agent" : "headless";
                each.IncomingSipCallEvent += call => raised.Add(name + " incoming");
                each.SipCallStateChangedEvent += call => raised.Add(name + " call state");
                each.SipRegistrationStateChangedEvent += (a, r, c, m) => raised.Add(name + " registration");
                each.SipAudioStateChangedEvent += (a, c, s, srtp) => raised.Add(name + " audio");
                each.SipVideoStateChangedEvent += (a, c, w, x, y, r, d, t, j) => raised.Add(name + " video");
                each.SipVideoNegotiatedEvent += (a, c, n) => raised.Add(name + " negotiated");
                each.SipVideoWindowMouseButtonEvent += (a, c, b, d, x, y, rx, ry) => raised.Add(name + " button");
                each.SipVideoWindowMouseMoveEvent += (a, c, x, y, rx, ry, s) => raised.Add(name + " move");
                each.SipVideoWindowMouseWheelEvent += (a, c, x, y) => raised.Add(name + " wheel");
                each.SipVideoWindowKeypressEvent += (a, c, d, w, l, u) => raised.Add(name + " key");
                each.TlsStateChangedEvent += (c, h, s) => raised.Add(name + " tls");
                each.WavePlaybackStoppedEvent += g => raised.Add(name + " wave");
            }

            // own + 1 is not this agent's account, so only the first pass should raise anything;
            // each expected entry appears once.
            foreach (int account in new[] { own, own + 1 })
            {
                agent.OnIncomingCall(CallFor(account));
                agent.OnCallStateChanged(CallFor(account));
                agent.OnSipRegistrationStateChanged(account, true, 200, "OK");
                agent.OnSipAudioStateChanged(account, "abc", 1, false);
                agent.OnSipVideoStateChanged(account, "abc", 0, 640, 480, true, 0, true, false);
                agent.OnSipVideoNegotiated(account, "abc", true);
                agent.OnSipVideoWindowsMouseButton(account, "abc", 1, true, 1, 2, 3, 4);
                agent.OnSipVideoWindowsMouseMove(account, "abc", 1, 2, 3, 4, 0);
                agent.OnSipVideoWindowsMouseWheel(account, "abc", 0, 1);
                agent.OnSipVideoWindowsKeypress(account, "abc", true, 65, 0, "a");
            }
            // These two events carry no account. The normal agent raises each once and the
            // headless agent neither.
            foreach (var each in new[] { agent, headless })
            {
                each.OnTlsStateChanged("cert", "localhost", 1);
                each.OnWavePlaybackStopped("guid");
            }

            Assert.Equal(new[] { "agent incoming", "agent call state", "agent registration", "agent audio", "agent video",
                "agent negotiated", "agent button", "agent move", "agent wheel", "agent key", "agent tls", "agent wave" }, raised);
        }

        [Fact]
        public void ARemovedHandlerIsNotCalled()
        {
            using var agent = new UccSipUserAgent(4000, 100, false);
            int calls = 0;
            IncomingSipCallEventHandler handler = call => calls++;
            agent.IncomingSipCallEvent += handler;
            // Removing the same delegate instance that was added leaves no subscriber.
            agent.IncomingSipCallEvent -= handler;

            agent.OnIncomingCall(CallFor(Module1.pjsua_acc_get_default()));

            Assert.Equal(0, calls);
        }

        [Fact]
        public void TestTonePlaysOnTheDeviceFromAnUnregisteredThreadAndFailuresAreLogged()
        {
            // Keeps only error and fatal entries, formatted as exception type and message, to see
            // whether a tone failure was logged.
            var log = new MemoryTarget { Layout = "${exception:format=type,message}" };
            var config = new LoggingConfiguration();
            config.AddRule(LogLevel.Error, LogLevel.Fatal, log);
            LogManager.Configuration = config;
            using var agent = new UccSipUserAgent(4000, 100, false);
            uint tx, rx;
            int capture, playback;

            // PJLIB requires a thread to be registered before it calls into the library. This new
            // thread is one it has not seen, so the tone must still play from it.
            var thread = new Thread(() => agent.SystestPlayTone(1));
            thread.Start();
            thread.Join();

            // Conference slot 0 is the sound device port; a nonzero transmit level shows the tone
            // reached it.
            Assert.Equal(0, Module1.pjsua_conf_get_signal_level(0, &tx, &rx));
            Assert.True(tx > 0);
            Assert.Equal(0, Module1.pjsua_get_snd_dev(&capture, &playback));
            // The device index passed to the tone is now the playback device.
            Assert.Equal(1, playback);
            Assert.Empty(log.Logs);

            // Index 99 is expected to fail: the error is logged once and not thrown.
            agent.SystestPlayTone(99);

            Assert.Single(log.Logs);
            Assert.Equal("System.Runtime.InteropServices.ExternalException systest_play_tone", log.Logs[0]);
            // Resets logging so later tests do not write into this target.
            LogManager.Configuration = null;
        }
    }
}
