// Content stand-in: particle effects in the layout the ProjectMercury stand-in's reader reads.
// Source lines: "emitter texture budget term quantity speedMin speedMax scaleMin scaleMax opacity
// redMin redMax greenMin greenMax blueMin blueMax", each followed by its
// "interpolate red green blue red green blue" colour interpolators.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ContentBuilder
{
    public static class Particles
    {
        public static void Write(Xnb xnb, string path)
        {
            List<List<string[]>> emitters = new List<List<string[]>>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] p = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length == 0 || p[0].StartsWith("//")) continue;
                if (p[0] == "emitter") emitters.Add(new List<string[]> { p });
                else if (p[0] == "interpolate") emitters[emitters.Count - 1].Add(p);
                else throw new FormatException("unknown line " + line);
            }

            BinaryWriter w = xnb.Writer;
            xnb.Object("ProjectMercury.ParticleEffectReader, ProjectMercury");
            w.Write(emitters.Count);
            foreach (List<string[]> emitter in emitters)
            {
                string[] e = emitter[0];
                w.Write(e[1]);
                w.Write(int.Parse(e[2]));
                w.Write(Float(e[3]));
                w.Write(int.Parse(e[4]));
                for (int i = 5; i < 16; i++)
                    w.Write(Float(e[i]));
                w.Write(emitter.Count - 1);
                for (int m = 1; m < emitter.Count; m++)
                    for (int i = 1; i < 7; i++)
                        w.Write(Float(emitter[m][i]));
            }
        }

        private static float Float(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
