// Stand-in for Unity Netcode's NetworkBehaviour: network state of the object it sits on, spawn
// callbacks, and the NetworkVariables/NetworkLists it declares (bound when the object spawns).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        NetworkObject _networkObject;

        /// <summary>This behaviour's NetworkVariables and NetworkLists, in declaration order.</summary>
        internal List<NetworkVariableBase> NetworkVariableFields = new List<NetworkVariableBase>();

        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => _networkObject != null ? _networkObject : (_networkObject = GetComponent<NetworkObject>());
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsHost => NetworkManager != null && NetworkManager.IsHost;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : 0;
        public ulong NetworkObjectId => NetworkObject != null ? NetworkObject.NetworkObjectId : 0;
        public RpcTarget RpcTarget => NetworkManager.RpcTarget;

        public virtual void OnNetworkSpawn() { }

        public virtual void OnNetworkDespawn() { }

        internal void InitializeVariables(NetworkObject owner)
        {
            _networkObject = owner;
            NetworkVariableFields = new List<NetworkVariableBase>();
            var types = new List<Type>();
            for (var t = GetType(); t != typeof(NetworkBehaviour); t = t.BaseType) types.Insert(0, t);
            foreach (var t in types)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(NetworkVariableBase).IsAssignableFrom(field.FieldType)) continue;
                    // A null NetworkVariable field is skipped silently here, whereas Netcode
                    // throws for one that was never initialized. Netcode also orders the collected
                    // fields by name, not base class first and in declaration order as the loop
                    // above does.
                    if (field.GetValue(this) is NetworkVariableBase variable)
                    {
                        variable.Behaviour = this;
                        NetworkVariableFields.Add(variable);
                    }
                }
            }
        }
    }
}
