using System;
using System.Collections.Generic;
using UnityEngine;

namespace LastLie.Art
{
    /// <summary>
    /// Assembles the default player's body from many small shaped pieces.
    ///
    /// A character is not one blob of skin with a hat stuck to it. It is a
    /// head, a neck, shoulders, two arms with hands and sleeves, two legs
    /// with shins, boots and soles, and then clothing and hair layered on
    /// top of all of that. This file does that assembly, piece by piece.
    ///
    /// Switchable looks are split into groups: one for a jacket, one for a
    /// hoodie, one for a vest, and likewise for hair, hats and accessories.
    /// Pieces that share a colour are collected into lists on the rig so
    /// they can be recoloured together.
    ///
    /// The shapes themselves are built by <see cref="MeshFactory"/>.
    /// </summary>
    public static class CharacterBuilder
    {
        /// <summary>
        /// Lets a caller choose where a mesh comes from. It is given a key and a
        /// function that builds the mesh, and returns the mesh to use.
        /// </summary>
        public delegate Mesh MeshSource(string key, Func<Mesh> create);

        static MeshSource _meshSource;
        static CharacterMaterials _m;
        static List<Renderer> _skin, _hair, _team, _sleeves, _hats;

        /// <summary>Visible radius of the head sphere. Face features sit just outside it.</summary>
        const float HeadRadius = 0.25f;

        /// <summary>
        /// Every call replaces the shared static lists, so a call must not overlap or nest with
        /// another Build, or two rigs would pick up each other's renderers.
        /// </summary>
        public static CharacterRig Build(Transform root, CharacterMaterials mats, MeshSource meshSource)
        {
            _meshSource = meshSource;
            _m = mats;
            _skin = new List<Renderer>();
            _hair = new List<Renderer>();
            _team = new List<Renderer>();
            _sleeves = new List<Renderer>();
            _hats = new List<Renderer>();

            // Build adds a CharacterRig to the root, so each root should be passed to it only
            // once.
            var rig = root.gameObject.AddComponent<CharacterRig>();

            rig.model = Bone(root, "Model", Vector3.zero);
            rig.hips = Bone(rig.model, "Hips", new Vector3(0, 0.92f, 0));
            Part(rig.hips, "Pelvis", M("pelvis", () => MeshFactory.RoundedBox(new Vector3(0.36f, 0.18f, 0.24f), 0.07f)), _m.Pants, new Vector3(0, -0.02f, 0));
            Part(rig.hips, "Belt", M("belt", () => MeshFactory.RoundedBox(new Vector3(0.39f, 0.055f, 0.27f), 0.025f)), _m.Metal, new Vector3(0, 0.07f, 0));
            Part(rig.hips, "Buckle", M("buckle", () => MeshFactory.RoundedBox(new Vector3(0.07f, 0.045f, 0.02f), 0.01f)), _m.Glow, new Vector3(0, 0.07f, 0.138f));
            BuildLeg(rig, left: true);
            BuildLeg(rig, left: false);

            rig.spine = Bone(rig.hips, "Spine", new Vector3(0, 0.08f, 0));
            rig.chest = Bone(rig.spine, "Chest", new Vector3(0, 0.16f, 0));
            // The head hangs from this bone, so the head's height is chest + 0.34 + 0.07.
            rig.neck = Bone(rig.chest, "Neck", new Vector3(0, 0.34f, 0));
            // The neck column reads as flesh above the collar, so a jacket collar
            // opens onto a throat rather than onto the base of the skull.
            Part(rig.neck, "NeckMesh", M("neck", () => MeshFactory.Capsule(0.065f, 0.18f, 12, 3)), _m.Skin, new Vector3(0, 0.02f, 0), null, null, _skin);

            // The outfits, all hung off the chest.
            rig.outfitVariants = BuildOutfits(rig.chest);

            // The neck bone must exist before the head, and the head bone must exist before
            // BuildHead, BuildHair and BuildHats, which all hang pieces from it.
            rig.head = Bone(rig.neck, "Head", new Vector3(0, 0.07f, 0));
            BuildHead(rig);
            BuildArm(rig, left: true);
            BuildArm(rig, left: false);

            // Hair and headwear sit on the head bone.
            rig.hairVariants = BuildHair(rig.head);
            rig.hatVariants = BuildHats(rig.head);
            rig.accessoryVariants = BuildAccessories(rig);
            // The arrays are copied only after hair, hats and accessories are built, because those
            // steps still add to the lists. Anything added to a list after this point never
            // reaches the rig.
            rig.skin = _skin.ToArray();
            rig.hair = _hair.ToArray();
            rig.teamColor = _team.ToArray();
            rig.sleeves = _sleeves.ToArray();
            rig.hats = _hats.ToArray();

            // Baseline appearance.
            rig.ApplyAppearance(default(Appearance), new Color(0.3f, 0.7f, 1f), 1f);
            return rig;
        }

