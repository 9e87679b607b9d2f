using System.Collections.Generic;
using LastLie.Art;
using LastLie.Data;
using LastLie.Gameplay;
using LastLie.Map;
using LastLie.Networking;
using LastLie.Players;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LastLie.Core
{
    /// <summary>
    /// Does at run time what the editor's project generator did: gives the GameDatabase its
    /// player and session prefabs and fills the MainMenu and Game scenes as they load, using the
    /// procedural builders.
    /// </summary>
    public static class RuntimeContent
    {
        /// <summary>
        /// Cached for the whole run, so a key built for a rig in one scene is reused by the map or
        /// by later scene loads.
        /// </summary>
        static readonly Dictionary<string, Mesh> _meshes = new Dictionary<string, Mesh>();
        static CharacterMaterials _characterMaterials;
        static MapPalette _palette;

        /// <summary>
        /// Runs before AppBootstrap.Boot, which registers the prefabs with the NetworkManager.
        /// Templates are active children of an inactive holder, so they never wake and their
        /// clones come out active, as prefab instances do.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
        private static void Init()
        {
            var db = GameDatabase.Instance;
            // AppBootstrap reports the missing asset.
            if (db == null)
            {
                return;
            }

            var holder = new GameObject("[Prefabs]");
            holder.SetActive(false);
            // The holder outlives every scene change, because the prefabs are handed to the
            // GameDatabase only once at startup.
            Object.DontDestroyOnLoad(holder);
            db.playerPrefab = BuildPlayer(holder.transform);
            db.sessionPrefab = Template(holder.transform, "GameSession");
            // Template has already added the NetworkObject, so the session prefab carries it next
            // to GameSession.
            db.sessionPrefab.AddComponent<GameSession>();
            // Subscribed once for the life of the app. Every load of a scene builds its contents
            // again, because each load brings a fresh scene.
            SceneManager.sceneLoaded += (scene, _) =>
            {
                if (scene.name == GameConstants.MainMenuScene)
                {
                    FillMenu();
                }
                else if (scene.name == GameConstants.GameScene)
                {
                    FillGame();
                }
            };
        }

        static GameObject Template(Transform holder, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(holder, false);
            go.AddComponent<NetworkObject>();
            return go;
        }

        static GameObject BuildPlayer(Transform holder)
        {
            var go = Template(holder, "Player");
            var cc = go.AddComponent<CharacterController>();
            // The root stands at the feet, so the capsule is lifted to stand on the floor.
            cc.height = 1.8f;
            // Half of the 1.8 height, so the capsule spans 0 to 1.8 above the feet.
            cc.center = Vector3.up * 0.9f;
            go.AddComponent<ClientNetworkTransform>();
            go.AddComponent<PlayerController>();
            go.AddComponent<PlayerInteractor>();
            var visual = go.AddComponent<PlayerVisual>();
            // Every player shares the same cached materials and meshes.
            visual.rig = CharacterBuilder.Build(go.transform, RigMaterials, MeshFor);
            visual.animator = go.AddComponent<CharacterAnimator>();
            visual.ghostMaterial = NewMaterial("Ghost");

            var label = new GameObject("Name Tag");
            label.transform.SetParent(go.transform, false);
            // That is 0.6 above the top of the 1.8 capsule.
            label.transform.localPosition = Vector3.up * 2.4f;
            visual.nameTag = label.AddComponent<TextMeshPro>();
            visual.nameTag.alignment = TextAlignmentOptions.Center;
            visual.nameTag.fontSize = 3f;
            return go;
        }

        /// <summary>A slowly panning camera looking at a row of agents.</summary>
        static void FillMenu()
        {
            var pivot = new GameObject("Camera Pivot").transform;
            var cam = NewCamera().transform;
            cam.SetParent(pivot, false);
            // The agents stand at the pivot's origin. The yaw of 180 turns the camera back to face
            // them from 6 units out, and the pitch of 8 tilts it slightly down.
            cam.localPosition = new Vector3(0f, 1.6f, 6f);
            cam.localRotation = Quaternion.Euler(8f, 180f, 0f);
            NewSun();

            var backdrop = new GameObject("Menu Backdrop").AddComponent<MenuBackdrop>();
            backdrop.cameraPivot = pivot;
            backdrop.agents = new CharacterRig[4];
            for (int i = 0; i < backdrop.agents.Length; i++)
            {
                var agent = new GameObject("Agent " + i).transform;
                agent.SetParent(backdrop.transform, false);
                // For i = 0..3 this gives x = -2.25, -0.75, 0.75 and 2.25, a row 1.5 apart centred
                // on the backdrop.
                agent.localPosition = new Vector3((i - 1.5f) * 1.5f, 0f, 0f);
                backdrop.agents[i] = CharacterBuilder.Build(agent, RigMaterials, MeshFor);
                agent.gameObject.AddComponent<CharacterAnimator>();
            }
        }

        static void FillGame()
        {
            MapLayoutBuilder.Build(Palette, MeshFor);
            var systems = new GameObject("Game Systems");
            systems.AddComponent<GameSceneInitializer>();
            systems.AddComponent<EnvironmentController>();
            systems.AddComponent<EffectsManager>();
            NewCamera().AddComponent<CameraFollow>();
            NewSun();
        }

        static GameObject NewCamera()
        {
            // The tag lets Camera.main find it.
            var go = new GameObject("Main Camera") { tag = "MainCamera" };
            go.AddComponent<Camera>();
            return go;
        }

        static void NewSun()
        {
            var sun = new GameObject("Sun").AddComponent<Light>();
            sun.type = LightType.Directional;
            sun.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
        }

        /// <summary>Meshes are built once per key and shared by every rig and map.</summary>
        static Mesh MeshFor(string key, System.Func<Mesh> create)
        {
            // create runs only on a miss. Two callers that use the same key get the first mesh, so
            // a key must name one shape.
            if (!_meshes.TryGetValue(key, out var mesh))
            {
                _meshes[key] = mesh = create();
            }
            return mesh;
        }

        static CharacterMaterials RigMaterials => _characterMaterials ??= NewMaterialSet<CharacterMaterials>();

        static MapPalette Palette
        {
            get
            {
                // Built on first use only, so the textures are made and assigned once.
                if (_palette == null)
                {
                    _palette = NewMaterialSet<MapPalette>();
                    var floor = TextureFactory.FloorTile();
                    // All six floor materials share one texture instance.
                    foreach (var m in new[] { _palette.FloorHall, _palette.FloorStorage, _palette.FloorGenerator,
                        _palette.FloorControl, _palette.FloorWorkshop, _palette.FloorCorridor })
                    {
                        m.mainTexture = floor;
                    }
                    _palette.Hazard.mainTexture = TextureFactory.Hazard();
                    _palette.Screen.mainTexture = TextureFactory.Screen();
                    _palette.Leds.mainTexture = TextureFactory.Leds();
                }
                return _palette;
            }
        }

        /// <summary>Gives every Material field of a palette class a plain material named after it.</summary>
        static T NewMaterialSet<T>() where T : new()
        {
            var set = new T();
            // Every public field of T must accept a Material, or SetValue throws.
            foreach (var field in typeof(T).GetFields())
            {
                field.SetValue(set, NewMaterial(field.Name));
            }
            return set;
        }

        static Material NewMaterial(string name)
        {
            return new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = name };
        }
    }
}
