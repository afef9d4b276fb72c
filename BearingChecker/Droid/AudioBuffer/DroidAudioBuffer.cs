/*
 * Streams mono float PCM audio to an Android AudioTrack. Producers call AddAudioBuffer. Configure
 * must create the track before Play starts it and awaits a loop that drains the queue one buffer
 * at a time. Pause and Stop halt the track and drop pending buffers. Playback changes are reported
 * through OnAudioStateChanged.
 */
using Android.Media;
using Android.OS;
using BearingChecker.Core.AudioBuffer;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BearingChecker.Droid.AudioBuffer
{
    /// <summary>
    /// Keeps at most three pending buffers and writes them to a mono float AudioTrack in
    /// streaming mode while playback runs.
    /// </summary>
    public class DroidAudioBuffer : IAudioBuffer
    {
        /// <summary>
        /// Null until Configure succeeds on API 21 or later, so every property that reads the track
        /// checks for null first.
        /// </summary>
        private AudioTrack _track;
        /// <summary>
        /// Pending sample blocks in arrival order, filled by AddAudioBuffer and drained by
        /// Schedule.
        /// </summary>
        private Queue<float[]> _queueBuffer;
        /// <summary>
        /// Replaced on each Play and cancelled by Stop.
        /// </summary>
        private CancellationTokenSource _cancelTokenSrc;

        public DroidAudioBuffer()
        {
            _queueBuffer = new Queue<float[]>();
        }

        public event AudioBufferDatatHandler OnAudioStateChanged;

        public string ErrorDescription => "";

        public bool IsStarted => false;

        public bool IsReady => _track != null && _track.State == AudioTrackState.Initialized;

        public bool IsPlaying => _track != null && _track.PlayState == PlayState.Playing;

        public uint ChannelCount => _track != null ? (uint)_track.ChannelCount : 0;

        public double SampleRate => _track != null ? _track.SampleRate : 0.0;

        public bool IsFull => _queueBuffer.Count == 3;

        /// <summary>
        /// When full, the oldest buffer is dropped so the newest audio wins: with A, B and C
        /// queued, adding D leaves B, C and D.
        /// </summary>
        public void AddAudioBuffer(float[] audio)
        {
            if(IsFull)
                _queueBuffer.Dequeue();

            _queueBuffer.Enqueue(audio);
        }

        /// <summary>
        /// Runs until the track leaves the Playing state. A null entry is dequeued and discarded
        /// without a write. An empty queue is polled again every 100 ms.
        /// </summary>
        private async Task Schedule()
        {
            while (IsPlaying)
            {
                if (_queueBuffer.Count > 0)
                {
                    var buffer = _queueBuffer.Dequeue();
                    if (buffer != null)
                    {
                        // If Stop has already cancelled the token, the delegate never starts and
                        // the awaited task ends cancelled instead of writing.
                        await Task.Run(async () =>
                       {
                            // Blocking mode returns only once the whole buffer is written, so Play
                            // is raised once per written buffer.
                            await _track.WriteAsync(buffer, 0, buffer.Length, WriteMode.Blocking);
                            RaiseOnAudioStateChanged(AudioState.Play);
                       }, _cancelTokenSrc.Token);
                    }
                }
                else
                {
                    await Task.Delay(100);
                }
            }
        }

        public void Configure(uint rate, double duration)
        {
            // Float PCM output needs API 21 or later; on older systems no track is created and
            // Play reports Stop.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                // The smallest buffer size in bytes that the platform accepts for this rate, mono
                // and float format; it is used directly as the track's buffer size.
                var minBufferSize = AudioTrack.GetMinBufferSize((int)rate, ChannelOut.Mono, Encoding.PcmFloat);
                // The buffers hold one channel of samples at the given rate, for example 24000
                // samples of 48000 Hz for 0.5 s.
                _track = new AudioTrack(Android.Media.Stream.Music, (int)rate, ChannelOut.Mono, Encoding.PcmFloat, minBufferSize, AudioTrackMode.Stream);

                _track.SetVolume(AudioTrack.MaxVolume);
            }
        }

        /// <summary>
        /// Without an initialized track, Play only raises Stop. Otherwise the returned task
        /// completes when Schedule sees playback end, for example after Pause or Stop.
        /// </summary>
        public async Task Play()
        {
            if (!IsReady)
            {
                RaiseOnAudioStateChanged(AudioState.Stop);
                return;
            }

            if (_track != null)
            {
                _cancelTokenSrc = new CancellationTokenSource();
                _track.Play();

                await Schedule();
            }
        }

        /// <summary>
        /// Does nothing unless the track is playing. Queued buffers are discarded, so later
        /// playback starts from whatever is added next.
        /// </summary>
        public void Pause()
        {
            if (IsPlaying && _track != null)
            {
                _track.Pause();
                _queueBuffer.Clear();

                RaiseOnAudioStateChanged(AudioState.Pause);
            }
        }

        public void Stop()
        {
            if(IsPlaying && _track != null)
            {
                _track.Stop();
                // Flushing after the stop discards samples the track had accepted but not yet
                // played.
                _track.Flush();
                _queueBuffer.Clear();
                _cancelTokenSrc?.Cancel();

                RaiseOnAudioStateChanged(AudioState.Stop);
            }
        }

        /// <summary>
        /// Reports the current state on demand; anything but playing, a pause included, is sent as
        /// Stop.
        /// </summary>
        public void RaiseCurrentAudioStateChanged()
        {
            if(OnAudioStateChanged != null)
            {
                var state = IsPlaying ? AudioState.Play : AudioState.Stop;
                OnAudioStateChanged.Invoke(this, new AudioBufferDataArgs(state));
            }
        }

        private void RaiseOnAudioStateChanged(AudioState pState)
        {
            OnAudioStateChanged?.Invoke(this, new AudioBufferDataArgs(pState));
        }
    }
}