        static void BuildLeg(CharacterRig rig, bool left)
        {
            // Left is -X and right is +X, so one body of code mirrors both legs.
            float s = left ? -1f : 1f;
            var thigh = Bone(rig.hips, left ? "ThighL" : "ThighR", new Vector3(0.1f * s, -0.04f, 0));
            Part(thigh, "ThighMesh", M("thigh", () => MeshFactory.Capsule(0.095f, 0.44f, 14, 4)), _m.Pants, new Vector3(0, -0.19f, 0));
            var shin = Bone(thigh, "Shin", new Vector3(0, -0.38f, 0));
            Part(shin, "ShinMesh", M("shin", () => MeshFactory.Capsule(0.082f, 0.42f, 14, 4)), _m.Pants, new Vector3(0, -0.18f, 0));
            // The trouser cuff over the boot top, worth the extra ring: it is what stops
            // the leg reading as one uniform tube dropping into the boot.
            Part(shin, "Cuff", M("cuff", () => MeshFactory.RoundedCylinder(0.092f, 0.06f, 0.02f, 16)), _m.Pants, new Vector3(0, -0.36f, 0));
            var foot = Bone(shin, "Foot", new Vector3(0, -0.36f, 0));
            Part(foot, "Shoe", M("shoe", () => MeshFactory.RoundedBox(new Vector3(0.15f, 0.11f, 0.27f), 0.05f)), _m.Shoe, new Vector3(0, -0.075f, 0.04f));
            Part(foot, "Sole", M("sole", () => MeshFactory.RoundedBox(new Vector3(0.155f, 0.035f, 0.275f), 0.015f)), _m.Sole, new Vector3(0, -0.125f, 0.04f));
            Part(foot, "Lace", M("lace", () => MeshFactory.RoundedBox(new Vector3(0.08f, 0.02f, 0.08f), 0.008f)), _m.Glow, new Vector3(0, -0.02f, 0.09f));
            if (left) { rig.thighL = thigh; rig.shinL = shin; rig.footL = foot; }
            else { rig.thighR = thigh; rig.shinR = shin; rig.footR = foot; }
        }

        static void BuildArm(CharacterRig rig, bool left)
        {
            // The arm uses the same mirroring as the legs, with left on -X.
            float s = left ? -1f : 1f;
            var upper = Bone(rig.chest, left ? "UpperArmL" : "UpperArmR", new Vector3(0.29f * s, 0.27f, 0));
            // Shoulder ball caps the sleeve at the joint.
            Part(upper, "Shoulder", M("shoulder", () => MeshFactory.Sphere(0.08f, 14, 7)), _m.Cloth, Vector3.zero, null, null, _sleeves);
            Part(upper, "UpperArmMesh", M("upperarm", () => MeshFactory.Capsule(0.072f, 0.32f, 12, 4)), _m.Cloth, new Vector3(0, -0.13f, 0), null, null, _sleeves);
            var fore = Bone(upper, "Forearm", new Vector3(0, -0.27f, 0));
            Part(fore, "ForearmMesh", M("forearm", () => MeshFactory.Capsule(0.066f, 0.28f, 12, 4)), _m.Cloth, new Vector3(0, -0.11f, 0), null, null, _sleeves);
            // The cuff is not added to the sleeve list, so it keeps the metal colour when sleeves
            // are recoloured.
            Part(fore, "SleeveCuff", M("sleevecuff", () => MeshFactory.RoundedCylinder(0.074f, 0.05f, 0.015f, 14)), _m.Metal, new Vector3(0, -0.24f, 0));
            var hand = Bone(fore, "Hand", new Vector3(0, -0.25f, 0));
            Part(hand, "Palm", M("palm", () => MeshFactory.RoundedBox(new Vector3(0.09f, 0.11f, 0.07f), 0.03f)), _m.Glove, new Vector3(0, -0.05f, 0));
            Part(hand, "Thumb", M("thumb", () => MeshFactory.Capsule(0.022f, 0.08f, 8, 2)), _m.Glove, new Vector3(0, -0.04f, 0.04f), Quaternion.Euler(30, 0, 0));
            if (left) { rig.upperArmL = upper; rig.forearmL = fore; rig.handL = hand; }
            else { rig.upperArmR = upper; rig.forearmR = fore; rig.handR = hand; }
        }

