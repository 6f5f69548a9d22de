/*
 * Plays a test signal or a whoosh sweep on chosen output channels of the default render device.
 * The device's mix format is read once, when the form is created, and sets the window title, the
 * channel list and, in Auto mode, the sample encoding. Each Play or Whoosh click reads every
 * control and builds one provider for the chosen encoding. It then hands that provider to a fresh
 * WasapiOut after disposing the previous one, so the form holds one output at a time.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using static ChannelTesterGui.PlaybackMode;

namespace ChannelTesterGui;

internal sealed class MainForm : Form
{
    /// <summary>
    /// This is read during field initialisation, before the constructor body runs, so the
    /// constructor can size the channel list from it.
    /// </summary>
    private readonly WaveFormat mixFormat = new MMDeviceEnumerator().GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia).AudioClient.MixFormat;
    private readonly CheckedListBox channelsBox = new() { CheckOnClick = true };
    private readonly ComboBox signalBox = new() { DataSource = Enum.GetValues(typeof(SignalType)) };
    private readonly NumericUpDown startBox = new() { Maximum = 24000, Value = 100 };
    private readonly NumericUpDown endBox = new() { Maximum = 24000, Value = 1000 };
    private readonly CheckBox logarithmicBox = new();
    private readonly NumericUpDown gainBox = new() { Maximum = 1, DecimalPlaces = 2, Value = 0.5m };
    private readonly NumericUpDown durationBox = new() { Maximum = 600000, Value = 1000 };
    private readonly ComboBox modeBox = new() { DataSource = Enum.GetValues(typeof(PlaybackMode)) };
    private WasapiOut output;

    private MainForm()
    {
        Text = $"Channel Tester - {mixFormat}";
        AutoSize = true;
        // Items are numbered from 1, but Start reads CheckedIndices, which are zero-based, so
        // ticking item 1 passes channel index 0 to the providers.
        channelsBox.Items.AddRange(Enumerable.Range(1, mixFormat.Channels).Cast<object>().ToArray());
        var playButton = new Button { Text = "Play" };
        var whooshButton = new Button { Text = "Whoosh" };
        playButton.Click += (_, _) => Start(false);
        whooshButton.Click += (_, _) => Start(true);
        var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true };
        // Each label and control pair fills one row of the two-column table, and the buttons get
        // empty labels so the pairing stays aligned.
        foreach (var (label, control) in new (string, Control)[]
        {
            ("Channels", channelsBox), ("Signal", signalBox), ("Start Hz", startBox), ("End Hz", endBox), ("Logarithmic sweep", logarithmicBox),
            ("Gain", gainBox), ("Duration ms", durationBox), ("Mode", modeBox), ("", playButton), ("", whooshButton),
        })
        {
            layout.Controls.Add(new Label { Text = label, AutoSize = true });
            layout.Controls.Add(control);
        }

        Controls.Add(layout);
    }

    [STAThread]
    private static void Main()
    {
        Application.Run(new MainForm());
    }

    private void Start(bool whoosh)
    {
        // Auto follows the mix format's bit depth: 16 gives Pcm16, 24 gives Pcm24, and anything
        // else, 32 included, gives Float32, so Auto never picks Pcm32.
        var mode = modeBox.SelectedItem is Auto ? mixFormat.BitsPerSample switch { 16 => Pcm16, 24 => Pcm24, _ => Float32 } : (PlaybackMode)modeBox.SelectedItem;
        var (rate, count) = (mixFormat.SampleRate, mixFormat.Channels);
        // This PCM format uses the mix format's rate, bit depth and channel count, and only the
        // Pcm32 providers receive it.
        var pcm32Format = new WaveFormat(rate, mixFormat.BitsPerSample, count);
        var (channels, gain, duration) = (channelsBox.CheckedIndices.Cast<int>().ToList(), (float)gainBox.Value, (int)durationBox.Value);
        var (start, end, signal, logarithmic) = ((float)startBox.Value, (float)endBox.Value, (SignalType)signalBox.SelectedItem, logarithmicBox.Checked);
        try
        {
            // Whoosh providers take no frequency, signal or sweep settings, and any mode not
            // matched here, Pcm16 included, falls through to a Pcm16 provider.
            IWaveProvider provider = (whoosh, mode) switch
            {
                (true, Float32) => new Float32WhooshSweepProvider(mixFormat, channels, gain, duration),
                (true, Pcm32) => new Pcm32WhooshSweepProvider(pcm32Format, channels, gain, duration),
                (true, Pcm24) => new Pcm24WhooshSweepProvider(rate, count, channels, gain, duration),
                (true, _) => new Pcm16WhooshSweepProvider(rate, count, channels, gain, duration),
                (_, Float32) => new Float32SignalProvider(mixFormat, channels, start, end, gain, duration, signal, logarithmic),
                (_, Pcm32) => new Pcm32SignalProvider(pcm32Format, channels, start, end, gain, duration, signal, logarithmic),
                (_, Pcm24) => new Pcm24SignalProvider(rate, count, channels, start, end, gain, duration, signal, logarithmic),
                _ => new Pcm16SignalProvider(rate, count, channels, start, end, gain, duration, signal, logarithmic),
            };
            // This runs only after the provider is built, so if a provider constructor throws, the
            // earlier output is left untouched.
            output?.Dispose();
            output = new WasapiOut();
            output.Init(provider);
            output.Play();
        }
        catch (NotSupportedException exception)
        {
            // A provider refusing its format, for example a Float32 provider given a non-float
            // format, is reported in a message box instead of ending the app.
            MessageBox.Show(exception.Message);
        }
    }
}
