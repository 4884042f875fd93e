// Stand-in for the imaging part of the microscope API (Rendario.Applications.SAL.Imaging): the
// scan settings and the simulated image data source, with only what the autofocus library calls.
// See README.md.
using System;
using System.Drawing;
using System.Windows;
using Rendario.Applications.SAL.Beams;
using Rendario.Common.Metadata;
using Rendario.Imaging;

namespace Rendario.Applications.SAL.Imaging
{
    public enum ScanMode
    {
        FullFrame,
        ReducedArea
    }

    public enum FilterType
    {
        Mean8,
        Integrating
    }

    public enum GetImageValidation
    {
        Current
    }

    /// <summary>
    /// Idle after StopAcquiring, Scanning after StartAcquiring(), Acquiring after
    /// StartAcquiring(ScanSettings).
    /// </summary>
    public enum ImageDataSourceState
    {
        Idle,
        Scanning,
        Acquiring
    }

    /// <summary>
    /// Scan resolution in pixels.
    /// </summary>
    public struct ScanResolution
    {
        private int _width;
        private int _height;

        public ScanResolution(int width, int height)
        {
            _width = width;
            _height = height;
        }

        public int Width { get { return _width; } set { _width = value; } }

        public int Height { get { return _height; } set { _height = value; } }
    }

    /// <summary>
    /// How the beam scans an image.
    /// </summary>
    [Serializable]
    public class ScanSettings
    {
        private double _dwellTime;
        private ScanMode _scanMode;
        private ScanResolution _scanResolution;
        private int _colorDepth;
        private Rect _reducedArea;
        private FilterType _filter;
        private int _numberOfFrames;

        /// <summary>
        /// Time on each pixel, in seconds.
        /// </summary>
        public double DwellTime { get { return _dwellTime; } set { _dwellTime = value; } }

        public ScanMode ScanMode { get { return _scanMode; } set { _scanMode = value; } }

        public ScanResolution ScanResolution { get { return _scanResolution; } set { _scanResolution = value; } }

        /// <summary>
        /// Bits per pixel.
        /// </summary>
        public int ColorDepth { get { return _colorDepth; } set { _colorDepth = value; } }

        /// <summary>
        /// The reduced area as fractions of the full frame.
        /// </summary>
        public Rect ReducedArea { get { return _reducedArea; } set { _reducedArea = value; } }

        public FilterType Filter { get { return _filter; } set { _filter = value; } }

        public int NumberOfFrames { get { return _numberOfFrames; } set { _numberOfFrames = value; } }

        /// <summary>
        /// The reduced area in pixels of the scan resolution.
        /// </summary>
        public Rectangle ReducedAreaInPixels
        {
            get
            {
                return new Rectangle((int)(_reducedArea.X * _scanResolution.Width), (int)(_reducedArea.Y * _scanResolution.Height),
                                     (int)(_reducedArea.Width * _scanResolution.Width), (int)(_reducedArea.Height * _scanResolution.Height));
            }
        }

        internal ScanSettings Copy()
        {
            return (ScanSettings)MemberwiseClone();
        }
    }

    /// <summary>
    /// A source of images from the microscope.
    /// </summary>
    public interface IImageDataSource
    {
        ScanSettings ReadCurrentScanSettings();
        ScanSettings ReadFullFrameScanSettings();
        ScanSettings ReadReducedAreaScanSettings();
        void ApplyCurrentScanSettings(ScanSettings scanSettings);
        void ApplyFullFrameScanSettings(ScanSettings scanSettings);
        void ApplyReducedAreaScanSettings(ScanSettings scanSettings);
        ImageDataSourceState GetState();
        void StartAcquiring();
        void StartAcquiring(ScanSettings scanSettings);
        void StopAcquiring();
        RawImage GetImageWithoutContext(GetImageValidation validation, int numberOfFrames, double timeout);
        RawImage GetImageWithoutContext(GetImageValidation validation, int numberOfFrames, double timeout, Rectangle area);
    }

    /// <summary>
    /// Hands out the image data sources.
    /// </summary>
    public class ImageDataSourceManager
    {
        private readonly IImageDataSource _electronImageDataSource;

        internal ImageDataSourceManager(IImageDataSource electronImageDataSource)
        {
            _electronImageDataSource = electronImageDataSource;
        }

        /// <summary>
        /// The image data source of the beam; the electron beam is the only one simulated.
        /// </summary>
        public IImageDataSource GetDefaultImageDataSource(BeamType beamType)
        {
            return _electronImageDataSource;
        }
    }

    /// <summary>
    /// The simulated image data source. It starts scanning full frames of 512 x 442 pixels. Its
    /// images show a fixed texture, a sum of waves 3 to 36 pixels long, blurred by one pixel
    /// (the Gaussian's sigma) for each micrometre that the working distance lies from
    /// Microscope.InFocusWorkingDistance. The images are noise-free, so the frame count and the
    /// timeout change nothing.
    /// </summary>
    internal class ImageDataSource : IImageDataSource
    {
        private const double BlurPixelsPerMetre = 1E6;
        private const int Waves = 12;

