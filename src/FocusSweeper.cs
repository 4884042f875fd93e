using System.Threading;
using System.Drawing;
using Rendario.Common.Quantities;
using Rendario.Imaging;
using Rendario.Applications.SAL;
using Rendario.Applications.SAL.Beams;
using Rendario.Applications.SAL.Imaging;
using RENDARIO.Applications.AIA.AutoFocus.Sharpness;

namespace RENDARIO.Applications.AIA.AutoFocus
{
    /// <summary>
    /// Implementation of a focus sweeper that moves through a working distance range and creates a
    /// sharpness curve
    /// </summary>
    public class FocusSweeper
    {
        private ISharpness _sharpnessCalculator;
        /// <summary>
        /// Delays are in milliseconds. The large delay applies only to the first move to startWD,
        /// which may be far from the current working distance.
        /// </summary>
        private int _smallWdStepDelay = 500;
        private int _largeWdStepDelay = 1000;
        private bool _shouldAbort;
        private Rectangle _partialSize = Rectangle.Empty;

        private IImageDataSource _imageDataSource;
        private IElectronBeam _electronBeam;

        /// <summary>
        /// This timeout is passed to every image grab. It is static, so changing it affects all
        /// sweepers.
        /// </summary>
        public static double Delay_GetImageTimeOut = 1000;

        /// <summary>
        /// Constructs a FocusSweeper
        /// </summary>
        /// <param name="sharpnessCalculator">ISharpness instance for calculating sharpness</param>
        public FocusSweeper(ISharpness sharpnessCalculator)
        {
            _sharpnessCalculator = sharpnessCalculator;
            IMicroscope microscope = Microscope.GetMicroscopeInterface();
            _imageDataSource = microscope.Imaging.ImageDataSourceManager.GetDefaultImageDataSource(Rendario.Common.Metadata.BeamType.ElectronBeam);
            _electronBeam = microscope.Beams.ElectronBeam;
        }

        /// <summary>
        /// Sharpness calculator
        /// </summary>
        public ISharpness SharpnessCalculator
        {
            get { return _sharpnessCalculator; }
            set { _sharpnessCalculator = value; }
        }
        
        /// <summary>
        /// Time in milliseconds to wait before reading an image after
        /// stepping the working distance. If the images returned by the FilteredSweep
        /// method are shifted with respect to the working distance, this value
        /// should be increased.
        /// </summary>
        public int SmallWdStepDelay
        {
            get { return _smallWdStepDelay; }
            set { _smallWdStepDelay = value; }
        }


        /// <summary>
        /// Time in milliseconds to wait before reading an image after
        /// stepping the working distance for a large setp (first). If the images returned by the FilteredSweep
        /// method are shifted with respect to the working distance, this value
        /// should be increased.
        /// </summary>
        public int LargeWdStepDelay
        {
            get { return _largeWdStepDelay; }
            set { _largeWdStepDelay = value; }
        }

        /// <summary>
        /// Event that is raised after each sweep step
        /// </summary>
        public event ImageUpdateEventHandler ImageUpdate;

        /// <summary>
        /// Call this method to fire the <code>ImageUpdate</code> event.
        /// </summary>
        /// <param name="workingDistance">Current <b>true</b> working distance</param>
        /// <param name="sharpness">Sharpness value of the current image</param>
        /// <param name="image">Most recent image</param>
        /// <param name="imageNumber">Imagenumber (in sweep)</param>
        protected void OnImageUpdate(double workingDistance, double sharpness, RawImage image, int imageNumber)
        {
            if (ImageUpdate != null)
            {
                ImageUpdate(this, new ImageUpdateEventArgs(workingDistance, sharpness, image, imageNumber));
            }
        }

        /// <summary>
        /// Request an abort of the sweep.
        /// </summary>
        public void AbortSweep()
        {
            // This only sets a flag. The loop checks it before each step, so the step already
            // under way finishes and the partial curve is returned.
            _shouldAbort = true;
        }

