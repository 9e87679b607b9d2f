/*
 * Builds square textures on the CPU from code. Each public method gets a configured texture from
 * New, writes every pixel with SetPixel, then calls Apply. Randomness comes from System.Random
 * with fixed seeds and from Perlin noise, so a given size yields the same image on every call.
 * Every call returns a new Texture2D.
 */
using System;
using UnityEngine;

namespace LastLie.Art
{
    /// <summary>
    /// Procedural game textures (seeded, deterministic).
    /// </summary>
    public static class TextureFactory
    {
        /// <summary>
        /// Samples Perlin noise, roughly 0 to 1, at a 0.045 scale; the seed only shifts the sample
        /// point, by 31 per unit in x and 17 in y, so different seeds read different areas of one
        /// noise field.
        /// </summary>
        private static float Noise(int x, int y, int seed)
        {
            return Mathf.PerlinNoise((x + seed * 31) * 0.045f, (y + seed * 17) * 0.045f);
        }

        /// <summary>Tech tile floor with seams and subtle shading.</summary>
        public static Texture2D FloorTile(int size = 512, int tiles = 2)
        {
            var tex = New(size, "T_FloorTile");
            // With the defaults, size 512 and tiles 2 give a 2 by 2 grid of 256-pixel tiles.
            int tileSize = size / tiles;
            var rng = new System.Random(7);
            float[] tileVar = new float[tiles * tiles];
            // Fixed seed 7 gives each tile a repeatable brightness between 0.9 and 1.0, indexed
            // row by row.
            for (int i = 0; i < tileVar.Length; i++) tileVar[i] = 0.9f + (float)rng.NextDouble() * 0.10f;

            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    int tx = x % tileSize, ty = y % tileSize;
                    // Distance to the nearest border of the pixel's own tile; at the defaults
                    // x=300, y=5 gives tx=44, ty=5 and edge=5.
                    int edge = Mathf.Min(Mathf.Min(tx, tileSize - 1 - tx), Mathf.Min(ty, tileSize - 1 - ty));
                    float t = tileVar[(y / tileSize) * tiles + (x / tileSize)];
                    // Under 3 pixels from a border is a dark seam at 0.45, under 6 a bevel at 0.8,
                    // and the rest takes the tile's brightness.
                    float n = edge < 3 ? 0.45f : (edge < 6 ? 0.8f : t);
                    // Noise scales the value by 0.94 to about 1.02 for subtle mottling.
                    n *= 0.94f + Noise(x, y, 1) * 0.08f;
                    if (edge == 22 || edge == 23) n *= 0.9f; // recess
                    tex.SetPixel(x, y, new Color(n, n, n));
                }
            // Apply uploads the written pixels and rebuilds mipmaps; before it the SetPixel
            // changes do not show.
            tex.Apply();
            return tex;
        }

        /// <summary>Yellow/black hazard stripes.</summary>
        public static Texture2D Hazard(int size = 128)
        {
            var tex = New(size, "T_Hazard");
            var yellow = new Color(0.95f, 0.68f, 0.15f);
            var black = new Color(0.12f, 0.12f, 0.14f);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    tex.SetPixel(x, y, ((x + y) / (size / 4)) % 2 == 0 ? yellow : black);
            tex.Apply();
            return tex;
        }

