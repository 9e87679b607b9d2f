using LastLie.Data;
using Unity.Netcode;

namespace LastLie.Roles
{
    public partial class RoleService
    {
        /// <summary>
        /// Sent to one client only, so each player learns their own role and nobody else's.
        /// </summary>
        [Rpc(SendTo.SpecifiedInParams)]
        private void AssignRoleRpc(RoleType role, RpcParams rpcParams)
        {
            if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
            LocalRole = role;
            LocalRoleChanged?.Invoke(role);
        }
    }
}
