/*
 * Generates a timed test signal, either a sine sweep or pink noise, as interleaved audio bytes
 * through NAudio's IWaveProvider. The base class computes one sample per frame, multiplies it by a
 * per-channel weight and hands each result to a subclass's WriteSample, which encodes it as 32-bit
 * float or 32-, 24- or 16-bit integer PCM. The frame counter, sine phase and noise filter state
 * persist between Read calls, so successive reads continue one signal until the duration runs out.
 */
using NAudio.Wave;

namespace ChannelTesterGui;

/// <summary>
/// Weight defaults to 1 for channels in targetChannels and 0 for the rest, so untargeted channels
/// carry silence. exactFormat must describe the bytes WriteSample emits per channel, because Read
/// sizes its frames from BlockAlign.
/// </summary>
internal abstract class SignalProviderBase(
    WaveFormat exactFormat,
    IReadOnlyCollection<int> targetChannels,
    float startFrequencyHz,
    float endFrequencyHz,
    float gain,
    int durationMs,
    SignalType signalType,
    bool logarithmicSweep) : IWaveProvider
{
    private readonly Random random = new();
    /// <summary>
    /// Length in frames, e.g. 48000 Hz for 1500 ms gives 72000 frames.
    /// </summary>
    private readonly long totalFrames = (long)exactFormat.SampleRate * durationMs / 1000;
    /// <summary>
    /// Running state of the three filter stages in NextPink.
    /// </summary>
    private readonly double[] pink = new double[3];
    private long frame;
    private double phase;

    public WaveFormat WaveFormat => exactFormat;

    /// <summary>
    /// Fills only whole frames that fit in count and stops at the end of the duration. Once frame
    /// reaches totalFrames it returns 0, which signals end of stream.
    /// </summary>
    public int Read(byte[] buffer, int offset, int count)
    {
        var frames = Math.Min(count / exactFormat.BlockAlign, totalFrames - frame);
        var index = offset;
        for (; frames > 0; frames--, frame++)
        {
            // Runs from 0 up to just below 1 over the duration and drives both the sweep and the
            // channel weights.
            var progress = (double)frame / totalFrames;
            // One value per frame, shared by every channel and scaled only by Weight.
            var value = gain * (signalType == SignalType.Sine ? NextSine(progress) : NextPink());
            for (var channel = 0; channel < exactFormat.Channels; channel++)
            {
                WriteSample(buffer, ref index, value * Weight(channel, progress));
            }
        }

        // Bytes written, which is a whole number of frames.
        return index - offset;
    }

    /// <summary>
    /// Must encode value at buffer[index] and advance index by exactly one sample's byte width.
    /// </summary>
    protected abstract void WriteSample(byte[] buffer, ref int index, float value);

    protected virtual float Weight(int channel, double progress) => targetChannels.Contains(channel) ? 1 : 0;

    private float NextSine(double progress)
    {
        // Logarithmic mode moves equal ratios per unit of time; linear mode moves equal hertz. For
        // 100 to 10000 Hz at progress 0.5 this gives 1000 Hz and 5050 Hz respectively.
        var frequency = logarithmicSweep
            ? startFrequencyHz * Math.Pow(endFrequencyHz / startFrequencyHz, progress)
            : startFrequencyHz + (endFrequencyHz - startFrequencyHz) * progress;
        // Accumulating phase, rather than computing sin(2π f t), keeps the waveform continuous
        // while the frequency changes.
        phase += 2 * Math.PI * frequency / exactFormat.SampleRate;
        return (float)Math.Sin(phase);
    }

    private float NextPink()
    {
        // White noise in [-1, 1).
        var white = random.NextDouble() * 2 - 1;
        // Each stage decays its previous value by a different factor and adds scaled white noise.
        // The stages are summed with a white term, divided by 8 and clamped to [-1, 1].
        pink[0] = 0.99765 * pink[0] + white * 0.0990460;
        pink[1] = 0.96300 * pink[1] + white * 0.2965164;
        pink[2] = 0.57000 * pink[2] + white * 1.0526913;
        return Math.Clamp((float)((pink[0] + pink[1] + pink[2] + white * 0.1848) / 8), -1f, 1f);
    }
}

