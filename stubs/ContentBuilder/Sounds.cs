// Content stand-in: silent sounds. SoundEffect as 16-bit mono PCM; Song as an Ogg Vorbis file
// beside its .xnb, encoded by oggenc (Debian's vorbis-tools), which MonoGame plays songs from.
using System;
using System.Diagnostics;
using System.IO;

namespace ContentBuilder
{
    public static class Sounds
    {
        private const int SampleRate = 22050;

        private static byte[] Format()
        {
            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write((short)1); // PCM
            w.Write((short)1); // mono
            w.Write(SampleRate);
            w.Write(SampleRate * 2);
            w.Write((short)2); // block align
            w.Write((short)16); // bits per sample
            w.Write((short)0);
            return m.ToArray();
        }

        public static void WriteSoundEffect(Xnb xnb, int milliseconds)
        {
            int samples = SampleRate * milliseconds / 1000;
            byte[] format = Format();
            BinaryWriter w = xnb.Writer;
            xnb.Object("Microsoft.Xna.Framework.Content.SoundEffectReader");
            w.Write(format.Length);
            w.Write(format);
            w.Write(samples * 2);
            // The samples are all zeros: a silent clip of the requested length, where the XNA
            // SoundEffectProcessor encodes the audio of a source file.
            w.Write(new byte[samples * 2]);
            w.Write(0); // loop start
            w.Write(samples); // loop length
            w.Write(milliseconds);
        }

        public static void WriteSong(Xnb xnb, string xnbFile, int milliseconds)
        {
            string ogg = Path.ChangeExtension(xnbFile, ".ogg");
            string wav = Path.ChangeExtension(xnbFile, ".wav");
            int samples = SampleRate * milliseconds / 1000;
            byte[] format = Format();
            using (BinaryWriter w = new BinaryWriter(File.Create(wav)))
            {
                w.Write("RIFF".ToCharArray());
                w.Write(4 + 8 + 16 + 8 + samples * 2);
                w.Write("WAVEfmt ".ToCharArray());
                w.Write(16);
                w.Write(format, 0, 16);
                w.Write("data".ToCharArray());
                w.Write(samples * 2);
                w.Write(new byte[samples * 2]);
            }

            Process oggenc;
            try
            {
                oggenc = Process.Start(new ProcessStartInfo("oggenc", "-Q -o \"" + ogg + "\" \"" + wav + "\"") { UseShellExecute = false });
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("oggenc (Debian package vorbis-tools) is needed to write songs", e);
            }
            oggenc.WaitForExit();
            File.Delete(wav);
            if (oggenc.ExitCode != 0)
                throw new InvalidOperationException("oggenc failed on " + wav);

            xnb.Object("Microsoft.Xna.Framework.Content.SongReader");
            xnb.Writer.Write(Path.GetFileName(ogg));
            xnb.Object("Microsoft.Xna.Framework.Content.Int32Reader");
            xnb.Writer.Write(milliseconds);
        }
    }
}
