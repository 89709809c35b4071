/*
 * UI regression tests that drive the Flux application through FlaUI by pressing single-key
 * shortcuts, then checking the result by searching the automation tree, by reading the part
 * editor's skin name through a script, or by comparing the screen. The constructor configures the
 * standard cut machine and Dispose uninstalls it and deletes the temp file, so every fixture
 * instance brackets its tests with that setup and teardown. Most tests open the same FX file,
 * often press a mode key first, then press the shortcut under test. The job tests instead create
 * or open a job and check elements inside NewJobWindow.
 */
using FlaUI.Core.Definitions;
using FlaUI.Core.WindowsAPI;
using Flit;
using FluxTester.FluxCut;
using System;
using System.Threading;

namespace FluxTester
{
    using CutType = CutUtils.ECutTestType;

    [TestFixture (3500, "Flux Cut ShortcutKey Tests", Subsystem = "Shortcut keys", Module = "FluxCut")]
    class Shortcutkeys : IDisposable
    {
        /// <summary>
        /// Passed to CutUtils.CheckLuxScreen by the screen-comparison tests, together with the
        /// test's name.
        /// </summary>
        readonly CutType type = CutType.FShortcut;
        /// <summary>
        /// The cut file opened through CutUtils.OpenCutFile by every test that works on a part
        /// rather than a job.
        /// </summary>
        const string FXFILE = "123.fx";

        public Shortcutkeys ()
        {
            // Runs before the tests of this instance and is undone in Dispose with the same
            // machine ID.
            Utils.ConfigureMachine (CutUtils.StdCutMachineID);
        }

        public void Dispose ()
        {
            Utils.UninstallMachine (CutUtils.StdCutMachineID);
            Utils.DeleteTempFile ();
        }

        [Test (3500, "Pressing 'K' should open the laser technology table", Type = TestType.Regression)]
        public void Test_C122135 ()
        {
            CutUtils.OpenCutFile (FXFILE);
            // A quick nest is made first, so 'k' is pressed with a nested layout present.
            Nesting.DoNewQuickNest ();
            Utils.Type ('k');
            // Only the children of the main window's first child are searched, not the whole tree.
            Assert.IsNotNull (Utils.MainWin.FindFirstChild ().FindFirstChild (a => a.ByName ("Technology Tables (LTTs)")), "Laser technology table is not opened");
            Utils.Type (Utils.KeyShort.ESCAPE);
            // After Escape, all descendants are searched, so the table still open anywhere in the
            // window fails the test.
            Assert.True (Utils.MainWin.FindFirstDescendant (e => e.ByName ("Technology Tables (LTTs)")) == null, "Utils.MainWin.FindFirstDescendant (e => e.ByName (\"Technology Tables (LTTs)\")) is null");
        }

