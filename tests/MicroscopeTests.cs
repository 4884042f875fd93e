/*
 * Drives the autofocus library against the simulated microscope, whose single instance every test
 * shares. It covers sweeps, including clamping at the working-distance limit, and what autofocus
 * leaves on the beam and image source. It also covers the temporary field width, state
 * preservation, abort and the monitoring files.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BitMiracle.LibTiff.Classic;
using Rendario.Applications.SAL;
using Rendario.Applications.SAL.Imaging;
using Rendario.Common.Metadata;
using Xunit;

namespace RENDARIO.Applications.AIA.AutoFocus.Tests
{
    public class MicroscopeTests
    {
        [Fact]
        public void SweepFindsTheSharpestImageNearestTheFocus()
        {
            // Fifteen steps of 2 µm give 16 samples. The one nearest the focus is at most 1 µm
            // away, and the extra 0.01 µm absorbs rounding.
            SharpnessCurve curve = Specimen.Sweeper().Sweep(0.009985, 0.010015, 15);

            Assert.Equal(16, curve.Count);
            Assert.InRange(curve.Maximum.WorkingDistance, Specimen.InFocusWD - 1.01E-6, Specimen.InFocusWD + 1.01E-6);
        }

        [Fact]
        public void SweepPastALogicalLimitRecordsTheClampedWorkingDistances()
        {
            SharpnessCurve curve = Specimen.Sweeper().Sweep(0.0496, 0.0504, 4);

            // Steps of 0.2 mm ask for 0.0496 through 0.0504. The simulated working distance is
            // built with 0.05 as its upper limit, so the last three requests are clamped and
            // recorded as 0.05.
            Assert.Equal(new[] { 0.0496, 0.0498, 0.05, 0.05, 0.05 },
                         curve.ToArray().Select(point => System.Math.Round(point.WorkingDistance, 9)));
            Assert.Equal(0.05, Specimen.Beam.WorkingDistance.TargetValue);
        }

        [Fact]
        public void AutoFocusLeavesTheBeamAtTheSharpestWorkingDistance()
        {
            SweepAutoFocus autoFocus = Specimen.AutoFocus();
            IImageDataSource source = Microscope.GetMicroscopeInterface().Imaging.ImageDataSourceManager.GetDefaultImageDataSource(BeamType.ElectronBeam);
            // The source is scanning before autofocus starts, so the state check afterward shows
            // that autofocus put it back.
            source.StartAcquiring();

            Assert.True(autoFocus.AutoFocus());

            Assert.Equal(ImageDataSourceState.Scanning, source.GetState());
            Assert.InRange(autoFocus.Result.WorkingDistance, Specimen.InFocusWD - Specimen.SweepStep, Specimen.InFocusWD + Specimen.SweepStep);
            Assert.Equal(autoFocus.Result.WorkingDistance, Specimen.Beam.WorkingDistance.TargetValue);
            // Curve fitting is off by default, so the result is one of the sampled points.
            Assert.False(autoFocus.UsedCurveFitting);
            // The default scan settings grab the central half of the 512 x 442 frame.
            Assert.Equal(256, autoFocus.Result.Image.Descriptor.Width);
            Assert.Equal(221, autoFocus.Result.Image.Descriptor.Height);
            Assert.False(autoFocus.IsRunning);
        }

        [Fact]
        public void MagnificationOverrideTakesTheImagesAtItsFieldWidthAndPutsTheOldOneBack()
        {
            SweepAutoFocus autoFocus = Specimen.AutoFocus();
            autoFocus.Settings.Magnification.Enabled = true;
            autoFocus.Settings.Magnification.HFW = 5E-6;
            double fieldWidth = Specimen.Beam.HorizontalFieldWidth.TargetValue;
            List<double> fieldWidths = new List<double>();
            // ImageUpdate fires once per image, so this records the field width in effect for each
            // of the 16 images.
            autoFocus.ImageUpdate += (sender, ev) => fieldWidths.Add(Specimen.Beam.HorizontalFieldWidth.TargetValue);

            Assert.True(autoFocus.AutoFocus());

            Assert.Equal(Enumerable.Repeat(5E-6, 16), fieldWidths);
            Assert.Equal(fieldWidth, Specimen.Beam.HorizontalFieldWidth.TargetValue);

            // A report into a missing folder throws after the sweep; the field width still goes back.
            autoFocus.Settings.Monitoring.Enabled = true;
            autoFocus.Settings.Monitoring.OutputDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Assert.Throws<DirectoryNotFoundException>(() => autoFocus.AutoFocus());
            Assert.Equal(fieldWidth, Specimen.Beam.HorizontalFieldWidth.TargetValue);
            // IsRunning is cleared even though AutoFocus ended with an exception.
            Assert.False(autoFocus.IsRunning);
        }

        [Fact]
        public void StatePreserverRestoresTheScanSettingsAndTheScanState()
        {
            IImageDataSource source = Microscope.GetMicroscopeInterface().Imaging.ImageDataSourceManager.GetDefaultImageDataSource(BeamType.ElectronBeam);
            AutoFocusStatePreserver preserver = new AutoFocusStatePreserver();
            source.StartAcquiring();
            // The snapshot is taken while scanning with the original settings.
            preserver.Preserve();
            ScanSettings[] before = { source.ReadCurrentScanSettings(), source.ReadFullFrameScanSettings(), source.ReadReducedAreaScanSettings() };
            ScanSettings changed = new SweepAutoFocusSettings().ScanSettings;
            changed.DwellTime = 7E-6;
            // Both the current and the full-frame settings change, so Restore must put back more
            // than one set.
            source.StartAcquiring(changed);
            source.ApplyFullFrameScanSettings(changed);

            preserver.Restore();

            ScanSettings[] after = { source.ReadCurrentScanSettings(), source.ReadFullFrameScanSettings(), source.ReadReducedAreaScanSettings() };
            Assert.Equal(before.Select(s => s.DwellTime), after.Select(s => s.DwellTime));
            Assert.Equal(before.Select(s => s.ScanMode), after.Select(s => s.ScanMode));
            Assert.Equal(ImageDataSourceState.Scanning, source.GetState());

            source.StopAcquiring();
            // Preserving while idle and then starting checks that Restore returns the source to
            // idle, not just to some running state.
            preserver.Preserve();
            source.StartAcquiring();
            preserver.Restore();
            Assert.Equal(ImageDataSourceState.Idle, source.GetState());
            // Leaves the shared source scanning again, as this test had it before the idle check.
            source.StartAcquiring();
        }

        [Fact]
        public void AbortDuringTheSweepEndsTheAutoFocusWithoutAResult()
        {
            SweepAutoFocus autoFocus = Specimen.AutoFocus();
            int images = 0;
            autoFocus.ImageUpdate += (sender, ev) =>
            {
                if (++images == 3)
                    autoFocus.Abort();
            };

            Assert.False(autoFocus.AutoFocus());

            Assert.Null(autoFocus.Result);
            Assert.False(autoFocus.IsRunning);
            // No sample is taken after the abort, so the curve stops at the three images already
            // seen.
            Assert.Equal(3, autoFocus.SampledCurve.Count);
        }

        [Fact]
        public void MonitoringWritesTheReportTheCurvesAndTheImages()
        {
            string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            SweepAutoFocus autoFocus = Specimen.AutoFocus();
            autoFocus.Settings.CurveFit.Enabled = true;
            autoFocus.Settings.Monitoring.Enabled = true;
            autoFocus.Settings.Monitoring.SaveCurve = true;
            autoFocus.Settings.Monitoring.SaveImages = true;
            autoFocus.Settings.Monitoring.OutputDirectory = directory;

            Assert.True(autoFocus.AutoFocus());

            string report = File.ReadAllText(Path.Combine(directory, "autofocus_ProcessResults.txt"));
            Assert.Contains("Autofocus result: OK", report);
            // The report must contain the result formatted the way string concatenation formats a
            // double.
            Assert.Contains("Optimum working distance: " + autoFocus.Result.WorkingDistance, report);
            Assert.Equal(16, SharpnessCurve.Load(Path.Combine(directory, "autofocus_Curve.csv")).Count);
            Assert.Equal(autoFocus.FittedCurve.Count, SharpnessCurve.Load(Path.Combine(directory, "autofocus_Curve_fit.csv")).Count);
            Assert.Equal(16, autoFocus.SweepAutoFocusResults.Images.Count);
            Assert.True(File.Exists(Path.Combine(directory, "autofocus_img000.tif")));
            // The saved image keeps the reduced-area size of 256 by 221.
            using (Tiff tiff = Tiff.Open(Path.Combine(directory, "autofocus_img015.tif"), "r"))
            {
                Assert.Equal(256, tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt());
                Assert.Equal(221, tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt());
            }
            Directory.Delete(directory, true);
        }
    }
}