        static void BuildHead(CharacterRig rig)
        {
            var head = rig.head;
            // Face features are placed relative to this centre, just outside HeadRadius: the nose
            // at 0.245 forward and the ears at ±0.245 sideways.
            Vector3 eyeCenter = new Vector3(0, 0.22f, 0);
            // The skull is a slightly stretched sphere, and the jaw is a separate piece
            // brought down and forward, so what reads at the chin is a jaw rather than a
            // bigger ball. Ears and nose are spheres too.
            Part(head, "Skull", M("skull", () => MeshFactory.Sphere(HeadRadius, 28, 14)), _m.Skin, eyeCenter, null, new Vector3(1f, 1.06f, 0.98f), _skin);
            Part(head, "Jaw", M("jaw", () => MeshFactory.Sphere(0.19f, 20, 10)), _m.Skin, eyeCenter + new Vector3(0, -0.08f, 0.04f), null, new Vector3(1.05f, 0.8f, 1f), _skin);
            Part(head, "Nose", M("nose", () => MeshFactory.Sphere(0.03f, 10, 5)), _m.Skin, eyeCenter + new Vector3(0, -0.02f, 0.245f), null, null, _skin);
            // Ears stay close to the head: one stuck out on its broad side reads as a
            // tablet stapled to the temple.
            Part(head, "EarL", M("ear", () => MeshFactory.Sphere(0.05f, 10, 5)), _m.Skin, eyeCenter + new Vector3(-0.245f, 0, 0), null, new Vector3(0.5f, 1f, 0.8f), _skin);
            Part(head, "EarR", M("ear", () => MeshFactory.Sphere(0.05f, 10, 5)), _m.Skin, eyeCenter + new Vector3(0.245f, 0, 0), null, new Vector3(0.5f, 1f, 0.8f), _skin);

            rig.eyeL = Eye(head, eyeCenter + new Vector3(-0.088f, 0.035f, 0.212f));
            rig.eyeR = Eye(head, eyeCenter + new Vector3(0.088f, 0.035f, 0.212f));
            // Brows and mouth sit close to the plane of the eyes so they read as one face.
            rig.browL = Part(head, "BrowL", M("brow", () => MeshFactory.RoundedBox(new Vector3(0.085f, 0.022f, 0.025f), 0.01f)), _m.Hair, eyeCenter + new Vector3(-0.09f, 0.115f, 0.215f), Quaternion.Euler(0, 0, -8), null, _hair).transform;
            rig.browR = Part(head, "BrowR", M("brow", () => MeshFactory.RoundedBox(new Vector3(0.085f, 0.022f, 0.025f), 0.01f)), _m.Hair, eyeCenter + new Vector3(0.09f, 0.115f, 0.215f), Quaternion.Euler(0, 0, 8), null, _hair).transform;
            // The mouth uses the pupil material and is not in any recolour list, so it stays the
            // same colour as the pupils.
            rig.mouth = Part(head, "Mouth", M("mouth", () => MeshFactory.RoundedBox(new Vector3(0.075f, 0.022f, 0.02f), 0.01f)), _m.Pupil, eyeCenter + new Vector3(0, -0.105f, 0.222f)).transform;
        }

        /// <summary>
        /// One bigger sclera carrying a smaller pupil with a glint, so the eye is
        /// legible from across the lobby.
        /// </summary>
        static Transform Eye(Transform head, Vector3 pos)
        {
            var eye = Bone(head, "Eye", pos);
            Part(eye, "White", M("eyewhite", () => MeshFactory.Sphere(0.05f, 14, 7)), _m.EyeWhite, Vector3.zero, null, new Vector3(1f, 1.25f, 0.5f));
            Part(eye, "Pupil", M("pupil", () => MeshFactory.Sphere(0.031f, 12, 6)), _m.Pupil, new Vector3(0, -0.004f, 0.018f), null, new Vector3(1f, 1.2f, 0.6f));
            Part(eye, "Glint", M("glint", () => MeshFactory.Sphere(0.010f, 6, 3)), _m.EyeWhite, new Vector3(0.012f, 0.014f, 0.034f));
            return eye;
        }

