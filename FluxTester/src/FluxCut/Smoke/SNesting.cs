/*
 * Smoke tests for nesting in FluxCut, driven through the UI with FlaUI and keyboard shortcuts. One
 * test builds a job through NestingUtils and verifies the layout count, summary and job data. Most
 * of the others open a cut file, change a Cut CAM or nest setting, and compare the generated NC
 * through CutUtils.ValidateNC under the SmokeNesting test type. The output tests use
 * AssertFileExistsInPath, which checks the console history and the disk for the expected file. The
 * constructor and Dispose install and remove machine TESTMACHINEID around the fixture.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Definitions;
using FlaUI.Core.Input;
using Flit;
using System;
using System.Collections.Generic;
using System.Threading;

namespace FluxTester.FluxCut.Smoke
{
    [TestFixture(2503, "Nesting", Module = "FluxCut")]
    class SNesting : IDisposable
    {
        private const string TESTMACHINEID = "97";

        /// <summary>
        /// Passed to every CutUtils.ValidateNC call in this class to select the smoke-nesting
        /// expected data.
        /// </summary>
        private const CutUtils.ECutTestType SMOKENESTING = CutUtils.ECutTestType.SmokeNesting;

        public SNesting()
        {
            Utils.ConfigureMachine(TESTMACHINEID);
        }

        public void Dispose()
        {
            Utils.UninstallMachine(TESTMACHINEID);
            Utils.DeleteTempFile();
        }

        [Test(2556, "Nest DXF files", Type = TestType.Manual)]
        public void Test_C213956()
        {
            Utils.OpenFlux();
            // The job is built in a fixed order before the layout is created and verified: create
            // it on TESTMACHINEID, set job options, configure the sheet, then add the four DXF
            // parts.
            NestingUtils.CreateNewJob(TESTMACHINEID, "Nest001", "Steel", "1.5mm", "ST020MD0-N2SF-30-2  Nitrogen, Flyline ★");
            NestingUtils.ConfigureJobOptions("10", "Bottom left", true, false, false, false);
            NestingUtils.ConfigureSheet(new NestingUtils.SheetConfig("3000x1500", 100, 1, "10,10,10,10", "None"));
            NestingUtils.AddAndConfigureParts(new Dictionary<string, NestingUtils.PartConfig>
            {
                ["1.dxf"] = new NestingUtils.PartConfig(10, 0, "Free", "None", 0, false),
                ["2.dxf"] = new NestingUtils.PartConfig(100, 0, "Free", "None", 0, false),
                ["3.dxf"] = new NestingUtils.PartConfig(100, 0, "Free", "None", 0, false),
                ["4.dxf"] = new NestingUtils.PartConfig(100, 0, "Free", "None", 0, false)
            });
            NestingUtils.LayoutCreation(true);

            NestingUtils.NestingAssert.VerifyLayoutCount(5);
            // 310 equals the sum of the first PartConfig arguments, 10 + 100 + 100 + 100.
            NestingUtils.NestingAssert.VerifySummary(310, 7);
            NestingUtils.NestingAssert.AssertNestJob(NestingUtils.EValidationType.NestJobData, CutUtils.ECutTestType.SmokeNesting, "Test_C213956");
        }

        [Test(2586, "Sequence ordering - sort direction", Type = TestType.Manual)]
        public void Test_C151097()
        {
            CutUtils.OpenCutFile("DXFPAR0103.fx");
            Utils.Type('l');
            Utils.Type('n');
            Utils.Type('x');

            // Each sort direction is set, the sequence is recomputed and the NC is validated under
            // the item's own name, so every option has its own expected file.
            var data = new[] { "Auto", "X First", "Y First", "Staggered" };
            foreach (var item in data)
            {
                var settings = STooling.OpenCutCAMSettings()
                    .FindFirstChild("ElemSortDirection").AsComboBox().Select(item);
                Utils.Type(Utils.KeyShort.ESCAPE);
                CutUtils.Recompute(CutUtils.RecomputeOption.Sequence);
                CutUtils.ValidateNC(SMOKENESTING, item, "Test_C151097", false);
            }
        }

        [Test(2587, "Nest settings", Type = TestType.Manual)]
        public void Test_C151098()
        {
            CutUtils.OpenCutFile("DXFPAR0103.fx");
            Utils.Type('n');

            // Only the first TextBox in the Nesting group is set, to "15", and the start corner to
            // "Top left", before Escape closes the settings.
            var settings = Sequencing.OpenThisCutCAMSettings("Nesting");

            var minParts = settings.FindFirstChild(c => c.ByClassName("TextBox")).AsTextBox();
            minParts.Text = "15";

            var alignment = settings.FindFirstChild("NestStartCorner").AsComboBox();
            alignment.Select("Top left").Click(false);

            // The pauses give the combo selection and the workflow panel time to settle; here the
            // button lookup is wrapped in Utils.FindElement.
            Thread.Sleep(500);
            Utils.Type(Utils.KeyShort.ESCAPE);
            Utils.Type('w');

            Thread.Sleep(500);
            var button = Utils.FindElement(() => Utils.MainWin.FindFirstChild("WorkflowPanel")
                .FindFirstChild(c => c.ByName("Quick-Nest\n3000 x 1500"))).GetClickablePoint();
            // Here the Quick-Nest button is Ctrl-clicked, and Left and Return keystrokes follow
            // before the NC is validated.
            Utils.MouseClick(button, Utils.KeyShort.CONTROL);
            Utils.Type(Utils.KeyShort.LEFT);
            Utils.Type(Utils.KeyShort.RETURN);
            CutUtils.ValidateNC(SMOKENESTING, "nestSettings", "Test_C151098", false);
        }

        [Test(2588, "Cut outputs - NC and report destination settings", Type = TestType.Manual)]
        public void Test_C151101()
        {
            CutUtils.OpenCutFile("DXFPAR0103.fx");
            Utils.Type('l');
            Utils.Type('n');

            var settings = Sequencing.OpenThisCutCAMSettings("Cut Outputs");
            // The TextBoxes at indices 2 and 4 both point to Utils.tempPath, so the LST and HTML
            // outputs are expected there; an index beyond the children found throws.
            var textBoxes = settings.FindAllChildren(c => c.ByClassName("TextBox"));
            
            textBoxes[2].AsTextBox().Text = Utils.tempPath;
            textBoxes[4].AsTextBox().Text = Utils.tempPath;
            Utils.Type(Utils.KeyShort.ESCAPE);
            // The LST file is checked through the console history and on disk, the HTML file only
            // on disk.
            AssertFileExistsInPath($"{Utils.tempPath}DXFPAR0103.LST");
            Assert.True(System.IO.File.Exists(Utils.tempPath + "DXFPAR0103.html"));
            Utils.Type(Utils.KeyShort.ESCAPE);
        }

        [Test(2589, "Nest setting below workflow", Type = TestType.Manual)]
        public void Test_C151102()
        {
            // All parts are closed first so the file opens fresh.
            Utils.CloseAllParts();
            CutUtils.OpenCutFile("DXFPAR0103.fx");
            Utils.Type('l');
            Utils.Type('w');
            Thread.Sleep(500);

            Utils.Type('q', Utils.KeyShort.CONTROL);

            var settings = Utils.FindElement(() => Utils.MainWin.FindFirstChild("SheafEditor"))
                .FindFirstChild(c => c.ByClassName("ScrollViewer"));

            // The seven values fill the first seven TextBoxes in order; if the panel has fewer,
            // indexing throws and the test fails.
            string[] data1 = { "2000", "2000", "5", "10", "5", "15", "15" };
            var textBoxes = settings.FindAllChildren(c => c.ByClassName("TextBox"));

            for (int i = 0; i < data1.Length; i++) textBoxes[i].AsTextBox().Text = data1[i];
            var comboBoxes = settings.FindAllChildren(a => a.ByControlType(ControlType.ComboBox));

            // The first ComboBox gets "Vertical" and the second gets the corner "Top right".
            comboBoxes[0].AsComboBox().Select("Vertical");

            var alignment = comboBoxes[1].AsComboBox();
            alignment.Select("Top right").Click(false);

            Thread.Sleep(500);
            // This click toggles the rotate-90 check box once, so the result depends on its
            // starting state.
            settings.FindFirstChild(a => a.ByName("Try rotating part 90 degrees")).Click(false);
            Thread.Sleep(300);
            Utils.Type(Utils.KeyShort.ESCAPE);
            CutUtils.ValidateNC(SMOKENESTING, "nestSettings", "Test_C151102", false);
        }

        [Test(2590, "NC generation", Type = TestType.Manual)]
        public void Test_C151103()
        {
            CutUtils.OpenCutFile("DXFPAR0103.fx");
            Utils.Type('l');
            Utils.Type('n');
            // Checks a fixed absolute output path with the default output settings, unlike
            // Test_C151101, which redirects the outputs to tempPath.
            AssertFileExistsInPath(@"C:\ProgramData\Lanmetec\Flux\Output\Code\DXFPAR0103.LST");
        }

        [Test(2591, "Sequence ordering - start corner", Type = TestType.Manual)]
        public void Test_C162457()
        {
            CutUtils.OpenCutFile("TestPart.fx");
            Utils.Type('l');
            Utils.Type('n');
            Utils.Type('x');

            // Same loop as Test_C151097, but over the start-corner combo and using TestPart.fx.
            var data = new[] { "Bottom left", "Bottom right", "Top right", "Top left" };
            
            foreach (var item in data)
            {
                STooling.OpenCutCAMSettings().FindFirstChild("ElemSortStart").AsComboBox().Select(item);
                Utils.Type(Utils.KeyShort.ESCAPE);
                CutUtils.Recompute(CutUtils.RecomputeOption.Sequence);
                CutUtils.ValidateNC(SMOKENESTING, item, "Test_C162457", false);
            }
        }

        /// <summary>
        /// Triggers post-processing from the workflow panel, then runs a script that dumps the
        /// console history into Utils.tempTxtFile and waits for that file. The check passes only if
        /// the history text contains filePath and the file exists, so a path that is written but
        /// not logged fails, and so does one that is logged but absent.
        /// </summary>
        private void AssertFileExistsInPath(string filePath)
        {
            Utils.Type('w');
            Thread.Sleep(300);
            Utils.FindElement(() => Utils.MainWin.FindFirstChild("WorkflowPanel").FindFirstChild(c => c.ByName("Post-process\nLayout"))).Click(false);
            Utils.Type(Utils.KeyShort.ESCAPE);

            Utils.RunScriptWithOutput($@"Flux.MConsole.DumpHistory (@""{Utils.tempTxtFile}""); var result = ""done"";");
            Utils.WaitForFileExists(Utils.tempTxtFile);

            Assert.True(System.IO.File.ReadAllText(Utils.tempTxtFile).Contains(filePath));
            Assert.True(System.IO.File.Exists(filePath));
        }
    }
}
