/*
 * Connection modes, direct or relay, and the states of a connection.
 */
namespace LastLie.Networking
{
    public enum ConnectionMode { Direct, Relay }

    public enum ConnectionState
    {
        Offline,
        Connecting,
        Hosting,
        Connected
    }
}
