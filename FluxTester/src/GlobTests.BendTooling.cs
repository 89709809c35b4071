/*
 * UI automation tests for bend tooling, driven through FlaUI. Most tests load a part with
 * PerformBendTech, or open it with OpenFile, against a machine identifier. They then click or
 * hover cells in the bend navigator, the TSO batch dialog or the workflow panel. Each test checks
 * the opened panel, a tooltip, the crash state, or a text dump compared with an expected file
 * under tData. Tests that change machine settings restore them in a finally block so later tests
 * start from the default data.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Definitions;
using Flit;
using static FluxTester.Utils;

namespace FluxTester
{
	partial class GlobTests
	{
		[Test(5009, "Selecting a Cell in the bend navigator should open the corresponding glob",
			Type = TestType.Automatic)]
		public void Test_C122152()
		{
			var window = PerformBendTech(tData + "00.01.dxf", "120057");
			var bNav = ExpandBendNavigator();

			// Clicking bend "1" fixes p.X on that bend's column. Each later step changes only p.Y
			// to a row's Y, so every click lands on the bend 1 cell of the Punch, Die, Gauges or
			// ACB row.
			var p = bNav.FindFirstDescendant(a => a.ByName("1")).GetClickablePoint();
			MouseClick(p);

			// Punch
			p.Y = bNav.FindFirstDescendant(a => a.ByName("Punch")).GetClickablePoint().Y;
			MouseClick(p);
			// The glob is fetched again after each click, so each assertion checks the panel
			// opened by that click rather than the previous one.
			var glob = WaitForGlob();
			Assert.IsNotNull(glob.FindFirstChild(a => a.ByName("OW202/S")),
				"Punch panel is not opened");

			// Die
			p.Y = bNav.FindFirstDescendant(a => a.ByName("Die")).GetClickablePoint().Y;
			MouseClick(p);
			glob = WaitForGlob();
			Assert.IsNotNull(glob.FindFirstChild(a => a.ByName("CDW16")),
				"Die glob is not opened");

			// Gauge
			p.Y = bNav.FindFirstDescendant(a => a.ByName("Gauges")).GetClickablePoint().Y;
			MouseClick(p);
			glob = WaitForGlob();
			Assert.IsNotNull(glob.FindFirstChild(a => a.ByName("Gauges")),
				"Gauge panel is not opened");

			// ACB
			p.Y = bNav.FindFirstDescendant(a => a.ByName("ACB")).GetClickablePoint().Y;
			MouseClick(p);
			glob = WaitForGlob();
			Assert.IsNotNull(glob.FindFirstChild(a => a.ByName("ACB: Bend 1")),
				"Acb panel is not opened");
		}

		[Test(5011, "Verify bend tooling can be performed with the installed catalog",
			Type = TestType.Automatic)]
		public void Test_C84301()
		{
			PerformBendTech(tData + "00.01.dxf", "120057"); // UE 3.2.1 catalog
			// The dump is compared below with temp.txt under tempPath, so it must be written
			// before that comparison.
			DumpBendTech();

			Assert.AreTextFilesEqual($"{tData}C84301.txt", $"{tempPath}temp.txt");
		}

		[Test(5014, "Flux should mount the appropriate die tool when a 'narrower die' option is selected",
			Type = TestType.Manual)]
		public void Test_C214101()
		{
			var window = PerformBendTech(tData + "C42907.dxf", "120057");
			var bNav = ExpandBendNavigator();

			var p = bNav.FindFirstDescendant(a => a.ByName("1")).GetClickablePoint();
			MouseClick(p);

			// Die
			p.Y = bNav.FindFirstDescendant(a => a.ByName("Die")).GetClickablePoint().Y;
			// The pointer hovers before clicking so the tooltip is checked while the cell is only
			// hovered; the click that opens the Die glob comes after.
			MouseMove(p);
			Assert.IsNotNull(FindTooltip("Flange too narrow"), "Tooltip is not displayed");
			MouseClick(p);

			// Press Change Tool
			var glob = WaitForGlob();
			Assert.IsNotNull(glob.FindFirstChild(a => a.ByName("CDW16")),
				"Die glob is not opened");
			glob.FindFirstDescendant(a => a.ByName("Change Tool")).Click();

			// Select EV024, then close the Replace Tool panel
			var rtPanel = window.FindFirstChild();
			// The Change Tool click is expected to place the replace tool dialog as the window's
			// first child.
			Assert.AreEqual(rtPanel.Name, "BReplaceToolDlg");
			rtPanel.FindFirstChild(a => a.ByClassName("FXSearchBox")).FindFirstChild(a => a.ByClassName("TextBox")).AsTextBox()
				.Text = "EV024";
			// The short pause gives the search box time to filter the list before its first entry
			// is located.
			Thread.Sleep(100);
			var p2 = rtPanel.FindFirstChild(a => a.ByClassName("ScrollViewer")).FindFirstChild().GetClickablePoint();
			// Offset moves the click 50 pixels up from the first scroll viewer child's clickable
			// point, so (400, 300) becomes (400, 250).
			p2.Offset(0, -50);
			MouseClick(p2);
			Thread.Sleep(500);

			// Die
			var x = bNav.FindFirstDescendant(a => a.ByText("1")).GetClickablePoint().X;
			var y = bNav.FindFirstDescendant(a => a.ByText("Die")).GetClickablePoint().Y;
			MouseClick(new Point(x, y));
			glob = WaitForGlob();
			var advOption = glob.FindFirstDescendant(a => a.ByName("Narrower Die"));
			// The option may sit inside a collapsed Advanced section, so Advanced is clicked only
			// when the first search finds nothing, and then the search is repeated.
			if (advOption == null)
			{
				glob.FindFirstChild(a => a.ByName("Advanced")).Click();
				advOption = glob.FindFirstDescendant(a => a.ByName("Narrower Die"));
			}
			Assert.IsNotNull(advOption, "Narrower Die option not displayed");
			
			// Select the option and check that it changes the tool selection
			advOption.Click();
			Thread.Sleep(500);
			Assert.IsNotNull(glob.FindFirstChild(a => a.ByName("EV_W12/84")), "Z-Bend tool is mounted");
		}

		[Test(4036, "C41999: Flux should not crash when selecting optimize in TSO glob",
			Type = TestType.Regression)]
		public void Test_C200955()
		{
			// Any open parts are closed first so the test starts with only the two files opened
			// below.
			if (IsRunning()) CloseAllParts();
			OpenFlux(false);

			OpenFile(tData + "BendTooling/Test_C200955/00.01.fx", false);
			var window = OpenFile(tData + "BendTooling/Test_C200955/00.07.fx", false);
			var tsoDlg = TSOBatch(window);
			Type('b');

			// The command bar is found through FindElement, which takes a lambda so the lookup can
			// be repeated; the workflow entry is then clicked.
			FindElement(() => window.FindFirstChild(a => a.ByAutomationId("CmdBar")), 0.2).FindFirstChild(a => a.ByText("workflow"))
				.Click();
			var workflow = FindElement(() => window.FindFirstChild(a => a.ByAutomationId("WorkflowPanel")));
			var p = FindElement(() => workflow.FindAllChildren().First(a => a.Name.StartsWith("Bend Tech"))).GetClickablePoint();
			// This control-click on the first workflow entry whose name starts with "Bend Tech" is
			// the same sequence the next test labels as removing bend tooling. The "Yes" button is
			// clicked only if a prompt appears, because the null-conditional skips it otherwise.
			MouseClick(p, KeyShort.CONTROL);
			workflow.FindFirstChild().FindFirstChild(a => a.ByText("Yes"))?.Click();
			workflow.FindFirstChild().Click();
			Thread.Sleep(100);

			FindElement(() => tsoDlg.FindFirstChild(a => a.ByName("Optimize"))).Click();
			// FluxCrashed(true) must report false once Optimize has been pressed.
			Assert.False(FluxCrashed(true), "FluxCrashed ()");

			// The TSO dialog's automation tree is dumped to temp.txt under tempPath and compared
			// with the expected tso.txt.
			DumpAutomationElement(tsoDlg);
			Assert.AreTextFilesEqual($"{tData}BendTooling/Test_C200955/tso.txt", $"{tempPath}temp.txt");

			tsoDlg.FindFirstChild().Click();
		}

		[Test(4037, "C42343: Flux can re-add a part in TSO Batch after removing its bend tooling without crashing",
			Type = TestType.Regression)]
		public void Test_C214100()
		{
			if (IsRunning()) CloseAllParts();
			OpenFlux(false);
			// The window of 00.01.fx is kept and used to open TSO Batch; 00.35.fx goes through
			// bend tech separately.
			var window = OpenFile(tData + "BendTooling/Test_C200955/00.01.fx", false);

			// Open 00.35.fx
			PerformBendTech(tData + "BendTooling/Test_C214100/00.35.fx", "120057");
			var tsoDlg = TSOBatch(window);
			Type('b');

			// Remove bend tooling
			FindElement(() => tsoDlg.FindFirstChild(a => a.ByName("Optimize"))).Click();

			FindElement(() => window.FindFirstChild(a => a.ByAutomationId("CmdBar"))).FindFirstChild(a => a.ByText("workflow"))
				.Click();
			var workflow = FindElement(() => window.FindFirstChild(a => a.ByAutomationId("WorkflowPanel")));
			var p = FindElement(() => workflow.FindAllChildren().First(a => a.Name.StartsWith("Bend Tech"))).GetClickablePoint();
			MouseClick(p, KeyShort.CONTROL);
			workflow.FindFirstChild().FindFirstChild(a => a.ByText("Yes"))?.Click();
			workflow.FindFirstChild().Click();
			Thread.Sleep(100);

			// Re-add part
			FindElement(() => tsoDlg.FindFirstChild(a => a.ByName("Add Part"))).Click();
			var fileBrowser = FindElement(() => tsoDlg.FindFirstChild(a => a.ByName("Open")));
			fileBrowser.FindFirstDescendant(a=> a.ByName("All locations")).Click();
			// The folder path is typed into the location bar after "All locations" is clicked. The
			// one-second sleep gives the dialog time to list the folder before the file name box
			// is used.
			Type(tData + "BendTooling\\Test_C214100");
			Type(KeyShort.RETURN);
			Thread.Sleep(1000);
			fileBrowser.FindFirstDescendant(a => a.ByControlType(ControlType.Edit).And(a.ByName("File name:"))).Click();
			// The name is typed inside quotes so the dialog takes it as a single file name.
			Type("\"00.35.fx\"");
			Type(KeyShort.RETURN);
			Assert.False(FluxCrashed(true), "FluxCrashed ()");

			// Select the re-added part (it might be initially unselected)
			tsoDlg.FindFirstChild(a => a.ByAutomationId("cSortBy").And(a.ByControlType(ControlType.ComboBox))).AsComboBox().Items[0].Click();
			Assert.False(FluxCrashed(true), "FluxCrashed ()");

			// Check the tso output
			DumpAutomationElement(tsoDlg);
			Assert.AreTextFilesEqual($"{tData}BendTooling/Test_C214100/tso.txt", $"{tempPath}temp.txt");

			//Close TSO
			tsoDlg.FindFirstChild().Click();
		}

		[Test(5016, "Verify GAP panel is displayed during bend tooling",
			Type = TestType.Manual)]
		public void Test_C84378()
		{
			try
			{
				// Both the 2D and 3D GAP options are set to Ask, so the Adapt Geometry panel is
				// expected for the dxf part and for the sldprt part.
				string fluxSetting = "(FluxSettings) { Bend:{ BendGAP2D:Ask BendGAP3D:Ask } }";
				var window = OpenFile(tData + "00.01.dxf", false);
				ConfigureMachine("120057", fluxSetting);
				Type("b");
				Thread.Sleep(300);
				Assert.IsNotNull(window.FindFirstDescendant(a => a.ByName("Adapt Geometry")), "Gap panel is not displayed");

				// Escape dismisses the panel before the next file is opened and configured.
				Type(KeyShort.ESCAPE);
				window = OpenFile(tData + "01.01.sldprt", false);
				ConfigureMachine("120057", fluxSetting);
				Type("b");
				Thread.Sleep(300);
				Assert.IsNotNull(window.FindFirstDescendant(a => a.ByName("Adapt Geometry")), "Gap panel is not displayed");
				Type(KeyShort.ESCAPE);
			}
			finally
			{
				// Deleting the machine's settings.curl and reloading the machine runs even when an
				// assertion fails, so the Ask settings do not carry into later tests.
				File.Delete(fluxDataPath + @"machine/120057/settings.curl");
				RunScript("Flux.Machine.Reload (120057);");
			}
		}

		[Test(5017, "Flux should recognize and tool double bends correctly",
			Type = TestType.Automatic)]
		public void Test_C84459()
		{
			var window = PerformBendTech(tData + "prt0001.prt.1", "120057");
			var bNav = ExpandBendNavigator();
			var p = bNav.FindFirstDescendant(a => a.ByName("3")).GetClickablePoint();
			MouseMove(p);
			Assert.IsNotNull(FindTooltip("Double-sheet bend"), "Double bend is not used for this bend");
		}

		[Test(2153, "Flux shouldn't crash when a pre-bend is skipped",
			Type = TestType.Regression)]
		public void Test_C213955()
		{
			var window = PerformBendTech(tData + "C213955.geo", "120076");
			var bNav = ExpandBendNavigator();
			var p = bNav.FindFirstDescendant(a => a.ByName("4")).GetClickablePoint();
			// The point of bend "4" is clicked so the Bend 4 glob opens; the next assertion
			// confirms it.
			MouseClick(p, true);

			var gl = WaitForGlob();
			Assert.IsNotNull(gl.FindFirstChild(a => a.ByName("Bend 4")), "Bend 4 glob not opened");
			gl.FindFirstChild(a => a.ByName("Pre-bending")).Click();

			// If Comments is missing, the Advanced section is treated as collapsed and expanded so
			// that Skip Bend can be found.
			if (gl.FindFirstChild(a => a.ByName("Comments")) == null)
				gl.FindFirstChild(a => a.ByName("Advanced")).Click();
			gl.FindFirstDescendant(a => a.ByName("Skip Bend")).Click();
			Assert.False(FluxCrashed(true), "FluxCrashed ()");
		}

		[Test(2154, "Show the punch and die in the deposit stage when pre-bending is disabled",
			Type = TestType.Regression)]
		public void Test_C213953()
		{
			var window = PerformBendTech(tData + "C213955.geo", "121100");
			var bNav = ExpandBendNavigator();
			var p = bNav.FindFirstDescendant(a => a.ByName("4")).GetClickablePoint();
			// The D1 point is captured before the bend panel opens and reused after the panel is
			// minimized.
			var p2 = bNav.FindFirstDescendant(a => a.ByName("D1")).GetClickablePoint();
			MouseClick(p, true);
			
			// Select bend 4 in the navigator to open the bend panel
			// Disable pre bend operation
			var gl = WaitForGlob();
			Assert.IsNotNull(gl.FindFirstChild(a => a.ByName("Bend 4")), "Bend 4 glob not opened");
			gl.FindFirstChild(a => a.ByName("Pre-bending")).Click();

			// Minimize the panel
			gl.FindFirstChild().Click();

			// Select the bend after the operation to display the custom details in the 3D
			// The punch and deposit should be displayed in the deposit stage
			MouseClick(p2, true);
			// The dump runs after D1 is selected, so the compared text reflects the state shown
			// for the deposit stage.
			DumpBendTech();
			Assert.AreTextFilesEqual($"{tData}C213953.txt", $"{tempPath}temp.txt");
		}

		[Test(2155, "9-Axis BG: BG position for all 3 gauges should be output in NC code",
			Type = TestType.Regression)]
		public void Test_C202349()
		{
			var window = PerformBendTech(tData + "bendtooling/C149223.dxf", "320061");

			// Despite its name, bNav holds the "nc-code" element, whose click is what produces the
			// .dld output loaded below.
			var bNav = window.FindFirstDescendant(a => a.ByName("nc-code"));
			bNav.Click();
			Thread.Sleep(1000);

			var xml = XDocument.Load(fluxDataPath + @"/Output/Code/prd.C149223.dld");

			// remove time-related values from the output
			var elementsToRemove = new[] { "VersionCreated", "CreationDate", "ModificationDate" };
			// VersionCreated, CreationDate and ModificationDate elements are removed at any depth.
			// Two runs that differ only in those timestamps therefore produce identical files.
			xml.Descendants().Where(a => elementsToRemove.Contains(a.Name.LocalName)).Remove();

			Thread.Sleep(1000);
			// The cleaned XML overwrites the output file, so the comparison below reads the
			// version without time-related elements.
			xml.Save(fluxDataPath + @"/Output/Code/prd.C149223.dld");

			Assert.AreTextFilesEqual($@"{tData}C202349.txt",
				fluxDataPath + @"/Output/Code/prd.C149223.dld");

			// The generated file is deleted and the data reset so later tests do not see this
			// output.
			File.Delete(fluxDataPath + @"/Output/Code/prd.C149223.dld");
			ResetFluxData(false);
		}

        [Test(4529, "Flux should NOT assign bend aids for bends where the part swings down",
            Type = TestType.Manual)]
        public void Test_C123233()
        {
            try
            {
                // These machine settings go through the machineSettings parameter, unlike the
                // fluxSetting string used in the GAP test.
                string fluxSetting = @"[Data]
Version = 2
Name = 5130 6A B23
BendGuard = 1
BendAidLeft = 1
BendAidRight = 1
ACBClassic = 1
ACBWireless = 1
FastPressSpeed = 0
IAxis = 2
ACBLaser = 1";
                ConfigureMachine("120057", machineSettings: fluxSetting);

                var gauge = PerformBendTech($"{tData}c123233.geo", "120057");
                var bNav = ExpandBendNavigator();

                // Check tooltip of the bend
                var p = bNav.FindFirstDescendant(a => a.ByName("1")).GetClickablePoint();
                var p2 = bNav.FindFirstDescendant(a => a.ByName("Bend-Aid")).GetClickablePoint();
                // The hover point combines bend 1's column X with the Bend-Aid row's Y, which
                // targets that bend's bend-aid cell.
                MouseMove(new Point(p.X, p2.Y));
                Assert.IsNotNull(FindTooltip(("Bending aids not used")), "Tool tip not displayed.");
            }
            finally
            {
                // ResetFluxData runs in finally, so the custom machine settings are cleared even
                // if the tooltip assertion fails.
                ResetFluxData(false);
            }
        }
    }
}
