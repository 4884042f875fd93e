using Rendario.Applications.SAL;
using Rendario.Applications.SAL.Beams;
using Rendario.Common.Quantities;
using Rendario.Imaging;
using RENDARIO.Applications.AIA.AutoFocus;
using RENDARIO.Applications.AIA.AutoFocus.Sharpness;
using Xunit;

// The tests share the one simulated microscope, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RENDARIO.Applications.AIA.AutoFocus.Tests
{
    /// <summary>
    /// Places the simulated specimen and makes the library's parts the way a caller does.
    /// </summary>
    static class Specimen
    {
        public const double InFocusWD = 0.010006;
        public const double SweepStep = 2E-6;

        public static IElectronBeam Beam
        {
            get { return Microscope.GetMicroscopeInterface().Beams.ElectronBeam; }
        }

        /// <summary>
        /// Puts the specimen in focus at InFocusWD and the beam at 0.010 m, where it starts.
        /// </summary>
        public static void Place()
        {
            Microscope.InFocusWorkingDistance = InFocusWD;
            Beam.WorkingDistance.TargetValueNoDegauss = (Length)0.010;
        }

        public static SweepAutoFocus AutoFocus()
        {
            Place();
            SweepAutoFocus autoFocus = new SweepAutoFocus(new Variance());
            autoFocus.Settings.Delays.SmallWDChange = 0;
            autoFocus.Settings.Delays.LargeWDChange = 0;
            return autoFocus;
        }

        public static FocusSweeper Sweeper()
        {
            Place();
            FocusSweeper sweeper = new FocusSweeper(new Variance());
            sweeper.SmallWdStepDelay = 0;
            sweeper.LargeWdStepDelay = 0;
            return sweeper;
        }

        /// <summary>
        /// An image of the specimen in focus.
        /// </summary>
        public static RawImage FocusedImage()
        {
            FocusSweeper sweeper = Sweeper();
            Beam.WorkingDistance.TargetValueNoDegauss = (Length)InFocusWD;
            return sweeper.GrabImage();
        }
    }
}
