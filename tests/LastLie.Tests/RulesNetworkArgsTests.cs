/*
 * Unit tests for the connection payload codec and the command-line reader. The payload tests check
 * that all four fields round-trip, that bad input decodes to null instead of throwing, and the
 * 1024-byte size limit. The argument tests put a fixed list into CommandLineArgs' cached field by
 * reflection and check flag matching, value lookup and the automated-launch rule.
 */
using System;
using System.Reflection;
using System.Text;
using LastLie.Core;
using LastLie.Networking;
using Xunit;

namespace LastLie.Tests
{
    public class ConnectionPayloadTests
    {
        [Fact]
        public void Encode_then_Decode_round_trips()
        {
            var p = new ConnectionPayload { name = "Bob", playerKey = "k1", version = "1.2", look = "1,2,0,3,1" };
            var back = ConnectionPayload.Decode(p.Encode());
            // All four fields are compared at once as an array.
            Assert.Equal(new[] { "Bob", "k1", "1.2", "1,2,0,3,1" }, new[] { back.name, back.playerKey, back.version, back.look });
        }

        [Theory]
        [InlineData(null)]
        [InlineData("not json {")]
        [InlineData("{\"name\":\"Bob\"}")]                  // no playerKey
        public void Rejects_bad_input_without_throwing(string json)
        {
            // A null case passes a null byte array, not encoded text.
            Assert.Null(ConnectionPayload.Decode(json == null ? null : Encoding.UTF8.GetBytes(json)));
        }

        [Theory]
        [InlineData(1024, true)]
        [InlineData(1025, false)]
        public void Accepts_at_most_1024_bytes(int size, bool accepted)
        {
            var p = new ConnectionPayload { playerKey = "k", name = "" };
            // Encoding with an empty name gives the fixed overhead. Padding the name with size
            // minus that overhead single-byte 'a' characters makes the encoding exactly size
            // bytes, which the next assert confirms.
            p.name = new string('a', size - p.Encode().Length);
            byte[] data = p.Encode();
            Assert.Equal(size, data.Length);
            Assert.Equal(accepted, ConnectionPayload.Decode(data) != null);
        }
    }

    // CommandLineArgs caches the process arguments in a private field; the tests put their own
    // argument list there and clear it afterwards so the real command line is read again.
    public class CommandLineArgsTests : IDisposable
    {
        static readonly FieldInfo Cache =
            typeof(CommandLineArgs).GetField("_args", BindingFlags.NonPublic | BindingFlags.Static);

        static void SetArgs(params string[] args) => Cache.SetValue(null, args);

        /// <summary>
        /// Runs after each test, since xunit creates one instance per test, so no test's arguments
        /// carry over into another.
        /// </summary>
        public void Dispose() => Cache.SetValue(null, null);

        [Theory]
        [InlineData("-HOST", true)]       // case-insensitive
        [InlineData("-hos", false)]       // whole argument only
        public void Has_matches_whole_flag_ignoring_case(string flag, bool expected)
        {
            SetArgs("game", "-host", "-name", "Bob");
            Assert.Equal(expected, CommandLineArgs.Has(flag));
        }

        [Theory]
        [InlineData("-Name", "Bob")]
        [InlineData("-port", "fb")]       // next argument is a flag
        [InlineData("-last", "fb")]       // no following argument
        [InlineData("-x", "later")]       // first -x is followed by a flag; the later one counts
        public void Get_returns_the_following_value_or_fallback(string flag, string expected)
        {
            // "-x" appears twice: the first is followed by "-quick", a flag, so only the second
            // yields a value.
            SetArgs("game", "-name", "Bob", "-port", "-x", "-quick", "-x", "later", "-last");
            Assert.Equal(expected, CommandLineArgs.Get(flag, "fb"));
        }

        [Theory]
        [InlineData("-port", 9000)]
        [InlineData("-rounds", 7)]        // not a number
        [InlineData("-neg", 7)]           // "-3" reads as a flag, not a value
        public void GetInt_parses_or_falls_back(string flag, int expected)
        {
            SetArgs("game", "-port", "9000", "-rounds", "two", "-neg", "-3");
            Assert.Equal(expected, CommandLineArgs.GetInt(flag, 7));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true, "-host")]
        [InlineData(true, "-join", "1.2.3.4")]
        [InlineData(true, "-bot")]
        [InlineData(true, "-hostrelay")]
        [InlineData(true, "-joinrelay", "CODE")]
        [InlineData(false, "-quick", "-name", "Bob")]
        public void Any_launch_mode_flag_means_automated(bool automated, params string[] args)
        {
            // The arguments are the whole list here, with no leading program element; the first
            // case sets an empty array.
            SetArgs(args);
            Assert.Equal(automated, CommandLineArgs.Automated);
        }
    }
}
