/*
 * UI-automation tests for the fold tool inventory, driven through FlaUI against a running Flux,
 * and part of the partial FoldTech test class. Most tests open a drawing with
 * Utils.PerformFoldTech and open the inventory panel from the CmdBar. They then import a tool,
 * toggle its Available flag or read the category list. Results are checked through scripts run
 * inside the application, whose `result` variable comes back from RunScriptWithOutput, and through
 * the console history dumped to a temp file. Other checks use files under fluxDataPath and the
 * glob editor and tooltips reached through the bend navigator.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Tools;
using Flit;
using FlaUI.Core.Input;

namespace FluxTester
{
	partial class FoldTech
	{
		/// <summary>
		/// Imports enw110-15.tdata through the Open dialog and marks it Available. It checks the
		/// console message and the copied file, then selects the tool as the blank-holder bottom of
		/// bend 1 and expects an overload tooltip.
		/// </summary>
		[Test (288, "Import custom ENW tool", Type = TestType.Slow)]
		public void Test_C12860 ()
		{
			// Open file
			var win = Utils.PerformFoldTech (tData + "00.01.dxf", "112003");
			// The finally block deletes the imported tool file and closes the part even when an
			// assert fails, so later tests do not find ENW110-15 in the inventory.
			try {
				// Open tool inventory
				win.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("inventory")).Click ();
				// The element named Tool Inventory is a child of the panel, so its Parent is the
				// inventory itself. The ?. turns a label that never appears into null for the
				// assert below.
				var toolInventory = Utils.FindElement (() => win.FindFirstChild ().FindFirstChild (a => a.ByName ("Tool Inventory")))?.Parent;
				Assert.IsNotNull (toolInventory, "Fold tool inventory not opened");

				// Import tool
				toolInventory.FindFirstChild (a => a.ByName ("Add New")).Click ();
				var dialog = Utils.FindElement (() => toolInventory.FindFirstChild (a => a.ByName ("Open")));
				Assert.IsNotNull (dialog, "Open dialog not displayed");
				// Clicking the file name box gives it focus, so the typed path lands there.
				dialog.FindFirstChild (a => a.ByName ("File name:")).Click ();
				Utils.Type (tData + "test_c12860\\enw110-15.tdata");
				// Both control type and name are required because the dialog found above is itself
				// named Open.
				dialog.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Button).And (a.ByName ("Open"))).Click ();
				var tool = Utils.FindElement (() => toolInventory.FindFirstChild (a => a.ByClassName ("FToolList")).FindFirstDescendant (a => a.ByName ("ENW110-15")));
				Assert.IsNotNull (tool, "ENW tool not imported");
				tool.Click ();
				// Available applies to the tool selected by the click above, so that click must
				// come first.
				toolInventory.FindFirstChild (a => a.ByName ("Available")).AsCheckBox ().IsChecked = true;
				toolInventory.FindFirstChild ("cCloseBtn").Click ();

				{
					// Deleting any earlier dump means the text read below can only come from this
					// run's DumpHistory.
					if (File.Exists(tempPath + "temp.txt")) File.Delete(tempPath + "temp.txt");
					Utils.RunScript("Flux.MConsole.DumpHistory (@\"" + tempPath + "temp.txt\");");
					Utils.WaitForFileExists(null, 10);
				}
				Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Tool data ENW110-15 added"), "Tool data added message not displayed in console");
				Assert.AreEqual (Utils.RunScriptWithOutput ("var result = (Flux.PartEditor.Current.Part.FoldTech == null).ToString ();"), "True");
				// The import copies the tool into the FoldTools folder of the data path under its
				// lowercase file name.
				Assert.True (File.Exists (fluxDataPath + "FoldTools/enw110-15.tdata"), "File.Exists (fluxDataPath + \"FoldTools/enw110-15.tdata\")");

				// Try to set the tool
				Utils.RunScript ("Flux.PartEditor.Current.Part.DoSwitchToFolding (); Flux.PartEditor.Current.Skin = Flux.EPartView.FoldCAM;");
				var nav = Utils.ExpandBendNavigator ();
				// op keeps the X of the bend "1" column, and its Y is then replaced by the
				// Blank-holder row. The second click therefore hits the blank-holder cell of bend
				// 1.
				var op = nav.FindFirstDescendant (a => a.ByName ("1")).GetClickablePoint ();
				Utils.MouseClick (op);
				op.Y = nav.FindFirstDescendant (a => a.ByName ("Blank-holder")).GetClickablePoint ().Y;
				Utils.MouseClick (op);
				var tg = Utils.WaitForGlob ();
				// The title BH: Bend 1 confirms that the glob belongs to the clicked cell.
				Assert.IsNotNull (tg.FindFirstChild (a => a.ByName ("BH: Bend 1")), "");
				// Change bottom type
				var type = tg.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox)).AsComboBox ();
				type.Select ("ENW tool");
				// Find the tool box
				tg = Utils.WaitForGlob ();
				type = tg.FindAllChildren (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox))[1].AsComboBox ();
				type.Expand ();
				Assert.IsNotNull (type.Items.First (a => a.Name == "ENW110-15"), "");
				type.Select ("ENW110-15");
				Utils.CloseGlob (tg);

				// Check tooltip
				Utils.MouseMove (op);
				Assert.IsNotNull (Utils.FindTooltip ("ENW tool overload"), "Tooltip not displayed.");
			} finally {
				// Cleanup
				File.Delete (fluxDataPath + "FoldTools/enw110-15.tdata");
				Utils.ClosePart (true);
			}
		}
		/// <summary>
		/// Clears Available on ENW110-30 and checks the tool is missing from the blank-holder tool
		/// list. It then re-enables the tool and expects the Uses ENW tool tooltip on bends 3 and
		/// 4, so the tool ends the test enabled again.
		/// </summary>
		[Test (289, "Disable/Enable fold tools in inventory", Type = TestType.Slow)]
		public void Test_C12861 ()
		{
			// Open file
			var win = Utils.PerformFoldTech (tData + "00.14.dxf", "112003");
			// Open tool inventory
			win.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("inventory")).Click ();
			var toolInventory = Utils.FindElement (() => win.FindFirstChild ().FindFirstChild (a => a.ByName ("Tool Inventory")))?.Parent;
			Assert.IsNotNull (toolInventory, "Fold tool inventory not opened");
			// The category combo box is searched in the Window child of win rather than in the
			// inventory panel.
			var inventoryWin = win.FindFirstChild (a => a.ByClassName ("Window"));

			// Display ENW tools
			var ctype = inventoryWin.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox)).AsComboBox ();
			ctype.Select ("ENW Tools");
			var bend = toolInventory.FindFirstChild (a => a.ByClassName ("FToolList")).FindFirstDescendant (a => a.ByName ("ENW110-30"));
			Assert.IsNotNull (bend, "ENW tool not found");
			// Deselect it
			bend.DoubleClick ();
			toolInventory.FindFirstChild (a => a.ByName ("Available")).AsCheckBox ().IsChecked = false;
			toolInventory.FindFirstChild ("cCloseBtn").Click ();
			// Use tool in the part
			Assert.AreEqual (Utils.RunScriptWithOutput ("var result = (Flux.PartEditor.Current.Part.FoldTech == null).ToString ();"), "True");
			Utils.RunScript ("Flux.PartEditor.Current.Part.DoSwitchToFolding (); Flux.PartEditor.Current.Skin = Flux.EPartView.FoldCAM;");
			var nav = Utils.ExpandBendNavigator ();
			var op = nav.FindFirstDescendant (a => a.ByName ("1")).GetClickablePoint ();
			Utils.MouseClick (op);
			op.Y = nav.FindFirstDescendant (a => a.ByName ("Blank-holder")).GetClickablePoint ().Y;
			Utils.MouseClick (op);
			var tg = Utils.WaitForGlob ();
			Assert.IsNotNull (tg.FindFirstChild (a => a.ByName ("BH: Bend 1")), "");
			// Change bottom type
			var type = tg.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox)).AsComboBox ();
			type.Select ("ENW tool");
			// Find the tool box
			tg = Utils.WaitForGlob ();
			type = tg.FindAllChildren (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox))[1].AsComboBox ();
			type.Expand ();
			// The disabled tool must be absent from the tool list, not merely unselected.
			Assert.False (type.Items.Any (a => a.Name == "ENW110-30"), "type.Items.Any (a => a.Name == \"ENW110-30\")");
			Utils.CloseGlob (tg);

			// Enable the tool
			win.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("inventory")).Click ();
			// The panel is looked up again after reopening instead of reusing the earlier element.
			toolInventory = Utils.FindElement (() => win.FindFirstChild ().FindFirstChild (a => a.ByName ("Tool Inventory")))?.Parent;
			bend = toolInventory.FindFirstChild (a => a.ByClassName ("FToolList")).FindFirstDescendant (a => a.ByName ("ENW110-30"));
			bend.Click ();
			toolInventory.FindFirstChild (a => a.ByName ("Available")).AsCheckBox ().IsChecked = true;
			toolInventory.FindFirstChild ("cCloseBtn").Click ();

			// Check tooltip
			Utils.RunScript ("Flux.PartEditor.Current.Part.DoSwitchToFolding (); Flux.PartEditor.Current.Skin = Flux.EPartView.FoldCAM;");
			nav = Utils.ExpandBendNavigator ();

			var list = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (FlaUI.Core.Definitions.ControlType.Custom)))[2];
			// The hover point takes X from the bend "3" label and Y from the Blank-holder label,
			// which places it in that cell of the navigator grid.
			var oc = nav.FindFirstDescendant (a => a.ByText ("3")).GetClickablePoint ();
			var oc2 = nav.FindFirstDescendant (a => a.ByText ("Blank-holder")).GetClickablePoint ();
			Utils.MouseMove (new Point (oc.X, oc2.Y));
			Assert.IsNotNull (Utils.FindTooltip ("Uses ENW tool"), "Tool tip not displayed.");

			list = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (FlaUI.Core.Definitions.ControlType.Custom)))[2];
			// The same cell lookup is repeated for bend 4.
			var oc1 = nav.FindFirstDescendant (a => a.ByText ("4")).GetClickablePoint ();
			var oc21 = nav.FindFirstDescendant (a => a.ByText ("Blank-holder")).GetClickablePoint ();
			Utils.MouseMove (new Point (oc1.X, oc21.Y));
			Assert.IsNotNull (Utils.FindTooltip ("Uses ENW tool"), "Tool tip not displayed.");
		}
		/// <summary>
		/// Without admin mode, the category combo must list exactly the four normal categories, in
		/// order.
		/// </summary>
		[Test (290, "Machine components should NOT be displayed in inventory when NOT in admin mode", Type = TestType.Slow)]
		public void Test_C12868 ()
		{
			// Open file
			var win = Utils.PerformFoldTech (tData + "00.01.dxf", "112003");
			// Open tool inventory
			win.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("inventory")).Click ();
			var toolInventory = Utils.FindElement (() => win.FindFirstChild ().FindFirstChild (a => a.ByName ("Tool Inventory")))?.Parent;
			Assert.IsNotNull (toolInventory, "Fold tool inventory not opened");

			var type = "";
			// Item names are joined with no separator, so the expected string depends on both the
			// names and their order.
			toolInventory.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox)).AsComboBox ().Items.ToList ().ForEach (a => type = type + a.Name);
			toolInventory.FindFirstChild ("cCloseBtn").Click ();
			Assert.AreEqual (type, "ENW ToolsZBW BladesLower SupportGrippers");
		}
		/// <summary>
		/// Starts Flux with the admin flag and expects five machine-component categories after the
		/// normal four. It then picks lower blade UBW-90-H86 and checks that the machine settings
		/// file records it.
		/// </summary>
		[Test (291, "Machine components should be displayed in inventory when in admin mode", Type = TestType.Slow)]
		public void Test_C12867 ()
		{
			// Run a special Flux with admin flag enabled
			Utils.OpenFlux (true);
			// Open file
			var win = Utils.PerformFoldTech (tData + "00.01.dxf", "112003");
			// Open tool inventory
			win.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("inventory")).Click ();
			var toolInventory = Utils.FindElement (() => win.FindFirstChild ().FindFirstChild (a => a.ByName ("Tool Inventory")))?.Parent;
			Assert.IsNotNull (toolInventory, "Fold tool inventory not opened");

			// Check type items
			var qtype = toolInventory.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox)).AsComboBox ();
			var type = "";
			qtype.Items.ToList ().ForEach (a => type = type + a.Name);
			Assert.AreEqual (type, "ENW ToolsZBW BladesLower SupportGrippersUpper BladeLower BladeBlank-holderLower Blank-holderC-Frame");

			// Select custom blade and close FI
			qtype.Select ("Lower Blade");
			// The list is collapsed so that the tool list under the combo can be clicked.
			qtype.Collapse ();
			var item = toolInventory.FindFirstChild (a => a.ByClassName ("FToolList")).FindFirstChild ().FindFirstDescendant (a => a.ByName ("UBW-90-H86")).GetClickablePoint ();
			Utils.MouseClick (item);
			Utils.MouseClick (item);
			toolInventory.FindFirstChild ("cCloseBtn").Click ();

			// Check for this tool
			Assert.AreEqual (Utils.RunScriptWithOutput ("var result = (Flux.PartEditor.Current.Part.FoldTech == null).ToString ();"), "True");
			Assert.True (File.Exists (fluxDataPath + "machine/112003/settings.curl"), "File.Exists (fluxDataPath + \"machine/112003/settings.curl\")");
			// The settings file is read and deleted before the Contains assert, so it is removed
			// even when that assert fails.
			var s = File.ReadAllText (fluxDataPath + "machine/112003/settings.curl");
			File.Delete (fluxDataPath + "machine/112003/settings.curl");
			Assert.True (s.Contains ("FLowerBlade:UBW-90-H86"), "s.Contains (\"FLowerBlade:UBW-90-H86\")");
		}

		/// <summary>
		/// Builds a part by script, a square blank with one bendline at y=30 that is then folded to
		/// 3D. DoSwitchToFolding must return PartTooBig and the console must log the error. This
		/// runs first on machine 112004 with a 1900 side (diagonal about 2687) and then on 112003
		/// with a 2476.6 side (diagonal about 3502).
		/// </summary>
		[Test (308, "C33389: Flux should report 'part too big' error when fold tooling is performed for part with diagonal > machine limit", Type = TestType.Fast)]
		public void Test_C150519 ()
		{
			// The temporary machine 112004 applies only inside this using block.
			using (new Utils.TmpMachine ("112004")) {
				// The lines run as one script, so later lines use pe and p from the first. The
				// last line stores the switch result in result.
				List<string> cmd = ["var pe = new Flux.PartEditor (new Flux.Part ()); pe.Activate (true); var p = pe.Part;",
					"p.Dwg.Add (Flux.Pline.MakeRectangle (0, 0, 1900, 1900));",
					"p.Dwg.Entities.Add (new Flux.E2Bendline (new List<Flux.Point2> {new Flux.Point2(0, 30), new Flux.Point2(1900,30)}, 1.4, 2));",
					"p.DoFoldTo3D();",
					"var result = (p.DoSwitchToFolding (Flux.EDoFlags.Default, Flux.FoldMachine.Get (112004))).ToString ();"
				];
				Assert.AreEqual (Utils.RunScriptWithOutput (cmd), "PartTooBig");
				// The editor is deactivated before the console dump so the next run starts from a
				// new editor.
				Utils.RunScriptWithOutput ("Flux.PartEditor.Current.Activate (false); var result = \"done\";");
				// Wait for "too big" dialog not needed any more -> console has the message
				Utils.DeleteTempFile ();
				Utils.RunScriptWithOutput ("Flux.MConsole.DumpHistory (@\"" + tempPath + "temp.txt\"); var result = \"done\";");
				Utils.WaitForFileExists (null, 10);
				Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Cannot create Fold-Tech: Part too big"), "File.ReadAllText (tempPath + \"temp.txt\").Contains (\"Cannot create Fold-Tech: Part too big\")");

				// Test 2
				cmd[1] = cmd[1].Replace ("1900", "2476.6");
				cmd[2] = cmd[2].Replace ("1900", "2476.6");
				// Only the machine passed to DoSwitchToFolding changes, while the TmpMachine scope
				// still holds 112004.
				cmd[4] = cmd[4].Replace ("112004", "112003");
				try {
					Assert.AreEqual (Utils.RunScriptWithOutput (cmd), "PartTooBig");
					// Wait for "too big" dialog not needed any more -> console has the message
					Utils.DeleteTempFile ();
					Utils.RunScriptWithOutput ("Flux.MConsole.DumpHistory (@\"" + tempPath + "temp.txt\"); var result = \"done\";");
					Utils.WaitForFileExists (null, 10);
					Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Cannot create Fold-Tech: Part too big"), "File.ReadAllText (tempPath + \"temp.txt\").Contains (\"Cannot create Fold-Tech: Part too big\")");
					// The second case reports its own result under 150531, separately from the
					// test's own outcome.
					Utils.SetResult (150531, Utils.runID, Utils.TestStatus.Passed);
					Utils.RunScriptWithOutput ("Flux.PartEditor.Current.Activate (false); var result = \"done\";");
				} catch (AssertFailedException) {
					// A failed assert in the second case is recorded as Failed for 150531 and then
					// rethrown as a test failure.
					Utils.SetResult (150531, Utils.runID, Utils.TestStatus.Failed);
					Assert.Fail ("Test failed for 7030 machine");
				}
			}
		}

		/// <summary>
		/// Opens C28559.fx and the blank-holder glob for bend 2. The Left and Right pack combos
		/// must show +199 and +160.
		/// </summary>
		[Test (317, "C28559: Horn piece should be packed first when horn is not in core composition - Glob test", Type = TestType.Normal)]
		public void Test_C150549 ()
		{
			var win = Utils.PerformFoldTech (tData + "C28559.fx", "112003");
			var nav = Utils.ExpandBendNavigator ();
			// Click on bottom and open glob
			var op = nav.FindFirstDescendant (a => a.ByName ("2")).GetClickablePoint ();
			Utils.MouseClick (op);
			op.Y = nav.FindFirstDescendant (a => a.ByName ("Blank-holder")).GetClickablePoint ().Y;
			Utils.MouseClick (op);
			var tg = Utils.WaitForGlob ();
			Assert.IsNotNull (tg.FindFirstChild (a => a.ByName ("BH: Bend 2")), "BH glob not opened");
			// Check behavior for horn
			// This could be a button that needs clicking
			if (tg.FindFirstChild (a => a.ByName ("Left")) == null) tg.FindFirstChild (a => a.ByName ("Split / Pack")).Click ();
			var chi = tg.FindAllChildren ().ToList ();
			// Each combo is the child that directly follows its Left or Right label in child
			// order, which is why the label index is increased by 1.
			var c1 = chi[chi.IndexOf (chi.First (a => a.Name == "Left")) + 1].AsComboBox ();
			var c2 = chi[chi.IndexOf (chi.First (a => a.Name == "Right")) + 1].AsComboBox ();
			Assert.AreEqual (c2.SelectedItem.Name, "+160");
			Assert.AreEqual (c1.SelectedItem.Name, "+199");
		}
	}
}
