/*
 * Scores focus as the global pixel variance of the noise-filtered image, computed as the mean of
 * squares minus the squared mean from the library's Mean and SumSquares.
 */
namespace RENDARIO.Applications.AIA.AutoFocus.Sharpness
{
    public class Variance : BaseSharpness
    {
        public Variance()
            :base("Variance sharpness")
        {
            PreProcessors.AddFilter(new Filters.NoiseFilter());
        }


        public override double Calculate(Rendario.Imaging.RawImage image)
        {
            Rendario.Imaging.RawImage filteredImage = PreProcessors.ApplyFilter(image);

            // RIPL function
            double mean = Ripl.Statistics.Mean(filteredImage);
            double sumSquares = Ripl.Statistics.SumSquares(filteredImage);
            // Width times height is the pixel count that SumSquares is divided by; for example, a
            // 512 by 442 image has 226304 pixels.
            double totalPixels = filteredImage.Descriptor.Width * filteredImage.Descriptor.Height;
            double variance = sumSquares / totalPixels - mean * mean;

            return variance;
        }
    }
}
