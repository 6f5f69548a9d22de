/*
 * Defines plain data holders: a test input described by name, file and a source frame rate that
 * defaults to 60, and a settable result record that gathers frame rate, multiplier, CPU and GPU
 * figures and a rating for one format.
 */
namespace TestVideoGUI;

internal sealed class TestSpec
{
    public required string Name { get; init; }
    public required string FileName { get; init; }
    public double SourceFps { get; init; } = 60;
}

internal sealed class FormatResult
{
    public required string Name { get; init; }
    public required string FileName { get; init; }
    /// <summary>
    /// Left unset, this is Fail, the enum's zero value.
    /// </summary>
    public Rating Rating { get; set; }
    public double DecodedFps { get; set; }
    public double Multiplier { get; set; }
    public double AvgCpuPercent { get; set; }
    public double AvgGpuVideoPercent { get; set; }
    public string GpuPath { get; set; } = "";
    public string GpuStatus { get; set; } = "";
    public double CpuMultiplier { get; set; }
    public double GpuMultiplier { get; set; }
    public bool CpuSuccess { get; set; }
    public bool GpuSuccess { get; set; }
    public bool GpuConfirmed { get; set; }
    /// <summary>
    /// Starts as "CPU", while GpuPath and GpuStatus start empty.
    /// </summary>
    public string DecodePath { get; set; } = "CPU";
    public int Frames { get; set; }
    public string Details { get; set; } = "";
}

internal enum Rating
{
    Fail,
    Poor,
    Ok,
    Good
}
