/*
 * Describes something the player can use by holding for HoldSeconds, with callbacks for start,
 * completion and cancellation.
 */
using UnityEngine;

namespace LastLie.Interaction
{
    /// <summary>
    /// Generic interactable with press-and-hold progress.
    /// </summary>
    public interface IInteractable
    {
        Vector3 Position { get; }
        bool IsAvailable { get; }
        string Prompt { get; }
        float HoldSeconds { get; }

        void OnBegin();
        void OnComplete();
        void OnCancel();
    }
}
