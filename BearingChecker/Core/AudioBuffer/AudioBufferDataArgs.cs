/*
 * Event arguments that carry one AudioState value, fixed at construction and read back through
 * State.
 */
using System;

namespace BearingChecker.Core.AudioBuffer
{
    public class AudioBufferDataArgs : EventArgs
    {
        private readonly AudioState _state;

        public AudioBufferDataArgs(AudioState pState)
        {
            _state = pState;
        }

        public AudioState State { get { return _state; } }
    }
}