        /// <summary>
        /// Builds the three outfits and returns their roots in index order. The
        /// jacket and the vest's shirt share one torso mesh.
        /// </summary>
        static GameObject[] BuildOutfits(Transform chest)
        {
            var torso = M("torso", () => MeshFactory.RoundedBox(new Vector3(0.50f, 0.48f, 0.31f), 0.13f));

            // 0 Field jacket ---------------------------------------------------
            var fieldJacket = Group(chest, "Outfit_FieldJacket");
            // The shared torso mesh is in the team list here, but the vest's shirt further down is
            // not, so the same mesh can follow the team colour in one outfit and keep a fixed
            // colour in the other.
            Part(fieldJacket, "Jacket", torso, _m.Cloth, new Vector3(0, 0.12f, 0), null, null, _team);
            Part(fieldJacket, "Collar", M("collar", () => MeshFactory.Torus(0.11f, 0.035f, 20, 8)), _m.Cloth, new Vector3(0, 0.34f, 0), Quaternion.Euler(8, 0, 0), null, _team);
            Part(fieldJacket, "Zip", M("zip", () => MeshFactory.RoundedBox(new Vector3(0.024f, 0.40f, 0.012f), 0.006f)), _m.Metal, new Vector3(0, 0.12f, 0.152f));
            Part(fieldJacket, "Badge", M("badge", () => MeshFactory.RoundedBox(new Vector3(0.075f, 0.05f, 0.012f), 0.012f)), _m.Glow, new Vector3(-0.12f, 0.24f, 0.15f));
            Part(fieldJacket, "PocketL", M("pocket", () => MeshFactory.RoundedBox(new Vector3(0.12f, 0.08f, 0.02f), 0.015f)), _m.Pants, new Vector3(-0.13f, -0.02f, 0.15f));
            Part(fieldJacket, "PocketR", M("pocket", () => MeshFactory.RoundedBox(new Vector3(0.12f, 0.08f, 0.02f), 0.015f)), _m.Pants, new Vector3(0.13f, -0.02f, 0.15f));

            // 1 Hoodie ---------------------------------------------------------
            var hoodie = Group(chest, "Outfit_Hoodie");
            Part(hoodie, "Hoodie", M("hoodiebody", () => MeshFactory.RoundedBox(new Vector3(0.50f, 0.47f, 0.31f), 0.14f)), _m.Cloth, new Vector3(0, 0.12f, 0), null, null, _team);
            Part(hoodie, "Hood", M("hood", () => MeshFactory.Torus(0.13f, 0.06f, 20, 8)), _m.Cloth, new Vector3(0, 0.36f, -0.05f), Quaternion.Euler(-25, 0, 0), null, _team);
            Part(hoodie, "Pouch", M("pouch", () => MeshFactory.RoundedBox(new Vector3(0.30f, 0.12f, 0.025f), 0.03f)), _m.Pants, new Vector3(0, 0.0f, 0.155f));
            Part(hoodie, "StringL", M("string", () => MeshFactory.Capsule(0.010f, 0.14f, 6, 2)), _m.EyeWhite, new Vector3(-0.05f, 0.24f, 0.16f));
            Part(hoodie, "StringR", M("string", () => MeshFactory.Capsule(0.010f, 0.14f, 6, 2)), _m.EyeWhite, new Vector3(0.05f, 0.24f, 0.16f));

            // 2 Tech vest ------------------------------------------------------
            var techVest = Group(chest, "Outfit_TechVest");
            // A shirt under the vest gives the opening something to show.
            Tint(Part(techVest, "Shirt", torso, _m.Cloth, new Vector3(0, 0.12f, 0)), CosmeticCatalog.Shirt);
            Part(techVest, "VestL", M("vestpanel", () => MeshFactory.RoundedBox(new Vector3(0.20f, 0.40f, 0.05f), 0.03f)), _m.Cloth, new Vector3(-0.12f, 0.10f, 0.14f), null, null, _team);
            Part(techVest, "VestR", M("vestpanel", () => MeshFactory.RoundedBox(new Vector3(0.20f, 0.40f, 0.05f), 0.03f)), _m.Cloth, new Vector3(0.12f, 0.10f, 0.14f), null, null, _team);
            Part(techVest, "VestBack", M("vestback", () => MeshFactory.RoundedBox(new Vector3(0.44f, 0.42f, 0.05f), 0.04f)), _m.Cloth, new Vector3(0, 0.12f, -0.14f), null, null, _team);
            // Shoulder pads keep the silhouette squared off; without them the vest
            // just slopes onto the arms and reads as one smooth blob.
            Part(techVest, "PadL", M("pad", () => MeshFactory.RoundedBox(new Vector3(0.14f, 0.05f, 0.20f), 0.025f)), _m.Cloth, new Vector3(-0.20f, 0.33f, 0), Quaternion.Euler(0, 0, 12), null, _team);
            Part(techVest, "PadR", M("pad", () => MeshFactory.RoundedBox(new Vector3(0.14f, 0.05f, 0.20f), 0.025f)), _m.Cloth, new Vector3(0.20f, 0.33f, 0), Quaternion.Euler(0, 0, -12), null, _team);
            Part(techVest, "Light", M("vestlight", () => MeshFactory.RoundedBox(new Vector3(0.05f, 0.05f, 0.02f), 0.015f)), _m.Glow, new Vector3(0.12f, 0.20f, 0.17f));

            // The position in this array is the outfit index. Reordering it changes which outfit
            // every stored index selects.
            return new[] { fieldJacket.gameObject, hoodie.gameObject, techVest.gameObject };
        }

