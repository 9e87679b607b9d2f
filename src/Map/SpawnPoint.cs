using System.Collections.Generic;
using UnityEngine;

namespace LastLie.Map
{
    /// <summary>
    /// A marked place in the arena. Players spawn at the Player-kind spots in
    /// order; the Mystery Package can appear at any Package-kind spot.
    /// </summary>
    public class SpawnPoint : MonoBehaviour
    {
        public SpawnKind kind;
        public int order;

        static readonly List<SpawnPoint> _players = new List<SpawnPoint>();
        static readonly List<SpawnPoint> _packages = new List<SpawnPoint>();

        public static IReadOnlyList<SpawnPoint> PlayerSpots => _players;
        public static IReadOnlyList<Transform> PackageSpots
        {
            get
            {
                // A fresh copy is built on each read, so callers cannot change the registry
                // through it.
                var list = new List<Transform>(_packages.Count);
                foreach (var s in _packages) list.Add(s.transform);
                return list;
            }
        }

        void OnEnable()
        {
            var list = kind == SpawnKind.Player ? _players : _packages;
            list.Add(this);
            // The list is re-sorted on each add, so spawn index 0 is always the lowest order among
            // enabled spots.
            list.Sort((a, b) => a.order.CompareTo(b.order));
        }

        void OnDisable()
        {
            // Removal from both lists holds even if kind was changed while enabled.
            _players.Remove(this);
            _packages.Remove(this);
        }

        public static Transform GetSpawn(int index)
        {
            // Without Player spots a new object is created on each call and never destroyed.
            if (_players.Count == 0)
            {
                // Safety net for a scene missing its spawns: players must still appear.
                var fallback = new GameObject("FallbackSpawn");
                fallback.transform.position = new Vector3(0f, 0.1f, 3f);
                return fallback.transform;
            }
            // Abs and modulo wrap any index onto the spots, so index 5 with 4 spots reuses spot 1.
            return _players[Mathf.Abs(index) % _players.Count].transform;
        }

        void OnDrawGizmos()
        {
            Gizmos.color = kind == SpawnKind.Player ? Color.cyan : Color.yellow;
            Gizmos.DrawWireSphere(transform.position + Vector3.up * 0.5f, 0.4f);
        }
    }
}