        [Test (3501, "Pressing '2' should go to 2D part mode", Type = TestType.Regression)]
        public void Test_C122137 ()
        {
            CutUtils.OpenCutFile (FXFILE);
            Utils.Type ('2');
            // The script's result is the current part editor skin, and "Drawing" is the skin
            // expected for 2D mode.
            Assert.AreEqual (Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Skin.ToString();"), "Drawing");
        }

        [Test (3502, "Navigating to the laser page using shortcut keys", Type = TestType.Regression)]
        public void Test_C150604 ()
        {
            CutUtils.OpenCutFile (FXFILE);
            // 'n' moves to nesting first, so 'l' is tested as the switch from nesting to the laser
            // page, whose skin is "CutCAM".
            Utils.Type ("n");
            Utils.Type ("l");
            Assert.AreEqual (Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Skin.ToString();"), "CutCAM");
        }

        [Test (3503, "Navigating to the nesting page using shortcut keys", Type = TestType.Regression)]
        public void Test_C122134 ()
        {
            CutUtils.OpenCutFile (FXFILE);
            Utils.Type ("n");
            Assert.AreEqual (Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Skin.ToString();"), "Layout");
        }

        [Test (3504, "Pressing 'W' will open the workflow dialog", Type = TestType.Regression)]
        public void Test_C122140 ()
        {
            CutUtils.OpenCutFile (FXFILE);
            Utils.Type ('w');
            Assert.IsNotNull (Utils.MainWin.FindFirstChild ("WorkflowPanel"), "Workflow dialog is not opened");
            // Clicks the first child of the workflow panel after the check; the ?. means nothing
            // is clicked if the panel is not found.
            Utils.MainWin.FindFirstChild ("WorkflowPanel")?.FindFirstChild ().Click ();
        }
        
        [Test (3505, "Pressing 'z' should open the sequence tab", Type = TestType.Regression)]
        public void Test_C123194 ()
        {
            CutUtils.OpenCutFile (FXFILE);
            Nesting.DoNewQuickNest ();
            Utils.Type ('z');
            // Indexing with [0] throws if no element is named "sequence"; the slider is looked for
            // among that element's siblings via its parent.
            var seq = Utils.MainWin.FindAllDescendants (a => a.ByName ("sequence")) [0].Parent;
            Assert.IsNotNull (seq.FindFirstChild (a => a.ByControlType (ControlType.Slider)), "Sequence tab is not opened");
        }

        [Test (3506, "Pressing 's' will navigate to sheets section", Type = TestType.Regression)]
        public void Test_C122192 ()
        {
            Utils.OpenFlux ();
            // A new job is started from the command bar and its dialog confirmed with cOK, so the
            // following key is pressed inside NewJobWindow.
            Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("new job")).Click ();
            var dlg = Utils.MainWin.FindFirstDescendant (a => a.ByName ("NewJobDlg"));
            dlg.FindFirstChild ("cOK").Click ();
            Utils.Type ('s');
            Assert.IsNotNull (Utils.MainWin.FindFirstChild ("NewJobWindow").FindFirstChild (a => a.ByClassName ("SheetsTable")), "Sheets table not found");
        }

        [Test (3507, "Pressing 'p' will navigate to parts section", Type = TestType.Regression)]
        public void Test_C122193 ()
        {
            Utils.OpenFlux ();
            Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("new job")).Click ();
            var dlg = Utils.MainWin.FindFirstDescendant (a => a.ByName ("NewJobDlg"));
            dlg.FindFirstChild ("cOK").Click ();
            // 's' goes to sheets first, so 'p' is tested as the move from sheets to parts.
            Utils.Type ('s');
            Utils.Type ('p');
            Assert.IsNotNull (Utils.MainWin.FindFirstChild ("NewJobWindow").FindFirstChild (a => a.ByClassName ("PartsTable")), "Parts table not found");
        }

        [Test (3508, "Pressing 'l' will navigate to layouts section", Type = TestType.Regression)]
        public void Test_C122194 ()
        {
            Utils.OpenFlux ();
            Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("new job")).Click ();
            var dlg = Utils.MainWin.FindFirstDescendant (a => a.ByName ("NewJobDlg"));
            dlg.FindFirstChild ("cOK").Click ();
            Utils.Type ('l');
            Assert.IsNotNull (Utils.MainWin.FindFirstChild ("NewJobWindow").FindFirstChild ("cAddLayout"), "\"Add Blank\" button not found");
        }

        [Test (3509, "Pressing 'u' will navigate to summary section", Type = TestType.Regression)]
        public void Test_C122195 ()
        {
            // Opens an existing job from the test data folder instead of creating a new one.
            Utils.OpenJobOrLayout (Utils.tData + "TwinJob.fxjob");
            Utils.Type ('u');
            // The lookup is passed to Utils.FindElement as a lambda rather than evaluated once
            // here.
            Assert.IsNotNull (Utils.FindElement (() => Utils.MainWin.FindFirstChild ("NewJobWindow").FindFirstChild (a => a.ByClassName ("ScrollViewer"))), "Table not found");
        }

        [Test (3510, "Pressing 'i' will navigate to job section", Type = TestType.Regression)]
        public void Test_C150586 ()
        {
            Utils.OpenJobOrLayout (Utils.tData + "TwinJob.fxjob");
            Utils.Type ("i");
            Assert.IsNotNull (Utils.FindElement (() => Utils.MainWin.FindFirstChild ("NewJobWindow").FindFirstChild ("lblName")), "Name element not found");
        }

        [Test (3524, "Pressing 'a' will add new layout in job", Type = TestType.Regression)]
        public void C201286 ()
        {
            Utils.OpenJobOrLayout (Utils.tData + "TwinJob.fxjob");
            // 'l' goes to the layouts section, where the pattern list and remove button live.
            Utils.Type ("l");
            var dlg = Utils.MainWin.FindFirstChild ("NewJobWindow");
            // The children are counted once and cRemovePattern is clicked that many times, e.g. 3
            // patterns give 3 clicks, aiming at an empty list so a "0 Parts" entry found
            // afterwards comes from pressing 'a'.
            var patterns = dlg.FindFirstChild ("cPatternsList").FindAllChildren ();
            for (int i = 0; i < patterns.Length; i++)
                dlg.FindFirstChild ("cRemovePattern").Click ();
            Utils.Type ("a");
            Assert.IsNotNull (Utils.MainWin.FindFirstChild ("NewJobWindow").FindFirstChild ("cPatternsList").FindFirstDescendant (a => a.ByName ("0 Parts")), "New blank not added");
        }

