/*
 * ISteamInterface that does nothing and reports a null Username.
 */
namespace ARPGGame
{
	using System;

	class NullSteamInterface : ISteamInterface, IDisposable
	{
		public void Dispose()
		{
		}

		public string Username
		{
			get { return null; }
		}

		public void Update()
		{
		}
	}
}
