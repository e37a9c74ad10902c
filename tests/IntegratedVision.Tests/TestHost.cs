using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ABBInternal.GUISupport;
using RobotStudio.API.Internal;
using Xunit;

namespace IntegratedVision.Tests
{
    /// <summary>
    /// The host example on a copy of the station (in a folder of its own, with its own options), driven
    /// as a user types to it. Message boxes are answered from <see cref="Answer"/> and recorded.
    /// </summary>
    internal static class TestHost
    {
        internal static string Folder { get; } = Path.Combine(Path.GetTempPath(), "iv-tests-" + Process.GetCurrentProcess().Id);

        internal static string StationFile => Path.Combine(Folder, "station.xml");

        internal static List<string> Messages { get; } = new List<string>();

        internal static DialogResult Answer { get; set; } = DialogResult.Yes;

        static TestHost()
        {
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "station");
            Directory.CreateDirectory(Path.Combine(Folder, "jobs"));
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                File.Copy(file, Path.Combine(Folder, file.Substring(source.Length + 1)), true);
            }

            ApiConfiguration.LocalAppDataDirectory = Path.Combine(Folder, "appdata");
            ShellTaskDialog.Answer = text => { Messages.Add(text); return Answer; };
            Host.Program.Setup(StationFile);
            // An emulator that Vision left running ends with the tests.
            AppDomain.CurrentDomain.DomainUnload += (s, e) => EndEmulator();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => EndEmulator();
        }

        private static void EndEmulator()
        {
            try
            {
                EmulatorServices.CameraEmulator?.Kill();
            }
            catch (InvalidOperationException)
            {
            }
        }

        internal static string Run(string command) => Host.Program.Run(command);

        /// <summary>Processes window messages until the condition holds (the add-in's awaits continue there).</summary>
        internal static void Pump(Func<bool> until, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!until() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }

            Assert.True(until(), "timed out");
        }

        /// <summary>Opens Integrated Vision, as the Vision button does, unless it is open.</summary>
        internal static void StartVision()
        {
            var vision = ABB.Robotics.RobotStudio.Environment.CommandBarButton.FromID("IntegratedVision");
            if (vision.QueryEnabled())
            {
                Run("click IntegratedVision");
                Pump(() => !vision.QueryEnabled());
            }
        }

        /// <summary>Vision open, CAM1 (PartCam) selected and connected as a user does it; the document window.</summary>
        internal static EasyBuilderDocumentWindow ConnectPartCam()
        {
            StartVision();
            Run("select IRC5_1/VisionSystem/CAM1");
            Pump(() => ABB.Robotics.RobotStudio.Environment.CommandBarButton.FromID("Connect").QueryEnabled());
            Assert.Equal("done", Run("click Connect"));
            return EasyBuilderDocumentWindow.ActiveEasyBuilderDisplay;
        }

        /// <summary>Runs a command that opens a modal dialog; act gets the dialog once it is shown and must close it.</summary>
        internal static string RunWithDialog(string command, Action<Form> act)
        {
            Form shown = null;
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (dialog != null && shown == null)
                {
                    shown = dialog;
                    timer.Stop();
                    act(dialog);
                }
            };
            timer.Start();
            try
            {
                return Run(command);
            }
            finally
            {
                timer.Dispose();
                Assert.NotNull(shown);
            }
        }

        /// <summary>Edits a sensor of the station copy and reloads the wire from it; returns the sensor as it was.</summary>
        internal static XElement EditSensor(string mac, Action<XElement> edit)
        {
            XDocument doc = XDocument.Load(StationFile, LoadOptions.PreserveWhitespace);
            XElement sensor = doc.Root.Elements("sensor").Single(e => (string)e.Attribute("mac") == mac);
            var before = new XElement(sensor);
            edit(sensor);
            doc.Save(StationFile);
            Cognex.InSight.Net.SensorNetwork.Load(StationFile);
            return before;
        }

        internal static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();
    }
}
