/*
 * Disposing a marshal context a second time must not fail after the first call has freed the
 * string it owns.
 */
using msclr.interop;
using Xunit;

namespace UccSipPhone.Tests
{
    public unsafe class MarshalContextTests
    {
        [Fact]
        public void DisposingTheContextTwiceFreesItsStringOnce()
        {
            var context = new marshal_context();
            char* text;
            // The node's constructor fills the pointer, so the text can be read as soon as the
            // node exists.
            context._clean_up_list.AddLast(new NativeUnicodeString(&text, "sip:alice@localhost"));
            Assert.Equal("sip:alice@localhost", new string(text));

            context.Dispose();
            context.Dispose();
        }
    }
}
