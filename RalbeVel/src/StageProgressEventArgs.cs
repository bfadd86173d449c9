using System;
using WelteLix;

namespace RalbeVel
{
    /// <summary>
    /// Event arguments for a task moving to a new stage
    /// </summary>
    public class StageProgressEventArgs : EventArgs
    {
        private ZalmeliaLocalStateStage _stage;

        public StageProgressEventArgs(ZalmeliaLocalStateStage stage)
        {
            _stage = stage;
        }

        public ZalmeliaLocalStateStage Stage
        {
            get { return _stage; }
        }
    }
}
