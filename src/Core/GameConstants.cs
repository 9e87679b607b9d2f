/*
 * Shared constants: scene names, the default network port, ulong.MaxValue as the marker for no
 * client, and the preference keys for saved player data.
 */
namespace LastLie.Core
{
    public static class GameConstants
    {
        public const string MainMenuScene = "MainMenu";
        public const string GameScene = "Game";

        public const ushort DefaultPort = 7777;

        public const ulong NoClient = ulong.MaxValue;

        public const string PrefsPlayerName = "lastlie.name";
        public const string PrefsPlayerKey = "lastlie.key";
        public const string PrefsSettings = "lastlie.settings";
        public const string PrefsLastAddress = "lastlie.address";
    }
}
