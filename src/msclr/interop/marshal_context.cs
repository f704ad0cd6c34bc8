/*
 * Holds marshalling objects in _clean_up_list; disposing the context disposes each entry that
 * implements IDisposable, in list order, and skips the rest.
 */
namespace msclr.interop
{
    using System;
    using System.Collections.Generic;

    internal class marshal_context : IDisposable
    {
        /// <summary>
        /// Readonly fixes the list reference only; code in the assembly can still add entries.
        /// </summary>
        internal readonly LinkedList<Object> _clean_up_list = new LinkedList<Object>();

        void CleanUp()
        {
            // The list is not emptied, so disposing twice disposes the entries again.
            foreach (Object _obj in _clean_up_list)
            {
                IDisposable _it = _obj as IDisposable;
                if (_it != null)
                {
                    _it.Dispose();
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                CleanUp();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
