using UnityEngine;

namespace LastLie.Art
{
    /// <summary>Owns the shared (non-instanced) materials used by the procedural rig.</summary>
    public class CharacterMaterials
    {
        /// <summary>
        /// Fields are plain references; nothing here creates or destroys the materials.
        /// </summary>
        public Material Skin, Hair, Cloth, Pants, Shoe, Sole, EyeWhite, Pupil, Glove, Metal, Glow, HatCloth;
    }
}
