/*
 * Generates lit meshes procedurally. RoundedBox lays a grid on each of six faces and pulls every
 * vertex onto a box with rounded edges. Lathe revolves a 2D profile about Y, and Sphere, Capsule,
 * RoundedCylinder and Torus just build a profile, mostly with Arc, and pass it to Lathe. Tube
 * smooths a polyline and sweeps rings along it. Every generator fills vertex, normal, UV and index
 * lists and finishes in Build.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LastLie.Art
{
    /// <summary>
    /// Procedural shaped meshes used where beveled corners/edges give the game its finished look
    /// (cabinet panels, electrical gear, decorative cosmetics). Everything here builds a
    /// lit mesh with normals + UVs.
    /// </summary>
    public static class MeshFactory
    {
        /// <summary>
        /// A box (size in local units) whose every corner is rounded with a circular bevel of
        /// <paramref name="radius"/>. Segments per corner control softness (more = rounder,
        /// at the cost of vertex count).
        /// </summary>
        public static Mesh RoundedBox(Vector3 size, float radius, int segments = 3)
        {
            var half = size * 0.5f;
            // The radius is capped just under the smallest half-extent so the flat part of each
            // face never vanishes; for example, size (1, 0.4, 2) with radius 0.5 becomes 0.2 ×
            // 0.999.
            radius = Mathf.Min(radius, Mathf.Min(half.x, Mathf.Min(half.y, half.z)) * 0.999f);
            // inner is the core box the rounding is measured from, and every surface vertex ends
            // up exactly radius away from it.
            var inner = half - Vector3.one * radius;
            // Coords returns one axis's grid positions. It climbs from -h through the bevel in
            // cosine steps to -h+radius, then mirrors from h-radius up to h. With h = 1, radius
            // 0.5 and segments 1, it yields -1, -0.5, 0.5, 1.
            float[] Coords(float h)
            {
                var c = new List<float>();
                for (var i = 0; i <= segments; i++)
                {
                    c.Add(-h + radius * (1f - Mathf.Cos(Mathf.PI * 0.5f * i / segments)));
                }

                for (var i = segments; i >= 0; i--)
                {
                    c.Add(h - radius * (1f - Mathf.Cos(Mathf.PI * 0.5f * i / segments)));
                }

                // Walking backward lets RemoveAt drop repeats without skipping entries. With
                // radius 0, every entry is -h or h, so the axis collapses to just those two.
                for (var i = c.Count - 1; i > 0; i--)
                {
                    if (Mathf.Abs(c[i] - c[i - 1]) < 1e-5f)
                    {
                        c.RemoveAt(i);
                    }
                }

                return c.ToArray();
            }

            var cx = Coords(half.x);
            var cy = Coords(half.y);
            var cz = Coords(half.z);

            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();

            // Face lays a grid on the plane at depth along normal, then moves each point onto the
            // rounded surface. Clamping p into inner gives the nearest core point, and the vertex
            // is placed radius away from it toward p. On the flat part that direction is the face
            // normal and the vertex stays at p; near edges and corners it bends into the bevel,
            // which also yields a smooth normal.
            void Face(Vector3 normal, Vector3 uAxis, Vector3 vAxis, float[] uc, float[] vc, float depth)
            {
                var start = verts.Count;
                for (var j = 0; j < vc.Length; j++)
                {
                    for (var i = 0; i < uc.Length; i++)
                    {
                        var p = normal * depth + uAxis * uc[i] + vAxis * vc[j];
                        // normal = inside-core direction toward p (outward for all 6 faces)
                        var core = new Vector3(
                            Mathf.Clamp(p.x, -inner.x, inner.x),
                            Mathf.Clamp(p.y, -inner.y, inner.y),
                            Mathf.Clamp(p.z, -inner.z, inner.z));
                        var n = (p - core);
                        // A point inside the core would give a zero direction, so the face normal
                        // is used instead.
                        n = n.sqrMagnitude > 1e-10f ? n.normalized : normal;
                        verts.Add(core + n * radius);
                        norms.Add(n);
                        // UVs run from 0 to 1 across each face's whole grid, whatever the face's
                        // real size.
                        uvs.Add(new Vector2(
                            (uc[i] - uc[0]) / (uc[uc.Length - 1] - uc[0]),
                            (vc[j] - vc[0]) / (vc[vc.Length - 1] - vc[0])));
                    }
                }

                // Grid vertices are stored row by row with w per row: a and b lie on one row and d
                // and e directly above them, making two triangles per cell.
                var w = uc.Length;
                for (var j = 0; j < vc.Length - 1; j++)
                {
                    for (var i = 0; i < w - 1; i++)
                    {
                        var a = start + j * w + i;
                        var b = a + 1;
                        var d = a + w;
                        var e = d + 1;
                        tris.Add(a);
                        tris.Add(d);
                        tris.Add(b);
                        tris.Add(b);
                        tris.Add(d);
                        tris.Add(e);
                    }
                }
            }

            var nx = Neg(cx);
            // Each call passes the outward normal, two in-plane axes with their coordinate arrays,
            // and the half-extent along the normal as the depth.
            Face(Vector3.forward, Vector3.left, Vector3.up, nx, cy, half.z);
            Face(Vector3.back, Vector3.right, Vector3.up, cx, cy, half.z);
            Face(Vector3.up, Vector3.right, Vector3.forward, cx, cz, half.y);
            Face(Vector3.down, Vector3.right, Vector3.back, cx, Neg(cz), half.y);
            Face(Vector3.right, Vector3.forward, Vector3.up, cz, cy, half.x);
            Face(Vector3.left, Vector3.back, Vector3.up, cz, cy, half.x);

            return Build("RoundedBox", verts, norms, uvs, tris);
        }

        static float[] Neg(float[] a)
        {
            var b = new float[a.Length];
            for (var i = 0; i < a.Length; i++)
            {
                b[i] = -a[a.Length - 1 - i];
            }

            for (var i = 0; i < b.Length; i++)
            {
                b[i] = a[i];
            }

            return b;
        }

        /// <summary>
        /// Surface of revolution about the local Y axis. <paramref name="profile"/> holds
        /// (radius, height) pairs from bottom to top (x = radius ≥ 0). A repeated point splits
        /// the normals into a hard edge; zero-radius points create closed caps.
        /// </summary>
        public static Mesh Lathe(IList<Vector2> profile, int segments = 24, string name = "Lathe")
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            var rows = profile.Count;

            // Profile normals (outward, one per row; one-sided next to a repeated point)
            var n2 = new Vector2[rows];
            var arc = 0f;
            var arcs = new float[rows];
            for (var i = 0; i < rows; i++)
            {
                if (i > 0)
                {
                    // Cumulative arc length along the profile; dividing it by the total later
                    // gives a V of 0 at the bottom row and 1 at the top.
                    arc += Vector2.Distance(profile[i], profile[i - 1]);
                }

                arcs[i] = arc;
                var samePrev = i > 0 && (profile[i] - profile[i - 1]).sqrMagnitude < 1e-10f;
                var sameNext = i < rows - 1 && (profile[i + 1] - profile[i]).sqrMagnitude < 1e-10f;
                Vector2 dv;
                // The ends use one-sided differences and interior rows use a central difference.
                // The overrides below make each copy of a repeated point look only away from its
                // twin, so the two rows get different normals and form a hard edge.
                if (i == 0 || samePrev)
                {
                    dv = profile[Mathf.Min(i + 1, rows - 1)] - profile[i];
                }
                else if (i == rows - 1 || sameNext)
                {
                    dv = profile[i] - profile[i - 1];
                }
                else
                {
                    dv = profile[i + 1] - profile[i - 1];
                }

                if (samePrev && i + 1 < rows)
                {
                    dv = profile[i + 1] - profile[i];
                }

                if (sameNext && i > 0)
                {
                    dv = profile[i] - profile[i - 1];
                }

                // Turning the tangent (dx, dy) into (dy, -dx) points outward for a profile running
                // bottom to top at positive radius; for example, tangent (0, 1) gives normal (1,
                // 0).
                var nrm = new Vector2(dv.y, -dv.x);
                // A zero tangent, as on the first row of a repeated starting point, falls back to
                // pointing straight out along the radius.
                n2[i] = nrm.sqrMagnitude > 1e-12f ? nrm.normalized : Vector2.right;
            }

            // The sweep includes s = segments, so the last column repeats the first column's
            // positions with U = 1 and the texture closes without jumping back to 0.
            for (var s = 0; s <= segments; s++)
            {
                var ang = s / (float)segments * Mathf.PI * 2f;
                var cs = Mathf.Cos(ang);
                var sn = Mathf.Sin(ang);
                for (var i = 0; i < rows; i++)
                {
                    var p = profile[i];
                    // A zero-radius point puts every column at the same spot on the axis, which is
                    // how caps close.
                    verts.Add(new Vector3(p.x * cs, p.y, p.x * sn));
                    var nn = n2[i];
                    norms.Add(new Vector3(nn.x * cs, nn.y, nn.x * sn).normalized);
                    uvs.Add(new Vector2(s / (float)segments, arc > 0f ? arcs[i] / arc : 0f));
                }
            }

            for (var s = 0; s < segments; s++)
            {
                for (var i = 0; i < rows - 1; i++)
                {
                    if ((profile[i + 1] - profile[i]).sqrMagnitude < 1e-10f)
                    {
                        continue; // zero-length segment adds nothing
                    }

                    // Vertex index is column × rows + row, and d and e are the same rows in the
                    // next column.
                    var a = s * rows + i;
                    var b = a + 1;
                    var d = a + rows;
                    var e = d + 1;
                    tris.Add(a);
                    tris.Add(b);
                    tris.Add(d);
                    tris.Add(b);
                    tris.Add(e);
                    tris.Add(d);
                }
            }

            return Build(name, verts, norms, uvs, tris);
        }

        /// <summary>A circular arc appended to a profile (angles in degrees, CCW, for bevels).</summary>
        public static void Arc(List<Vector2> pts, Vector2 center, float radius, float a0, float a1, int steps)
        {
            // Emits steps + 1 points, including both end angles, so chaining two arcs that share
            // an end angle repeats that point.
            for (var i = 0; i <= steps; i++)
            {
                var ang = Mathf.Lerp(a0, a1, i / (float)steps) * Mathf.Deg2Rad;
                pts.Add(center + new Vector2(Mathf.Cos(ang), Mathf.Sin(ang)) * radius);
            }
        }

        /// <summary>Sphere (bulb / joint cover).</summary>
        public static Mesh Sphere(float radius, int segments = 24, int rings = 12)
        {
            var prof = new List<Vector2>();
            Arc(prof, Vector2.zero, radius, -90f, 90f, rings);
            // Float cosine at ±90° is not exactly zero, so both poles are set to radius 0 to close
            // the sphere.
            prof[0] = new Vector2(0f, prof[0].y);
            prof[prof.Count - 1] = new Vector2(0f, prof[prof.Count - 1].y);
            return Lathe(prof, segments, "Sphere");
        }

        /// <summary>Capsule along Y.</summary>
        public static Mesh Capsule(float radius, float height, int segments = 20, int capRings = 6)
        {
            var prof = new List<Vector2>();
            // The distance from the middle to each hemisphere's centre: radius 0.5 with height 2
            // gives 0.5, and any height below twice the radius gives 0, so the two arcs meet at
            // one equator point.
            var half = Mathf.Max(0f, height * 0.5f - radius);
            Arc(prof, new Vector2(0, -half), radius, -90f, 0f, capRings);
            // The lower quarter arc ends at (radius, -half) and this one starts at (radius, half);
            // the faces Lathe builds between them form the straight side.
            Arc(prof, new Vector2(0, half), radius, 0f, 90f, capRings);
            prof[0] = new Vector2(0f, prof[0].y);
            prof[prof.Count - 1] = new Vector2(0f, prof[prof.Count - 1].y);
            return Lathe(prof, segments, "Capsule");
        }

        /// <summary>Cylinder with slightly rounded top/bottom edges (industrial drum).</summary>
        public static Mesh RoundedCylinder(float radius, float height, float bevel, int segments = 24)
        {
            // The repeated origin gives the bottom centre a downward normal from the flat bottom
            // run. Its first copy gets no triangles because that segment has zero length.
            var prof = new List<Vector2> { new Vector2(0, 0), new Vector2(0, 0) };
            // The bevel is capped at half the radius and half the height.
            bevel = Mathf.Min(bevel, radius * 0.5f, height * 0.5f);
            if (bevel > 0.001f)
            {
                prof.Add(new Vector2(radius - bevel, 0));
                Arc(prof, new Vector2(radius - bevel, bevel), bevel, -90f, 0f, 3);
                Arc(prof, new Vector2(radius - bevel, height - bevel), bevel, 0f, 90f, 3);
                prof.Add(new Vector2(0, height));
            }
            else
            {
                // With no usable bevel, each rim point is doubled, so Lathe splits the normals
                // there into hard edges between the caps and the side.
                prof.Add(new Vector2(radius, 0));
                prof.Add(new Vector2(radius, 0));
                prof.Add(new Vector2(radius, height));
                prof.Add(new Vector2(radius, height));
                prof.Add(new Vector2(0, height));
            }

            return Lathe(prof, segments, "RoundedCylinder");
        }

        /// <summary>Torus about the local Y axis in the XZ plane (valve wheel rim).</summary>
        public static Mesh Torus(float majorRadius, float minorRadius, int segments = 32, int sides = 10)
        {
            var prof = new List<Vector2>();
            // A full 360° circle around (majorRadius, 0) swept about Y forms the ring. Running
            // counter-clockwise keeps Lathe's normals pointing away from the circle's centre.
            Arc(prof, new Vector2(majorRadius, 0f), minorRadius, -90f, 270f, sides);
            return Lathe(prof, segments, "Torus");
        }

        /// <summary>
        /// Tube following a polyline (Catmull-Rom-smoothed) with per-ring rotation-minimizing
        /// frames — rubber conduit, pipe runs, curved cable looms.
        /// </summary>
        public static Mesh Tube(IList<Vector3> points, float radius, int sides = 8, int subdivisions = 6)
        {
            var smooth = new List<Vector3>();
            // Each Catmull-Rom span runs from points[i] to points[i+1]. The neighbours are clamped
            // at the ends, so the curve still starts and ends on the first and last points.
            for (var i = 0; i < points.Count - 1; i++)
            {
                var p0 = points[Mathf.Max(i - 1, 0)];
                var p1 = points[i];
                var p2 = points[i + 1];
                var p3 = points[Mathf.Min(i + 2, points.Count - 1)];
                // Samples t from 0 up to just below 1, since each span's end is the next span's
                // start, and the final point is appended after the loop. For example, 3 points
                // with 6 subdivisions give 2 × 6 + 1 = 13 rings.
                for (var s = 0; s < subdivisions; s++)
                {
                    var t = s / (float)subdivisions;
                    var t2 = t * t;
                    var t3 = t2 * t;
                    smooth.Add(0.5f * ((2f * p1) + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 +
                                       (-p0 + 3f * p1 - 3f * p2 + p3) * t3));
                }
            }

            smooth.Add(points[points.Count - 1]);

            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();

            // rotation-minimizing frames: no twist even on diagonal runs
            var prevNormal = Vector3.zero;
            var arc = 0f;
            for (var i = 0; i < smooth.Count; i++)
            {
                // The direction uses a central difference inside the curve and one-sided
                // differences at the two ends.
                var dirIn = (i < smooth.Count - 1 ? smooth[i + 1] - smooth[i] : smooth[i] - smooth[i - 1]).normalized;
                if (i > 0 && i < smooth.Count - 1)
                {
                    dirIn = (smooth[i + 1] - smooth[i - 1]).normalized;
                }

                Vector3 normal;
                if (i == 0)
                {
                    // The first frame needs a vector that is not parallel to the direction: up is
                    // used unless the path is nearly vertical.
                    var any = Mathf.Abs(dirIn.y) > 0.9f ? Vector3.right : Vector3.up;
                    normal = Vector3.Cross(dirIn, any).normalized;
                }
                else
                {
                    // Each later normal is the previous one projected onto the plane of the new
                    // direction, which carries the frame along without sudden turns.
                    normal = Vector3.ProjectOnPlane(prevNormal, dirIn).normalized;
                }

                prevNormal = normal;
                var bin = Vector3.Cross(dirIn, normal);
                if (i > 0)
                {
                    arc += Vector3.Distance(smooth[i], smooth[i - 1]);
                }

                for (var s = 0; s <= sides; s++)
                {
                    var ang = s / (float)sides * Mathf.PI * 2f;
                    // Each ring has sides + 1 vertices, the last repeating the first at U = 1 for
                    // a texture seam, and the unit radial offset also serves as the normal.
                    var off = normal * Mathf.Cos(ang) + bin * Mathf.Sin(ang);
                    verts.Add(smooth[i] + off * radius);
                    norms.Add(off);
                    // V is the accumulated world length along the curve and is not normalised, so
                    // a texture repeats once per unit of tube length.
                    uvs.Add(new Vector2(s / (float)sides, arc));
                }
            }

            var stride = sides + 1;
            for (var i = 0; i < smooth.Count - 1; i++)
            {
                for (var s = 0; s < sides; s++)
                {
                    var a = i * stride + s;
                    var b = a + 1;
                    var d = a + stride;
                    var e = d + 1;
                    tris.Add(a);
                    tris.Add(b);
                    tris.Add(d);
                    tris.Add(b);
                    tris.Add(e);
                    tris.Add(d);
                }
            }

            return Build("Tube", verts, norms, uvs, tris);
        }

        static Mesh Build(string name, List<Vector3> v, List<Vector3> n, List<Vector2> uv, List<int> t)
        {
            var mesh = new Mesh { name = name };
            // 16-bit indices can address at most 65,535 vertices, so larger meshes switch to
            // 32-bit indices.
            if (v.Count > 65000)
            {
                mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            }

            mesh.SetVertices(v);
            mesh.SetNormals(n);
            mesh.SetUVs(0, uv);
            mesh.SetTriangles(t, 0);
            mesh.RecalculateBounds();
            // Tangents are derived from the normals and UVs set above, so this call has to come
            // after SetNormals and SetUVs.
            mesh.RecalculateTangents();
            return mesh;
        }
    }
}
