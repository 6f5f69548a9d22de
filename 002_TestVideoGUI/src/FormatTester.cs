/*
 * Measures how fast ffmpeg decodes one video file and rates the faster usable result against the
 * clip's source frame rate. Decode runs ffmpeg twice, once with hardware acceleration off and once
 * on automatic. Each run goes to a null sink, and the frame count and benchmark times are parsed
 * from stderr.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;

namespace TestVideoGUI;

internal static class FormatTester
{
    public static FormatResult Run(TestSpec spec)
    {
        var cpu = Decode(spec, "none");
        var gpu = Decode(spec, "auto");
        var hwaccel = Regex.Match(gpu.Output, @"Using auto hwaccel type (\w+)");
        // The GPU result is used only if ffmpeg reported picking a hwaccel and decoded strictly
        // faster, so a tie keeps the CPU result.
        var useGpu = hwaccel.Success && gpu.Fps > cpu.Fps;
        var path = useGpu ? gpu : cpu;
        // Multiplier is decode speed over real time: 30 frames in 0.25 s is 120 fps, which over a
        // 30 fps source gives 4, rated Good.
        var multiplier = path.Fps / spec.SourceFps;
        return new FormatResult
        {
            Name = spec.Name,
            FileName = spec.FileName,
            CpuSuccess = cpu.Frames > 0,
            GpuSuccess = gpu.Frames > 0,
            CpuMultiplier = cpu.Fps / spec.SourceFps,
            GpuMultiplier = gpu.Fps / spec.SourceFps,
            GpuConfirmed = hwaccel.Success,
            GpuPath = hwaccel.Groups[1].Value,
            GpuStatus = Regex.Match(gpu.Output, @"\w[^\]\r\n]*hwaccel[^\r\n]*").Value,
            DecodePath = useGpu ? "GPU" : "CPU",
            DecodedFps = path.Fps,
            Multiplier = multiplier,
            AvgCpuPercent = path.CpuPercent,
            Frames = path.Frames,
            Rating = path.Frames == 0 ? Rating.Fail : multiplier >= 2 ? Rating.Good : multiplier >= 1 ? Rating.Ok : Rating.Poor,
            Details = path.Output.Split('\r', '\n').Last(line => line.Length > 0 && !line.StartsWith("bench:")),
        };
    }

    private static (int Frames, double Fps, double CpuPercent, string Output) Decode(TestSpec spec, string hwaccel)
    {
        var arguments = $"-hide_banner -v verbose -benchmark -hwaccel {hwaccel} -i \"{spec.FileName}\" -f null -";
        using var process = Process.Start(new ProcessStartInfo("ffmpeg", arguments) { UseShellExecute = false, RedirectStandardError = true });
        var output = process.StandardError.ReadToEnd();
        process.WaitForExit();
        // The regex takes the last frame= counter by searching from the end, and a non-zero exit
        // code forces 0 frames.
        var frames = process.ExitCode == 0 && int.TryParse(Regex.Match(output, @"frame=\s*(\d+)", RegexOptions.RightToLeft).Groups[1].Value, out var count) ? count : 0;
        if (frames == 0)
        {
            return (0, 0, 0, output);
        }

        double Seconds(string name) => double.Parse(Regex.Match(output, name + @"=([\d.]+)s").Groups[1].Value, CultureInfo.InvariantCulture);
        // CPU percent is averaged over cores: utime 3 s plus stime 1 s, over rtime 2 s, on 8 cores
        // gives 4/2/8×100 = 25.
        return (frames, frames / Seconds("rtime"), (Seconds("utime") + Seconds("stime")) / Seconds("rtime") / Environment.ProcessorCount * 100, output);
    }
}
