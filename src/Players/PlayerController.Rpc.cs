using LastLie.Art;
using Unity.Netcode;

namespace LastLie.Players
{
    public partial class PlayerController
    {
        /// <summary>
        /// Sent by the owner and run on every peer, the owner included, so every copy of this
        /// player plays the emote.
        /// </summary>
        [Rpc(SendTo.ClientsAndHost)]
        private void EmoteRpc(Emote emote, RpcParams rpcParams = default)
        {
            // Only the owner plays emotes on its own character.
            if (rpcParams.Receive.SenderClientId != OwnerClientId) return;
            EmotePlayed?.Invoke(emote);
        }
    }
}
