/*
 * Exercises the curve side of the autofocus library: polynomial fits over a window of samples, the
 * least-squares solver, how SweepAutoFocus reports a fit or falls back to the best sample, saving
 * and loading curves, and curve queries. It also round-trips the settings through XML, checks that
 * autofocus builds the criterion they name, and checks that out-of-range settings throw. Parabola
 * gives a curve with a known vertex, while the autofocus tests run on the shared simulated
 * specimen.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using RENDARIO.Applications.AIA.AutoFocus.MathUtils;
using RENDARIO.Applications.AIA.AutoFocus.Sharpness;
using Xunit;

namespace RENDARIO.Applications.AIA.AutoFocus.Tests
{
    public class CurveTests
    {
        /// <summary>
        /// y = 5 - 1e9 * (x - 0.010004)^2, sampled every 2 µm from 0.009985 to 0.010015.
        /// </summary>
        static SharpnessCurve Parabola()
        {
            SharpnessCurve curve = new SharpnessCurve();
            for (int i = 0; i < 16; i++)
            {
                // Sample 0 is at 0.009985 and sample 15 at 0.010015, so sample 9 is at 0.010003
                // and the vertex at 0.010004 lies between samples 9 and 10.
                double wd = 0.009985 + Specimen.SweepStep * i;
                curve.Add(wd, 5 - 1E9 * (wd - 0.010004) * (wd - 0.010004));
            }
            return curve;
        }

        [Fact]
        public void PolynomialFitSamplesTheWindowAndFindsTheVertex()
        {
            SharpnessCurveFitter fitter = new SharpnessCurveFitter(Parabola());
            fitter.ResolutionUpscaler = 10;

            // Order 2 around sample 9 with width 4 uses samples 7 to 11, which is 0.009999 to
            // 0.010007. The upscaler splits those 4 intervals into 40, giving 41 points 0.2 µm
            // apart, and 0.010004 is exactly the 26th of them.
            SharpnessCurve fit = fitter.PolynomialFit(2, 9, 4);

            Assert.Equal(41, fit.Count);
            Assert.Equal(0.009999, fit[0].WorkingDistance, 12);
            Assert.Equal(0.010007, fit[40].WorkingDistance, 12);
            Assert.InRange(fit.Maximum.WorkingDistance, 0.010004 - 1E-7, 0.010004 + 1E-7);
        }

        [Fact]
        public void PolynomialFitNeedsOrderPlusOnePoints()
        {
            SharpnessCurveFitter fitter = new SharpnessCurveFitter(Parabola());

            // At sample 0 the window is cut to samples 0 to 2, which is three points. That is too
            // few for a cubic, which needs four, but enough for a quadratic, whose fit returns 3
            // points.
            Assert.Throws<ArgumentOutOfRangeException>(() => fitter.PolynomialFit(3, 0, 4));
            Assert.Equal(3, fitter.PolynomialFit(2, 0, 4).Count);
            // A width of 0 leaves sample 5 alone, which an order-0 fit accepts and returns at that
            // sample's working distance.
            SharpnessCurve onePoint = fitter.PolynomialFit(0, 5, 0);
            Assert.Equal(Parabola()[5].WorkingDistance, onePoint.ToArray().Single().WorkingDistance);
        }

        [Fact]
        public void LeastSquaresFitThrowsWhenTheXValuesDoNotDetermineThePolynomial()
        {
            ICurveFit fit = new LeastSquaresFit(2);
            // Two of the x values are equal, leaving two distinct x values for a quadratic's three
            // coefficients.
            fit.Add(0.01, 1);
            fit.Add(0.01, 2);
            fit.Add(0.02, 3);

            Assert.Throws<InvalidOperationException>(() => fit.Fit(0.01));
        }

        [Fact]
        public void AutoFocusWithCurveFittingReportsTheFit()
        {
            SweepAutoFocus autoFocus = Specimen.AutoFocus();
            autoFocus.Settings.CurveFit.Enabled = true;
            // The reversed sweep runs from the largest working distance down, which the last
            // assertion checks on the sampled curve.
            autoFocus.Settings.Sweep.ReverseSweepDirection = true;

            Assert.True(autoFocus.AutoFocus());

            Assert.True(autoFocus.UsedCurveFitting);
            Assert.Equal(autoFocus.FittedCurve.Maximum.WorkingDistance, autoFocus.Result.WorkingDistance);
            Assert.InRange(autoFocus.Result.WorkingDistance, Specimen.InFocusWD - Specimen.SweepStep, Specimen.InFocusWD + Specimen.SweepStep);
            Assert.True(autoFocus.SampledCurve[0].WorkingDistance > autoFocus.SampledCurve[15].WorkingDistance);
        }

        [Fact]
        public void AutoFocusFallsBackToTheBestSampleWhenTheFitFails()
        {
            SweepAutoFocus autoFocus = Specimen.AutoFocus();
            autoFocus.Settings.CurveFit.Enabled = true;
            // With zero points the fit fails, so the result must come from the sampled curve and
            // no fitted curve is kept.
            autoFocus.Settings.CurveFit.NumberOfPoints = 0;

            Assert.True(autoFocus.AutoFocus());

            Assert.False(autoFocus.UsedCurveFitting);
            Assert.Null(autoFocus.FittedCurve);
            Assert.Equal(autoFocus.SampledCurve.Maximum.WorkingDistance, autoFocus.Result.WorkingDistance);
        }

        [Fact]
        public void SharpnessCurveSavesAndLoads()
        {
            SharpnessCurve curve = Parabola();
            string fileName = Path.Combine(Path.GetTempPath(), "parabola.csv");

            curve.Save(fileName);
            SharpnessCurve loaded = SharpnessCurve.Load(fileName);

            // The file holds 15 significant digits, so the points come back as the text they were saved as.
            Assert.Equal(curve.ToArray().Select(point => point.ToString()), loaded.ToArray().Select(point => point.ToString()));
            // Load names the curve after the file, without its folder or extension.
            Assert.Equal("parabola", loaded.Name);
            // A file holding only this text is rejected with an IOException.
            File.WriteAllText(fileName, "0.01;5");
            Assert.Throws<IOException>(() => SharpnessCurve.Load(fileName));
            File.Delete(fileName);
        }

        [Fact]
        public void SharpnessCurveFindsCrossingsNormalizesAndSortsKeepingTheMaximum()
        {
            SharpnessCurve curve = new SharpnessCurve();
            curve.Add(0.003, 2);
            curve.Add(0.001, 4);
            curve.Add(0.002, 6);
            curve.Add(0.004, 3);

            // Normalization maps the minimum 2 to 0 and the maximum 6 to 1, so 4 becomes 0.5 and 3
            // becomes 0.25, in the order the points were added.
            Assert.Equal(new[] { 0, 0.5, 1, 0.25 }, curve.NormalizeSharpness().ToArray().Select(point => point.Sharpness));
            // In working-distance order the sharpness runs 4, 6, 2, 3. Level 5 is crossed halfway
            // from 0.001 to 0.002 and a quarter of the way from 0.002 to 0.003, while the last
            // pair never reaches it.
            Assert.Equal(new[] { 0.0015, 0.00225 }, curve.FindWorkingDistance(5).Select(point => Math.Round(point.WorkingDistance, 9)));
            // The points now come out sorted and still hold their raw sharpness, so Maximum and
            // Minimum use the unnormalized values.
            Assert.Equal(new[] { 0.001, 0.002, 0.003, 0.004 }, curve.ToArray().Select(point => point.WorkingDistance));
            Assert.Equal(new SharpnessPoint(0.002, 6), curve.Maximum);
            Assert.Equal(new SharpnessPoint(0.003, 2), curve.Minimum);
        }

        [Fact]
        public void SettingsSurviveXmlAndTheirCriterionIsTheOneAutoFocusUses()
        {
            SweepAutoFocusSettings settings = new SweepAutoFocusSettings(20E-6, 10);
            settings.Sweep.ReverseSweepDirection = true;
            settings.Delays.SmallWDChange = 0;
            settings.Delays.LargeWDChange = 0;
            settings.CurveFit.Enabled = true;
            settings.CurveFit.Order = 3;
            settings.CurveFit.NumberOfPoints = 7;
            settings.Magnification.HFW = 5E-6;
            settings.Monitoring.OutputDirectory = "out";
            settings.Monitoring.BaseOutputFileName = "af_";
            settings.ScanSettings.ReducedArea = new Rect(0.1, 0.2, 0.3, 0.4);
            settings.SharpnessCriterion = new SharpnessParameter("LocalVarianceSharpness", typeof(Variance).Namespace,
                                                                 "RENDARIO.Applications.AIA.AutoFocus");

            SweepAutoFocusSettings loaded = SweepAutoFocusSettings.FromXml(settings.ToXml());

            Assert.Equal(settings.ToXml().OuterXml, loaded.ToXml().OuterXml);
            Assert.Equal(new Rect(0.1, 0.2, 0.3, 0.4), loaded.ScanSettings.ReducedArea);
            Assert.Equal(3, loaded.CurveFit.Order);
            SweepAutoFocus autoFocus = Specimen.AutoFocus();
            autoFocus.Settings = loaded;
            // Running with the loaded settings must build the criterion they name rather than a
            // default one.
            Assert.True(autoFocus.AutoFocus());
            Assert.IsType<LocalVarianceSharpness>(autoFocus.Sharpness);
        }

        [Fact]
        public void SettingsRejectValuesOutOfRange()
        {
            SweepAutoFocusSettings settings = new SweepAutoFocusSettings();

            // Assert.Throws matches the exact type, so the three later setters throw
            // ArgumentException itself.
            Assert.Throws<ArgumentOutOfRangeException>(() => settings.CurveFit.Order = 13);
            Assert.Throws<ArgumentException>(() => settings.Sweep.NumberOfSteps = 1);
            Assert.Throws<ArgumentException>(() => settings.Sweep.SweepRange = -1E-6);
            Assert.Throws<ArgumentException>(() => settings.Delays.SmallWDChange = -1);
        }
    }
}