        /// <summary>An open dome, for a crown that sits on top of a head rather than wrapping it.</summary>
        static Mesh Dome(float radius, float fromDeg)
        {
            return MeshFactory.Lathe(DomeProfile(radius, fromDeg), 24, "Dome");
        }

        static List<Vector2> DomeProfile(float radius, float fromDeg)
        {
            // An upper cap, open across the bottom so it can sit over the head.
            var p = new List<Vector2>();
            // The rim point first, pulled in slightly, then the arc up to the pole.
            float r = fromDeg * Mathf.Deg2Rad;
            // The rim is taken at fromDeg below or on the equator, with its x pulled in to 92%.
            // For the hair cap (radius 0.268, -5°), that gives about (0.2456, -0.0234): just below
            // the centre and slightly tucked in.
            p.Add(new Vector2(Mathf.Cos(r) * radius * 0.92f, Mathf.Sin(r) * radius));
            // The arc runs from the rim angle up to 90°, so the profile climbs from the rim to the
            // top.
            MeshFactory.Arc(p, Vector2.zero, radius, fromDeg, 90f, 10);
            // The arc's last point is replaced by (0, radius) so the lathed profile ends exactly
            // on the axis and the pole closes without a gap.
            p[p.Count - 1] = new Vector2(0f, radius);
            return p;
        }

        /// <summary>
        /// Builds the hairstyles and returns their roots in index order.
        ///
        /// Every style is hung off the head bone and shares one crown cap mesh,
        /// and each style is its own transform so switching cuts cleanly.
        /// </summary>
        static GameObject[] BuildHair(Transform head)
        {
            // This matches eyeCenter in BuildHead. Hair, hats and accessories all measure from
            // this point, so moving the skull means moving all of them.
            Vector3 origin = new Vector3(0, 0.22f, 0);
            // Crown cap, shared by every style below.
            var capMesh = M("haircap", () => Dome(0.268f, -5f));

            // 0 Crop -----------------------------------------------------------
            var crop = Group(head, "Hair_Crop");
            Part(crop, "Cap", capMesh, _m.Hair, origin + new Vector3(0, 0.02f, -0.025f), Quaternion.Euler(-18, 0, 0), null, _hair);
            Part(crop, "Fringe", M("fringe", () => MeshFactory.RoundedBox(new Vector3(0.30f, 0.07f, 0.10f), 0.035f)), _m.Hair, origin + new Vector3(0.03f, 0.18f, 0.17f), Quaternion.Euler(20, 0, -10), null, _hair);

            // 1 Spikes ---------------------------------------------------------
            // A short cap with sharp tips.
            var spikes = Group(head, "Hair_Spikes");
            Part(spikes, "Cap", capMesh, _m.Hair, origin + new Vector3(0, 0.02f, -0.025f), Quaternion.Euler(-18, 0, 0), null, _hair);
            var spikeMesh = M("spike", () =>
            {
                var p = new List<Vector2>();
                // The profile runs from the centre of the base, out to the rim of radius 0.07, and
                // up to the tip at 0.17.
                p.Add(new Vector2(0f, 0f));
                p.Add(new Vector2(0.07f, 0f));
                p.Add(new Vector2(0.07f, 0f));
                p.Add(new Vector2(0f, 0.17f));
                return MeshFactory.Lathe(p, 10, "Cone");
            });
            // Spikes point outward from the crown.
            Vector3[] spikeDirs =
            {
                new Vector3(0.0f, 1.0f, 0.30f), new Vector3(0.5f, 0.9f, 0.2f), new Vector3(-0.5f, 0.9f, 0.2f),
                new Vector3(0.3f, 0.8f, -0.5f), new Vector3(-0.3f, 0.8f, -0.5f), new Vector3(0.0f, 0.6f, -0.9f),
            };
            // Each tip is placed 0.20 out along its direction, inside the 0.268 cap, so the cone's
            // base is buried. The 0.17-tall cone then ends about 0.37 from the head centre.
            foreach (var d in spikeDirs)
            {
                Vector3 n = d.normalized;
                Part(spikes, "Spike", spikeMesh, _m.Hair,
                    origin + n * 0.20f,
                    Quaternion.FromToRotation(Vector3.up, n), null, _hair);
            }

            // 2 Bun ------------------------------------------------------------
            var bun = Group(head, "Hair_Bun");
            Part(bun, "Cap", capMesh, _m.Hair, origin + new Vector3(0, 0.02f, -0.025f), Quaternion.Euler(-18, 0, 0), null, _hair);
            Part(bun, "Bun", M("bun", () => MeshFactory.Sphere(0.10f, 14, 7)), _m.Hair, origin + new Vector3(0, 0.20f, -0.20f), null, null, _hair);
            Part(bun, "Tie", M("tie", () => MeshFactory.Torus(0.06f, 0.018f, 14, 6)), _m.Glow, origin + new Vector3(0, 0.15f, -0.16f), Quaternion.Euler(-50, 0, 0));

            // 3 Long -----------------------------------------------------------
            // Long hair over the cap, with a back panel and two sides.
            var longHair = Group(head, "Hair_Long");
            Part(longHair, "Cap", capMesh, _m.Hair, origin + new Vector3(0, 0.02f, -0.02f), Quaternion.Euler(-12, 0, 0), null, _hair);
            Part(longHair, "Back", M("hairback", () => MeshFactory.RoundedBox(new Vector3(0.46f, 0.42f, 0.12f), 0.06f)), _m.Hair, origin + new Vector3(0, -0.12f, -0.17f), Quaternion.Euler(-8, 0, 0), null, _hair);
            Part(longHair, "SideL", M("hairside", () => MeshFactory.RoundedBox(new Vector3(0.06f, 0.30f, 0.16f), 0.03f)), _m.Hair, origin + new Vector3(-0.235f, -0.08f, -0.04f), null, null, _hair);
            Part(longHair, "SideR", M("hairside", () => MeshFactory.RoundedBox(new Vector3(0.06f, 0.30f, 0.16f), 0.03f)), _m.Hair, origin + new Vector3(0.235f, -0.08f, -0.04f), null, null, _hair);

            // The position in this array is the hairstyle index, so the order must stay fixed.
            return new[] { crop.gameObject, spikes.gameObject, bun.gameObject, longHair.gameObject };
        }

