/*
 * Checks first launch: the login screen with its version text and seven application tables, and
 * that a restart after logging out fills in the last user name.
 */
using System.IO;
using System.Linq;
using galbevan.mobile3.shared;
using Xunit;

namespace galbevan.mobile3.tests
{
	public class StartTests
	{
		[Fact]
		public void J1_StartShowsLoginScreenWithTablesAndLastUserName()
		{
			using (var host = new AppHost())
			{
				var screen = host.Device.Screen();
				Assert.Contains("LoginActivity", screen);
				Assert.Contains("[login_btn] Button", screen);
				Assert.Contains("[txtVersion] TextView \"" + GulpReplaced.VersionBase, screen);
				// Tables named sqlite_ are SQLite's own and are not counted.
				Assert.Equal(7, DbManager.Instance.Data.ExecuteScalar<int>("select count(*) from sqlite_master where type = 'table' and name not like 'sqlite_%'"));

				host.TodaysSchedule();
				Assert.Contains("HomeActivity", host.Device.Screen());
				// Clearing IsLoggedIn makes Start show the login screen instead of resuming.
				AppData.SetStoredBool("IsLoggedIn", false);
				var again = host.Start();
				Assert.Contains("[username] EditText \"jsmith\"", again);
			}
		}
	}
}
