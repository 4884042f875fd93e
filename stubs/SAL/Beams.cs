// Stand-in for the beam part of the microscope API (Rendario.Applications.SAL.Beams): the simulated
// electron beam, with only what the autofocus library calls. See README.md.
using Rendario.Applications.SAL.Imaging;
using Rendario.Common.Quantities;

namespace Rendario.Applications.SAL.Beams
{
    /// <summary>
    /// The electron beam.
    /// </summary>
    public interface IElectronBeam
    {
        WorkingDistanceProperty WorkingDistance { get; }
        LengthProperty HorizontalFieldWidth { get; }
        Scanning Scanning { get; }
    }

    /// <summary>
    /// The simulated electron beam. It starts at a working distance of 0.010 m and a horizontal
    /// field width of 100 µm.
    /// </summary>
    internal class SimulatedElectronBeam : IElectronBeam
    {
        private readonly WorkingDistanceProperty _workingDistance;
        private readonly LengthProperty _horizontalFieldWidth = new LengthProperty(100E-6);
        private readonly Scanning _scanning;

        public SimulatedElectronBeam(WorkingDistanceProperty workingDistance, Scanning scanning)
        {
            _workingDistance = workingDistance;
            _scanning = scanning;
        }

        public WorkingDistanceProperty WorkingDistance { get { return _workingDistance; } }

        public LengthProperty HorizontalFieldWidth { get { return _horizontalFieldWidth; } }

        public Scanning Scanning { get { return _scanning; } }
    }

    /// <summary>
    /// A length setting of the beam, in metres.
    /// </summary>
    public class LengthProperty
    {
        private double _targetValue;

        internal LengthProperty(double targetValue)
        {
            _targetValue = targetValue;
        }

        public double TargetValue
        {
            get { return _targetValue; }
            set { _targetValue = value; }
        }
    }

    /// <summary>
    /// The working distance, with the limits within which it may be set.
    /// </summary>
    public class WorkingDistanceProperty : LengthProperty
    {
        private readonly LengthLimits _logicalLimits;

        internal WorkingDistanceProperty(double targetValue, double min, double max)
            : base(targetValue)
        {
            _logicalLimits = new LengthLimits((Length)min, (Length)max);
        }

        /// <summary>
        /// Sets the working distance without degaussing the lens, which the simulation does not need.
        /// </summary>
        public Length TargetValueNoDegauss
        {
            set { TargetValue = (double)value; }
        }

        public LengthLimits LogicalLimits { get { return _logicalLimits; } }
    }

    /// <summary>
    /// The range of a length setting.
    /// </summary>
    public class LengthLimits
    {
        private readonly Length _min;
        private readonly Length _max;

        internal LengthLimits(Length min, Length max)
        {
            _min = min;
            _max = max;
        }

        public Length Min { get { return _min; } }

        public Length Max { get { return _max; } }
    }

    /// <summary>
    /// The scanning of the beam, which follows the scan settings of the image data source.
    /// </summary>
    public class Scanning
    {
        private readonly ScanModeSetting _scanMode;

        internal Scanning(IImageDataSource imageDataSource)
        {
            _scanMode = new ScanModeSetting(imageDataSource);
        }

        public ScanModeSetting ScanMode { get { return _scanMode; } }

        /// <summary>
        /// Starts a new frame. The simulated images are made at the moment they are asked for,
        /// so there is nothing to restart.
        /// </summary>
        public void RestartScan()
        {
        }
    }

    /// <summary>
    /// The scan mode that the beam scans in.
    /// </summary>
    public class ScanModeSetting
    {
        private readonly IImageDataSource _imageDataSource;

        internal ScanModeSetting(IImageDataSource imageDataSource)
        {
            _imageDataSource = imageDataSource;
        }

        /// <summary>
        /// The scan mode of the settings that the image data source acquires with.
        /// </summary>
        public ScanMode Mode { get { return _imageDataSource.ReadCurrentScanSettings().ScanMode; } }
    }
}
