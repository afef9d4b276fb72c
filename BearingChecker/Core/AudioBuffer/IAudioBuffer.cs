/*
 * Contract for a sound output. Float sample arrays come in through AddAudioBuffer, Play, Pause and
 * Stop drive it, and AudioState changes are reported through OnAudioStateChanged.
 */
using System;
using System.Threading.Tasks;

namespace BearingChecker.Core.AudioBuffer
{
    public enum AudioState
    {
        Play,
        Pause,
        Stop
    }

    public delegate void AudioBufferDatatHandler(System.Object sender, AudioBufferDataArgs e);

    public interface IAudioBuffer
    {
        #region Properties
        string ErrorDescription { get; }
        bool IsStarted { get; }
        bool IsReady { get; }
        bool IsPlaying { get; }

        uint ChannelCount { get; }
        double SampleRate { get; }
        #endregion

        #region Methods
        void AddAudioBuffer(float[] audio);
        /// <summary>
        /// BearingCheckerDevice calls Configure with 48000 and 0.5 only while IsReady is false,
        /// then adds resampled Z-axis samples for each sensor frame.
        /// </summary>
        void Configure(uint rate, double duration);

        Task Play();
        void Pause();
        void Stop();
        #endregion

        #region Events
        event AudioBufferDatatHandler OnAudioStateChanged;
        #endregion

        #region Export Events
        void RaiseCurrentAudioStateChanged();
        #endregion
    }
}
