/*
 * Runs Flux command-file scenarios and checks what Flux produces. Each test writes INI-style text
 * (a [Header] section with Type=FluxCommandFile and a [Command] section) into the temp folder and
 * hands it to Utils.RunFXCommand. It then checks the .fxresp response named after the command
 * file, or files under the Flux data folder. Some tests drive the Flux UI through FlaUI UI
 * Automation between commands, for example changing an inventory and then issuing GetFluxConfig to
 * see whether the changed files appear as Target= lines. Timing rests on fixed sleeps and polling
 * lookups.
 */
using System.Diagnostics;
using System.Drawing;
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Input;
using FlaUI.Core.Tools;
using FlaUI.UIA3;
using Flit;

namespace FluxTester {
    [TestFixture(7, "Test FX Commands", Module = "Flux command files")]
    class FXCommands {
        #region Specific test case	

        /// <summary>
        /// Path prefixes are copied from Utils once, at type initialization. The concatenations
        /// below, such as tempPath + "01.01.fx", rely on each prefix ending with a path separator.
        /// </summary>
        private static string tData = Utils.tData;
        private static string fluxPath = Utils.fluxPath;
        private static string fluxDataPath = Utils.fluxDataPath;
        private static string resources = Utils.resources;
        private static string tempPath = Utils.tempPath;

        [TestInitialize()]
        private void Setup() {
            // Emptying the temp folder before each test means a stale .fxresp from an earlier run
            // cannot satisfy a File.Exists check. Closing Flux lets each test start its own
            // instance.
            Utils.FlushTempPath();
            Utils.CloseFlux();
        }

        [TestCleanUp()]
        void tearDown() {
            // Closing Flux after every test leaves no instance running, including one left with a
            // dialog open by a failed assertion.
            Utils.CloseFlux();
            // We do not flush temppath: Results from failed test cases are filed there.
        }
        [FixtureInitialize()]
        void PreSetup() {
            // Runs once for the fixture, so all tests start from the same reset data folder. Tests
            // that change data undo it themselves in finally blocks.
            Utils.ResetFluxData();
        }

