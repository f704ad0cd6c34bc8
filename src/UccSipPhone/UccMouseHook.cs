/*
 * Wraps a mouse hook whose settings live in static fields of Module1, so all instances share them.
 * StartHook stores the parent window handle and message value, then starts the hook; StopHook and
 * Dispose stop it and reset both values to zero.
 */
using System;

namespace UccSipPhone
{
    /// <summary>
    /// 마우스 훅 클래스
    /// </summary>
    public class UccMouseHook : IDisposable
    {        
        public UccMouseHook()
        {
        }

        /// <summary>
        /// 마우스 훅을 시작한다.
        /// </summary>
        public void StartHook(int parentHandle, int msgUp)
        {
            // Stored before StartMouseHook runs, so the hook starts with them already set.
            Module1.g_parentWindowHandle = parentHandle;
            Module1.g_msgUp = msgUp;

            Module1.StartMouseHook();
        }

        public void StopHook()
        {
            Module1.StopMouseHook();

            Module1.g_parentWindowHandle = 0;
            Module1.g_msgUp = 0;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Same steps as StopHook, run only on the disposing path.
                Module1.StopMouseHook();

                Module1.g_parentWindowHandle = 0;
                Module1.g_msgUp = 0;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
