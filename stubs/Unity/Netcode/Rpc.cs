// Stand-in for Unity Netcode's universal RPC types: [Rpc(SendTo)], RpcParams and RPC targets.
// For now an [Rpc] method simply runs where it is called (routing between peers comes later).
using System;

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
}
