/*
 * Runs everyday jobs in the one booted game. A settings slider changes the audio volume at once
 * and is written to the PlayerPrefs file in the temp folder Boot set up. A name and look picked on
 * the menu reach the hosted room's player and PlayerPrefs. The music clip is built outside batch
 * mode. An Arabic player name keeps its stored text while its name tag's preprocessor returns
 * presentation forms.
 */
using System.IO;
using System.Linq;
using LastLie.Art;
using LastLie.Audio;
using LastLie.Core;
using LastLie.Gameplay;
using LastLie.Networking;
using LastLie.Players;
using LastLie.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static LastLie.Tests.BootedGame;

namespace LastLie.Tests
{
    /// <summary>Jobs of one booted game: settings, name and look, audio, name tags.</summary>
    [Collection("Booted game")]
    public class MenuJobsTests
    {
        public MenuJobsTests() => Boot();

        [Fact]
        public void Settings_changed_on_the_screen_are_saved_and_applied_on_the_next_start()
        {
            BackToMenu();
            Click(Manager.Menu, "Settings");
            // The first slider on the settings screen is read as master volume; setting value
            // raises onValueChanged, and the assert expects AudioListener.volume to follow within
            // the same call, before any frame runs.
            var master = Manager.Settings.Root.GetComponentsInChildren<Slider>().First();
            master.value = 0.3f;
            Assert.Equal(0.3f, AudioListener.volume, 3);
            Click(Manager.Settings, "Done");
            Assert.Contains("masterVolume", File.ReadAllText(Path.Combine(System.Environment.GetEnvironmentVariable("LASTLIE_PREFS_DIR"), "PlayerPrefs.json")));

            // The next start: a new service loads what was saved (AudioManager applies it on start).
            var next = new GameObject("Next start");
            // The extra object is kept across later scene loads, and the new SettingsService is
            // expected to have read the saved file by the time AddComponent returns.
            Object.DontDestroyOnLoad(next);
            var settings = next.AddComponent<SettingsService>();
            Assert.Equal(0.3f, settings.Data.masterVolume, 3);
        }

        [Fact]
        public void Name_and_look_set_on_the_menu_are_saved_and_sent_to_the_room()
        {
            BackToMenu();
            var conn = ConnectionService.Instance;
            Field(Manager.Menu, "Enter a name…").text = "Wafa";
            var before = conn.LocalLook;
            // The ">" button is expected to change LocalLook at once; comparing against before
            // shows the click took effect.
            Manager.Menu.Root.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text == ">").onClick.Invoke();
            Assert.NotEqual(before, conn.LocalLook);
            HostFromPlayPage();

            // The host is alone in the room, so index 0 is the local player.
            var me = GameSession.Instance.Players[0];
            Assert.Equal("Wafa", me.Name.ToString());
            Assert.Equal(conn.LocalLook, me.Look);
            Assert.Equal("Wafa", PlayerPrefs.GetString(GameConstants.PrefsPlayerName, ""));
        }

        [Fact]
        public void Procedural_audio_builds_its_clips_outside_batch_mode()
        {
            // The test process runs without -batchmode, unlike the PlayerProcess rooms, so clips
            // are expected to exist here.
            Assert.False(Application.isBatchMode);
            var music = AudioManager.Instance.GetComponents<AudioSource>().Last();
            Assert.True(music.clip != null && music.clip.samples > 0 && music.isPlaying);
            Assert.NotNull(AudioManager.Hum);
        }

        [Fact]
        public void An_arabic_name_is_shaped_on_its_name_tag()
        {
            BackToMenu();
            ConnectionService.Instance.NameOverride = "سارة";
            try
            {
                HostFromPlayPage();
                Assert.True(RunUntil(() => PlayerController.Local != null));
                var tag = PlayerController.Local.GetComponent<PlayerVisual>().nameTag;
                Assert.Equal("سارة", tag.text);
                // Drawn in the joined presentation forms, not as the stored letters.
                Assert.All(tag.textPreprocessor.PreprocessText(tag.text), c => Assert.InRange(c, '\uFE70', '\uFEFF'));
                // A letter before a hamza ends its word; a vowel mark stays after its letter; a
                // number in Arabic-Indic digits still reads left to right.
                Assert.Equal("\uFE80\uFEF2\uFEB7", tag.textPreprocessor.PreprocessText("شيء"));
                Assert.Equal("\uFEE6\uFEE3\u064E", tag.textPreprocessor.PreprocessText("مَن"));
                Assert.Equal("\u0661\u0662 \uFEE2\uFED7\uFEAD", tag.textPreprocessor.PreprocessText("رقم ١٢"));
            }
            finally
            {
                // Cleared in finally so later tests in the shared game host under the menu's name
                // again.
                ConnectionService.Instance.NameOverride = null;
            }
        }
    }
}
