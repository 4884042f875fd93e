/*
 * Reads the in-focus working distance from the first argument and places the simulated specimen
 * there, then runs a sweep autofocus that scores images by the "Variance" sharpness measure,
 * loading its settings from an XML file when a second argument is given. Each image reported
 * during the run is printed with its working distance and sharpness, then the outcome and the
 * beam's working distance are printed.
 */
using System;
using System.Globalization;
using System.Xml;
using Rendario.Applications.SAL;
using RENDARIO.Applications.AIA.AutoFocus;

namespace AutoFocusExample
{
    /// <summary>
    /// Runs the sweep autofocus on the simulated microscope, the way a caller does.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            double inFocusWD;
            // Parsing uses the invariant culture, so "0.0105" reads the same under any locale; a
            // missing or unparsable argument exits with code 1.
            if (args.Length < 1 || !double.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out inFocusWD))
            {
                Console.Error.WriteLine("Usage: AutoFocusExample <in-focus WD in metres> [settings.xml]");
                return 1;
            }

            // Place the simulated specimen.
            Microscope.InFocusWorkingDistance = inFocusWD;

            SweepAutoFocus autoFocus = new SweepAutoFocus(SharpnessFactory.Create("Variance"));
            // Without a second argument the settings are left unchanged.
            if (args.Length > 1)
            {
                XmlDocument settingsXml = new XmlDocument();
                settingsXml.Load(args[1]);
                autoFocus.Settings = SweepAutoFocusSettings.FromXml(settingsXml);
            }
            autoFocus.ImageUpdate += delegate(object sender, ImageUpdateEventArgs ev)
            {
                Console.WriteLine("WD {0} m: sharpness {1}", ev.WorkingDistance, ev.Sharpness);
            };

            bool success = autoFocus.AutoFocus();

            Console.WriteLine("Autofocus succeeded: {0}", success);
            if (success)
            {
                // Result is read only when AutoFocus returned true.
                Console.WriteLine("Working distance: {0} m", autoFocus.Result.WorkingDistance);
                Console.WriteLine("Assumed sharpness: {0}", autoFocus.Result.AssumedSharpness);
                Console.WriteLine("Actual sharpness: {0}", autoFocus.Result.ActualSharpness);
                Console.WriteLine("Used curve fitting: {0}", autoFocus.UsedCurveFitting);
            }
            // Printed whether or not the autofocus succeeded.
            Console.WriteLine("Beam working distance now: {0} m",
                              Microscope.GetMicroscopeInterface().Beams.ElectronBeam.WorkingDistance.TargetValue);
            // Exit codes: 0 success, 1 usage error, 2 autofocus failed.
            return success ? 0 : 2;
        }
    }
}
