/*
 * Turns each notification from the low-level service into a NotificationEventArgs and posts the
 * matching event to the context given at construction, so handlers run there and not on the
 * service's calling thread. Create and destroy notices carry only the control unit; change notices
 * and async replies also carry names and values. Floating notices raise nothing.
 */
using System;
using System.Threading;
using ReaderManagement.LowLevelService;

namespace ReaderManagement
{
	/// <summary>
	/// Receives the notifications of the low-level service and raises them as events through the
	/// given synchronization context.
	/// </summary>
	public class WcfCallbacks : ILowLevelServiceCallback
	{
		#region fields
		private SynchronizationContext context;
		#endregion

		#region constructors
		/// <summary>
		/// The context must not be null, since every notification with a handler attached is posted
		/// through it.
		/// </summary>
		public WcfCallbacks(SynchronizationContext context)
		{
			this.context = context;
		}
		#endregion

		#region Events
		public delegate void NotificationEvent(NotificationEventArgs args);

		public event NotificationEvent createNotice;

		public event NotificationEvent destroyNotice;

		public event NotificationEvent changeNotice;

		public event NotificationEvent asyncGetReply;

		/// <summary>
		/// The control unit and, for changes and replies, its element names with their new values.
		/// </summary>
		public class NotificationEventArgs : EventArgs
		{
			public NotificationEventArgs(string sControlUnit, string[] changes, string[] newValues)
			{
				this.sControlUnit = sControlUnit;
				this.changes = changes;
				this.newValues = newValues;
			}

			public string sControlUnit { get; private set; }

			public string[] changes { get; private set; }

			public string[] newValues { get; private set; }
		}
		#endregion

		#region ILowLevelServiceCallback
		public void OnCreateNotice(string sControlUnit)
		{
			TriggerEventInContext(createNotice, new NotificationEventArgs(sControlUnit, null, null));
		}

		public void OnDestroyNotice(string sControlUnit)
		{
			TriggerEventInContext(destroyNotice, new NotificationEventArgs(sControlUnit, null, null));
		}

		public void OnChangeNotice(string sControlUnit, string[] sChanges, string[] sOldValues, string[] sNewValues)
		{
			// Only the element names and new values are passed on; sOldValues goes no further.
			TriggerEventInContext(changeNotice, new NotificationEventArgs(sControlUnit, sChanges, sNewValues));
		}

		public void OnFloatingNotice(string sControlUnit, int nFloatingTime)
		{
		}

		public void OnAsyncGetReply(string sControlUnit, string[] sObjects, string[] sValues, int nElement, int nCount, object oLink)
		{
			// nElement, nCount and oLink are not carried into the event.
			TriggerEventInContext(asyncGetReply, new NotificationEventArgs(sControlUnit, sObjects, sValues));
		}
		#endregion

		#region protected virtual on[EventName]
		protected virtual void TriggerEventInContext(NotificationEvent notificationEvent, NotificationEventArgs args)
		{
			// With no handler attached nothing is posted.
			if (notificationEvent != null)
			{
				// The handler is captured when this is called, so a handler removed before the
				// post runs is still invoked.
				context.Post(delegate(object innerArgs)
				{
					notificationEvent(args);
				}, args);
			}
		}
		#endregion
	}
}
