using System;
using System.Collections.Generic;

namespace RENDARIO.Applications.AIA.AutoFocus.MathUtils
{
    /// <summary>
    /// Least-squares fit of a polynomial of a given order through the added points.
    /// </summary>
    public class LeastSquaresFit : ICurveFit
    {
        private int _order;
        private List<double> _x = new List<double>();
        private List<double> _y = new List<double>();

        /// <summary>
        /// The fit is solved on t = (x - _shift) / _scale, which lies in -1..1, so that x values
        /// close together and far from zero (working distances) keep their precision. The
        /// coefficients are of t, lowest power first, and are null until the next Fit.
        /// </summary>
        private double _shift;
        private double _scale;
        private double[] _coefficients;

        /// <summary>
        /// Constructs a LeastSquaresFit.
        /// </summary>
        /// <param name="order">Order of the polynomial (e.g. 0=constant, 1=linear, 2=square, ...)</param>
        public LeastSquaresFit(int order)
        {
            _order = order;
        }

        /// <summary>
        /// Adds a point to fit through.
        /// </summary>
        public void Add(double x, double y)
        {
            _x.Add(x);
            _y.Add(y);
            _coefficients = null;
        }

        /// <summary>
        /// Value of the fitted polynomial at x. Throws InvalidOperationException when the points
        /// do not determine the polynomial (fewer distinct x than order + 1).
        /// </summary>
        public double Fit(double x)
        {
            if (_coefficients == null)
            {
                Solve();
            }
            double t = (x - _shift) / _scale;
            double y = 0;
            for (int i = _order; i >= 0; i--)
            {
                y = y * t + _coefficients[i];
            }
            return y;
        }

        /// <summary>
        /// Solves the normal equations by Gaussian elimination with partial pivoting.
        /// </summary>
        private void Solve()
        {
            int n = _order + 1;
            double min = double.MaxValue;
            double max = double.MinValue;
            foreach (double x in _x)
            {
                min = Math.Min(min, x);
                max = Math.Max(max, x);
            }
            _shift = (min + max) / 2;
            _scale = max > min ? (max - min) / 2 : 1;

            // Row i of the augmented matrix: sum of t^(i+j) for column j < n, sum of y t^i in column n.
            double[,] a = new double[n, n + 1];
            for (int p = 0; p < _x.Count; p++)
            {
                double t = (_x[p] - _shift) / _scale;
                double[] powers = new double[2 * n - 1];
                powers[0] = 1;
                for (int k = 1; k < powers.Length; k++)
                {
                    powers[k] = powers[k - 1] * t;
                }
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < n; j++)
                    {
                        a[i, j] += powers[i + j];
                    }
                    a[i, n] += _y[p] * powers[i];
                }
            }

            // A pivot this small relative to the point count means a singular system.
            double tolerance = 1E-12 * Math.Max(1, _x.Count);
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < n; row++)
                {
                    if (Math.Abs(a[row, col]) > Math.Abs(a[pivot, col]))
                    {
                        pivot = row;
                    }
                }
                if (Math.Abs(a[pivot, col]) <= tolerance)
                {
                    throw new InvalidOperationException(string.Format("Cannot fit a polynomial of order {0} to {1} points", _order, _x.Count));
                }
                for (int k = 0; k <= n; k++)
                {
                    double swap = a[col, k];
                    a[col, k] = a[pivot, k];
                    a[pivot, k] = swap;
                }
                for (int row = col + 1; row < n; row++)
                {
                    double factor = a[row, col] / a[col, col];
                    for (int k = col; k <= n; k++)
                    {
                        a[row, k] -= factor * a[col, k];
                    }
                }
            }

            double[] coefficients = new double[n];
            for (int i = n - 1; i >= 0; i--)
            {
                double sum = a[i, n];
                for (int j = i + 1; j < n; j++)
                {
                    sum -= a[i, j] * coefficients[j];
                }
                coefficients[i] = sum / a[i, i];
            }
            _coefficients = coefficients;
        }
    }
}
