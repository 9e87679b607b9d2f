// Stand-in for Unity Netcode's NetworkConfig, NetworkPrefabs and NetworkPrefab: the settings the
// game assigns, and the prefab list whose order identifies a prefab between peers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    [Serializable]
    public class NetworkConfig
    {
        public NetworkTransport NetworkTransport;
        public bool ConnectionApproval;
        public byte[] ConnectionData = new byte[0];
        public bool EnableSceneManagement = true;
        public uint TickRate = 50;
        public int ClientConnectionBufferTimeout = 10;
        public NetworkPrefabs Prefabs = new NetworkPrefabs();
    }

    [Serializable]
    public class NetworkPrefabs
    {
        readonly List<NetworkPrefab> _prefabs = new List<NetworkPrefab>();

        public IReadOnlyList<NetworkPrefab> Prefabs => _prefabs;

        /// <summary>Stamps the prefab's NetworkObject with its place in the list (1-based), which
        /// its clones carry.</summary>
        public bool Add(NetworkPrefab networkPrefab)
        {
            var networkObject = networkPrefab.Prefab != null ? networkPrefab.Prefab.GetComponent<NetworkObject>() : null;
            if (networkObject == null)
            {
                Debug.LogError("[Netcode] A network prefab needs a NetworkObject component.");
                return false;
            }
            _prefabs.Add(networkPrefab);
            networkObject.GlobalObjectIdHash = (uint)_prefabs.Count;
            return true;
        }
    }

    [Serializable]
    public class NetworkPrefab
    {
        public GameObject Prefab;
    }
}
