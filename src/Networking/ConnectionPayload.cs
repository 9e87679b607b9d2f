/*
 * Carries a connecting player's name, key, version and look as UTF-8 JSON bytes. Encode serializes
 * the fields, and Decode turns received bytes back into a payload, or returns null when they are
 * invalid.
 */
using System.Text;
using UnityEngine;

namespace LastLie.Networking
{
    [System.Serializable]
    public class ConnectionPayload
    {
        public string name;
        public string playerKey;
        public string version;
        public string look;

        public byte[] Encode()
        {
            return Encoding.UTF8.GetBytes(JsonUtility.ToJson(this));
        }

        public static ConnectionPayload Decode(byte[] data)
        {
            // Empty or over-1024-byte data is rejected before any parsing happens.
            if (data == null || data.Length == 0 || data.Length > 1024)
            {
                return null;
            }

            try
            {
                var json = Encoding.UTF8.GetString(data);
                var payload = JsonUtility.FromJson<ConnectionPayload>(json);
                // A payload without a playerKey counts as invalid, just like any parse exception
                // caught below.
                if (payload == null || string.IsNullOrEmpty(payload.playerKey))
                {
                    return null;
                }

                return payload;
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
