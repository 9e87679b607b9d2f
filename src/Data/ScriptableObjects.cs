/*
 * Declares the designer-editable assets that configure a match: tuning numbers, task, role and
 * sabotage definitions, and a database asset that gathers them together with the two network
 * prefabs. The database is loaded lazily from Resources and cached in a static field. Lookups on
 * it scan its arrays linearly and report a miss as null or -1.
 */
using System;
using LastLie.Events;
using UnityEngine;

namespace LastLie.Data
{
    /// <summary>
    /// Defaults here apply only to newly created assets; the values saved in an asset replace them.
    /// </summary>
    [CreateAssetMenu(menuName = "Last Lie/Game Config", fileName = "GameConfig")]
    public class GameConfig : ScriptableObject
    {
        [Header("Players")]
        public int minPlayers = 2;
        public int maxPlayers = 8;

        [Header("Phase durations (seconds)")]
        public float startingCountdown = 3f;
        public float roleReveal = 5f;
        public float gameplay = 150f;
        public float discussion = 60f;
        public float voting = 30f;
        public float result = 9f;

        [Header("Tasks")]
        public int tasksPerPlayer = 4;
        public float interactRange = 2.2f;
        [Tooltip("Extra distance the server tolerates for latency.")]
        public float serverRangeTolerance = 1.8f;

        [Header("Meetings")]
        public int emergencyMeetingsPerPlayer = 1;
        public float emergencyMeetingUnlockDelay = 15f;

        [Header("Random events")]
        public float firstEventDelay = 25f;
        /// <summary>
        /// x is the minimum and y the maximum. The gap before the next event is a random point
        /// between them, so the defaults wait 30 to 45 seconds after each event ends.
        /// </summary>
        public Vector2 eventInterval = new Vector2(30f, 45f);
        public int maxEventsPerRound = 3;

        [Header("Reconnection")]
        public float reconnectGrace = 25f;

        [Header("Scoring")]
        public int citizenWinBonus = 100;
        public int correctVoteBonus = 50;
        public int liarWinBonus = 150;
        public int sabotageCoins = 5;

        [Header("Movement")]
        public float walkSpeed = 5f;
        public float sprintMultiplier = 1.6f;
        public float sprintDuration = 2.5f;
        public float sprintCooldown = 12f;
    }

    [Serializable]
    public class TaskStep
    {
        [Tooltip("Must match a TaskStation.stationKey in the Game scene.")]
        public string stationKey;
        public string label;
        public float holdSeconds = 2f;
    }

    [CreateAssetMenu(menuName = "Last Lie/Task", fileName = "Task")]
    public class TaskDefinition : ScriptableObject
    {
        public string id;
        public string displayName;
        public string room;
        public TaskStep[] steps;
        public int coinReward = 10;
    }

    [CreateAssetMenu(menuName = "Last Lie/Role", fileName = "Role")]
    public class RoleDefinition : ScriptableObject
    {
        public RoleType type;
        public string displayName;
        [TextArea] public string description;
        public bool canSabotage;
        public string[] objectives;
        public Color color = Color.white;
    }

    [CreateAssetMenu(menuName = "Last Lie/Sabotage", fileName = "Sabotage")]
    public class SabotageDefinition : ScriptableObject
    {
        public SabotageType type;
        public string displayName;
        [TextArea] public string description;
        [Tooltip("Text everyone sees when this sabotage fires. Empty = silent.")]
        public string announcement;
        public float cooldown = 30f;
        public float duration = 15f;
        [Tooltip("Liar must be within this range of a valid target (0 = anywhere).")]
        public float targetRange;
    }

    [CreateAssetMenu(menuName = "Last Lie/Game Database", fileName = "GameDatabase")]
    public class GameDatabase : ScriptableObject
    {
        public GameConfig config;
        public RoleDefinition[] roles;
        public TaskDefinition[] tasks;
        public SabotageDefinition[] sabotages;
        public GameEventDefinition[] events;

        [Header("Network prefabs")]
        public GameObject playerPrefab;
        public GameObject sessionPrefab;

        private static GameDatabase _instance;

        public static GameDatabase Instance
        {
            get
            {
                // Unity's overloaded null check also catches a destroyed asset. If Resources has
                // no asset named GameDatabase, Load returns null and the lookup is tried again on
                // the next access.
                if (_instance == null)
                {
                    _instance = Resources.Load<GameDatabase>("GameDatabase");
                }
                return _instance;
            }
        }

        /// <summary>
        /// Dereferences Instance without a check, so it throws NullReferenceException when the
        /// asset is missing. AppBootstrap stops before any setup in that case.
        /// </summary>
        public static GameConfig Config => Instance.config;

        public RoleDefinition GetRole(RoleType type)
        {
            // Returns the first definition with a matching type, so later duplicates are never
            // reached. Returns null when nothing matches.
            foreach (var r in roles)
            {
                if (r.type == type)
                {
                    return r;
                }
            }
            return null;
        }

        public SabotageDefinition GetSabotage(SabotageType type)
        {
            foreach (var s in sabotages)
            {
                if (s.type == type)
                {
                    return s;
                }
            }
            return null;
        }

        public int IndexOfTask(string id)
        {
            // Uses ordinal, case-sensitive comparison on id. The result is the task's position in
            // the tasks array, or -1 when the id is absent.
            for (var i = 0; i < tasks.Length; i++)
            {
                if (tasks[i].id == id)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
