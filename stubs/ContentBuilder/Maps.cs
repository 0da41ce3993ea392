// Content stand-in for the map compiler: a compiled map in the layout
// Lanralin.Content.BspMapContentReader reads, from a text source of textured quads and entities.
//
// Source, in map coordinates (z up): "texture <name>" starts a batch, "quad" gives four corners
// counter-clockwise seen from the front, and entities are written as in a map's entity lump
// ({ "key" "value" ... }). Geometry is turned to the engine's y up, (x, y, z) to (x, z, -y), as
// bxBspMap turns entity origins. The BSP tree is the room's box: six nodes whose planes face
// inward, leaf 0 inside (cluster 0) and leaf 1 outside (cluster -1), in map units of ten to the
// world unit, as bxBspMap.FindCluster reads it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ContentBuilder
{
    public static class Maps
    {
        public static void Write(Xnb xnb, string path)
        {
            List<string> textures = new List<string>();
            List<List<float[][]>> batches = new List<List<float[][]>>();
            StringBuilder entityText = new StringBuilder();
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("texture "))
                {
                    textures.Add(line.Substring(8).Trim());
                    batches.Add(new List<float[][]>());
                }
                else if (line.StartsWith("quad "))
                {
                    string[] p = line.Substring(5).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    float[][] corners = new float[4][];
                    for (int i = 0; i < 4; i++)
                        corners[i] = new[] { Float(p[i * 3]), Float(p[i * 3 + 1]), Float(p[i * 3 + 2]) };
                    batches[batches.Count - 1].Add(corners);
                }
                else if (line.StartsWith("{") || line.StartsWith("}") || line.StartsWith("\""))
                    entityText.AppendLine(line);
            }

            BinaryWriter w = xnb.Writer;
            xnb.Object("Lanralin.Content.BspMapContentReader, LanralinContent");

            // Vertices: position, normal, texture coordinate (16 map units a repeat).
            float[] min = { float.MaxValue, float.MaxValue, float.MaxValue }, max = { float.MinValue, float.MinValue, float.MinValue };
            int vertexCount = 0;
            foreach (List<float[][]> batch in batches) vertexCount += batch.Count * 4;
            w.Write(vertexCount);
            foreach (List<float[][]> batch in batches)
                foreach (float[][] q in batch)
                {
                    float[] n = Normal(q);
                    int u = Math.Abs(n[0]) > 0.5f ? 1 : 0, v = Math.Abs(n[2]) > 0.5f ? 1 : 2;
                    foreach (float[] c in q)
                    {
                        float[] y = Swizzle(c);
                        for (int k = 0; k < 3; k++)
                        {
                            min[k] = Math.Min(min[k], y[k]);
                            max[k] = Math.Max(max[k], y[k]);
                            w.Write(y[k]);
                        }
                        foreach (float f in Swizzle(n)) w.Write(f);
                        w.Write(c[u] / 16);
                        w.Write(-c[v] / 16);
                    }
                }

            // Indices, counted from each batch's first vertex, clockwise as XNA's fronts are.
            int indexCount = 0;
            foreach (List<float[][]> batch in batches) indexCount += batch.Count * 6;
            w.Write(indexCount);
            foreach (List<float[][]> batch in batches)
                for (int q = 0; q < batch.Count; q++)
                    foreach (int i in new[] { 0, 2, 1, 0, 3, 2 })
                        w.Write((short)(q * 4 + i));

            w.Write(batches.Count);
            int vertexOffset = 0, indexOffset = 0;
            foreach (List<float[][]> batch in batches)
            {
                w.Write(vertexOffset);
                w.Write(batch.Count * 4);
                w.Write(indexOffset);
                w.Write(batch.Count * 6);
                vertexOffset += batch.Count * 4;
                indexOffset += batch.Count * 6;
            }

            // Entities: the lump's text, then each entity's keys and values.
            w.Write(entityText.ToString());
            MatchCollection entities = Regex.Matches(entityText.ToString(), @"\{([^}]*)\}");
            w.Write(entities.Count);
            foreach (Match entity in entities)
            {
                MatchCollection pairs = Regex.Matches(entity.Groups[1].Value, "\"([^\"]*)\"\\s+\"([^\"]*)\"");
                w.Write(pairs.Count);
                foreach (Match pair in pairs)
                {
                    w.Write(pair.Groups[1].Value);
                    w.Write(pair.Groups[2].Value);
                }
            }

            w.Write(textures.Count);
            foreach (string texture in textures)
            {
                w.Write(texture);
                w.Write(0);
                w.Write(0);
            }

            // The room's box: one node for each side, its plane facing into the room.
            int[] lo = new int[3], hi = new int[3];
            for (int k = 0; k < 3; k++)
            {
                lo[k] = (int)Math.Floor(min[k] * 10);
                hi[k] = (int)Math.Ceiling(max[k] * 10);
            }
            w.Write(6);
            for (int i = 0; i < 6; i++)
            {
                w.Write(i < 5 ? i + 1 : -1); // in front: the next side, after the last the room (leaf 0)
                w.Write(-2); // behind: outside (leaf 1)
                foreach (int k in hi) w.Write(k);
                foreach (int k in lo) w.Write(k);
                w.Write(i);
            }
            w.Write(6);
            for (int axis = 0; axis < 3; axis++)
            {
                // normal +axis at the low side, -axis at the high side; distance = normal . point
                w.Write((float)lo[axis]);
                for (int k = 0; k < 3; k++) w.Write(k == axis ? 1f : 0f);
                w.Write((float)-hi[axis]);
                for (int k = 0; k < 3; k++) w.Write(k == axis ? -1f : 0f);
            }
            w.Write(2);
            foreach (int cluster in new[] { 0, -1 })
            {
                w.Write(cluster); // area
                w.Write(cluster);
                w.Write(0); // leaf brush
                w.Write(0); // leaf face
                foreach (int k in hi) w.Write(cluster == 0 ? k : 0);
                foreach (int k in lo) w.Write(cluster == 0 ? k : 0);
                w.Write(0);
                w.Write(0);
            }
        }

        private static float[] Swizzle(float[] v)
        {
            return new[] { v[0], v[2], -v[1] };
        }

        private static float[] Normal(float[][] q)
        {
            float[] a = { q[1][0] - q[0][0], q[1][1] - q[0][1], q[1][2] - q[0][2] };
            float[] b = { q[2][0] - q[0][0], q[2][1] - q[0][1], q[2][2] - q[0][2] };
            float[] n = { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
            float length = (float)Math.Sqrt(n[0] * n[0] + n[1] * n[1] + n[2] * n[2]);
            return new[] { n[0] / length, n[1] / length, n[2] / length };
        }

        private static float Float(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
