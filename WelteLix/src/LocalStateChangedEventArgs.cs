using System;

namespace WelteLix
{
    /// <summary>
    /// Carries a change of the local task state of one partner (see IZalmeliaControl.LocalStateChanged).
    /// </summary>
    public class LocalStateChangedEventArgs : EventArgs
    {
        private int _partnerId;
        private ZalmeliaLocalState _currentState;
        private ZalmeliaLocalState _previousState;
        private ZalmeliaLocalStateStage _currentStage;

        public LocalStateChangedEventArgs(int partnerId, ZalmeliaLocalState currentState,
            ZalmeliaLocalState previousState, ZalmeliaLocalStateStage currentStage)
        {
            _partnerId = partnerId;
            _currentState = currentState;
            _previousState = previousState;
            _currentStage = currentStage;
        }

        public int PartnerId
        {
            get { return _partnerId; }
        }

        public ZalmeliaLocalState CurrentState
        {
            get { return _currentState; }
        }

        public ZalmeliaLocalState PreviousState
        {
            get { return _previousState; }
        }

        public ZalmeliaLocalStateStage CurrentStage
        {
            get { return _currentStage; }
        }
    }
}
