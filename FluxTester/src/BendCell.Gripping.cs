/*
 * Drives a running bend-technology application through UI Automation to check gripper behaviour.
 * Each test loads or generates a part, opens floating option panels ("globs") by key presses or
 * selection scripts, and finds their controls by name, class or position. It then edits or clicks
 * those controls and reads model state back through script snippets whose `result` variable comes
 * back as a string. The usual cycle is: open a glob, wait for it with Utils.WaitForGlob, act on
 * it, close it, then assert on script output or on a file written under tempPath. Tests that
 * change shared data (saved gripper configurations, experimental flags, Flux settings) undo it in
 * finally blocks.
 */
using Flit;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Input;
using FlaUI.UIA3;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading;
using File = System.IO.File;

namespace FluxTester
{
	partial class BendCell
	{
		/// <summary>
		/// Sets the first operation's pre-bend angle to 32 and expects a GripperRam collision
		/// state, then sets it to 33 and expects OK, so the state has to be recomputed after each
		/// edit.
		/// </summary>
		[Test (263, "Gripper beam collision should be recomputed immediately when hem Pre-bend angle is edited", Type= TestType.Unstable)]
		public void Test_C148204 ()
		{
			// The returned main window scopes every later glob lookup in this test.
			AutomationElement win = Utils.PerformBendTech (Utils.tData + "C16797.dxf", machineID: "121100");
			Utils.Type ('e');
			Utils.Type ('g');

			AutomationElement glob = Utils.WaitForGlob (win, 5);
			try {
				// First throws when no TextBlock contains "Swivel Neck", which happens when the
				// option sits under the advanced section; the catch expands Advanced and retries,
				// and a second failure fails the test.
				glob.FindAllDescendants (a => a.ByClassName ("TextBlock")).First (a => a.Name.Contains ("Swivel Neck")).Click (false);
			} catch
			{
				glob.FindFirstChild (a => a.ByName ("Advanced")).Click (false);
				glob.FindAllDescendants (a => a.ByClassName ("TextBlock")).First (a => a.Name.Contains ("Swivel Neck")).Click (false);
			}

			// Select the first bend and edit its pre-bend angle
			Utils.RunScript ("Flux.PartEditor.Current.Part.BendTech.SimOp = Flux.PartEditor.Current.Part.BendTech.Ops[0]; Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0], Flux.EModifiers.None);");
			// The glob is fetched again because selecting the operation replaces the panel that
			// was open before.
			glob = Utils.WaitForGlob (win, 5);
			// Relies on child order: the second Edit control is taken to be the pre-bend angle, so
			// a layout that reorders the edits would change a different field.
			TextBox angle = glob.FindAllChildren (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Edit)) [1].AsTextBox ();
			angle.Text = "32";
			Utils.CloseGlob (glob);
			// The state is read only after the glob is closed, and it is compared with the
			// expected value as a string.
			string state = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].CState.ToString();", 5000);
			Assert.AreEqual ("GripperRam", state);

