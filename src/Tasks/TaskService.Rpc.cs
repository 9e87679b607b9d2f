using Unity.Collections;
using Unity.Netcode;

namespace LastLie.Tasks
{
    public partial class TaskService
    {
        /// <summary>tells the player who did the step how it went, and what it paid.</summary>
        [Rpc(SendTo.SpecifiedInParams)]
        private void StepFeedbackRpc(FixedString32Bytes key, StepResult result, int coins, RpcParams rpcParams)
        {
            if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId) return;
            LocalStepFeedback?.Invoke(key.ToString(), result, coins);
        }
    }
}
