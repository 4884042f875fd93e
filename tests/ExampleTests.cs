/*
 * Runs the command-line example in process and checks its exit code and printed output. A missing
 * or non-numeric working distance must print the usage text. A given settings file must be honored
 * end to end, from the printed sweep lines to the files the run writes.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace RENDARIO.Applications.AIA.AutoFocus.Tests
{
    public class ExampleTests
    {
        /// <summary>
        /// Runs the example's Main and returns its exit code and what it printed.
        /// </summary>
        static int Run(out string output, params string[] args)
        {
            TextWriter console = Console.Out;
            TextWriter errors = Console.Error;
            StringWriter writer = new StringWriter();
            // Both streams go to one writer, so text sent to either one is captured in order.
            Console.SetOut(writer);
            Console.SetError(writer);
            try
            {
                return AutoFocusExample.Program.Main(args);
            }
            finally
            {
                // Restoring in finally puts the real console back even if Main throws, so later
                // tests still print normally.
                Console.SetOut(console);
                Console.SetError(errors);
                output = writer.ToString();
            }
        }

        [Fact]
        public void AMissingOrNonNumericWorkingDistancePrintsTheUsage()
        {
            string output;

            Assert.NotEqual(0, Run(out output));
            Assert.Contains("Usage", output);
            Assert.NotEqual(0, Run(out output, "ten"));
            Assert.Contains("Usage", output);
        }

        [Fact]
        public void TheExampleFocusesWithTheSettingsFileItIsGiven()
        {
            string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            SweepAutoFocusSettings settings = new SweepAutoFocusSettings();
            settings.Delays.SmallWDChange = 0;
            settings.Delays.LargeWDChange = 0;
            settings.CurveFit.Enabled = true;
            settings.Monitoring.Enabled = true;
            settings.Monitoring.SaveImages = true;
            settings.Monitoring.OutputDirectory = directory;
            Directory.CreateDirectory(directory);
            string settingsFile = Path.Combine(directory, "settings.xml");
            settings.ToXml().Save(settingsFile);
            Specimen.Place();
            string output;

            Assert.Equal(0, Run(out output, "0.010006", settingsFile));

            // Each of the 16 sweep images prints one line starting with WD.
            Assert.Equal(16, output.Split('\n').Count(line => line.StartsWith("WD ")));
            Assert.Contains("Used curve fitting: True", output);
            Assert.InRange(Specimen.Beam.WorkingDistance.TargetValue, Specimen.InFocusWD - Specimen.SweepStep, Specimen.InFocusWD + Specimen.SweepStep);
            Assert.True(File.Exists(Path.Combine(directory, "autofocus_ProcessResults.txt")));
            // Saved images are numbered from 000, so the 16th image is img015.
            Assert.True(File.Exists(Path.Combine(directory, "autofocus_img015.tif")));
            Directory.Delete(directory, true);
        }
    }
}
