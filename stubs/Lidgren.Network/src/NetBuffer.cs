// Stands in for the Lidgren.Network library's messages (NetBuffer, NetIncomingMessage,
// NetOutgoingMessage) and its enums: a bit-packed reader/writer with the members the engine calls.
using System;
using System.Text;

namespace Lidgren.Network {
	public enum NetIncomingMessageType {
		/// <summary>
		/// These members count up from 0 in this stub, whereas Lidgren gives NetIncomingMessageType
		/// bit-flag values. Code that casts or masks these values with numbers will not match the
		/// library.
		/// </summary>
		Error, StatusChanged, ConnectionApproval, Data, VerboseDebugMessage, DebugMessage, WarningMessage, ErrorMessage
	}

	public enum NetConnectionStatus : byte {
		/// <summary>
		/// The stub has only these three states, whereas Lidgren's NetConnectionStatus also has
		/// intermediate states such as InitiatedConnect, RespondedAwaitingApproval and
		/// Disconnecting.
		/// </summary>
		None, Connected, Disconnected
	}

	/// <summary>
	/// Every method arrives in order over the TCP carrier; the names are the ones the message
	/// table may parse.
	/// </summary>
	public enum NetDeliveryMethod {
		Unknown, Unreliable, UnreliableSequenced, ReliableUnordered, ReliableSequenced, ReliableOrdered
	}

	/// <summary>
	/// Bits are packed least significant first; Position and LengthBits count bits.
	/// </summary>
	public class NetBuffer {
		internal byte[] data = new byte[16];
		public int LengthBits { get; internal set; }
		public long Position { get; set; }

		internal NetBuffer() { }
		internal NetBuffer(byte[] bytes, int lengthBits) {
			data = bytes;
			LengthBits = lengthBits;
		}

		internal int LengthBytes { get { return (LengthBits + 7) >> 3; } }

		internal void WriteBits(ulong value, int bits) {
			int need = (LengthBits + bits + 7) >> 3;
			if (need > data.Length) Array.Resize(ref data, Math.Max(need, data.Length * 2));
			for (int i = 0; i < bits; i++, LengthBits++) {
				if (((value >> i) & 1) != 0) data[LengthBits >> 3] |= (byte)(1 << (LengthBits & 7));
			}
		}

		internal ulong ReadBits(int bits) {
			if (Position + bits > LengthBits) throw new IndexOutOfRangeException("Reading past the end of the message");
			ulong value = 0;
			for (int i = 0; i < bits; i++, Position++) {
				if (((data[Position >> 3] >> (int)(Position & 7)) & 1) != 0) value |= 1UL << i;
			}
			return value;
		}

		private static int BitsFor(int min, int max) {
			uint range = (uint)(max - min);
			int bits = 1;
			while (bits < 32 && (range >> bits) != 0) bits++;
			return bits;
		}

		public void Write(int value) { WriteBits((uint)value, 32); }
		public void Write(bool value) { WriteBits(value ? 1UL : 0UL, 1); }
		public void Write(float value) { WriteBits((uint)BitConverter.ToInt32(BitConverter.GetBytes(value), 0), 32); }

		public void Write(string value) {
			// Here the byte count goes out as a fixed 32-bit int, and null is written like an
			// empty string. Lidgren writes the count as a variable-length integer, so the two
			// encodings do not match on the wire.
			byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
			Write(bytes.Length);
			Write(bytes);
		}

		public void Write(byte[] bytes) {
			if ((LengthBits & 7) == 0) {
				int start = LengthBits >> 3;
				if (start + bytes.Length > data.Length) Array.Resize(ref data, Math.Max(start + bytes.Length, data.Length * 2));
				Buffer.BlockCopy(bytes, 0, data, start, bytes.Length);
				LengthBits += bytes.Length * 8;
			} else {
				foreach (byte b in bytes) WriteBits(b, 8);
			}
		}

		public void WriteRangedInteger(int min, int max, int value) {
			WriteBits((uint)(value - min), BitsFor(min, max));
		}

		/// <summary>
		/// Writes a value in -1..1 with the given number of bits.
		/// </summary>
		public void WriteSignedSingle(float value, int bits) {
			uint top = (1U << bits) - 1;
			float unit = Math.Max(0f, Math.Min(1f, (value + 1f) * 0.5f));
			WriteBits((uint)Math.Round(unit * top), bits);
		}

		public int ReadInt32() { return (int)(uint)ReadBits(32); }
		public byte ReadByte() { return (byte)ReadBits(8); }
		public bool ReadBoolean() { return ReadBits(1) != 0; }
		public float ReadFloat() { return BitConverter.ToSingle(BitConverter.GetBytes((uint)ReadBits(32)), 0); }

		public string ReadString() {
			int len = ReadInt32();
			return Encoding.UTF8.GetString(ReadBytes(len));
		}

		public byte[] ReadBytes(int count) {
			if (count < 0 || Position + count * 8L > LengthBits) throw new IndexOutOfRangeException("Reading past the end of the message");
			byte[] bytes = new byte[count];
			if ((Position & 7) == 0) {
				Buffer.BlockCopy(data, (int)(Position >> 3), bytes, 0, count);
				Position += count * 8L;
			} else {
				for (int i = 0; i < count; i++) bytes[i] = (byte)ReadBits(8);
			}
			return bytes;
		}

		public int ReadRangedInteger(int min, int max) {
			return min + (int)(uint)ReadBits(BitsFor(min, max));
		}

		public float ReadSignedSingle(int bits) {
			uint top = (1U << bits) - 1;
			return (float)ReadBits(bits) / top * 2f - 1f;
		}
	}

	public class NetOutgoingMessage : NetBuffer {
		internal NetOutgoingMessage() { }
	}

	public class NetIncomingMessage : NetBuffer {
		public NetIncomingMessageType MessageType { get; internal set; }
		public NetConnection SenderConnection { get; internal set; }

		internal NetIncomingMessage(NetIncomingMessageType type, NetConnection sender, byte[] bytes, int lengthBits)
			: base(bytes, lengthBits) {
			MessageType = type;
			SenderConnection = sender;
		}
	}
}
