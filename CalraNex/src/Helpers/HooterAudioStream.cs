/*
 * Builds a 16-bit mono PCM WAV clip in a MemoryStream: a 44-byte RIFF header, then sine samples
 * whose pitch alternates between FreqLow and FreqHigh, with a short linear fade at each end. The
 * header sizes are derived from the sample count, so changing SampleRate or Duration keeps the
 * file consistent. The stream is rewound before it is returned and the caller owns it.
 */
using System.Text;

namespace CalraNex.Helpers;

/// <summary>
/// Generates a synthetic WAV in memory: a 1.5s buzzer-style siren alternating
/// 700Hz/900Hz at 4 pulses/sec.
/// </summary>
public static class HooterAudioStream
{
    const int    SampleRate   = 22050;
    const float  Duration     = 1.5f;
    const float  PulseHz      = 4f;
    const float  FreqLow      = 700f;
    const float  FreqHigh     = 900f;
    const float  FadeSeconds  = 0.05f;
    const float  Amplitude    = 0.85f;

    public static MemoryStream Generate()
    {
        // 22050 × 1.5 = 33075 samples; at 2 bytes each, dataSize is 66150 bytes.
        int sampleCount = (int)(SampleRate * Duration);
        int dataSize    = sampleCount * 2;

        // Capacity is exact: the 44 header bytes plus the sample data.
        var ms = new MemoryStream(44 + dataSize);
        // leaveOpen keeps ms usable even if the writer is disposed.
        var bw = new BinaryWriter(ms, Encoding.ASCII, leaveOpen: true);

        bw.Write(Encoding.ASCII.GetBytes("RIFF"));
        // The RIFF size excludes its own 8-byte tag and size field: 44 + dataSize − 8.
        bw.Write(36 + dataSize);
        bw.Write(Encoding.ASCII.GetBytes("WAVE"));

        bw.Write(Encoding.ASCII.GetBytes("fmt "));
        bw.Write(16);
        bw.Write((short)1);                  // PCM
        bw.Write((short)1);                  // mono
        bw.Write(SampleRate);
        bw.Write(SampleRate * 2);            // byte rate
        bw.Write((short)2);                  // block align
        bw.Write((short)16);                 // bits per sample

        bw.Write(Encoding.ASCII.GetBytes("data"));
        bw.Write(dataSize);

        for (int i = 0; i < sampleCount; i++)
        {
            float t     = (float)i / SampleRate;
            // t × PulseHz truncated gives the quarter-second pulse index, and even indexes get the
            // low pitch; for example, t = 0.3 gives 1.2, then 1, so 900 Hz.
            float freq  = ((int)(t * PulseHz) % 2 == 0) ? FreqLow : FreqHigh;

            // Linear fade in/out so the clip starts and ends without a pop.
            float env;
            if      (t < FadeSeconds)              env = t / FadeSeconds;
            else if (t > Duration - FadeSeconds)   env = (Duration - t) / FadeSeconds;
            else                                   env = 1f;

            float sample = env * Amplitude * MathF.Sin(2f * MathF.PI * freq * t);
            // Scales [-1, 1] to the 16-bit range; Amplitude 0.85 keeps peaks below short.MaxValue.
            bw.Write((short)(sample * short.MaxValue));
        }

        bw.Flush();
        // Rewinds so readers start at the RIFF header.
        ms.Position = 0;
        return ms;
    }
}
