/*
 * Owns a single overlay canvas and every screen. Awake creates all screens hidden, and each frame
 * Update picks one main screen from the active scene, the connection state and the match phase.
 * Pause, settings and dialog overlays sit beside the main screen, block gameplay input while open
 * and are ticked separately. Start routes connection, sabotage, event and task notifications into
 * dialogs and toasts. Screens call back into AnimateIn and AnimateOut for their fades, and
 * _menuPage remembers which menu page to show outside a match.
 */
using LastLie.Audio;
using LastLie.Core;
using LastLie.Data;
using LastLie.Events;
using LastLie.Gameplay;
using LastLie.Networking;
using LastLie.Players;
using LastLie.Sabotage;
using LastLie.Tasks;
using LastLie.UI.Screens;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LastLie.UI
{
    /// <summary>
    /// Instance is assigned in Awake, so a second manager would replace the first as the global
    /// reference.
    /// </summary>
    public class UIManager : MonoBehaviour
    {
        // ---- screens ------------------------------------------------------

        public static UIManager Instance { get; private set; }
        public Canvas Canvas { get; private set; }

        public MainMenuScreen Menu { get; private set; }
        public PlayScreen Play { get; private set; }
        public LoadingScreen Loading { get; private set; }
        public LobbyScreen Lobby { get; private set; }
        public CountdownScreen Countdown { get; private set; }
        public RoleRevealScreen RoleReveal { get; private set; }
        public HudScreen Hud { get; private set; }
        public DiscussionScreen Discussion { get; private set; }
        public VotingScreen Voting { get; private set; }
        public ResultScreen Result { get; private set; }
        public SettingsScreen Settings { get; private set; }
        public PauseScreen Pause { get; private set; }
        public DialogScreen Dialog { get; private set; }
        public ToastLayer Toasts { get; private set; }

        private UIScreen _main;        // the single full-screen the UI is showing
        private UIScreen _menuPage;    // which menu page to return to: Play or Menu

        // ---- lifecycle ------------------------------------------------------

        private void Awake()
        {
            Instance = this;
            // Runs before any screen is built, so every text created below already has the
            // fallback chain available.
            AddSystemFontFallbacks();
            BuildCanvas();

            var parent = Canvas.transform;
            // uGUI draws later siblings over earlier ones. Building the overlays last keeps pause,
            // settings and dialog above the phase and menu screens.
            Hud = Create<HudScreen>(parent, "HUD");
            Lobby = Create<LobbyScreen>(parent, "Lobby");
            Countdown = Create<CountdownScreen>(parent, "Countdown");
            RoleReveal = Create<RoleRevealScreen>(parent, "RoleReveal");
            Discussion = Create<DiscussionScreen>(parent, "Discussion");
            Voting = Create<VotingScreen>(parent, "Voting");
            Result = Create<ResultScreen>(parent, "Result");
            Menu = Create<MainMenuScreen>(parent, "MainMenu");
            Play = Create<PlayScreen>(parent, "Play");
            Loading = Create<LoadingScreen>(parent, "Loading");
            Pause = Create<PauseScreen>(parent, "Pause");
            Settings = Create<SettingsScreen>(parent, "Settings");
            Dialog = Create<DialogScreen>(parent, "Dialog");
            // ToastLayer is not a UIScreen, so Update ticks it directly instead of through
            // TickIfVisible.
            Toasts = new ToastLayer(this, parent);

            _menuPage = Menu;
        }

        /// <summary>
        /// Registers a chain of system fonts as TMP fallbacks, so glyphs the primary font
        /// doesn't carry are still drawn instead of printing boxes.
        /// </summary>
        private static void AddSystemFontFallbacks()
        {
            if (Application.isBatchMode) return;    // nothing renders in a headless server
            var fallbacks = TMP_Settings.fallbackFontAssets;
            if (fallbacks == null) return;
            foreach (var family in new[] { "Segoe UI Symbol", "Segoe UI", "Arial", "Noto Sans Arabic", "Noto Sans", "DejaVu Sans" })
            {
                try
                {
                    // Builds a dynamic font asset from an installed OS font at sampling size 90. A
                    // family missing on this machine is skipped whether it yields null or throws.
                    var font = TMP_FontAsset.CreateFontAsset(family, "Regular", 90);
                    if (font != null) fallbacks.Add(font);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"[UI] System font '{family}' unavailable: {ex.Message}");
                }
            }
        }

        private T Create<T>(Transform parent, string name) where T : UIScreen, new()
        {
            var screen = new T();
            screen.Create(this, parent, name);
            return screen;
        }

        private void BuildCanvas()
        {
            var canvasGo = new GameObject("UI Canvas", typeof(RectTransform));
            canvasGo.transform.SetParent(transform, false);
            canvasGo.layer = 5; // UI
            Canvas = canvasGo.AddComponent<Canvas>();
            Canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            Canvas.sortingOrder = 10; // above gameplay UGUI elements

            var scaler = canvasGo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // 0.5 blends width and height matching, so screens that are not 16:9 scale between the
            // two ratios.
            scaler.matchWidthOrHeight = 0.5f;
            canvasGo.AddComponent<GraphicRaycaster>();

            // Event system (new Input System module, to match the project's input stack).
            var es = new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
            // Parenting under the manager ties the EventSystem's lifetime to the UI.
            es.transform.SetParent(transform, false);
        }

        private void Start()
        {
            // Start requires ConnectionService.Instance to exist already. The handlers capture
            // conn rather than looking it up again.
            var conn = ConnectionService.Instance;
            conn.ConnectFailed += reason =>
            {
                AudioManager.Play(Sfx.Error);
                // The default secondary tuple hides the second button, so only OK is shown.
                Dialog.Open("Couldn't connect", reason, ("OK", null), default);
            };
            conn.ConnectionLost += reason =>
            {
                AudioManager.Play(Sfx.Leave);
                // Reconnect runs conn.Reconnect after the dialog hides. Main Menu passes a null
                // action, so it only closes the dialog.
                if (conn.CanReconnect) Dialog.Open("Disconnected", reason, ("Reconnect", () => conn.Reconnect()), ("Main Menu", null));
                else Dialog.Open("Disconnected", reason, ("OK", null), default);
            };

            GameSession.Toast += (msg, style) => Toasts.Show(msg, style);

            SabotageService.Announced += type =>
            {
                var def = GameDatabase.Instance.GetSabotage(type);
                if (def != null && !string.IsNullOrEmpty(def.announcement))
                    Toasts.Show(def.announcement, ToastStyle.Danger, 3.5f);
            };

            EventService.EventStarted += def =>
                Toasts.Show($"{def.displayName.ToUpperInvariant()}  —  {def.description}", ToastStyle.Warning, 5f);

            TaskService.LocalStepFeedback += (key, result, coins) =>
            {
                if (result == StepResult.TaskDone)
                    Toasts.Show(coins > 0 ? $"Task complete!  +{coins} coins" : "Task complete!", ToastStyle.Success);
                else if (result == StepResult.Glitched)
                    Toasts.Show("The task glitched! Someone tampered with it.", ToastStyle.Danger);
            };

            // Any scene load resets the remembered page, so leaving a match lands on the main menu
            // and not the Play page.
            SceneManager.sceneLoaded += (_, _) =>
            {
                // Fresh boot lands on the main menu.
                if (_menuPage != Menu) _menuPage = Menu;
            };
        }

        // ---- state --------------------------------------------------------

        /// <summary>True while the local player is typing into a field; gameplay input yields.</summary>
        public static bool IsTyping
        {
            get
            {
                var es = EventSystem.current;
                var go = es != null ? es.currentSelectedGameObject : null;
                // True only when the selected object carries a TMP_InputField that has focus. A
                // selected button or an unfocused field returns false.
                return go != null && go.TryGetComponent(out TMP_InputField input) && input.isFocused;
            }
        }

        private bool OverlayOpen => Pause.Visible || Settings.Visible || Dialog.Visible;

        private void Update()
        {
            // The scene name and phase are re-read every frame, so screens switch without
            // subscribing to phase changes.
            bool inGame = SceneManager.GetActiveScene().name == GameConstants.GameScene;
            SetMain(ResolveMainScreen(inGame));

            if (!inGame && Pause.Visible) Pause.Hide(); // pause exists only inside a match

            // Recomputed every frame, so the block lifts on the frame after typing stops or the
            // last overlay closes.
            GameInput.Blocked = IsTyping || OverlayOpen;
            HandleKeys(inGame);

            // The menu page only ticks while it is the main screen. Overlays tick after it, so
            // their per-frame updates run last.
            TickIfVisible(_main);
            TickIfVisible(Settings);
            TickIfVisible(Pause);
            TickIfVisible(Dialog);
            Toasts.Tick();
        }

        private static void TickIfVisible(UIScreen s) { if (s != null && s.Visible) s.Tick(); }

        private UIScreen ResolveMainScreen(bool inGame)
        {
            var conn = ConnectionService.Instance;

            if (!inGame)
            {
                // Connection in flight → the loading screen owns the display.
                if (conn != null && conn.State != ConnectionState.Offline) return Loading;
                return _menuPage;
            }

            var game = GameSession.Instance;
            if (game == null || !game.IsSpawned) return Loading; // arrived at the Game scene, net object not in yet

            // Phases not listed fall back to the HUD.
            return game.Match.Current switch
            {
                MatchPhase.Lobby => Lobby,
                MatchPhase.Starting => Countdown,
                MatchPhase.RoleReveal => RoleReveal,
                MatchPhase.Gameplay => Hud,
                MatchPhase.Discussion => Discussion,
                MatchPhase.Voting => Voting,
                MatchPhase.Result => Result,
                _ => Hud,
            };
        }

        private void SetMain(UIScreen screen)
        {
            // The early return keeps the same screen from re-running Show and its animation on
            // every frame it is chosen.
            if (_main == screen) return;
            // The old screen hides before the new one shows, so, for example, the countdown's go
            // sound fires as the phase leaves Starting.
            _main?.Hide();
            _main = screen;
            _main?.Show();
        }

        private void HandleKeys(bool inGame)
        {
            // The pause key is ignored while a dialog is up, so a dialog can only close through a
            // button. Otherwise settings closes first. Inside a match the key toggles pause, and
            // outside one the Play page returns to the main menu.
            if (GameInput.PausePressed && !Dialog.Visible)
            {
                if (Settings.Visible) Settings.Close();
                else if (inGame) { if (Pause.Visible) Pause.Hide(); else Pause.Show(); }
                else if (_menuPage != Menu) { ShowMenuPage(Menu); } // Play → back to Main Menu
            }

            // Screens without chat return null, so the key does nothing on them.
            if (GameInput.ChatPressed && !IsTyping && !OverlayOpen)
                _main?.Chat?.Focus();
        }

        // ---- navigation helpers ---------------------------------------

        public void ShowMenuPage(UIScreen page) => _menuPage = page;

        public void OpenSettings() => Settings.Show();

        // ---- transitions ----------------------------------------------

        public void AnimateIn(UIScreen screen, CanvasGroup group)
        {
            // Each step stops once the screen is hidden, so a Hide during the 0.22 s fade-in hands
            // alpha over to AnimateOut. At t = 0.5, e is 0.875 and the scale is 0.9975.
            StartCoroutine(UITween.Run(0.22f, t =>
            {
                if (!screen.Visible) return;
                float e = UITween.EaseOutCubic(t);
                group.alpha = e;
                float s = Mathf.Lerp(0.98f, 1f, e);
                screen.Root.localScale = new Vector3(s, s, 1f);
            }));
        }

        public void AnimateOut(UIScreen screen, CanvasGroup group)
        {
            // Fades from the current alpha, so hiding mid-fade-in does not jump back to full
            // opacity.
            float start = group.alpha;
            StartCoroutine(UITween.Run(0.15f, t =>
            {
                // If the screen is shown again during the fade-out, steps stop changing alpha and
                // the done callback leaves the root active.
                if (screen.Visible) return;
                group.alpha = Mathf.Lerp(start, 0f, t);
            }, () =>
            {
                if (!screen.Visible) screen.Root.gameObject.SetActive(false);
            }));
        }

        /// <summary>
        /// Lets plain objects holding the manager, such as screens, start coroutines on it.
        /// </summary>
        public Coroutine Run(IEnumerator routine) => StartCoroutine(routine);
    }
}
