/*
 * Makes the owning client, not the server, the authority that commits this object's transform.
 */
using Unity.Netcode.Components;

namespace LastLie.Networking
{
    [UnityEngine.DisallowMultipleComponent]
    public class ClientNetworkTransform : NetworkTransform
    {
        protected override bool OnIsServerAuthoritative()
        {
            return false;
        }
    }
}
