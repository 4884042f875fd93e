using System;
using System.Collections;

namespace RENDARIO.Applications.AIA.AutoFocus
{
    /// <summary>
    /// Enumerator for iteration over a sharpness curve.
    /// </summary>
    public class SharpnessCurveEnumerator : IEnumerator
    {
        private SharpnessCurve _sharpnessCurve;

        /// <summary>
        /// The index starts at -1, before the first point, so MoveNext must be called before
        /// Current.
        /// </summary>
        private int _currentIndex = -1;

        /// <summary>
        /// Constructs a SharpnessCurveEnumerator for iteration over a sharpness curve
        /// </summary>
        /// <param name="sharpnessCurve">Sharpness curve on which this enumerator shall be enumerating.</param>
        public SharpnessCurveEnumerator(SharpnessCurve sharpnessCurve)
        {
            _sharpnessCurve = sharpnessCurve;
        }

        /// <summary>
        /// Reset the current index to the first item.
        /// </summary>
        public void Reset()
        {
            _currentIndex = -1;
        }

        /// <summary>
        /// Goto next index if enumerator is not already at end.
        /// </summary>
        /// <returns>True on success</returns>
        public bool MoveNext()
        {
            // The index keeps advancing after the end. Each call past the end returns false.
            _currentIndex++;
            if (_currentIndex >= _sharpnessCurve.Count)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Current sharpness point pointed out by enumerator.
        /// </summary>
        public object Current
        {
            get
            {
                // Reading Current before the first MoveNext or after the end throws, as
                // IEnumerator requires.
                if (_currentIndex < 0 || _currentIndex >= _sharpnessCurve.Count)
                {
                    throw new InvalidOperationException();
                }
                return _sharpnessCurve[_currentIndex];
            }
        }
    }
}
