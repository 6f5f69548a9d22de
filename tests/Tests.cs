/*
 * Checks both tools end to end. Providers are read into interleaved float samples and inspected
 * per channel for loudness and zero crossings. FormatTester runs ffmpeg on a generated clip and on
 * an empty temp file.
 */
using System.Diagnostics;
using ChannelTesterGui;
using NAudio.Wave;
using TestVideoGUI;
using Xunit;

namespace Tests;

public sealed class Tests
{
    [Fact]
    public void PlaySweepsTheTickedChannels()
    {
        var logarithmic = Samples(new Pcm24SignalProvider(48000, 8, [1, 4], 100, 1000, 0.5f, 1000, SignalType.Sine, true));
        var linear = Samples(new Pcm16SignalProvider(48000, 8, [1], 100, 1000, 0.5f, 1000, SignalType.Sine, false));
        // This counts upward zero crossings on channel 1 over half a second. A linear sweep from
        // 100 Hz reaches 550 Hz by then, averaging 325 Hz, which is about 162 cycles. The
        // logarithmic sweep 100·10^t gives about 93.
        int FirstHalfCycles(float[] samples) => Enumerable.Range(1, 24000).Count(frame => samples[frame * 8 - 7] <= 0 && samples[frame * 8 + 1] > 0);

        Assert.Equal([0, 0.5, 0, 0, 0.5, 0, 0, 0], Peaks(logarithmic, 0, 48000));
        Assert.Equal((48000 * 8, 93, 162), (logarithmic.Length, FirstHalfCycles(logarithmic), FirstHalfCycles(linear)));
        Assert.Throws<NotSupportedException>(() => new Float32SignalProvider(new WaveFormat(48000, 16, 8), [0], 100, 100, 1, 100, SignalType.Sine, false));
    }

    [Fact]
    public void WhooshTravelsAlongTheTickedChannels()
    {
        var samples = Samples(new Pcm16WhooshSweepProvider(48000, 8, [0, 2, 7], 1, 1000));

        // Windows of 1000 frames at the start, middle and end of the one-second whoosh must be
        // loudest on the first, second and third ticked channels.
        Assert.Equal([0, 2, 7], new[] { 0, 23500, 47000 }.Select(from => Peaks(samples, from, 1000)).Select(peaks => Array.IndexOf(peaks, peaks.Max())));
        Assert.Equal(0, Samples(new Pcm16WhooshSweepProvider(48000, 8, [], 1, 100)).Max(Math.Abs));
    }

    [Fact]
    public void TestRatesClipsAndFailsUnreadableOnes()
    {
        var clip = Path.GetTempFileName() + ".avi";
        // This generates one second of test pattern at 30 fps, so a full decode yields 30 frames.
        Process.Start("ffmpeg", $"-v error -f lavfi -i testsrc=rate=30 -t 1 -c:v mpeg4 {clip}").WaitForExit();

        var result = FormatTester.Run(new TestSpec { Name = "clip", FileName = clip });
        var failed = FormatTester.Run(new TestSpec { Name = "broken", FileName = Path.GetTempFileName() });

        Assert.Equal((true, 30, Rating.Good), (result.CpuSuccess, result.Frames, result.Rating));
        Assert.Equal((false, Rating.Fail), (failed.CpuSuccess, failed.Rating));
        Assert.Contains("Invalid data", failed.Details);
    }

    private static float[] Samples(IWaveProvider provider)
    {
        var samples = new float[1_000_000];
        // A single Read fills a million-float buffer, and one second of eight-channel audio at 48
        // kHz is 384000 samples, so it fits.
        return samples.Take(provider.ToSampleProvider().Read(samples, 0, samples.Length)).ToArray();
    }

    private static double[] Peaks(float[] samples, int fromFrame, int frames) =>
        Enumerable.Range(0, 8).Select(channel => Math.Round(Enumerable.Range(fromFrame, frames).Max(frame => Math.Abs(samples[frame * 8 + channel])), 2)).ToArray();
}
