using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Android.Host;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace galbevan.mobile3.tests
{
	/// <summary>
	/// One app run for a test: a fresh dispatch server stand-in (same loopback port for the whole
	/// process, so TestServiceCalls' setting stays right), a data folder of its own and the app
	/// started on the device.
	/// </summary>
	public sealed class AppHost : IDisposable
	{
		static readonly int Port = FreePort();
		static WebApplication server;

		public static string BaseUrl => "http://127.0.0.1:" + Port;
		public Device Device { get; private set; }
		public string Data { get; }

		static AppHost()
		{
			Environment.SetEnvironmentVariable("MEDIDRIVE_AUTOTEST_URL", BaseUrl + "/autotest/{0}");
		}

		public AppHost(bool start = true)
		{
			server?.StopAsync().GetAwaiter().GetResult();
			server = galbevan.mobile3.server.DispatchServer.Start(BaseUrl);
			GulpReplaced.BaseServiceUrl = BaseUrl + "/MediDrive5/{0}";
			Data = Device.UseDataFolder(Path.Combine(Path.GetTempPath(), "medidrive-test-" + Guid.NewGuid().ToString("N")));
			if (start)
				Start();
		}

		/// <summary>Starts the app (again, as after a restart of the phone's process).</summary>
		public string Start()
		{
			Device?.Quit();
			Device = Device.Start(typeof(GulpReplaced).Assembly);
			return Device.Screen();
		}

		/// <summary>Lets time pass until the app's background work has brought the condition about.</summary>
		public static void Until(Func<bool> condition)
		{
			for (int i = 0; i < 100 && !condition(); i++)
				System.Threading.Thread.Sleep(100);
			Assert.True(condition());
		}

		public static void StopServer() => server?.StopAsync().GetAwaiter().GetResult();

		public string SignIn(string user = "jsmith", string password = "drive123")
		{
			Device.Type("username", user);
			Device.Type("password", password);
			return Device.Tap("login_btn");
		}

		public string TodaysSchedule(string run = "101", string vehicle = "12", string user = "jsmith", string password = "drive123")
		{
			SignIn(user, password);
			Device.Type("run", run);
			Device.Type("vehicle", vehicle);
			return Device.Tap("scheduleLogin_btn");
		}

		public void Dispose()
		{
			Device?.Quit();
		}

		static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			var port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}
	}
}
