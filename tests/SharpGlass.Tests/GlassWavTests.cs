/*
 * Checks that GlassWav.Load turns a PCM RIFF/WAVE stream into a clip and returns null for a stream
 * without a RIFF/WAVE header. The test writes a stereo 16-bit file by hand and puts a padded
 * unknown chunk before the data chunk, so reaching the samples depends on the loader skipping
 * chunks it does not know.
 */
using System.IO;
using System.Text;
using Xunit;

namespace SharpGlass.Tests;

public class GlassWavTests
{
    [Fact]
    public void ReadsSixteenBitSamplesAndRejectsWhatIsNotRiffWave()
    {
        var wav = new MemoryStream();
        var w = new BinaryWriter(wav);
        w.Write(Encoding.ASCII.GetBytes("RIFF"));
        w.Write(0);
        w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        w.Write(16);
        w.Write((short)1);
        w.Write((short)2);
        // The byte rate is 8000 frames × 2 channels × 2 bytes = 32000, and the block align is 4
        // bytes per frame.
        w.Write(8000);
        w.Write(32000);
        w.Write((short)4);
        w.Write((short)16);
        // An unknown chunk of odd size, padded to even, comes before the data.
        w.Write(Encoding.ASCII.GetBytes("LIST"));
        // The declared size is 3, but 4 bytes follow, so the loader has to add the even-size pad
        // byte to land on "data".
        w.Write(3);
        w.Write(new byte[4]);
        w.Write(Encoding.ASCII.GetBytes("data"));
        // 8 bytes are four 16-bit values, which make 2 frames of 2 channels, so the expected
        // sample count is 2, not 4.
        w.Write(8);
        foreach (var sample in new short[] { 16384, -32768, 0, 32767 })
        {
            w.Write(sample);
        }
        wav.Position = 0;

        var clip = GlassWav.Load(wav, "test");
        Assert.NotNull(clip);
        Assert.Equal((2, 2, 8000), (clip!.samples, clip.channels, clip.frequency));
        var samples = new float[4];
        clip.GetData(samples, 0);
        // Each value is divided by 32768: 16384 gives .5, -32768 gives -1, and 32767 stays just
        // under 1.
        Assert.Equal(new[] { .5f, -1f, 0f, 32767 / 32768f }, samples);

        Assert.Null(GlassWav.Load(new MemoryStream(Encoding.ASCII.GetBytes("OggS and then some bytes")), "x"));
    }
}
