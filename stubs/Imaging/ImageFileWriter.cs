// Stand-in for ImageFileWriter of the imaging library (Rendario.Imaging.IO), which can't be had
// here: writes a RawImage as a greyscale TIFF file, encoded by the LibTiff.NET package. See README.md.
using System;
using System.IO;
using BitMiracle.LibTiff.Classic;

namespace Rendario.Imaging.IO
{
    /// <summary>
    /// Writes images to a TIFF file, one page per image.
    /// </summary>
    public class ImageFileWriter : IDisposable
    {
        private readonly Tiff _tiff;

        private ImageFileWriter(Tiff tiff)
        {
            _tiff = tiff;
        }

        /// <summary>
        /// Creates the file, replacing one that is there.
        /// </summary>
        public static ImageFileWriter Open(string fileName)
        {
            Tiff tiff = Tiff.Open(fileName, "w");
            if (tiff == null)
            {
                throw new IOException("Cannot create the TIFF file " + fileName);
            }
            return new ImageFileWriter(tiff);
        }

        /// <summary>
        /// Writes the image as the next page: 8-bit unsigned or 32-bit float grey pixels.
        /// </summary>
        public void Write(RawImage image)
        {
            int width = image.Descriptor.Width;
            int height = image.Descriptor.Height;
            bool isFloat = image.PixelEncoding == RawImage.Encoding.Single;
            int bytesPerPixel = isFloat ? 4 : 1;

            _tiff.SetField(TiffTag.IMAGEWIDTH, width);
            _tiff.SetField(TiffTag.IMAGELENGTH, height);
            _tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
            _tiff.SetField(TiffTag.BITSPERSAMPLE, 8 * bytesPerPixel);
            _tiff.SetField(TiffTag.SAMPLEFORMAT, isFloat ? SampleFormat.IEEEFP : SampleFormat.UINT);
            _tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
            _tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            _tiff.SetField(TiffTag.ROWSPERSTRIP, height);

            byte[] row = new byte[width * bytesPerPixel];
            for (int y = 0; y < height; y++)
            {
                Buffer.BlockCopy(image.Pixels, y * row.Length, row, 0, row.Length);
                if (!_tiff.WriteScanline(row, y))
                {
                    throw new IOException("Cannot write row " + y + " of the TIFF file");
                }
            }
            _tiff.WriteDirectory();
        }

        /// <summary>
        /// Finishes and closes the file.
        /// </summary>
        public void Dispose()
        {
            _tiff.Dispose();
        }
    }
}