			// The operation is selected again because the glob was closed and a new one is needed
			// for the second edit.
			Utils.RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0], Flux.EModifiers.None);");
			glob = Utils.WaitForGlob (win, 5);
			angle = glob.FindAllChildren (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Edit)) [1].AsTextBox ();
			angle.Text = "33";
			Utils.CloseGlob (glob);
			state = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].CState.ToString();", 5000);
			Assert.AreEqual ("OK", state);
		}


		[Test (264, "Gripping plane should NOT change when saving a part as an fx file and importing it", Type= TestType.FluxDLL)]
		public void Test_C149227 ()
		{
			AutomationElement win = Utils.OpenFile (Utils.tData + @"bendtooling/c30236.fx", adminMode: false);
			// Regrips[1] is the second regrip, the one the UI labels R2.
			string res = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Cell.Regrips[1].GripperPlane.ToString();", 5000);
			// Verify R2 grip plane
			Assert.AreEqual ("E3Plane #9", res);

			// Load R2 glob and make it bigger so that the grip button is not too close to
			// the Yes/No buttons in the glob
			Utils.RunScript ("var t = Flux.PartEditor.Current.Part.BendTech; Flux.Hub.SetSelection (t.Cell.Regrips[1], Flux.EModifiers.None);");
			AutomationElement glob = Utils.WaitForGlob (win, 5);
			Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Regrip R2")), "R2 glob not opened");
			// Clicking Gripper swaps the panel, so glob is fetched again before the next lookup.
			glob.FindFirstChild (a => a.ByName ("Gripper")).Click ();
			glob = Utils.WaitForGlob (win, 5);
			Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Gripper")), "Gripper glob not opened");
			// Check if the Grip Plane option is displayed. If not, select advanced options
			if (glob.FindFirstDescendant (a => a.ByName ("Set Grip Plane")) == null)
				glob.FindFirstChild(a => a.ByName("Advanced")).Click ();


			// Set the grip plane
			Utils.RunScript ("var t = Flux.PartEditor.Current.Part.BendTech; Flux.FX.Testing = true; Flux.Lux.TestPickObject = t.Model.GetByUID (13);");
			// Push[Set Grip Plane] button
			glob.FindFirstDescendant (a => a.ByName ("Set Grip Plane")).Click ();
			// The pick object is set by script before the button is pressed, so the plane with UID
			// 13 is taken without any click in the viewport.
			Utils.CloseGlob (glob);
			// Save the part
			Utils.RunScript ("Flux.FX.Testing = false; Flux.PartEditor.Current.Part.SaveFX(@\"" + tempPath + "c30236.fx\");");
			// Waits for the save to finish before the file is loaded back into a separate Part
			// object.
			Utils.WaitForFileExists (tempPath + "C30236.fx");

			//Load the part back
			res = Utils.RunScriptWithOutput ("var part = Flux.Part.LoadFX(@\"" + tempPath + "c30236.fx\"); var result = part.BendTech.Cell.Regrips[1].GripperPlane.ToString();", 5000);
			// Verify R2 grip plane
			Assert.AreEqual ("E3Plane #13", res);
		}


		/// <summary>
		/// Checks that waypoint 4's third coordinate changes from 1 to 0 when the option is
		/// toggled, while the stack coordinate system position stays at 614.3.
		/// </summary>
		[Test (137, "Grip point should be output correctly when part dispenser is used with edited 'Lift'", Type= TestType.FluxDLL)]
		public void Test_C150368 ()
		{
			// The trailing `var result = "done"` gives the script an output to return, so the
			// import has finished before the bend tech is built.
			Utils.RunScriptWithOutput ($"Flux.BendMachine.ImportConfig (@\"{tData}bendtooling\\test_c150368\\C30426.fxmcconfig\"); var result = \"done\";", 5000);
			Utils.PerformBendTech (tData + @"bendtooling\test_c150368\C30426.geo", machineID: "121061.2");

			List<string> script = new List<string> () {
				"var t = ((Flux.BM5000Tech)Flux.PartEditor.Current.Part.BendTech.Cell);", 
				"var result = t.Waypoints[4].TopsPt.ToString() + \",\" + t.CoordSystems.First (a => a.EKind == Flux.ECoordSys.Stack).Pos.ToString ();"
			};
			// The split indices assume each ToString yields three comma-separated numbers, so [2]
			// is TopsPt's third coordinate and [5] is Pos's; for "10,20,1,0,0,614.3", [2] is 1 and
			// [5] is 614.3.
			string text = Utils.RunScriptWithOutput (script, 5000);
			// Rounding absorbs small floating-point noise in the waypoint value, while the stack
			// position below is compared exactly.
			Assert.True (Math.Round (double.Parse (text.Split (',') [2])) == 1, "Math.Round (double.Parse (text.Split (',')[2])) == 1");
			Assert.True (double.Parse (text.Split (',') [5]) == 614.3, "double.Parse (text.Split (',')[5]) == 614.3");

			// switch off "use stack coordsys" when regripping
			Utils.SelectBendCellGripper ();
			AutomationElement glob = Utils.WaitForGlob (timeout: 5);
			Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Gripper")), "Gripper glob not opened");
			// The toggle is found anywhere under the gripper glob, not only among its direct
			// children.
			glob.FindFirstDescendant (a => a.ByName ("Swivel Neck")).Click ();
			Utils.CloseGlob (glob);

			// Part position should stay the same
			text = Utils.RunScriptWithOutput (script, 5000);
			// The same script is reused so the indices keep their meaning; only the waypoint
			// coordinate should move, from 1 to 0.
			Assert.True (Math.Round (double.Parse (text.Split (',') [2])) == 0, "Math.Round (double.Parse (text.Split (',')[2])) == 0");
			Assert.True (double.Parse (text.Split (',') [5]) == 614.3, "double.Parse (text.Split (',')[5]) == 614.3");

		}


		/// <summary>
		/// Records the pickup transfer transform, reorders the bends by drag and drop, and expects
		/// the transform string to be unchanged.
		/// </summary>
		[Test (309, "Part orientation on the dispenser should not be affected when bend sequence is changed", Type= TestType.FluxDLL)]
		public void Test_C150357 ()
		{
			Utils.PerformBendTech (tData + @"bendtooling\C31027.geo", machineID: "121100");
			// go to edit mode
			Utils.Type ('e');
			Utils.Type ('g');

			AutomationElement glob = Utils.WaitForGlob (timeout: 5);
			// Same fallback as the swivel-neck test: when First fails, the catch expands Advanced
			// and retries.
			try {
				// FLuxtester expects the option to be displayed, so the click operation will fail if it's not
				glob.FindAllDescendants (a => a.ByClassName ("TextBlock")).First (a => a.Name.Contains ("Use Jaw Grip")).Click (false);
			} catch
			{
				glob.FindFirstChild (a => a.ByName ("Advanced")).Click ();
				glob.FindAllDescendants (a => a.ByClassName ("TextBlock")).First (a => a.Name.Contains ("Use Jaw Grip")).Click (false);
			}

			// Show pickup options glob
			Utils.RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Cell.Pickup, Flux.EModifiers.None);");
			glob = Utils.WaitForGlob (timeout:5);
			// Rotating the part gives the baseline a non-default orientation before the sequence
			// change.
			glob.FindFirstDescendant (a => a.ByName ("Rotate Part")).Click (false);

			string partPos = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Cell.Pickup.PartXferXfm.ToString ();", 5000);

			// change bend sequence to 3-2
			AutomationElement bendNav = Utils.ExpandBendNavigator ();
			// Both points are read before either is moved, so the drag starts on label 2 and ends
			// just left of label 1.
			Point pt2 = bendNav.FindFirstDescendant (a => a.ByName ("2")).GetClickablePoint ();
			Point pt1 = bendNav.FindFirstDescendant (a => a.ByName ("1")).GetClickablePoint ();
			// hack - try to click on the second bend (branch is hiding the label) - increase offset if needed
			pt1.Offset (-40, 0);
			Utils.DragAndDrop (pt2, pt1, MouseButton.Left, true);
			string partPos2 = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Cell.Pickup.PartXferXfm.ToString ();", 5000);
			// The editor is deactivated before the assertion, so this step still runs when the
			// positions differ.
			Utils.RunScriptWithOutput ("Flux.PartEditor.Current.Activate (false); var result = \"done\";", 5000);
			// The transforms are compared as exact strings, so any numeric drift counts as a
			// change.
			Assert.AreEqual (partPos, partPos2);
		}


		/// <summary>
		/// Builds a MultigripperM setup with SAB80 suction and a preset, saves it as
		/// MultigripperM_1, rebuilds the bend tech, loads that configuration, and checks that the
		/// suction and the edit values come back.
		/// </summary>
		[Test (318, "C33663: Flux should allow to save and reuse edited gripper configurations", Type= TestType.FluxDLL)]
		public void Test_C150572 ()
		{
			try {
				Utils.PerformBendTech (tData + @"03.01.dxf", machineID: "121100");
				Utils.Type ('e');
				Utils.Type ('g');

				AutomationElement glob = Utils.WaitForGlob (timeout:5);
				// The first ComboBox in the gripper glob selects the gripper.
				var gripMC = glob.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox)).AsComboBox ();
				string gripper_new = "MultigripperM";
				gripMC.Select (gripper_new);
				gripMC.Collapse ();
				glob.FindFirstChild (a => a.ByName ("Suction")).Click (false);
				glob = Utils.WaitForGlob (timeout:5);
				// Relies on order: the third ComboBox in the suction glob is the suction type.
				var suctionMC = glob.FindAllChildren (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox)) [2].AsComboBox ();
				suctionMC.Select ("SAB80");
				suctionMC.Collapse ();
				glob.FindFirstChild (a => a.ByName ("Gripper")).Click (false);
				
				glob = Utils.WaitForGlob (timeout:5);
				glob.FindFirstDescendant (a => a.ByName ("Configure")).Click (false);
				glob = Utils.WaitForGlob (timeout:5);
				glob.FindFirstDescendant (a => a.ByName ("Presets")).Click (false);
				// The presets menu opens as the main window's first child, not inside the glob,
				// and its items carry letter prefixes.
				AutomationElement parent = Utils.MainWin.FindFirstChild();
				parent.FindFirstChild (a => a.ByName ("B  Large")).Click (false);
				glob.FindFirstChild (a => a.ByName ("Gripper")).Click (false);

				glob = Utils.WaitForGlob (timeout:5);
				glob.FindFirstDescendant (a => a.ByName ("Actions...")).Click (false);
				parent = Utils.MainWin.FindFirstChild();
				parent.FindFirstChild (a => a.ByName ("D  Save Config")).Click (false);

				glob = Utils.WaitForGlob (timeout:5);
				var children = glob.FindAllChildren ();
				var names = children.Where (a => a.Name == "Name").ToArray ();
				Assert.AreEqual (names.Length, 2);
				// Relies on each label being followed directly by its editor, so the text box
				// after the second "Name" label gets the new name.
				children [children.ToList ().IndexOf (names [1]) + 1].AsTextBox ().Text = gripper_new + "_1";
				glob.FindFirstDescendant (a => a.ByName ("OK")).Click (false);

				glob = Utils.WaitForGlob (timeout:5);
				// The Configuration field has to appear once a saved configuration exists.
				Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Configuration")), "Configuration field not displayed after saving gripper config");
				// The bend tech is built again on the same file, so the later checks read values
				// loaded through the saved configuration.
				Utils.PerformBendTech (tData + @"03.01.dxf", machineID: "121100");
				Utils.Type ('e');
				Utils.Type ('g');

				glob = Utils.WaitForGlob (timeout:5);
				gripMC = glob.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox)).AsComboBox ();
				gripMC.Select (gripper_new);
				gripMC.Collapse ();
				children = glob.FindAllChildren ();
				int gripperIdx = children.ToList ().IndexOf (glob.FindFirstChild (a => a.ByName ("Configuration")));
				// The ComboBox just after the Configuration label is the configuration selector;
				// it should start at "Default" until the saved one is chosen.
				var configMC = children [gripperIdx + 1].AsComboBox ();
				Assert.AreEqual (configMC.SelectedItem.Name, "Default");
				configMC.Select (gripper_new + "_1");
				configMC.Collapse ();
				glob.FindFirstChild (a => a.ByName ("Suction")).Click (false);
				glob = Utils.WaitForGlob (timeout:5);
				suctionMC = glob.FindAllChildren (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox)) [2].AsComboBox ();
				Assert.AreEqual (suctionMC.SelectedItem.Name, "SAB80");
				glob.FindFirstChild (a => a.ByName ("Gripper")).Click (false);
				glob = Utils.WaitForGlob (timeout:5);
				glob.FindFirstDescendant (a => a.ByName ("Configure")).Click (false);
				glob = Utils.WaitForGlob (timeout:5);
				children = glob.FindAllChildren (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Edit));
				// The second and third Edit controls of the Configure glob must show the values
				// that were present when the configuration was saved.
				Assert.AreEqual (children [1].AsTextBox ().Text, "290");
				Assert.AreEqual (children [2].AsTextBox ().Text, "290");
				Utils.CloseGlob (glob);
			} finally {
				// Runs even when an assertion fails, so a rerun does not find an earlier saved
				// configuration; File.Delete does not throw when the file is absent.
				File.Delete (fluxDataPath + @"BGrippers/Configs/MultigripperM_1.fxbgripcfg");
			}
		}


		/// <summary>
		/// With the turn-gripper feature enabled, turning "Before regrip" moves the
		/// front-of-station gripper argument from 0 to 180, and turning "After regrip" at the
		/// regrip stage brings it back to 0.
		/// </summary>
		[Test (319, "MultiGripperS: Turn gripper option for regrip op", Type= TestType.FluxDLL)]
		public void Test_C150589 ()
		{
			try {
				Utils.OpenFile (Utils.tData + "C150589.fx", adminMode: false);
				// Check if Turn Gripper button is displayed
				string text = Utils.RunScriptWithOutput ("Flux.Experimental.CanTurnGripper = true; var tech = Flux.PartEditor.Current.Part.BendTech; tech.Frame = new Flux.SFrame (tech.Cell.Regrips[0], Flux.EBPhase.PartInsert, 0);var stage = tech.Cell.Regrips[0].Steps.First (a => a.Phase is Flux.EBPhase.FrontOfStation); var result = stage.RobotPose (1).GripperArgs[0].ToString ();Flux.Hub.SetSelection (tech.Cell.GripperBC, Flux.EModifiers.None);", 5000);
				AutomationElement glob = Utils.WaitForGlob (timeout:5);
				// Baseline: no turn has been applied before the button is used.
				Assert.AreEqual (text, "0");
				var turnButton = glob.FindFirstDescendant (a => a.ByName ("Turn Gripper"));
				Assert.IsNotNull (turnButton, "Turn gripper button not displayed");
				turnButton.Click (false);
				// The choice menu is searched from the main window because it does not open inside
				// the glob.
				AutomationElement choice = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByName ("A  Before regrip")), 0.2, 5); 
				Assert.IsNotNull (choice, "Choices not displayed");
				choice.Click (false);
				Utils.CloseGlob (glob);
				text = Utils.RunScriptWithOutput ("var tech = Flux.PartEditor.Current.Part.BendTech; var stage = tech.Cell.Regrips[0].Steps.First (a => a.Phase is Flux.EBPhase.FrontOfStation); var result = stage.RobotPose (1).GripperArgs[0].ToString ();", 5000);
				// The turn applied before the regrip shows up in the front-of-station pose.
				Assert.AreEqual (text, "180");

				// Repeat the same thing on the regrip stage
				text = Utils.RunScriptWithOutput ("var tech = Flux.PartEditor.Current.Part.BendTech; tech.Frame = new Flux.SFrame (tech.Cell.Regrips[0], Flux.EBPhase.RegripGrip, 0);var stage = tech.Cell.Regrips[0].Steps.First (a => a.Phase is Flux.EBPhase.RegripGrip); var result = stage.RobotPose (1).GripperArgs[0].ToString ();Flux.Hub.SetSelection (tech.Cell.GripperBC, Flux.EModifiers.None);", 5000);
				glob = Utils.WaitForGlob (timeout:5);
				// The regrip stage already reports 180 because the earlier turn carries forward;
				// the second turn should bring it back to 0.
				Assert.AreEqual (text, "180");
				turnButton = glob.FindFirstDescendant (a => a.ByName ("Turn Gripper"));
				turnButton.Click (false);
				choice = Utils.FindElement (() => Utils.MainWin.FindFirstDescendant (a => a.ByName ("B  After regrip")), 0.2, 5); 
				choice.Click (false);
				text = Utils.RunScriptWithOutput ("var tech = Flux.PartEditor.Current.Part.BendTech; var stage = tech.Cell.Regrips[0].Steps.First (a => a.Phase is Flux.EBPhase.RegripGrip); var result = stage.RobotPose (1).GripperArgs[0].ToString ();", 5000);
				Assert.AreEqual (text, "0");
			}
			finally {
				// The experimental flag is reset even on failure so later tests run without it.
				Utils.RunScript ("Flux.Experimental.CanTurnGripper = false;");
			}
		}


		/// <summary>
		/// Empties the gripper inventory, asks for a bend tech, and expects the console history to
		/// contain the no-grippers error.
		/// </summary>
		[Test (2091, "Flux should display error message when there are no grippers in the inventory", Type= TestType.FluxDLL)]
		public void Test_C122052 ()
		{
			try {
				// Prepare the environment
				Utils.TmpMachine machine = new Utils.TmpMachine ("121107"); // MultigripperS
				// RecentBendMC matches the temporary machine's ID, so a new bend tech uses that
				// machine.
				Utils.SetFluxSettings ("(FluxSettings){ Bend:{ ACBSystems:[Laser Wireless Classic] }Env: { Language: EN Unit:Inch UIDecimals:5  RecentBendMC: 121107 }}");
				AutomationElement win = Utils.OpenFile (Utils.tData + "00.01.dxf", adminMode: false);

				// Create bend tech
				Utils.Type ('b');

				// Remove all grippers
				AutomationElement gripGlob = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendGrippers);
				AutomationElement dlg = win.FindFirstChild (a => a.ByName("BGrippersDlg"));
				// Reset and then Deselect All leave the inventory with no grippers selected.
				dlg.FindFirstChild (a => a.ByName ("Reset...")).Click (false);

				// Deselect all other grippers
				Utils.FindElement (() => win.FindFirstDescendant (a => a.ByName ("B  Deselect All")), 0.2, 5).Click (false);
				dlg.FindFirstChild().Click (); // close the db

				// Now we expect Flux to show an error message
				Utils.Type ("w");
				// The panel is looked up by its name, and the click on its "Bend Tech" entry is
				// aimed at that entry's clickable point.
				AutomationElement workflow = Utils.FindElement (() => win.FindFirstChild("WorkflowPanel"), 0.2, 5);
				// Click the show glob button
				Point pt = workflow.FindAllChildren ().First (a => a.Name.StartsWith ("Bend Tech")).GetClickablePoint ();
				// The click uses the Control modifier to bring up the glob for the bend-tech step.
				Utils.MouseClick (pt, Utils.KeyShort.CONTROL, false);
				// A fixed 100 ms pause precedes the check, so a slower dialog makes the assertion
				// fail.
				Thread.Sleep (100);
				Assert.IsNotNull (workflow.FindFirstChild ().FindFirstChild (a => a.ByName ("?")), "Confirmation dlg not displayed");
				workflow.FindFirstChild ().FindFirstChild (a => a.ByName ("Yes")).Click (false);
				workflow.FindFirstChild ().Click (); // close the glob

				// Now check the console log
				Utils.Type ('b');
				// Dumping the console history to a file lets the message be checked with a plain
				// substring search.
				Utils.RunScriptWithOutput ($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";", 5000);
				Utils.WaitForFileExists();
				Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Cannot create Bend-Tech: No grippers found"));
			} finally {
				// Restores the Flux data and settings that this test changed, even when an
				// assertion fails.
				Utils.ResetFluxData ();
			}
		}
	}
}
