// Stand-in helper shared by the stubs/ namespaces: an IAsyncResult that has already completed,
// as the sign-in, guide and storage stand-ins answer at once.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework
{
    internal class CompletedAsyncResult : IAsyncResult
    {
        readonly ManualResetEvent handle = new ManualResetEvent(true);

        public CompletedAsyncResult(object state, AsyncCallback callback, object result = null)
        {
            AsyncState = state;
            Result = result;
            if (callback != null)
                callback(this);
        }

        /// <summary>
        /// What the matching End call hands back.
        /// </summary>
        public object Result { get; private set; }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return handle; } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
    }
}
