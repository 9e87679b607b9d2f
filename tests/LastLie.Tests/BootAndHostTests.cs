/*
 * Boots the shared game once and drives its menu UI to check two things: the start lands on a
 * visible main menu with the menu scene filled, and hosting from the Play page lands in the Game
 * scene's lobby with one player, where starting alone is refused.
 */
using LastLie.Gameplay;
using LastLie.Map;
using LastLie.Networking;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static LastLie.Tests.BootedGame;

namespace LastLie.Tests
{
    [Collection("Booted game")]
    public class BootAndHostTests
    {
        public BootAndHostTests() => Boot();

        [Fact]
        public void Boots_to_the_main_menu_with_the_menu_scene_filled()
        {
            BackToMenu();
            Assert.NotEmpty(Object.FindObjectsByType<MenuBackdrop>(FindObjectsSortMode.None));
            Assert.True(Manager.Menu.Visible);
        }

        [Fact]
        public void Hosting_from_the_play_page_reaches_the_lobby_and_a_lone_host_cannot_start()
        {
            BackToMenu();
            HostFromPlayPage();
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Assert.NotEmpty(Object.FindObjectsByType<TaskStation>(FindObjectsSortMode.None));
            Assert.Equal(1, GameSession.Instance.Players.Count);

            Click(Manager.Lobby, "Start round");
            // RunUntil keeps running frames until the refusal text appears anywhere on the canvas,
            // and gives up after its 15-second default.
            Assert.True(RunUntil(() => Shows("Need at least 2 players.")));
            Assert.Equal(Data.MatchPhase.Lobby, GameSession.Instance.Match.Current);
        }
    }
}
