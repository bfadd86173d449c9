using System;

namespace CyveNix {
    /// <summary>
    /// Simple utility class to keep track of an average value, where the value changes
    /// over time.  For example:
    ///
    /// MovingAverage ma = new MovingAverage(5);
    /// ma.Next(2);
    /// ma.Next(4);
    /// float avg1 = ma.Next(6); // avg1 will be 4 (2 + 4 + 6) / 3
    /// float avg2 = ma.Next(8); // avg2 will be 5 (2 + 4 + 6 + 8) / 4
    /// 
    /// NOTE
    /// in the above example,  the MovingAverage is configured to return an average of up to 5 values.
    /// Since only 4 values are provided, the average is calculated from the samples received to date.
    /// To get the average of 5 samples you would have to call .Next 4 more times.  When the 5th
    /// sample is provided the average will be returned based on all 5 samples.  When the 6th and
    /// successive sample is augmented, the average will be based on the prior 5 samples.
    /// </summary>
    public class MovingAverage {
        /// <summary>
        /// MovingAverage constructor
        /// </summary>
        /// <param name="samples">The maximum number of samples to average</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
                                                         "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        public MovingAverage(int samples) {
            // A window of zero would divide by zero in Next and leave no slot to store a sample,
            // so it is rejected before any field is set.
            if (samples < 1) throw new ArgumentException("samples must be 1 or more", "samples");
            _maxSamples = samples;
            // The buffer is sized once here; Reset clears only the counters, and stale slots are
            // never read before they are overwritten.
            _sampleArray = new float[_maxSamples];
            // Puts the counters into the same state Reset gives, so a fresh object and a reset
            // object behave alike.
            Reset();
        }

        /// <summary>
        /// Resets the internal state of the moving average.  Sets the values back to "zero"
        /// as if the moving average object has just been constructed.
        /// </summary>
        public void Reset() {
            // The running sum is kept in step with the buffer contents, so it must go back to zero
            // whenever the sample count does.
            _sum = 0;
            _samplesProvided = 0;
            _insertionPoint = 0;
        }

        /// <summary>
        /// Provides the next sample and returns the average of the samples currently in the window.
        /// Returns zero if the calculation fails.
        /// </summary>
        /// <param name="sample">The new sample value</param>
        /// <returns>The current average</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization",
                                                         "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design",
                                                         "CA1031:DoNotCatchGeneralExceptionTypes")]
        public float Next(float sample) {
            // Stays zero if anything below throws, so a failed call returns 0 instead of
            // propagating.
            float rslt = 0;
            try {
                // Add the sample to the total sum
                _sum += sample;

                // Figure out the number of samples we have
                if (_samplesProvided < _maxSamples) {
                    // Currently we don't have a full window of samples
                    // so we need to keep track of how many samples we have
                    _samplesProvided++;
                } else {
                    // We have a full window
                    // so we need to remove the oldest sample before we add the new one at the next address
                    _sum -= _sampleArray[_insertionPoint];
                }

                // Store the new sample in the insertion point
                _sampleArray[_insertionPoint] = sample;

                // increment the insertion point
                _insertionPoint++;
                // The insertion point always marks the oldest sample once the window is full. With
                // a window of 3 and samples 2, 4, 6, 8, the 8 overwrites the 2, the sum goes 12 +
                // 8 - 2 = 18, and the average is 6.
                if (_insertionPoint >= _maxSamples) _insertionPoint = 0; // wrap around!

                // Dividing by the count received so far gives partial averages before the window
                // fills. The count is at least 1 here, because it was raised above.
                rslt = _sum / _samplesProvided;
            } catch (Exception ex) {
                // The error is logged and swallowed, so callers only see a 0 average.
                ElvaTor.DiagHelper.LogException(ElvaTor.DiagSeverity.Error, "MovingAverage.Next failed", ex);
                rslt = 0;
            }

            return rslt;
        }

        #region private field(s)

        private float[] _sampleArray;
        private float _sum;
        private int _samplesProvided;
        private int _maxSamples;
        private int _insertionPoint;

        #endregion private field(s)
    }
}
