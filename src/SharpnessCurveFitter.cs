using System;
using RENDARIO.Applications.AIA.AutoFocus.MathUtils;

namespace RENDARIO.Applications.AIA.AutoFocus
{
    /// <summary>
    /// Curve fitter for fitting a polynomial to a sharpness curve.
    /// </summary>
    public class SharpnessCurveFitter
    {
        private SharpnessCurve _orginalCurve;
        /// <summary>
        /// The default of 1 produces about as many fitted points as original points in the window.
        /// </summary>
        private int _resolutionUpscale = 1;
        
        /// <summary>
        /// Constructs a SharpnessCurveFitter.
        /// </summary>
        /// <param name="sourceCurve">Sharpness curve to be fitted according to LS fit.</param>
        public SharpnessCurveFitter(SharpnessCurve sourceCurve)
        {
            _orginalCurve = sourceCurve;
        }

        /// <summary>
        /// The original sharpness curve.
        /// </summary>
        public SharpnessCurve OriginalCurve { get { return _orginalCurve; } }

        /// <summary>
        /// The resolution that each fitted pixel shall represent in the orginal image.
        /// </summary>
        public int ResolutionUpscaler { get { return _resolutionUpscale; }
            set
            {
                // Values below 1 are rejected.
                if (value < 1) throw new ArgumentOutOfRangeException("ResolutionUpscaler must be 1 or bigger");
                _resolutionUpscale = value;
            }
        }


        /// <summary>
        /// Performs a LS fit on the sharpness curve.
        /// </summary>
        /// <param name="order"> the order of the polynomial (e.g. 0=constant, 1=linear, 2=square, ...)</param>
        /// <param name="center">Center (index) around witch the LS fit shall be performed</param>
        /// <param name="pointRange">Amount of points (index) included in the LS fit.</param>
        /// <returns>Fitted sharpness curve.</returns>
        public SharpnessCurve PolynomialFit(int order, int center, int pointRange)
        {
            // For example, center 5 with range 4 gives indices 3 to 7, clipped to the curve
            // bounds. Integer division makes ranges 4 and 5 give the same window.
            int iStart = Math.Max(0, center - pointRange / 2);
            int iStop = Math.Min(OriginalCurve.Count - 1, center + pointRange / 2);

            int currentCount = iStop - iStart + 1; 

            // A polynomial of this order needs order + 1 points.
            if (currentCount < order + 1)
            {
                throw new ArgumentOutOfRangeException(string.Format("Cannot apply a {0} order fit to {1} points", order.ToString(), currentCount));
            }

            SharpnessCurve fitCurve = new SharpnessCurve();
            fitCurve.Name = OriginalCurve.Name + "_fit";

            // Perform the fit
            ICurveFit curveFitter = new LeastSquaresFit(order);
            // The fit uses the original points within the window only.
            for (int i = iStart; i <= iStop; i++)
            {
                SharpnessPoint spOrg = OriginalCurve[i];
                curveFitter.Add(spOrg.WorkingDistance, spOrg.Sharpness);
            }

            // Calculate the new resolution
            int newSteps = ((iStop - iStart) * ResolutionUpscaler) + 1; 

            // Generate the curve
            double startWD = OriginalCurve[iStart].WorkingDistance;
            double stopWD = OriginalCurve[iStop].WorkingDistance;

            // For example, indices 3 to 7 with an upscaler of 4 give 17 samples spaced (stopWD -
            // startWD) / 16 apart, so the last sample lands at stopWD. A one-point window gives
            // one sample at its WD.
            double step = newSteps > 1 ? (stopWD - startWD) / (newSteps - 1) : 0;
            
            for (int i = 0; i < newSteps; i++)
            {
                double calcWD = startWD + i * step;
                double calcSharpness = curveFitter.Fit(calcWD);
                fitCurve.Add(calcWD, calcSharpness);
            }

            return fitCurve;
        }
    }
}
