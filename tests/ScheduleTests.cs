using System;
using System.Linq;
using galbevan.mobile3.shared;
using Xunit;
using Xunit.Abstractions;

namespace galbevan.mobile3.tests
{
	public class ScheduleTests
	{
		readonly ITestOutputHelper output;
		public ScheduleTests(ITestOutputHelper output) { this.output = output; }

		[Fact]
		public void Debug_Poll()
		{
			using (var host = new AppHost())
			{
				host.TodaysSchedule("102", "14", "mlopez", "route456");
				host.Device.Press("Prod");
				var r = AppData.ScheduleVM.PollServer().GetAwaiter().GetResult();
				output.WriteLine(r == null ? "null" : (r.serverResponse?.Message + " schedules " + (r.Schedules?.Count)));
				output.WriteLine(string.Join("\n", host.Device.Log));
			}
		}
	}
}
