using System;
using Rendario.Imaging;

namespace RENDARIO.Applications.AIA.AutoFocus
{
    /// <summary>
    /// Encapsulates image notification when running AutoFocus.
    /// </summary>
    public class ImageUpdateEventArgs : EventArgs
    {
        private RawImage _image;
        private double _sharpness;
        private double _wd;
        private int _imageNumber;

        /// <summary>
        /// Creates an ImageUpdateEventArgs
        /// </summary>
        /// <param name="workingDistance">working distance used when image was capture.</param>
        /// <param name="sharpness">sharpness of the image.</param>
        /// <param name="image">the image.</param>
        public ImageUpdateEventArgs(double workingDistance, double sharpness, RawImage image) : this(workingDistance, sharpness, image, 0)
        { 
        }

        /// <summary>
        /// Creates an ImageUpdateEventArgs
        /// </summary>
        /// <param name="workingDistance">working distance used when image was capture.</param>
        /// <param name="sharpness">sharpness of the image.</param>
        /// <param name="image">the image.</param>
        /// <param name="imageNumber">The image number</param>
        public ImageUpdateEventArgs(double workingDistance, double sharpness, RawImage image, int imageNumber)
        {
            // The short constructor passes 0 as the image number, the same as the first step of a
            // sweep.
            _image = image;
            _sharpness = sharpness;
            _wd = workingDistance;
            _imageNumber = imageNumber;
        }

        /// <summary>
        /// Gets the last realized image in the AutoFocus procedure.
        /// </summary>
        public RawImage Image { get { return _image; } }

        /// <summary>
        /// Gets the sharpness of the last realized image in the AutoFocus procedure.
        /// </summary>
        public double Sharpness { get { return _sharpness; } }

        /// <summary>
        /// Gets the working distance of the last realized image in the AutoFocus procedure.
        /// </summary>
        public double WorkingDistance { get { return _wd; } }

        /// <summary>
        /// Gets or sets the imagenumber of the last realized image in the AutoFocus procedure.
        /// </summary>
        public int ImageNumber { get { return _imageNumber; } set { _imageNumber = value; } }
    }
}
