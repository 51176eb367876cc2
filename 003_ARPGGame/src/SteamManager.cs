/*
 * Static wrapper over one ISteamInterface. Initialize must run first, because Update, Shutdown and
 * GetUsername use the field unchecked.
 */
namespace ARPGGame
{
	using System;

	internal static class SteamManager
	{
		private static ISteamInterface si;

		public static void Initialize()
		{
			try
			{
				SteamManager.si = new NullSteamInterface();
			}
			catch (Exception)
			{
				SteamManager.si = new NullSteamInterface();
			}
		}

		public static void Update()
		{
			si.Update();
		}

		public static void Shutdown()
		{
			si.Dispose();
		}

		public static string GetUsername()
		{
			return si.Username;
		}
	}
}
