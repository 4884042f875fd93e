/*
 * Scores focus with the imaging library's pyramid sharpness over the whole image, using binning 1,
 * 3 levels and base 1. No preprocessing filters are added or applied, so the unfiltered image is
 * measured.
 */
using System.Drawing;

namespace RENDARIO.Applications.AIA.AutoFocus.Sharpness
{
    public class PyramidSharpness : BaseSharpness
    {
        #region Constructors

        /// <summary>
        /// Creates a Pyramid Sharpness object
        /// </summary>
        public PyramidSharpness()
            :base("Pyramid Sharpness")
        {
        }

        #endregion

        public override double Calculate(Rendario.Imaging.RawImage image)
        {
            // The histogram size and the 16-entry histogram are passed by reference, but only the
            // returned sharpness is used.
            int histSize = 0;
            double[] histogram = new double[16];
            Rectangle range = new Rectangle(0, 0, image.Descriptor.Width, image.Descriptor.Height);
            bool bMultiRes = false;
            bool alpha = true;

            // RIPL function
            double sharpness = Ripl.Statistics.PyramidSharpness(image, /*binning*/1,
                                                                /*levels*/ 3, /*base*/ 1, bMultiRes, alpha, ref histSize,
                                                                ref histogram, range);

            return sharpness;
        }
    }
}
