/*
 * Builds a table of network messages from an XML description, then runs one Lidgren peer as either
 * host or client and routes traffic through that table. Initialize must run first: it fills the
 * shared message array and name-to-id map, then resets all connection state. HostGame or JoinGame
 * then creates the peer and sets the Enabled, IsServer and IsClient flags. Update must be called
 * regularly to drain incoming messages: it approves or denies connections, assigns player ids, and
 * passes data to the message handlers. The Send methods look up a message by name and write it out
 * through the current peer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using TiltedEngine.Drawing;
using Lidgren.Network;

namespace TiltedEngine.Networking {
	public static class Network {
		/// <summary>
		/// Relay prefix ids 0, 1 and 2 sit below the real message ids, so every message id is sent
		/// shifted up by this amount.
		/// </summary>
		internal const int SpecialMessages = 3;

		private static NetServer server;
		private static NetClient client;
		private static NetPeer peer;
		/// <summary>
		/// Indexed by message id, which is the position of the message among the entries that kept
		/// a handler.
		/// </summary>
		internal static NetworkMessage[] messages;
		private static Dictionary<string, int> messageIds;
		private static System.Action onJoined;
		private static System.Action<int, string> onDisconnect;
		private static int port;
		public static bool Enabled { get; private set; }
		public static bool IsServer { get; private set; }
		public static bool IsClient { get; private set; }


		/// <summary>
		/// Each message element needs name, handler and delivery attributes; a missing one makes
		/// .Value throw. Names must be unique, because messageIds.Add throws on a duplicate name.
		/// </summary>
		public static void Initialize(XDocument messages, params System.Type[] handlers) {
			var rootelm = messages.Root;
			if (rootelm == null) return;
			var mlist = new List<NetworkMessage>();
			messageIds = new Dictionary<string, int>();

			foreach (var melm in rootelm.Elements("message")) {
				var name = melm.Attribute("name").Value;
				var handlerStr = melm.Attribute("handler").Value;
				var delivery = (NetDeliveryMethod)System.Enum.Parse(typeof(NetDeliveryMethod), melm.Attribute("delivery").Value);
				MethodInfo handler = null;

				// The loop does not break, so a later type with a matching Name overwrites the
				// result, even with null when that type lacks the method.
				foreach (var i in handlers) {
					if (i.Name == handlerStr) {
						handler = i.GetMethod(name);
					}
				}

				// Messages with no handler are skipped before an id is taken, so the ids stay
				// contiguous.
				if (handler == null) continue;

				var chattr = melm.Attribute("channel");
				// Stays -1 when the element has no channel attribute.
				int chnl = -1;
				if (chattr != null) {
					chnl = int.Parse(chattr.Value);
				}

				var msg = new NetworkMessageBuilder(name, mlist.Count, handler, delivery);
				messageIds.Add(name, mlist.Count);

				foreach (var fe in melm.Elements()) {
					var ename = fe.Name.LocalName;
					bool isaray = ename.EndsWith("-array");
					// Strips the six-character "-array" suffix, so "int-array" becomes "int" with
					// isaray set; unknown element names add no field.
					if (isaray) ename = ename.Remove(ename.Length - 6);

					switch (ename) {
						case "string":
							msg.AddString(isaray);
							break;
						case "int": {
								var attrmin = fe.Attribute("min");
								var attrmax = fe.Attribute("max");
								// Bounds are used only when both min and max are present, and they
								// are parsed with the invariant culture.
								if (attrmin != null && attrmax != null) {
									msg.AddInteger(isaray, int.Parse(attrmin.Value, System.Globalization.CultureInfo.InvariantCulture), int.Parse(attrmax.Value, System.Globalization.CultureInfo.InvariantCulture));
								} else {
									msg.AddInteger(isaray);
								}
								break;
							}
						case "float":
							msg.AddFloat(isaray);
							break;
						case "vector2": {
								var attrtype = fe.Attribute("type");
								if (attrtype != null) {
									msg.AddVector2(isaray, attrtype.Value);
								} else { 
									msg.AddVector2(isaray);
								}
								break;
							}
						case "svalue":
							msg.AddSValue(isaray);
							break;
						case "bool":
							msg.AddBoolean(isaray);
							break;
						case "bytes":
							msg.AddBytes(isaray);
							break;
					}
				}

				mlist.Add(msg.FinishMessage(chnl));
			}

			Network.messages = mlist.ToArray();

			// Clears any previous host or client, so calling Initialize again drops live
			// connections.
			ShutDown();
		}

		public static void ShutDown() {
			if (IsServer) {
				// Port-forward removal runs asynchronously and ignores any exception, so shutdown
				// does not wait on the router.
				System.Action t = new System.Action(() => {
						try {
							server.UPnP.DeleteForwardingRule(port);
						} catch (System.Exception) { 
						}
					});
				t.BeginInvoke(null, null);
			}
			Enabled = false;
			IsServer = false;
			IsClient = false;

			if (client != null) {
				client.Disconnect("Goodbye");
			}
			if (peer != null) {
				peer.Shutdown("Goodbye");
			}
			server = null;
			client = null;
			peer = null;
		}

		public static void HostGame(string appName, int port, System.Action<int, string> onDisconnect) {
			Enabled = true;
			IsServer = true;
			IsClient = false;
			Network.onDisconnect = onDisconnect;

			var config = new NetPeerConfiguration(appName);
			config.Port = port;
			config.EnableUPnP = true;
			// Without this, Update would never see ConnectionApproval messages, and the version
			// check in ConnectionApproval would not run.
			config.SetMessageTypeEnabled(NetIncomingMessageType.ConnectionApproval, true);
			EnableSimulatedLag(config);

			server = new NetServer(config);
			peer = server;
			server.Start();
			Network.port = port;

			System.Action t = new System.Action(() => {
					try {
						server.UPnP.ForwardPort(port, appName);
					} catch (System.Exception) { 
					}
				});
			t.BeginInvoke(null,null);
		}

		public static void JoinGame(string appName, string host, int port, System.Action onJoined, System.Action<int, string> onDisconnect) {
			Enabled = true;
			IsServer = false;
			IsClient = true;
			Network.onJoined = onJoined;
			Network.onDisconnect = onDisconnect;
		
			var config = new NetPeerConfiguration(appName);
			// Port 0 lets the operating system pick the client's local port.
			config.Port = 0;
			EnableSimulatedLag(config);

			client = new NetClient(config);
			peer = client;
			client.Start();

			var hail = peer.CreateMessage();
			// The host reads this back with ReadInt32 in ConnectionApproval and denies the
			// connection unless it equals its own NetworkVersion.
			hail.Write(ResourceContext.NetworkVersion);

			client.Connect(host, port, hail);
		}

		private static void EnableSimulatedLag(NetPeerConfiguration config) {
		}

		public static void DisconnectPlater(int peerId) {
			if (!Enabled) return;

			// Peer ids live in each connection's Tag; the first connection whose Tag equals peerId
			// is disconnected.
			foreach (var conn in peer.Connections) {
				if (conn.Tag != null && (int)conn.Tag == peerId) {
					conn.Disconnect("kick");
					break;
				}
			}
		}

		public static void SendToAll(string message, params object[] parameters) {
			if (!Enabled) return;
			
			// An unknown message name throws KeyNotFoundException.
			int messageId = messageIds[message];
			var msg = messages[messageId];
			msg.SendToAll(peer, parameters);
		}

		public static void SendToHost(string message, params object[] parameters) {
			if (!Enabled || IsServer) return;

			int messageId = messageIds[message];
			var msg = messages[messageId];
			msg.SendToHost(peer, parameters);
		}
		public static void SendToPeer(int peerId, string message, params object[] parameters) {
			if (!Enabled) return;

			int messageId = messageIds[message];
			var msg = messages[messageId];

			// On a client, peer id 0 stands for the host, so the message goes straight to the
			// server connection.
			if (IsClient && peerId == 0) {
				msg.SendToHost(peer, parameters);
			} else {
				msg.SendToPeer(peer, peerId, parameters);
			}
		}
		public static void SendToAllExcept(int peerId, string message, params object[] parameters) {
			if (!Enabled) return;

			int messageId = messageIds[message];
			var msg = messages[messageId];
			msg.SendToAllExcept(peer, peerId, parameters);
		}

		public static void Update() {
			if (!Enabled || peer == null) return;
			NetIncomingMessage inc;
			while ((inc = peer.ReadMessage()) != null) {
				switch (inc.MessageType) {
					case NetIncomingMessageType.ConnectionApproval:
						ConnectionApproval(inc.SenderConnection);
						break;
					case NetIncomingMessageType.Error:
					case NetIncomingMessageType.WarningMessage:
					case NetIncomingMessageType.ErrorMessage:
						GotMessage(inc, true);
						break;
					case NetIncomingMessageType.VerboseDebugMessage:
					case NetIncomingMessageType.DebugMessage:
						GotMessage(inc, false);
						break;
					case NetIncomingMessageType.StatusChanged:
						GotStatusChanged(inc);
						break;
					case NetIncomingMessageType.Data:
						GotData(inc);
						break;
				}
				// A handler may have turned networking off, for example through ShutDown; the loop
				// then stops and leaves the remaining messages unread.
				if (!Enabled) break;
			}
		}

		private static void ConnectionApproval(NetConnection conn) {
			var hail = conn.RemoteHailMessage;
			if (hail == null) {
				conn.Deny("version");
				return;
			}

			// Any hail that is missing or carries a different version is denied with the reason
			// "version".
			var ver = hail.ReadInt32();
			if (ver != ResourceContext.NetworkVersion) {
				conn.Deny("version");
				return;
			}

			conn.Approve();
		}

		private static void GotMessage(NetIncomingMessage inc, bool logMessage) {
			string text = inc.ReadString();
			System.Console.ForegroundColor = logMessage ? System.ConsoleColor.Red : System.ConsoleColor.Green;
			System.Console.WriteLine(text);
			if (logMessage) {
				ResourceContext.OutputError("NETWORK ERROR MESSAGE", text);
			}
			System.Console.ResetColor();
		}

		private static void GotStatusChanged(NetIncomingMessage inc) {
			System.Console.ForegroundColor = System.ConsoleColor.Yellow;
			if (inc.SenderConnection == null) {
				ResourceContext.OutputError("NETWORK ERROR", "Incoming message missing a sender connection");
				return;
			}
			// A status-change message carries the status byte followed by a reason string.
			NetConnectionStatus status = (NetConnectionStatus)inc.ReadByte();
			string reason = inc.ReadString();

			switch (status) {
				case NetConnectionStatus.Connected:
					if (IsClient) {
						// The client tags its only connection, the host, with id 0.
						inc.SenderConnection.Tag = 0;
						onJoined();
					} else {
						// Picks the lowest id of 1 or more that no tagged connection uses. The
						// connection list is not sorted, so the scan repeats after each bump. For
						// tags {1,3,2}, the first pass moves the id 1→2→3, the next pass moves it
						// 3→4, and the last pass finds no match, so the id is 4.
						int id = 1;
						var list = server.Connections;
						bool repeat = true;
						while (repeat) {
							repeat = false;
							foreach (var conn in list) {
								if (conn.Tag != null && (int)conn.Tag == id) {
									id++;
									repeat = true;
								}
							}
						}
						inc.SenderConnection.Tag = id;
					}
					break;
				case NetConnectionStatus.Disconnected:
					if (IsClient) {
						onDisconnect(0, reason);
					} else {
						// Connections that never got an id are not reported.
						if (inc.SenderConnection.Tag != null) {
							onDisconnect((int)inc.SenderConnection.Tag, reason);
						}
					}
					break;
			}

			System.Console.WriteLine(inc.SenderConnection + ": " + status + " (" + reason + ")");
			System.Console.ResetColor();
		}

		private static void GotData(NetIncomingMessage inc) {
			System.Console.ForegroundColor = System.ConsoleColor.Cyan;

			// Reads either a relay prefix (0, 1 or 2) or a real id plus 3. A prefix is followed by
			// a target player id for kinds 1 and 2, read in 0..4, and then the real id.
			int mId = inc.ReadRangedInteger(0, messages.Length + SpecialMessages);
			int meshType = -1;
			int meshId = -1;
			if (mId < SpecialMessages) {
				meshType = mId;
				switch (mId) {
					case 1:
					case 2:
						meshId = inc.ReadRangedInteger(0,4);
						break;
				}
				mId = inc.ReadRangedInteger(0, messages.Length + SpecialMessages);
			}
			// For example, a raw value of 5 with two messages gives index 2, which is out of
			// range, so the message is dropped.
			mId -= SpecialMessages;
			if (mId < 0 || mId >= messages.Length) {
				System.Console.ResetColor();
				return;
			}

			// As relay, the host sends kind 0 to everyone but the sender, kind 1 to meshId, and
			// kind 2 to everyone except meshId and the sender.
			if (IsServer) {
				if (meshType == 0) {
					messages[mId].SendToAllExcept(server, inc, (int)inc.SenderConnection.Tag);
				} else if (meshType == 1) {
					messages[mId].SendToPeer(server, meshId, inc);
				} else if (meshType == 2) {
					messages[mId].SendToAllExcept(server, inc, meshId, (int)inc.SenderConnection.Tag);
				}
			}
			if (IsClient) {
				messages[mId].Recieve(inc, meshType == -1 ? (int)inc.SenderConnection.Tag : meshId);
			} else if (IsServer) {
				// The host handles a message itself only if it was meant for everyone, addressed
				// to player 0, or sent to all but a player other than 0.
				if (meshType == 0 || meshType == -1 || (meshType == 1 && meshId == 0) || (meshType == 2 && meshId != 0)) {
					messages[mId].Recieve(inc, (int)inc.SenderConnection.Tag);
				}
			}

			System.Console.ResetColor();
		}
	}
}
