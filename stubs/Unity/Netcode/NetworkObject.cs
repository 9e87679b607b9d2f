// Stand-in for Unity Netcode's NetworkObject and its spawn manager: ids, owner, spawn/despawn and
// the OnNetworkSpawn/OnNetworkDespawn calls on the object's NetworkBehaviours. The server's spawns
// and despawns are repeated on every client from the same prefab, with the same ids and owner.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Unity.Netcode
{
    public sealed class NetworkObject : MonoBehaviour
    {
        /// <summary>1-based place of the source prefab in NetworkConfig.Prefabs (0: none).</summary>
        [SerializeField] internal uint GlobalObjectIdHash;

        public ulong NetworkObjectId { get; internal set; }
        public ulong OwnerClientId { get; internal set; }
        public bool IsSpawned { get; internal set; }
        public bool IsPlayerObject { get; internal set; }
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsOwner => IsSpawned && NetworkManager != null && OwnerClientId == NetworkManager.LocalClientId;

        internal NetworkBehaviour[] Behaviours = new NetworkBehaviour[0];

        /// <summary>
        /// destroyWithScene is ignored in this stub, and so is the same argument of
        /// SpawnAsPlayerObject, whereas in Netcode it decides whether unloading the scene destroys
        /// the spawned object.
        /// </summary>
        public void Spawn(bool destroyWithScene = false) => SpawnInternal(NetworkManager.ServerClientId, false);

        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false) => SpawnInternal(clientId, true);

        public void Despawn(bool destroy = true)
        {
            if (NetworkManager == null || !NetworkManager.IsServer) throw new InvalidOperationException("Only server can despawn objects");
            NetworkManager.SpawnManager.Despawn(this, destroy);
        }

        void SpawnInternal(ulong ownerClientId, bool playerObject)
        {
            if (NetworkManager == null || !NetworkManager.IsListening)
                throw new InvalidOperationException("NetworkManager is not listening, start a server or host before spawning objects");
            if (!NetworkManager.IsServer) throw new InvalidOperationException("Only server can spawn NetworkObjects");
            if (IsSpawned) throw new InvalidOperationException("Object is already spawned");
            NetworkManager.SpawnManager.Spawn(this, ownerClientId, playerObject);
        }

        // Destroyed while spawned (scene change, Destroy): despawn first, as Netcode does.
        void OnDestroy()
        {
            if (IsSpawned && NetworkManager != null) NetworkManager.SpawnManager.Despawn(this, false);
        }
    }

    internal sealed class NetworkSpawnManager
    {
        internal readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new Dictionary<ulong, NetworkObject>();

        readonly NetworkManager _manager;
        ulong _nextId = 1;

        internal NetworkSpawnManager(NetworkManager manager) { _manager = manager; }

        /// <summary>Server: spawns here, then on every client (with the variables' values).</summary>
        internal void Spawn(NetworkObject obj, ulong ownerClientId, bool playerObject)
        {
            Register(obj, _nextId++, ownerClientId, playerObject);
            _manager.SendToClients(SpawnMessage(obj));
            foreach (var behaviour in obj.Behaviours)
                foreach (var variable in behaviour.NetworkVariableFields) variable.IsDirty = false;
            NotifySpawned(obj);
        }

        /// <summary>What a client needs to spawn the object: prefab, ids, owner, pose and the
        /// current value of every network variable.</summary>
        internal byte[] SpawnMessage(NetworkObject obj)
        {
            var w = NetworkManager.Message(Msg.Spawn);
            w.Write(obj.GlobalObjectIdHash);
            w.Write(obj.NetworkObjectId);
            w.Write(obj.OwnerClientId);
            w.Write(obj.IsPlayerObject);
            NetCodec.Write(w, obj.transform.position);
            NetCodec.Write(w, obj.transform.rotation);
            foreach (var behaviour in obj.Behaviours)
                foreach (var variable in behaviour.NetworkVariableFields) variable.WriteValue(w);
            return NetworkManager.Bytes(w);
        }

        /// <summary>Client: instantiates the server's object from the same prefab, without change
        /// events for the values it arrives with.</summary>
        internal void SpawnRemote(BinaryReader r)
        {
            uint prefab = r.ReadUInt32();
            ulong id = r.ReadUInt64(), owner = r.ReadUInt64();
            bool playerObject = r.ReadBoolean();
            var position = NetCodec.Read<Vector3>(r);
            var rotation = NetCodec.Read<Quaternion>(r);
            var prefabs = _manager.NetworkConfig.Prefabs.Prefabs;
            if (prefab == 0 || prefab > prefabs.Count || SpawnedObjects.ContainsKey(id)) return;
            // The prefab is looked up by its 1-based place in NetworkConfig.Prefabs, so every peer
            // must register the same prefabs in the same order; Netcode instead matches the
            // GlobalObjectIdHash generated for each prefab asset.
            var obj = UnityEngine.Object.Instantiate(prefabs[(int)prefab - 1].Prefab, position, rotation).GetComponent<NetworkObject>();
            Register(obj, id, owner, playerObject);
            foreach (var behaviour in obj.Behaviours)
                foreach (var variable in behaviour.NetworkVariableFields) variable.ReadValue(r, notify: false);
            NotifySpawned(obj);
        }

        void Register(NetworkObject obj, ulong id, ulong ownerClientId, bool playerObject)
        {
            obj.NetworkObjectId = id;
            obj.OwnerClientId = ownerClientId;
            obj.IsPlayerObject = playerObject;
            obj.IsSpawned = true;
            SpawnedObjects[id] = obj;
            if (playerObject && _manager.ConnectedClients.TryGetValue(ownerClientId, out var client)) client.PlayerObject = obj;
            obj.Behaviours = obj.GetComponentsInChildren<NetworkBehaviour>();
            foreach (var behaviour in obj.Behaviours) behaviour.InitializeVariables(obj);
        }

        static void NotifySpawned(NetworkObject obj)
        {
            foreach (var behaviour in obj.Behaviours)
            {
                try { behaviour.OnNetworkSpawn(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>On the server, despawns on every client too.</summary>
        internal void Despawn(NetworkObject obj, bool destroy)
        {
            if (!obj.IsSpawned) return;
            if (_manager.IsServer)
            {
                var w = NetworkManager.Message(Msg.Despawn);
                w.Write(obj.NetworkObjectId);
                _manager.SendToClients(NetworkManager.Bytes(w));
            }
            foreach (var behaviour in obj.Behaviours)
            {
                try { behaviour.OnNetworkDespawn(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            obj.IsSpawned = false;
            SpawnedObjects.Remove(obj.NetworkObjectId);
            if (obj.IsPlayerObject && _manager.ConnectedClients.TryGetValue(obj.OwnerClientId, out var client)
                && ReferenceEquals(client.PlayerObject, obj))
                client.PlayerObject = null;
            if (destroy) UnityEngine.Object.Destroy(obj.gameObject);
        }

        internal void DespawnAll()
        {
            foreach (var obj in new List<NetworkObject>(SpawnedObjects.Values)) Despawn(obj, true);
        }
    }
}
