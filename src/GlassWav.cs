using System.IO;
using System.Text;
using UnityEngine;

namespace SharpGlass;

/// <summary>
/// Reads the RIFF/WAVE clips that ship as embedded resources: 16-bit PCM, mono or stereo.
/// </summary>
internal static class GlassWav
{
    /// <summary>
    /// Returns null for anything else, or for a stream that ends inside a chunk.
    /// </summary>
    public static AudioClip? Load(Stream stream, string name)
    {
        using var reader = new BinaryReader(stream, Encoding.ASCII, true);
        try
        {
            var riff = ReadId(reader);
            reader.ReadInt32();
            if (riff != "RIFF" || ReadId(reader) != "WAVE")
            {
                return null;
            }

            int format = 0, channels = 0, frequency = 0, bits = 0;
            while (stream.Position + 8 <= stream.Length)
            {
                var id = ReadId(reader);
                var size = reader.ReadInt32();
                var next = stream.Position + size + (size & 1);
                if (id == "fmt ")
                {
                    format = reader.ReadInt16();
                    channels = reader.ReadInt16();
                    frequency = reader.ReadInt32();
                    reader.ReadInt32();
                    reader.ReadInt16();
                    bits = reader.ReadInt16();
                }
                else if (id == "data")
                {
                    // PCM is format 1; the fmt chunk comes before the data chunk.
                    if (format != 1 || bits != 16 || channels < 1 || channels > 2)
                    {
                        return null;
                    }

                    var samples = new float[size / 2];
                    for (var i = 0; i < samples.Length; i++)
                    {
                        samples[i] = reader.ReadInt16() / 32768f;
                    }

                    var clip = AudioClip.Create(name, samples.Length / channels, channels, frequency, false);
                    clip.SetData(samples, 0);
                    return clip;
                }

                // Chunks are padded to an even size.
                stream.Position = next;
            }
        }
        catch (EndOfStreamException)
        {
        }

        return null;
    }

    private static string ReadId(BinaryReader reader) => Encoding.ASCII.GetString(reader.ReadBytes(4));
}
