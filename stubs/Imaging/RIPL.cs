// Stand-in for RIPL, the image processing part of the imaging library (Rendario.Imaging), which
// can't be had here: the filters, statistics and conversions that the autofocus library calls,
// computed for real on RawImage. See README.md.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Rendario.Imaging
{
    /// <summary>
    /// Image processing functions, grouped as filters, statistics and conversions.
    /// </summary>
    public class RIPL
    {
        private readonly RIPLFilters _filters = new RIPLFilters();
        private readonly RIPLStatistics _statistics = new RIPLStatistics();
        private readonly RIPLConversions _conversions = new RIPLConversions();

        public RIPLFilters Filters { get { return _filters; } }

        public RIPLStatistics Statistics { get { return _statistics; } }

        public RIPLConversions Conversions { get { return _conversions; } }
    }

    /// <summary>
    /// Neighbourhood filters. Pixels outside the image repeat the nearest edge pixel.
    /// </summary>
    public class RIPLFilters
    {
        /// <summary>
        /// Returns a new image, each pixel the median of the window of the given size around it.
        /// </summary>
        public RawImage Median(RawImage image, Size window)
        {
            int width = image.Descriptor.Width;
            int height = image.Descriptor.Height;
            double[] values = image.GetValues();
            double[] result = new double[values.Length];
            double[] neighbours = new double[window.Width * window.Height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int n = 0;
                    for (int dy = 0; dy < window.Height; dy++)
                    {
                        int yy = Clamp(y + dy - window.Height / 2, height);
                        for (int dx = 0; dx < window.Width; dx++)
                        {
                            neighbours[n++] = values[yy * width + Clamp(x + dx - window.Width / 2, width)];
                        }
                    }
                    Array.Sort(neighbours);
                    result[y * width + x] = neighbours[neighbours.Length / 2];
                }
            }
            RawImage filtered = new RawImage(width, height, image.PixelEncoding);
            filtered.SetValues(result);
            return filtered;
        }

        /// <summary>
        /// Blurs the image in place with a Gaussian kernel of kernelSize taps (the binomial
        /// weights, 1 2 1 for 3), along the rows and then the columns. Returns the same image.
        /// </summary>
        public RawImage Gauss(RawImage image, int kernelSize)
        {
            double[] kernel = new double[kernelSize];
            kernel[0] = 1;
            for (int k = 1; k < kernelSize; k++)
            {
                for (int i = k; i > 0; i--)
                {
                    kernel[i] += kernel[i - 1];
                }
            }
            double weightSum = Math.Pow(2, kernelSize - 1);

            int width = image.Descriptor.Width;
            int height = image.Descriptor.Height;
            double[] values = image.GetValues();
            double[] rows = new double[values.Length];
            double[] columns = new double[values.Length];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    double rowSum = 0;
                    for (int i = 0; i < kernelSize; i++)
                    {
                        rowSum += kernel[i] * values[y * width + Clamp(x + i - kernelSize / 2, width)];
                    }
                    rows[y * width + x] = rowSum / weightSum;
                }
            }
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    double columnSum = 0;
                    for (int i = 0; i < kernelSize; i++)
                    {
                        columnSum += kernel[i] * rows[Clamp(y + i - kernelSize / 2, height) * width + x];
                    }
                    columns[y * width + x] = columnSum / weightSum;
                }
            }
            image.SetValues(columns);
            return image;
        }

        private static int Clamp(int index, int count)
        {
            return Math.Max(0, Math.Min(count - 1, index));
        }
    }

    /// <summary>
    /// Image statistics.
    /// </summary>
    public class RIPLStatistics
    {
        /// <summary>
        /// Mean pixel value.
        /// </summary>
        public double Mean(RawImage image)
        {
            double sum = 0;
            foreach (double value in image.GetValues())
            {
                sum += value;
            }
            return sum / (image.Descriptor.Width * image.Descriptor.Height);
        }

        /// <summary>
        /// Sum of the squared pixel values.
        /// </summary>
        public double SumSquares(RawImage image)
        {
            double sum = 0;
            foreach (double value in image.GetValues())
            {
                sum += value * value;
            }
            return sum;
        }

        /// <summary>
        /// Multi-scale sharpness of the pixels inside range: the mean squared gradient (the squared
        /// differences to the right and lower neighbours) of a pyramid level. The range is first
        /// binned by binning x binning; that is level 1, and each of the next levels up to levels
        /// halves the one before. The score is taken at level baseLevel, or summed over baseLevel
        /// to levels when multiRes is set. With alpha set, each level's score is divided by its
        /// squared mean, so that the brightness of the image does not count. The histogram gets
        /// the fraction of the scored gradient magnitudes in each of its bins, which split 0 to the
        /// largest magnitude evenly; histSize is set to the number of bins.
        /// </summary>
        public double PyramidSharpness(RawImage image, int binning, int levels, int baseLevel, bool multiRes, bool alpha,
                                       ref int histSize, ref double[] histogram, Rectangle range)
        {
            int width = range.Width;
            int height = range.Height;
            double[] all = image.GetValues();
            double[] level = new double[width * height];
            for (int y = 0; y < height; y++)
            {
                Array.Copy(all, (range.Y + y) * image.Descriptor.Width + range.X, level, y * width, width);
            }
            level = Bin(level, ref width, ref height, binning);

            histSize = histogram.Length;
            Array.Clear(histogram, 0, histSize);
            List<double> magnitudes = new List<double>();
            double sharpness = 0;
            for (int levelNumber = 1; levelNumber <= levels && width > 1 && height > 1; levelNumber++)
            {
                if (levelNumber == baseLevel || (multiRes && levelNumber > baseLevel))
                {
                    double energy = 0;
                    double mean = 0;
                    int count = (width - 1) * (height - 1);
                    for (int y = 0; y < height - 1; y++)
                    {
                        for (int x = 0; x < width - 1; x++)
                        {
                            double pixel = level[y * width + x];
                            double dx = level[y * width + x + 1] - pixel;
                            double dy = level[(y + 1) * width + x] - pixel;
                            magnitudes.Add(Math.Sqrt(dx * dx + dy * dy));
                            energy += (dx * dx + dy * dy) / count;
                            mean += pixel / count;
                        }
                    }
                    sharpness += alpha ? energy / (mean * mean) : energy;
                }
                level = Bin(level, ref width, ref height, 2);
            }

            double largest = 0;
            foreach (double magnitude in magnitudes)
            {
                largest = Math.Max(largest, magnitude);
            }
            foreach (double magnitude in magnitudes)
            {
                int bin = largest > 0 ? (int)(magnitude / largest * (histSize - 1)) : 0;
                histogram[bin] += 1.0 / magnitudes.Count;
            }
            return sharpness;
        }

        /// <summary>
        /// Averages blocks of factor x factor pixels; a remainder at the right or bottom is dropped.
        /// </summary>
        private static double[] Bin(double[] values, ref int width, ref int height, int factor)
        {
            int binnedWidth = width / factor;
            int binnedHeight = height / factor;
            double[] binned = new double[binnedWidth * binnedHeight];
            for (int y = 0; y < binnedHeight * factor; y++)
            {
                for (int x = 0; x < binnedWidth * factor; x++)
                {
                    binned[(y / factor) * binnedWidth + x / factor] += values[y * width + x] / (factor * factor);
                }
            }
            width = binnedWidth;
            height = binnedHeight;
            return binned;
        }
    }

    /// <summary>
    /// Pixel format conversions.
    /// </summary>
    public class RIPLConversions
    {
        /// <summary>
        /// Returns a new image with the pixel values stored in the given encoding, whose size in
        /// bits must be bitsPerPixel (8 for UInt8, 32 for Single).
        /// </summary>
        public RawImage Recode(RawImage image, int bitsPerPixel, RawImage.Encoding encoding)
        {
            int bits = encoding == RawImage.Encoding.Single ? 32 : 8;
            if (bitsPerPixel != bits)
            {
                throw new ArgumentException(string.Format("{0} pixels have {1} bits, not {2}", encoding, bits, bitsPerPixel));
            }
            RawImage recoded = new RawImage(image.Descriptor.Width, image.Descriptor.Height, encoding);
            recoded.SetValues(image.GetValues());
            return recoded;
        }
    }
}
