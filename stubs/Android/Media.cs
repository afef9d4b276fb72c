// Stand-in for Android's audio output (Android.Media.AudioTrack): what a track is written goes to a .wav file
// in the host's data folder (32-bit float, the track's rate and channels), its header updated as it grows, so a
// run can be listened to.
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;

namespace Android.Media
{
    public enum Stream { Music = 3 }

    public enum ChannelOut { Mono = 4, Stereo = 12 }

    public enum Encoding { PcmFloat = 4 }

    public enum AudioTrackMode { Stream = 1 }

    public enum AudioTrackState { Initialized = 1 }

    public enum PlayState { Stopped = 1, Paused = 2, Playing = 3 }

    public enum WriteMode { Blocking = 0 }

    public class AudioTrack : Java.Lang.Object
    {
        private FileStream _wav;
        private long _dataBytes;

        public AudioTrack(Stream streamType, int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat, int bufferSizeInBytes, AudioTrackMode mode)
        {
            SampleRate = sampleRateInHz;
            ChannelCount = channelConfig == ChannelOut.Stereo ? 2 : 1;
        }

        public static float MaxVolume => 1f;

        public int SampleRate { get; }
        public int ChannelCount { get; }
        public AudioTrackState State => AudioTrackState.Initialized;
        public PlayState PlayState { get; private set; } = PlayState.Stopped;

        /// <summary>A tenth of a second of float frames.</summary>
        public static int GetMinBufferSize(int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat)
            => sampleRateInHz / 10 * (channelConfig == ChannelOut.Stereo ? 2 : 1) * 4;

        /// <summary>
        /// The gain is ignored and the samples go to the file unscaled, while Android's SetVolume
        /// scales the track's output.
        /// </summary>
        public int SetVolume(float gain) => 0;
        public void Play() => PlayState = PlayState.Playing;
        public void Pause() => PlayState = PlayState.Paused;
        public void Stop() => PlayState = PlayState.Stopped;
        public void Flush() { }

        public Task<int> WriteAsync(float[] audioData, int offsetInFloats, int sizeInFloats, WriteMode writeMode)
        {
            lock (this)
            {
                if (_wav == null)
                {
                    string folder = Path.Combine(AndroidHost.DataDir, "audio");
                    Directory.CreateDirectory(folder);
                    _wav = new FileStream(Path.Combine(folder, $"track_{DateTime.Now:yyyyMMdd_HHmmss_fff}.wav"), FileMode.Create);
                    AndroidHost.Opened("file written: " + _wav.Name);
                }
                _wav.Seek(46 + _dataBytes, SeekOrigin.Begin);
                var bytes = new byte[sizeInFloats * 4];
                Buffer.BlockCopy(audioData, offsetInFloats * 4, bytes, 0, bytes.Length);
                _wav.Write(bytes);
                _dataBytes += bytes.Length;
                WriteHeader();
                _wav.Flush();
            }
            // This returns at once with every float counted as written, even in blocking mode. On
            // Android, blocking mode waits for room in the track's buffer.
            return Task.FromResult(sizeInFloats);
        }

        private void WriteHeader()
        {
            _wav.Seek(0, SeekOrigin.Begin);
            var w = new BinaryWriter(_wav);
            w.Write("RIFF"u8);
            w.Write((int)(38 + _dataBytes));
            w.Write("WAVEfmt "u8);
            w.Write(18);
            w.Write((short)3);
            w.Write((short)ChannelCount);
            w.Write(SampleRate);
            w.Write(SampleRate * ChannelCount * 4);
            w.Write((short)(ChannelCount * 4));
            w.Write((short)32);
            w.Write((short)0);
            w.Write("data"u8);
            w.Write((int)_dataBytes);
            w.Flush();
        }
    }
}
