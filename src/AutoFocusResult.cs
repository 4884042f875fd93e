using System;
using Rendario.Imaging;

namespace RENDARIO.Applications.AIA.AutoFocus
{
    /// <summary>
    /// Encapsulation of result returned from the AutoFocus calculations.
    /// </summary>
    [Serializable]
    public class AutoFocusResult
    {
        /// <summary>
        /// Apart from Score, every value is fixed by the constructor and exposed read-only.
        /// </summary>
        private RawImage _image;
        private double _workingDistance;
        private double _actualSharpness;
        private double _assumedSharpness;
        private bool _success;

        /// <summary>
        /// Constructs an AutoFocusResult for implementing IAutoFocus
        /// </summary>
        /// <param name="successful">Indicates whether AutoFocus was successful or not</param>
        /// <param name="workingDistance">Optimal working distance</param>
        /// <param name="assumedSharpness">Assumed sharpness at optimal working distance</param>
        /// <param name="actualSharpness">Sharpness at optimal working distance</param>
        /// <param name="image">Sharpest image</param>
        public AutoFocusResult(bool successful, double workingDistance, double assumedSharpness, double actualSharpness, RawImage image) : this(successful, workingDistance, assumedSharpness, actualSharpness, image, 1.0)
        { 
        }  

        /// <summary>
        /// Defaults to 1.0, which the shorter constructor also passes, so a result built without a
        /// score reads as full confidence.
        /// </summary>
        private double _score = 1.0;

        /// <summary>
        /// Constructs an AutoFocusResult for implementing IAutoFocus
        /// </summary>
        /// <param name="successful">Indicates whether AutoFocus was successful or not</param>
        /// <param name="workingDistance">Optimal working distance</param>
        /// <param name="assumedSharpness">Assumed sharpness at optimal working distance</param>
        /// <param name="actualSharpness">Sharpness at optimal working distance</param>
        /// <param name="image">Sharpest image</param>
        /// <param name="score">Confidence measure score between zero (low) and one (high)</param>
        public AutoFocusResult(bool successful, double workingDistance, double assumedSharpness, double actualSharpness, RawImage image, double score)
        {
            // Unlike the Score setter, no 0 to 1 range check is made on the score passed here.
            _success = successful;
            _workingDistance = workingDistance;
            _actualSharpness = actualSharpness;
            _assumedSharpness = assumedSharpness;
            _image = image;
            _score = score;
        }

        /// <summary>
        /// Indication of whether the AutoFocus run was successful.
        /// </summary>
        public bool Success { get { return _success; } }

        /// <summary>
        /// Sharpest image found.
        /// </summary>
        public RawImage Image { get { return _image; } }

        /// <summary>
        /// Working Distance of (assumed) sharpest image.
        /// </summary>
        public double WorkingDistance { get { return _workingDistance; } }

        /// <summary>
        /// Actual sharpness of (assumed) sharpest image.
        /// </summary>
        public double ActualSharpness { get { return _actualSharpness; } }

        /// <summary>
        /// Assumed sharpness of (assumed) sharpest image.
        /// </summary>
        public double AssumedSharpness { get { return _assumedSharpness; } }

        /// <summary>
        /// Confidence measure score between zero (low) and one (high)
        /// </summary>
        public double Score
        {
            get { return _score; }
            set
            {
                // Both ends are inclusive. Any other value, NaN included, throws and leaves the
                // previous score in place.
                if ((value >= 0.0) && (value <= 1.0))
                {
                    _score = value;
                }
                else
                {
                    throw new System.ArgumentOutOfRangeException("Score should be a value between 0 and 1");
                }
            }
        }
    
        /// <summary>
        /// Indication of the result status.
        /// </summary>
        public enum ResultDetails
        {
            /// <summary>
            /// Successful.
            /// </summary>
            Ok,

            /// <summary>
            /// Something went wrong.
            /// </summary>
            Error,

            /// <summary>
            /// No info available.
            /// </summary>
            NoDetails,

            /// <summary>
            /// Multiple peaks found.
            /// </summary>
            MultiplePeaks,

            /// <summary>
            /// Didn't find any peak.
            /// </summary>
            NoPeak,

            /// <summary>
            /// Peak is at the end of range.
            /// </summary>
            EndOfRange,
        }

        /// <summary>
        /// Indication of what happened during the AF run (e.g. why did we declare failure).
        /// </summary>
        public ResultDetails Details
        {
            get { return ResultDetails.NoDetails; }
        }
    }
}
