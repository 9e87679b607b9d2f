/*
 * Runs the headless multiplayer rooms that tests in the Rooms collection read. Each Room picks a
 * free loopback port, starts named player processes with common flags appended, and WaitAll
 * collects every exit code under one overall deadline. Rooms starts six rooms as tasks in three
 * lanes, where a later room waits for an earlier one. Its Dispose waits for them, disposes the
 * rooms that finished and deletes the screenshot folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace LastLie.Tests
{
    /// <summary>One headless room: player processes on a free loopback port; Run waits until all have exited.</summary>
    public sealed class Room : IDisposable
    {
        readonly int _port;
        readonly Dictionary<string, PlayerProcess> _players = new Dictionary<string, PlayerProcess>();
        public readonly Dictionary<string, int> ExitCodes = new Dictionary<string, int>();

        public Room()
        {
            // Port 0 lets the OS choose a free port; the listener stops at once, so the port is
            // not held until the host binds it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }

        public PlayerProcess this[string name] => _players[name];
        public PlayerProcess Host => _players["Host"];

        /// <summary>
        /// Every process gets its name, -quick and a -quitafter limit (150 by default) appended
        /// after the given flags.
        /// </summary>
        public PlayerProcess Start(string name, string args, int quitAfter = 150) =>
            _players[name] = PlayerProcess.Start(name, $"{args} -name {name} -quick -quitafter {quitAfter}");
        public PlayerProcess StartHost(string args) => Start("Host", $"-host -port {_port} {args}");
        public PlayerProcess StartJoin(string name, string args = "") => Start(name, $"-join 127.0.0.1 -port {_port} -bot {args}");

        public Room WaitAll()
        {
            var end = DateTime.UtcNow.AddSeconds(170);
            // The 170-second deadline is shared: each wait gets what remains, at least 1 second,
            // so a slow first process shortens the others' waits; one still running is killed and
            // recorded as -1.
            foreach (var p in _players.Values) ExitCodes[p.Name] = p.WaitExit(Math.Max(1, (int)(end - DateTime.UtcNow).TotalSeconds));
            return this;
        }

        public override string ToString() => string.Join("\n\n", _players.Values);

        public void Dispose()
        {
            foreach (var p in _players.Values) p.Dispose();
        }
    }

    /// <summary>
    /// Every room the tests read, run once per test run in three lanes one after another (at
    /// most ten player processes at a time on a small machine).
    /// </summary>
    public sealed class Rooms : IDisposable
    {
        public readonly string Shots = Path.Combine(Path.GetTempPath(), "lastlie-tests", "shots-" + Guid.NewGuid().ToString("N"));
        public readonly Task<Room> Full, HerdCitizen, HerdLiar, Leavers, TooFew, Relay;

        public Rooms()
        {
            Full = Lane(null, () =>
            {
                var r = new Room();
                r.StartHost($"-autostart 3 -rounds 2 -bot -badvotes -stats -shots {Shots}");
                r.StartJoin("B1", "-badvotes");
                r.StartJoin("B2", "-badvotes");
                return r.WaitAll();
            });
            HerdCitizen = Lane(null, () => Herd("B2"));
            HerdLiar = Lane(null, () => Herd("B1"));
            // The host plays no bot, so its tasks stay undone and the round can't end by tasks.
            Leavers = Lane(HerdCitizen, () =>
            {
                var r = new Room();
                r.StartHost("-autostart 3 -rounds 1 -forceliar B1");
                r.StartJoin("B1", "-quitmidround");
                r.StartJoin("B2", "-droptest");
                return r.WaitAll();
            });
            TooFew = Lane(HerdLiar, () =>
            {
                var r = new Room();
                r.StartHost("-autostart 2 -rounds 1 -forceliar Host");
                // Q never readies, so the round waits for it to leave; L comes once the round runs.
                r.StartJoin("Q", "-quitlobby");
                // Q must show in the host's log before B1 starts, and the host must reach Gameplay
                // (up to 90 seconds) before L joins; a WaitFor timeout is ignored, so the next
                // step simply goes ahead.
                r.Host.WaitFor("JOIN | Q");
                r.StartJoin("B1", "-quitmidround");
                r.Host.WaitFor("-> Gameplay", 90);
                r.StartJoin("L");
                return r.WaitAll();
            });
            Relay = Lane(Leavers, () =>
            {
                var r = new Room();
                var host = r.Start("Host", "-hostrelay", 20);
                r.Start("Nobody", "-joinrelay NOCODE", 6);
                host.WaitFor("Hosting relay, code");
                // The code is read back from the host's log; the Nobody process tries a code that
                // does not match, with a 6-second quit limit.
                var code = Regex.Match(string.Join("\n", host.Lines), @"Hosting relay, code (\w+)").Groups[1].Value;
                r.Start("B", $"-joinrelay {code} -bot", 10);
                return r.WaitAll();
            });
        }

        static Room Herd(string target)
        {
            var r = new Room();
            r.StartHost($"-autostart 3 -rounds 1 -bot -forceliar B1 -herdvote {target}");
            r.StartJoin("B1", $"-herdvote {target}");
            r.StartJoin("B2", $"-herdvote {target}");
            return r.WaitAll();
        }

        /// <summary>
        /// ContinueWith starts the room once the earlier lane task ends, whatever its outcome;
        /// LongRunning gives each blocking room its own thread instead of a pool thread.
        /// </summary>
        static Task<Room> Lane(Task after, Func<Room> run) =>
            (after ?? Task.CompletedTask).ContinueWith(_ => run(), TaskContinuationOptions.LongRunning);

        public IEnumerable<Task<Room>> All => new[] { Full, HerdCitizen, HerdLiar, Leavers, TooFew, Relay };

        public void Dispose()
        {
            // Each room gets up to 200 seconds; only rooms whose task completed successfully are
            // disposed, which kills any process still running.
            foreach (var t in All) if (t.Wait(TimeSpan.FromSeconds(200)) && t.IsCompletedSuccessfully) t.Result.Dispose();
            if (Directory.Exists(Shots)) Directory.Delete(Shots, true);
        }
    }

    [CollectionDefinition("Rooms")]
    public class RoomsCollection : ICollectionFixture<Rooms> { }
}
