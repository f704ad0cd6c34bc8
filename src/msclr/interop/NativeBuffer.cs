/*
 * Owns a native buffer pointer that is released through Module1.marshal_context_deleter. Both
 * disposal paths end with the pointer passed to the deleter and the field cleared.
 */
namespace msclr.interop
{
    using System;

    internal class NativeBuffer : context_node_base, IDisposable
    {
        private unsafe sbyte* _ptr;

        private unsafe void ReleaseBuffer()
        {
            // Call the native deleter
            Module1.marshal_context_deleter(_ptr);
            // Clears the field so the released address is not kept.
            _ptr = null;
        }

        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                Module1.marshal_context_deleter(_ptr);
                _ptr = null;
            }
            else
            {
                // The non-disposing path reaches the same deleter call through ReleaseBuffer.
                ReleaseBuffer();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
