// Stands in for the Lidgren.Network library's NetConnection: one TCP link to a remote peer. A frame
// is int32 payload bytes, byte kind, int32 payload bits, then the payload.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network {
	public class NetConnection {
		internal const byte HailFrame = 0, ApproveFrame = 1, ByeFrame = 2, DataFrame = 3;

		private readonly NetPeer peer;
		private TcpClient tcp;
		private Stream stream;
		private int closed;
		internal NetConnectionStatus Status = NetConnectionStatus.None;
		internal IPEndPoint RemoteEndPoint { get; private set; }

		public object Tag { get; set; }
		/// <summary>
		/// The hail the client sent with its connect, or null if it sent an empty one.
		/// </summary>
		public NetIncomingMessage RemoteHailMessage { get; private set; }

		internal NetConnection(NetPeer peer, IPEndPoint remote) {
			this.peer = peer;
			RemoteEndPoint = remote;
			peer.Opened(this);
		}

		/// <summary>
		/// Takes the connected socket; false if the connection was closed meanwhile.
		/// </summary>
		internal bool Attach(TcpClient tcp) {
			lock (this) {
				if (closed != 0) {
					tcp.Close();
					return false;
				}
				tcp.NoDelay = true;
				this.tcp = tcp;
				stream = tcp.GetStream();
				return true;
			}
		}

		public void Approve() {
			if (closed != 0) return;
			// Connected is queued before the client hears of it, so it is read before the client's data.
			peer.SetStatus(this, NetConnectionStatus.Connected, "");
			Send(ApproveFrame, new NetOutgoingMessage());
		}

		/// <summary>
		/// Refuses a connection waiting for approval; the client gets the reason.
		/// </summary>
		public void Deny(string reason) {
			Close(reason, false, true);
		}

		/// <summary>
		/// Both sides get StatusChanged Disconnected with the reason.
		/// </summary>
		public void Disconnect(string reason) {
			Close(reason, true, true);
		}

		public override string ToString() {
			return "[NetConnection to " + RemoteEndPoint + "]";
		}

		internal void Send(byte kind, NetBuffer msg) {
			Stream s = stream;
			if (s == null) return;
			int size = msg.LengthBytes;
			var frame = new MemoryStream(9 + size);
			var w = new BinaryWriter(frame);
			w.Write(size);
			w.Write(kind);
			w.Write(msg.LengthBits);
			w.Write(msg.data, 0, size);
			try {
				lock (s) s.Write(frame.GetBuffer(), 0, (int)frame.Length);
			} catch (Exception) {
				// A broken link is reported by the reading thread.
			}
		}

		internal void ReadLoop() {
			string reason = "Connection lost";
			try {
				var r = new BinaryReader(stream);
				while (true) {
					int size = r.ReadInt32();
					byte kind = r.ReadByte();
					int bits = r.ReadInt32();
					byte[] bytes = r.ReadBytes(size);
					if (bytes.Length < size) break;
					if (kind == HailFrame) {
						RemoteHailMessage = bits > 0 ? new NetIncomingMessage(NetIncomingMessageType.Data, this, bytes, bits) : null;
						if (peer.config.approvalEnabled) {
							peer.Enqueue(new NetIncomingMessage(NetIncomingMessageType.ConnectionApproval, this, bytes, bits));
						} else {
							Approve();
						}
					} else if (kind == ApproveFrame) {
						peer.SetStatus(this, NetConnectionStatus.Connected, "");
					} else if (kind == ByeFrame) {
						reason = new NetIncomingMessage(NetIncomingMessageType.Data, this, bytes, bits).ReadString();
						break;
					} else if (kind == DataFrame && Status == NetConnectionStatus.Connected && closed == 0) {
						peer.Enqueue(new NetIncomingMessage(NetIncomingMessageType.Data, this, bytes, bits));
					}
				}
			} catch (Exception) {
				// The socket closed or broke.
			}
			Close(reason, true, false);
			tcp.Close();
		}

		/// <summary>
		/// Closes once and optionally queues Disconnected locally. Telling the remote side why
		/// only ends sending, so the reason is not lost to a reset; the reading thread closes the
		/// socket when the remote side has closed too.
		/// </summary>
		internal void Close(string reason, bool notifyLocal, bool tellRemote) {
			if (Interlocked.Exchange(ref closed, 1) != 0) return;
			lock (this) {
				if (tcp != null && tellRemote) {
					var bye = new NetOutgoingMessage();
					bye.Write(reason);
					Send(ByeFrame, bye);
					try {
						tcp.Client.Shutdown(SocketShutdown.Send);
					} catch (Exception) {
						tcp.Close();
					}
				} else if (tcp != null) {
					tcp.Close();
				}
			}
			peer.Closed(this);
			if (notifyLocal) peer.SetStatus(this, NetConnectionStatus.Disconnected, reason);
		}
	}
}
