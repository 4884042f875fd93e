/*
 * Scores focus as the noise-filtered image's variance divided by its squared mean. Scaling every
 * pixel by the same factor leaves the score unchanged, so an overall change in brightness does not
 * alter it.
 */
namespace RENDARIO.Applications.AIA.AutoFocus.Sharpness
{
    public class VarianceScaledByAvg2 : BaseSharpness
    {
        public VarianceScaledByAvg2()
            :base("Variance / Avg^2")
        {
            PreProcessors.AddFilter(new Filters.NoiseFilter());
        }


        public override double Calculate(Rendario.Imaging.RawImage image)
        {
            Rendario.Imaging.RawImage filteredImage = PreProcessors.ApplyFilter(image);

            // RIPL function
            double mean = Ripl.Statistics.Mean(filteredImage);
            double sumSquares = Ripl.Statistics.SumSquares(filteredImage);
            double totalPixels = filteredImage.Descriptor.Width * filteredImage.Descriptor.Height;
            // For example, mean 10 and mean of squares 104 give variance 4 and a score of 0.04. A
            // zero mean yields a non-finite double rather than an exception.
            double variance = (sumSquares / totalPixels - mean * mean) / (mean*mean);


            return variance;
        }
    }
}
