using Rendario.Imaging;

namespace RENDARIO.Applications.AIA.AutoFocus
{
    /// <summary>
    /// Represents a class that can perform an autofocus.
    /// </summary>
    public interface IAutoFocus
    {
        bool AutoFocus();
        bool IsRunning { get; }
        void Abort();
    }

    /// <summary>
    /// Represents an autofocus criterion (usually sharpness)
    /// </summary>
    public interface ISharpness
    {
        /// <summary>
        /// The image passed in may be altered by pre-processing filters.
        /// </summary>
        double Calculate(RawImage image);
        string Name { get; }
    }

    /// <summary>
    /// Represents a image filter, which tuypically prepares an image for sharpness calculation
    /// </summary>
    public interface IImageFilter
    {
        /// <summary>
        /// Callers should use the returned image. Whether the input is changed depends on the
        /// filter.
        /// </summary>
        RawImage ApplyFilter(RawImage image);
        string Name { get; }
    }

    public delegate void ImageUpdateEventHandler(object sender, ImageUpdateEventArgs ev);
}
