/*
 * Queue action that forwards start to a delegate, which delegateStart sets and returns for
 * chaining.
 */
using System;

namespace QuaroNor
{
	public class DelegateAction : GeneralAction
	{
		public DLG_Start doStart;

		public delegate void DLG_Start(Action onComplete);

		public void start(Action onComplete)
		{
			this.doStart(onComplete);
		}

		public DelegateAction delegateStart(DLG_Start doStart)
		{
			this.doStart = doStart;
			return this;
		}
	}
}
