/*
 * Automated smoke tests that drive FluxCut's UI through FlaUI, with a fixture that configures a
 * machine before the tests and deletes a temp file after them. The quick-nest test opens a DXF and
 * walks the workflow panel in order: it loads the part, nests it, quick-nests a single part,
 * quick-nests again, then post-processes the layout. The nesting-job test adds five parts to a new
 * job and edits each part's grid row through cell offsets, then nests and handles NC output.
 * WaitForNesting is a fixed one-second pause and does not check whether nesting finished.
 */
using Flit;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Definitions;
using FlaUI.Core.Input;
using System;
using System.Drawing;
using System.IO;

namespace FluxTester.FluxCut.Smoke
{
    [TestFixture(1506, "Basic Workflow", Module = "FluxCut")]
    internal class Workflow
    {
        /// <summary>
        /// Passed to Utils.ConfigureMachine when the fixture starts.
        /// </summary>
        const string testMachineID = "97";

        [FixtureInitialize]
        public void Init() => Utils.ConfigureMachine(testMachineID);

        [FixtureCleanUp]
        public void CleanUp() => Utils.DeleteTempFile();

        [Test(1561, "Perform Quick-Nest workflow", Type = TestType.Automated)]
        public void Test_C201391()
        {
            Utils.OpenFile($@"{Utils.tData}00.01.dxf");
            var workFlowFunctions = FindWorkFlowFunctions();
            LoadQuickNestAsPart(workFlowFunctions);
            QuickNestPart();
            // The first call holds Shift while clicking Quick-Nest; the second clicks with no
            // modifier and reverses to the nest part if a layout already exists.
            PerformQuickNest(workFlowFunctions, singlePart: true);
            PerformQuickNest(workFlowFunctions);
            PostProcesLayout(workFlowFunctions);
        }

        [Test(1562, "Perform Nesting-Job workflow", Type = TestType.Automated)]
        public void Test_C201392()
        {
            Utils.OpenFlux();
            var job = Job.CreateNewJob("temp");
            var parts = new[]
            {
                "17.08.dxf",
                "08.24.dxf",
                "08.22.dxf",
                "06.04.dxf",
                "03.02.dxf"
            };
            NestingUtils.AddPartsOrLayouts(NestingUtils.ELoadOption.Part, parts);
            // The table's children form one flat list of cells, so each field of a part is reached
            // as an offset from that part's name cell.
            var partsTable = Utils.FindElement(FindChildFromClass).FindFirstChild();
            // This call reassigns partsTable, so the row lookups below search the refreshed table.
            RemoveResidentParts(15);
            for (int i = 0; i < parts.Length; i++)
            {
                // Parts 0, 2 and 4 get rotate-by 1 and skin on; parts 1 and 3 get 0 and off.
                bool even = int.IsEvenInteger(i);
                // Matches a cell's Name to the file name without extension, e.g. "17.08.dxf" gives
                // "17.08".
                int rowIdx = Array.FindIndex(partsTable.FindAllChildren(), a => a.Name == Path.GetFileNameWithoutExtension(parts[i]));
                // The upper bound of Random.Next is exclusive, so the quantity falls between 10
                // and 24.
                QuantityChangeFromGrid(rowIdx, new Random().Next(10, 25));
                PriorityChangeFromGrid(rowIdx, i);
                // The loop index picks the menu item, so the first part gets item 0 and the fifth
                // part gets item 4.
                RotationChangeFromGrid(rowIdx, i);
                AdvancedRotationChangeFromGrid(rowIdx, 0);
                RotateByChangeFromGrid(rowIdx, System.Convert.ToInt32(even));
                EnableSkinGridWithSpecifiedOption(rowIdx, even);
            }
            NestIt("layouts");
            NestingStatus();

            AutomationElement FindChildFromClass() => job.FindFirstChild(cf => cf.ByClassName("PartsTable").And(cf.ByControlType(ControlType.Custom)));

            // A double-click opens the cell for editing, and a click at the current pointer
            // focuses it before the value is typed.
            void EditGridWithSpecifiedValue(int index, int value)
            {
                partsTable.FindChildAt(index).DoubleClick();
                Utils.MouseClick(Mouse.Position, true);
                Utils.Type($@"{value}");
            }

            // The click opens the job's context menu, and option is a zero-based index into its
            // items.
            void EditGridWithSpecifiedOption(int index, int option)
            {
                partsTable.FindChildAt(index).Click();
                job.FindFirstDescendant(cf => cf.ByClassName("ContextMenu")).AsMenu().Items[option].AsMenuItem().Click();
            }
            // Offsets from the name cell are +2 quantity, +3 priority, +4 rotation, +5 advanced
            // rotation, +6 rotate-by and +7 skin. For a name cell at 8, quantity is cell 10.
            void QuantityChangeFromGrid(int partNameidx, int quantity) => EditGridWithSpecifiedValue(partNameidx + 2, quantity);
            void PriorityChangeFromGrid(int partNameIdx, int priority) => EditGridWithSpecifiedValue(partNameIdx + 3, priority);
            void RotationChangeFromGrid(int partNameIdx, int option) => EditGridWithSpecifiedOption(partNameIdx + 4, option);
            void AdvancedRotationChangeFromGrid(int partNameIdx, int option) => EditGridWithSpecifiedOption(partNameIdx + 5, option);
            void RotateByChangeFromGrid(int partNameIdx, int groupNo) => EditGridWithSpecifiedValue(partNameIdx + 6, groupNo);
            void EnableSkinGridWithSpecifiedOption(int partNameIdx, bool on) => partsTable.FindChildAt(partNameIdx + 7).AsCheckBox().IsChecked = on;

            void RemoveResidentParts(int partsMaxCount = 15)
            {
                // Clicks the cell two before "08.22" and accepts the conversion prompt only if it
                // appears. The table is then looked up again, because the grid changes after the
                // click.
                var residentRowIdx = Array.FindIndex(partsTable.FindAllChildren(), a => a.Name == "08.22") - 2;
                partsTable.FindChildAt(residentRowIdx).Click();
                Utils.MainWin.FindFirstDescendant(a => a.ByName("Ignore and convert all"))?.Click();
                partsTable = Utils.FindElement(() => job.FindFirstChild(cf => cf.ByClassName("PartsTable").And(cf.ByControlType(ControlType.Custom)))).FindFirstChild();
            }

            void NestingStatus()
            {
                Job.WaitTillNestingCompletes(7);
                job.FindFirstChild("cNCOutput").Click();
                // The "Creating NC Code" dialog may not appear, so Return is pressed only when it
                // is found.
                if (Utils.MainWin.FindFirstDescendant(x => x.ByName("Creating NC Code")) != null)
                {
                    Utils.Type(Utils.KeyShort.RETURN);
                }
            }
        }

