// Stands in for the Lidgren.Network library's peers (NetPeerConfiguration, NetPeer, NetServer,
// NetClient, NetUPnP). Messages travel over TCP as length-prefixed frames; background threads read
// them into a queue that the game loop drains through ReadMessage.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network {
	public class NetPeerConfiguration {
		public string AppIdentifier { get; private set; }
		/// <summary>
		/// The port a server listens on; a client always takes a free local port instead, so
		/// several instances run on one machine.
		/// </summary>
		public int Port { get; set; }
		public bool EnableUPnP { get; set; }
		internal bool approvalEnabled;

		public NetPeerConfiguration(string appIdentifier) {
			AppIdentifier = appIdentifier;
		}

		/// <summary>
		/// Only ConnectionApproval changes anything: without it a server approves every hail itself.
		/// </summary>
		public void SetMessageTypeEnabled(NetIncomingMessageType type, bool enabled) {
			if (type == NetIncomingMessageType.ConnectionApproval) approvalEnabled = enabled;
		}
	}

	public class NetPeer {
		internal readonly NetPeerConfiguration config;
		private readonly ConcurrentQueue<NetIncomingMessage> incoming = new ConcurrentQueue<NetIncomingMessage>();
		/// <summary>
		/// Every open connection, approved or still waiting for approval.
		/// </summary>
		private readonly List<NetConnection> open = new List<NetConnection>();

		internal NetPeer(NetPeerConfiguration config) {
			this.config = config;
		}

		/// <summary>
		/// A copy of the connected connections, safe to walk while the network threads change them.
		/// </summary>
		public List<NetConnection> Connections {
			get { lock (open) return open.FindAll(c => c.Status == NetConnectionStatus.Connected); }
		}

		public virtual void Start() { }

		public virtual void Shutdown(string bye) {
			List<NetConnection> all;
			lock (open) all = new List<NetConnection>(open);
			foreach (var conn in all) conn.Close(bye, true, true);
		}

		public NetOutgoingMessage CreateMessage() {
			return new NetOutgoingMessage();
		}

		public NetIncomingMessage ReadMessage() {
			NetIncomingMessage msg;
			return incoming.TryDequeue(out msg) ? msg : null;
		}

		public void SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method, int sequenceChannel) {
			recipient.Send(NetConnection.DataFrame, msg);
		}

		public void SendMessage(NetOutgoingMessage msg, List<NetConnection> recipients, NetDeliveryMethod method, int sequenceChannel) {
			foreach (var conn in recipients) conn.Send(NetConnection.DataFrame, msg);
		}

		internal void Enqueue(NetIncomingMessage msg) {
			incoming.Enqueue(msg);
		}

		internal void Opened(NetConnection conn) {
			lock (open) open.Add(conn);
		}

		internal void Closed(NetConnection conn) {
			lock (open) open.Remove(conn);
		}

		/// <summary>
		/// Sets the status and queues the StatusChanged message: (byte)status, then the reason.
		/// </summary>
		internal void SetStatus(NetConnection conn, NetConnectionStatus status, string reason) {
			lock (open) conn.Status = status;
			var body = new NetOutgoingMessage();
			body.WriteBits((byte)status, 8);
			body.Write(reason);
			Enqueue(new NetIncomingMessage(NetIncomingMessageType.StatusChanged, conn, body.data, body.LengthBits));
		}

		internal static void Run(ThreadStart work) {
			new Thread(work) { IsBackground = true }.Start();
		}
	}

	public class NetServer : NetPeer {
		private TcpListener listener;
		public NetUPnP UPnP { get; private set; }

		public NetServer(NetPeerConfiguration config) : base(config) {
			UPnP = new NetUPnP();
		}

		/// <summary>
		/// Binds at once: a taken port throws SocketException (AddressAlreadyInUse) to the caller.
		/// </summary>
		public override void Start() {
			listener = new TcpListener(IPAddress.Any, config.Port);
			listener.Start();
			var l = listener;
			Run(() => {
				while (true) {
					TcpClient tcp;
					try {
						tcp = l.AcceptTcpClient();
					} catch (Exception) {
						return; // the listener was stopped
					}
					var conn = new NetConnection(this, (IPEndPoint)tcp.Client.RemoteEndPoint);
					if (conn.Attach(tcp)) Run(conn.ReadLoop);
				}
			});
		}

		public override void Shutdown(string bye) {
			if (listener != null) listener.Stop();
			base.Shutdown(bye);
		}

		public void SendToAll(NetOutgoingMessage msg, NetConnection except, NetDeliveryMethod method, int sequenceChannel) {
			foreach (var conn in Connections) {
				if (conn != except) conn.Send(NetConnection.DataFrame, msg);
			}
		}
	}

	public class NetClient : NetPeer {
		private NetConnection server;

		public NetClient(NetPeerConfiguration config) : base(config) { }

		/// <summary>
		/// Resolves the host at once (an unknown host throws); connecting, sending the hail and
		/// reading run on a background thread. A failed connection arrives as StatusChanged
		/// Disconnected.
		/// </summary>
		public NetConnection Connect(string host, int port, NetOutgoingMessage hail) {
			var addr = Array.Find(Dns.GetHostAddresses(host), a => a.AddressFamily == AddressFamily.InterNetwork);
			if (addr == null) throw new SocketException((int)SocketError.HostNotFound);
			var conn = server = new NetConnection(this, new IPEndPoint(addr, port));
			Run(() => {
				var tcp = new TcpClient(AddressFamily.InterNetwork);
				try {
					tcp.Connect(conn.RemoteEndPoint);
				} catch (Exception) {
					tcp.Close();
					conn.Close("Failed to establish connection", true, false);
					return;
				}
				if (!conn.Attach(tcp)) return;
				conn.Send(NetConnection.HailFrame, hail ?? CreateMessage());
				conn.ReadLoop();
			});
			return conn;
		}

		public void Disconnect(string bye) {
			if (server != null) server.Disconnect(bye);
		}

		public void SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method, int sequenceChannel) {
			if (server != null) server.Send(NetConnection.DataFrame, msg);
		}
	}

	/// <summary>
	/// Port forwarding does nothing here: the carrier is plain TCP and no router is asked.
	/// </summary>
	public class NetUPnP {
		public bool ForwardPort(int port, string description) {
			return false;
		}

		public bool DeleteForwardingRule(int port) {
			return false;
		}
	}
}
