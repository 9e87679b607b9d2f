// Stand-in for UnityEngine.MonoBehaviour: the base of scripts; messages come through Component, and
// coroutines run in CoroutineRunner.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its first yield now; null (with an error) on an inactive object, as in Unity.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (_destroyed || !_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return CoroutineRunner.Start(this, routine);
        }
    }
}