        internal static AutomationElement FindWorkFlowFunctions()
        {
            // Opens the workflow panel from the command bar before the panel is looked up.
            Utils.FindElement(() => Utils.MainWin.FindFirstChild("CmdBar").FindFirstChild(x => x.ByName("workflow"))).Click();
            return Utils.MainWin.FindFirstChild("WorkflowPanel");
        }

        private static void LoadQuickNestAsPart(AutomationElement workflow)
        {
            // Spaces the script's size string to match the tile caption, e.g. "100x50" becomes
            // "100 x 50".
            string partSize = Utils.RunScriptWithOutput($@"var result = Flux.Part.Current.Dwg.Size.ToString();").Replace("x", " x ");
            workflow.FindFirstChild(x => x.ByName($"2D Part\n{partSize}"))?.Click();
        }

        internal static void QuickNestPart()
        {
            Utils.Type('l');
            WaitForNesting();
        }

        private static void PerformQuickNest(AutomationElement workflow, bool singlePart = false)
        {
            // The tile's point is captured first, because the same point is used both for
            // reversing and for the quick-nest click.
            var quickNestIcon = workflow.FindFirstChild(x => x.ByName("Quick-Nest\n3000 x 1500")).GetClickablePoint();
            // A Post-process tile shows that a layout exists, so the flow steps back to the nest
            // part first.
            if (workflow.FindFirstChild(x => x.ByName("Post-process\nLayout")) != null)
            {
                ReverseToNestPart(quickNestIcon);
            }

            Utils.MouseClick(quickNestIcon, singlePart ? Utils.KeyShort.SHIFT : Utils.KeyShort.None);
            // Types 'n' when the editor skin is not "Layout" after the click.
            if (Utils.RunScriptWithOutput($@"var result = Flux.PartEditor.Current.Skin.ToString();") != "Layout")
            {
                Utils.Type('n');
            }

            WaitForNesting();
        }

        private static void ReverseToNestPart(Point quickNestIcon)
        {
            Utils.MouseClick(quickNestIcon, Utils.KeyShort.CONTROL);
            Utils.Type(Utils.KeyShort.LEFT);
            Utils.Type(Utils.KeyShort.RETURN);
        }

        private static void PostProcesLayout(AutomationElement workflow)
        {
            workflow.FindFirstChild(x => x.ByName("Post-process\nLayout")).Click();
            if (Utils.MainWin.FindFirstDescendant(x => x.ByName("Creating NC Code")) != null)
            {
                Utils.Type(Utils.KeyShort.RETURN);
            }
            // Ctrl+E follows post-processing, and the fixed wait then gives it time to finish.
            Utils.Type('e', Utils.KeyShort.CONTROL);
            WaitForNesting();
        }

        internal static void WaitForNesting() => System.Threading.Thread.Sleep(1000);

        /// <summary>
        /// Switches NewJobWindow to the named tab; the job test passes "layouts".
        /// </summary>
        internal static void NestIt(string tabName)
        {
            var newJobWindow = Utils.FindElement(() => Utils.MainWin.FindFirstChild("NewJobWindow"));
            newJobWindow.FindFirstChild(x => x.ByName(tabName)).Click();
        }
    }
}
