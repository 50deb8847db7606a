/*
 * Holds a username and password as plain settable string properties.
 */
namespace galbevan.mobile3.shared
{
	public class Keychain
	{
		public string Username {
			get;
			set;
		}
		public string Password {
			get;
			set;
		}
		public Keychain() {
		}
	}
}
