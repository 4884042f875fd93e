/*
 * Checks the sharpness criteria and the noise filter on a focused specimen image. Every criterion
 * must score the image above a blurred copy, and the filter must equal a median pass followed by a
 * Gauss pass. Local variance must equal the mean variance of 10 x 10 tiles of the filtered image.
 * The file also checks the factory's list of criteria and lookup by name, while Pixels and
 * MeanTileVariance recompute results straight from the pixel data.
 */
using System;
using System.Drawing;
using System.Linq;
using Rendario.Imaging;
using RENDARIO.Applications.AIA.AutoFocus.Filters;
using RENDARIO.Applications.AIA.AutoFocus.Sharpness;
using Xunit;

namespace RENDARIO.Applications.AIA.AutoFocus.Tests
{
    public class SharpnessTests
    {
        [Theory]
        [InlineData("Variance")]
        [InlineData("VarianceScaledByAvg2")]
        [InlineData("LocalVarianceSharpness")]
        [InlineData("PyramidSharpness")]
        public void CriterionScoresAFinePatternAboveABlurredCopy(string className)
        {
            ISharpness criterion = SharpnessFactory.Create(className);
            RawImage image = Specimen.FocusedImage();
            // The Gaussian blur removes fine detail, so each criterion must score the blurred copy
            // lower.
            RawImage blurred = new RIPL().Filters.Gauss(image.Clone(RawImage.Access.ReadOnly), 5);

            Assert.True(criterion.Calculate(image) > criterion.Calculate(blurred));
        }

        [Fact]
        public void NoiseFilterReturnsTheMedianThenGaussFilteredImage()
        {
            RawImage image = Specimen.FocusedImage();
            byte[] original = Pixels(image);
            RIPL ripl = new RIPL();
            RawImage expected = ripl.Filters.Gauss(ripl.Filters.Median(image, new Size(3, 3)), 3);

            RawImage filtered = new NoiseFilter().ApplyFilter(image);

            Assert.Equal(Pixels(expected), Pixels(filtered));
            // The output must differ from the source while the source stays unchanged, so the
            // filter writes to a separate image.
            Assert.NotEqual(original, Pixels(filtered));
            Assert.Equal(original, Pixels(image));
            // The median and the blur take the image that the filter's preprocessors return.
            Assert.Equal(Pixels(new NoiseFilter().ApplyFilter(filtered)), Pixels(new PreProcessedNoiseFilter().ApplyFilter(image)));
        }

        [Fact]
        public void LocalVarianceScoresTheNoiseFilteredImage()
        {
            RawImage image = Specimen.FocusedImage();
            double expected = MeanTileVariance(new NoiseFilter().ApplyFilter(image));

            // The tolerance is relative: one billionth of the expected value.
            Assert.Equal(expected, new LocalVarianceSharpness().Calculate(image), expected * 1E-9);
        }

        [Fact]
        public void FactoryListsTheFourCriteriaAndRejectsUnknownOnes()
        {
            string[] names = SharpnessFactory.GetSharpnesses().Select(type => type.Name).OrderBy(name => name).ToArray();

            Assert.Equal(new[] { "LocalVarianceSharpness", "PyramidSharpness", "Variance", "VarianceScaledByAvg2" }, names);
            // An unknown class name and an unknown assembly both give NotSupportedException.
            Assert.Throws<NotSupportedException>(() => SharpnessFactory.Create("GradientSharpness"));
            Assert.Throws<NotSupportedException>(() => SharpnessFactory.Create("Some.Sharpness", "NoSuchAssembly"));
        }

        [Fact]
        public void SetSharpnessFindsTheClassByNameAloneOrWithItsNamespace()
        {
            SweepAutoFocus autoFocus = Specimen.AutoFocus();

            // Empty namespace and assembly make SetSharpness look the class up by its name alone.
            autoFocus.SetSharpness(new SharpnessParameter("PyramidSharpness", "", ""));
            Assert.IsType<PyramidSharpness>(autoFocus.Sharpness);
            autoFocus.SetSharpness(new SharpnessParameter("VarianceScaledByAvg2", typeof(Variance).Namespace, ""));
            Assert.IsType<VarianceScaledByAvg2>(autoFocus.Sharpness);
        }

        /// <summary>
        /// A noise filter with a noise filter as its preprocessor.
        /// </summary>
        class PreProcessedNoiseFilter : NoiseFilter
        {
            public PreProcessedNoiseFilter()
            {
                // The preprocessor is added in the constructor, so it is in place before any
                // ApplyFilter call.
                AddPreProcessor(new NoiseFilter());
            }
        }

        static byte[] Pixels(RawImage image)
        {
            ImageReadAccess<byte> pixels = image.GetReadAccess<byte>();
            int width = image.Descriptor.Width;
            // Flattens row by row, with index i at row i / width and column i % width. Two images
            // compare equal only if every pixel matches.
            return Enumerable.Range(0, width * image.Descriptor.Height).Select(i => pixels[i / width, i % width]).ToArray();
        }

        /// <summary>
        /// The mean variance of the 10 x 10 tiles of the image.
        /// </summary>
        static double MeanTileVariance(RawImage image)
        {
            ImageReadAccess<byte> pixels = image.GetReadAccess<byte>();
            // Integer division drops the remainder: a 512-pixel width gives 51-pixel tiles and
            // leaves the last 2 columns out.
            int tileWidth = image.Descriptor.Width / 10;
            int tileHeight = image.Descriptor.Height / 10;
            double total = 0;
            for (int tile = 0; tile < 100; tile++)
            {
                double[] values = Enumerable.Range(0, tileWidth * tileHeight)
                    .Select(i => (double)pixels[tile / 10 * tileHeight + i / tileWidth, tile % 10 * tileWidth + i % tileWidth]).ToArray();
                double mean = values.Average();
                // Dividing by the count gives the population variance of the tile.
                total += values.Select(value => (value - mean) * (value - mean)).Average();
            }
            return total / 100;
        }
    }
}
