namespace RENDARIO.Applications.AIA.AutoFocus.MathUtils
{
    /// <summary>
    /// Represents a curve fitted through a set of points.
    /// </summary>
    public interface ICurveFit
    {
        /// <summary>
        /// Adds a point that the curve shall be fitted through.
        /// </summary>
        void Add(double x, double y);

        /// <summary>
        /// Value of the fitted curve at x.
        /// </summary>
        double Fit(double x);
    }
}