        /// <summary>Glowing holographic screen pattern.</summary>
        public static Texture2D Screen(int size = 256)
        {
            var tex = New(size, "T_Screen");
            var rng = new System.Random(11);
            var bg = new Color(0.02f, 0.07f, 0.1f);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    tex.SetPixel(x, y, bg);
            // scanline data bars
            for (int row = 0; row < size / 8; row++)
            {
                // Each 8-pixel row slot holds one bar, 3 pixels tall, starting 2 pixels in, so the
                // last bar ends at size-4 and stays inside the texture.
                int y0 = row * 8 + 2;
                // Length runs from size/5 to just under 3/4 of size; the start is indented 0, 10,
                // 20 or 30 pixels past an 8-pixel margin.
                int len = rng.Next(size / 5, size * 3 / 4);
                int x0 = rng.Next(0, 4) * 10;
                // About 15% of bars are amber, the rest cyan.
                Color bar = rng.NextDouble() < 0.15 ? new Color(1f, 0.75f, 0.3f) : new Color(0.3f, 0.95f, 0.85f);
                for (int x = 8 + x0; x < 8 + x0 + len && x < size - 8; x++)
                {
                    // Skips about 12% of columns to break bars into segments; every draw advances
                    // the shared generator, so reordering draws changes the whole pattern.
                    if (rng.NextDouble() < 0.12) continue;
                    // Multiplying a Color by a float scales alpha too, so bar pixels vary in both
                    // brightness and opacity between 0.6 and 1.0.
                    for (int k = 0; k < 3; k++) tex.SetPixel(x, y0 + k, bar * (0.6f + 0.4f * (float)rng.NextDouble()));
                }
            }
            tex.Apply();
            tex.wrapMode = TextureWrapMode.Repeat;
            return tex;
        }

        public static Texture2D Stars(int size = 256)
        {
            var tex = New(size, "T_Stars");
            var rng = new System.Random(5);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float g = (float)y / size;
                    // Vertical gradient from near black at y=0 to deep blue at the top.
                    Color sky = Color.Lerp(new Color(0.02f, 0.03f, 0.08f), new Color(0.08f, 0.12f, 0.28f), g);
                    float ndx = Vector2.Distance(new Vector2(x, y), new Vector2(size * 0.75f, size * 0.2f)) / size;
                    // Adds a glow centred at 0.75 and 0.2 of the size; it fades linearly to
                    // nothing at a distance of 0.35 size and peaks at 0.49 times the glow colour.
                    sky += new Color(0.2f, 0.45f, 0.6f) * Mathf.Clamp01(0.35f - ndx) * 1.4f;
                    tex.SetPixel(x, y, sky);
                }
            // Scatters size/2 single-pixel stars with a slightly bluer tint; positions can repeat,
            // so fewer may appear.
            for (int i = 0; i < size / 2; i++)
            {
                int x = rng.Next(size), y = rng.Next(size);
                float b = 0.5f + (float)rng.NextDouble() * 0.5f;
                tex.SetPixel(x, y, new Color(b, b, b * 1.1f));
            }
            tex.Apply();
            return tex;
        }

        public static Texture2D Leds(int size = 64)
        {
            var tex = New(size, "T_Leds");
            var rng = new System.Random(3);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // LEDs sit every 8 pixels in x and 6 in y; size 64 gives 8 columns by 11 rows.
                    bool led = (x % 8 == 3) && (y % 6 == 2);
                    Color c = new Color(0.05f, 0.06f, 0.08f);
                    if (led)
                    {
                        // Random draws happen only at LED pixels: about 60% green, 25% blue, 15%
                        // orange.
                        double r = rng.NextDouble();
                        c = r < 0.6 ? new Color(0.2f, 1f, 0.6f) : r < 0.85 ? new Color(0.3f, 0.7f, 1f) : new Color(1f, 0.6f, 0.2f);
                    }
                    tex.SetPixel(x, y, c);
                }
            tex.Apply();
            // Point filtering replaces the trilinear setting from New so each LED stays a hard
            // single pixel when magnified.
            tex.filterMode = FilterMode.Point;
            return tex;
        }

        /// <summary>
        /// Shared setup: square RGBA32 with mipmaps, repeating wrap, trilinear filtering and
        /// anisotropy 4; callers fill the pixels and call Apply.
        /// </summary>
        private static Texture2D New(int size, string name)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, true);
            tex.name = name;
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.filterMode = FilterMode.Trilinear;
            tex.anisoLevel = 4;
            return tex;
        }
    }
}
