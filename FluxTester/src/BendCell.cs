/*
 * Drives the Flux desktop application through FlaUI UI Automation to check bend-cell behaviour:
 * jaw-grip options and crashes, missing tool mounts, hole-under-jaw reporting, waypoint sliders,
 * cell-component export and a bend setting default. Each test starts from Utils.PerformBendTech
 * with a data file and machine name, then walks the UI tree under the returned part element,
 * clicking elements found by name or class. Application state is read either from the UI or
 * through the script engine via Utils.RunScript and RunScriptWithOutput. Several tests that change
 * files under fluxDataPath or experimental flags undo those changes before their final assertion,
 * so a failed assertion does not leak state into later tests. Timing relies on fixed Thread.Sleep
 * pauses or Retry.WhileTrue polling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Input;
using FlaUI.Core.Tools;
using FlaUI.UIA3;
using Flit;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

namespace FluxTester
{
	[TestFixture(17, "Bend Cell tests", Module = "Bend cell")]
	internal partial class BendCell
	{
		[TestInitialize]
		void Setup ()
		{
		}

		[TestCleanUp]
		void tearDown (){}

		/// <summary>
		/// Runs once for the fixture before any test, so every test starts from the data state that
		/// ResetFluxData(false) leaves.
		/// </summary>
		[FixtureInitialize]
		void PreSetup()
		{
			Utils.ResetFluxData(false);
		}


		[Test(34, "Flux should NOT crash when 'use jaw grip' is selected for specified part", Type=TestType.FixedManual)]
		public void Test_C122335()
		{
			AutomationElement part;
			part = Utils.PerformBendTech(tData + "00.24.geo", "121100");
			Utils.SelectBendCellGripper();
			AutomationElement gripper;

			gripper = Utils.WaitForGlob(part,5);

			AutomationElement check;
			// Use Jaw Grip may be hidden under Advanced, so a null here leads to expanding
			// Advanced, and the search is repeated after that in either case.
			check = gripper.FindFirstDescendant(a => a.ByName("Use Jaw Grip"));

			Assert.IsNotNull(gripper.FindFirstChild(a => a.ByName("Gripper")), "Gripper glob not opened");

			if(check == null)
			{
				gripper.FindFirstChild(a => a.ByName("Advanced")).Click();
			}
			check = gripper.FindFirstDescendant(a => a.ByName("Use Jaw Grip"));

			check.Click();
			// Gives the application time to handle the click, or crash, before FluxCrashed is
			// checked; without the pause the check could run before the click has any effect.
			Thread.Sleep(1100);
			Assert.False(Utils.FluxCrashed(),"Utils.FluxCrashed ()");
		}

		[Test(35, "Flux should NOT display 'use jaw grip' option when there are no jaw grippers enabled", Type=TestType.AutoManual)]
		public void Test_C122334()
		{
			
			// The folder must exist for the File.Copy below to succeed.
			if(!Directory.Exists(fluxDataPath + "Bgrippers"))
				Directory.CreateDirectory(fluxDataPath + "Bgrippers");

			File.Copy(tData + "bendtooling/test_c122334/priority.csv", fluxDataPath + "Bgrippers/priority.csv");

			// BJawGrip.Flush is run after the copy and again after the delete, so the UI check
			// happens between the two file changes; the script assigns result so
			// RunScriptWithOutput has a value to return.
			Utils.RunScriptWithOutput("Flux.BJawGrip.Flush (); var result = \"done\";");
			AutomationElement part;
			part = Utils.PerformBendTech(tData + "00.24.geo", "121100");
			Utils.SelectBendCellGripper();
			AutomationElement gripper;

			gripper = Utils.WaitForGlob(part,5);
			Assert.IsNotNull(gripper.FindFirstChild(a => a.ByName("Gripper")), "Gripper glob not opened");

			AutomationElement check;
			check = gripper.FindFirstChild(a => a.ByName("Use Jaw Grip"));

			if(check == null)
			{
				gripper.FindFirstChild(a => a.ByName("Advanced")).Click();
			}

			String text = "";
			// Joins every descendant's Name with spaces into one string, so the option is caught
			// whether it is a direct child or nested under Advanced; e.g. names Gripper and
			// Advanced give "Gripper Advanced ".
			gripper.FindAllDescendants().ToList().ForEach(a => text += a.Name + " ");

			// The file is removed and Flush rerun before the assertion, so a failing assertion
			// still leaves the data folder as it was.
			File.Delete(fluxDataPath + "Bgrippers/priority.csv");

			Utils.RunScriptWithOutput("Flux.BJawGrip.Flush (); var result = \"done\";");
			Assert.False(text.Contains("Use Jaw Grip"),"text.Contains (\"Use Jaw Grip\")");
		}

		[Test(150, "Flux should not crash on enabling prebending when using jaw gripper", Type=TestType.FixedManual)]
		public void Test_C123265()
		{
			AutomationElement part = Utils.PerformBendTech(Utils.tData + @"BendTooling/JawGrip/jaw-d-small.geo", "121060");

			// The element named 1 inside the part's first child is double-clicked; the pause lets
			// the opened content appear before Pre-bending is looked up in the same child.
			part.FindFirstChild().FindFirstDescendant(a=>a.ByName("1")).DoubleClick();
			Thread.Sleep(600);
			part.FindFirstChild().FindFirstChild(a=>a.ByName("Pre-bending")).Click();

			Assert.False(Utils.FluxCrashed(),"Utils.FluxCrashed ()");

		}


		[Test(151, "Flux should not crash on recompute after switching to jaw gripper", Type=TestType.FixedManual)]
		public void Test_C123266()
		{
			AutomationElement part = Utils.PerformBendTech(Utils.tData +"Bendtooling/jawgrip/tt002.dxf", "121060");
			Utils.Type ('e');
			Utils.Type ('g');
			AutomationElement glob = Utils.WaitForGlob (part, 5);

			//check required. this check was added to reduce fragility
			try
			{
				// First throws when no TextBlock contains Use Jaw Grip, which happens while the
				// option is hidden; the catch expands Advanced and repeats the search, and a
				// second failure fails the test.
				glob.FindAllDescendants (a => a.ByClassName ("TextBlock")).First(a=> a.Name.Contains("Use Jaw Grip")).Click();
			}
			catch
			{
				glob.FindFirstChild (a => a.ByName ("Advanced")).Click ();
				glob.FindAllDescendants (a => a.ByClassName ("TextBlock")).First (a => a.Name.Contains ("Use Jaw Grip")).Click ();
			}

			Thread.Sleep(1000);

			var bounds = part.FindFirstDescendant (a => a.ByName ("recompute")).BoundingRectangle;
			// Clicks the centre of recompute with real mouse input: for bounds X=200, Y=50,
			// Width=60, Height=20 the click lands at (230, 60).
			Utils.MouseClick (bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);

			Thread.Sleep (200);
			// The mOK element under the part's first child confirms the recompute; the following
			// sleep lets the work finish before the crash check.
			part.FindFirstChild().FindFirstChild("mOK").Click();
			Thread.Sleep(1000);

			Assert.False(Utils.FluxCrashed(), "Utils.FluxCrashed ()");

		}


		[Test(152, "Hole under jaw warning should be reported", Type=TestType.Manual)]
		public void Test_C123268()
		{
			AutomationElement part = Utils.PerformBendTech(Utils.tData +"bendtooling/jawgrip/L003-P0008.fx", "121060");

			Utils.ExpandBendNavigator ();
			Utils.SelectBendCellGripper ();
			AutomationElement glob = Utils.WaitForGlob (part, 5);

			//check required. this check was added to reduce fragility
			try
			{
				glob.FindAllDescendants (a => a.ByClassName ("TextBlock")).First (a => a.Name.Contains ("Use Jaw Grip")).Click ();
			}
			catch
			{
				glob.FindFirstChild (a => a.ByName ("Advanced")).Click ();
				glob.FindAllDescendants (a => a.ByClassName ("TextBlock")).First (a => a.Name.Contains ("Use Jaw Grip")).Click ();
			}

			Thread.Sleep(1000);

			Utils.SelectBendCellGripper ();
			glob = Utils.WaitForGlob (part, 5);
			// The gripper glob is reopened and its first TextBox set to -52, then ESCAPE and a
			// mouse move over the part's first child follow before the navigator is read.
			glob.FindFirstChild(a => a.ByClassName("TextBox")).AsTextBox().Text = "-52";
			Utils.Type (FlaUI.Core.WindowsAPI.VirtualKeyShort.ESCAPE);
			Thread.Sleep (300);
			Mouse.MoveTo (part.FindFirstChild ().GetClickablePoint ());

			var bendNavigator = Utils.ExpandBendNavigator ();
			Mouse.MoveTo (part.FindFirstChild ().GetClickablePoint ());

			var navigator = bendNavigator.FindAllChildren (cf => cf.ByClassName ("ScrollViewer").And (cf.ByControlType (FlaUI.Core.Definitions.ControlType.Pane)))[2];
			// The hover target is where the Gripper row meets the P element's column: y comes from
			// Gripper, x from P, e.g. P at (400, 120) and Gripper at (90, 310) give (400, 310).
			int y = bendNavigator.FindFirstDescendant (cf => cf.ByName ("Gripper")).GetClickablePoint().Y;
			int x = bendNavigator.FindFirstDescendant (cf => cf.ByName ("P")).GetClickablePoint().X;
			// The pickup state is read through the script engine; its text must contain
			// HoleUnderJaw before the tooltip is checked.
			var t = Utils.RunScriptWithOutput("var result = Flux.PartEditor.Current.Part.BendTech.Cell.Pickup.CState.ToString();");
			Assert.True(t.Contains("HoleUnderJaw"), "t.Contains (\"HoleUnderJaw\")");
			Mouse.MoveTo(new System.Drawing.Point (x, y));
			// The pause lets the tooltip appear after hovering; FindTooltip then matches it by its
			// text.
			Thread.Sleep(1000);
			Assert.IsNotNull (Utils.FindTooltip ("Hole under gripper jaw"),"Tooltip not found");
		}


		[Test(191, "Flux should report 'no die' error immediately when a die is removed", Type=TestType.FixedManual)]
		public void Test_C144976()
		{
			Utils.PerformBendTech(Utils.tData + "00.01.dxf", "121108");

			string script = "var p = Flux.PartEditor.Current;";
			// Removes the second mount of the first operation; the state is read right after with
			// no wait, which is what checks that the error is reported immediately.
			script += "p.Part.BendTech.Ops[0].Setup.Mounts[1].Remove();";
			Utils.RunScript(script);

			Assert.AreEqual("DieMissing", Utils.RunScriptWithOutput("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].State.ToString();"));
		}

		[Test(192, "Flux should NOT crash when opening bend glob for a bend with 'no punch' error", Type=TestType.FixedManual)]
		public void Test_C144975()
		{
			Utils.PerformBendTech(Utils.tData + "00.01.dxf", "121108");

			string script = "var p = Flux.PartEditor.Current;";
			// Removes the first mount instead, then opens bend 1 by double-clicking its navigator
			// entry.
			script += "p.Part.BendTech.Ops[0].Setup.Mounts[0].Remove();";
			Utils.RunScript(script);

			AutomationElement navigator = Utils.ExpandBendNavigator();

			navigator.FindFirstDescendant (a => a.ByName ("1")).DoubleClick();
			Thread.Sleep(400);
			Assert.False(Utils.FluxCrashed(),"Utils.FluxCrashed ()");
			// The bend glob is looked up through the navigator's parent; its first child must
			// contain Bend 1.
			Assert.IsNotNull(navigator.Parent.FindFirstChild().FindFirstChild(a => a.ByName ("Bend 1")), "Bend glob not opened");

		}

		[Test(194, "Waypoint glob should not be closed automatically when dragging simulate slider", Type=TestType.AutoManual)]
		public void Test_C145743()
		{
			AutomationElement part = Utils.PerformBendTech(Utils.tData + "01.01.sldprt", "121100");
			AutomationElement bendNavigator;
			bendNavigator = Utils.ExpandBendNavigator();

			//unfilter
			Utils.Type ('e');
			Utils.Type ('g');
			AutomationElement glob = Utils.WaitForGlob (part, 5);
			FlaUI.Core.AutomationElements.CheckBox filteredCheckBox = glob.FindFirstChild(a => a.ByClassName("CheckBox")).AsCheckBox();
			// A null IsChecked, meaning no definite toggle state, fails the test; a checked box is
			// cleared and an unchecked one is left alone.
			if(filteredCheckBox.IsChecked != null)
			{
				if(filteredCheckBox.IsChecked == true)
					filteredCheckBox.IsChecked = false;
			}
			else
			{
				Assert.Fail("Filtered checkbox not found");
			}
			Utils.CloseGlob(glob);

			//open waypoints glob
			Utils.Type ('e');
			Utils.Type ('w');
			Thread.Sleep (700);
			glob = part.FindFirstChild();
			// The first Slider under the part's first child is set to its Maximum.
			Slider simulateSlider1 = glob.FindFirstChild(a => a.ByClassName("Slider")).AsSlider();
			simulateSlider1.Value = simulateSlider1.Maximum;
			glob = bendNavigator.Parent.FindFirstChild();
			// The second Slider, index 1, under the first child of the navigator's parent is also
			// set to its Maximum; the glob is fetched again after each move so the assertion reads
			// the tree as it stands after dragging.
			Slider simulateSlider2 = glob.FindAllChildren(cf => cf.ByClassName("Slider"))[1].AsSlider();
			simulateSlider2.Value = simulateSlider2.Maximum;
			glob = bendNavigator.Parent.FindFirstChild();
			Assert.IsNotNull(glob.FindFirstChild(a => a.ByName("Waypoints • P")), "Waypoints glob is closed when simulate slider is dragged.");

		}


		[Test(195, "Flux should not crash when auto shift is selected for MultigripperM", Type=TestType.FixedManual)]
		public void Test_C146229()
		{
			// Enables and saves the MultiGripperMS flag and flushes BCupGrip before the gripper is
			// fetched by name below.
			Utils.RunScriptWithOutput("Flux.Experimental.MultiGripperMS = true; Flux.Experimental.Save(); Flux.BCupGrip.Flush (); var result = \"done\";");

			Utils.PerformBendTech(tData + "08.24.dxf", "121100");

			// The gripper is assigned through the script engine rather than through the UI.
			Utils.RunScriptWithOutput("Flux.PartEditor.Current.Part.BendTech.Cell.Gripper = Flux.BCupGrip.Get(\"MultigripperM\"); var result = \"done\";");
			var part = Utils.ExpandBendNavigator();
			Utils.SelectBendCellGripper();
			var glob = Utils.WaitForGlob();
			glob.FindFirstDescendant (a => a.ByName("Actions...")).Click();
			Utils.Type('a');
			Thread.Sleep(1000);

			// The flag is switched off again before the crash assertion so a failure does not
			// leave it enabled for later tests.
			Utils.RunScriptWithOutput("Flux.Experimental.MultiGripperMS = false; Flux.Experimental.Save(); Flux.BCupGrip.Flush (); var result = \"done\";");

			Assert.False(Utils.FluxCrashed(),"Utils.FluxCrashed ()");
		}

		[Test(174, "Gripper glob should be opened when gripper cell is clicked in bend navigator.")]
		public void Test_C200257()
		{
			AutomationElement part = Utils.PerformBendTech(Utils.tData + "00.01.dxf", "121100");
			UIA3Automation automation = new UIA3Automation();
			AutomationElement bendNavigator = part.FindFirstDescendant(a => a.ByName("Part"));
			// If no Part element is found, z is typed before the Gripper lookup.
			if(bendNavigator == null) Utils.Type('z'); //click on navigator

			bendNavigator = part.FindFirstDescendant(a => a.ByName("Gripper"));
			Assert.IsNotNull(bendNavigator, "Navigator not found.");
			var point = bendNavigator.BoundingRectangle.Location;
			// Location is the top-left of the Gripper label; shifting right by twice its width
			// targets the cell beside it, e.g. a label at (100, 200) that is 40 wide gives a
			// double-click at (180, 200).
			point.Offset(bendNavigator.BoundingRectangle.Width*2, 0);
			Mouse.DoubleClick(point);
			Thread.Sleep(500);

			var glob = part.FindFirstDescendant();
			Assert.IsNotNull(glob.FindFirstChild(a => a.ByName("Gripper")), "Gripper Glob is opened when gripper cell is clicked.");
		}

		[Test(218, "Flux should export custom cell components in fxmcconfig", Type = TestType.Manual)]
		public void Test_C149235()
		{
			Directory.CreateDirectory(fluxDataPath + "CellComponents");
			// The mesh is copied into the component folder, overwriting any earlier copy, so that
			// 01.01 can be selected in the combo box below.
			File.Copy(tData + "bendtooling/test_c149235/01.01.mesh", fluxDataPath + "cellComponents/01.01.mesh", true);

			Utils.RunScriptWithOutput("Flux.Machine.UnloadAll (); var result = \"done\";");

			var part = Utils.PerformBendTech(tData + "00.01.dxf", "121100");

			var bendNavigator = part.FindFirstChild();
			part.FindFirstChild("CmdBar").FindFirstChild(a => a.ByName("add")).Click();
			// Polls every 100 ms for up to 3 s until the part's first child is no longer the one
			// captured before clicking add; with throwOnTimeout false a timeout returns quietly,
			// so a slow UI shows up as a failed lookup on the next step.
			Retry.WhileTrue(() => bendNavigator == part.FindFirstChild(), TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(0.1), false, false);
			part.FindFirstChild().FindFirstChild(a=> a.ByName("C  Cell Component")).Click ();

			var glob = Utils.WaitForGlob(part);
			FlaUI.Core.AutomationElements.ComboBox new_component = glob.FindFirstChild(a => a.ByControlType(FlaUI.Core.Definitions.ControlType.ComboBox)).AsComboBox();
			new_component.Select("01.01");
			new_component.Collapse();

			// Save Config may be hidden under Advanced, which is expanded only when it is not
			// found.
			if (glob.FindFirstDescendant(a => a.ByName("Save Config")) == null)
				glob.FindFirstChild(a => a.ByName("Advanced")).Click();
			glob.FindFirstDescendant (a => a.ByName ("Save Config")).Click();

			Utils.RunScriptWithOutput("Flux.PartEditor.Current.Part.BendTech.BMachine.ExportConfig (@\"" + tempPath + "C149235.fxmcconfig\"); var result = \"done\";");

			// The export is written by script to tempPath, and the test waits with a limit of 29
			// passed to WaitForFileExists for the file to appear.
			Utils.WaitForFileExists(tempPath + "c149235.fxmcconfig", 29);

			// The saved cell config, the component folder and the loaded machines are cleaned up
			// before the archive is opened, so cleanup runs even if the entry is missing.
			File.Delete(fluxDataPath + "machine/121100/cellconfig.curl");
			Directory.Delete(fluxDataPath + "CellComponents", true);
			Utils.RunScriptWithOutput("Flux.Machine.UnloadAll (); var result = \"done\";");

			var entry = (ZipArchiveEntry)null;
			using (ZipArchive archive = ZipFile.OpenRead(tempPath + "c149235.fxmcconfig"))
			{
				// The fxmcconfig is read as a zip; GetEntry returns null when no entry has that
				// path, and the archive is disposed before the temp file is deleted.
				entry = archive.GetEntry("CellComponents/01.01.mesh");
			}
			File.Delete (tempPath + "c149235.fxmcconfig");
			Assert.IsNotNull(entry, "Cell component not exported in fxmcconfig");
		}


		[Test(219, "Flux should set pinch point correction as 0.1 when clamped regrip is used", Type=TestType.Manual)]
		public void Test_C144600()
		{
			// Deleting settings.curl makes the machine start from its default settings, which the
			// 0.1 assertion relies on.
			if (File.Exists (fluxDataPath + "machine/121100/settings.curl"))
				File.Delete (fluxDataPath + "machine/121100/settings.curl");
			var part = Utils.PerformBendTech(tData + "00.01.dxf", "121100");

			var bendNavigator = part.FindFirstChild();
			part.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("settings")).Click ();

			// Each wait runs until the part's first child is replaced, first after clicking
			// settings and again after typing a; bendNavigator is refreshed each time so the next
			// wait compares against the newest panel.
			Retry.WhileTrue(() => part.FindFirstChild() == bendNavigator, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(0.1), false, false);
			bendNavigator = part.FindFirstChild();
			Utils.Type('a');
			Retry.WhileTrue(() => part.FindFirstChild() == bendNavigator, TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(0.1), false, false);
			bendNavigator = part.FindFirstChild();

			Assert.IsNotNull(bendNavigator.FindFirstChild(a=>a.ByName("Edit all bends (F5)")), "Bend settings panel not displayed");

			var width = bendNavigator.FindAllChildren().Last ().FindFirstChild().ActualWidth;

			var point = bendNavigator.FindAllChildren().Last ().FindFirstChild().FindFirstChild(a => a.ByName("Pinch point correction")).GetClickablePoint();
			// The value field is reached to the right of the Pinch point correction label: the
			// offset is the ActualWidth read above plus 80, e.g. a width of 150 moves the click
			// 230 pixels right.
			point.Offset ((int)width + 80, 0);
			Utils.MouseClick(point);
			// The field's value is copied with Ctrl+C and read from the clipboard after a pause.
			Utils.Type ('c', Utils.KeyShort.CONTROL);
			System.Threading.Thread.Sleep (500);

			string clipboard = Clipboard.GetText ();
			Assert.AreEqual ("0.1", clipboard);
			// Typing 0 and Return replaces the value, which is then copied again to confirm the
			// change was kept.
			Utils.Type ("0");
			Utils.Type (Utils.KeyShort.RETURN);
			Thread.Sleep (500);
			Utils.MouseClick (point);
			Utils.Type ('c', Utils.KeyShort.CONTROL);
			Thread.Sleep (500);
			clipboard = Clipboard.GetText ();
			Assert.AreEqual ("0", clipboard);
			bendNavigator.FindFirstChild ("cCloseBtn").Click ();
		}

	}

}
