// Content stand-in: models from Wavefront .obj text (v, vt, vn, f). Faces are turned from the
// .obj's counter-clockwise fronts to XNA's clockwise ones, and v runs down the texture as in XNA.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ContentBuilder
{
    public static class Models
    {
        /// <summary>Vertices as position, normal, texture coordinate (8 floats), and triangle indices.</summary>
        private static void Read(string path, out List<float[]> vertices, out List<int> indices)
        {
            List<float[]> v = new List<float[]>(), vt = new List<float[]>(), vn = new List<float[]>();
            Dictionary<string, int> seen = new Dictionary<string, int>();
            vertices = new List<float[]>();
            indices = new List<int>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] p = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length == 0) continue;
                switch (p[0])
                {
                    case "v": v.Add(Floats(p)); break;
                    case "vt": vt.Add(Floats(p)); break;
                    case "vn": vn.Add(Floats(p)); break;
                    case "f":
                        List<int> face = new List<int>();
                        for (int i = 1; i < p.Length; i++)
                        {
                            if (!seen.TryGetValue(p[i], out int index))
                            {
                                string[] r = p[i].Split('/');
                                float[] pos = v[int.Parse(r[0]) - 1];
                                float[] uv = r.Length > 1 && r[1] != "" ? vt[int.Parse(r[1]) - 1] : new float[2];
                                float[] n = r.Length > 2 ? vn[int.Parse(r[2]) - 1] : new float[] { 0, 1, 0 };
                                index = vertices.Count;
                                vertices.Add(new[] { pos[0], pos[1], pos[2], n[0], n[1], n[2], uv[0], 1 - uv[1] });
                                seen.Add(p[i], index);
                            }
                            face.Add(index);
                        }
                        for (int i = 1; i + 1 < face.Count; i++)
                        {
                            indices.Add(face[0]);
                            indices.Add(face[i + 1]);
                            indices.Add(face[i]);
                        }
                        break;
                }
            }
        }

        private static float[] Floats(string[] p)
        {
            float[] f = new float[p.Length - 1];
            for (int i = 1; i < p.Length; i++)
                f[i - 1] = float.Parse(p[i], CultureInfo.InvariantCulture);
            return f;
        }

        /// <summary>The layout Lanralin.Content.bxObjModelContentReader reads.</summary>
        public static void WriteObjModel(Xnb xnb, string path)
        {
            Read(path, out List<float[]> vertices, out List<int> indices);
            BinaryWriter w = xnb.Writer;
            xnb.Object("Lanralin.Content.bxObjModelContentReader, LanralinContent");
            w.Write(vertices.Count);
            foreach (float[] vertex in vertices)
                foreach (float f in vertex)
                    w.Write(f);
            w.Write(indices.Count);
            foreach (int i in indices)
                w.Write((ushort)i);
        }

        /// <summary>An XNA Model: one bone, one mesh, one part without an effect.</summary>
        public static void WriteModel(Xnb xnb, string path)
        {
            Read(path, out List<float[]> vertices, out List<int> indices);
            const string stringReader = "Microsoft.Xna.Framework.Content.StringReader";
            BinaryWriter w = xnb.Writer;
            xnb.Object("Microsoft.Xna.Framework.Content.ModelReader");
            w.Write(1u);
            xnb.Object(stringReader);
            w.Write("root");
            for (int i = 0; i < 16; i++)
                w.Write(i % 5 == 0 ? 1f : 0f);
            w.Write((byte)0); // no parent
            w.Write(0u); // no children

            // The bounding sphere is centred on the origin and reaches the vertex farthest from
            // it, whereas the XNA ModelProcessor fits a sphere around the points themselves, so
            // for an off-centre mesh this one is larger than the pipeline's.
            float radius = 0;
            foreach (float[] vertex in vertices)
                radius = Math.Max(radius, (float)Math.Sqrt(vertex[0] * vertex[0] + vertex[1] * vertex[1] + vertex[2] * vertex[2]));
            w.Write(1);
            xnb.Object(stringReader);
            w.Write(Path.GetFileNameWithoutExtension(path));
            w.Write((byte)1); // parent bone
            w.Write(0f); w.Write(0f); w.Write(0f); w.Write(radius);
            w.Write7BitEncodedInt(0); // tag
            w.Write(1);
            w.Write(0); // vertex offset
            w.Write(vertices.Count);
            w.Write(0); // start index
            w.Write(indices.Count / 3);
            w.Write7BitEncodedInt(0); // tag
            w.Write7BitEncodedInt(1); // vertex buffer: shared resource 1
            w.Write7BitEncodedInt(2); // index buffer: shared resource 2
            // The XNA ModelProcessor gives each mesh part a BasicEffect by default, while this
            // stub leaves the part's effect null.
            w.Write7BitEncodedInt(0); // no effect
            w.Write((byte)1); // root bone
            w.Write7BitEncodedInt(0); // tag

            xnb.SharedResources = 2;
            xnb.Object("Microsoft.Xna.Framework.Content.VertexBufferReader");
            xnb.Reader("Microsoft.Xna.Framework.Content.VertexDeclarationReader");
            w.Write(32);
            w.Write(3);
            int[][] elements = { new[] { 0, 2, 0 }, new[] { 12, 2, 3 }, new[] { 24, 1, 2 } }; // offset, format, usage
            foreach (int[] e in elements)
            {
                w.Write(e[0]);
                w.Write(e[1]);
                w.Write(e[2]);
                w.Write(0);
            }
            w.Write((uint)vertices.Count);
            foreach (float[] vertex in vertices)
                foreach (float f in vertex)
                    w.Write(f);

            xnb.Object("Microsoft.Xna.Framework.Content.IndexBufferReader");
            w.Write(true);
            w.Write(indices.Count * 2);
            foreach (int i in indices)
                w.Write((ushort)i);
        }
    }
}
