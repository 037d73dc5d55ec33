/*
 * A named one-shot timer that calls Callback on a pool thread, passing itself.
 */
namespace Janus.Timer
{
	public delegate void AsyncTimerCallback(AsyncTimer timer);

	public class AsyncTimer
	{
		private readonly string _name;
		private System.Threading.Timer _timer;

		public AsyncTimerCallback Callback;

		public AsyncTimer(string name)
		{
			_name = name;
		}

		public string Name { get { return _name; } }

		/// <summary>
		/// Fires once after the given milliseconds, unless Stop runs first.
		/// </summary>
		public void CreateTimer(int milliseconds)
		{
			Stop();
			_timer = new System.Threading.Timer(state => {
				AsyncTimerCallback callback = Callback;
				if (callback != null && _timer != null)
				{
					callback(this);
				}
			}, null, milliseconds, System.Threading.Timeout.Infinite);
		}

		public void Stop()
		{
			System.Threading.Timer timer = _timer;
			_timer = null;
			if (timer != null)
			{
				timer.Dispose();
			}
		}
	}
}
