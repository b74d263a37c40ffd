// Replacement for Mirror, the networking library (Mirror, Mirror.SimpleWeb): the members the game
// calls, carrying messages between processes over TCP on 127.0.0.1 and the transport's port. A
// message is one line: its type's full name and its fields as JSON. Received messages are handled
// on the frame loop's thread each frame. Mirror's weaver is not rebuilt: [Command], [ClientRpc]
// and [Server] calls run where they are made.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

namespace Mirror
{
    public interface NetworkMessage { }

    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }

    public struct SpawnMessage : NetworkMessage { public uint netId; public string prefab; public Vector3 position; public bool isLocal; public Dictionary<string, string> vars; }
    public struct SyncVarMessage : NetworkMessage { public uint netId; public string key, value; }
    public struct ObjectDestroyMessage : NetworkMessage { public uint netId; }

    public class NetworkConnection
    {
        public int connectionId;
        internal TcpClient socket;
        internal StreamWriter writer;

        public void Send<T>(T message) where T : struct, NetworkMessage
        {
            try { lock (this) writer.WriteLine(typeof(T).FullName + " " + JsonConvert.SerializeObject(message)); }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
        }

        /// <summary>Reads lines until the socket closes, queueing them; null marks the end.</summary>
        internal void Read(ConcurrentQueue<(NetworkConnection, string)> inbox)
        {
            writer = new StreamWriter(socket.GetStream()) { AutoFlush = true };
            new Thread(() =>
            {
                try { using var r = new StreamReader(socket.GetStream()); for (string l; (l = r.ReadLine()) != null;) inbox.Enqueue((this, l)); }
                catch (Exception) { }
                inbox.Enqueue((this, null));
            }) { IsBackground = true }.Start();
        }

        internal void Close() => socket?.Close();
    }

    public class NetworkConnectionToClient : NetworkConnection { public NetworkIdentity identity; }

    static class Wire
    {
        public static (string, string) Split(string line) { int i = line.IndexOf(' '); return (line[..i], line[(i + 1)..]); }
        public static IEnumerable<(string, FieldInfo, NetworkBehaviour)> SyncVars(NetworkIdentity id) =>
            id.GetComponents().SelectMany(b => b.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => f.IsDefined(typeof(SyncVarAttribute))).Select(f => (b.GetType().Name + "." + f.Name, f, b)));
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public uint netId { get; internal set; }
        public bool isServer { get; internal set; }
        public bool isClient { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        internal string prefab;
        internal Dictionary<string, string> sent = new();
        internal IEnumerable<NetworkBehaviour> GetComponents() => gameObject.components.OfType<NetworkBehaviour>();
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity identity => GetComponent<NetworkIdentity>();
        public bool isServer => identity && identity.isServer;
        public bool isClient => identity && identity.isClient;
        public bool isLocalPlayer => identity && identity.isLocalPlayer;
    }

    public static class NetworkServer
    {
        public static bool active { get; private set; }
        static TcpListener listener;
        static readonly ConcurrentQueue<(NetworkConnection, string)> inbox = new();
        static readonly Dictionary<string, Action<NetworkConnectionToClient, string>> handlers = new();
        static readonly List<NetworkConnectionToClient> connections = new();
        static readonly List<NetworkIdentity> spawned = new(), pending = new();
        static uint nextId;

        internal static void Listen(ushort port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            active = true;
            var l = listener;
            new Thread(() =>
            {
                try { for (int id = 1; ; id++) { var c = new NetworkConnectionToClient { connectionId = id, socket = l.AcceptTcpClient() }; c.Read(inbox); } }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        internal static void Shutdown()
        {
            listener?.Stop();
            foreach (var c in connections) c.Close();
            connections.Clear(); spawned.Clear(); pending.Clear(); inbox.Clear();
            active = false;
        }

        /// <summary>
        /// requireAuthentication is ignored here, so the handler runs for messages from every
        /// connection. In Mirror, true makes the server refuse messages from connections that have
        /// not authenticated.
        /// </summary>
        public static void RegisterHandler<T>(Action<NetworkConnectionToClient, T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage =>
            handlers[typeof(T).FullName] = (c, json) => handler(c, JsonConvert.DeserializeObject<T>(json));
        public static void UnregisterHandler<T>() where T : struct, NetworkMessage => handlers.Remove(typeof(T).FullName);
        public static void SendToAll<T>(T message) where T : struct, NetworkMessage { foreach (var c in connections) c.Send(message); }
        /// <summary>Every connected client counts as ready.</summary>
        public static void SendToReady<T>(T message) where T : struct, NetworkMessage => SendToAll(message);

        /// <summary>
        /// This always returns true and only queues the player, which the next Update spawns.
        /// Mirror returns false when the object has no NetworkIdentity or the connection already
        /// has a player, and it spawns the player within the call.
        /// </summary>
        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            var id = player.GetComponent<NetworkIdentity>();
            id.netId = ++nextId;
            id.isServer = true;
            id.prefab = player.name.Replace("(Clone)", "");
            conn.identity = id;
            pending.Add(id);
            return true;
        }

        static SpawnMessage Spawn(NetworkIdentity id, NetworkConnectionToClient to) => new()
        {
            netId = id.netId, prefab = id.prefab, position = id.transform.position, isLocal = to.identity == id,
            vars = id.sent
        };

        static Dictionary<string, string> Vars(NetworkIdentity id) =>
            Wire.SyncVars(id).ToDictionary(v => v.Item1, v => JsonConvert.SerializeObject(v.Item2.GetValue(v.Item3)));

        internal static void Update()
        {
            while (inbox.TryDequeue(out var item))
            {
                var conn = (NetworkConnectionToClient)item.Item1;
                if (item.Item2 == null)
                {
                    connections.Remove(conn);
                    if (conn.identity)
                    {
                        spawned.Remove(conn.identity);
                        SendToAll(new ObjectDestroyMessage { netId = conn.identity.netId });
                        UnityEngine.Object.Destroy(conn.identity.gameObject);
                    }
                    continue;
                }
                if (!connections.Contains(conn))
                {
                    connections.Add(conn);
                    foreach (var s in spawned.Where(s => s)) conn.Send(Spawn(s, conn));
                }
                var (type, json) = Wire.Split(item.Item2);
                if (handlers.TryGetValue(type, out var h))
                    try { h(conn, json); } catch (Exception e) { Debug.LogError(e); }
            }
            foreach (var id in pending.Where(i => i))
            {
                id.sent = Vars(id);
                foreach (var c in connections) c.Send(Spawn(id, c));
                spawned.Add(id);
            }
            pending.Clear();
            // Every frame, each SyncVar is serialized to JSON and compared with what was last
            // sent, and each change goes to every connection at once. Mirror instead sends dirty
            // SyncVars at each behaviour's syncInterval.
            foreach (var id in spawned.Where(s => s))
                foreach (var (key, f, b) in Wire.SyncVars(id))
                {
                    var value = JsonConvert.SerializeObject(f.GetValue(b));
                    if (id.sent.TryGetValue(key, out var old) && old == value) continue;
                    id.sent[key] = value;
                    SendToAll(new SyncVarMessage { netId = id.netId, key = key, value = value });
                }
        }
    }

    public static class NetworkClient
    {
        public static bool active { get; private set; }
        static NetworkConnection connection;
        static readonly ConcurrentQueue<(NetworkConnection, string)> inbox = new();
        static readonly Dictionary<string, Action<string>> handlers = new();
        static readonly Dictionary<uint, NetworkIdentity> spawned = new();
        static bool connected;

        internal static void Connect(Uri uri)
        {
            active = true;
            var c = connection = new NetworkConnection { socket = new TcpClient() };
            c.socket.ConnectAsync(uri.Host, uri.Port).ContinueWith(t =>
            {
                if (t.IsFaulted) { Debug.LogError("Client could not connect to " + uri + ": " + t.Exception.InnerException.Message); inbox.Enqueue((c, null)); }
                else { c.Read(inbox); inbox.Enqueue((c, "")); }
            });
        }

        internal static void Shutdown()
        {
            connection?.Close();
            connection = null;
            active = connected = false;
            spawned.Clear();
            inbox.Clear();
        }

        /// <summary>
        /// requireAuthentication is ignored here too.
        /// </summary>
        public static void RegisterHandler<T>(Action<T> handler, bool requireAuthentication = true) where T : struct, NetworkMessage =>
            handlers[typeof(T).FullName] = json => handler(JsonConvert.DeserializeObject<T>(json));
        public static void UnregisterHandler<T>() where T : struct, NetworkMessage => handlers.Remove(typeof(T).FullName);
        /// <summary>
        /// A message sent before the connection completes is dropped without notice, whereas Mirror
        /// logs an error for a send while not connected.
        /// </summary>
        public static void Send<T>(T message) where T : struct, NetworkMessage { if (connected) connection.Send(message); }

        internal static void Update(NetworkManager manager)
        {
            while (inbox.TryDequeue(out var item))
            {
                if (item.Item1 != connection) continue;
                if (item.Item2 == null) { Debug.Log("Client disconnected"); active = connected = false; continue; }
                if (item.Item2 == "") { connected = true; manager.OnClientConnect(); continue; }
                var (type, json) = Wire.Split(item.Item2);
                try { Handle(manager, type, json); } catch (Exception e) { Debug.LogError(e); }
            }
        }

        static void Handle(NetworkManager manager, string type, string json)
        {
            if (type == typeof(SpawnMessage).FullName)
            {
                var m = JsonConvert.DeserializeObject<SpawnMessage>(json);
                var prefab = manager.spawnPrefabs.FirstOrDefault(p => p.name == m.prefab);
                if (prefab == null) { Debug.LogError("No spawnable prefab named " + m.prefab); return; }
                // Objects are always spawned with identity rotation, because this SpawnMessage
                // carries no rotation. Mirror's spawn message carries both rotation and scale.
                var go = UnityEngine.Object.Instantiate(prefab, m.position, Quaternion.identity);
                var id = go.GetComponent<NetworkIdentity>();
                id.netId = m.netId;
                id.isClient = true;
                id.isLocalPlayer = m.isLocal;
                foreach (var (key, f, b) in Wire.SyncVars(id))
                    if (m.vars.TryGetValue(key, out var v)) f.SetValue(b, JsonConvert.DeserializeObject(v, f.FieldType));
                spawned[m.netId] = id;
            }
            else if (type == typeof(SyncVarMessage).FullName)
            {
                var m = JsonConvert.DeserializeObject<SyncVarMessage>(json);
                if (!spawned.TryGetValue(m.netId, out var id) || !id) return;
                var (key, f, b) = Wire.SyncVars(id).First(v => v.Item1 == m.key);
                var old = f.GetValue(b);
                var value = JsonConvert.DeserializeObject(m.value, f.FieldType);
                f.SetValue(b, value);
                var hook = f.GetCustomAttribute<SyncVarAttribute>().hook;
                if (hook != null) Host.Call(b, hook, old, value);
            }
            else if (type == typeof(ObjectDestroyMessage).FullName)
            {
                var m = JsonConvert.DeserializeObject<ObjectDestroyMessage>(json);
                if (spawned.Remove(m.netId, out var id)) UnityEngine.Object.Destroy(id.gameObject);
            }
            else if (handlers.TryGetValue(type, out var h)) h(json);
        }
    }

    public class Transport : MonoBehaviour { }

    public class NetworkManager : MonoBehaviour
    {
        public Transport transport;
        public List<GameObject> spawnPrefabs = new();

        public virtual void Start() { }

        public void StartServer()
        {
            var port = ((SimpleWeb.SimpleWebTransport)transport).port;
            NetworkServer.Listen(port);
            Debug.Log("Server listening on 127.0.0.1:" + port);
            OnStartServer();
        }

        public void StartClient(Uri uri) => NetworkClient.Connect(uri);

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            OnStopServer();
            NetworkServer.Shutdown();
        }

        public void StopClient()
        {
            if (!NetworkClient.active) return;
            OnStopClient();
            NetworkClient.Shutdown();
        }

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        /// <summary>
        /// This is empty here. Mirror's base OnClientConnect marks the client ready and, when
        /// autoCreatePlayer is set, asks the server for a player.
        /// </summary>
        public virtual void OnClientConnect() { }
        public virtual void OnStopClient() { }

        void LateUpdate()
        {
            if (NetworkServer.active) NetworkServer.Update();
            if (NetworkClient.active) NetworkClient.Update(this);
        }

        void OnDestroy()
        {
            StopClient();
            StopServer();
        }
    }
}

namespace Mirror.SimpleWeb
{
    public class SimpleWebTransport : Transport
    {
        public ushort port = 7778;
        public bool clientUseWss;
    }
}
