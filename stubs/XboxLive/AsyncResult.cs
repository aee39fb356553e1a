// Stands in for the IAsyncResult that XNA's Xbox LIVE (GamerServices) calls hand back: the stand-in service answers at once, so every result is already complete.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
	class CompletedResult : IAsyncResult
	{
		readonly object state;
		ManualResetEvent waitHandle;

		public CompletedResult(object state, object value)
		{
			this.state = state;
			Value = value;
		}

		// What the matching End* call returns.
		public object Value { get; private set; }

		public object AsyncState
		{
			get { return state; }
		}

		public WaitHandle AsyncWaitHandle
		{
			get
			{
				if (waitHandle == null)
				{
					waitHandle = new ManualResetEvent(true);
				}
				return waitHandle;
			}
		}

		public bool CompletedSynchronously
		{
			get { return true; }
		}

		public bool IsCompleted
		{
			get { return true; }
		}

		// Builds the result and hands it to the caller's callback.
		public static IAsyncResult Complete(AsyncCallback callback, object state, object value)
		{
			CompletedResult result = new CompletedResult(state, value);
			if (callback != null)
			{
				callback(result);
			}
			return result;
		}
	}
}
