/*
 * Native-layout exception pointer whose copy and destroy work is done by Module1's
 * __ExceptionPtrCopy and __ExceptionPtrDestroy, given raw struct pointers.
 */
namespace std
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Size pads the struct to 16 bytes, though _data holds only 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    internal struct exception_ptr
    {
        private long _data;

        public static unsafe void CopyFrom(exception_ptr* target, exception_ptr* source)
        {
            Module1.__ExceptionPtrCopy(target, source);
        }

        public static unsafe void Destroy(exception_ptr* target)
        {
            Module1.__ExceptionPtrDestroy(target);
        }
    }
}
