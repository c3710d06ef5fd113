using System;
using System.IO;
using System.Text;

namespace PlaceholderContent
{
    /// <summary>
    /// The XACT project SoundManager opens: TowerVersus.xgs (the engine: categories and variables),
    /// "Sound Bank.xsb" (a cue for every name the game plays) and "Wave Bank.xwb" (one short silent
    /// wave that every cue plays), in the layouts MonoGame's AudioEngine, SoundBank and WaveBank read.
    /// </summary>
    static class Xact
    {
        static readonly string[] Categories = { "Music", "Sfx" };

        // category index, cue name (GetCue / PlayCue calls)
        static readonly (int Category, string Name)[] Cues =
        {
            (0, "Gameplay"),
            (1, "BigExplosion"),
            (1, "DigitFlip"),
            (1, "Explosion"),
            (1, "GunBurst"),
            (1, "launchAlarm"),
            (1, "rocketLaunch"),
            (1, "siren"),
        };

        const string WaveBankName = "Wave Bank";
        const byte ZeroDecibels = 0xb4; // XACT's volume byte for 0 dB

        public static void WriteAll(string folder)
        {
            uint[] curves;
            File.WriteAllBytes(Path.Combine(folder, "TowerVersus.xgs"), Engine(out curves));
            File.WriteAllBytes(Path.Combine(folder, "Sound Bank.xsb"), SoundBank(curves));
            File.WriteAllBytes(Path.Combine(folder, "Wave Bank.xwb"), WaveBank());
        }

        /// <summary>
        /// Categories Music and Sfx at full volume, and the public cue variables SoundManager.PlayCue
        /// sets: VolVariance (0..1, default 1) scales the volume, PitchVariance (-1..1 octave, default 0)
        /// shifts the pitch, each through a curve; curves gives where each curve starts in the file.
        /// </summary>
        static byte[] Engine(out uint[] curves)
        {
            MemoryStream s = new MemoryStream();
            BinaryWriter w = new BinaryWriter(s, Encoding.ASCII);
            w.Write(Encoding.ASCII.GetBytes("XGSF"));
            w.Write((ushort)46); // tool version
            w.Write((ushort)42); // format version
            w.Write((ushort)0); // crc
            w.Write(0L); // last modified
            w.Write((byte)1); // platform
            w.Write((ushort)Categories.Length);
            w.Write((ushort)2); // variables
            w.Write((ushort)0);
            w.Write((ushort)0);
            w.Write((ushort)2); // curves
            w.Write((ushort)0); // DSP presets
            w.Write((ushort)0); // DSP parameters
            long offsets = s.Position;
            w.Write(new byte[11 * 4]); // categories, variables, ?, category name index, ?, variable name index,
                                       // category names, variable names, curves, DSP presets, DSP parameters

            uint categoriesAt = (uint)s.Position;
            foreach (string category in Categories)
            {
                w.Write((byte)0xff); // no instance limit
                w.Write((ushort)0); // fade in
                w.Write((ushort)0); // fade out
                w.Write((byte)0); // instance flags
                w.Write((ushort)0);
                w.Write(ZeroDecibels);
                w.Write((byte)(category == "Music" ? 3 : 2)); // public; Music is background music
            }

            uint variablesAt = (uint)s.Position;
            const byte publicCueVariable = 0x1 | 0x4;
            w.Write(publicCueVariable);
            w.Write(1f); w.Write(0f); w.Write(1f); // VolVariance: initial, min, max
            w.Write(publicCueVariable);
            w.Write(0f); w.Write(-1f); w.Write(1f); // PitchVariance

            uint categoryNamesAt = (uint)s.Position;
            foreach (string category in Categories)
            {
                w.Write(Encoding.ASCII.GetBytes(category + "\0"));
            }
            uint variableNamesAt = (uint)s.Position;
            w.Write(Encoding.ASCII.GetBytes("VolVariance\0PitchVariance\0"));

            uint curvesAt = (uint)s.Position;
            curves = new uint[2];
            curves[0] = (uint)s.Position;
            // volume in hundredths of a decibel, so that the volume is VolVariance
            Curve(w, 0, 0, new[] { 0f, .25f, .5f, 1f }, new[] { -9600f, -1204f, -602f, 0f });
            curves[1] = (uint)s.Position;
            // pitch in thousandths of an octave
            Curve(w, 1, 1, new[] { -1f, 1f }, new[] { -1000f, 1000f });

            s.Position = offsets;
            foreach (uint at in new[] { categoriesAt, variablesAt, 0u, 0u, 0u, 0u, categoryNamesAt, variableNamesAt, curvesAt, 0u, 0u })
            {
                w.Write(at);
            }
            return s.ToArray();
        }

        static void Curve(BinaryWriter w, ushort variable, ushort parameter, float[] positions, float[] values)
        {
            w.Write(variable);
            w.Write((byte)positions.Length);
            w.Write(parameter); // RpcParameter: 0 volume, 1 pitch
            for (int i = 0; i < positions.Length; i++)
            {
                w.Write(positions[i]);
                w.Write(values[i]);
                w.Write((byte)0); // linear
            }
        }

