// Stand-in for Unity Netcode's NetworkTransform: which side may move the object (the server, or
// the owner when OnIsServerAuthoritative says so) and Teleport.
using System;
using UnityEngine;

namespace Unity.Netcode.Components
{
    public class NetworkTransform : NetworkBehaviour
    {
        public bool CanCommitToTransform => IsSpawned && (OnIsServerAuthoritative() ? IsServer : IsOwner);

        protected virtual bool OnIsServerAuthoritative() => true;

        public void Teleport(Vector3 newPosition, Quaternion newRotation, Vector3 newScale)
        {
            if (!CanCommitToTransform) throw new Exception("Teleporting on non-authoritative side is not allowed!");
            transform.position = newPosition;
            transform.rotation = newRotation;
            transform.localScale = newScale;
        }
    }
}
