namespace std
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// A native std::string: text shorter than 16 bytes sits in _Buf, longer text behind _Ptr, as
    /// the capacity _Myres tells; _Mysize is the length.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 32)]
    public unsafe struct basic_string
    {
        [FieldOffset(0)]
        public fixed sbyte _Buf[16];

        [FieldOffset(0)]
        public sbyte* _Ptr;

        [FieldOffset(16)]
        public ulong _Mysize;

        [FieldOffset(24)]
        public ulong _Myres;
    }
}