        [Test (3525, "Pressing 'A' displays the add glob", Type = TestType.Regression)]
        public void C201287 ()
        {
            Utils.OpenJobOrLayout (Utils.tData + "TwinJob.fxjob");
            Utils.Type ('l');
            // Escape after 'l' comes before 'a'; without it, 'a' in the layouts section adds a
            // blank layout, as the test above checks, instead of opening the add-parts window.
            Utils.Type (Utils.KeyShort.ESCAPE);
            Utils.Type ('a');
            Assert.IsNotNull (Utils.FindElement (() => Utils.MainWin.FindFirstChild (a => a.ByClassName ("Window")).FindFirstChild (a => a.ByClassName ("FXSearchBox"))), "Add Parts glob not found");
            // Closes the add-parts window opened by 'a'.
            Utils.Type (Utils.KeyShort.ESCAPE);
        }

        [Test (6000, "Pressing 'X' will display traverse lines in a layout", Type = TestType.Regression)]
        public void Test_C201059 ()
        {
            CutUtils.OpenCutFile (FXFILE);
            Utils.Type ("n");
            Utils.Type ("x");
            // The result is checked by screen comparison under this test's name rather than by an
            // element lookup.
            CutUtils.CheckLuxScreen (type, "test", "Test_C201059", 95);
        }

        [Test (6001, "Pressing 'M' to open the measure tool", Type = TestType.Regression)]
        public void Test_C201374 ()
        {
            CutUtils.OpenCutFile (FXFILE);
            Utils.Type ("l");
            Utils.Type ("m");
            // Two points in model coordinates are converted to screen pixels; clicking the first
            // and moving to the second leaves a measurement in progress when the screen is
            // compared.
            Utils.Measure p1 = new Utils.Measure (74.446, 113.193, 0),
                          p2 = new Utils.Measure (153.946, -46.307, 0);
            var pts = new System.Collections.Generic.List<Utils.Measure>
            {
                p1, p2,
            };
            var meas = Utils.MeasurePtsToPixel (pts);
            Utils.MouseClick (meas [0]);
            Utils.MouseMove (meas [1]);
            CutUtils.CheckLuxScreen (type, "test", "Test_C201374", 95);
        }

        [Test (6002, "Pressing 'T' to open settings in part and nesting", Type = TestType.Regression)]
        public void Test_C201376 ()
        {
            CutUtils.OpenCutFile (FXFILE);
            // The same steps run in part mode ('l') and nesting mode ('n'); 'l' expects "A  Cut
            // Settings" and 'n' expects "A  Layout Settings".
            foreach (var v in new [] { "l", "n" })
            {
                Utils.Type (v);
                Utils.Type ("t");
                var check = v == "l" ? "A  Cut Settings" : "A  Layout Settings";
                Assert.IsNotNull (Utils.FindElement (() => Utils.MainWin.FindFirstChild ().FindFirstChild (a => a.ByName (check))), $"{check} is not found");
                Utils.Type (Utils.KeyShort.ESCAPE);
                // After Escape, no MenuItem may remain under the main window's first child, which
                // shows the settings menu closed.
                Assert.True (Utils.MainWin.FindFirstChild().FindFirstChild(a => a.ByClassName("MenuItem")) == null, "Utils.MainWin.FindFirstChild ().FindFirstChild (a => a.ByClassName (\"MenuItem\")) is null");
            }
        }

        [Test (6003, "Pressing 'E' to generate the LST when the workflow is open", Type = TestType.Regression)]
        public void Test_C201373 ()
        {
            CutUtils.OpenCutFile (FXFILE);
            Utils.Type ("n");
            // The workflow is opened with the command bar button rather than 'w', and the panel is
            // waited for before 'e' is pressed.
            Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("workflow"))).Click ();
            Utils.FindElement (() => Utils.MainWin.FindFirstChild ("WorkflowPanel"));
            Utils.Type ('e');
            // An FTPanel appearing is taken as evidence that the NC output was generated; the two
            // extra arguments are passed on to FindElement.
            Assert.IsNotNull (Utils.FindElement (() => Utils.MainWin.FindFirstChild ().FindFirstChild (a => a.ByClassName ("FTPanel")), 0.2, 10), "NC not found");
        }

        [Test (6004, "Pressing 'S' on the 2D mode to enables the sketch ", Type = TestType.Regression)]
        public void Test_C201386 ()
        {
            CutUtils.OpenCutFile (FXFILE);
            Utils.Type ("2");
            Utils.Type ("s");
            // Waits 300 ms after the first 's' before checking; the second 's' is expected to
            // switch sketch mode off again.
            Thread.Sleep (300);
            Assert.True (IsSketchEnabled (), "IsSketchEnabled ()");
            Utils.Type ("s");
            Assert.False (IsSketchEnabled (), "IsSketchEnabled ()");
        }

        /// <summary>
        /// Sketch mode counts as on when any descendant of the main window has exactly this
        /// pick-hint name; it is internal static, so other code can call it without an instance.
        /// </summary>
        internal static bool IsSketchEnabled () => Utils.MainWin.FindFirstDescendant (a => a.ByName ("Pick: Shift=Select More, Shift+Ctrl=Select with holes/bend-lines")) != null;
    }
}