        /// <summary>
        /// Step through the range, grab an image at each step and calculate the sharpness.
        /// </summary>
        /// <param name="startWD">WD where to begin scanning</param>
        /// <param name="stopWD">WD where to stop scanning</param>
        /// <param name="numberOfSteps">Number of steps</param>
        /// <returns>SharpnessCurve with detailed info on how the sweep went</returns>
        public SharpnessCurve Sweep(double startWD, double stopWD, int numberOfSteps)
        {
            // The flag is reset so that an abort from an earlier sweep does not end this one.
            _shouldAbort = false;
            // This must run before the first grab so that the partial area matches the current
            // scan mode.
            PrepareSweep();
            double workingDistance = SetWorkingDistance(startWD, LargeWdStepDelay);
            double range = stopWD - startWD;
            // For example, start 0.004, stop 0.006 and 10 steps give a step of 0.0002 and 11
            // images, both ends included. A stop below start sweeps downward. Zero steps grabs one
            // image at startWD.
            double stepSize = range / numberOfSteps;

            SharpnessCurve sharpnessCurve = new SharpnessCurve();

            for (int stepIndex = 0; stepIndex <= numberOfSteps && !_shouldAbort; stepIndex++)
            {
                if (stepIndex != 0)
                {
                    // The first image needs no wait here, because SetWorkingDistance already
                    // waited LargeWdStepDelay.
                    Thread.Sleep(SmallWdStepDelay);
                }
                RawImage img = GrabImage();

                // This records the working distance actually applied, after clamping, for the
                // image just grabbed, before the beam moves on.
                double imageWd = workingDistance;

                // Move to the next working distance.
                // We do it here to save some time between images.
                if (stepIndex < numberOfSteps )
                {
                    double nextWorkingDistance = startWD + stepSize * (stepIndex + 1);
                    // The next move starts before sharpness is calculated, so settling overlaps
                    // the calculation. The real wait is the SmallWdStepDelay at the top of the
                    // next step.
                    workingDistance = SetWorkingDistance(nextWorkingDistance, 1);
                }
                    
                double sharpness = SharpnessCalculator.Calculate(img);
                sharpnessCurve.Add(imageWd, sharpness);
                
                OnImageUpdate(imageWd, sharpness, img, stepIndex);
            }

            return sharpnessCurve;
        }


        /// <summary>
        /// Sets the working distance to the given value after making sure it is within range.
        /// </summary>
        /// <param name="wd">Working distance in meters</param>
        /// <param name="delay">Waits this amount of milliseconds</param>
        private double SetWorkingDistance(double wd, int delay)
        {
            // Out-of-range values are clamped to the beam's logical limits. For example, with
            // limits 0.001 to 0.05, a request of 0.06 sets 0.05.
            Length allowedWd = (Length)wd;

            Length maxWd = _electronBeam.WorkingDistance.LogicalLimits.Max;
            Length minWd = _electronBeam.WorkingDistance.LogicalLimits.Min;
            if (wd < (double)minWd)
            {
                allowedWd = minWd;
            }
            if (wd > (double)maxWd)
            {
                allowedWd = maxWd;
            }

            _electronBeam.WorkingDistance.TargetValueNoDegauss = allowedWd;
            
            // Allow the beam to settle at the new workingdistance      
            Thread.Sleep(delay);

            // The clamped value is returned so that callers record the real working distance, not
            // the requested one.
            return (double)allowedWd;
        }

        /// <summary>
        /// Grabs an image from the microscope
        /// </summary>
        /// <returns>Image grabbed</returns>
        public RawImage GrabImage()
        {
            // Make sure new scan matches mag.

            _electronBeam.Scanning.RestartScan();

            RawImage img;
            if (_partialSize.IsEmpty)
            {
                // An empty rectangle means full frame. Otherwise only the reduced area found by
                // PrepareSweep is grabbed.
                img = _imageDataSource.GetImageWithoutContext(GetImageValidation.Current, 1, Delay_GetImageTimeOut);
            }
            else
            {
                img = _imageDataSource.GetImageWithoutContext(GetImageValidation.Current, 1, Delay_GetImageTimeOut, _partialSize);
            }
            return img;
        }

        /// <summary>
        /// Prepares the AF by getting and storing the current ScanSettings
        /// </summary>
        private void PrepareSweep()
        {
            ScanSettings scanMode = GetScanSetting();

            // Only the reduced-area rectangle is taken from these settings.
            if (scanMode.ScanMode == ScanMode.ReducedArea)
            {
                _partialSize = scanMode.ReducedAreaInPixels;
            }
            else
            {
                _partialSize = Rectangle.Empty;
            }
        }

        /// <summary>
        /// Get the scan settings from the microscope
        /// </summary>
        /// <returns>Scan settings</returns>
        private ScanSettings GetScanSetting()
        {
            if (_electronBeam.Scanning.ScanMode.Mode == ScanMode.ReducedArea)
            {
                return GetReducedAreaSettings();
            }
            return GetFullFrameSettings();
        }

        /// <summary>
        /// Get scan settings for FullFrame
        /// </summary>
        /// <returns>Fullframe settings</returns>
        private ScanSettings GetFullFrameSettings()
        {
            ScanSettings scanSettings;
            scanSettings = _imageDataSource.ReadFullFrameScanSettings();
            // The filter and frame count are changed on the returned copy only; this class never
            // applies it to the source.
            scanSettings.Filter = FilterType.Integrating;
            scanSettings.NumberOfFrames = 1;
            return scanSettings;
        }

        /// <summary>
        /// Get scan settings for ReducedArea
        /// </summary>
        /// <returns>ReducedArea settings</returns>
        private ScanSettings GetReducedAreaSettings()
        {
            ScanSettings scanSettings;
            scanSettings = _imageDataSource.ReadReducedAreaScanSettings();
            scanSettings.Filter = FilterType.Integrating;
            scanSettings.NumberOfFrames = 1;
            return scanSettings;
        }
    }
}
