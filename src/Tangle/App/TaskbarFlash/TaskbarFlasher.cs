/*
 * Flashes the taskbar through WindowsTaskbarFlash every time the given session disconnects, until
 * Dispose removes that subscription.
 */
using System;
using Tangle.App.Unity;

namespace Tangle.App.TaskbarFlash
{
	public class TaskbarFlasher : IDisposable
	{
		private readonly Session _session;
		private readonly ITaskbarFlash _instance;
		
		public TaskbarFlasher(Session session)
		{
			_instance = new WindowsTaskbarFlash();
			_session = session;
			_session.Disconnected += OnSessionDisconnected;
		}

		public void Dispose()
		{
			_session.Disconnected -= OnSessionDisconnected;
		}

		private void OnSessionDisconnected(SessionDisconnectReason obj)
		{
			_instance.Flash();
		}

	}
}
