/*
 * UI automation tests for the bulk workflow panel, driving a running Flux instance through FlaUI.
 * Most tests follow one sequence: open one or more parts, run bend or fold tech on another, open
 * the "workflow" panel, check the "repeat" button, then act inside the "BulkWorkflowDlg" that
 * repeat opens. Element lookups are chained from the window returned by the first OpenFile call.
 * Each test depends on tearDown pressing Escape and closing all parts, so the next test starts
 * from a clean window; fixture setup resets Flux data once before any test runs.
 */
using System;
using System.Threading;
using System.Drawing;
using FlaUI.Core;
using FlaUI.UIA3;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Tools;
using FlaUI.Core.Definitions;
using FlaUI.Core.Conditions;
using FlaUI.Core.Input;
using Flit;

namespace FluxTester
{
	using static Utils;
	using Keys = System.Windows.Forms.Keys;

    [TestFixture(18, "Bulk Workflow tests", Module = "Bulk Workflow")]
    class BulkWorkflow
    {
        /// <summary>
        /// Static copies of the Utils paths, taken when the class is initialised.
        /// </summary>
        static string fluxPath = Utils.fluxPath;
        static string fluxDataPath = Utils.fluxDataPath;
        static string resources = Utils.resources;
        static string tempPath = Utils.tempPath;

        [TestInitialize]
        void Setup()
        {
        }

        /// <summary>
        /// Escape comes first so that an open dialog or glob left by a failed test is dismissed
        /// before CloseAllParts runs.
        /// </summary>
        [TestCleanUp]
        void tearDown()
        {
            Type(KeyShort.ESCAPE);
            CloseAllParts();
        }
		
        [FixtureInitialize]
        void PreSetup()
        {
            ResetFluxData();
        }

        [Test(156, "Flux should enable \"repeat\" button when a full path of workflow is complete", Type = TestType.Interactive)]
        public void Test_C144480()
        {
            // Open one part
            var mw = OpenFile(tData + "00.04.dxf");
            // Run bend tech on other part
            PerformBendTech(tData + "00.01.dxf");
			// Typing 'c' after bend tech is the step that completes the workflow path;
			// Test_C144481 leaves it out and expects repeat to stay disabled.
			Type ('c');
            mw.FindFirstDescendant(a => a.ByName("workflow")).Click(false);
            // The panel is looked up as a direct child of the main window, so the "workflow" click
            // must have opened it first.
            var scrollPanel = mw.FindFirstChild("WorkflowPanel");
            var repeatbtn = scrollPanel.FindFirstChild(a => a.ByName("repeat"));
            Assert.True(repeatbtn.IsEnabled, "repeat.IsEnabled");
        }

        [Test(157, "Flux should NOT enable \"repeat\" button when a full path of workflow is incomplete", Type = TestType.Interactive)]
        public void Test_C144481()
        {
            // Open one part
            var mw = OpenFile(tData + "00.04.dxf");
            // Run bend tech on other part
            var mw2 = PerformBendTech(tData + "00.01.dxf");
			
            // This uses the window returned by PerformBendTech rather than the one from OpenFile,
            // and no 'c' is typed before opening the panel.
            mw2.FindFirstDescendant(a => a.ByName("workflow")).Click(false);
            var scrollPanel = mw2.FindFirstChild("WorkflowPanel");
            var repeatbtn = scrollPanel.FindFirstChild(a => a.ByName("repeat"));
            Assert.False(repeatbtn.IsEnabled, "repeat.IsEnabled");
        }

        [Test(158, "Flux should NOT enable \"repeat\" button when tooling is changed", Type = TestType.Interactive)]
        public void Test_C144482()
        {
            // Open first part
            var mw = OpenFile(tData + "00.04.dxf");
            // Run bend tech on second part
            PerformBendTech(tData + "00.01.dxf");
			Type ('c');
            mw.FindFirstDescendant(a => a.ByName("workflow")).Click(false);
            var scrollPanel = mw.FindFirstChild("WorkflowPanel");
            var repeatbtn = scrollPanel.FindFirstChild(a => a.ByName("repeat"));
            // Repeat must be enabled here, so the later disabled assertion is caused by the
            // tooling change and not by an incomplete workflow.
            Assert.True(repeatbtn.IsEnabled, "repeat.IsEnabled");

            // Lets change tooling
            mw.FindFirstChild().FindFirstChild().Click(false);
			// The 200 ms pause gives the clicked element time to take focus before the 'e' and 'p'
			// keystrokes are sent.
			Thread.Sleep (200);
			Type ("e");
            Type ("p");
            var punchGlob = WaitForGlob();
            var flipBtn = punchGlob.FindFirstDescendant(a => a.ByName("Flip Tool"));
            // A null result means the glob opened by those keystrokes is not the punch glob.
            Assert.IsNotNull(flipBtn, "Punch glob not opened.");
            flipBtn.Click(false);
            CloseGlob(punchGlob);

            // Now repeat should be disabled
            mw.FindFirstDescendant(a => a.ByName("workflow")).Click(false);
            // The panel and button are looked up again because the workflow panel is reopened by
            // the click above.
            scrollPanel = mw.FindFirstChild("WorkflowPanel");
            repeatbtn = scrollPanel.FindFirstChild(a => a.ByName("repeat"));
            Assert.False(repeatbtn.IsEnabled, "repeat.IsEnabled");
        }

