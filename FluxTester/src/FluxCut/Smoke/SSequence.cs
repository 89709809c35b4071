/*
 * Smoke tests for cut sequencing on the standard cut machine, which the constructor configures and
 * Dispose uninstalls. Two tests loop over sequence options and validate the NC for each. The other
 * two open the sequence tab through OpenSeqTab and drag one sequence element onto another with
 * DragSeqElement. They then press 'z' and validate the NC.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Definitions;
using FlaUI.Core.Input;
using Flit;
using System;
using System.Threading;

namespace FluxTester.FluxCut.Smoke
{
    [TestFixture(2506, "Sequence", Module = "FluxCut")]
    public class SSequence : IDisposable
    {
        private const CutUtils.ECutTestType SMOKESEQ = CutUtils.ECutTestType.SmokeSequence;

        public SSequence()
        {
            Utils.ConfigureMachine(CutUtils.StdCutMachineID);
        }

        public void Dispose()
        {
            Utils.UninstallMachine(CutUtils.StdCutMachineID);
            Utils.DeleteTempFile();
        }

        [Test(2582, "Laser sequence", Type = TestType.Manual)]
        public void Test_C151096()
        {
            CutUtils.OpenCutFile("LaserSeq.fx");

            var data = new[] { "Partwise", "PartwiseNative", "InnerFirst", "SortByCC" };
            foreach (var item in data)
            {
                Sequencing.SetLaserSequence(item);
                CutUtils.ValidateNC(SMOKESEQ, item, "Test_C151096", false);
            }
        }

        [Test(2583, "Laser processing sequence", Type = TestType.Manual)]
        public void Test_C151104()
        {
            CutUtils.OpenCutFile("ProcessSeq.fx");
            string[] data = { "Standard", "Mark then Cut", "Pierce > Mark > Cut" };

            foreach (var item in data)
            {
                Sequencing.SetLaserProcessingSequence(item);
                // The expected-file name drops each "> ", so "Pierce > Mark > Cut" becomes "Pierce
                // Mark Cut".
                CutUtils.ValidateNC(SMOKESEQ, item.Replace("> ", ""), "Test_C151104", false);
            }
        }

        [Test(2584, "Keep sequence on layout", Type = TestType.Manual)]
        public void Test_C151123()
        {
            CutUtils.OpenCutFile("partB.fx");
            var (seq, pane) = OpenSeqTab();

            // Unlike Test_C151124, this test sets the check box before the drag.
            seq.FindFirstChild(c => c.ByName("Keep sequence on layout"))
                .AsCheckBox().IsToggled = true;
            DragSeqElement(pane, 1, 11);
            Utils.Type('z');
            CutUtils.ValidateNC(SMOKESEQ, "keepLayout", "Test_C151123", false);
        }

        [Test(2585, "Changing the sequence manually and reverting the changes", Type = TestType.Manual)]
        public void Test_C151124()
        {
            CutUtils.OpenCutFile("partB.fx");
            var (seq, pane) = OpenSeqTab();

            DragSeqElement(pane, 1, 11);
            // The click on seq's child at index 2 comes after the drag and before 'z'.
            Utils.FindElement(() => seq.FindChildAt(2)).Click(false);
            Utils.Type('z');
            CutUtils.ValidateNC(SMOKESEQ, "revertChanges", "Test_C151124", false);
        }

        /// <summary>
        /// Opens the tab with the 'l' and 'z' keys and takes the main window's first child as the
        /// sequence view, with the first Pane inside it. The 300 ms pause follows the lookup,
        /// before callers act on the pane.
        /// </summary>
        private (AutomationElement seq, AutomationElement pane) OpenSeqTab()
        {
            Utils.Type('l');
            Utils.Type('z');
            var seq = Utils.MainWin.FindFirstChild();
            var pane = Utils.FindElement(() => seq.FindFirstChild(a => a.ByControlType(ControlType.Pane)));
            Thread.Sleep(300);

            return (seq, pane);
        }

        /// <summary>
        /// Gets screen points by clicking each child and reading Mouse.Position right after, since
        /// the click moves the pointer there; the drag then runs from the "from" child to the "to"
        /// child. Both clicks happen before the drag, so the "to" element is also clicked once.
        /// </summary>
        private static void DragSeqElement(AutomationElement pane, int from, int to)
        {
            pane.FindChildAt(from).Click(false);
            var pos1 = Mouse.Position;
            pane.FindChildAt(to).Click(false);
            var pos2 = Mouse.Position;
            Utils.DragAndDrop(pos1, pos2);
        }
    }
}
