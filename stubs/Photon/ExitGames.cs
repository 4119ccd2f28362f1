// Stand-in for Photon's client library (ExitGames.Client.Photon: Hashtable, PhotonPeer.RegisterType, Protocol):
// nothing goes on the wire; custom types are only recorded, and Protocol writes and reads big-endian numbers as Photon does.
using System;
using System.Collections.Generic;
using System.IO;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's Hashtable: a dictionary whose indexer gives null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public new object this[object key]
        {
            get { object v; return key != null && TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }
        public override string ToString()
        {
            var parts = new List<string>();
            foreach (var kv in this) parts.Add(kv.Key + "=" + kv.Value);
            return "{" + string.Join(", ", parts) + "}";
        }
    }
    public delegate short SerializeStreamMethod(MemoryStream outStream, object customObject);
    public delegate object DeserializeStreamMethod(MemoryStream inStream, short length);

    public enum ConnectionProtocol : byte { Udp = 0, Tcp = 1, WebSocket = 4, WebSocketSecure = 5 }
    public enum PeerStateValue : byte { Disconnected = 0, Connecting = 1, InitializingApplication = 10, Connected = 3, Disconnecting = 4 }

    public class PhotonPeer
    {
        internal static readonly Dictionary<Type, byte> CustomTypes = new Dictionary<Type, byte>();
        /// <summary>
        /// The serialize and deserialize methods are ignored, and only the pairing of type and code
        /// is recorded, so nothing is ever written or read on the wire; Photon keeps both methods
        /// to encode and decode the type.
        /// </summary>
        public static bool RegisterType(Type customType, byte code, SerializeStreamMethod serializeMethod, DeserializeStreamMethod constructor) => Register(customType, code);
        static bool Register(Type t, byte code)
        {
            if (CustomTypes.ContainsKey(t) || CustomTypes.ContainsValue(code)) return false;
            CustomTypes[t] = code;
            return true;
        }
    }

    public static class Protocol
    {
        public static void Serialize(int value, byte[] target, ref int targetOffset)
        {
            target[targetOffset++] = (byte)(value >> 24); target[targetOffset++] = (byte)(value >> 16);
            target[targetOffset++] = (byte)(value >> 8); target[targetOffset++] = (byte)value;
        }
        public static void Serialize(float value, byte[] target, ref int targetOffset)
            => Serialize(BitConverter.SingleToInt32Bits(value), target, ref targetOffset);
        public static void Deserialize(out int value, byte[] source, ref int offset)
        {
            value = (source[offset] << 24) | (source[offset + 1] << 16) | (source[offset + 2] << 8) | source[offset + 3]; offset += 4;
        }
        public static void Deserialize(out float value, byte[] source, ref int offset)
        {
            int bits; Deserialize(out bits, source, ref offset); value = BitConverter.Int32BitsToSingle(bits);
        }
    }
}
