using LastLie.Art;
using LastLie.Utilities;
using UnityEngine;

namespace LastLie.Map
{
    /// <summary>
    /// The main-menu backdrop: a slowly-panning camera over a few agents in
    /// random outfits, idling and emoting. It is atmosphere, not a match:
    /// no gameplay, nothing to join, nothing that ends.
    /// </summary>
    public class MenuBackdrop : MonoBehaviour
    {
        public float swayDegrees = 14f;
        public Transform cameraPivot;
        public CharacterRig[] agents;

        readonly System.Random _rng = new System.Random();
        CharacterAnimator[] _anims;
        float[] _nextEmote;

        /// <summary>
        /// Each agent gets a random outfit and a fixed player colour by index, and its first emote
        /// is staggered 1 to 7 seconds out so the agents never emote in unison.
        /// </summary>
        void Start()
        {
            _anims = new CharacterAnimator[agents.Length];
            _nextEmote = new float[agents.Length];
            for (int a = 0; a < agents.Length; a++)
            {
                agents[a].ApplyAppearance(Appearance.Random(_rng), PlayerColors.Get(a), 1f);
                // FixedTint parts are reapplied after the appearance change, including on inactive
                // children.
                foreach (FixedTint f in agents[a].GetComponentsInChildren<FixedTint>(true)) f.Apply();
                _anims[a] = agents[a].GetComponent<CharacterAnimator>();
                // The first emote fires between 1 and 7 seconds after start, for example 1 + 0.5 ×
                // 6 = 4 seconds.
                _nextEmote[a] = Time.time + 1f + (float)_rng.NextDouble() * 6f;
            }
            // Floating name badges are of no use on the backdrop.
            foreach (Billboard b in FindObjectsByType<Billboard>(FindObjectsSortMode.None))
                b.gameObject.SetActive(false);

            // One agent shows the working pose, so the backdrop has something
            // happening in it.
            if (_anims.Length > 1) _anims[1].Interacting = true;
        }

        void Update()
        {
            // A slow pan: a few degrees either way over ~a minute, never quick
            // enough to read as a thing that would make anyone dizzy.
            if (cameraPivot != null)
                cameraPivot.localRotation = Quaternion.Euler(0f,
                    Mathf.Sin(Time.time * 0.12f) * swayDegrees, 0f);
            // Agents without a CharacterAnimator are skipped rather than failing.
            for (int a = 0; a < _anims.Length; a++)
            {
                if (_anims[a] == null || Time.time < _nextEmote[a]) continue;
                // Later emotes come every 5 to 12 seconds, so at 0.5 the next is 5 + 3.5 = 8.5
                // seconds away.
                _nextEmote[a] = Time.time + 5f + (float)_rng.NextDouble() * 7f;
                // Next(1, 4) excludes its upper bound, so only emote values 1 to 3 are played.
                _anims[a].PlayEmote((Emote)(byte)_rng.Next(1, 4), 2.2f);
            }
        }
    }
}
