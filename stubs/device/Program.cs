// The launcher: does the Android host's part (service address, data folder) and runs the app on
// the console device, one command a line from standard input (see DESIGN.md).
using System;
using System.IO;
using Android.Host;

static class Program
{
	static int Main()
	{
		var url = Environment.GetEnvironmentVariable("MEDIDRIVE_SERVICE_URL");
		GulpReplaced.BaseServiceUrl = string.IsNullOrEmpty(url) ? "http://127.0.0.1:5080/MediDrive5/{0}" : url;
		var data = Environment.GetEnvironmentVariable("MEDIDRIVE_DATA");
		Device.UseDataFolder(string.IsNullOrEmpty(data) ? Path.Combine(Directory.GetCurrentDirectory(), "devicedata") : data);
		var device = Device.Start(typeof(GulpReplaced).Assembly);
		device.RunConsole(Console.In, Console.Out);
		return 0;
	}
}