        /// <summary>
        /// Builds the headwear and returns their roots in index order. Index 0 is
        /// an empty group, so no hat can be chosen like any other hat.
        /// </summary>
        static GameObject[] BuildHats(Transform head)
        {
            Vector3 origin = new Vector3(0, 0.22f, 0);

            // This group is left empty on purpose. Selecting index 0 shows nothing while still
            // using the same switching as every other hat.
            var none = Group(head, "Hat_None");

            // 1 Beanie ---------------------------------------------------------
            var beanie = Group(head, "Hat_Beanie");
            Part(beanie, "Dome", M("beanie", () => Dome(0.29f, 0f)), _m.HatCloth, origin + new Vector3(0, 0.04f, -0.02f), Quaternion.Euler(-12, 0, 0), null, _hats);
            Part(beanie, "Fold", M("beaniefold", () => MeshFactory.Torus(0.27f, 0.045f, 28, 8)), _m.HatCloth, origin + new Vector3(0, 0.06f, -0.01f), Quaternion.Euler(-12, 0, 0), null, _hats);
            Part(beanie, "Pom", M("pom", () => MeshFactory.Sphere(0.06f, 12, 6)), _m.EyeWhite, origin + new Vector3(0, 0.36f, -0.08f));

            // 2 Cap ------------------------------------------------------------
            var capHat = Group(head, "Hat_Cap");
            Part(capHat, "Crown", M("capcrown", () => Dome(0.28f, 0f)), _m.HatCloth, origin + new Vector3(0, 0.05f, -0.01f), Quaternion.Euler(-6, 0, 0), null, _hats);
            // The brim juts forward, the way a cap is meant to be worn.
            Part(capHat, "Brim", M("capbrim", () => MeshFactory.RoundedBox(new Vector3(0.30f, 0.025f, 0.20f), 0.012f)), _m.HatCloth, origin + new Vector3(0, 0.08f, 0.30f), Quaternion.Euler(-8, 0, 0), null, _hats);
            Part(capHat, "Logo", M("caplogo", () => MeshFactory.RoundedBox(new Vector3(0.08f, 0.05f, 0.012f), 0.012f)), _m.Glow, origin + new Vector3(0, 0.20f, HeadRadius), Quaternion.Euler(-30, 0, 0));

            // 3 Headset --------------------------------------------------------
            var headset = Group(head, "Hat_Headset");
            // A band arcing over the head.
            Part(headset, "Band", M("band", () =>
            {
                var p = new List<Vector3>();
                // This makes 13 points, from angle 0 to π: a half-ellipse 0.265 wide and 0.29 high
                // that runs from one ear, over the crown, to the other ear.
                for (int k = 0; k <= 12; k++)
                {
                    float a = Mathf.PI * k / 12;
                    p.Add(new Vector3(Mathf.Cos(a) * 0.265f, Mathf.Sin(a) * 0.29f, -0.02f));
                }
                return MeshFactory.Tube(p, 0.022f, 8, 3);
            }), _m.Metal, origin);
            // Padded earcups on the ear line, sitting clear of the head rather than
            // being stuck through it.
            Part(headset, "CupL", M("cup", () => MeshFactory.RoundedCylinder(0.085f, 0.07f, 0.02f, 16)), _m.HatCloth, origin + new Vector3(-0.255f, 0, 0), Quaternion.Euler(0, 0, 90), null, _hats);
            Part(headset, "CupR", M("cup", () => MeshFactory.RoundedCylinder(0.085f, 0.07f, 0.02f, 16)), _m.HatCloth, origin + new Vector3(0.255f, 0, 0), Quaternion.Euler(0, 0, -90), null, _hats);
            // Boom arm curving in to a pickup tip.
            Part(headset, "Mic", M("micboom", () => MeshFactory.Tube(new[] {
                new Vector3(0.26f, -0.02f, 0.02f), new Vector3(0.22f, -0.10f, 0.14f), new Vector3(0.08f, -0.12f, 0.24f) }, 0.012f, 6, 4)), _m.Metal, origin);
            // The tip sits exactly on the boom's last point; if one moves, the other must move
            // with it.
            Part(headset, "MicTip", M("mictip", () => MeshFactory.Sphere(0.022f, 8, 4)), _m.Glow, origin + new Vector3(0.08f, -0.12f, 0.24f));

            // 4 Hard hat -------------------------------------------------------
            var hardHat = Group(head, "Hat_HardHat");
            Part(hardHat, "Shell", M("hardhat", () => Dome(0.30f, 0f)), _m.HatCloth, origin + new Vector3(0, 0.05f, 0), Quaternion.Euler(-4, 0, 0), null, _hats);
            Part(hardHat, "Ridge", M("hardridge", () => MeshFactory.RoundedBox(new Vector3(0.07f, 0.06f, 0.50f), 0.025f)), _m.HatCloth, origin + new Vector3(0, 0.33f, 0), Quaternion.Euler(-4, 0, 0), null, _hats);
            Part(hardHat, "Brim", M("hardbrim", () => MeshFactory.RoundedCylinder(0.36f, 0.025f, 0.01f, 28)), _m.HatCloth, origin + new Vector3(0, 0.05f, 0.02f), Quaternion.Euler(-4, 0, 0), null, _hats);
            Part(hardHat, "Lamp", M("hardlamp", () => MeshFactory.RoundedBox(new Vector3(0.08f, 0.05f, 0.03f), 0.012f)), _m.Glow, origin + new Vector3(0, 0.20f, 0.27f), Quaternion.Euler(-25, 0, 0));

            // The position in this array is the hat index, and 0 stays the empty group.
            return new[] { none.gameObject, beanie.gameObject, capHat.gameObject, headset.gameObject, hardHat.gameObject };
        }