        [Test(159, "Flux should open corresponding part window when a part is selected in the bulk workflow panel", Type = default(TestType))]
        public void Test_C144485()
        {
            // Open one part
            var window = OpenFile(tData + "00.04.dxf");
            // A second part is opened so that the bulk workflow list has more than one entry to
            // choose from.
            OpenFile(tData + "03.01.dxf");
            // Run bend tech on other part
            PerformBendTech(tData + "00.01.dxf");
			Type ('c');
            window.FindFirstDescendant(a => a.ByName("workflow")).Click(false);
            var scrollPanel = window.FindFirstChild("WorkflowPanel");
            var repeatbtn = scrollPanel.FindFirstChild(a => a.ByName("repeat"));
            Assert.True(repeatbtn.IsEnabled, "repeat.IsEnabled");
            repeatbtn.Click(false);
            // After repeat is clicked, the bulk workflow dialog is expected to be the main
            // window's first child.
            Assert.True(window.FindFirstChild ().Name == "BulkWorkflowDlg");
            window.FindFirstChild().FindFirstChild("mGoText").Click(false);
            // The lookup is passed to FindElement as a lambda, so it runs inside FindElement; the
            // entry lookup on the next line follows only after this call.
            FindElement(() => window.FindFirstChild().FindFirstChild("mActions"));
            var actionText = window.FindFirstChild().FindFirstChild(a => a.ByClassName("ScrollViewer")).FindFirstChild(a => a.ByName("00.04"));
            actionText.Click(false);
            // The expected name is the part window title for 00.04; finding it as a descendant
            // proves that the window opened.
            Assert.IsNotNull(window.FindFirstDescendant(a => a.ByName("00.04 • DC01 • 2.5mm • 5130 6A B23")), "Part window is not opened when part is selected in bulkworkflow panel.");
        }

        [Test(160, "Flux should open part windows when hovering over parts in the bulk workflow panel holding down Left mouse btn", Type = default(TestType))]
		public void Test_C144484()
        {
            // Open one part
            var window = OpenFile(tData + "00.04.dxf");
            OpenFile(tData + "03.01.dxf");
            // Run bend tech on other part
            PerformBendTech(tData + "00.01.dxf");
			Type ('c');
            window.FindFirstDescendant(a => a.ByName("workflow")).Click(false);
            // Here the repeat button is looked up under the main window's first child instead of
            // under "WorkflowPanel" by name.
            var scrollPanel = window.FindFirstChild().FindFirstChild(a => a.ByName("repeat"));
            Assert.IsNotNull(scrollPanel, "Workflow panel not opened.");
            Assert.True(scrollPanel.IsEnabled, "repeat.IsEnabled");
            scrollPanel.Click(false);
            Assert.True(window.FindFirstChild ().Name == "BulkWorkflowDlg");
            window.FindFirstDescendant(a => a.ByAutomationId("mGoText")).Click(false);

            FindElement(() => window.FindFirstChild().FindFirstChild("mActions"));
            var actionText = window.FindFirstChild().FindFirstChild(a => a.ByClassName("ScrollViewer")).FindFirstChild(a => a.ByName("00.04"));

            // The target point is read before the mouse moves, while the part entry is still at
            // its listed position.
            var actionTextClickablePoint = actionText.GetClickablePoint();
            var bounds = window.FindFirstChild(a => a.ByName("BulkWorkflowDlg")).BoundingRectangle;
            // The drag starts at the dialog's centre, using integer halves; for X=100 and
            // Width=801 the start X is 100 + 400 = 500.
            var dragFromPoint = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
            Mouse.MoveTo(dragFromPoint);
            Mouse.Down(FlaUI.Core.Input.MouseButton.Left);
            Mouse.MoveTo(actionTextClickablePoint);
            // The part window is checked while the left button is still down, because this test is
            // about hovering with the button held.
            var partWindow = window.FindFirstDescendant(a => a.ByName("00.04 • DC01 • 2.5mm • 5130 6A B23"));
            Assert.IsNotNull(partWindow, "Part window is not opened when part is selected in bulkworkflow panel.");
            // The button is released only after the assertion, ending the drag.
            Mouse.Up(FlaUI.Core.Input.MouseButton.Left);
            //close
            window.FindFirstChild(a => a.ByName("BulkWorkflowDlg")).FindFirstChild().Click(false);
            CloseFlux();
		}

