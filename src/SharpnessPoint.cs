using System;
using System.Globalization;

namespace RENDARIO.Applications.AIA.AutoFocus
{
    /// <summary>
    /// Encapsulates the relationship between sharpness and working distance for a given image
    /// </summary>
    [Serializable]
    public struct SharpnessPoint
    {
        private const char Separator = ',';
        private double _workingDistance;
        private double _sharpness;

        /// <summary>
        /// The working distance measured in meters
        /// </summary>
        public double WorkingDistance { get { return _workingDistance; } set { _workingDistance = value; } }

        /// <summary>
        /// The calculated sharpness
        /// </summary>
        public double Sharpness { get { return _sharpness; } set { _sharpness = value; } }

        /// <summary>
        /// Constructs a SharpnessPoint
        /// </summary>
        /// <param name="workingDistance">The working distance</param>
        /// <param name="sharpness">The sharpness</param>
        public SharpnessPoint(double workingDistance, double sharpness)
        {
            _workingDistance = workingDistance;
            _sharpness = sharpness;
        }

        /// <summary>
        /// Converys info about the sharpness point to a string.
        /// </summary>
        /// <returns>string representing the sharpness point.</returns>
        public override string ToString()
        {
            // en-US keeps '.' as the decimal mark, so it cannot clash with the ',' separator
            // between the two values.
            return _workingDistance.ToString(SharpnessPointFormatter) + SharpnessPoint.Separator + _sharpness.ToString(SharpnessPointFormatter);
        }

        /// <summary>
        /// Parses a string and makes a sharpness point valid on output.
        /// </summary>
        /// <param name="sharpnessPointStr">String to parse.</param>
        /// <returns>Sharpness point found in string.</returns>
        public static SharpnessPoint Parse(string sharpnessPointStr)
        {
            double working_distance = 0;
            double sharpness = 0;
            SharpnessPoint fp;

            // The split is limited to two parts. Any extra comma stays in the second part, which
            // then fails to parse and raises FormatException.
            string[] points = sharpnessPointStr.Split(new char[] { Separator }, 2);

            if (points.Length == 2)
            {
                try 
                {
                    working_distance = double.Parse(points[0], SharpnessPointFormatter);
                    sharpness = double.Parse(points[1], SharpnessPointFormatter);
                    fp = new SharpnessPoint(working_distance, sharpness);
                }
                catch (Exception exp)
                {
                    throw new FormatException("supplied string has not right sharpness point string format", exp);
                }
            }
            else
            {
                throw new FormatException("supplied string has not right sharpness point string format");
            }

            return fp;
        }

        /// <summary>
        /// Gets the formatter used for serializing the Sharpness data.
        /// </summary>
        public static IFormatProvider SharpnessPointFormatter { get { return new CultureInfo("en-US"); } }
    }
}