        private readonly LengthProperty _workingDistance;
        private ScanSettings _fullFrameSettings = MakeScanSettings(ScanMode.FullFrame, new Rect(0, 0, 1, 1));
        private ScanSettings _reducedAreaSettings = MakeScanSettings(ScanMode.ReducedArea, new Rect(0.25, 0.25, 0.5, 0.5));
        private ScanSettings _currentSettings;
        private ImageDataSourceState _state = ImageDataSourceState.Scanning;

        public ImageDataSource(LengthProperty workingDistance)
        {
            _workingDistance = workingDistance;
            _currentSettings = _fullFrameSettings.Copy();
        }

        public ScanSettings ReadCurrentScanSettings() { return _currentSettings.Copy(); }

        public ScanSettings ReadFullFrameScanSettings() { return _fullFrameSettings.Copy(); }

        public ScanSettings ReadReducedAreaScanSettings() { return _reducedAreaSettings.Copy(); }

        public void ApplyCurrentScanSettings(ScanSettings scanSettings) { _currentSettings = scanSettings.Copy(); }

        public void ApplyFullFrameScanSettings(ScanSettings scanSettings) { _fullFrameSettings = scanSettings.Copy(); }

        public void ApplyReducedAreaScanSettings(ScanSettings scanSettings) { _reducedAreaSettings = scanSettings.Copy(); }

        public ImageDataSourceState GetState() { return _state; }

        public void StartAcquiring()
        {
            _state = ImageDataSourceState.Scanning;
        }

        /// <summary>
        /// Makes the settings current, and the full-frame or reduced-area ones by their scan mode.
        /// </summary>
        public void StartAcquiring(ScanSettings scanSettings)
        {
            ApplyCurrentScanSettings(scanSettings);
            if (scanSettings.ScanMode == ScanMode.ReducedArea)
            {
                ApplyReducedAreaScanSettings(scanSettings);
            }
            else
            {
                ApplyFullFrameScanSettings(scanSettings);
            }
            _state = ImageDataSourceState.Acquiring;
        }

        public void StopAcquiring()
        {
            _state = ImageDataSourceState.Idle;
        }

        /// <summary>
        /// An 8-bit image of the whole current scan resolution.
        /// </summary>
        public RawImage GetImageWithoutContext(GetImageValidation validation, int numberOfFrames, double timeout)
        {
            ScanResolution resolution = _currentSettings.ScanResolution;
            return GetImageWithoutContext(validation, numberOfFrames, timeout, new Rectangle(0, 0, resolution.Width, resolution.Height));
        }

        /// <summary>
        /// An 8-bit image of the given area of the current scan resolution.
        /// </summary>
        public RawImage GetImageWithoutContext(GetImageValidation validation, int numberOfFrames, double timeout, Rectangle area)
        {
            double sigma = Math.Abs(_workingDistance.TargetValue - Microscope.InFocusWorkingDistance) * BlurPixelsPerMetre;
            double[] amplitudes = new double[Waves];
            double[] frequenciesX = new double[Waves];
            double[] frequenciesY = new double[Waves];
            for (int wave = 0; wave < Waves; wave++)
            {
                double wavelength = 3 + 3 * wave;
                // A Gaussian blur scales a wave of wavelength L by exp(-2 pi^2 sigma^2 / L^2).
                amplitudes[wave] = 10 * Math.Exp(-2 * Math.PI * Math.PI * sigma * sigma / (wavelength * wavelength));
                // The waves point along the golden angle, so that no two share a direction.
                frequenciesX[wave] = 2 * Math.PI * Math.Cos(2.39996 * wave) / wavelength;
                frequenciesY[wave] = 2 * Math.PI * Math.Sin(2.39996 * wave) / wavelength;
            }

            double[] values = new double[area.Width * area.Height];
            for (int y = 0; y < area.Height; y++)
            {
                for (int x = 0; x < area.Width; x++)
                {
                    double value = 128;
                    for (int wave = 0; wave < Waves; wave++)
                    {
                        value += amplitudes[wave] * Math.Sin((area.X + x) * frequenciesX[wave] + (area.Y + y) * frequenciesY[wave] + 1.1 * wave);
                    }
                    values[y * area.Width + x] = value;
                }
            }
            RawImage image = new RawImage(area.Width, area.Height, RawImage.Encoding.UInt8);
            image.SetValues(values);
            return image;
        }

        private static ScanSettings MakeScanSettings(ScanMode scanMode, Rect reducedArea)
        {
            ScanSettings scanSettings = new ScanSettings();
            scanSettings.DwellTime = 0.000001;
            scanSettings.ScanMode = scanMode;
            scanSettings.ScanResolution = new ScanResolution(512, 442);
            scanSettings.ColorDepth = 8;
            scanSettings.ReducedArea = reducedArea;
            scanSettings.Filter = FilterType.Integrating;
            scanSettings.NumberOfFrames = 1;
            return scanSettings;
        }
    }
}