        /// <summary>One simple cue a name, each with its own sound: track 0 of the wave bank, in its category, under both curves.</summary>
        static byte[] SoundBank(uint[] curves)
        {
            MemoryStream s = new MemoryStream();
            BinaryWriter w = new BinaryWriter(s, Encoding.ASCII);
            StringBuilder names = new StringBuilder();
            foreach ((int category, string name) in Cues)
            {
                names.Append(name).Append('\0');
            }

            w.Write(Encoding.ASCII.GetBytes("SDBK"));
            w.Write((ushort)46); // tool version
            w.Write((ushort)43); // format version
            w.Write((ushort)0); // crc
            w.Write(0L); // last modified
            w.Write((byte)1); // platform
            w.Write((ushort)Cues.Length); // simple cues
            w.Write((ushort)0); // complex cues
            w.Write((ushort)0);
            w.Write((ushort)Cues.Length); // all cues
            w.Write((byte)1); // wave banks
            w.Write((ushort)Cues.Length); // sounds
            w.Write((ushort)names.Length); // cue name table length
            w.Write((ushort)0);
            long offsets = s.Position;
            w.Write(new byte[10 * 4]); // simple cues, complex cues, cue names, ?, variations, ?, wave bank names,
                                       // cue name hashes, hash values, sounds

            uint waveBanksAt = (uint)s.Position;
            byte[] bankName = new byte[64];
            Encoding.ASCII.GetBytes(WaveBankName).CopyTo(bankName, 0);
            w.Write(bankName);

            uint soundsAt = (uint)s.Position;
            const int soundSize = 12 + 3 + 2 * 4;
            foreach ((int category, string name) in Cues)
            {
                w.Write((byte)0x02); // a simple sound with runtime parameter curves
                w.Write((ushort)category);
                w.Write(ZeroDecibels);
                w.Write((short)0); // pitch
                w.Write((byte)0); // priority
                w.Write((ushort)0); // filter
                w.Write((ushort)0); // track
                w.Write((byte)0); // wave bank
                w.Write((ushort)(3 + 4 * curves.Length));
                w.Write((byte)curves.Length);
                foreach (uint curve in curves)
                {
                    w.Write(curve);
                }
            }

            uint cuesAt = (uint)s.Position;
            for (int i = 0; i < Cues.Length; i++)
            {
                w.Write((byte)0); // flags
                w.Write((uint)(soundsAt + i * soundSize));
            }

            uint namesAt = (uint)s.Position;
            w.Write(Encoding.ASCII.GetBytes(names.ToString()));

            s.Position = offsets;
            foreach (uint at in new[] { cuesAt, 0u, namesAt, 0u, 0u, 0u, waveBanksAt, 0u, 0u, soundsAt })
            {
                w.Write(at);
            }
            return s.ToArray();
        }

        /// <summary>Version 46 wave bank, in memory, one entry: a tenth of a second of 16-bit mono PCM silence.</summary>
        static byte[] WaveBank()
        {
            const int rate = 22050, blockAlign = 2;
            byte[] silence = new byte[rate / 10 * blockAlign];
            const int headerSize = 4 + 4 + 4 + 5 * 8, bankDataSize = 4 + 4 + 64 + 4 + 4 + 4, entrySize = 24;
            const int entriesAt = headerSize + bankDataSize, dataAt = entriesAt + entrySize;

            MemoryStream s = new MemoryStream();
            BinaryWriter w = new BinaryWriter(s, Encoding.ASCII);
            w.Write(Encoding.ASCII.GetBytes("WBND"));
            w.Write(46); // version
            w.Write(44); // header version
            int[][] segments =
            {
                new[] { headerSize, bankDataSize },  // bank data
                new[] { entriesAt, entrySize },      // entry metadata
                new[] { 0, 0 },                      // seek tables
                new[] { 0, 0 },                      // entry names
                new[] { dataAt, silence.Length },    // wave data
            };
            foreach (int[] segment in segments)
            {
                w.Write(segment[0]);
                w.Write(segment[1]);
            }

            w.Write(0); // flags: in memory, full entries
            w.Write(1); // entries
            byte[] name = new byte[64];
            Encoding.ASCII.GetBytes(WaveBankName).CopyTo(name, 0);
            w.Write(name);
            w.Write(entrySize);
            w.Write(0); // entry name size
            w.Write(4); // alignment

            // format: codec PCM (0), 1 channel, rate, block alignment, 16 bits
            int format = 0 | (1 << 2) | (rate << 5) | (blockAlign << 23) | (1 << 31);
            w.Write(0); // flags and duration
            w.Write(format);
            w.Write(0); // offset in the wave data
            w.Write(silence.Length);
            w.Write(0); // loop start
            w.Write(0); // loop length
            w.Write(silence);
            return s.ToArray();
        }
    }
}
