/*
 * Counts update calls for an event wait and holds the queue it belongs to.
 */
namespace MissionToDepths.Event
{
	public class WaitCounter
	{
		int Count;
		int WaitFrame;
		private EventQueue mQueue;
		public EventQueue Queue
		{
			get { return this.mQueue; }
			private set { this.mQueue = value; }
		}

		/// <summary>
		/// 終了時にtrueを返す
		/// </summary>
		public bool Update()
		{
			// Post-increment: with WaitFrame 2, calls return false, false, true, then false on
			// every later call.
			return (Count++ == WaitFrame);
		}

		public WaitCounter(int waitFrame, EventQueue queue)
		{
			WaitFrame = waitFrame;
			this.Queue = queue;
		}
	}
}
