// Stand-in for NAudio.Wasapi off Windows: an 8-channel 48 kHz float endpoint; WasapiOut writes channel-test.wav.
namespace NAudio.CoreAudioApi
{
    internal enum DataFlow
    {
        Render
    }

    internal enum Role
    {
        Multimedia
    }

    internal sealed class MMDeviceEnumerator
    {
        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role) => new();
    }

    internal sealed class MMDevice
    {
        public AudioClient AudioClient { get; } = new();
    }

    internal sealed class AudioClient
    {
        /// <summary>
        /// Every device reports a 48000 Hz, eight-channel IEEE float mix format, so Auto mode in
        /// the form resolves to Float32.
        /// </summary>
        public Wave.WaveFormat MixFormat { get; } = Wave.WaveFormat.CreateIeeeFloatWaveFormat(48000, 8);
    }
}

namespace NAudio.Wave
{
    internal sealed class WasapiOut
    {
        private IWaveProvider source;

        public void Init(IWaveProvider waveProvider) => source = waveProvider;

        /// <summary>
        /// Init only stores the provider, and Play writes all of it to channel-test.wav, reading
        /// until it returns zero bytes before returning.
        /// </summary>
        public void Play() => WaveFileWriter.CreateWaveFile("channel-test.wav", source);

        public void Dispose()
        {
        }
    }
}
