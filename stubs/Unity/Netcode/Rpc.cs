// Stand-in for Unity Netcode's universal RPC types: [Rpc(SendTo)], RpcParams and RPC targets, and
// for the RPC half of its generated code: RpcRouter, which the RPC weaver calls at the top of every
// [Rpc] method, sends the call to its target peers and runs it here only if this peer is a target.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Unity.Netcode
{
    public enum SendTo { Owner, Server, NotServer, ClientsAndHost, SpecifiedInParams }

    public enum RpcTargetUse { Temp, Persistent }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        internal readonly SendTo Target;

        public RpcAttribute(SendTo target) { Target = target; }
    }

    public struct RpcReceiveParams
    {
        public ulong SenderClientId;
    }

    public struct RpcSendParams
    {
        public BaseRpcTarget Target;
    }

    public struct RpcParams
    {
        public RpcSendParams Send;
        public RpcReceiveParams Receive;

        public static implicit operator RpcParams(BaseRpcTarget target) => new RpcParams { Send = new RpcSendParams { Target = target } };
    }

    public abstract class BaseRpcTarget
    {
        internal BaseRpcTarget() { }
    }

    internal sealed class SingleRpcTarget : BaseRpcTarget
    {
        internal readonly ulong ClientId;

        internal SingleRpcTarget(ulong clientId) { ClientId = clientId; }
    }

    public class RpcTarget
    {
        internal RpcTarget() { }

        public BaseRpcTarget Single(ulong clientId, RpcTargetUse use) => new SingleRpcTarget(clientId);
    }

    public static class RpcRouter
    {
        /// <summary>Set just before the router runs an RPC body itself; the body's own Route call
        /// clears it and lets the body run.</summary>
        [ThreadStatic] static bool _invoking;

        /// <summary>True when the body should run (the router is running it); otherwise routes
        /// the call and returns false.</summary>
        public static bool Route(NetworkBehaviour self, RuntimeMethodHandle method, object[] args)
        {
            if (_invoking)
            {
                _invoking = false;
                return true;
            }
            var info = (MethodInfo)MethodBase.GetMethodFromHandle(method);
            var manager = self.NetworkManager;
            if (manager == null || !manager.IsListening || !self.IsSpawned)
            {
                Debug.LogError($"[Netcode] {info.Name} was called on {self.GetType().Name} while it is not spawned.");
                return false;
            }
            ulong single = 0;
            foreach (var arg in args)
                if (arg is RpcParams p && p.Send.Target is SingleRpcTarget target) single = target.ClientId;
            try { Dispatch(self, info, args, manager.LocalClientId, single); }
            catch (Exception e) { Debug.LogException(e); }
            return false;
        }

        /// <summary>
        /// The caller, or the server for a call a client sent it: sends to the remote targets and
        /// runs the body here if this peer is one. A client sends everything not only for itself
        /// to the server, which works out the targets again and forwards.
        /// </summary>
        static void Dispatch(NetworkBehaviour self, MethodInfo method, object[] args, ulong sender, ulong single)
        {
            var manager = self.NetworkManager;
            var to = method.GetCustomAttribute<RpcAttribute>().Target;
            if (to == SendTo.Owner) single = self.OwnerClientId;
            bool Includes(ulong id) => to switch
            {
                SendTo.Server => id == NetworkManager.ServerClientId,
                SendTo.ClientsAndHost => true,
                SendTo.NotServer => id != NetworkManager.ServerClientId,
                _ => id == single,
            };
            if (manager.IsServer)
            {
                byte[] message = null;
                foreach (var id in manager.ConnectedClientsIds)
                    if (id != NetworkManager.ServerClientId && id != sender && Includes(id))
                        manager.Send(id, message ??= Encode(self, method, args, sender, single));
            }
            else if (!((to == SendTo.Owner || to == SendTo.SpecifiedInParams) && single == manager.LocalClientId))
            {
                manager.SendToPeers(Encode(self, method, args, sender, single));
            }
            if (Includes(manager.LocalClientId)) Invoke(self, method, args, sender);
        }

        /// <summary>Object id, behaviour index, method name, sender, single target, then every
        /// argument but RpcParams.</summary>
        static byte[] Encode(NetworkBehaviour self, MethodInfo method, object[] args, ulong sender, ulong single)
        {
            var w = NetworkManager.Message(Msg.Rpc);
            w.Write(self.NetworkObjectId);
            w.Write((byte)Array.IndexOf(self.NetworkObject.Behaviours, self));
            w.Write(method.Name);
            w.Write(sender);
            w.Write(single);
            var parameters = method.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
                if (parameters[i].ParameterType != typeof(RpcParams)) NetCodec.Write(w, parameters[i].ParameterType, args[i]);
            return NetworkManager.Bytes(w);
        }

        /// <summary>A call that arrived: the server routes it on (the sender is the peer it came
        /// from); a client runs it.</summary>
        internal static void Receive(NetworkManager manager, BinaryReader r, ulong from)
        {
            if (!manager.SpawnManager.SpawnedObjects.TryGetValue(r.ReadUInt64(), out var obj)) return;
            var self = obj.Behaviours[r.ReadByte()];
            var method = self.GetType().GetMethod(r.ReadString(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            ulong sender = r.ReadUInt64(), single = r.ReadUInt64();
            if (method == null || method.GetCustomAttribute<RpcAttribute>() == null) return;
            var parameters = method.GetParameters();
            var args = new object[parameters.Length];
            for (int i = 0; i < args.Length; i++)
                args[i] = parameters[i].ParameterType == typeof(RpcParams) ? new RpcParams() : NetCodec.Read(r, parameters[i].ParameterType);
            if (manager.IsServer) Dispatch(self, method, args, from, single);
            else Invoke(self, method, args, sender);
        }

        static void Invoke(NetworkBehaviour self, MethodInfo method, object[] args, ulong sender)
        {
            args = (object[])args.Clone();
            for (int i = 0; i < args.Length; i++)
            {
                if (!(args[i] is RpcParams p)) continue;
                p.Receive.SenderClientId = sender;
                args[i] = p;
            }
            _invoking = true;
            try { method.Invoke(self, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e); }
            finally { _invoking = false; }
        }
    }
}
