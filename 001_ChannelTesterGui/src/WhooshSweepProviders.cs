/*
 * Pans pink noise along an ordered list of channels, reusing the base generator for sample
 * production and Read. Only Weight is replaced: as progress runs from 0 to 1, a virtual position
 * walks the route list and crossfades each adjacent pair with sine-shaped gains. The subclasses
 * add only sample encoding, and the 32-bit variants also check that the format they are given is
 * 32-bit.
 */
using NAudio.Wave;

namespace ChannelTesterGui;

/// <summary>
/// Passes zero frequencies and the PinkNoise type, so the base always produces noise and never uses
/// the sweep settings.
/// </summary>
internal abstract class WhooshSweepProviderBase(
    WaveFormat exactFormat,
    IReadOnlyList<int> routeChannels,
    float gain,
    int durationMs)
    : SignalProviderBase(exactFormat, routeChannels, 0, 0, gain, durationMs, SignalType.PinkNoise, false)
{
    protected override float Weight(int channel, double progress)
    {
        // Maps progress onto route indices. With 3 routes, progress 0.25 gives position 0.5,
        // halfway between route entries 0 and 1.
        var position = progress * (routeChannels.Count - 1);
        // Each route entry contributes sin(π/2 · (1 − distance)) when the position is within one
        // step of it. At position 0.5 the two neighbouring entries each get about 0.707, keeping
        // total power constant. A channel listed twice sums its contributions, and an empty route
        // leaves every channel silent.
        return (float)routeChannels.Select((route, index) => route == channel ? Math.Sin(Math.Max(1 - Math.Abs(position - index), 0) * Math.PI / 2) : 0).Sum();
    }
}

internal sealed class Float32WhooshSweepProvider : WhooshSweepProviderBase
{
    public Float32WhooshSweepProvider(
        WaveFormat exactFormat,
        IReadOnlyList<int> routeChannels,
        float gain,
        int durationMs)
        : base(exactFormat, routeChannels, gain, durationMs)
    {
        if (exactFormat.BitsPerSample != 32)
        {
            throw new NotSupportedException("Float32 mode expects a 32-bit device mix format.");
        }
    }

    protected override void WriteSample(byte[] buffer, ref int index, float value)
    {
        var bytes = BitConverter.GetBytes(value);
        buffer[index++] = bytes[0];
        buffer[index++] = bytes[1];
        buffer[index++] = bytes[2];
        buffer[index++] = bytes[3];
    }
}

internal sealed class Pcm32WhooshSweepProvider : WhooshSweepProviderBase
{
    public Pcm32WhooshSweepProvider(
        WaveFormat exactFormat,
        IReadOnlyList<int> routeChannels,
        float gain,
        int durationMs)
        : base(exactFormat, routeChannels, gain, durationMs)
    {
        if (exactFormat.BitsPerSample != 32)
        {
            throw new NotSupportedException("PCM32 mode expects a 32-bit device mix format.");
        }
    }

    protected override void WriteSample(byte[] buffer, ref int index, float value)
    {
        // Same full-scale mapping as the non-sweep PCM32 provider, with 1 becoming 2147483647.
        var sample = (int)(Math.Clamp(value, -1f, 1f) * (double)int.MaxValue);
        var bytes = BitConverter.GetBytes(sample);
        buffer[index++] = bytes[0];
        buffer[index++] = bytes[1];
        buffer[index++] = bytes[2];
        buffer[index++] = bytes[3];
    }
}

internal sealed class Pcm24WhooshSweepProvider : WhooshSweepProviderBase
{
    public Pcm24WhooshSweepProvider(
        int sampleRate,
        int channels,
        IReadOnlyList<int> routeChannels,
        float gain,
        int durationMs)
        : base(new WaveFormat(sampleRate, 24, channels), routeChannels, gain, durationMs)
    {
    }

    protected override void WriteSample(byte[] buffer, ref int index, float value)
    {
        // 24-bit little-endian packing, identical to Pcm24SignalProvider.
        var sample = (int)(Math.Clamp(value, -1f, 1f) * 8_388_607f);
        buffer[index++] = (byte)(sample & 0xFF);
        buffer[index++] = (byte)((sample >> 8) & 0xFF);
        buffer[index++] = (byte)((sample >> 16) & 0xFF);
    }
}

internal sealed class Pcm16WhooshSweepProvider : WhooshSweepProviderBase
{
    public Pcm16WhooshSweepProvider(
        int sampleRate,
        int channels,
        IReadOnlyList<int> routeChannels,
        float gain,
        int durationMs)
        : base(new WaveFormat(sampleRate, 16, channels), routeChannels, gain, durationMs)
    {
    }

    protected override void WriteSample(byte[] buffer, ref int index, float value)
    {
        // Truncating 16-bit conversion, identical to Pcm16SignalProvider.
        var sample = (short)(Math.Clamp(value, -1f, 1f) * short.MaxValue);
        var bytes = BitConverter.GetBytes(sample);
        buffer[index++] = bytes[0];
        buffer[index++] = bytes[1];
    }
}
