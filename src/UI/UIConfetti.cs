/*
 * Keeps a pool of at most 140 rectangle pieces under a full-stretch root built by Create. Burst
 * creates pieces until the pool is full, then reuses existing ones, giving each a random colour,
 * size, start point, velocity, spin and lifetime. Update moves every active piece each frame and
 * hides it once its lifetime runs out. Both use unscaled time, so the motion ignores
 * Time.timeScale.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LastLie.UI
{
    /// <summary>Lightweight 2D ticker-tape confetti for the winner screen: a small pool of rectangles
    /// falling with gravity and drifting sideways, then hiding.</summary>
    public class UIConfetti : MonoBehaviour
    {
        /// <summary>
        /// A struct, so a piece read from the list is a copy and must be stored back after changes.
        /// </summary>
        struct Piece
        {
            public RectTransform Rt; public Image Img; public Vector2 Vel; public float Spin; public float Life;
        }

        private readonly List<Piece> _pieces = new List<Piece>();
        RectTransform _root;

        public static UIConfetti Create(Transform parent)
        {
            RectTransform rt = UIFactory.Stretch(UIFactory.Rect(parent, "Confetti"), 0f, 0f, 0f, 0f);
            UIConfetti c = rt.gameObject.AddComponent<UIConfetti>();
            c._root = rt;
            return c;
        }

        public void Burst(int count, params Color[] palette)
        {
            // The factors 0.45 and 0.55 below are what keep spawns within and just above the
            // centre-anchored area.
            Vector2 size = _root.rect.size;
            for (int i = 0; i < count; i++)
            {
                Piece p;
                int index;
                if (_pieces.Count < 140)
                {
                    Image img = UIFactory.Panel(_root, "Piece", Color.white, UIFactory.RoundedSmall, 4f);
                    img.raycastTarget = false;
                    p = new Piece { Rt = img.rectTransform, Img = img };
                    index = _pieces.Count;
                    _pieces.Add(p);
                }
                else
                {
                    // With a full pool, slots are reused by burst position whether or not they are
                    // still falling: a burst of 30 restarts slots 0 to 29.
                    index = i % _pieces.Count;
                    p = _pieces[index];
                }

                p.Img.color = palette[Random.Range(0, palette.Length)];
                p.Rt.anchorMin = p.Rt.anchorMax = new Vector2(0.5f, 0.5f);
                p.Rt.sizeDelta = new Vector2(Random.Range(8f, 14f), Random.Range(14f, 24f));
                // Y is measured from the centre, so with a height of 1000 it spawns between 550
                // and 750, above the top edge at 500.
                p.Rt.anchoredPosition = new Vector2(Random.Range(-size.x * 0.45f, size.x * 0.45f), size.y * 0.55f + Random.Range(0f, 200f));
                p.Vel = new Vector2(Random.Range(-120f, 120f), Random.Range(-260f, -80f));
                p.Spin = Random.Range(-360f, 360f);
                p.Life = Random.Range(2.5f, 4f);
                p.Rt.gameObject.SetActive(true);
                // Writes the modified copy back into its slot.
                _pieces[index] = p;
            }
        }

        void Update()
        {
            float dt = Time.unscaledDeltaTime;
            for (int i = 0; i < _pieces.Count; i++)
            {
                Piece p = _pieces[i];
                if (!p.Rt.gameObject.activeSelf) continue;
                p.Life -= dt;
                p.Vel.y -= 380f * dt;                       // gravity
                // At a dt of 0.016 this keeps about 99 percent of sideways speed per frame.
                p.Vel.x *= 1f - dt * 0.6f;                   // drag
                // Adding i to the phase keeps pieces from swaying in step.
                p.Rt.anchoredPosition += p.Vel * dt + new Vector2(Mathf.Sin(Time.unscaledTime * 6f + i) * 40f * dt, 0f);
                p.Rt.Rotate(0f, 0f, p.Spin * dt);
                if (p.Life <= 0f) p.Rt.gameObject.SetActive(false);
                _pieces[i] = p;
            }
        }
    }
}
