// Stand-in for RawImage of the imaging library (Rendario.Imaging), which can't be had here: a grey
// image held in memory, with the members that the autofocus library calls. See README.md.
using System;

namespace Rendario.Imaging
{
    /// <summary>
    /// A grey image of Width x Height pixels, stored row by row as bytes or as floats.
    /// </summary>
    public class RawImage : IDisposable
    {
        /// <summary>
        /// How a pixel is stored: an 8-bit unsigned integer or a 32-bit float.
        /// </summary>
        public enum Encoding
        {
            UInt8,
            Single
        }

        /// <summary>
        /// How a clone may be used.
        /// </summary>
        public enum Access
        {
            ReadOnly
        }

        private readonly ImageDescriptor _descriptor;
        private readonly Encoding _encoding;
        private Array _pixels;

        internal RawImage(int width, int height, Encoding encoding)
        {
            _descriptor = new ImageDescriptor(width, height);
            _encoding = encoding;
            if (encoding == Encoding.Single)
            {
                _pixels = new float[width * height];
            }
            else
            {
                _pixels = new byte[width * height];
            }
        }

        /// <summary>
        /// Size of the image.
        /// </summary>
        public ImageDescriptor Descriptor { get { return _descriptor; } }

        internal Encoding PixelEncoding { get { return _encoding; } }

        /// <summary>
        /// The pixel array itself (byte[] or float[]), row by row.
        /// </summary>
        internal Array Pixels { get { return _pixels; } }

        /// <summary>
        /// Reads the pixels as T, which must be the element type of the encoding (byte or float).
        /// </summary>
        public ImageReadAccess<T> GetReadAccess<T>()
        {
            T[] pixels = _pixels as T[];
            if (pixels == null)
            {
                throw new InvalidOperationException(string.Format("A {0} image cannot be read as {1}", _encoding, typeof(T).Name));
            }
            return new ImageReadAccess<T>(pixels, _descriptor.Width);
        }

        /// <summary>
        /// Returns an independent copy of the image.
        /// </summary>
        public RawImage Clone(Access access)
        {
            RawImage copy = new RawImage(_descriptor.Width, _descriptor.Height, _encoding);
            Array.Copy(_pixels, copy._pixels, _pixels.Length);
            return copy;
        }

        /// <summary>
        /// Releases the pixels.
        /// </summary>
        public void Dispose()
        {
            _pixels = null;
        }

        /// <summary>
        /// The pixel values, row by row.
        /// </summary>
        internal double[] GetValues()
        {
            float[] floats = _pixels as float[];
            byte[] bytes = _pixels as byte[];
            double[] values = new double[_pixels.Length];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = floats != null ? floats[i] : bytes[i];
            }
            return values;
        }

        /// <summary>
        /// Stores the pixel values, row by row; an 8-bit image rounds them and clamps them to 0..255.
        /// </summary>
        internal void SetValues(double[] values)
        {
            float[] floats = _pixels as float[];
            byte[] bytes = _pixels as byte[];
            for (int i = 0; i < values.Length; i++)
            {
                if (floats != null)
                {
                    floats[i] = (float)values[i];
                }
                else
                {
                    bytes[i] = (byte)Math.Max(0, Math.Min(255, Math.Round(values[i])));
                }
            }
        }
    }

    /// <summary>
    /// Size of a RawImage.
    /// </summary>
    public class ImageDescriptor
    {
        private readonly int _width;
        private readonly int _height;

        internal ImageDescriptor(int width, int height)
        {
            _width = width;
            _height = height;
        }

        public int Width { get { return _width; } }

        public int Height { get { return _height; } }
    }

    /// <summary>
    /// Reads the pixels of a RawImage, indexed row first as [y, x].
    /// </summary>
    public class ImageReadAccess<T>
    {
        private readonly T[] _pixels;
        private readonly int _width;

        internal ImageReadAccess(T[] pixels, int width)
        {
            _pixels = pixels;
            _width = width;
        }

        public T this[int y, int x]
        {
            get { return _pixels[y * _width + x]; }
        }
    }
}
