// Stand-in for the XNA content pipeline, which cannot build this game's content on these machines
// (see shared/NOTES.md): reads the manifest content.txt of a content source tree and writes one
// .xnb file per asset, in the layouts MonoGame 3.8.3's readers expect.
//
// Manifest lines: "kind  name as the game loads it | arguments"; '#' starts a comment.
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentBuilder
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ContentBuilder <content source folder> <output Content folder>");
                return 1;
            }

            string source = Path.GetFullPath(args[0]);
            string output = Path.GetFullPath(args[1]);
            int line = 0;
            foreach (string raw in File.ReadAllLines(Path.Combine(source, "content.txt")))
            {
                line++;
                string text = raw.Split('#')[0].Trim();
                if (text.Length == 0)
                    continue;

                int space = text.IndexOfAny(new[] { ' ', '\t' });
                int bar = text.IndexOf('|');
                if (space < 0 || bar < space)
                    throw new FormatException("content.txt line " + line + ": expected 'kind name | arguments'");
                string kind = text.Substring(0, space);
                string name = text.Substring(space, bar - space).Trim();
                string[] arguments = text.Substring(bar + 1).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                string file = Path.Combine(output, name.Replace('\\', '/') + ".xnb");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                try
                {
                    Build(kind, arguments, source, file);
                }
                catch (Exception e)
                {
                    throw new InvalidDataException("content.txt line " + line + " (" + name + "): " + e.Message, e);
                }
            }
            return 0;
        }

        private static void Build(string kind, string[] a, string source, string file)
        {
            Xnb xnb = new Xnb();
            switch (kind)
            {
                case "texture":
                    // width height RRGGBBAA: a blank placeholder of one colour
                    Textures.WriteTexture(xnb, int.Parse(a[0]), int.Parse(a[1]), Textures.Fill(int.Parse(a[0]) * int.Parse(a[1]), a[2]));
                    break;
                case "maze":
                    // text map: one character a pixel
                    Textures.WriteMaze(xnb, Path.Combine(source, a[0]));
                    break;
                case "cube":
                    // size RRGGBBAA
                    Textures.WriteCube(xnb, int.Parse(a[0]), a[1]);
                    break;
                case "font":
                    // TrueType file, pixel height
                    Fonts.Write(xnb, a[0], float.Parse(a[1], System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "sound":
                    // milliseconds of silence
                    Sounds.WriteSoundEffect(xnb, int.Parse(a[0]));
                    break;
                case "song":
                    // milliseconds of silence, written as an Ogg Vorbis file beside the .xnb
                    Sounds.WriteSong(xnb, file, int.Parse(a[0]));
                    break;
                case "effect":
                    Effects.Write(xnb, Path.Combine(source, a[0]));
                    break;
                case "objmodel":
                    Models.WriteObjModel(xnb, Path.Combine(source, a[0]));
                    break;
                case "model":
                    Models.WriteModel(xnb, Path.Combine(source, a[0]));
                    break;
                case "particles":
                    Particles.Write(xnb, Path.Combine(source, a[0]));
                    break;
                case "bsp":
                    Maps.Write(xnb, Path.Combine(source, a[0]));
                    break;
                default:
                    throw new FormatException("unknown kind " + kind);
            }
            xnb.Save(file);
        }
    }

    /// <summary>
    /// The XNB container: "XNB", platform 'd', version 5, no flags, file size, the type readers,
    /// no shared resources beyond those added, then the primary object.
    /// </summary>
    public class Xnb
    {
        private readonly List<string> readers = new List<string>();
        public readonly MemoryStream Body = new MemoryStream();
        public readonly BinaryWriter Writer;
        public int SharedResources;

        public Xnb()
        {
            Writer = new BinaryWriter(Body);
        }

        /// <summary>Index of a type reader in this file, counted from 1 as the format stores it.</summary>
        public int Reader(string name)
        {
            int index = readers.IndexOf(name);
            if (index < 0)
            {
                readers.Add(name);
                index = readers.Count - 1;
            }
            return index + 1;
        }

        /// <summary>Writes the 7-bit reader index that starts an object read with ReadObject.</summary>
        public void Object(string reader)
        {
            Writer.Write7BitEncodedInt(Reader(reader));
        }

        public void Save(string file)
        {
            MemoryStream head = new MemoryStream();
            BinaryWriter w = new BinaryWriter(head);
            w.Write7BitEncodedInt(readers.Count);
            foreach (string reader in readers)
            {
                w.Write(reader);
                w.Write(0);
            }
            w.Write7BitEncodedInt(SharedResources);

            using (BinaryWriter f = new BinaryWriter(File.Create(file)))
            {
                f.Write(new[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', (byte)5, (byte)0 });
                f.Write(6 + 4 + (int)head.Length + (int)Body.Length);
                f.Write(head.ToArray());
                f.Write(Body.ToArray());
            }
        }
    }
}