        [Test(161, "Flux should NOT open part windows when hovering over parts in the bulk workflow panel without holding down Left mouse btn", Type = TestType.Regression)]
        public void Test_C144486()
        {
            // Open one part
            var window = OpenFile(tData + "00.04.dxf");
            OpenFile(tData + "03.01.dxf");
            // Run bend tech on other part
            PerformBendTech(tData + "00.01.dxf");
			Type ('c');
            window.FindFirstDescendant(a => a.ByName("workflow")).Click(false);
            var scrollPanel = window.FindFirstChild().FindFirstChild(a => a.ByName("repeat"));
            Assert.IsNotNull(scrollPanel, "Workflow panel not opened.");
            Assert.True(scrollPanel.IsEnabled, "repeat.IsEnabled");
            scrollPanel.Click(false);
            Assert.True(window.FindFirstChild ().Name == "BulkWorkflowDlg");
            window.FindFirstChild().FindFirstChild("mGoText").Click(false);

            FindElement(() => window.FindFirstChild().FindFirstChild("mActions"));
            var actionText = window.FindFirstChild().FindFirstChild(a => a.ByClassName("ScrollViewer")).FindFirstChild(a => a.ByName("00.04"));

            var actionTextClickablePoint = actionText.GetClickablePoint();
            var bounds = window.FindFirstChild(a => a.ByName("BulkWorkflowDlg")).BoundingRectangle;
            var dragFromPoint = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
            Mouse.MoveTo(dragFromPoint);
            // With no Mouse.Down, this is a plain hover across the same path as Test_C144484, so
            // no part window may appear.
            Mouse.MoveTo(actionTextClickablePoint);
            Assert.True(window.FindFirstDescendant (a => a.ByName ("00.04 • DC01 • 2.5mm • 5130 6A B23")) == null);
            //close
            window.FindFirstChild(a => a.ByName("BulkWorkflowDlg")).FindFirstChild().Click(false);
        }

        [Test(162, "Flux should stay on the last open part window when bulk workflow panel is closed", Type = default(TestType))]
        public void Test_C144487()
        {
            // Open one part
            var window = OpenFile(tData + "00.04.dxf");
            OpenFile(tData + "03.01.dxf");
            // Run bend tech on other part
            PerformBendTech(tData + "00.01.dxf");
			Type ('c');
            window.FindFirstDescendant(a => a.ByName("workflow")).Click(false);
            var scrollPanel = window.FindFirstChild().FindFirstChild(a => a.ByName("repeat"));
            Assert.IsNotNull(scrollPanel, "Workflow panel not opened.");
            Assert.True(scrollPanel.IsEnabled, "repeat.IsEnabled");
            scrollPanel.Click(false);
            Assert.True(window.FindFirstChild ().Name == "BulkWorkflowDlg");
            window.FindFirstChild().FindFirstChild("mGoText").Click(false);
            // This test selects the second opened part, 03.01, so the window that stays open can
            // be told apart from the first part.
            var actionText = window.FindFirstChild().FindFirstChild(a => a.ByClassName("ScrollViewer")).FindFirstChild(a => a.ByName("03.01"));
            actionText.Click(false);
            // The dialog is closed with mCloseBtn right after the selection; the assertion then
            // expects the 03.01 part window to remain.
            window.FindFirstChild().FindFirstChild("mCloseBtn").Click(false);
            Assert.IsNotNull(window.FindFirstDescendant(a => a.ByName("03.01 • DC01 • 0.7mm • 5130 6A B23")), "");
        }

        [Test(4011, "C41669: Flux crashes while performing bulk workflow", Type = TestType.Crash)]
        public static void Test_C200555()
        {
			OpenFile(tData + "00.01.dxf");
            // Fold tech is used here instead of bend tech, and the XML generation follows it
            // before the workflow panel is opened.
            var mw = PerformFoldTech(tData + "03.01.dxf");
            GenerateXML();
            mw.FindFirstDescendant(a => a.ByName("workflow")).Click(false);
			
            var repeatbtn = mw.FindFirstChild().FindFirstChild(a => a.ByName("repeat"));
            Assert.True(repeatbtn.IsEnabled, "repeat.IsEnabled");
            repeatbtn.Click(false);
            // "process" is clicked inside the bulk workflow dialog; the steps after it check that
            // Flux keeps running.
            mw.FindFirstChild(a => a.ByName("BulkWorkflowDlg")).FindFirstChild(a => a.ByName("process")).Click(false);
			
			Type (KeyShort.ESCAPE);
            var menu = FindElement(() => mw.FindFirstChild("mMainMenu"));
            menu.FindFirstChild("menuView").Click(false);
			// menuView is looked up again after the click, and its "menuZoomExtents" child is then
			// found under that new reference.
			menu = menu.FindFirstChild("menuView");
            menu.FindFirstChild("menuZoomExtents").Click(false);
			
            // This crash test passes only if Flux has not crashed after processing and zooming to
            // extents.
            Assert.False(Utils.FluxCrashed ());
        }
    }
}
