/*
 * Describes one kind of game message and carries its arguments over Lidgren. Each instance pairs a
 * numeric id and a static handler with a list of parameter descriptors. That same list drives
 * WriteParam when sending and ReadParam when receiving, so both ends must hold identical
 * descriptors in the same order. A client asking the host to forward first prepends a routing
 * code: 0 in SendToAll, 1 plus a recipient id in SendToPeer, 2 plus an excluded id in
 * SendToAllExcept. The host forwards by re-reading the parameters from the incoming buffer and
 * rewriting them behind a header naming the sender, then rewinds the buffer so Recieve or another
 * relay can read them again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;

using Lidgren.Network;

using OpenTK;

namespace TiltedEngine.Networking
{
    /// <summary>
    /// Represents a network message to be handled by the game.
    /// </summary>
    internal class NetworkMessage
    {
        public string Name { get; private set; }

        /// <summary>
        /// The ID of the network message within it's containing message list.
        /// </summary>
        private int id;
        /// <summary>
        /// A reference to the handler function of the network message.
        /// </summary>
        private MethodInfo func;
        /// <summary>
        /// The <see cref="NetDeliveryMethod"/> to send the message with.
        /// </summary>
        private NetDeliveryMethod delivery;
        /// <summary>
        /// A list of parameter descriptions about what the handler function takes.
        /// </summary>
        private Tuple<ParameterType, bool, object>[] parameters;
        /// <summary>
        /// The Sequence Channel to send the message with.
        /// </summary>
        private int seqChnl;
        /// <summary>
        /// The most bytes an svalue or bytes parameter may unpack to.
        /// </summary>
        private const int MaxUnpackedSize = 64 * 1024 * 1024;

        /// <summary>
        /// Creates a new instance of the message with the given information.
        /// </summary>
        public NetworkMessage(string name, int id, MethodInfo func, NetDeliveryMethod delivery, Tuple<ParameterType, bool, object>[] parameters, int seqChannel = -1)
        {
            this.Name = name;
            this.id = id;
            this.func = func;
            this.delivery = delivery;
            // Each descriptor is (type, isArray, option). The option is a Tuple<int,int> range for
            // Integer, or null, "pos" or "dir" for Vector2; the other types ignore it.
            this.parameters = parameters;

            // A value of -1 means pick a channel automatically. Sequenced deliveries get id % 31,
            // so message 40 uses channel 9 and message kinds spread over channels 0..30; every
            // other delivery method uses channel 0.
            if (seqChannel == -1)
            {
                if (delivery == NetDeliveryMethod.UnreliableSequenced || delivery == NetDeliveryMethod.ReliableSequenced)
                {
                    seqChnl = id % 31;
                }
                else
                {
                    seqChnl = 0;
                }
            }
            else
            {
                seqChnl = seqChannel;
            }
        }

        /// <summary>
        /// Fills a message with this instance's data and the given network reciever's parameters.
        /// </summary>
        private void FillMessage(NetOutgoingMessage msg, NetIncomingMessage inc)
        {
            // The relay header uses the same layout a client writes in SendToPeer: routing code 1,
            // then a peer id, then the message index. Here the peer id is the original sender's
            // tag instead of a recipient.
            msg.WriteRangedInteger(0, Network.messages.Length + Network.SpecialMessages, 1);
            // The sender's connection must carry an int Tag in 0..4, otherwise the cast or the
            // ranged write fails.
            msg.WriteRangedInteger(0, 4, (int)inc.SenderConnection.Tag);
            msg.WriteRangedInteger(0, Network.messages.Length + Network.SpecialMessages, id + Network.SpecialMessages);

            // Parameters are read from wherever inc currently stands, so the caller must already
            // have consumed its header. Restoring the position afterwards lets the same inc be
            // relayed again or passed to Recieve.
            long prePosition = inc.Position;
            for (int i = 0; i < parameters.Length; i++)
            {
                // Each value is decoded and re-encoded with the same descriptor. As a result,
                // ranged integers are clamped again and compressed payloads are recompressed
                // rather than copied byte for byte.
                object temp = ReadParam(inc, parameters[i].Item1, parameters[i].Item2, parameters[i].Item3);
                WriteParam(msg, parameters[i].Item1, parameters[i].Item2, parameters[i].Item3, temp);
            }
            inc.Position = prePosition;
        }

        /// <summary>
        /// Fills a message with this instance's data and the given parameter data.
        /// </summary>
        private void FillMessage(NetOutgoingMessage msg, object[] parameters)
        {
            // The index is shifted by SpecialMessages so message ids never collide with the
            // routing codes below it. The range bound must be identical on both ends for the
            // ranged integer to decode.
            msg.WriteRangedInteger(0, Network.messages.Length + Network.SpecialMessages, id + Network.SpecialMessages);
            // The argument array must hold at least this.parameters.Length entries, in descriptor
            // order, with runtime types that satisfy the casts in WriteParam.
            for (int i = 0; i < this.parameters.Length; i++)
            {
                WriteParam(msg, this.parameters[i].Item1, this.parameters[i].Item2, this.parameters[i].Item3, parameters[i]);
            }
        }

        /// <summary>
        /// Sends this instance to the host with the given parameter data.
        /// </summary>
        public void SendToHost(NetPeer peer, object[] parameters)
        {
            // The cast to NetClient below means this only works on a client peer.
            NetOutgoingMessage msg = peer.CreateMessage();
            FillMessage(msg, parameters);
            ((NetClient)peer).SendMessage(msg, delivery, seqChnl);
        }

        /// <summary>
        /// Sends this instance from the server to all clients, including the server itself.
        /// Or, from a client to all other clients, including itself.
        /// </summary>
        public void SendToAll(NetPeer peer, object[] parameters)
        {
            NetOutgoingMessage msg = peer.CreateMessage();
            // The host sends directly to every connection, while a client must ask the host to
            // broadcast by prefixing routing code 0.
            if (peer is NetServer)
            {
                FillMessage(msg, parameters);
                ((NetServer)peer).SendToAll(msg, null, delivery, seqChnl);
            }
            else
            {
                // Routing code 0 goes before the regular message header written by FillMessage.
                msg.WriteRangedInteger(0, Network.messages.Length + Network.SpecialMessages, 0);
                FillMessage(msg, parameters);
                ((NetClient)peer).SendMessage(msg, delivery, seqChnl);
            }
        }

        /// <summary>
        /// Sends this instance to a specific peer with the given parameter data.
        /// </summary>
        public void SendToPeer(NetPeer peer, int recipient, object[] parameters)
        {
            NetOutgoingMessage msg = peer.CreateMessage();
            if (peer is NetServer)
            {
                FillMessage(msg, parameters);
                // The host finds the recipient by matching connection tags. The first match wins,
                // and connections with no tag are skipped.
                NetConnection reci = null;
                foreach (NetConnection connection in peer.Connections)
                {
                    if (connection.Tag != null && (int)connection.Tag == recipient) 
                    {
                        reci = connection;
                        break;
                    }
                }
                // When no connection carries the recipient id, the message is built but nothing is
                // sent.
                if (reci != null)
                {
                    peer.SendMessage(msg, reci, delivery, seqChnl);
                }
            }
            else
            {
                // Routing code 1 and the recipient id let the host forward to one peer; ids are
                // limited to 0..4 by the ranged write.
                msg.WriteRangedInteger(0, Network.messages.Length + Network.SpecialMessages, 1);
                msg.WriteRangedInteger(0, 4, recipient);
                FillMessage(msg, parameters);
                ((NetClient)peer).SendMessage(msg, delivery, seqChnl);
            }
        }

        /// <summary>
        /// Sends this instance to all peers except a given one with the given parameter data.
        /// </summary>
        public void SendToAllExcept(NetPeer peer, int exclude, object[] parameters)
        {
            NetOutgoingMessage msg = peer.CreateMessage();
            if (peer is NetServer)
            {
                FillMessage(msg, parameters);
                NetConnection excl = null;
                foreach (NetConnection connection in peer.Connections)
                {
                    if (connection.Tag != null && (int)connection.Tag == exclude) 
                    {
                        excl = connection;
                        break;
                    }
                }
                // When no connection carries the excluded id, the message goes to every
                // connection.
                if (excl != null)
                {
                    ((NetServer)peer).SendToAll(msg, excl, delivery, seqChnl);
                }
                else
                {
                    ((NetServer)peer).SendToAll(msg, null, delivery, seqChnl);
                }
            }
            else
            {
                // Routing code 2 and the excluded id ask the host to forward to everyone else.
                msg.WriteRangedInteger(0, Network.messages.Length + Network.SpecialMessages, 2);
                msg.WriteRangedInteger(0, 4, exclude);
                FillMessage(msg, parameters);
                ((NetClient)peer).SendMessage(msg, delivery, seqChnl);
            }
        }
        #region Server Only Interface
        /// <summary>
        /// [SERVER ONLY] Sends a message to a specific peer with the given network reciever's parameters.
        /// </summary>
        public void SendToPeer(NetPeer peer, int recipient, NetIncomingMessage inc)
        {
            // FillMessage wraps the incoming parameters in a relay header carrying the incoming
            // sender's tag, and the connection lookup below then picks the target.
            NetOutgoingMessage msg = peer.CreateMessage();
            FillMessage(msg, inc);
            NetConnection reci = null;
            foreach (NetConnection connection in peer.Connections)
            {
                if (connection.Tag != null && (int)connection.Tag == recipient)
                {
                    reci = connection;
                    break;
                }
            }
            if (reci != null)
            {
                peer.SendMessage(msg, reci, delivery, seqChnl);
            }
        }

        /// <summary>
        /// [SERVER ONLY] Sends a message to all peers other than the host, given an array of peer ids to exclude.
        /// </summary>
        public void SendToAllExcept(NetPeer peer, NetIncomingMessage inc, params int[] exclude)
        {
            NetOutgoingMessage msg = peer.CreateMessage();
            FillMessage(msg, inc);
            // Every connection that has a tag and is not in the exclusion list gets the message.
            // For example, with peers 0, 1 and 2 connected and exclude {1}, peers 0 and 2 receive
            // it.
            List<int> exc = new List<int>(exclude);
            List<NetConnection> include = new List<NetConnection>();
            foreach (NetConnection connection in peer.Connections)
            {
                if (connection.Tag != null && !exc.Contains((int)connection.Tag))
                {
                    include.Add(connection);
                }
            }
            // When every tagged connection is excluded, nothing is sent.
            if (include.Count > 0)
            {
                peer.SendMessage(msg, include, delivery, seqChnl);
            }
        }
        #endregion

        /// <summary>
        /// Recieves the given network data as a message, and calls the underlying method with the 
        /// given sender's ID and the network data's parameters, which have been parsed depending on the method's parameter types.
        /// </summary>
        public void Recieve(NetIncomingMessage inc, int senderId)
        {
            // The handler receives the sender id as its first argument, followed by the parameters
            // in descriptor order.
            List<object> par = new List<object>();
            par.Add(senderId);
            foreach (Tuple<ParameterType, bool, object> param in parameters)
            {
                par.Add(ReadParam(inc, param.Item1, param.Item2, param.Item3));
            }
            // The null target means the handler must be static and take exactly parameters.Length
            // + 1 arguments of matching types.
            func.Invoke(null, par.ToArray());
        }

        /// <summary>
        /// Reads a parameter from the given network reciever depending on it's given type and array-ness.
        /// </summary>
        private object ReadParam(NetIncomingMessage inc, ParameterType type, bool isArray, object paramProperty)
        {
            int amt = 1;
            object[] d = null;
            if (isArray)
            {
                // The array element count is the Int32 prefix that WriteParam writes.
                amt = inc.ReadInt32();
                // Every element takes at least one bit (a Boolean), so a count above the remaining
                // bits cannot be valid. For example, with 40 bits left a count of 50 is rejected
                // before any array is allocated, and negative counts are rejected too.
                if (amt < 0 || amt > inc.LengthBits - inc.Position)
                {
                    throw new InvalidDataException("Array length out of range.");
                }
                d = new object[amt];
            }

            for (int i = 0; i < amt; i++)
            {
                object ret = null;
                switch (type)
                {
                    case ParameterType.String:
                        ret = inc.ReadString();
                        break;
                    case ParameterType.Integer:
                        // The range must equal the writer's, since the number of bits read depends
                        // on it.
                        if (paramProperty != null)
                        {
                            Tuple<int, int> t = (Tuple<int, int>)paramProperty;
                            ret = inc.ReadRangedInteger(t.Item1, t.Item2);
                        }
                        else
                        {
                            ret = inc.ReadInt32();
                        }
                        break;
                    case ParameterType.Float:
                        ret = inc.ReadFloat();
                        break;
                    case ParameterType.Vector2:
                        ret = ReadVector2(inc, paramProperty);
                        break;
                    case ParameterType.SValue:
                        // An SValue arrives as an Int32 byte count followed by that many
                        // gzip-compressed bytes.
                        int size = inc.ReadInt32();
                        byte[] bytes = inc.ReadBytes(size);
                        using (MemoryStream mems = new MemoryStream(bytes))
                        using (GZipStream gzips = new GZipStream(mems, CompressionMode.Decompress))
                        using (MemoryStream mem = new MemoryStream())
                        {
                            // Unpack stops at MaxUnpackedSize while decompressing. The stream is
                            // then rewound so LoadStream reads from the first byte.
                            Unpack(gzips, mem);
                            mem.Seek(0, SeekOrigin.Begin);

                            using (BinaryReader br = new BinaryReader(mem))
                            {
                                ret = SValue.LoadStream(br);
                            }
                        }
                        break;
                    case ParameterType.Boolean:
                        ret = inc.ReadBoolean();
                        break;
                    case ParameterType.Bytes:
                        int nsize = inc.ReadInt32();
                        byte[] nbytes = inc.ReadBytes(nsize);
                        using (MemoryStream mems = new MemoryStream(nbytes))
                        using (GZipStream gzips = new GZipStream(mems, CompressionMode.Decompress))
                        using (MemoryStream mem = new MemoryStream())
                        {
                            Unpack(gzips, mem);
                            // The whole decompressed stream is copied out as the parameter value.
                            byte[] fbytes = new byte[mem.Length];
                            mem.Seek(0, SeekOrigin.Begin);
                            mem.Read(fbytes, 0, fbytes.Length);
                            ret = fbytes;
                        }
                        break;
                }

                // A single value returns on the first pass. Array values are collected into an
                // object[], so handlers receive array parameters as object[].
                if (!isArray)
                    return ret;
                d[i] = ret;
            }
            return d;
        }

        /// <summary>
        /// Writes the given data of the given type to the given message.
        /// </summary>
        private void WriteParam(NetOutgoingMessage msg, ParameterType type, bool isArray, object paramProperty, object data)
        {
            object toWrite = data;
            int amt = 1;
            if (isArray)
            {
                // Array data may be any IList, and its count is written as the Int32 prefix that
                // ReadParam expects.
                System.Collections.IList dat = (System.Collections.IList)data;
                amt = dat.Count;
                msg.Write(amt);
            }

            for (int i = 0; i < amt; i++)
            {
                if (isArray)
                {
                    toWrite = ((System.Collections.IList)data)[i];
                }
                switch (type)
                {
                    case ParameterType.String:
                        msg.Write((string)toWrite);
                        break;
                    case ParameterType.Integer:
                        if (paramProperty != null)
                        {
                            Tuple<int, int> t = (Tuple<int, int>)paramProperty;
                            // Values are clamped into the range before writing. For a range of (0,
                            // 10), 15 is sent as 10 and -3 as 0.
                            msg.WriteRangedInteger(t.Item1, t.Item2, Math.Max(t.Item1, Math.Min(t.Item2, (int)toWrite)));
                        }
                        else
                        {
                            msg.Write((int)toWrite);
                        }
                        break;
                    case ParameterType.Float:
                        msg.Write((float)toWrite);
                        break;
                    case ParameterType.Vector2:
                        Vector2 val = (Vector2)toWrite;
                        WriteVector2(msg, val, paramProperty);
                        break;
                    case ParameterType.SValue:
                        SValue v = (SValue)toWrite;
                        byte[] bytes;
                        using (MemoryStream mem = new MemoryStream())
                        using (BinaryWriter bw = new BinaryWriter(mem))
                        {
                            // The SValue is serialized to a plain byte array first, then
                            // compressed in a separate stream.
                            SValue.SaveStream(v, bw);
                            bytes = mem.ToArray();
                        }
                        using (MemoryStream mem = new MemoryStream())
                        using (GZipStream gz = new GZipStream(mem, CompressionMode.Compress))
                        {
                            gz.Write(bytes, 0, bytes.Length);
                            // Closing the GZipStream flushes its final block and footer.
                            // MemoryStream.ToArray still works on the closed stream, so cbytes
                            // holds the complete compressed data.
                            gz.Close();
                            byte[] cbytes = mem.ToArray();
                            // The compressed length prefix tells the reader how many bytes to pass
                            // to ReadBytes.
                            msg.Write(cbytes.Length);
                            msg.Write(cbytes);
                        }
                        break;
                    case ParameterType.Boolean:
                        msg.Write((bool)toWrite);
                        break;
                    // Byte arrays use the same compress-and-length-prefix layout as SValue,
                    // without the serialization step.
                    case ParameterType.Bytes:
                        byte[] tobytes = (byte[])toWrite;
                        using (MemoryStream mem = new MemoryStream())
                        using (GZipStream gz = new GZipStream(mem, CompressionMode.Compress))
                        {
                            gz.Write(tobytes, 0, tobytes.Length);
                            gz.Close();
                            byte[] cbytes = mem.ToArray();
                            msg.Write(cbytes.Length);
                            msg.Write(cbytes);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Unpacks a compressed parameter, refusing one that grows past MaxUnpackedSize.
        /// </summary>
        private static void Unpack(Stream from, MemoryStream to)
        {
            // Decompression proceeds in 81920-byte chunks.
            byte[] buffer = new byte[81920];
            int read;
            while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
            {
                // The check runs before writing, so the output never exceeds the cap. For example,
                // a stream already 10 bytes under 64 MiB that reads a 20-byte chunk throws instead
                // of growing.
                if (to.Length + read > MaxUnpackedSize)
                {
                    throw new InvalidDataException("Compressed parameter too large.");
                }
                to.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Writes the given data of the given type to the given message.
        /// </summary>
        private static void WriteVector2(NetOutgoingMessage msg, Vector2 val, object type)
        {
            // With no option, both components are sent as full 32-bit floats.
            if (type == null)
            {
                msg.Write(val.X);
                msg.Write(val.Y);
            }
            else
            {
                string t = (string)type;
                if (t == "pos")
                {
                    // "pos" uses fixed point at 1/16 unit, truncated toward zero. For example,
                    // 12.3 becomes 196 and reads back as 12.25, and the ±8191 range covers about
                    // ±511.94 units.
                    msg.WriteRangedInteger(-8191, 8191, (int)(val.X * 16));
                    msg.WriteRangedInteger(-8191, 8191, (int)(val.Y * 16));
                }
                else if (t == "dir")
                {
                    // "dir" keeps only the angle. Atan2 divided by pi lies in -1..1 and is packed
                    // into 8 bits, and the vector's length is discarded.
                    float dir = (float)(Math.Atan2(val.Y, val.X) / Math.PI);
                    msg.WriteSignedSingle(dir, 8);
                }
            }
        }

        /// <summary>
        /// Reads the given data of the given type to the given message.
        /// </summary>
        private static Vector2 ReadVector2(NetIncomingMessage msg, object type)
        {
            // The reader must mirror WriteVector2 exactly, because any difference in bits consumed
            // shifts every later field.
            if (type == null)
            {
                return new Vector2(msg.ReadFloat(), msg.ReadFloat());
            }
            else
            {
                string t = (string)type;
                if (t == "pos")
                {
                    float x = msg.ReadRangedInteger(-8191, 8191) / 16f;
                    float y = msg.ReadRangedInteger(-8191, 8191) / 16f;
                    return new Vector2(x, y);
                }
                else if (t == "dir")
                {
                    // The angle is restored and turned back into a unit vector. For example, (0,
                    // 1) is sent as 0.5, which gives pi/2 and roughly (0, 1).
                    double dir = msg.ReadSignedSingle(8) * Math.PI;
                    Vector2 ret = new Vector2((float)Math.Cos(dir), (float)Math.Sin(dir));
                    ret.Normalize();
                    return ret;
                }
            }
            // An unrecognized option string reads nothing and yields zero, matching the writer,
            // which writes nothing for it.
            return Vector2.Zero;
        }
    }
}