        /// <summary>
        /// Builds the optional gear and returns its roots, with the bare face at index 0.
        /// These sit on top of whatever outfit and hat are worn rather than replacing
        /// them, which is what makes them accessories and not styles.
        /// </summary>
        static GameObject[] BuildAccessories(CharacterRig rig)
        {
            Vector3 origin = new Vector3(0, 0.22f, 0);

            // Index 0 is an empty group, in the same way as Hat_None.
            var none = Group(rig.head, "Acc_None");

            // 1 Round glasses --------------------------------------------------
            // Rims in front of the eyes, joined by a bridge.
            var glasses = Group(rig.head, "Acc_Glasses");
            var rim = M("rim", () => MeshFactory.Torus(0.06f, 0.011f, 18, 6));
            // Rotating the torus by 90° on X turns its ring to face forward, and the rims line up
            // with the eye positions at ±0.088.
            Part(glasses, "RimL", rim, _m.Metal, origin + new Vector3(-0.088f, 0.035f, 0.245f), Quaternion.Euler(90, 0, 0));
            Part(glasses, "RimR", rim, _m.Metal, origin + new Vector3(0.088f, 0.035f, 0.245f), Quaternion.Euler(90, 0, 0));
            // The bridge sits at the head radius, while the rims are at 0.245. This keeps the
            // bridge just in front of the face line.
            Part(glasses, "Bridge", M("bridge", () => MeshFactory.RoundedBox(new Vector3(0.06f, 0.014f, 0.014f), 0.006f)), _m.Metal, origin + new Vector3(0, 0.04f, HeadRadius));

            // 2 Scarf ----------------------------------------------------------
            // A loop at the neck with one end hanging over the front.
            var scarf = Group(rig.neck, "Acc_Scarf");
            Color scarfColor = new Color(0.95f, 0.35f, 0.3f);
            Tint(Part(scarf, "Wrap", M("scarf", () => MeshFactory.Torus(0.11f, 0.055f, 20, 8)), _m.HatCloth, new Vector3(0, 0, 0.01f)), scarfColor);
            // The tail hangs down the chest to one side, clear of the jaw.
            Tint(Part(scarf, "Tail", M("scarftail", () => MeshFactory.RoundedBox(new Vector3(0.09f, 0.24f, 0.04f), 0.02f)), _m.HatCloth, new Vector3(-0.08f, -0.13f, 0.15f), Quaternion.Euler(-10, 0, 8)), scarfColor);

            // 3 Shoulder light -------------------------------------------------
            // A small lamp on the shoulder, held by a strap.
            var shoulderLamp = Group(rig.chest, "Acc_ShoulderLamp");
            Part(shoulderLamp, "Body", M("lampbody", () => MeshFactory.RoundedCylinder(0.05f, 0.10f, 0.015f, 14)), _m.Metal, new Vector3(-0.20f, 0.36f, 0.06f), Quaternion.Euler(80, 0, 0));
            Part(shoulderLamp, "Lens", M("lamplens", () => MeshFactory.Sphere(0.04f, 12, 6)), _m.Glow, new Vector3(-0.20f, 0.36f, 0.16f), null, new Vector3(1f, 1f, 0.4f));
            Part(shoulderLamp, "Strap", M("strap", () => MeshFactory.RoundedBox(new Vector3(0.04f, 0.42f, 0.32f), 0.02f)), _m.Pants, new Vector3(-0.20f, 0.18f, 0), Quaternion.Euler(0, 0, 25));

            // The position in this array is the accessory index. Each group hangs from a different
            // bone (head, neck or chest), so it moves with that part of the body.
            return new[] { none.gameObject, glasses.gameObject, scarf.gameObject, shoulderLamp.gameObject };
        }

