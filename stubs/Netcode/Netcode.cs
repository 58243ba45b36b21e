// Plain stand-in for Unity Netcode for GameObjects: RPCs run where they are called, variables and lists keep their
// value locally, and processes connect over plain TCP on loopback, polled each frame. No state is replicated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Unity.Netcode
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        /// <summary>
        /// RequireOwnership is only stored here; Netcode rejects a ServerRpc call from a non-owner
        /// when it is true.
        /// </summary>
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public enum NetworkVariableReadPermission { Everyone }
    public enum NetworkVariableWritePermission { Server, Owner }

    [Serializable]
    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        [NonSerialized] public OnValueChangedDelegate OnValueChanged;
        [SerializeField] T value;
        public NetworkVariableReadPermission ReadPerm;
        public NetworkVariableWritePermission WritePerm;

        public NetworkVariable() { }

        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            this.value = value;
            ReadPerm = readPerm;
            WritePerm = writePerm;
        }

        public T Value
        {
            get => value;
            // Write permission is never checked in this stub, whereas Netcode refuses a client's
            // write to a server-write variable.
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    public struct NetworkListEvent<T>
    {
        public enum EventType { Add, Remove, Value }
        public EventType Type;
        public T Value;
        public int Index;
    }

    public class NetworkList<T> : IEnumerable<T> where T : unmanaged, IEquatable<T>
    {
        public delegate void OnListChangedDelegate(NetworkListEvent<T> changeEvent);
        public event OnListChangedDelegate OnListChanged;
        readonly List<T> list = new List<T>();

        public int Count => list.Count;
        public int IndexOf(T item) => list.IndexOf(item);

        public T this[int index]
        {
            get => list[index];
            set
            {
                list[index] = value;
                Changed(NetworkListEvent<T>.EventType.Value, value, index);
            }
        }

        public void Add(T item)
        {
            list.Add(item);
            Changed(NetworkListEvent<T>.EventType.Add, item, list.Count - 1);
        }

        public bool Remove(T item)
        {
            int index = list.IndexOf(item);
            if (index < 0) return false;
            list.RemoveAt(index);
            Changed(NetworkListEvent<T>.EventType.Remove, item, index);
            return true;
        }

        void Changed(NetworkListEvent<T>.EventType type, T value, int index) =>
            OnListChanged?.Invoke(new NetworkListEvent<T> { Type = type, Value = value, Index = index });

        public IEnumerator<T> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IReaderWriter { }

    public class BufferSerializer<T> where T : IReaderWriter
    {
        /// <summary>
        /// SerializeValue does nothing in this stub, while in Netcode it reads or writes the value.
        /// </summary>
        public void SerializeValue<V>(ref V value) { }
    }

    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId { get; internal set; }
        public bool IsPlayerObject { get; internal set; }
        public bool IsLocalPlayer => IsPlayerObject && NetworkManager.Singleton && OwnerClientId == NetworkManager.Singleton.LocalClientId;

        public void Spawn(bool destroyWithScene = false)
        {
            // Spawn here only calls OnNetworkSpawn on child behaviours and sends nothing. Netcode
            // requires the server to spawn and replicates the object to clients.
            foreach (NetworkBehaviour b in GetComponentsInChildren<NetworkBehaviour>()) b.OnNetworkSpawn();
        }

        public void Despawn(bool destroy = true)
        {
            if (destroy) Destroy(gameObject);
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        NetworkObject Owner => transform.root.GetComponent<NetworkObject>();
        public bool IsServer => NetworkManager.Singleton && NetworkManager.Singleton.IsServer;
        public bool IsHost => NetworkManager.Singleton && NetworkManager.Singleton.IsHost;
        public bool IsOwner => Owner != null && NetworkManager.Singleton && Owner.OwnerClientId == NetworkManager.Singleton.LocalClientId;
        public bool IsLocalPlayer => Owner != null && Owner.IsLocalPlayer;
        public ulong OwnerClientId => Owner != null ? Owner.OwnerClientId : 0;
        public virtual void OnNetworkSpawn() { }
        public virtual void OnDestroy() { }
    }

    public class NetworkClient
    {
        public NetworkObject PlayerObject;
    }

    [Serializable]
    public class NetworkConfig
    {
        public NetworkTransport NetworkTransport;
        public GameObject PlayerPrefab;
    }

    /// <summary>Where a host listens and a client connects; it keeps the round-trip times measured at the handshake.</summary>
    public abstract class NetworkTransport : MonoBehaviour
    {
        internal readonly Dictionary<ulong, ulong> rtts = new Dictionary<ulong, ulong>();
        /// <summary>
        /// The value returned is the handshake round trip, or 0 for an unknown client, not a
        /// round-trip time that keeps updating as the transport measures it.
        /// </summary>
        public ulong GetCurrentRtt(ulong clientId) => rtts.TryGetValue(clientId, out ulong rtt) ? rtt : 0;
        internal abstract TcpListener Listen();
        internal abstract IPEndPoint ServerEndPoint();
        internal virtual void Stop() { }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public NetworkConfig NetworkConfig = new NetworkConfig();
        public event Action OnServerStarted;
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;
        public Dictionary<ulong, NetworkClient> ConnectedClients { get; } = new Dictionary<ulong, NetworkClient>();
        public NetworkClient LocalClient { get; private set; }
        public ulong LocalClientId { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsListening { get; private set; }

        NetworkTransport transport;
        TcpListener listener;
        Socket server;
        bool connectFailed;
        ulong nextClientId = 1;
        readonly Dictionary<ulong, Socket> peers = new Dictionary<ulong, Socket>();
        readonly Dictionary<ulong, long> handshakeSent = new Dictionary<ulong, long>();
        readonly Stopwatch clock = Stopwatch.StartNew();

        void Awake() => Singleton = this;
        void OnDestroy() => Shutdown();

        public bool StartHost()
        {
            if (IsListening) return false;
            transport = NetworkConfig.NetworkTransport;
            try
            {
                listener = transport.Listen();
            }
            catch (Exception e)
            {
                Debug.Log("[Netcode] cannot listen: " + e.Message);
                return false;
            }
            IsServer = IsHost = IsListening = true;
            LocalClientId = 0;
            LocalClient = AddClient(0);
            OnServerStarted?.Invoke();
            OnClientConnectedCallback?.Invoke(0);
            return true;
        }

        public bool StartClient()
        {
            if (IsListening) return false;
            transport = NetworkConfig.NetworkTransport;
            IsListening = true;
            handshakeSent[0] = clock.ElapsedMilliseconds;
            try
            {
                server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                server.Connect(transport.ServerEndPoint());
            }
            catch (Exception e)
            {
                Debug.Log("[Netcode] failed to connect to the server: " + e.Message);
                connectFailed = true;
            }
            return true;
        }

        public void Shutdown()
        {
            listener?.Stop();
            listener = null;
            server?.Close();
            server = null;
            foreach (Socket peer in peers.Values) peer.Close();
            peers.Clear();
            if (transport) transport.Stop();
            ConnectedClients.Clear();
            LocalClient = null;
            IsServer = IsHost = IsListening = false;
        }

        NetworkClient AddClient(ulong id)
        {
            NetworkObject player = Instantiate(NetworkConfig.PlayerPrefab).GetComponent<NetworkObject>();
            player.OwnerClientId = id;
            player.IsPlayerObject = true;
            player.Spawn();
            return ConnectedClients[id] = new NetworkClient { PlayerObject = player };
        }

        void Update()
        {
            if (connectFailed)
            {
                connectFailed = false;
                Shutdown();
                OnClientDisconnectCallback?.Invoke(LocalClientId);
            }
            if (listener != null) PollHost();
            if (server == null || LocalClient != null) return;
            string id = Receive(server, out bool closed);
            connectFailed = closed;
            if (id != null)
            {
                LocalClientId = ulong.Parse(id);
                transport.rtts[LocalClientId] = (ulong)(clock.ElapsedMilliseconds - handshakeSent[0]);
                server.Send(Encoding.ASCII.GetBytes("ack\n"));
                LocalClient = AddClient(LocalClientId);
                OnClientConnectedCallback?.Invoke(LocalClientId);
            }
        }

        void PollHost()
        {
            while (listener.Pending())
            {
                Socket peer = listener.AcceptSocket();
                ulong id = nextClientId++;
                peers[id] = peer;
                handshakeSent[id] = clock.ElapsedMilliseconds;
                peer.Send(Encoding.ASCII.GetBytes(id + "\n"));
                AddClient(id);
                OnClientConnectedCallback?.Invoke(id);
            }
            foreach (var (id, peer) in peers.ToList())
            {
                if (Receive(peer, out bool closed) != null) transport.rtts[id] = (ulong)(clock.ElapsedMilliseconds - handshakeSent[id]);
                if (!closed) continue;
                peer.Close();
                peers.Remove(id);
                OnClientDisconnectCallback?.Invoke(id);
                Destroy(ConnectedClients[id].PlayerObject.gameObject);
                ConnectedClients.Remove(id);
            }
        }

        static string Receive(Socket socket, out bool closed)
        {
            closed = false;
            try
            {
                if (!socket.Poll(0, SelectMode.SelectRead)) return null;
                byte[] buffer = new byte[Math.Max(socket.Available, 1)];
                int read = socket.Receive(buffer);
                closed = read == 0;
                return closed ? null : Encoding.ASCII.GetString(buffer, 0, read).Trim();
            }
            catch (SocketException)
            {
                closed = true;
                return null;
            }
        }
    }
}

namespace Unity.Netcode.Components
{
    public class NetworkAnimator : NetworkBehaviour
    {
        public void SetTrigger(string triggerName) => GetComponent<Animator>().SetTrigger(triggerName);
    }

    public class NetworkRigidbody : NetworkBehaviour { }
}
