/*
 * Posts each action to the Android main looper's message queue.
 */
using System;
using Android.OS;

namespace galbevan.mobile3.shared
{
	public class Platform : IPlatform
	{
		public void Invoke(Action action)
		{
			var handler = new Handler(Looper.MainLooper);
			handler.Post(action);
		}
	}
}
