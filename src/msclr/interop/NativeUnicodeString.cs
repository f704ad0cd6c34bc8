/*
 * Copies a managed string into unmanaged memory with Marshal.StringToHGlobalUni and writes that
 * address into the caller's char* slot. This object owns the memory until Dispose frees it.
 */
namespace msclr.interop
{
    using System;
    using System.Runtime.InteropServices;

    internal class NativeUnicodeString : context_node_base, IDisposable
    {
        private IntPtr _ip;

        public unsafe NativeUnicodeString(char** _to_object, string _from_object)
        {
            // A null string yields IntPtr.Zero, so the caller receives a null pointer and
            // FreeString later skips freeing.
            this._ip = Marshal.StringToHGlobalUni(_from_object);
            *_to_object = (char*)this._ip.ToPointer();
        }

        private void FreeString()
        {
            // clean up
            if (_ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_ip);
                // Resetting to zero makes a second Dispose a no-op instead of a double free.
                _ip = IntPtr.Zero;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                FreeString();
            }
            else
            {
                FreeString();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