        /// <summary>
        /// Gets a mesh by key from the mesh source, which calls <paramref name="create"/>
        /// when the mesh has to be built.
        /// </summary>
        static Mesh M(string key, Func<Mesh> create)
        {
            // Keys are shared across the whole rig, and several pieces ask for the same key
            // ("ear", "pocket", "string", "vestpanel", "pad", "hairside", "brow"). A key must
            // therefore always stand for one shape; two different builders under one key may both
            // end up drawing the first shape.
            return _meshSource(key, create);
        }

        static Transform Bone(Transform parent, string name, Vector3 localPos)
        {
            var go = new GameObject(name).transform;
            // Passing false keeps the local position as given, so each offset is measured from the
            // parent bone and not in world space.
            go.SetParent(parent, false);
            go.localPosition = localPos;
            return go;
        }

        static Transform Group(Transform parent, string name)
        {
            return Bone(parent, name, Vector3.zero);
        }

        /// <summary>One mesh piece with its own pose; only pieces big enough to matter cast shadows.</summary>
        static Renderer Part(Transform parent, string name, Mesh mesh, Material mat,
                             Vector3 pos, Quaternion? rot = null, Vector3? scale = null,
                             List<Renderer> group = null)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localRotation = rot ?? Quaternion.identity;
            go.transform.localScale = scale ?? Vector3.one;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            // Judged on the scaled size, so a local scale cannot smuggle a shadow past the cull.
            Vector3 world = Vector3.Scale(mesh.bounds.size, go.transform.localScale);
            mr.shadowCastingMode = Mathf.Max(world.x, Mathf.Max(world.y, world.z)) > 0.15f
                ? UnityEngine.Rendering.ShadowCastingMode.On
                : UnityEngine.Rendering.ShadowCastingMode.Off;
            // Passing a null group leaves the piece out of every recolour list, so it keeps the
            // material colour it was given.
            group?.Add(mr);
            return mr;
        }

        /// <summary>
        /// Gives a piece its own fixed colour instead of the suit colour, so a shirt
        /// keeps its colour whatever the team is.
        /// </summary>
        static Renderer Tint(Renderer r, Color c)
        {
            // The FixedTint colour replaces the suit colour on this one renderer. The piece is
            // also kept out of every group list.
            r.gameObject.AddComponent<FixedTint>().color = c;
            return r;
        }
    }
}
