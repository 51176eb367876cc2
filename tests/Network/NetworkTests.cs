/*
 * Tests the static Network layer with several peers, each in its own AppDomain and driven from the
 * test domain through remoting proxies. Create builds the domain, and Init registers a single
 * message type, Hello, whose handler writes its fields to a static in that domain. Host and Join
 * connect peers over loopback ports, and Pump calls Update on the peers until a condition holds or
 * 300 rounds pass.
 */
using System;
using System.Threading;
using System.Xml.Linq;
using OpenTK;
using TiltedEngine.Drawing;
using TiltedEngine.Networking;
using Xunit;

namespace Tests.NetworkPart
{
	public static class NetTestHandler
	{
		/// <summary>
		/// Statics are per AppDomain, so each peer has its own Got, which GamePeer.Got reads across
		/// the proxy.
		/// </summary>
		public static string Got;

		public static void Hello(int sender, int level, int offset, Vector2 pos, string text)
		{
			// Fields are joined with spaces, which lets tests compare the text after the sender id
			// with EndsWith.
			Got = sender + " " + level + " " + offset + " " + pos.X + " " + pos.Y + " " + text;
		}
	}

	/// <summary>
	/// One game instance in its own AppDomain, since Network is static.
	/// </summary>
	public class GamePeer : MarshalByRefObject
	{
		public bool Joined;
		public string Disconnected;
		public string Got => NetTestHandler.Got;

		public static GamePeer Create(int version)
		{
			var domain = AppDomain.CreateDomain("peer", null, AppDomain.CurrentDomain.SetupInformation);
			var peer = (GamePeer)domain.CreateInstanceAndUnwrap(typeof(GamePeer).Assembly.FullName, typeof(GamePeer).FullName);
			peer.Init(version);
			return peer;
		}

		void Init(int version)
		{
			// The version is changed by reflection only inside this peer's domain, which is how a
			// mismatched peer is made.
			if (version != ResourceContext.NetworkVersion)
				typeof(ResourceContext).GetField("NetworkVersion").SetValue(null, version);
			// Hello carries an int in 0..300, an int in -100..100, a vector2 and a string.
			Network.Initialize(XDocument.Parse("<messages><message name='Hello' handler='NetTestHandler' delivery='ReliableOrdered'>" +
				"<int min='0' max='300'/><int min='-100' max='100'/><vector2 type='pos'/><string/></message></messages>"), typeof(NetTestHandler));
		}

		public void Host(int port) => Network.HostGame("test", port, (id, reason) => Disconnected = id + " " + reason);
		public void Join(int port) => Network.JoinGame("test", "127.0.0.1", port, () => Joined = true, (id, reason) => Disconnected = id + " " + reason);
		public void Update() => Network.Update();
		public void SendHello() => Network.SendToAll("Hello", 400, -42, new Vector2(3.5f, -2f), "hi there");
		public void ShutDown() => Network.ShutDown();
	}

	public class NetworkTests
	{
		/// <summary>
		/// At most 300 rounds with a 10 ms sleep, about 3 seconds; a timeout returns quietly and
		/// the asserts after it fail.
		/// </summary>
		static void Pump(Func<bool> done, params GamePeer[] peers)
		{
			for (int i = 0; i < 300 && !done(); i++)
			{
				foreach (var p in peers)
					p.Update();
				Thread.Sleep(10);
			}
		}

		[Fact]
		public void ClientJoinsHost()
		{
			// Each test uses its own port (9981 to 9983).
			GamePeer host = GamePeer.Create(ResourceContext.NetworkVersion), client = GamePeer.Create(ResourceContext.NetworkVersion);
			host.Host(9981);
			client.Join(9981);
			Pump(() => client.Joined, host, client);
			Assert.True(client.Joined);

			client.ShutDown();
			Pump(() => host.Disconnected != null, host);
			Assert.Equal("1 Goodbye", host.Disconnected);
			host.ShutDown();
		}

		[Fact]
		public void MessageReachesHostAndIsRelayed()
		{
			GamePeer host = GamePeer.Create(ResourceContext.NetworkVersion), a = GamePeer.Create(ResourceContext.NetworkVersion), b = GamePeer.Create(ResourceContext.NetworkVersion);
			host.Host(9982);
			a.Join(9982);
			b.Join(9982);
			Pump(() => a.Joined && b.Joined, host, a, b);

			a.SendHello();
			Pump(() => host.Got != null && b.Got != null, host, a, b);
			// The ranged int is clamped to its range; the sender is a's player id on both sides.
			Assert.EndsWith(" 300 -42 3.5 -2 hi there", host.Got);
			Assert.Equal(host.Got, b.Got);
			// The sender does not get its own message back.
			Assert.Null(a.Got);
			host.ShutDown();
		}

		[Fact]
		public void WrongVersionIsRefused()
		{
			GamePeer host = GamePeer.Create(ResourceContext.NetworkVersion), client = GamePeer.Create(ResourceContext.NetworkVersion + 1);
			host.Host(9983);
			client.Join(9983);
			Pump(() => client.Disconnected != null, host, client);
			// The refused client gets id 0 and reason "version", and Joined is never set.
			Assert.Equal("0 version", client.Disconnected);
			Assert.False(client.Joined);
			host.ShutDown();
		}
	}
}