        // Test: Import custom gripper: Bend cell
        [Test(88, "Import custom gripper: Bend cell", Type = TestType.Simple)]
        public void Test_C122295() {
            // Ensure the folder doesn't exist
            if (Directory.Exists(Utils.fluxDataPath + "bgrippers")) {
                // The recursive delete removes models from earlier imports, so the File.Exists
                // check on multi-neu.mesh can only pass if this import created it.
                Directory.Delete(Utils.fluxDataPath + "bgrippers", true);
            }

            // FileCount=2 must match the number of FileN entries appended next. Entries are joined
            // with \n, and the last entry gets no trailing newline.
            string pattern = "[Header]\nType=FluxCommandFile\n\n[Command]\nType=ImportVacuumGripper\nJobId=importvacuumgripper\nFileCount=2\n";
            pattern += $"File1={tData}Test_C122295\\Gripper.geo";
            pattern += $"\nFile2={tData}Test_C122295\\Gripper2.geo";    
            // The response is expected beside the command file, with the same base name and an
            // .fxresp extension: importvacuumgripper.fxcmd gives importvacuumgripper.fxresp.
            string _fxcmd = tempPath + "importvacuumgripper.fxcmd";
            File.WriteAllText(_fxcmd, pattern);

            Utils.RunFXCommand(_fxcmd, null);

            Thread.Sleep(1000); // Check vs the return from dispatcher. Wait for file ready does not work for this one.

            Assert.True(File.Exists(Utils.tempPath + "importvacuumgripper.fxresp"));
            string[] lines = File.ReadAllLines(Utils.tempPath + "importvacuumgripper.fxresp");
            // Index 2 is the third line of the response. A response shorter than three lines
            // throws IndexOutOfRangeException here instead of failing the assertion.
            Assert.True(lines[2] == "Completed=1");

            // Ensure the target was created
            string target = "multi-neu.mesh";
            // The two .geo inputs are expected to yield a single mesh, multi-neu.mesh, which is
            // then compared byte for byte with the stored reference.
            Assert.True(File.Exists(Utils.fluxDataPath + @"bgrippers\models\" + target));

            // Verify the file contents
            string reference = Utils.tData + "Test_C122295\\multi-neu.mesh";

            Assert.AreBinaryFilesEqual(reference, Utils.fluxDataPath + @"bgrippers\models\" + target);
        }

        [Test(180, "Response file should be generated correctly when NC command is generated in interactive mode", Type = TestType.Simple)]
        public void Test_C144594() {
            // ###### Copy a part
            File.Copy(Utils.tData + "test_c144594/01.01.fx", tempPath + "01.01.fx");

            // ###### Call interactive command and open the part
            string pattern = "[Header]\nType=FluxCommandFile\n\n[Command]\nType=Interactive\nJobId=Interactive\nPartFile=" + tempPath + "01.01.fx\nWorkplace = 112002\n";
            // Interactive mode leaves Flux open with the copied part loaded. No response exists
            // yet, so the test drives the UI until the NC code is regenerated.
            string _fxcmd = tempPath + "interactive.fxcmd";
            File.WriteAllText(_fxcmd, pattern);

            Utils.RunFXCommand(_fxcmd, null, false);
            AutomationElement mainWin = Utils.MainWin;
            Assert.IsNotNull(mainWin, "Flux not opened.");

            // Set focus to flux app and open workflow panel - first child of MainWin.
            mainWin.Focus();
            Utils.Type('w');
            // The 400 ms pause lets the panel appear before FindFirstChild reads it.
            // FindFirstChild takes whatever child comes first, so the lookup of a child named
            // repeat confirms it really is the workflow panel.
            Thread.Sleep(400);
            AutomationElement workflow = mainWin.FindFirstChild();
            Assert.IsNotNull(workflow.FindFirstChild(cf => cf.ByName("repeat")), "workflow panel not opened.");

            // Click "repeat operation" button to regenerate NC code
            workflow.Focus();
            Utils.Type("c");

            // ###### Confirmation dialog should be displayed, click Yes
            Thread.Sleep(400);
            // The dialog is searched in the main window's first child, the position the workflow
            // panel held before. It is matched on both the name Yes and the Button type, so a
            // plain label named Yes is not picked.
            AutomationElement dlg = mainWin.FindFirstChild().FindFirstChild(cf => cf.ByName("Yes").And(cf.ByControlType(FlaUI.Core.Definitions.ControlType.Button)));
            Assert.IsNotNull(dlg, "Confirmation dialog not displayed.");
            dlg.Click();

            // ###### Generate NC, edit the part and update response file
            Thread.Sleep(2000); // 1 second isn't always enough for NC code to be regenerated.
            workflow.FindFirstChild().Click(); // Click the prog_code button (NC performs last)

            // ###### Check the response file and the .xml exist, and compare the response file to the reference.
            Assert.True(File.Exists(tempPath + "interactive.1.fxresp"));
            // This response carries a .1 suffix rather than matching interactive.fxcmd's base
            // name. The text comparison against the stored reference checks its full content, not
            // just its existence.
            Assert.True(File.Exists(tempPath + "01.01.xml"));
            Assert.AreTextFilesEqual(Utils.tData + "test_c144594/interactive.1.fxresp", tempPath + "interactive.1.fxresp");
        }

        [Test(184, "Gripper config changes should be included in response for getfluxconfig command", Type = TestType.Simple)]
        public void Test_C144598() {
            // Ensure the folder doesn't exist
            if (Directory.Exists(fluxDataPath + "BGrippers")) {
                // With BGrippers removed, any BGrippers entries in the later GetFluxConfig
                // response can only come from the edit made in this test.
                Directory.Delete(fluxDataPath + "BGrippers", true);
            }

            // DataManagement with Page=GripperDB opens a dialog instead of finishing with a
            // response, so the test waits for Flux and the dialog itself.
            string pattern = "[Header]\nType=FluxCommandFile\n\n[Command]\nType=DataManagement\nJobId=GripperDB\nPage=GripperDB\n";
            string _fxcmd = tempPath + "gripperDB.fxcmd";
            File.WriteAllText(_fxcmd, pattern);
            Utils.RunFXCommand(_fxcmd, null, false);

            using (var automation = new UIA3Automation()) {
                // Polls IsRunning every 0.2 s for up to 5 s. The main window is fetched only after
                // the process is up.
                Retry.WhileFalse(() => Utils.IsRunning(), timeout: TimeSpan.FromSeconds(5), interval: TimeSpan.FromSeconds(0.2));
                automation.ConnectionTimeout = TimeSpan.FromSeconds(5);
                Window window = Utils.App.GetMainWindow(automation);
                // The dialog is looked up by its automation name BGrippersDlg as a direct child of
                // the main window, retrying every 0.2 s for up to 5 s.
                AutomationElement dlg = Utils.FindElement(() => { return window.FindFirstChild(cf => cf.ByName("BGrippersDlg")); }, 0.2, 5, true, "Gripper dialog not opened");
                Assert.IsNotNull(dlg, "");
                Thread.Sleep(500);

                // fluxExited records whether Flux quit after the dialog closed, so the finally
                // block does not search a window of a process that is gone.
                bool fluxExited = false;
                try {
                    // Modify inventory dimensions
                    AutomationElement[] tb = dlg.FindAllDescendants();
                    tb = tb[6].FindAllChildren();
                    // The text is set through the UI Automation TextBox value, not keystrokes. The
                    // pause after it lets the dialog update before the pane is read.
                    dlg.FindFirstChild(cf => cf.ByClassName("FXSearchBox")).FindFirstChild(cf => cf.ByClassName("TextBox")).AsTextBox().Text = "1280x500";
                    Thread.Sleep(500);
                    AutomationElement num = dlg.FindFirstChild(cf => cf.ByControlType(FlaUI.Core.Definitions.ControlType.Pane));
                    // The control is matched by its full displayed name, so it is found only while
                    // the count shows 3. Any other starting count leaves bnum null and fails the
                    // assertion.
                    AutomationElement bnum = num.FindFirstChild(cf => cf.ByName("-  3  +"));
                    Assert.IsNotNull(bnum, "");
                    bnum.Click(); // decrease count by 1
                    dlg.FindFirstChild().Click(); // close the dialog - NOTE that inventory changes are saved when closing the dialog.

                    Utils.App.WaitWhileBusy();
                    Thread.Sleep(500);
                    // With no Flux process left, the cached App and MainWin in Utils are cleared
                    // so stale references to the exited instance are not kept.
                    if (Process.GetProcessesByName("Flux").Length == 0) {
                        fluxExited = true;
                        Utils.App = null;
                        Utils.MainWin = null;
                    }
                    // Run FX response command
                    pattern = "[Header]\nType=FluxCommandFile\n\n[Command]\nType=GetFluxConfig\nJobId=GetFluxConfig\n";
                    _fxcmd = tempPath + "getFluxConfig.fxcmd";
                    File.WriteAllText(_fxcmd, pattern);
                    Utils.RunFXCommand(_fxcmd);

                    // Verify the modified files are in the config response
                    string lines = File.ReadAllText(tempPath + "getFluxConfig.fxresp");
                    // GetFluxConfig lists changed config files as Target= lines. Both gripper
                    // files must appear, because closing the dialog saved the change.
                    Assert.True(lines.Contains("Target=BGrippers/custom.curl"));
                    Assert.True(lines.Contains("Target=BGrippers/priority.csv"));
                } finally {
                    // Revert changes                
                    if (!fluxExited) {
                        // When the dialog is still open, for instance after a failed assertion, it
                        // is looked up again and closed. The null-conditional makes this do
                        // nothing when it is already gone.
                        dlg = window.FindFirstChild(cf => cf.ByName("BGrippersDlg"));
                        dlg?.FindFirstChild().Click(); // close the dialog
                    }
                }
            }
        }

        [Test(185, "Gripper config files should NOT be included in GetFluxConfig response file if there are no gripper config changes.", Type = TestType.Simple)]
        public void Test_C144599() {
            // Ensure the folder doesn't exist
            if (Directory.Exists(fluxDataPath + "BGrippers")) {
                // With no BGrippers folder, no gripper config has been changed, so neither Target
                // line below may appear in the response.
                Directory.Delete(fluxDataPath + "BGrippers", true);
            }

            // Run FX response command
            string pattern = "[Header]\nType=FluxCommandFile\n\n[Command]\nType=GetFluxConfig\nJobId=GetFluxConfig\n";
            string _fxcmd = tempPath + "getFluxConfig.fxcmd";
            File.WriteAllText(_fxcmd, pattern);
            Utils.RunFXCommand(_fxcmd);

            // Verify the gripper files are not in the config response
            string lines = File.ReadAllText(tempPath + "getFluxConfig.fxresp");
            Assert.False(lines.Contains("Target=BGrippers/custom.curl"));
            Assert.False(lines.Contains("Target=BGrippers/priority.csv"));
        }

        [Test(270, "Geox file output path should be included in flux response files", Type = TestType.Reverse)]
        public void Test_C145229() {
            string config = "(FoldCAMSettings){ UsingKB40:True  HasFoldRobot:True  OpDefault:{ FGXSlack:0.05 } ZBWConfig:{ BGInstalled:True  ZbwBLPosition:Backward  ZbwBRPosition:Backward }}";

            // The settings string is applied to workplace 112003 before computing, so the geometry
            // is computed against that configuration.
            Utils.ConfigureMachine("112003", config);

            Utils.AutoCompute("112003", tData + "06.02.dxf", false, tempPath);

            // Only checks that some .geox path appears somewhere in autocompute.fxresp, not which
            // path or on which line.
            Assert.True(File.ReadAllText(Utils.tempPath + @"autocompute.fxresp").Contains(".geox"));
        }

        [Test(304, "Fold tool inventory changes should be output in getfluxconfig cmd", Type = TestType.Simple)]
        public void Test_C150525() {
            // The finally block deletes machine 112003's settings.curl whatever the outcome, so
            // the saved tool change does not carry over to later tests.
            try {
                // Workplace=112003 selects the machine whose settings.curl is checked and removed
                // later.
                string pattern = "[Header]\nType=FluxCommandFile\n\n[Command]\nType=DataManagement\nJobId=Datamanagement\nPage=FoldTools\nWorkplace=112003\n";
                string _fxcmd = tempPath + "datamanagement.fxcmd";
                File.WriteAllText(_fxcmd, pattern);
                Utils.RunFXCommand(_fxcmd, null, false, true);

                using (var auto = new UIA3Automation()) {
                    // FindFirstChild with a string matches by automation id, here FXMainWin on the
                    // desktop. Each lookup retries every 0.2 s for up to 5 s.
                    AutomationElement FluxApp = Utils.FindElement(() => auto.GetDesktop().FindFirstChild("FXMainWin"), 0.2, 5);
                    // The panel is the parent of the element named Tool Inventory. The
                    // null-conditional turns a missing label into null, so the assertion below
                    // reports it.
                    AutomationElement toolWin = Utils.FindElement(() => FluxApp.FindFirstDescendant(cf => cf.ByName("Tool Inventory")), 0.2, 5)?.Parent;
                    Assert.IsNotNull(toolWin, "Tool inventory panel not displayed");
                    var combo = toolWin.FindFirstChild(cf => cf.ByControlType(FlaUI.Core.Definitions.ControlType.ComboBox)).AsComboBox();
                    combo.Select("C-Frame");
                    // Collapsing the combo box closes its drop-down, so it does not lie over the
                    // tool list when that list is searched and clicked.
                    combo.Collapse();              
                    // GetClickablePoint gives screen coordinates, which the raw mouse clicks below
                    // use directly.
                    Point listpoint = toolWin.FindFirstChild(cf => cf.ByClassName("FToolList"))
                                             .FindFirstDescendant(cf => cf.ByName("CF-B37")).GetClickablePoint();
                    // click on the element twice to bring it to view(first one scrolls it into view)
                    Utils.MouseClick(listpoint);
                    Utils.MouseClick(listpoint);
                    // cCloseBtn is matched by automation id. Closing the panel is what writes the
                    // change to settings.curl.
                    toolWin.FindFirstChild("cCloseBtn").Click();
                    // Wait for changes to be saved
                    Utils.WaitForFileExists(Utils.fluxDataPath + "machine/112003/settings.curl", 10);
                    // Finding CF-B37 in the machine settings shows the selected tool was saved.
                    bool overwrittenToolFound = File.ReadAllText(Utils.fluxDataPath + "machine/112003/settings.curl").Contains("CF-B37");
                    if (!overwrittenToolFound) {
                        // Before the assertion ends this test, the failure is also recorded for
                        // case 150524 in the current run.
                        Utils.SetResult(150524, Utils.runID, Utils.TestStatus.Failed, "Changes to fold machine not saved");
                        Assert.Fail("Changes to fold machine not saved");
                    }
                    // ###### Verify in response file

                    pattern = "[Header]\nType=FluxCommandFile\n\n[Command]\nType=GetFluxConfig\nJobId=GetFluxConfig\n";
                    _fxcmd = tempPath + "getFluxConfig.fxcmd";
                    File.WriteAllText(_fxcmd, pattern);
                    Utils.RunFXCommand(_fxcmd);

                    // Verify the modified files are in the config response
                    string lines = File.ReadAllText(tempPath + "getFluxConfig.fxresp");
                    // This passes only if GetFluxConfig reports the machine settings file just
                    // written as a changed target.
                    Assert.True(lines.Contains("Target=Machine/112003/settings.curl"));
                }
            } finally {
                // Revert to original settings                
                if (File.Exists(fluxDataPath + "machine/112003/settings.curl")) 
                    File.Delete(fluxDataPath + "Machine/112003/settings.curl");
            }
        }

        #endregion
    }
}
