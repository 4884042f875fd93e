// Stand-in for the microscope API (Rendario.Applications.SAL): a simulated microscope, with only
// what the autofocus library calls. Its electron beam and image source act on one shared state;
// the images show a fixed specimen that is in focus at InFocusWorkingDistance. See README.md.
using Rendario.Applications.SAL.Beams;
using Rendario.Applications.SAL.Imaging;

namespace Rendario.Applications.SAL
{
    /// <summary>
    /// The microscope's parts.
    /// </summary>
    public interface IMicroscope
    {
        MicroscopeImaging Imaging { get; }
        MicroscopeBeams Beams { get; }
    }

    /// <summary>
    /// Entry point to the simulated microscope.
    /// </summary>
    public static class Microscope
    {
        private static double _inFocusWorkingDistance = 0.010;
        private static readonly IMicroscope _microscope = new SimulatedMicroscope();

        /// <summary>
        /// The working distance, in metres, at which the simulated specimen is in focus. This is
        /// the stand-in's setting, for a caller to place the specimen.
        /// </summary>
        public static double InFocusWorkingDistance
        {
            get { return _inFocusWorkingDistance; }
            set { _inFocusWorkingDistance = value; }
        }

        /// <summary>
        /// Returns the one microscope, shared by every caller.
        /// </summary>
        public static IMicroscope GetMicroscopeInterface()
        {
            return _microscope;
        }

        private class SimulatedMicroscope : IMicroscope
        {
            private readonly MicroscopeImaging _imaging;
            private readonly MicroscopeBeams _beams;

            public SimulatedMicroscope()
            {
                WorkingDistanceProperty workingDistance = new WorkingDistanceProperty(0.010, 0.001, 0.05);
                ImageDataSource imageDataSource = new ImageDataSource(workingDistance);
                _imaging = new MicroscopeImaging(new ImageDataSourceManager(imageDataSource));
                _beams = new MicroscopeBeams(new SimulatedElectronBeam(workingDistance, new Scanning(imageDataSource)));
            }

            public MicroscopeImaging Imaging { get { return _imaging; } }

            public MicroscopeBeams Beams { get { return _beams; } }
        }
    }

    /// <summary>
    /// The imaging part of the microscope.
    /// </summary>
    public class MicroscopeImaging
    {
        private readonly ImageDataSourceManager _imageDataSourceManager;

        internal MicroscopeImaging(ImageDataSourceManager imageDataSourceManager)
        {
            _imageDataSourceManager = imageDataSourceManager;
        }

        public ImageDataSourceManager ImageDataSourceManager { get { return _imageDataSourceManager; } }
    }

    /// <summary>
    /// The beams of the microscope.
    /// </summary>
    public class MicroscopeBeams
    {
        private readonly IElectronBeam _electronBeam;

        internal MicroscopeBeams(IElectronBeam electronBeam)
        {
            _electronBeam = electronBeam;
        }

        public IElectronBeam ElectronBeam { get { return _electronBeam; } }
    }
}
