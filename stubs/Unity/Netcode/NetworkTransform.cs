// Stand-in for Unity Netcode's NetworkTransform: which side may move the object (the server, or
// the owner when OnIsServerAuthoritative says so); that side sends its position and rotation when
// they change (at most 20 times a second, at once on Teleport) and the others take them as they are.
using System;
using UnityEngine;

namespace Unity.Netcode.Components
{
    public class NetworkTransform : NetworkBehaviour
    {
        Vector3 _sentPosition;
        Quaternion _sentRotation;
        float _nextSendAt;

        public bool CanCommitToTransform => IsSpawned && (OnIsServerAuthoritative() ? IsServer : IsOwner);

        protected virtual bool OnIsServerAuthoritative() => true;

        internal bool IsServerAuthoritative => OnIsServerAuthoritative();

        public void Teleport(Vector3 newPosition, Quaternion newRotation, Vector3 newScale)
        {
            if (!CanCommitToTransform) throw new Exception("Teleporting on non-authoritative side is not allowed!");
            transform.position = newPosition;
            transform.rotation = newRotation;
            transform.localScale = newScale;
            SendPose();
        }

        /// <summary>Each frame, on every peer; only the authority sends.</summary>
        internal void Tick()
        {
            if (!CanCommitToTransform || Time.realtimeSinceStartup < _nextSendAt) return;
            if (transform.position == _sentPosition && transform.rotation == _sentRotation) return;
            SendPose();
        }

        void SendPose()
        {
            _nextSendAt = Time.realtimeSinceStartup + 0.05f;
            _sentPosition = transform.position;
            _sentRotation = transform.rotation;
            var w = NetworkManager.Message(Msg.Transform);
            w.Write(NetworkObjectId);
            w.Write((byte)Array.IndexOf(NetworkObject.Behaviours, this));
            NetCodec.Write(w, _sentPosition);
            NetCodec.Write(w, _sentRotation);
            NetworkManager.SendToPeers(NetworkManager.Bytes(w));
        }

        internal void Apply(Vector3 position, Quaternion rotation)
        {
            transform.SetPositionAndRotation(position, rotation);
            _sentPosition = position;
            _sentRotation = rotation;
        }
    }
}
