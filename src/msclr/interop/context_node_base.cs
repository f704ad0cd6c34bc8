/*
 * Shared base of NativeBuffer and NativeUnicodeString, with one static flag set true.
 */
namespace msclr.interop
{
    internal class context_node_base
    {
        public static bool _Needs_Context = true;
    }
}
