// Part of the device stand-in: the phone's main (UI) thread, its message queue and the
// SynchronizationContext that async/await continuations of the app return to.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.Host
{
	internal sealed class UiLoop : SynchronizationContext
	{
		public static readonly UiLoop Main = new UiLoop();

		readonly object gate = new object();
		readonly Queue<(SendOrPostCallback cb, object state)> queue = new Queue<(SendOrPostCallback, object)>();
		readonly Thread thread;
		bool running;
		int asyncOps;
		DateTime lastBusy = DateTime.UtcNow;

		/// <summary>Called with an exception that escaped an item run on the UI thread.</summary>
		public Action<Exception> Unhandled = e => Console.Error.WriteLine(e);

		UiLoop()
		{
			thread = new Thread(Loop) { IsBackground = true, Name = "main" };
			thread.Start();
			HttpWatch.Start();
		}

		public static bool IsUiThread => Thread.CurrentThread == Main.thread;

		public override void Post(SendOrPostCallback d, object state)
		{
			lock (gate) { queue.Enqueue((d, state)); lastBusy = DateTime.UtcNow; Monitor.PulseAll(gate); }
		}

		public void Post(Action action) => Post(_ => action(), null);

		public override SynchronizationContext CreateCopy() => this;
		public override void OperationStarted() { Interlocked.Increment(ref asyncOps); }
		public override void OperationCompleted() { Interlocked.Decrement(ref asyncOps); lock (gate) lastBusy = DateTime.UtcNow; }

		/// <summary>Drops work that is queued or delayed (the app's process is gone).</summary>
		public void Clear()
		{
			lock (gate) { queue.Clear(); asyncOps = 0; }
		}

		/// <summary>Runs the function on the UI thread and returns its result; exceptions are rethrown here.</summary>
		public T Run<T>(Func<T> func)
		{
			if (IsUiThread) return func();
			T result = default;
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(_ =>
				{
					try { result = func(); }
					catch (Exception e) { error = e; }
					finally { done.Set(); }
				}, null);
				done.Wait();
			}
			if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
			return result;
		}

		public void Run(Action action) => Run<object>(() => { action(); return null; });

		/// <summary>
		/// Waits until the app is idle: nothing queued or running on the UI thread for quietMs, no
		/// async void handler of the app still running, no HTTP request in flight; at most maxWait.
		/// </summary>
		public void WaitIdle(int quietMs = 150, double maxWaitSeconds = 10)
		{
			if (IsUiThread) return;
			var end = DateTime.UtcNow.AddSeconds(maxWaitSeconds);
			while (DateTime.UtcNow < end)
			{
				lock (gate)
				{
					if (queue.Count == 0 && !running && asyncOps <= 0 && HttpWatch.InFlight <= 0
						&& (DateTime.UtcNow - lastBusy).TotalMilliseconds >= quietMs)
						return;
				}
				Thread.Sleep(20);
			}
		}

		void Loop()
		{
			SetSynchronizationContext(this);
			while (true)
			{
				(SendOrPostCallback cb, object state) item;
				lock (gate)
				{
					while (queue.Count == 0) Monitor.Wait(gate);
					item = queue.Dequeue();
					running = true;
				}
				try { item.cb(item.state); }
				catch (Exception e) { Unhandled(e); }
				finally
				{
					SetSynchronizationContext(this);
					lock (gate) { running = false; lastBusy = DateTime.UtcNow; }
				}
			}
		}
	}

	/// <summary>Counts the app's HTTP requests in flight (from HttpClient's diagnostic events).</summary>
	internal sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
	{
		public static int InFlight;
		static IDisposable subscription;

		public static void Start() { subscription ??= DiagnosticListener.AllListeners.Subscribe(new HttpWatch()); }

		public void OnNext(DiagnosticListener listener)
		{
			if (listener.Name == "HttpHandlerDiagnosticListener")
				listener.Subscribe(this, (name, a, b) => name.StartsWith("System.Net.Http.HttpRequestOut"));
		}

		public void OnNext(KeyValuePair<string, object> e)
		{
			if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref InFlight);
			else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref InFlight);
		}

		public void OnCompleted() { }
		public void OnError(Exception error) { }
	}
}
