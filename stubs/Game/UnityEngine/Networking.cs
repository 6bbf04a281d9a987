// Stand-in for the engine's networking: single-player host (server active), network ids, and real byte serialisation.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Networking
{
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        internal readonly uint id;
        internal NetworkInstanceId(uint value) { id = value; }
        public static readonly NetworkInstanceId Invalid = new NetworkInstanceId(uint.MaxValue);
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.id == b.id;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.id != b.id;
        public bool Equals(NetworkInstanceId other) => id == other.id;
        public override bool Equals(object obj) => obj is NetworkInstanceId o && o.id == id;
        public override int GetHashCode() => (int)id;
        public override string ToString() => id.ToString();
    }

    public class NetworkIdentity : MonoBehaviour
    {
        static uint next = 1;
        internal static readonly Dictionary<uint, NetworkIdentity> byId = new Dictionary<uint, NetworkIdentity>();
        // Ids live outside the component, so an instantiated copy never inherits its template's id.
        static readonly ConditionalWeakTable<NetworkIdentity, StrongBox<uint>> ids = new ConditionalWeakTable<NetworkIdentity, StrongBox<uint>>();
        public NetworkInstanceId netId
        {
            get
            {
                var box = ids.GetValue(this, _ => new StrongBox<uint>(0));
                if (box.Value == 0) { box.Value = next++; byId[box.Value] = this; }
                return new NetworkInstanceId(box.Value);
            }
        }
        void OnDestroy() { if (ids.TryGetValue(this, out var box)) byId.Remove(box.Value); }
    }

    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkInstanceId netId
        {
            get
            {
                var identity = GetComponent<NetworkIdentity>();
                return identity ? identity.netId : NetworkInstanceId.Invalid;
            }
        }
    }

    public static class NetworkServer
    {
        public static bool active = true;
        public static void Spawn(GameObject obj)
        {
            var identity = obj ? obj.GetComponent<NetworkIdentity>() : null;
            if (identity) _ = identity.netId;
        }
        public static void Destroy(GameObject obj) { if (obj) Object.Destroy(obj); }
        public static GameObject FindLocalObject(NetworkInstanceId netId)
            => NetworkIdentity.byId.TryGetValue(netId.id, out var identity) && identity ? identity.gameObject : null;
    }

    // Object references travel as instance ids in a table shared by writer and reader (one process).
    internal static class ObjectTable
    {
        static readonly Dictionary<int, GameObject> objects = new Dictionary<int, GameObject>();
        public static int Put(GameObject go)
        {
            if (!go) return 0;
            objects[go.GetInstanceID()] = go;
            return go.GetInstanceID();
        }
        public static GameObject Get(int id) => id != 0 && objects.TryGetValue(id, out var go) && go ? go : null;
    }

    public class NetworkWriter
    {
        readonly List<byte> bytes = new List<byte>();
        internal byte[] ToArray() => bytes.ToArray();
        void Put(byte[] b) { if (!BitConverter.IsLittleEndian) Array.Reverse(b); bytes.AddRange(b); }
        public void Write(byte v) => bytes.Add(v);
        public void Write(bool v) => bytes.Add(v ? (byte)1 : (byte)0);
        public void Write(int v) => Put(BitConverter.GetBytes(v));
        public void Write(float v) => Put(BitConverter.GetBytes(v));
        public void Write(Vector3 v) { Write(v.x); Write(v.y); Write(v.z); }
        public void Write(NetworkInstanceId v) => Put(BitConverter.GetBytes(v.id));
        public void Write(GameObject v) => Write(ObjectTable.Put(v));
    }

    public class NetworkReader
    {
        readonly byte[] buffer;
        int pos;
        public NetworkReader(byte[] buffer) { this.buffer = buffer ?? new byte[0]; }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }
        byte[] Take(int n)
        {
            if (pos + n > buffer.Length) throw new IndexOutOfRangeException($"NetworkReader: read past the end ({pos}+{n} > {buffer.Length})");
            var b = new byte[n];
            Array.Copy(buffer, pos, b, 0, n);
            pos += n;
            if (!BitConverter.IsLittleEndian) Array.Reverse(b);
            return b;
        }
        public byte ReadByte() => Take(1)[0];
        public bool ReadBoolean() => Take(1)[0] != 0;
        public int ReadInt32() => BitConverter.ToInt32(Take(4), 0);
        uint ReadUInt32() => BitConverter.ToUInt32(Take(4), 0);
        public float ReadSingle() => BitConverter.ToSingle(Take(4), 0);
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadUInt32());
        public GameObject ReadGameObject() => ObjectTable.Get(ReadInt32());
    }
}
