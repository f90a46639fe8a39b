using System;

namespace Eltador.VideoRecording
{
    /// <summary>
    /// Video path keyframe entered event args
    /// </summary>
    public class VideoPathKeyframeEnteredEventArgs : EventArgs
    {
        public int EnteredIndex { get; }

        /// <summary>
        /// Index of the keyframe that was entered. No range check happens here.
        /// </summary>
        public VideoPathKeyframeEnteredEventArgs(int index)
        {
            EnteredIndex = index;
        }
    }
}
