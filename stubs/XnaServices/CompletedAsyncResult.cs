// Stand-in helper for the asynchronous Begin/End pairs of XNA's Guide and NetworkSession, which MonoGame lacks:
// every operation of this stand-in finishes at once, so its IAsyncResult is always already completed.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// An <see cref="IAsyncResult"/> for an operation that finished before its Begin call returned.
    /// It carries the operation's outcome (a value or an exception) to the matching End call.
    /// </summary>
    internal sealed class CompletedAsyncResult : IAsyncResult
    {
        #region Fields
        private readonly string m_operation;
        private readonly object m_asyncState;
        private readonly object m_result;
        private readonly Exception m_error;
        private ManualResetEvent m_waitHandle;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the completed result of the named operation.
        /// </summary>
        /// <param name="operation">Name of the Begin method, checked by the End method.</param>
        /// <param name="asyncState">The caller's state object.</param>
        /// <param name="result">The value the End method returns.</param>
        /// <param name="error">The exception the End method throws, or null.</param>
        public CompletedAsyncResult(string operation, object asyncState, object result, Exception error)
        {
            m_operation = operation;
            m_asyncState = asyncState;
            m_result = result;
            m_error = error;
        }
        #endregion

        #region IAsyncResult
        /// <summary>The caller's state object.</summary>
        public object AsyncState { get { return m_asyncState; } }

        /// <summary>A wait handle that is already signalled.</summary>
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (m_waitHandle == null)
                {
                    m_waitHandle = new ManualResetEvent(true);
                }
                return m_waitHandle;
            }
        }

        /// <summary>Always true: the operation finished inside its Begin call.</summary>
        public bool CompletedSynchronously { get { return true; } }

        /// <summary>Always true.</summary>
        public bool IsCompleted { get { return true; } }
        #endregion

        #region Methods
        /// <summary>
        /// Runs the callback (if any) for a completed result and returns the result.
        /// </summary>
        public static IAsyncResult Complete(string operation, AsyncCallback callback, object asyncState, object result, Exception error)
        {
            CompletedAsyncResult completed = new CompletedAsyncResult(operation, asyncState, result, error);
            if (callback != null)
            {
                callback(completed);
            }
            return completed;
        }

        /// <summary>
        /// Returns the outcome of the operation for its End call: throws the stored exception if there is one.
        /// </summary>
        /// <param name="asyncResult">What the Begin call returned.</param>
        /// <param name="operation">Name of the Begin method the End call belongs to.</param>
        public static object End(IAsyncResult asyncResult, string operation)
        {
            if (asyncResult == null)
            {
                throw new ArgumentNullException("asyncResult");
            }
            CompletedAsyncResult completed = asyncResult as CompletedAsyncResult;
            if (completed == null || completed.m_operation != operation)
            {
                throw new ArgumentException("The IAsyncResult was not returned by " + operation + ".", "asyncResult");
            }
            if (completed.m_error != null)
            {
                throw completed.m_error;
            }
            return completed.m_result;
        }
        #endregion
    }
}
