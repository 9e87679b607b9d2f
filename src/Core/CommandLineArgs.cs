/*
 * Answers questions about dash-style flags on the process command line, which drive headless runs.
 * The argument array is fetched once and cached. Has tests whether a flag is present, Get returns
 * the token that follows a flag, and the Is* properties and Automated are built from Has checks.
 */
namespace LastLie.Core
{
    /// <summary>Reads -flags from the process command line (for headless tests).</summary>
    public static class CommandLineArgs
    {
        private static string[] _args;
        private static string[] Args => _args ?? (_args = System.Environment.GetCommandLineArgs());

        public static bool Has(string flag)
        {
            foreach (var a in Args)
            {
                if (string.Equals(a, flag, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public static string Get(string flag, string fallback = null)
        {
            // The loop stops one short of the end so Args[i + 1] always exists. A flag in last
            // position, or a flag followed by another dash token, gets the fallback. For example,
            // "-port 7777" gives "7777", while "-port -host" gives the fallback.
            for (var i = 0; i < Args.Length - 1; i++)
            {
                if (string.Equals(Args[i], flag, System.StringComparison.OrdinalIgnoreCase)
                    && !Args[i + 1].StartsWith("-"))
                {
                    return Args[i + 1];
                }
            }
            return fallback;
        }

        public static int GetInt(string flag, int fallback)
        {
            return int.TryParse(Get(flag), out var v) ? v : fallback;
        }

        public static bool IsHost => Has("-host");
        public static bool IsJoin => Has("-join");
        public static bool IsBot => Has("-bot");
        public static bool Quick => Has("-quick");
        public static bool Automated => IsHost || IsJoin || IsBot || Has("-hostrelay") || Has("-joinrelay");
    }
}
