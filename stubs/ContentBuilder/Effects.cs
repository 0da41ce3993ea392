// Content stand-in for effects: MonoGame's effect compiler needs Windows' shader compiler, so the
// effects are written in GLSL and packed here as MGFX (version 10, OpenGL profile), which
// MonoGame's Effect reads.
//
// Source file: "param <type> <name>" lines (types float float2 float3 float4 float4x4 bool int
// texture2d texturecube), an optional "technique <name>", then "--- vertex" and "--- pixel"
// followed by GLSL 1.10; "--- vertex <file>" takes a vertex shader shared with other effects,
// its path from the effect's folder. The GLSL uses the parameter names directly: the builder
// defines each one over the stage's constant buffer and declares each texture as a sampler.
// Vertex attributes are named by usage and index (POSITION0, NORMAL0, TEXCOORD0, ...). Every
// vertex shader ends with POSFIXUP, which turns the position as MonoGame's render targets need.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ContentBuilder
{
    public static class Effects
    {
        private class Parameter
        {
            public string Type, Name;
            public int Index;
            public bool IsTexture { get { return Type.StartsWith("texture"); } }
            public int Vec4s { get { return Type == "float4x4" ? 4 : 1; } }
        }

        private class Stage
        {
            public bool Vertex;
            public string Code;
            public List<Parameter> Constants = new List<Parameter>();
            public List<Parameter> Textures = new List<Parameter>();
            public string Buffer { get { return Vertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4"; } }
        }

        // VertexElementUsage values 0 to 5.
        private static readonly string[] Usages = { "POSITION", "COLOR", "TEXCOORD", "NORMAL", "BINORMAL", "TANGENT" };

        public static void Write(Xnb xnb, string path)
        {
            List<Parameter> parameters = new List<Parameter>();
            string technique = "Render";
            StringBuilder[] code = { new StringBuilder(), new StringBuilder() };
            int section = -1;
            foreach (string line in File.ReadAllLines(path))
            {
                string t = line.Trim();
                if (t.StartsWith("--- vertex"))
                {
                    section = 0;
                    // "--- vertex <file>": a vertex shader shared with other effects
                    if (t.Length > 10)
                        code[0].Append(File.ReadAllText(Path.Combine(Path.GetDirectoryName(path), t.Substring(10).Trim())));
                }
                else if (t == "--- pixel") section = 1;
                else if (section >= 0) code[section].AppendLine(line);
                else if (t.StartsWith("param "))
                {
                    string[] p = t.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    parameters.Add(new Parameter { Type = p[1], Name = p[2], Index = parameters.Count });
                }
                else if (t.StartsWith("technique ")) technique = t.Substring(10).Trim();
            }

            Stage[] stages = { new Stage { Vertex = true, Code = code[0].ToString() }, new Stage { Vertex = false, Code = code[1].ToString() } };
            foreach (Stage stage in stages)
                foreach (Parameter p in parameters)
                    if (Regex.IsMatch(stage.Code, @"\b" + p.Name + @"\b"))
                        (p.IsTexture ? stage.Textures : stage.Constants).Add(p);

            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write(Encoding.ASCII.GetBytes("MGFX"));
            w.Write((byte)10);
            w.Write((byte)0);
            w.Write(Key(File.ReadAllText(path)));

            // Constant buffers: one for each stage that reads constants.
            List<Stage> buffered = new List<Stage>(Array.FindAll(stages, s => s.Constants.Count > 0));
            w.Write(buffered.Count);
            foreach (Stage stage in buffered)
            {
                w.Write(stage.Buffer);
                int offset = 0;
                foreach (Parameter p in stage.Constants) offset += p.Vec4s * 16;
                w.Write((short)offset);
                w.Write(stage.Constants.Count);
                offset = 0;
                foreach (Parameter p in stage.Constants)
                {
                    w.Write(p.Index);
                    w.Write((ushort)offset);
                    offset += p.Vec4s * 16;
                }
            }

            w.Write(stages.Length);
            foreach (Stage stage in stages)
            {
                w.Write(stage.Vertex);
                byte[] glsl = Encoding.ASCII.GetBytes(Preamble(stage) + stage.Code);
                w.Write(glsl.Length);
                w.Write(glsl);

                w.Write((byte)stage.Textures.Count);
                for (int i = 0; i < stage.Textures.Count; i++)
                {
                    w.Write((byte)(stage.Textures[i].Type == "texturecube" ? 1 : 0));
                    w.Write((byte)i);
                    w.Write((byte)i);
                    // No sampler state is stored here, unlike MonoGame's effect compiler, which
                    // keeps the sampler_state blocks of the HLSL source; so each texture is
                    // sampled with whatever the device's SamplerStates hold at its slot, as the
                    // bloom's Draw sets them.
                    w.Write(false);
                    w.Write(stage.Textures[i].Name);
                    w.Write((byte)stage.Textures[i].Index);
                }

                if (stage.Constants.Count > 0)
                {
                    w.Write((byte)1);
                    w.Write((byte)buffered.IndexOf(stage));
                }
                else
                    w.Write((byte)0);

                List<string> attributes = new List<string>();
                if (stage.Vertex)
                    foreach (Match a in Regex.Matches(stage.Code, @"attribute\s+\w+\s+(\w+)\s*;"))
                        attributes.Add(a.Groups[1].Value);
                w.Write((byte)attributes.Count);
                foreach (string a in attributes)
                {
                    Match u = Regex.Match(a, @"^([A-Z]+)(\d+)$");
                    int usage = u.Success ? Array.IndexOf(Usages, u.Groups[1].Value) : -1;
                    if (usage < 0)
                        throw new FormatException("attribute " + a + " is not named by usage and index");
                    w.Write(a);
                    w.Write((byte)usage); // VertexElementUsage, in the order of Usages
                    w.Write(byte.Parse(u.Groups[2].Value));
                    w.Write((short)0);
                }
            }

            w.Write(parameters.Count);
            foreach (Parameter p in parameters)
            {
                int rows = 1, columns = 1;
                byte cls = 0, type = 3;
                switch (p.Type)
                {
                    case "float": break;
                    case "float2": cls = 1; columns = 2; break;
                    case "float3": cls = 1; columns = 3; break;
                    case "float4": cls = 1; columns = 4; break;
                    case "float4x4": cls = 2; rows = columns = 4; break;
                    case "bool": type = 1; break;
                    case "int": type = 2; break;
                    case "texture2d": cls = 3; type = 7; rows = columns = 0; break;
                    case "texturecube": cls = 3; type = 9; rows = columns = 0; break;
                    default: throw new FormatException("unknown parameter type " + p.Type);
                }
                w.Write(cls);
                w.Write(type);
                w.Write(p.Name);
                w.Write("");
                // No annotations are written for any parameter, though MonoGame's compiler keeps
                // those declared in the source.
                w.Write(0);
                w.Write((byte)rows);
                w.Write((byte)columns);
                w.Write(0);
                w.Write(0);
                // Every value starts at zero here, whereas MonoGame's compiler stores the initial
                // values declared in the effect source; so each parameter a shader reads must be
                // set before the first draw.
                for (int i = 0; i < rows * columns; i++)
                    w.Write(0f);
            }

            // Only one technique with one pass, P0, is ever written, while MonoGame's compiler
            // keeps every technique and pass of the source.
            w.Write(1);
            w.Write(technique);
            w.Write(0);
            w.Write(1);
            w.Write("P0");
            w.Write(0);
            w.Write(0);
            w.Write(1);
            // The pass carries no blend, depth-stencil or rasterizer state, which a compiled HLSL
            // pass could set; applying it leaves the device's current states as they are.
            w.Write(false);
            w.Write(false);
            w.Write(false);
            w.Write(Encoding.ASCII.GetBytes("MGFX"));

            xnb.Object("Microsoft.Xna.Framework.Content.EffectReader");
            xnb.Writer.Write((int)m.Length);
            xnb.Writer.Write(m.ToArray());
        }

        /// <summary>Declarations that make the parameters readable by name in the stage's GLSL.</summary>
        private static string Preamble(Stage stage)
        {
            StringBuilder s = new StringBuilder();
            int vec4s = 0;
            foreach (Parameter p in stage.Constants) vec4s += p.Vec4s;
            if (vec4s > 0)
                s.AppendLine("uniform vec4 " + stage.Buffer + "[" + vec4s + "];");
            int at = 0;
            foreach (Parameter p in stage.Constants)
            {
                string c = stage.Buffer + "[" + at + "]";
                string value;
                switch (p.Type)
                {
                    case "float2": value = c + ".xy"; break;
                    case "float3": value = c + ".xyz"; break;
                    case "float4": value = c; break;
                    case "float4x4": value = "mat4(" + c + ", " + stage.Buffer + "[" + (at + 1) + "], " + stage.Buffer + "[" + (at + 2) + "], " + stage.Buffer + "[" + (at + 3) + "])"; break;
                    default: value = c + ".x"; break;
                }
                s.AppendLine("#define " + p.Name + " " + value);
                at += p.Vec4s;
            }
            foreach (Parameter p in stage.Textures)
                s.AppendLine("uniform " + (p.Type == "texturecube" ? "samplerCube " : "sampler2D ") + p.Name + ";");
            if (stage.Vertex)
            {
                s.AppendLine("uniform vec4 posFixup;");
                s.AppendLine("#define POSFIXUP gl_Position.y = gl_Position.y * posFixup.y; gl_Position.xy += posFixup.zw * gl_Position.ww; gl_Position.z = gl_Position.z * 2.0 - gl_Position.w");
            }
            return s.ToString();
        }

        /// <summary>The device caches effects by key, so each source text gets its own.</summary>
        private static int Key(string text)
        {
            uint hash = 2166136261;
            foreach (char c in text)
                hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}
