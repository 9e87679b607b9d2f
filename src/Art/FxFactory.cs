/*
 * Builds looping ambient particle effects in code. Each public preset calls Create to add a
 * particle system on a new child GameObject, then sets lifetime, speed, size, colour, emission,
 * shape and orientation for its look. The caller supplies the material: additive for sparks and
 * arcs, soft for steam. Create assigns it as the shared material with shadows off.
 */
using UnityEngine;

namespace LastLie.Art
{
    /// <summary>
    /// Particle-system presets for ambient effects (procedural — no prefabs to build).
    /// Each spawns a child object under the given parent at a local position.
    /// </summary>
    public static class FxFactory
    {
        /// <summary>Welding sparks: small emissive bright streaks spraying outward.</summary>
        public static ParticleSystem Sparks(Transform parent, Vector3 localPos, Material additive)
        {
            var ps = Create(parent, "FX Sparks", localPos, additive);
            var main = ps.main;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.3f, 0.7f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(1.5f, 4.0f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.03f, 0.07f);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(1f, 0.85f, 0.4f), new Color(1f, 0.55f, 0.15f));
            main.gravityModifier = 1.2f;
            main.maxParticles = 60;
            var emission = ps.emission;
            // Sparks come only from the burst: 6 to 14 particles at time 0 with a cycle count of
            // 0, which repeats without end every 1.7 seconds.
            emission.rateOverTime = 0f;
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, new ParticleSystem.MinMaxCurve(6f, 14f), 0, 1.7f) });
            var shape = ps.shape;
            // The cone emits along the child's local +Z, and the rotation below tilts it 60
            // degrees up toward +Y.
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 35f;
            shape.radius = 0.05f;
            ps.transform.localRotation = Quaternion.Euler(-60f, 0f, 0f); // up-and-away
            var r = ps.GetComponent<ParticleSystemRenderer>();
            // Stretch mode draws each spark elongated along its velocity, and lengthScale sets how
            // long the streak is relative to its size.
            r.renderMode = ParticleSystemRenderMode.Stretch;
            r.lengthScale = 3f;
            return ps;
        }

        /// <summary>Steam puff: large soft, rising and fading.</summary>
        public static ParticleSystem Steam(Transform parent, Vector3 localPos, Material soft)
        {
            var ps = Create(parent, "FX Steam", localPos, soft);
            var main = ps.main;
            main.startLifetime = new ParticleSystem.MinMaxCurve(1.6f, 2.6f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.4f, 0.9f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.4f, 0.9f);
            main.startColor = new Color(0.8f, 0.85f, 0.9f, 0.18f);
            // A small negative gravity makes each puff drift slowly upward as it ages.
            main.gravityModifier = -0.05f;
            main.maxParticles = 40;
            var emission = ps.emission;
            emission.rateOverTime = 7f;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = 12f;
            shape.radius = 0.12f;
            // Rotating -90 degrees about X points the cone straight up.
            ps.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
            var size = ps.sizeOverLifetime;
            size.enabled = true;
            // Over each puff's life, its size is multiplied from 0.6 up to 1.6 times its start
            // size.
            size.size = new ParticleSystem.MinMaxCurve(1f,
                AnimationCurve.Linear(0f, 0.6f, 1f, 1.6f));
            var color = ps.colorOverLifetime;
            color.enabled = true;
            var grad = new Gradient();
            // Alpha fades in to full by 20% of life and back to zero at the end. It multiplies the
            // 0.18 start alpha, so a puff never gets more opaque than that.
            grad.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.2f), new GradientAlphaKey(0f, 1f) });
            color.color = grad;
            return ps;
        }

        /// <summary>Electrical arcs: tiny erratic emissive flashes.</summary>
        public static ParticleSystem Electric(Transform parent, Vector3 localPos, Material additive)
        {
            var ps = Create(parent, "FX Electric", localPos, additive);
            var main = ps.main;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.05f, 0.15f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0f, 0.5f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.25f);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(0.5f, 0.9f, 1f), new Color(0.8f, 0.95f, 1f));
            main.maxParticles = 30;
            var emission = ps.emission;
            // At 18 per second with lifetimes of 0.05–0.15 s, only about one to three flashes are
            // alive at a time, scattered inside the 0.25 sphere.
            emission.rateOverTime = 18f;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.25f;
            return ps;
        }

        static ParticleSystem Create(Transform parent, string name, Vector3 localPos, Material mat)
        {
            var go = new GameObject(name);
            // Passing false keeps localPos relative to the parent instead of preserving a world
            // position.
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            var ps = go.AddComponent<ParticleSystem>();
            var main = ps.main;
            main.loop = true;
            main.playOnAwake = true;
            // World simulation leaves particles that have already been emitted in place when the
            // parent moves. Hierarchy scaling applies the parent's scale to the system.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            var r = go.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = mat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            return ps;
        }
    }
}
