/*
 * Drives the application's cut-job workflow through FlaUI UI automation as a set of smoke tests.
 * The constructor configures the standard cut machine, and Dispose uninstalls it and deletes the
 * temp file. In between, each test builds a job in one of two ways: it creates one and adds parts,
 * or it opens a saved job file. It then nests layouts and checks the outcome against a stored
 * result filed under the test's own method name. Some tests instead check output files, history
 * text or values read back through a script. Tests that configure another machine rely on the
 * standard machine still being set up for the rest of the fixture.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using Flit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using static FluxTester.FluxCut.CutUtils;
using static FluxTester.NestingUtils;
using static FluxTester.Utils;

namespace FluxTester.FluxCut.Smoke
{
    [TestFixture(2504, "Job", Module = "FluxCut")]
    public class SJob : IDisposable
    {
        /// <summary>
        /// Every stored-result check in this fixture is filed under this test type, with the test
        /// method name as the key.
        /// </summary>
        private const ECutTestType SMOKEJOB = ECutTestType.SmokeJob;

        /// <summary>
        /// Each fixture instance starts with the standard cut machine configured, so the tests that
        /// call CreateNewJob with the standard machine name have it available.
        /// </summary>
        public SJob() => ConfigureMachine(StdCutMachineID);

        public void Dispose()
        {
            // Undoes the constructor's machine setup, then removes the shared temp text file that
            // the history-dump tests write.
            UninstallMachine(StdCutMachineID);
            DeleteTempFile();
        }

        [Test(2560, "Import dxf files", Type = TestType.Smoke)]
        public void Test_C214044()
        {
            CreateNewJob("97. FX-Laser", "NONAME", "1.0038", "1.5mm", "ST020MD0-N2SF-30-2  Nitrogen, Flyline ★");
            string[] strArray = ["Minimize no of diff lay-2.dxf", "Minimize no of diff lay-3.dxf"];
            AddPartsOrLayouts(ELoadOption.Layout, strArray);
            // The layouts are generated and the job data is then compared against the stored
            // result for this test name.
            LayoutCreation(false, 0);
            NestingAssert.AssertNestJob(EValidationType.NestJobData, SMOKEJOB, nameof(Test_C214044));
        }

        [Test(2561, "Import 3d files", Type = TestType.Smoke)]
        public void Test_C214045()
        {
            CreateNewJob("97. FX-Laser", "NONAME", "1.0038", "1.5mm", "ST020MD0-N2SF-30-2  Nitrogen, Flyline ★");
            AddPartsOrLayouts(ELoadOption.Assembly, ["C15112.stp"]);
            // Pauses for one second before layout creation so the assembly import can finish.
            Thread.Sleep(1000);
            LayoutCreation(false, 20);
            NestingAssert.AssertNestJob(EValidationType.NestJobData, SMOKEJOB, nameof(Test_C214045));
        }

        [Test(2562, "Import csv files", Type = TestType.Smoke)]
        public void Test_C214046()
        {
            // The CSV dialog only seems to show files with fx extension
            string tempCsvPath = Path.Combine(tempPath, "LoadCsvParts");
            Directory.CreateDirectory(tempCsvPath);
            foreach (string file in Directory.GetFiles(Path.Combine(tData, "LoadCsvParts"), "*.fx"))
                File.Copy(file, Path.Combine(tempCsvPath, Path.GetFileName(file)), true);

            // The finally block deletes the copied folder recursively even when a step or
            // assertion throws, so later runs start without stale files.
            try
            {
                CreateNewJob("97. FX-Laser", "NONAME", "1.0038", "1.5mm", "ST020MD0-N2SF-30-2  Nitrogen, Flyline ★");
                AddPartsOrLayouts(ELoadOption.CSV, ["DemoJob2.csv"]);
                // Sends the 'l' key after the CSV load and before LayoutCreation, the same
                // keystroke that precedes layout steps in the other tests.
                Type('l');
                LayoutCreation(false, 10);
                NestingAssert.AssertNestJob(EValidationType.NestJobData, SMOKEJOB, nameof(Test_C214046));
            }
            finally
            {
                Directory.Delete(tempCsvPath, true);
            }
        }

        [Test(2563, "Import fx,fxlyt,fxjob and fxdiag", Type = TestType.Smoke)]
        public void Test_C214047()
        {
            // Each call configures the given machine, opens the file, checks its NC output against
            // a baseline keyed by the last argument, and uninstalls that machine before the next
            // call.
            OpenAndValidate("130221", () => OpenCutFile("bevel_open.fx"), "fxBevelPart");
            OpenAndValidate("130167", () => OpenCutFile("diag.fx"), "fxPrecutPart");
            OpenAndValidate("130001", () => OpenCutFile(@"FluxCut_2-1.fxlyt"), "fxlytFile");
            OpenAndValidate("130025", () => OpenCutFile(@"SemiCircleTwin.fxjob"), "fxjobFile");
            // Parts left open by the previous checks are closed first, so only the diag file is
            // present when its NC output is compared.
            CloseAllParts();
            OpenCutFile(@"Rearrange to use full.fxdiag");
            // No machine is configured here, so this check runs with whatever machine the fixture
            // constructor set up.
            ValidateNC(SMOKEJOB, "fxdiagFile", nameof(Test_C214047), false);
            CloseAllParts();
        }

        [Test(2577, "Changing material and machine", Type = TestType.Smoke)]
        public void Test_C151106()
        {
            // The job below names machine 130221 rather than the standard one, so that machine is
            // configured first.
            ConfigureMachine("130221");
            CreateNewJob("130221", "NONAME", "Stainless Steel", "1.5mm", "ST020MD0-N2SF-30-2  Nitrogen, Flyline ★");
            // Twenty copies of one part are added; PartConfig's remaining arguments are passed as
            // in the other tests with the same string values.
            AddAndConfigureParts(new Dictionary<string, PartConfig>
            {
                ["1.dxf"] = new PartConfig(20, 0, "Free", "None", 0, false)
            });
            GenerateLayouts(0);
            NestingAssert.AssertNestJob(EValidationType.NestJobData, SMOKEJOB, nameof(Test_C151106));
        }

        [Test(2578, "Allow nesting in holes", Type = TestType.Smoke)]
        public void Test_C151107()
        {
            OpenCutFile(@"AllownestinginHoles.fxjob");
            Thread.Sleep(500);
            // The 'l' and 'i' keystrokes plus the pattern removal clear the existing layouts
            // before the nest-in-holes option is turned on and the layouts are regenerated.
            Type('l');
            AutomationElement jobWin = MainWin.FindFirstChild("NewJobWindow");
            jobWin.FindFirstChild("cRemovePattern").Click();
            Type('i');
            Thread.Sleep(500);

            // The option is switched on only after the half-second pause, so the job window has
            // settled after the 'i' keystroke.
            jobWin.FindFirstChild("cNestInHoles").Click();
            Type('l');
            GenerateLayouts(10);
            NestingAssert.AssertNestJob(EValidationType.NestJobData, SMOKEJOB, nameof(Test_C151107));
        }

        [Test(2579, "Spread out parts with no remainder", Type = TestType.Smoke)]
        public void Test_C151108()
        {
            // The opened job file expects machine 130002, so it is configured before the file is
            // opened; it is not uninstalled afterwards.
            ConfigureMachine("130002");
            OpenCutFile(@"testSpread.fxjob");
            Thread.Sleep(500);
            Type('l');
            AutomationElement jobWin = MainWin.FindFirstChild("NewJobWindow");
            jobWin.FindFirstChild("cRemovePattern").Click();
            Type('i');
            Thread.Sleep(500);

            jobWin.FindFirstChild("cSpreadOut").Click();
            Type('l');
            GenerateLayouts(10);
            NestingAssert.AssertNestJob(EValidationType.NestJobData, SMOKEJOB, nameof(Test_C151108));
        }

        [Test(2580, "Sheets page and its parameters", Type = TestType.Smoke)]
        public void Test_C151110()
        {
            OpenFlux(false);
            CreateNewJob("97. FX-Laser", "NONAME", "Steel", "1.5mm", "ST020MD0-N2SF-30-2  Nitrogen, Flyline ★");
            // The object initializer runs after the constructor, so the initializer values are the
            // ones that take effect: a 2000 x 1000 sheet, quantity 20, priority 1 and margins
            // 15,10,5,7.
            ConfigureSheet(new SheetConfig("3000x1500", 100, 1, "10,10,10,10", "None") { Size = "2000 x 1000", Quantity = 20, Priority = 1, Margins = "15,10,5,7", RollingDirection = "None" });
            AddAndConfigureParts(parts: new Dictionary<string, PartConfig> { ["1.dxf"] = new PartConfig(10, 0, "Free", "None", 0, false) });
            Type('l');
            GenerateLayouts(0);
            NestingAssert.AssertNestJob(EValidationType.NestJobData, SMOKEJOB, nameof(Test_C151110));
        }

        [Test(2581, "Release NC", Type = TestType.Smoke)]
        public void Test_C151119()
        {
            OpenCutFile("JobOptions.fxjob");
            GenerateLayouts(10);
            // The script writes the console history to the temp text file, and WaitForFileExists
            // blocks until the dump is there to read.
            RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempTxtFile}\"); var result = \"done\";");
            WaitForFileExists(null);
            string txt = File.ReadAllText(tempTxtFile);

            // The local function checks the captured history text and the file system, so each
            // release output must both be logged and exist on disk.
            void AssertReleased(string content)
            {
                Assert.True(txt.Contains(content));
                Assert.True(File.Exists(content));
            }
            AssertReleased(@"C:\Flux\Output\Report\97\JobOptions.html");
            AssertReleased(@"C:\Flux\Output\ReleasedParts\97\JobOptions.csv");
            AssertReleased(@"C:\ProgramData\Lanmetec\Flux\Output\Code\JobOptions_1.LST");
            AssertReleased(@"C:\ProgramData\Lanmetec\Flux\Output\Code\JobOptions_2.LST");
            AssertReleased(@"C:\ProgramData\Lanmetec\Flux\Output\Code\JobOptions_pkg.lst");
        }


        [Test(2592, "Adding parts and setting different parameters", Type = TestType.Smoke)]
        public void Test_C151111()
        {
            CreateNewJob("97. FX-Laser", "NONAME", "Steel", "1.5mm", "ST020MD0-N2SF-30-2  Nitrogen, Flyline ★");
            // Unlike the free-rotation parts in other tests, this part is fixed at 0° with a
            // horizontal setting; the result is compared against stored NC files rather than job
            // data.
            AddAndConfigureParts(parts: new Dictionary<string, PartConfig> { ["1.dxf"] = new PartConfig(10, 0, "0°", "Horizontal", 1, false) });
            GenerateLayouts(0);
            NestingAssert.AssertNestJob(EValidationType.NCFiles, SMOKEJOB, nameof(Test_C151111));
        }

        [Test(2593, "Minimize number of different layouts", Type = TestType.Smoke)]
        public void Test_C151109()
        {
            OpenCutFile("minLayouts.fxjob");
            Type('i');
            Thread.Sleep(500);
            // The minimize-patterns option is clicked after 'i' and the pause, then 'l' returns to
            // layouts before regeneration.
            MainWin.FindFirstChild("NewJobWindow").FindFirstChild("cMinmizePatterns").Click();
            Type('l');
            GenerateLayouts(0);
            NestingAssert.AssertNestJob(EValidationType.NestJobData, SMOKEJOB, nameof(Test_C151109));
        }

        [Test(2594, "Retool all the parts in parts mode", Type = TestType.Smoke)]
        public void Test_C151115()
        {
            OpenCutFile("minLayouts.fxjob");

            Type('p');
            Thread.Sleep(100);
            // FindElement retries the lookup, because the job window may not exist yet right after
            // the 'p' keystroke.
            AutomationElement jobWin = FindElement(() => MainWin.FindFirstChild("NewJobWindow"));
            jobWin.FindFirstChild(c => c.ByClassName("PartsTable"))
                .FindFirstChild(c => c.ByClassName("ScrollViewer"))
                .FindFirstChild(c => c.ByName("3."))
                .Click();
            // The click points are given in drawing units and converted to screen pixels, so they
            // only hit the intended contours while the part geometry and view stay as loaded from
            // minLayouts.fxjob.
            MouseClick(MeasurePtToPixel(new Measure(-55.786, 376.402)));
            WaitForGlob().FindFirstChild(c => c.ByName("Contour")).Click();
            WaitForGlob()
                .FindFirstDescendant(c => c.ByName("Create Scrap Tooling"))
                .Click();
            // A second contour is selected and its tooling deleted, so retooling later has to
            // rebuild tooling on at least one contour.
            MouseClick(MeasurePtToPixel(new Measure(512.914, 392.002)));
            WaitForGlob()
                .FindFirstDescendant(c => c.ByName("Delete"))
                .Click();

            Type('l');
            Type('p');
            // Recompute tooling opens a confirmation, which the Yes click accepts before the
            // layouts are regenerated.
            jobWin.FindFirstChild("cRecomputeTooling").Click();
            jobWin.FindFirstDescendant(c => c.ByName("Yes")).Click();
            GenerateLayouts(0);
            NestingAssert.AssertNestJob(EValidationType.NCFiles, SMOKEJOB, nameof(Test_C151115));
        }

        [Test(2595, "Twinline option", Type = TestType.Smoke)]
        public void Test_C151116()
        {
            CreateNewJob("97. FX-Laser", "NONAME", "Steel", "1.5mm", "ST020MD0-N2SF-30-2  Nitrogen, Flyline ★");
            // Nine copies are added, and the final true argument is the only difference from the
            // other part setups, so the NC comparison reflects the twinline option.
            AddAndConfigureParts(parts: new Dictionary<string, PartConfig> { ["1.dxf"] = new PartConfig(9, 0, "Free", "None", 0, true) });
            GenerateLayouts(10);
            NestingAssert.AssertNestJob(EValidationType.NCFiles, SMOKEJOB, nameof(Test_C151116));
        }

        [Test(2596, "Moving the layouts", Type = TestType.Smoke)]
        public void Test_C151117()
        {

            OpenCutFile("minLayouts.fxjob");
            LayoutCreation(false, 0);
            AutomationElement jobWin = MainWin.FindFirstChild("NewJobWindow");
            // The move-down button is clicked twice, entry "2" is then selected and moved up one
            // place; the stored result reflects the final layout order.
            jobWin.FindFirstChild("cMoveDownBtn").Click();
            jobWin.FindFirstChild("cMoveDownBtn").Click();
            Thread.Sleep(1000);
            // The one-second pause and FindElement retry let the pattern list refresh after the
            // moves before entry "2" is looked up.
            FindElement(() => jobWin.FindFirstChild("cPatternsList").FindFirstDescendant(c => c.ByName("2"))).Click();
            Thread.Sleep(500);
            jobWin.FindFirstChild("cMoveUpBtn").Click();
            NestingAssert.AssertNestJob(EValidationType.NestJobData, SMOKEJOB, nameof(Test_C151117));
        }

        [Test(2597, "Export nested DXFs from layouts", Type = TestType.Smoke)]
        public void Test_C151118()
        {
            CreateNewJob("97. FX-Laser", "NONAME", "Steel", "1.5mm", "ST020MD0-N2SF-30-2  Nitrogen, Flyline ★");
            AddAndConfigureParts(parts: new Dictionary<string, PartConfig> { ["1.dxf"] = new PartConfig(5, 0) });
            LayoutCreation(false, 10);

            AutomationElement main = MainWin;
            // The path is joined by plain concatenation, matching the text typed into the dialog
            // two steps below; the test expects the export to add the "-1" suffix.
            string exportDxf = tempPath + "Export-1.dxf";

            main.FindFirstChild("NewJobWindow").FindFirstChild("cExportNestedDXFs").Click();
            
            // Polls every 0.2 seconds with a limit of 10 and fails with the given message if the
            // Save As dialog never appears.
            AutomationElement saveDialog = FindElement(() => main.FindFirstDescendant(c => c.ByName("Save As")), 0.2, 10, timeOutMsg: "Save As dialog did not appear");

            saveDialog.FindFirstDescendant(a => a.ByAutomationId("1001")).Click();
            // Ctrl+A selects the existing text in the focused field so that typing replaces it
            // instead of appending to it.
            Type('a', KeyShort.CONTROL);
            Type(tempPath + "Export");
            FindElement(() => saveDialog.FindFirstDescendant(c => c.ByName("Save"))).AsButton().Click();

            // Waits until the exported file shows up; the following assertion fails the test if
            // the wait ends without it.
            WaitWhileTrue(() => !File.Exists(exportDxf));

            Assert.True(File.Exists(exportDxf));
            // The exported file is deleted so the next run cannot pass on a leftover file.
            File.Delete(exportDxf);
        }

        [Test(2598, "Add a layout via the Add button in the layouts tab", Type = TestType.Smoke)]
        public void Test_C151120()
        {
            OpenCutFile("JobOptions.fxjob");
            Type('l');
            LayoutCreation(false, 10);
            AutomationElement main = MainWin;

            main.FindFirstChild("NewJobWindow").FindFirstChild("cAddLayout").Click();
            main.FindFirstChild("CmdBar").FindFirstChild(c => c.ByName("add")).Click();
            // The images are read from the first child of the main window after the add command;
            // the indexes below require at least four of them.
            AutomationElement[] images = main.FindFirstChild().FindFirstChild(c => c.ByClassName("ScrollViewer")).FindAllChildren(c => c.ByClassName("Image"));

            images[0].DoubleClick();
            images[2].DoubleClick();
            images[3].Click();
            Type(KeyShort.ESCAPE);
            NestingAssert.AssertNestJob(EValidationType.NestJobData, SMOKEJOB, nameof(Test_C151120));
        }

        [Test(2599, "Summary page", Type = TestType.Smoke)]
        public void Test_C151121()
        {
            OpenCutFile("JobOptions.fxjob");
            LayoutCreation(false, 10);

            Type('u');
            // Switches with 'u' and checks the summary figures for the nested JobOptions job.
            NestingAssert.VerifySummary(140, 2, "25.32", "63.83 %");
        }

        [Test(2600, "NC", Type = TestType.Smoke)]
        public void Test_C151122()
        {
            OpenCutFile("JobOptions.fxjob");
            LayoutCreation(false, 10);

            MainWin.FindFirstChild("CmdBar").FindFirstChild(c => c.ByName("nc-code")).Click();
            Thread.Sleep(300);
            // This keystroke string is sent after the pause that follows the NC-code click; the
            // history dump below must then contain the save message.
            Type("%{F4}");
            RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            WaitForFileExists(null);
            // The assertion reads tempTxtFile and requires the history line reporting that NC code
            // for the first layout was saved.
            Assert.True(File.ReadAllText(tempTxtFile).Contains(@"F0268 • NC-Code saved to *C:\ProgramData\Lanmetec\Flux\Output\Code\JobOptions_1.LST*."));
            Type(KeyShort.ESCAPE);
        }

        [Test(2601, "Sheet resizing", Type = TestType.Smoke)]
        public void Test_C165631()
        {
            OpenCutFile("JobOptions.fxjob");
            LayoutCreation(false, 10);

            // Sheet width and height are entered through the layout dialog as strings and
            // committed with ClickDone before the dialog is dismissed.
            var lGlob = LayoutGlob.Open();
            lGlob.SheetWidth = "4000";
            lGlob.SheetHeight = "2000";
            lGlob.ClickDone();
            Type(KeyShort.ESCAPE);
            // Each script stores the sheet size component in result, and the returned text must
            // match the value typed into the dialog.
            Assert.AreEqual("4000", RunScriptWithOutput("var result = Flux.Layout.Current.SheetSize.X.ToString();"));
            Assert.AreEqual("2000", RunScriptWithOutput("var result = Flux.Layout.Current.SheetSize.Y.ToString();"));
        }


        /// <summary>
        /// Every baseline is stored under Test_C214047's name, so this helper only fits that test;
        /// the machine it configures is uninstalled again even though the standard machine stays in
        /// place.
        /// </summary>
        internal static void OpenAndValidate(string machine, Action openAction, string fileName)
        {
            ConfigureMachine(machine);
            openAction();
            ValidateNC(SMOKEJOB, fileName, nameof(Test_C214047), false);
            UninstallMachine(machine);
        }
    }
}
