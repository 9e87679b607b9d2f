using LastLie.Art;
using LastLie.Data;
using Unity.Netcode;

namespace LastLie.Gameplay
{
    public partial class GameSession
    {
        /// <summary>
        /// Runs only on the client named in the params, so a toast meant for one player stays
        /// private.
        /// </summary>
        [Rpc(SendTo.SpecifiedInParams)]
        void ToastRpc(string message, ToastStyle style, RpcParams rpcParams)
        {
            if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
            Toast?.Invoke(message, style);
        }

        /// <summary>Runs on every client, the host included.</summary>
        [Rpc(SendTo.ClientsAndHost)]
        void ToastAllRpc(string message, ToastStyle style, RpcParams rpcParams = default)
        {
            if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
            Toast?.Invoke(message, style);
        }

        [Rpc(SendTo.Server)]
        void SetAppearanceRpc(Appearance appearance, RpcParams rpcParams = default)
        {
            var rec = Registry.ByClient(rpcParams.Receive.SenderClientId);
            // Lobby-only, like the other look and name requests.
            if (rec == null || Match.Current != MatchPhase.Lobby) return;
            // A remote value is never trusted: out-of-range indices fall back to the first item.
            rec.Look = appearance.Sanitized();
            SyncRoster();
        }
    }
}
