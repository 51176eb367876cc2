using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Lidgren.Network;

namespace TiltedEngine.Networking
{
    /// <summary>
    /// Represents a tool to create new network messages from methods/functions.
    /// </summary>
    internal class NetworkMessageBuilder
    {
        /// <summary>
        /// Each Add call appends to the format. The call order fixes both the wire order and the
        /// order of handler arguments after the sender id.
        /// </summary>
        private string name;
        /// <summary>
        /// id + Network.SpecialMessages must fit the header range, so id may not exceed
        /// Network.messages.Length.
        /// </summary>
        private int id;
        /// <summary>
        /// Invoked with a null target, so this must be a static method whose signature matches the
        /// added parameters.
        /// </summary>
        private MethodInfo func;
        private NetDeliveryMethod delivery;
        private List<Tuple<ParameterType, bool, object>> parameters;

        /// <summary>
        /// Creates a new network message builder with the given information.
        /// </summary>
        public NetworkMessageBuilder(string name, int id, MethodInfo func, NetDeliveryMethod delivery)
        {
            this.name = name;
            this.id = id;
            this.func = func;
            this.delivery = delivery;
            parameters = new List<Tuple<ParameterType, bool, object>>();
        }

        #region Of Type ParameterType
        /// <summary>
        /// Adds a string parameter to the network message format.
        /// </summary>
        /// <param name="isArray">Whether or not the parameter is an array of this type.</param>
        public void AddString(bool isArray)
        {
            parameters.Add(new Tuple<ParameterType, bool, object>(ParameterType.String, isArray, null));
        }
        /// <summary>
        /// Adds an integer parameter to the network message format.
        /// </summary>
        /// <param name="isArray">Whether or not the parameter is an array of this type.</param>
        public void AddInteger(bool isArray)
        {
            parameters.Add(new Tuple<ParameterType, bool, object>(ParameterType.Integer, isArray, null));
        }
        /// <summary>
        /// Adds an integer parameter, limited within a given lower and upper bound, to the network message format.
        /// </summary>
        /// <param name="isArray">Whether or not the parameter is an array of this type.</param>
        /// <param name="min">The lower bound.</param>
        /// <param name="max">The upper bound.</param>
        public void AddInteger(bool isArray, int min, int max)
        {
            // min must not exceed max. Values outside are clamped when sending, not rejected.
            parameters.Add(new Tuple<ParameterType, bool, object>(ParameterType.Integer, isArray, new Tuple<int, int>(min, max)));
        }
        /// <summary>
        /// Adds a floating-point parameter to the network message format.
        /// </summary>
        /// <param name="isArray">Whether or not the parameter is an array of this type.</param>
        public void AddFloat(bool isArray)
        {
            parameters.Add(new Tuple<ParameterType, bool, object>(ParameterType.Float, isArray, null));
        }
        /// <summary>
        /// Adds a Vector2 parameter to the network message format.
        /// </summary>
        /// <param name="isArray">Whether or not the parameter is an array of this type.</param>
        public void AddVector2(bool isArray)
        {
            parameters.Add(new Tuple<ParameterType, bool, object>(ParameterType.Vector2, isArray, null));
        }
        /// <summary>
        /// Adds a Vector2 parameter to the network message format, serialized depending on the given type.
        /// </summary>
        /// <param name="isArray">Whether or not the parameter is an array of this type.</param>
        /// <param name="type">The serialization type.</param>
        public void AddVector2(bool isArray, string type)
        {
            // Only "pos" and "dir" have an encoding. Any other string sends nothing and is
            // received as Vector2.Zero.
            parameters.Add(new Tuple<ParameterType, bool, object>(ParameterType.Vector2, isArray, type));
        }
        /// <summary>
        /// Adds an SValue parameter to the network message format.
        /// </summary>
        /// <param name="isArray">Whether or not the parameter is an array of this type.</param>
        public void AddSValue(bool isArray)
        {
            parameters.Add(new Tuple<ParameterType, bool, object>(ParameterType.SValue, isArray, null));
        }
        /// <summary>
        /// Adds a boolean parameter to the network message format.
        /// </summary>
        /// <param name="isArray">Whether or not the parameter is an array of this type.</param>
        public void AddBoolean(bool isArray)
        {
            parameters.Add(new Tuple<ParameterType, bool, object>(ParameterType.Boolean, isArray, null));
        }
        /// <summary>
        /// Adds a byte-array parameter to the network message format.
        /// </summary>
        /// <param name="isArray">Whether or not the parameter is an array of this type.</param>
        public void AddBytes(bool isArray)
        {
            parameters.Add(new Tuple<ParameterType, bool, object>(ParameterType.Bytes, isArray, null));
        }
        #endregion

        /// <summary>
        /// Completes the builder and creates a new message of it's type description.
        /// </summary>
        public NetworkMessage FinishMessage(int seqChnl = -1)
        {
            // The list is copied, so parameters added after this call do not affect the returned
            // message. -1 lets the message pick its sequence channel from the delivery method and
            // id.
            return new NetworkMessage(name, id, func, delivery, parameters.ToArray(), seqChnl);
        }
    }
}
