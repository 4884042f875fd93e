/*
 * Runs a sweep autofocus on the electron beam. The working distance is stepped across a range
 * centred on its current value, a sharpness score is taken at each step, and the beam is moved to
 * the best point, found from the sampled maximum or from a polynomial fit around it. AutoFocus
 * drives PrepareAutoFocus, DoFocusSweep, GetOptimum, UpdateResults and WriteMonitorResults in that
 * order, with CleanupAutoFocus in a finally block to stop acquisition and restore beam state. The
 * settings classes hold sweep, delay, fitting, magnification, scan and monitoring options and
 * round-trip through XmlSerializer. The results class carries the curves, the optimum and any kept
 * images.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Rendario.Imaging.IO;
using System.Threading;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using Rendario.Common.Quantities;
using Rendario.Common.Metadata;
using Rendario.Applications.SAL;
using Rendario.Applications.SAL.Beams;
using Rendario.Imaging;
using Rendario.Applications.SAL.Imaging;

namespace RENDARIO.Applications.AIA.AutoFocus
{
    /// <summary>
    /// Instance state is reused across runs. Each AutoFocus call resets the stop flag, the fit flag
    /// and the fitted curve, and replaces the sweeper, the sampled curve and the image list.
    /// </summary>
    public class SweepAutoFocus : BaseAutoFocus
    {
        /// <summary>
        /// Passed to the curve fitter as its ResolutionUpscaler in GetOptimum.
        /// </summary>
        const int CurveFitPointUpscaleRatio = 10;

        private SweepAutoFocusSettings _settings;
        private FocusSweeper _sweeper;
        /// <summary>
        /// Replaced with the sweeper's result on each sweep; the SampledCurve setter can also
        /// replace it.
        /// </summary>
        private SharpnessCurve _sampledCurve = new SharpnessCurve();
        /// <summary>
        /// Set to null at the start of each run and filled only by a curve fit that does not throw.
        /// </summary>
        private SharpnessCurve _fittedCurve = new SharpnessCurve();

        IImageDataSource _imageDataSource;
        IElectronBeam _electronBeam;

        //state variables
        private bool _usedCurveFitting = false;
        /// <summary>
        /// Set by Abort and checked once the sweep returns. When it is set, the beam is not moved
        /// to an optimum and the run reports failure.
        /// </summary>
        private bool _shouldStop = false;
        private bool _isRunning = false;
        /// <summary>
        /// Created only when RestoreMicroscopeState is on; CleanupAutoFocus restores from it under
        /// the same condition.
        /// </summary>
        private AutoFocusStatePreserver _statePreserver;
        /// <summary>
        /// Horizontal field width from before the run, saved and restored under the same
        /// EnsureFieldOfView-or-magnification condition.
        /// </summary>
        double _preserveHfw;
        /// <summary>
        /// Read-only clones of sweep images, gathered only when monitoring saves images. A
        /// successful run hands this list to the result object.
        /// </summary>
        private List<RawImage> images;

        #region Constructors
        public SweepAutoFocus(ISharpness sharpnessCriterion)
            :base(sharpnessCriterion)
        {
            // The microscope interface, its default electron-beam image source and the electron
            // beam are fetched once here and used by every run.
            IMicroscope microscope = Microscope.GetMicroscopeInterface();
            _imageDataSource = microscope.Imaging.ImageDataSourceManager.GetDefaultImageDataSource( BeamType.ElectronBeam );
            _electronBeam = microscope.Beams.ElectronBeam;
        }
        #endregion

        #region Public Properties

         /// <summary>
         /// Created with defaults on first read, so this getter never returns null.
         /// </summary>
         public SweepAutoFocusSettings Settings
        {
            get 
            {
                if (_settings == null)
                {
                    _settings = new SweepAutoFocusSettings();
                }
                return _settings; 
            }
            set { _settings = value; }
        }

        public SharpnessCurve SampledCurve 
        { 
            get { return _sampledCurve; }
            set { _sampledCurve = value; }
        }
        public SharpnessCurve FittedCurve 
        { 
            get { return _fittedCurve; }
        }

        public bool UsedCurveFitting
        {
            get { return _usedCurveFitting;}
        }

        /// <summary>
        /// Reads the field directly. AutoFocus reads Settings before PrepareAutoFocus uses this
        /// property, so the field is set by then.
        /// </summary>
        private ScanSettings ScanSettings
        {
            get { return _settings.ScanSettings; }
        }

        bool _restoreMicroscopeState = true;
        public bool RestoreMicroscopeState  //on by default
        {
            get { return _restoreMicroscopeState; }
            set { _restoreMicroscopeState = value; }
        }

        bool _ensureFieldOfView = true;
        public bool EnsureFieldOfView  //on by default
        {
            get { return _ensureFieldOfView; }
            set { _ensureFieldOfView = value; }
        }

        public override bool IsRunning
        {
            get { return _isRunning; }
        }

        /// <summary>
        /// Null when no result is set, or when Result is not a SweepAutoFocusResults.
        /// </summary>
        public SweepAutoFocusResults SweepAutoFocusResults
        {
            get { return this.Result as SweepAutoFocusResults; }
        }

        bool writeResults = true;
        /// <summary>
        /// When false, no report, curve or image files are written. Images are still cloned into
        /// memory when monitoring saves images.
        /// </summary>
        public bool WriteResults
        {
            get { return writeResults; }
            set { writeResults = value; }
        }

        #endregion

        #region Delegated Methods

        /// <summary>
        /// Aborts the autofocus
        /// </summary>
        public override void Abort()
        {
            // The flag stops the run from moving to an optimum. The sweeper is told separately so
            // that a running sweep can end early.
            _shouldStop = true;
            if (_sweeper != null)
                _sweeper.AbortSweep();
        }

        /// <summary>
        /// Performs a sweep autofocus using settings from previously called SweepAutoFocus.Settings
        /// </summary>
        public override bool AutoFocus()
        {
            bool success = false;
            _shouldStop = false;
            _usedCurveFitting = false;
            // Cleared so that a fit from an earlier run cannot be reported for this one.
            _fittedCurve = null;
            
            // A criterion in the settings is applied before the sweep, since DoFocusSweep builds
            // the sweeper from this.Sharpness.
            if (Settings.SharpnessCriterion != null)
                SetSharpness(Settings.SharpnessCriterion);

            try
            {
                _isRunning = true;
                // The previous run's kept images are disposed before its result is dropped.
                if (this.SweepAutoFocusResults != null)
                    this.SweepAutoFocusResults.Dispose();
                SetResult(null);

                images = new List<RawImage>();
                PrepareAutoFocus();
                DoFocusSweep();

                // Stays at 0,0 when the run is stopped; the report prints the optimum only on
                // success.
                SharpnessPoint optWD = new SharpnessPoint(0, 0);
                if (!_shouldStop)
                {
                    optWD = GetOptimum();

                    // The chosen working distance is applied. The thread then sleeps for the
                    // large-change delay in milliseconds, 1000 by default, before UpdateResults
                    // grabs the final image.
                    _electronBeam.WorkingDistance.TargetValueNoDegauss = (Length)optWD.WorkingDistance; // move to optimum
                    Thread.Sleep(_settings.Delays.LargeWDChange);
                    UpdateResults(optWD);
                    success = true;
                }
                else
                {
                    success = false;
                }
                
                // On success the list lives on in the result object; the field is only needed
                // during the sweep.
                images = null;

                // The report is written whether or not the focus succeeded. Cleanup runs after it,
                // also if anything above throws.
                WriteMonitorResults(success, optWD);
            }
            finally
            {
                // Runs on success, on abort or on an exception, so acquisition is stopped and beam
                // state restored in every case.
                CleanupAutoFocus();
                _isRunning = false;
            }
            return success;
        }
        #endregion

        /// <summary>
        /// Prepares microscope for the autofocus, sets sharpness and scan modes
        /// </summary>
        void PrepareAutoFocus()
        {
            // Microscope state is saved before anything is changed, so the restore returns to the
            // state from before the run.
            if (RestoreMicroscopeState)
            {
                _statePreserver = new AutoFocusStatePreserver();
                _statePreserver.Preserve();
            }

            // The field width is saved before the magnification setting overwrites it.
            if (EnsureFieldOfView || Settings.Magnification.Enabled)
                _preserveHfw = _electronBeam.HorizontalFieldWidth.TargetValue;

            if (Settings.Magnification.Enabled)
                _electronBeam.HorizontalFieldWidth.TargetValue = Settings.Magnification.HFW;


            // Acquisition already in progress is stopped so that it restarts with the autofocus
            // scan settings.
            if (_imageDataSource.GetState() == ImageDataSourceState.Acquiring)
                _imageDataSource.StopAcquiring();
            StartScan(ScanSettings);

            SetResult(null);
        }

        void StartScan(ScanSettings scanSettings)
        {
            _imageDataSource.StartAcquiring(scanSettings);
        }

        /// <summary>
        /// Release all resources and restore autofocus state
        /// </summary>
        void CleanupAutoFocus()
        {
            // The state restore runs before the field width restore, so when both apply, the saved
            // field width is the one that remains.
            _imageDataSource.StopAcquiring();

            if (RestoreMicroscopeState) //recover the microscope state
                _statePreserver.Restore();

            //restore FOV if necessary
            if (EnsureFieldOfView || Settings.Magnification.Enabled)
                _electronBeam.HorizontalFieldWidth.TargetValue = _preserveHfw;
        }

        /// <summary>
        /// Interpolates the sweep for an optimum point
        /// </summary>
        /// <returns></returns>
        SharpnessPoint GetOptimum()
        {

            // With fitting on, a polynomial of the configured order (default 2) is fitted around
            // the index of the sampled maximum, using the configured number of points (default 5),
            // and the fitted maximum is used. Any exception from the fit falls back to the sampled
            // maximum and leaves fitting marked as unused, so a failed fit never fails the
            // autofocus.
            SharpnessPoint optWD;

            if (Settings.CurveFit.Enabled)
            {
                //Determine the maximum sharpness point
                SharpnessCurveFitter curveFitter = new SharpnessCurveFitter(SampledCurve);
                curveFitter.ResolutionUpscaler = CurveFitPointUpscaleRatio;

                try
                {
                    _fittedCurve = curveFitter.PolynomialFit(Settings.CurveFit.Order, SampledCurve.GetIndexOfMaximum(), 
                                               Settings.CurveFit.NumberOfPoints);
                    

                    optWD = _fittedCurve.Maximum;
                    _usedCurveFitting = true;
                }
                catch (Exception)
                {
                    _fittedCurve = null;
                    _usedCurveFitting = false;
                    optWD = _sampledCurve.Maximum;
                }
                
            }
            else
            { //no curve fit - pick the max
                optWD = _sampledCurve.Maximum;
            }

            return optWD;
        }

        /// <summary>
        /// Calculates the start and stop working distance of the sweep range, depending on settings
        /// </summary>
        void GetStartStopWD(out double startWD, out double stopWD)
        {
            // With the default range of 30E-6 and a current working distance of 0.005, the sweep
            // runs from 0.004985 to 0.005015, or in the opposite order when reversed. A range of
            // zero gives equal start and stop values.
            double current_WD = _electronBeam.WorkingDistance.TargetValue;

            /* Determine the reversed sweep so that the source image for stigmation (last image captured) 
               is near current WD */
            if (!Settings.Sweep.ReverseSweepDirection)
            {
                startWD = current_WD - Settings.Sweep.SweepRange / 2;
                stopWD = current_WD + Settings.Sweep.SweepRange / 2;
            }
            else
            {
                startWD = current_WD + Settings.Sweep.SweepRange / 2;
                stopWD = current_WD - Settings.Sweep.SweepRange / 2;
            }
        }

        /// <summary>
        /// Final update on results
        /// </summary>
        void UpdateResults(SharpnessPoint optimum)
        {
            // One more image is grabbed at the new working distance and scored with the same
            // criterion, so the result holds both the predicted and the measured sharpness at the
            // optimum.
            RawImage finalImage = _sweeper.GrabImage();
            double actualSharp = this.Sharpness.Calculate(finalImage);
            AutoFocusResult result = new SweepAutoFocusResults(true, images, optimum, actualSharp, finalImage,
                                                                _settings, _sampledCurve, _fittedCurve);
            SetResult(result);
        }

        /// <summary>
        /// If monitoring is on - write results to a file
        /// </summary>
        void WriteMonitorResults(bool success, SharpnessPoint optimum)
        {
            // Both monitoring and WriteResults must be on. The report file is overwritten, not
            // appended.
            if (Settings.Monitoring.Enabled && writeResults)
            {
                StreamWriter w = new StreamWriter(Settings.Monitoring.GetProcessResultsFileName(), false);

                //Header
                w.WriteLine(String.Format("SweepAutoFocus Results {0}", DateTime.Now));
                w.WriteLine("-----------------------------------------------");

                //Autofocus Result
                string focusResult = success ? "OK" : "FAILED";
                w.WriteLine(String.Format("Autofocus result: {0}", focusResult));
                if (success)
                {
                    w.WriteLine(String.Format("Optimum working distance: {0}", optimum.WorkingDistance));
                    w.WriteLine(String.Format("Optimum sharpness: {0}", optimum.Sharpness));
                }

                //Settings
                w.WriteLine();
                w.WriteLine("Settings:");
                w.WriteLine(String.Format("Range: {0}", _settings.Sweep.SweepRange));
                w.WriteLine(String.Format("Steps: {0}", _settings.Sweep.NumberOfSteps));
                w.WriteLine(String.Format("Reverse?: {0}", _settings.Sweep.ReverseSweepDirection));
                w.WriteLine(String.Format("Curve Fitting?: {0}", _settings.CurveFit.Enabled));
                w.WriteLine(String.Format("Sharpness Criterion: {0}", this.Sharpness.Name));
                w.WriteLine();

                w.WriteLine();
                w.Close();

                // The fit file is named from the curve file in the same directory:
                // autofocus_Curve.csv gives autofocus_Curve_fit.csv.
                if (_settings.Monitoring.SaveCurve)
                {
                    if (_sampledCurve != null)
                        _sampledCurve.Save(_settings.Monitoring.GetCurveFileName());

                    if (UsedCurveFitting && _fittedCurve != null)
                    {
                        string curveFileName = _settings.Monitoring.GetCurveFileName();
                        string fitFileName = Path.Combine(Path.GetDirectoryName(curveFileName),
                                                Path.GetFileNameWithoutExtension(curveFileName) + "_fit.csv");
                        _fittedCurve.Save(fitFileName);
                    }
                }
            }
        }



        /// <summary>
        /// Just performs the sweep
        /// </summary>
        void DoFocusSweep()
        {
            double startWD, stopWD;
            GetStartStopWD(out startWD, out stopWD);

            // A new sweeper is made for each run and kept in the field so that Abort can reach it
            // while Sweep is running.
            _sweeper = new FocusSweeper(this.Sharpness);

            _sweeper.ImageUpdate += new ImageUpdateEventHandler(_sweeper_ImageUpdate);

            // The delay settings are handed to the sweeper for its working distance steps.
            _sweeper.SmallWdStepDelay = _settings.Delays.SmallWDChange;
            _sweeper.LargeWdStepDelay = _settings.Delays.LargeWDChange;

            // Returns when the sweep finishes or is aborted; ImageUpdate fires for each image
            // during this call.
            _sampledCurve = _sweeper.Sweep(startWD, stopWD, _settings.Sweep.NumberOfSteps);

            // Removing a new delegate instance works because delegates compare equal by target and
            // method.
            _sweeper.ImageUpdate -= new ImageUpdateEventHandler(_sweeper_ImageUpdate);
        }

        void _sweeper_ImageUpdate(object sender, ImageUpdateEventArgs ev)
        {
            // Each image is first passed to this class's listeners, then optionally kept and
            // saved.
            this.OnImageUpdate(ev.WorkingDistance, ev.Sharpness, ev.Image);

            if (Settings.Monitoring.Enabled && Settings.Monitoring.SaveImages)
            {
                // A read-only clone is stored rather than the event's image itself.
                images.Add(ev.Image.Clone(RawImage.Access.ReadOnly));
                if (writeResults)
                {
                    // With the default base name, image number 7 gives a file name ending in
                    // autofocus_img007.tif.
                    string imageFileName = Settings.Monitoring.GetImageFileName(ev.ImageNumber);
                    SaveImage(imageFileName, ev.Image);
                }
            }
        }

        /// <summary>
        /// Saves an image to the file. The image type is determined based on the extension given in the fileName.
        /// If the directory for the file does not exist, it will be created.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="image"></param>
        bool SaveImage(string fileName, RawImage image)
        {
            // Any exception gives false instead of propagating, so a failed write does not
            // interrupt the sweep; the caller ignores the returned value. An existing file is
            // deleted first so that the writer starts from a new file.
            bool success = false;
            try
            {
                string dir = Path.GetDirectoryName(fileName);
                if (!System.IO.Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                if (File.Exists(fileName))
                    File.Delete(fileName);
                using (ImageFileWriter writer = ImageFileWriter.Open(fileName))
                {
                    writer.Write(image);
                }
                success = true;
            }
            catch (Exception)
            {
                success = false;
            }

            return success;
        }
    }

    /// <summary>
    /// Options for fitting the sampled curve. Enabled is written as an XML attribute, and Order is
    /// limited to 1 through 12 inclusive.
    /// </summary>
    [Serializable]
    public class SweepAutoFocusCurveFitSettings
    {
        private bool _enabled;
        private string _function = "Polynomial";
        private int _order = 2;
        private int _numPoints = 5;

        [XmlAttribute]
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Function
        {
            get { return _function; }
            set { _function = value; }
        }

        public int Order
        {
            get { return _order; }
            set 
            {
                if (value < 1 || value > 12)
                    throw new ArgumentOutOfRangeException("Fitting order should be a value between 1 and 12");
                _order = value;
            }
        }

        public int NumberOfPoints
        {
            get { return _numPoints; }
            set { _numPoints = value; }
        }



    }

    /// <summary>
    /// Settling delays in milliseconds. Both values go to the sweeper, and the large one is also
    /// slept after the move to the optimum. Zero is allowed; negative values throw.
    /// </summary>
    [Serializable]
    public class SweepAutoFocusDelaySettings
    {
        private int _smallWD = 500;
        private int _largeWD = 1000;
        public int SmallWDChange
        {
            get { return _smallWD; }
            set
            {
                if (value < 0)
                    throw new ArgumentException("Delay should be 0 or bigger");
                _smallWD = value;
            }
        }
        public int LargeWDChange
        {
            get { return _largeWD; }
            set
            {
                if (value < 0)
                    throw new ArgumentException("Delay should be 0 or bigger");
                _largeWD = value;
            }
        }
    }

    /// <summary>
    /// When enabled, HFW replaces the beam's horizontal field width for the run, and the old width
    /// is restored in cleanup.
    /// </summary>
    [Serializable]
    public class SweepAutoFocusMagnificationSettings
    {
        private bool _enabled = false;
        private double _hfw = 1E-6;


        [XmlAttribute]
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        [XmlAttribute]
        public double HFW
        {
            get { return _hfw; }
            set { _hfw = value; }
        }
    }

    /// <summary>
    /// Builds output file names in OutputDirectory, or in the application base directory when it is
    /// null. Each name is joined with a backslash and prefixed by BaseOutputFileName.
    /// </summary>
    [Serializable]
    public class SweepAutoFocusMonitorSettings
    {
        private bool _enabled;
        private bool _saveImages;
        private string _outputPath;
        private bool _saveCurve;            
        private string _baseOutputFileName = "autofocus_";

        [XmlAttribute]
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public bool SaveImages
        {
            get { return _saveImages; }
            set { _saveImages = value; }
        }

        public bool SaveCurve
        {
            get { return _saveCurve; }
            set { _saveCurve = value; }
        }

        public string OutputDirectory
        {
            get { return _outputPath; }
            set { _outputPath = value; }
        }

        public string BaseOutputFileName
        {
            get { return _baseOutputFileName; }
            set { _baseOutputFileName = value; }
        }


        public string GetProcessResultsFileName()
        {
            return GetPath() + "\\" + BaseOutputFileName + "ProcessResults.txt";
        }

        public string GetImageFileName(int imageNumber)
        {
            // The image number is padded to three digits, so 12 becomes img012.tif; numbers over
            // 999 give more digits.
            return GetPath() + "\\" + BaseOutputFileName + string.Format("img{0}.tif", imageNumber.ToString("000"));
        }

        public string GetBaseImageFileName()
        {
            return GetPath() + "\\" + BaseOutputFileName + "img";
        }


        public string GetCurveFileName()
        {
            return GetPath() + "\\" + BaseOutputFileName + "Curve.csv";
        }

        private string GetPath()
        {
            if (OutputDirectory == null)
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
            else
            {
                return OutputDirectory;
            }
        }
    }

    /// <summary>
    /// Owns the image list passed in: Dispose disposes each image and empties the list, while the
    /// curves and settings are only referenced.
    /// </summary>
    [Serializable]
    public class SweepAutoFocusResults : AutoFocusResult, IDisposable
    {
        private readonly List<RawImage> images;
        private readonly SweepAutoFocusSettings settings;
        private readonly SharpnessCurve sampledCurve;
        private readonly SharpnessCurve fittedCurve;


        /// <summary>
        /// The optimum's working distance and sharpness become the base result's values, alongside
        /// the measured sharpness and the final image.
        /// </summary>
        public SweepAutoFocusResults(bool success, List<RawImage> images, SharpnessPoint optimum, double actualSharp, 
                                        RawImage finalImage, SweepAutoFocusSettings settings, 
                                        SharpnessCurve sampledCurve, SharpnessCurve fittedCurve)
            : base(success, optimum.WorkingDistance, optimum.Sharpness, actualSharp, finalImage)
        {
            this.images = images;
            this.settings = settings;
            this.sampledCurve = sampledCurve;
            this.fittedCurve = fittedCurve;
        }

        public List<RawImage> Images
        {
            get { return images; }
        }
        public SweepAutoFocusSettings Settings
        {
            get { return settings; }
        }

        public SharpnessCurve SampledCurve
        {
            get { return sampledCurve; }
        }

        public SharpnessCurve FittedCurve
        {
            get { return fittedCurve; }
        }

        public void Dispose()
        {
            if (images != null)
            {
                foreach (RawImage image in images)
                    image.Dispose();
                images.Clear();
            }
        }
    }

    /// <summary>
    /// Each section getter creates defaults when its field is null, so a document missing a section
    /// still deserializes to usable settings. These getters never return null; only
    /// SharpnessCriterion can be null.
    /// </summary>
    [Serializable]
    [XmlRoot(IsNullable=false)]
    public class SweepAutoFocusSettings
    {
        private SweepAutoFocusSweepSettings _sweep;
        private SweepAutoFocusDelaySettings _delays;
        private SweepAutoFocusCurveFitSettings _curveFit;
        private SweepAutoFocusMagnificationSettings _magnification;
        private ScanSettings _scanSettings;
        private SharpnessParameter _sharpnessCriterion;
        private SweepAutoFocusMonitorSettings _monitoring;

        #region Constructors
        public SweepAutoFocusSettings()
        { 
        }

        /// <summary>
        /// Goes through the Sweep setters, so a negative range or fewer than 2 steps throws here.
        /// </summary>
        public SweepAutoFocusSettings(double sweepRange, int numberOfSteps)
        {
            this.Sweep.SweepRange = sweepRange;
            this.Sweep.NumberOfSteps = numberOfSteps;
        }
        #endregion

        #region Public Properties

        public SweepAutoFocusSweepSettings Sweep
        {
            get 
            {
                if (_sweep == null)
                    _sweep = new SweepAutoFocusSweepSettings();
                return _sweep; 
            }
            set { _sweep = value; }
        }

        public SweepAutoFocusDelaySettings Delays
        {
            get
            {
                if (_delays == null)
                    _delays = new SweepAutoFocusDelaySettings();
                return _delays;
            }
            set { _delays = value; }
        }

        public SweepAutoFocusCurveFitSettings CurveFit
        {
            get
            {
                if (_curveFit == null)
                {
                    _curveFit = new SweepAutoFocusCurveFitSettings();
                    _curveFit.Enabled = false;
                }
                return _curveFit;
            }
            set { _curveFit = value; }
        }

        public SweepAutoFocusMagnificationSettings Magnification
        {
            get
            {
                if (_magnification == null)
                {
                    _magnification = new SweepAutoFocusMagnificationSettings();
                    _magnification.Enabled=false;
                }
                return _magnification;
            }
            set { _magnification = value; }
        }

        public SweepAutoFocusMonitorSettings Monitoring
        {
            get 
            {
                if (_monitoring == null)
                {
                    _monitoring = new SweepAutoFocusMonitorSettings();
                    _monitoring.Enabled = false;
                }
                return _monitoring; 
            }
            set { _monitoring = value; }
        }

        public SharpnessParameter SharpnessCriterion
        {
            get { return _sharpnessCriterion; }
            set { _sharpnessCriterion = value; }
        }

        public ScanSettings ScanSettings
        {
            get
            {
                if (_scanSettings == null)
                {
                    _scanSettings = MakeDefaultScanSettings();
                }
                return _scanSettings;
            }
            set { _scanSettings = value; }
        }
        #endregion

        #region Serialization / XML

        /// <summary>
        /// Serializes using XmlSerializer
        /// </summary>
        /// <returns>The object represented as XML niode</returns>
        public XmlDocument ToXml()
        {
            // Serializes into memory, rewinds the stream and loads it into a new XmlDocument
            // before closing the writer.
            MemoryStream xmlStream = new MemoryStream();
            StreamWriter writer = new StreamWriter(xmlStream, System.Text.Encoding.Default);
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            serializer.Serialize(writer, this);
            xmlStream.Position = 0;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlStream);
            writer.Close();
            return xmlDoc;
        }

        /// <summary>
        /// Re-instantiates SweepAutoFocusSettings from a given XmlNode using XmlSerializer
        /// </summary>
        public static SweepAutoFocusSettings FromXml(XmlNode xmlNode)
        {
            // The absolute path requires the owning document's root element to be
            // SweepAutoFocusSettings, as ToXml produces. That element's outer XML is then
            // deserialized on its own.
            XmlNode subNode = xmlNode.SelectSingleNode("/SweepAutoFocusSettings");
            StringReader reader = new StringReader(subNode.OuterXml);
            XmlSerializer serializer = new XmlSerializer(typeof(SweepAutoFocusSettings));
            SweepAutoFocusSettings settings = (SweepAutoFocusSettings)serializer.Deserialize(reader);

            return settings;
        }

        #endregion

        ScanSettings MakeDefaultScanSettings()
        {
            // Defaults are a 512 by 442 scan at 8 bits, one frame, the Mean8 filter and dwell time
            // 0.000001. The scan is limited to a reduced area starting at 0.25,0.25 with size 0.5
            // by 0.5, which is centred on 0.5,0.5.
            ScanSettings scanSettings = new ScanSettings();
            scanSettings.DwellTime = 0.000001;
            scanSettings.ScanMode = ScanMode.ReducedArea;
            scanSettings.ScanResolution = new ScanResolution(512, 442);
            scanSettings.ColorDepth = 8;
            scanSettings.ReducedArea = new Rect(0.25, 0.25, 0.5, 0.5);
            scanSettings.Filter = FilterType.Mean8;
            scanSettings.NumberOfFrames = 1;

            return scanSettings;
        }
    }

    /// <summary>
    /// Setters validate the values: the range must be zero or more and the step count at least 2.
    /// The constructor with arguments uses the setters, so the same checks apply there.
    /// </summary>
    [Serializable]
    public class SweepAutoFocusSweepSettings
    {
        private bool _reverseSweep = false;
        /// <summary>
        /// The default range is split evenly around the current working distance in GetStartStopWD
        /// and sampled in 15 steps.
        /// </summary>
        private double _sweepRange = 30E-6;
        private int _numSteps = 15;

        #region Constructors
        public SweepAutoFocusSweepSettings()
        {
        }

        public SweepAutoFocusSweepSettings(double sweepRange, int numberOfSteps)
        {
            this.SweepRange = sweepRange;
            this.NumberOfSteps = numberOfSteps;
        }
        #endregion

        #region Public Properties

        public double SweepRange
        {
            get { return _sweepRange; }
            set { 
                if (value < 0)
                    throw new ArgumentException("Range cannot be negative");
                _sweepRange = value; 
            }
        }
        public int NumberOfSteps
        {
            get { return _numSteps; }
            set {
                if (value < 2)
                    throw new ArgumentException("Number of steps should be bigger than 1");
                _numSteps = value; 
            }
        }
        public bool ReverseSweepDirection
        {
            get { return _reverseSweep; }
            set { _reverseSweep = value; }
        }
        #endregion
    }
}
