/*
 * Dims the scene locally while a blackout or lights-out sabotage is active, for living players
 * only, with liars darkened less. Start records every scene light's original intensity and the
 * ambient colours, and switches off lights carrying EmergencyLight. Each frame Update eases one
 * darkness value toward TargetDarkness, then scales lights, ambient colour, fog and the pulsing
 * beacons from it. GameSceneInitializer returns anyone without a running network to the main menu
 * and has the server spawn the session object.
 */
using System.Collections.Generic;
using LastLie.Core;
using LastLie.Map;
using LastLie.Sabotage;
using LastLie.Players;
using UnityEngine;

namespace LastLie.Gameplay
{
    /// <summary>
    /// Cosmetic atmosphere. During BLACKOUT (innocents) lights go near-dark with fog and the
    /// emergency beacons take over; a LIGHTS OUT partially dims. Liars see less darkening (a
    /// mild advantage). Purely client-side, no gameplay state.
    /// </summary>
    public class EnvironmentController : MonoBehaviour
    {
        struct LightEntry
        {
            public Light Light;
            public float Intensity;
        }

        readonly List<LightEntry> _lights = new List<LightEntry>();
        readonly List<EmergencyLight> _emergency = new List<EmergencyLight>();
        Color _ambientSky, _ambientEquator, _ambientGround;
        float _darkness; // 0..1 smoothed lights-out factor

        void Start()
        {
            // Only lights present at Start are tracked; base intensities are stored so dimming
            // always scales from the original value rather than compounding.
            foreach (Light l in FindObjectsByType<Light>(FindObjectsSortMode.None))
            {
                if (l.TryGetComponent<EmergencyLight>(out var em))
                {
                    _emergency.Add(em);
                    l.enabled = false; // beacons are driven explicitly during blackouts
                }
                else
                {
                    _lights.Add(new LightEntry { Light = l, Intensity = l.intensity });
                }
            }
            _ambientSky = RenderSettings.ambientSkyColor;
            _ambientEquator = RenderSettings.ambientEquatorColor;
            _ambientGround = RenderSettings.ambientGroundColor;
            RenderSettings.fog = false;
        }

        float TargetDarkness()
        {
            var svc = SabotageService.Instance;
            var session = GameSession.Instance;
            if (svc == null || session == null) return 0f;
            if (!session.LocalIsAlive) return 0f; // ghosts see everything
            bool liar = session.Roles.LocalIsLiar;
            // Blackout is checked first, so when both sabotages are active the stronger value
            // wins; an innocent, for example, gets 0.93 rather than 0.8.
            if (svc.Blackout) return liar ? 0.6f : 0.93f;
            if (svc.LightsOut) return liar ? 0.3f : 0.8f;
            return 0f;
        }

        void Update()
        {
            float target = TargetDarkness();
            // Darkening moves at 2.5 per second and recovery at 1.2, so going from 0 to 0.93 takes
            // about 0.37 s and returning takes about 0.78 s.
            _darkness = Mathf.MoveTowards(_darkness, target, Time.deltaTime * (target > _darkness ? 2.5f : 1.2f));

            float lf = 1f - _darkness;
            foreach (LightEntry e in _lights)
                if (e.Light != null) e.Light.intensity = e.Intensity * lf;
            RenderSettings.ambientSkyColor = _ambientSky * lf;
            RenderSettings.ambientEquatorColor = _ambientEquator * lf;
            RenderSettings.ambientGroundColor = _ambientGround * lf;

            bool fog = _darkness > 0.05f;
            RenderSettings.fog = fog;
            if (fog)
            {
                RenderSettings.fogMode = FogMode.Linear;
                RenderSettings.fogColor = new Color(0.01f, 0.01f, 0.02f);
                float dist = CameraFollow.Instance != null ? CameraFollow.Instance.distance : 14f;
                // Fog distances are offset by the camera distance so fog begins beyond the view
                // target; at darkness 0.93 and distance 14, fog runs from about 16.2 to 24.5
                // units.
                RenderSettings.fogStartDistance = dist + Mathf.Lerp(25f, 0.5f, _darkness);
                RenderSettings.fogEndDistance = dist + Mathf.Lerp(70f, 6f, _darkness);
            }

            foreach (EmergencyLight em in _emergency)
            {
                if (em == null || em.Light == null) continue;
                em.Light.enabled = fog;
                if (fog)
                {
                    // The sine swings the factor between 0.2 and 1.0, so at darkness 0.93 a beacon
                    // pulses between about 0.41 and 2.05 intensity while spinning 180 degrees per
                    // second.
                    em.Light.intensity = (0.6f + 0.4f * Mathf.Sin(Time.time * 5f)) * 2.2f * _darkness;
                    em.transform.Rotate(0f, 180f * Time.deltaTime, 0f, Space.World);
                }
            }
        }

        void OnDestroy()
        {
            RenderSettings.fog = false;
        }
    }
}

namespace LastLie.Gameplay
{
    using Unity.Netcode;
    using UnityEngine.SceneManagement;

    /// <summary>Game-scene bootstrapper: enforces "Play from MainMenu" and, on the host,
    /// spawns the GameSession.</summary>
    public class GameSceneInitializer : MonoBehaviour
    {
        void Start()
        {
            NetworkManager nm = NetworkManager.Singleton;
            if (nm == null || !nm.IsListening)
            {
                SceneManager.LoadScene(GameConstants.MainMenuScene);
                return;
            }
            // The Instance check stops a second session being spawned if one already exists;
            // Spawn(true) ties the spawned object's lifetime to the scene.
            if (nm.IsServer && GameSession.Instance == null)
            {
                GameObject go = Object.Instantiate(Data.GameDatabase.Instance.sessionPrefab);
                go.GetComponent<NetworkObject>().Spawn(true);
            }
        }
    }
}
