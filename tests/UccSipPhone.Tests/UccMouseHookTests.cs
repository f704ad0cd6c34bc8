/*
 * Drives the mouse hook with synthetic input from mouse_event and uses PeekMessageA on the made-up
 * parent handle to read what the hook posts. A left button-up should arrive as the configured
 * message, carrying the button message and the cursor position. After stopping or disposing, the
 * hook globals are cleared and clicks post nothing.
 */
using System.Runtime.InteropServices;
using Xunit;

namespace UccSipPhone.Tests
{
    public unsafe class UccMouseHookTests
    {
        /// <summary>
        /// Only the first four members are read. The size pads the struct to the 64-bit layout of
        /// the native MSG.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 48)]
        private struct MSG
        {
            public nint hwnd;
            public uint message;
            public nuint wParam;
            public nint lParam;
        }

        private const uint MOUSEEVENTF_MOVE = 0x1, MOUSEEVENTF_LEFTUP = 0x4, MOUSEEVENTF_ABSOLUTE = 0x8000;
        private const int Parent = 0x1234, MsgUp = 0x8001;

        [DllImport("user32.dll")]
        private static extern void mouse_event(uint flags, uint dx, uint dy, uint data, nuint extraInfo);

        [DllImport("user32.dll")]
        private static extern int PeekMessageA(MSG* msg, nint hwnd, uint min, uint max, uint remove);

        private static MSG? Received()
        {
            MSG msg;
            // The last argument 1 is PM_REMOVE, so each call takes the next message off the queue
            // and returns null once the queue is empty.
            return PeekMessageA(&msg, Parent, 0, 0, 1) != 0 ? msg : null;
        }

        [Fact]
        public void ButtonUpPostsTheMessageToTheParentUntilTheHookStops()
        {
            var hook = new UccMouseHook();
            hook.StartHook(Parent, MsgUp);

            // Puts the cursor at the top left first, so the relative move below lands it at (10,
            // 20).
            mouse_event(MOUSEEVENTF_MOVE | MOUSEEVENTF_ABSOLUTE, 0, 0, 0, 0);
            mouse_event(MOUSEEVENTF_MOVE, 10, 20, 0, 0);
            Assert.Null(Received());
            mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, 0);
            MSG? up = Received();
            Assert.Equal((uint)MsgUp, up.Value.message);
            // wParam holds the button message the hook saw, here WM_LBUTTONUP (0x202).
            Assert.Equal((nuint)0x202, up.Value.wParam);
            // x sits in the low word and y in the high word: 10 | (20 << 16) = 1310730.
            Assert.Equal(10 | (20 << 16), up.Value.lParam);
            Assert.Null(Received());

            hook.StopHook();

            Assert.True(Module1.g_hMouseHook == null && Module1.g_hMouseHookThread == null);
            mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, 0);
            Assert.Null(Received());
        }

        [Fact]
        public void DisposeStopsAStartedHook()
        {
            var hook = new UccMouseHook();
            hook.StartHook(Parent, MsgUp);

            hook.Dispose();

            Assert.True(Module1.g_hMouseHook == null && Module1.g_hMouseHookThread == null);
            Assert.Equal(0, Module1.g_msgUp);
            mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, 0);
            Assert.Null(Received());
        }
    }
}
