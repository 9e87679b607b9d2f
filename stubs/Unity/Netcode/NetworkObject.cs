// Stand-in for Unity Netcode's NetworkObject and its spawn manager: ids, owner, spawn/despawn and
// the OnNetworkSpawn/OnNetworkDespawn calls on the object's NetworkBehaviours.
using System;
using System.Collections.Generic;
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
        public bool DestroyWithScene { get; set; }
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsOwner => IsSpawned && NetworkManager != null && OwnerClientId == NetworkManager.LocalClientId;
        public bool IsLocalPlayer => IsPlayerObject && IsOwner;

        internal NetworkBehaviour[] Behaviours = new NetworkBehaviour[0];

        public void Spawn(bool destroyWithScene = false) => SpawnInternal(NetworkManager.ServerClientId, false, destroyWithScene);

        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false) => SpawnInternal(clientId, true, destroyWithScene);

        public void Despawn(bool destroy = true)
        {
            if (NetworkManager == null || !NetworkManager.IsServer) throw new InvalidOperationException("Only server can despawn objects");
            NetworkManager.SpawnManager.Despawn(this, destroy);
        }

        void SpawnInternal(ulong ownerClientId, bool playerObject, bool destroyWithScene)
        {
            if (NetworkManager == null || !NetworkManager.IsListening)
                throw new InvalidOperationException("NetworkManager is not listening, start a server or host before spawning objects");
            if (!NetworkManager.IsServer) throw new InvalidOperationException("Only server can spawn NetworkObjects");
            if (IsSpawned) throw new InvalidOperationException("Object is already spawned");
            NetworkManager.SpawnManager.Spawn(this, ownerClientId, playerObject, destroyWithScene);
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

        internal void Spawn(NetworkObject obj, ulong ownerClientId, bool playerObject, bool destroyWithScene)
        {
            obj.NetworkObjectId = _nextId++;
            obj.OwnerClientId = ownerClientId;
            obj.IsPlayerObject = playerObject;
            obj.DestroyWithScene = destroyWithScene;
            obj.IsSpawned = true;
            SpawnedObjects[obj.NetworkObjectId] = obj;
            if (playerObject && _manager.ConnectedClients.TryGetValue(ownerClientId, out var client)) client.PlayerObject = obj;

            obj.Behaviours = obj.GetComponentsInChildren<NetworkBehaviour>();
            foreach (var behaviour in obj.Behaviours) behaviour.InitializeVariables(obj);
            foreach (var behaviour in obj.Behaviours)
            {
                try { behaviour.OnNetworkSpawn(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal void Despawn(NetworkObject obj, bool destroy)
        {
            if (!obj.IsSpawned) return;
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
