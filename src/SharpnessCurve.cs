using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace RENDARIO.Applications.AIA.AutoFocus
{
    /// <summary>
    /// A list of SharpnessPoints used for convinience methods
    /// </summary>
    [Serializable]
    public class SharpnessCurve : IEnumerable
    {
        /// <summary>
        /// These are indices into _points for the lowest and highest sharpness, kept up to date by
        /// Add and SortOnWorkingDistance. They carry no meaning while the curve is empty.
        /// </summary>
        private int _minimumIndex;
        private int _maximumIndex;

        private List<SharpnessPoint> _points = new List<SharpnessPoint>();

        private string _name = string.Empty;

        /// <summary>
        /// Constructs an empty SharpnessCurve
        /// </summary>
        public SharpnessCurve()
        {
            
        }

        /// <summary>
        /// Get and enumerator for iterating the sharpness curve.
        /// </summary>
        /// <returns>Enumerator used for iterating the curve.</returns>
        public IEnumerator GetEnumerator()
        {
            return new SharpnessCurveEnumerator(this);
        }

        /// <summary>
        /// Gets the sharpness point at position idx.
        /// </summary>
        /// <param name="idx">zero-based index</param>
        /// <returns>the sharpness point at position idx</returns>
        public SharpnessPoint this[int idx]
        {
            get
            { 
                return _points[idx]; 
            }
        }

        /// <summary>
        /// Gets the number of sharpness points thas has been added to the sharpness curve.
        /// </summary>
        public int Count { get { return _points.Count; } }

        /// <summary>
        /// Gets and sets the name of the sharpness curve.
        /// </summary>
        public string Name { get { return _name; } set { _name = value; } }

        /// <summary>
        /// Adds a sharpnesspoints to the sharpness curve.
        /// </summary>
        /// <param name="sharpnessPoint"></param>
        public void Add(SharpnessPoint sharpnessPoint)
        {
            _points.Add(sharpnessPoint);

            // Empty list
            if (Count == 1)
            {
                _minimumIndex = 0;
                _maximumIndex = 0;
                return;
            }
            
            // The comparisons are strict, so on a tie the earlier point keeps the minimum or
            // maximum index.
            if (sharpnessPoint.Sharpness < this[_minimumIndex].Sharpness)
            {
                _minimumIndex = _points.Count - 1;
            }

            if (sharpnessPoint.Sharpness > this[_maximumIndex].Sharpness)
            {
                _maximumIndex = _points.Count - 1;
            }

        }

        /// <summary>
        /// Gets the minimum sharpness in the sharpness curve.
        /// </summary>
        public SharpnessPoint Minimum
        {
            get
            {
                if (Count == 0)
                {
                    // An empty curve yields a default point with working distance 0 and sharpness
                    // 0 rather than throwing.
                    return new SharpnessPoint();
                }
                return this[_minimumIndex];
            }
        }

        /// <summary>
        /// Gets the maximum sharpness in the sharpness curve.
        /// </summary>
        public SharpnessPoint Maximum
        {
            get
            {
                if (Count == 0)
                {
                    return new SharpnessPoint();
                }
                return this[_maximumIndex];
            }
        }


        /// <summary>
        /// Adds a sharpness point defined by working distance and sharpness.
        /// </summary>
        /// <param name="workingDistance">Working distance used when calculating the sharpness.</param>
        /// <param name="sharpness">The calculated sharpness.</param>
        public void Add(double workingDistance, double sharpness)
        {
            SharpnessPoint sp = new SharpnessPoint(workingDistance, sharpness);
            Add(sp);
        }

        /// <summary>
        /// Clears the sharpness curve of sharpness points.
        /// </summary>
        public void Clear()
        {
            _points.Clear();
        }

        /// <summary>
        /// Clone the sharpness curve to a deep copy.
        /// </summary>
        /// <returns>Deep copy of current sharpness curve.</returns>
        public SharpnessCurve Clone()
        {
            SharpnessCurve curve = new SharpnessCurve();
            curve.Name = Name;

            // Points are re-added one by one, so the copy rebuilds its own minimum and maximum
            // indices. SharpnessPoint is a struct, so the copies are independent.
            foreach (SharpnessPoint point in ToArray())
            {
                curve.Add(point);
            }
            
            return curve;
        }

        /// <summary>
        /// Returns array of all sharpness points contained in the sharpness curve.
        /// </summary>
        /// <returns>Array of sharpness points.</returns>
        public SharpnessPoint[] ToArray()
        {
            return _points.ToArray();
        }

        /// <summary>
        /// Gets the index of the maximum sharpness point in the sharpness curve.
        /// </summary>
        /// <returns>the index of the maximum sharpness point in the sharpness curve.</returns>
        public int GetIndexOfMaximum()
        {
            return _maximumIndex;
        }

        /// <summary>
        /// Gets the index of the minimum sharpness point in the sharpness curve.
        /// </summary>
        /// <returns>the index of the minimum sharpness point in the sharpness curve.</returns>
        public int GetIndexOfMinimum()
        {
            return _minimumIndex;
        }

        /// <summary>
        /// Locates the points with minimum and maximum working distance in the sharpness curve.
        /// </summary>
        /// <param name="minWD">The point with the minimum working distance. Valid on output.</param>
        /// <param name="maxWD">The point with the maximum working distance. Valid on output.</param>
        public void GetWorkingDistanceRange(out SharpnessPoint minWD, out SharpnessPoint maxWD)
        {
            // An empty curve throws rather than returning default points.
            if (_points.Count == 0)
                throw new NullReferenceException("No points in the collection");

            maxWD = _points[0];
            minWD = _points[0];

            for (int i = 1; i < _points.Count; i++)
            {
                SharpnessPoint spCurrent = _points[i];
                if (spCurrent.WorkingDistance < minWD.WorkingDistance)
                {
                    minWD = spCurrent;
                }
                if (spCurrent.WorkingDistance > maxWD.WorkingDistance)
                {
                    maxWD = spCurrent;
                }
            }
        }

        /// <summary>
        /// Locates points where the sharpness curve crosses a specified sharpness value.
        /// </summary>
        /// <param name="sharpness">Specified sharpness value.</param>
        /// <returns>Array of sharpness points that crosses the specified sharpness value.</returns>
        public SharpnessPoint[] FindWorkingDistance(double sharpness)
        {
            // This sorts in place, so index positions obtained before the call no longer refer to
            // the same points.
            SortOnWorkingDistance();

            List<SharpnessPoint> wdList = new List<SharpnessPoint>();

            // Require at least two points
            if (this._points.Count > 1)
            {
                for (int i = 0; i < this._points.Count - 1; i ++)
                {
                    SharpnessPoint sp1 = this[i];
                    SharpnessPoint sp2 = this[i + 1];
                    // A crossing is counted where consecutive points straddle the level. A point
                    // exactly at the level counts once, as the end of the segment that reaches it.
                    if (((sp1.Sharpness < sharpness) && (sp2.Sharpness >= sharpness)) ||
                        ((sp1.Sharpness > sharpness) && (sp2.Sharpness <= sharpness)))
                    {
                        SharpnessPoint wd = InterpolateWorkingDistance(sp1, sp2, sharpness);
                        wdList.Add(wd);
                    }
                }     
            }

            return wdList.ToArray();
        }

        private SharpnessPoint InterpolateWorkingDistance(SharpnessPoint fp1, SharpnessPoint fp2, double sharpness)
        {
            double workingDistance = 0;
            // This guards the slope division against a zero sharpness difference.
            if (fp1.Sharpness == fp2.Sharpness)
            {
                workingDistance = fp1.WorkingDistance;
            }
            else
            {
                // Slope 
                double a = (fp2.WorkingDistance - fp1.WorkingDistance) / (fp2.Sharpness - fp1.Sharpness);

                // y = y0 + (x-x0) * m
                workingDistance = fp1.WorkingDistance + (sharpness - fp1.Sharpness) * a;
            }
            return new SharpnessPoint(workingDistance, sharpness);
        }

        /// <summary>
        /// Sort the sharpness curve according to working distance.
        /// </summary>
        public void SortOnWorkingDistance()
        { 
            // List.Sort is not stable, so points with equal working distance may change order.
            _points.Sort(CompareWD);

            // Keep the minimum and maximum indices pointing at the right points
            for (int i = 0; i < _points.Count; i++)
            {
                // Indices are recomputed after sorting. Ties resolve to the lowest position.
                if (i == 0 || _points[i].Sharpness < _points[_minimumIndex].Sharpness)
                    _minimumIndex = i;
                if (i == 0 || _points[i].Sharpness > _points[_maximumIndex].Sharpness)
                    _maximumIndex = i;
            }
        }

        /// <summary>
        /// Normalize sharpness values in the range from zero to one.
        /// </summary>
        /// <returns>Normalized sharpness curve.</returns>
        public SharpnessCurve NormalizeSharpness()
        {
            SharpnessCurve normCurve = new SharpnessCurve();
            normCurve.Name = Name + "_normalized";
            if (Count > 0)
            {
                double max = Maximum.Sharpness;
                double min = Minimum.Sharpness;
                double range = max - min;
                double rangeInv = 0;
                // A flat curve leaves rangeInv at 0, so every normalized value becomes 0 instead
                // of dividing by zero.
                if (range > 0)
                {
                    rangeInv = 1 / range;
                }
                for (int i = 0; i < Count; i++)
                {
                    SharpnessPoint orgPt = this[i];
                    // For example, with a minimum of 2 and a maximum of 6, a sharpness of 5
                    // becomes (5 - 2) / 4 = 0.75.
                    double normSharpness = (orgPt.Sharpness - min) * rangeInv; 
                    normCurve.Add(this[i].WorkingDistance, normSharpness);
                }
            }
            return normCurve;
        }

        /// <summary>
        /// Writes a SharpnessCurve to a text file
        /// </summary>
        /// <param name="fileName">Name of the file to save to</param>
        public void Save(string fileName)
        {
            try
            {
                // This overwrites any existing file and writes one point per line in the
                // "wd,sharpness" form of SharpnessPoint.ToString.
                using (StreamWriter tw = new StreamWriter(fileName, false))
                {
                    foreach (SharpnessPoint sp in _points)
                    {
                        string spString = sp.ToString();
                        tw.WriteLine(spString);
                    }
                }
            }
            catch (Exception exp)
            {
                throw new IOException("Error saving list of sharpness points", exp);
            }
        }

        /// <summary>
        /// Reads a SharpnessCurve from a text file
        /// </summary>
        /// <param name="fileName">Name of the file to load from</param>
        /// <returns>SharpnessCurve with the data in it</returns>
        public static SharpnessCurve Load(string fileName)
        {
            try
            {
                SharpnessCurve sharpnessCurve = new SharpnessCurve();
                using (StreamReader tr = new StreamReader(fileName))
                {
                    string pointString = tr.ReadLine();
                    // A single unparsable line aborts the whole load, and the error is wrapped as an
                    // IOException.
                    while (pointString != null)
                    {
                        SharpnessPoint sp = SharpnessPoint.Parse(pointString);
                        sharpnessCurve.Add(sp);
                        pointString = tr.ReadLine();
                    }
                }

                // The name is not stored in the file; it comes from the file name without its
                // extension.
                sharpnessCurve.Name = System.IO.Path.GetFileNameWithoutExtension(fileName);
                return sharpnessCurve;
            }
            catch (Exception exp)
            {
                throw new IOException("Error loading list of sharpness points", exp);
            }
        }

        private static int CompareWD(SharpnessPoint fpX, SharpnessPoint fpY)
        {
            double diff = fpX.WorkingDistance - fpY.WorkingDistance;
            // The ordering is ascending by working distance. Only exact equality counts as a tie.
            if (diff == 0)
                return 0;

            if (diff > 0)
                return 1;

            return -1;
        }

        private class WDComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                SharpnessPoint fpX = (SharpnessPoint)x;
                SharpnessPoint fpY = (SharpnessPoint)y;

                double diff = fpX.WorkingDistance - fpY.WorkingDistance;
                if (diff == 0)
                    return 0;

                if (diff > 0)
                    return 1;

                return -1;
            }
        }
    }
}