internal sealed class Float32SignalProvider : SignalProviderBase
{
    public Float32SignalProvider(
        WaveFormat exactFormat,
        IReadOnlyCollection<int> targetChannels,
        float startFrequencyHz,
        float endFrequencyHz,
        float gain,
        int durationMs,
        SignalType signalType,
        bool logarithmicSweep)
        : base(exactFormat, targetChannels, startFrequencyHz, endFrequencyHz, gain, durationMs, signalType, logarithmicSweep)
    {
        if (exactFormat.BitsPerSample != 32)
        {
            throw new NotSupportedException("Float32 mode expects a 32-bit device mix format.");
        }
    }

    protected override void WriteSample(byte[] buffer, ref int index, float value)
    {
        // BitConverter uses the machine's byte order.
        var bytes = BitConverter.GetBytes(value);
        buffer[index++] = bytes[0];
        buffer[index++] = bytes[1];
        buffer[index++] = bytes[2];
        buffer[index++] = bytes[3];
    }
}

internal sealed class Pcm32SignalProvider : SignalProviderBase
{
    public Pcm32SignalProvider(
        WaveFormat exactFormat,
        IReadOnlyCollection<int> targetChannels,
        float startFrequencyHz,
        float endFrequencyHz,
        float gain,
        int durationMs,
        SignalType signalType,
        bool logarithmicSweep)
        : base(exactFormat, targetChannels, startFrequencyHz, endFrequencyHz, gain, durationMs, signalType, logarithmicSweep)
    {
        if (exactFormat.BitsPerSample != 32)
        {
            throw new NotSupportedException("PCM32 mode expects a 32-bit device mix format.");
        }
    }

    protected override void WriteSample(byte[] buffer, ref int index, float value)
    {
        // Scales in double, so a full-scale 1 maps to 2147483647.
        var sample = (int)(Math.Clamp(value, -1f, 1f) * (double)int.MaxValue);
        var bytes = BitConverter.GetBytes(sample);
        buffer[index++] = bytes[0];
        buffer[index++] = bytes[1];
        buffer[index++] = bytes[2];
        buffer[index++] = bytes[3];
    }
}

internal sealed class Pcm24SignalProvider : SignalProviderBase
{
    private readonly WaveFormat pcm24Format;

    public Pcm24SignalProvider(
        int sampleRate,
        int channels,
        IReadOnlyCollection<int> targetChannels,
        float startFrequencyHz,
        float endFrequencyHz,
        float gain,
        int durationMs,
        SignalType signalType,
        bool logarithmicSweep)
        : base(new WaveFormat(sampleRate, 24, channels), targetChannels, startFrequencyHz, endFrequencyHz, gain, durationMs, signalType, logarithmicSweep)
    {
        // Describes the same rate, depth and channel count as the format passed to the base.
        pcm24Format = new WaveFormat(sampleRate, 24, channels);
    }

    public new WaveFormat WaveFormat => pcm24Format;

    protected override void WriteSample(byte[] buffer, ref int index, float value)
    {
        // Scales to the 24-bit range and writes the low three bytes little-endian. For example -1
        // gives -8388607, written as 0x01, 0x00, 0x80.
        var sample = (int)(Math.Clamp(value, -1f, 1f) * 8_388_607f);
        buffer[index++] = (byte)(sample & 0xFF);
        buffer[index++] = (byte)((sample >> 8) & 0xFF);
        buffer[index++] = (byte)((sample >> 16) & 0xFF);
    }
}

internal sealed class Pcm16SignalProvider : SignalProviderBase
{
    private readonly WaveFormat pcm16Format;

    public Pcm16SignalProvider(
        int sampleRate,
        int channels,
        IReadOnlyCollection<int> targetChannels,
        float startFrequencyHz,
        float endFrequencyHz,
        float gain,
        int durationMs,
        SignalType signalType,
        bool logarithmicSweep)
        : base(new WaveFormat(sampleRate, 16, channels), targetChannels, startFrequencyHz, endFrequencyHz, gain, durationMs, signalType, logarithmicSweep)
    {
        pcm16Format = new WaveFormat(sampleRate, 16, channels);
    }

    public new WaveFormat WaveFormat => pcm16Format;

    protected override void WriteSample(byte[] buffer, ref int index, float value)
    {
        // The cast truncates toward zero, so 0.5 gives 16383.
        var sample = (short)(Math.Clamp(value, -1f, 1f) * short.MaxValue);
        var bytes = BitConverter.GetBytes(sample);
        buffer[index++] = bytes[0];
        buffer[index++] = bytes[1];
    }
}

internal enum SignalType
{
    PinkNoise,
    Sine
}

internal enum PlaybackMode
{
    Auto,
    Float32,
    Pcm32,
    Pcm24,
    Pcm16
}
