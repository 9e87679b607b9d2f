using UnityEngine;

namespace LastLie.Map
{
    /// <summary>Keeps an object facing the camera: name tags, prompts, enemy labels.</summary>
    public class Billboard : MonoBehaviour
    {
        void LateUpdate()
        {
            var cam = Camera.main;
            // Copying the camera rotation keeps labels parallel to the screen, rather than
            // pointing at the camera position.
            if (cam != null) transform.rotation = cam.transform.rotation;
        }
    }
}
