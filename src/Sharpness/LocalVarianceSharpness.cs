/*
 * Scores focus by splitting the noise-filtered image into a 10 by 10 grid of tiles, computing each
 * tile's pixel variance and averaging the 100 variances. Calculate runs the filters registered in
 * the constructor. CalcSharp then recodes the result to 32-bit floats and walks every tile with a
 * read accessor, accumulating sums and sums of squares in double.
 */
using System;
using System.Linq;
using System.Text;

namespace RENDARIO.Applications.AIA.AutoFocus.Sharpness
{
    public class LocalVarianceSharpness : BaseSharpness
    {
        /// <summary>
        /// The noise filter added here is the only preprocessing step, and Calculate applies it
        /// before every measurement.
        /// </summary>
        public LocalVarianceSharpness()
            :base("Variance of 10x10 tiles")
        {
            PreProcessors.AddFilter(new Filters.NoiseFilter());
        }

        public override double Calculate(Rendario.Imaging.RawImage image)
        {
            // The sharpness is taken from the image that ApplyFilter returns, as IImageFilter asks.
            Rendario.Imaging.RawImage filteredImage = PreProcessors.ApplyFilter(image);

            return CalcSharp(filteredImage);
        }


        /// <summary>
        /// This algorithm finds the variance of tiles of the image and then sums these together to determine the image sharpness. 
        /// The number of tiles used is fixed and currently set at 10 x 10
        /// </summary>
        private double CalcSharp(Rendario.Imaging.RawImage sourceImage)
        {
            // Recoding to 32-bit single encoding lets the accessor below be read as float,
            // whatever the bit depth of the source.
            Rendario.Imaging.RawImage floatImage = ToFloatImage(sourceImage);

            int numTiles_x_y = 10;

            // Integer division: with a width of 512, each tile is 51 pixels wide and the grid
            // covers columns 0 to 509, so the last 2 columns never enter the sum. Rows are treated
            // the same way.
            int tileWidth = sourceImage.Descriptor.Width / numTiles_x_y;
            int tileHeight = sourceImage.Descriptor.Height / numTiles_x_y;
            double numPixelsPerTile = tileWidth * tileHeight;
            double numTotalTiles = numTiles_x_y * numTiles_x_y;

            var imgReadAccessor = floatImage.GetReadAccess<float>();

            double sharpness = 0;

            for (int Tile_y = 0; Tile_y < numTiles_x_y; Tile_y++)
            {
                for (int Tile_x = 0; Tile_x < numTiles_x_y; Tile_x++)
                {
                    int startPoint_x = Tile_x * tileWidth;
                    int startPoint_y = Tile_y * tileHeight;
                    int endPoint_x = startPoint_x + tileWidth;
                    int endPoint_y = startPoint_y + tileHeight;


                    double sum = 0;
                    double sumOfsq = 0;

                    for (int x = startPoint_x; x < endPoint_x; x++)
                    {
                        for (int y = startPoint_y; y < endPoint_y; y++)
                        {
                            // The accessor is indexed row first, so y comes before x.
                            float res = imgReadAccessor[y, x];

                            sum += res;
                            // Squares are taken in double so that large float values keep their
                            // precision before they are summed.
                            sumOfsq += ((double)res * res);
                        }
                    }

                    double mean = sum / numPixelsPerTile;
                    // Population variance, taken as the mean of squares minus the square of the
                    // mean. For example, tile values 2 and 4 give mean 3, mean of squares 10 and
                    // variance 1.
                    double variance = (sumOfsq / numPixelsPerTile) - (mean * mean);
                    sharpness += variance;
                }

            }
            // Dividing by 100 gives the mean tile variance. It scales the sum without changing
            // which image ranks sharpest.
            return sharpness / numTotalTiles;
        
        }


        private Rendario.Imaging.RawImage ToFloatImage(Rendario.Imaging.RawImage image)
        {
            return Ripl.Conversions.Recode(image, 32, Rendario.Imaging.RawImage.Encoding.Single);
        }

           
    }
}
