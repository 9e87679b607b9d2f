/*
 * Caches its required Light component on Awake for access through Light.
 */
using UnityEngine;

namespace LastLie.Map
{
    [RequireComponent(typeof(Light))]
    public class EmergencyLight : MonoBehaviour
    {
        public UnityEngine.Light Light { get; private set; }
        void Awake() => Light = GetComponent<UnityEngine.Light>();
    }
}
