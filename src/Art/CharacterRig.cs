/*
 * Applies an Appearance and a team colour to a character. ApplyAppearance sanitizes the
 * appearance, then shows the object at the chosen index in each cosmetic variant array and hides
 * the rest. It then writes colours into each renderer group through a MaterialPropertyBlock
 * instead of editing the materials.
 */
using UnityEngine;
using LastLie.Gameplay;

namespace LastLie.Art
{
    /// <summary>
    /// References to a character prefab's movable parts plus the cosmetic-variant sets and
    /// tint groups. Assigned in the editor.
    /// </summary>
    public class CharacterRig : MonoBehaviour
    {
        [Header("Bones")] public Transform model, hips, spine, chest, neck, head;
        public Transform upperArmL, upperArmR, forearmL, forearmR, handL, handR;
        public Transform thighL, thighR, shinL, shinR, footL, footR;
        public Transform eyeL, eyeR, mouth, browL, browR;

        [Header("Cosmetic variants (index = catalog index)")]
        public GameObject[] hairVariants, outfitVariants, hatVariants, accessoryVariants;

        [Header("Tint groups")]
        public Renderer[] skin;         // skin tone

        public Renderer[] hair;         // hair tone
        public Renderer[] teamColor;    // team colour
        public Renderer[] sleeves;      // team colour, shirt colour for outfit 2
        public Renderer[] hats;         // per-hat colour
        /// <summary>
        /// Allocates a new array on every access and includes renderers on inactive children.
        /// </summary>
        public Renderer[] AllRenderers => GetComponentsInChildren<Renderer>(true);

        static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
        MaterialPropertyBlock _mpb;

        public void ApplyAppearance(Appearance a, Color team, float alpha = 1f)
        {
            // Every index used below, including the ToneColors and HatColors lookups, comes from
            // this sanitized copy, not from the caller's value.
            a = a.Sanitized();
            Toggle(hairVariants, a.Hair);
            Toggle(outfitVariants, a.Outfit);
            Toggle(hatVariants, a.Hat);
            Toggle(accessoryVariants, a.Accessory);

            var (skinTone, hairTone) = CosmeticCatalog.ToneColors[(int)a.Tone];
            Tint(skin, skinTone, alpha);
            Tint(hair, hairTone, alpha);
            Tint(teamColor, team, alpha);
            // Outfit 2 gives the sleeves the catalog shirt colour; every other outfit shows the
            // team colour there.
            Tint(sleeves, a.Outfit == 2 ? CosmeticCatalog.Shirt : team, alpha);
            Tint(hats, CosmeticCatalog.HatColors[a.Hat], alpha);
        }

        /// <summary>
        /// Activates only the element at index and deactivates the rest, so an index outside the
        /// array hides every variant; SetActive is skipped when the state already matches.
        /// </summary>
        static void Toggle(GameObject[] variants, int index)
        {
            if (variants == null)
            {
                return;
            }

            for (int i = 0; i < variants.Length; i++)
            {
                if (variants[i] != null && variants[i].activeSelf != (i == index))
                {
                    variants[i].SetActive(i == index);
                }
            }
        }

        void Tint(Renderer[] group, Color c, float alpha)
        {
            if (group == null)
            {
                return;
            }

            // One block is reused across all groups and calls. Reading the renderer's current
            // block first keeps its other properties and replaces only the base colour.
            _mpb ??= new MaterialPropertyBlock();
            // The alpha argument always overrides the colour's own alpha, so the default of 1
            // makes every group opaque.
            c.a = alpha;
            foreach (var r in group)
            {
                if (r == null)
                {
                    continue;
                }

                r.GetPropertyBlock(_mpb);
                _mpb.SetColor(BaseColor, c);
                r.SetPropertyBlock(_mpb);
            }
        }
    }
}
