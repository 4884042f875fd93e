using Rendario.Imaging;

namespace RENDARIO.Applications.AIA.AutoFocus.Filters
{
    /// <summary>
    /// Filter implementation for noise reduction.
    /// </summary>
    public class NoiseFilter : BaseFilter
    {
        /// <summary>
        /// Constructs a NoiseFilter
        /// </summary>
        public NoiseFilter() : base("Noise filter (Median3x3 + Gaussian Blur)")
        { }

        /// <summary>
        /// Applies the filter on an image.
        /// </summary>
        /// <param name="image">Input image.</param>
        /// <returns>Output image.</returns>
        public override RawImage ApplyFilter(RawImage image)
        {
            // The steps follow the name given in the constructor: a 3x3 median, then a Gaussian
            // with parameter 3.
            RawImage img = PreProcess(image);
            //nois reduction
            img = Ripl.Filters.Median(img, new System.Drawing.Size(3, 3));

            //Blur
            img = Ripl.Filters.Gauss(img, 3);

            // Return image.
            return img;
        }
    }
}
