/*
 * Automated tests for forms and components in the 3D CAD module. Each test opens a SolidWorks part
 * or assembly, drives Flux through key presses, globs and FormsDlg, and asserts that Flux has not
 * crashed. Results are checked with scripts run inside Flux and with files in the Flux data
 * folder. Flux data is reset once before the fixture. Tests that add a component or form then
 * delete the written file and run Flux.Component.Flush, so later runs start without that entry.
 */
namespace FluxTester
{
    using FlaUI.Core;
    using FlaUI.Core.AutomationElements;
    using FlaUI.Core.Conditions;
    using FlaUI.Core.Definitions;
    using FlaUI.Core.Input;
    using FlaUI.Core.Tools;
    using FlaUI.Core.WindowsAPI;
    using FlaUI.UIA3;
    using Flit;
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;

    [TestFixture (4, "Forms and Components", Module = "3D CAD")]
    class FormsOrComponents
    {
        static string tData = Utils.tData;
        static string fluxPath = Utils.fluxPath;
        static string fluxDataPath = Utils.fluxDataPath;

        [TestInitialize]
        public void Setup()
        {
        }
        [FixtureInitialize]
        public static void PreSetup()
        {
            // Runs once for the whole fixture, not once per test, so the tests share whatever data
            // the earlier tests leave behind.
            Utils.ResetFluxData();
        }
        [TestCleanUp]
        public void TearDown()
        {
        }
        [Test (43, "Flux should NOT crash when parts with components are sheet metallized", Type = TestType.AutoMation)]
        public void Test_C84512()
        {
            Utils.OpenFile (tData + "C17372.sldprt");
            var window = Utils.MainWin;
            window.Focus ();
            Utils.Type ('3');

            Assert.False (Utils.FluxCrashed ());
            // The script writes "yes" or "no" to test.tmp in tempPath. The test waits two seconds,
            // reads the file and expects exactly "yes".
            Utils.RunScript ("var r = Flux.PartEditor.Current.Part.Model != null? \"yes\":\"no\"; System.IO.File.WriteAllText (@\"" + Utils.tempPath + "test.tmp\", r); ");
            Thread.Sleep (2000);
            string t = File.ReadAllText (Utils.tempPath + "test.tmp");
            Assert.True (t == "yes");
        }
        /// =========================================================
        /// <summary>Components should be flushed to DB */
        /// </summary>

        [Test (44, "Flux should NOT crash when adding components to DB", Type = TestType.MathGeometryLogic)]
        public void Test_C122198()
        {
            Utils.OpenFile (tData + "assem1.sldasm");
            var window = Utils.MainWin;
            window.Focus ();
            Utils.Type ('x');
            var partTabBar = window.FindFirstChild (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)));

            // Polls once a second for up to ten seconds until the tab bar holds at least ten tabs,
            // then continues either way.
            Retry.WhileTrue (() => partTabBar.FindAllChildren ().Length < 10, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds (1));
            var sldcomps = partTabBar.FindAllChildren ();

            Assert.IsNotNull (sldcomps, "Components not exploded.");

            // First throws when no tab name contains this text.
            var tab1 = sldcomps.First (a => a.Name.Contains ("540-090 Pro-Con-1"));
            Assert.IsNotNull (tab1, "Component not displayed.");
            var w = tab1.BoundingRectangle.Width;
            tab1.Click ();

            var mPara = window.FindFirstDescendant (a => a.ByClassName ("LuxPanel"));
            // The model-space point is mapped to screen pixels and clicked directly. This selects
            // a surface and opens the glob whose "Identify..." entry leads to FormsDlg.
            var pt = Utils.MeasurePtToPixel (new Utils.Measure (-95, -1, -6));
            FlaUI.Core.Input.Mouse.Click (pt);
            var menu1 = Utils.WaitForGlob ();
            var clist = menu1.FindFirstDescendant (a => a.ByName ("Identify..."));
            Assert.IsNotNull (clist, "Surface glob not opened.");

            clist.Click ();
            var formsDlg = Retry.Find (() => window.FindFirstDescendant (a => a.ByName ("FormsDlg")), Utils.RetrySettings ());
            Assert.IsNotNull (formsDlg, "Add component panel not displayed.");
            formsDlg.FindFirstChild ("cAdd").Click ();

            Assert.False (Utils.FluxCrashed ());
            var compPath=fluxDataPath + "Components\\540-090 Pro-Con-1.comp";
            // Existence is sampled before the flush. The outcome is reported through SetResult for
            // case 122199 before the assert, so a failure is still recorded.
            bool r = File.Exists (compPath);
            Utils.RunScriptWithOutput ("Flux.Component.Flush (); var result = \"done\";", 5000);
            if (r)
                Utils.SetResult (122199, Utils.runID, Utils.TestStatus.Passed, "Component file saved in correct location");
            else
                Utils.SetResult (122199, Utils.runID, Utils.TestStatus.Failed, "Failed");
            Assert.True (r);
            // Deleting the file and flushing again removes the component, so repeated runs start
            // from the same state.
            File.Delete (compPath);
            Utils.RunScriptWithOutput ("Flux.Component.Flush (); var result = \"done\";", 5000);
        }

        /// =========================================================
        /// <summary>Forms should be flushed to DB </summary>
        /// 
        [Test (228, "Flux should NOT crash when form/component is identified and added to DB", Type = TestType.Functional)]
        public void Test_C150338()
        {
            Utils.OpenFile (tData + "C17372.sldprt");
            var window = Utils.MainWin;
            window.Focus ();
            Utils.Type ('3');

            // The script selects the first forming of the first model entity, which opens the
            // Forming glob without a mouse click.
            Utils.RunScript ("Flux.Hub.SetSelection(((Flux.E3Plane)Flux.PartEditor.Current.Part.Model.Entities[0]).Formings[0], Flux.EModifiers.None);");
            var glob = Utils.WaitForGlob (window);

            Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Forming")), "Forming glob not opened");
            glob.FindFirstDescendant (a => a.ByName ("Identify...")).Click ();
            
            var formsDlg = Retry.Find (() => window.FindFirstChild (a => a.ByName ("FormsDlg")), Utils.RetrySettings ());
            // Add stays disabled until a name is typed; entering "NAME" must enable it.
            Assert.False (formsDlg.FindFirstChild ("cAdd").IsEnabled);
            formsDlg.FindFirstChild ("cName").AsTextBox ().Text = ("NAME");
            Assert.True (formsDlg.FindFirstChild ("cAdd").IsEnabled);
            formsDlg.FindFirstChild ("cAdd").Click ();

            Assert.False (Utils.FluxCrashed ()); 
            // Polls every 0.2 s for up to 3 s for the saved form file and throws if it never
            // appears.
            Retry.WhileFalse (() => File.Exists (fluxDataPath + "Forming/NAME.form"), TimeSpan.FromSeconds(3), TimeSpan.FromSeconds (0.2), true);
            // The folder is spelled "forming" here and "Forming" above; Windows paths ignore case,
            // so both refer to the same file.
            File.Delete (fluxDataPath + "forming/NAME.form");
            Utils.RunScriptWithOutput ("Flux.Component.Flush (); var result = \"done\";", 5000);
        }

    }
}
