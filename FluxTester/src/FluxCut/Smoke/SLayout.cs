/*
 * Drives the FluxCut desktop UI through FlaUI to check NC output for layout features. Each test
 * opens a file, changes a setting or runs a layout action, and calls AssertNC to compare the
 * generated NC text with a stored expected file. The constructor configures machine TESTMACHINEID
 * and Dispose uninstalls it and deletes the temp file, so every test in the fixture runs against
 * that one machine. Expected files sit under TESTFILESPATH, in one folder per test and one file
 * per case.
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
    [TestFixture(2505, "Layout", Module = "FluxCut")]
    internal class SLayout : IDisposable
    {
        private const string TESTMACHINEID = "97";

        /// <summary>
        /// Root of the expected NC files; AssertNC appends "Test_{folder}/{fileName}.txt", so
        /// AssertNC("C214020", "WithRemainder") reads
        /// "{tData}Cut/Smoke/Layout/Test_C214020/WithRemainder.txt".
        /// </summary>
        private string TESTFILESPATH = $"{Utils.tData}Cut/Smoke/Layout/";


        public SLayout()
        {
            Utils.ConfigureMachine(TESTMACHINEID);
        }

        public void Dispose()
        {
            Utils.UninstallMachine(TESTMACHINEID);
            Utils.DeleteTempFile();
        }

        [Test(2564, "Create remainder sheet", Type = TestType.Manual)]
        public void Test_C214020()
        {
            Utils.OpenFile($"{Utils.tData}part10_q25.fx");
            // The NC is checked both before and after the remainder sheet is created, so the two
            // expected files capture what the action changes.
            AssertNC("C214020", "WithRemainder");
            SkeletonCut.CreateRemainderSheet(500, true, true);
            AssertNC("C214020", "WithoutRemainder");
        }

        [Test(2565, "Slice sheet skeleton", Type = TestType.Manual)]
        public void Test_C214021()
        {
            Utils.OpenFile($"{Utils.tData}TestPart.fx");
            AssertNC("C214021", "WithoutSlice");
            SkeletonCut.CreateSliceCuts(100, 200, true, true);
            AssertNC("C214021", "WithSlice");
        }

        [Test(2566, "Laser Sequence", Type = TestType.Manual)]
        public void Test_C214025()
        {
            Utils.OpenJobOrLayout($"{Utils.tData}LaySeqTest.fxlyt");

            var main = Utils.MainWin;

            string[] data = { "Partwise", "Partwise native" };

            // Each pass reopens the settings panel, since the close click near the end of the pass
            // shuts it; the chosen sequence name also names the expected file.
            for (int n = 0; n < data.Length; n++)
            {
                Utils.Type('t');
                Utils.Type('a');

                // If no "SheafEditor" child is found, the parent of the "cCloseBtn" element is
                // used as the settings container instead.
                var settings = Utils.FindElement(() => main.FindFirstChild("SheafEditor"))
                                ?? main.FindFirstDescendant("cCloseBtn").Parent;
                settings.FindFirstDescendant(a => a.ByName("Laser CAM"))
                    .FindFirstChild(c => c.ByName("Sequence"))
                    .FindFirstChild(c => c.ByName("Sequence"))
                    .Click(false);

                var scroll = Utils.FindElement(() => settings.FindFirstChild(c => c.ByClassName("ScrollViewer")));
  
                scroll.FindFirstChild("LaserProcessSeq").AsComboBox().Select("Standard");
                scroll.FindFirstChild("LaserSeq").AsComboBox().Select(data[n]);
                // The null-conditional click turns closing into a no-op when the close button is
                // absent.
                main.FindFirstDescendant("cCloseBtn")?.Click(false);
                // Only the sequence is recomputed, so the new Laser CAM choice reaches the NC
                // before it is compared.
                Nesting.Recompute(Nesting.RecomputeOption.Sequence);
                AssertNC("C214025", data[n]);
            }
        }

        [Test(2567, "Create layout for different machines and validate their NC code", Type = TestType.Manual)]
        public void Test_C214027()
        {
            // Keys are machine IDs passed to Utils.TmpMachine; values name the expected NC file
            // for that machine in the Test_C214027 folder.
            var machines = new Dictionary<string, string>
            {
                { "2230001", "Proteck"},
                { "130168", "Trumpf" },
                { "1230003", "Bystronic" },
                { "1330002", "Cincinatti" },
                { "2030024", "JFY" },
                { "3030001", "Mazak" },
                { "2830007", "Mitsubishi" },
            };

            foreach (var machine in machines)
            {
                // The part is reopened for each machine, and the NC check runs inside the using
                // block, so it happens while the temporary machine is in effect; disposing the
                // TmpMachine ends that before the next iteration.
                Utils.OpenFile($"{Utils.tData}DXFPAR0101.fx");
                using (new Utils.TmpMachine(machine.Key))
                {
                    AssertNC("C214027", machine.Value);
                }
            }
            Utils.CloseAllParts();
        }

        [Test(2568, "Create layout using single part workflow", Type = TestType.Manual)]
        public void Test_C214042()
        {
            Utils.OpenFile($"{Utils.tData}DXFPAR0103.fx");
            Utils.Type('l');
            Utils.Type('w');
            // Half-second pause before the workflow panel lookup, which here is not wrapped in
            // Utils.FindElement.
            Thread.Sleep(500);
            var button = Utils.MainWin.FindFirstChild("WorkflowPanel")
                .FindFirstChild(c => c.ByName("Quick-Nest\n3000 x 1500"))
                .GetClickablePoint();
            // The Quick-Nest button is clicked at its clickable point with Shift held, rather than
            // through Click.
            Utils.MouseClick(button, Utils.KeyShort.SHIFT);
            AssertNC("C214042", "SignlePartNesting");
        }

        [Test(2569, "Create using vaporize", Type = TestType.Manual)]
        public void Test_C214171()
        {
            Utils.OpenFile($"{Utils.tData}DXFPAR0103.fx");
            var data = new[] { "None", "Full laser path", "Pierce", "Pierce & approach" };
            Utils.Type('n');

            foreach (var item in data)
            {
                // The Laser CAM settings are reopened on every iteration because Escape closes
                // them after the Vaporize choice.
                var settings = Tooling.OpenLaserCAMSettings();
                var comboBox = settings.FindFirstChild("Vaporize").AsComboBox().Select(item);
                Utils.Type(Utils.KeyShort.ESCAPE);
                AssertNC("C214171", item);

                // For the two pierce modes a second NC check runs after the TextBox at child index
                // 8 of the scrolled-down settings is set to "10"; its expected file is the item
                // name plus "_R10", for example "Pierce_R10".
                if (item == "Pierce" || item == "Pierce & approach")
                {
                    settings = STooling.LaserCAMScrollDown(false);
                    var pierceRadius = settings.FindAllChildren(c => c.ByClassName("TextBox"))[8].AsTextBox();
                    pierceRadius.Text = "10";
                    Utils.Type(Utils.KeyShort.ESCAPE);
                    AssertNC("C214171", $"{item}_R10");

                    // After "Pierce" the value is set back to "0", so the next item, "Pierce &
                    // approach", is first checked without the radius-10 setting; this relies on
                    // the order of data.
                    if (item == "Pierce") STooling.LaserCAMScrollDown(false).FindAllChildren(c => c.ByClassName("TextBox"))[8].AsTextBox().Text = "0";
                }
            }
        }



        /// <summary>
        /// Generates NC through Utils.NCFileCreation, then compares tempPath + "temp.txt" with the
        /// expected file for this folder and case. Generation must come first because the
        /// comparison reads that temp file.
        /// </summary>
        internal void AssertNC(string folder, string fileName)
        {
            Utils.NCFileCreation();
            Assert.AreTextFilesEqual($"{TESTFILESPATH}Test_{folder}/{fileName}.txt", Utils.tempPath + @"temp.txt");
        }

    }
}
