// Stand-in for Soomla Profile (sign-in): login succeeds locally; the login state is kept in KeyValueStorage.
using System;

namespace Soomla.Profile {
	public enum Provider { FACEBOOK }

	public class UserProfile {
	}

	public static class ProfileEvents {
		public static Action<UserProfile, string> OnLoginFinished = delegate { };
		public static Action<Provider> OnLogoutFinished = delegate { };
	}

	public static class SoomlaProfile {
		public static void Initialize () {
		}

		/// <summary>
		/// Login succeeds at once with no sign-in screen; real Soomla first runs the provider's
		/// login.
		/// </summary>
		public static void Login ( Provider provider ) {
			KeyValueStorage.SetValue( "login." + provider, "true" );
			ProfileEvents.OnLoginFinished( new UserProfile(), "" );
		}

		public static void Logout ( Provider provider ) {
			KeyValueStorage.DeleteKeyValue( "login." + provider );
			ProfileEvents.OnLogoutFinished( provider );
		}

		public static bool IsLoggedIn ( Provider provider ) {
			return KeyValueStorage.GetValue( "login." + provider ) != null;
		}
	}
}
