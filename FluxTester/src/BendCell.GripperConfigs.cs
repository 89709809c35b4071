/*
 * Drives the Flux desktop application through FlaUI UI Automation to test bend cell behaviour:
 * gripper config saving and overwriting, regrip options, the waypoint editor and the "Insert part
 * first" robot strategy option. Most tests open a part with Utils.PerformBendTech or
 * Utils.OpenFile and then move from glob to glob, re-fetching the current one with
 * Utils.WaitForGlob. Each test then asserts on UI elements, or runs a Flux script through
 * Utils.RunScriptWithOutput and checks its output or a dump file under tempPath. The two static
 * helpers at the end serve Test_C145269: OpenRobotStrategy opens and expands a bend's Robot
 * Strategy glob, and GetRobotSteps returns a simulated step sequence for comparison.
 */
using Flit;
using System;
using FlaUI.Core;
using System.IO;
using System.Linq;
using FlaUI.Core.Input;
using FlaUI.Core.Tools;
using FlaUI.Core.WindowsAPI;
using FlaUI.Core.Definitions;
using System.Threading.Tasks;
using FlaUI.Core.Conditions;
using FlaUI.Core.AutomationElements;
using System.Collections.Generic;
using System.Drawing;
using TreeScope = FlaUI.Core.Definitions.TreeScope;
using FlaUI.Core.Patterns;

namespace FluxTester
{
	internal partial class BendCell
	{
		/// <summary>
		/// These static fields copy the Utils path values once, when BendCell is initialized, so a
		/// later reassignment in Utils is not seen here.
		/// </summary>
		private static string fluxPath = Utils.fluxPath;
		private static string fluxDataPath = Utils.fluxDataPath;
		private static string resources = Utils.resources;
		private static string tempPath = Utils.tempPath;
		private static string tData = Utils.tData;

		[Test(5044, "Gripper configs - Flux should allow to overwrite previously saved gripper config", Type=TestType.Automated)]
		public void Test_C150573()
		{
			// The returned main window is kept because the Actions popup menu and confirmation
			// dialogs show up as its first child rather than inside the glob.
			AutomationElement mainWin = Utils.PerformBendTech(tData + "00.01.dxf", "121100");
			Utils.SelectBendCellGripper();

			AutomationElement win = Utils.WaitForGlob();
			Assert.IsNotNull(win.FindFirstChild(a => a.ByName("Gripper")), "Gripper glob not opened");

			win.FindFirstChild(a => a.ByName("Suction")).Click();
			win = Utils.WaitForGlob();
			// The string overload of FindFirstChild matches by automation id, and Collapse closes
			// the drop-down once the cup type is selected.
			ComboBox cb = win.FindFirstChild("CupType").AsComboBox();
			cb.Select("SAF80");
			cb.Collapse();

			win.FindFirstChild(a => a.ByName("Gripper")).Click();
			win = Utils.WaitForGlob();     //Save
			win.FindFirstDescendant(a => a.ByName("Actions...")).Click();
			// The menu entry is matched by its exact name, including the two spaces after the
			// letter.
			mainWin.FindFirstChild().FindFirstChild(a => a.ByName("D  Save Config")).Click();

			// The config name field is the fourth TextBox child (index 3), so this depends on the
			// glob keeping its child order.
			win.FindAllChildren(a => a.ByClassName("TextBox"))[3].AsTextBox().Text = "300x270-60-6-V_1";
			win.FindFirstDescendant(a => a.ByName("OK")).Click();


			// The same name is saved again with a different cup type (SAXM60), which is meant to
			// trigger the overwrite path.
			win.FindFirstChild(a => a.ByName("Suction")).Click();
			win = Utils.WaitForGlob();
			cb = win.FindFirstChild("CupType").AsComboBox();
			cb.Select("SAXM60");
			cb.Collapse();

			win.FindFirstChild(a => a.ByName("Gripper")).Click();
			
			//Save in existing gripper config
			win.FindFirstDescendant(a => a.ByName("Actions...")).Click();
			mainWin.FindFirstChild().FindFirstChild(a => a.ByName("D  Save Config")).Click();
			win.FindAllChildren(a => a.ByClassName("TextBox"))[3].AsTextBox().Text = "300x270-60-6-V_1";
			win.FindFirstDescendant(a => a.ByName("OK")).Click();

			// The overwrite prompt is found as the main window's first child titled "Save Config",
			// and Yes accepts it.
			Assert.IsNotNull(mainWin.FindFirstChild().FindFirstChild(a => a.ByName("Save Config")), "Confirmation dialog for overwrite is not displayed");
			mainWin.FindFirstChild().FindFirstChild(a => a.ByName("Yes")).Click();

			win.FindFirstChild().Click();


			//Reopen
			Utils.PerformBendTech(tData + "00.01.dxf", "121100");
			Utils.SelectBendCellGripper();

			win = Utils.WaitForGlob();
			Assert.IsNotNull(win.FindFirstChild(a => a.ByName("Gripper")), "Gripper glob not opened");

			// Loading the config by name must bring back SAXM60 from the second save rather than
			// SAF80 from the first, which shows the overwrite took effect.
			cb = win.FindFirstChild("Config").AsComboBox();
			cb.Select("300x270-60-6-V_1");
			cb.Collapse();

			win.FindFirstChild(a => a.ByName("Suction")).Click();
			win = Utils.WaitForGlob();
			cb = win.FindFirstChild("CupType").AsComboBox();
			Assert.AreEqual(cb.SelectedItem.Name, "SAXM60");
		}

		[Test(5045, "Gripper configs - Flux should NOT allow to overwrite 'Default' config", Type=TestType.Automated)]
		public void Test_C150574()
		{
			AutomationElement mainWin = Utils.PerformBendTech(tData + "00.01.dxf", "121100");

			Utils.SelectBendCellGripper();
			AutomationElement win = Utils.WaitForGlob();
			Assert.IsNotNull(win.FindFirstChild(a => a.ByName("Gripper")), "Gripper glob not opened");

			win.FindFirstChild(a => a.ByName("Suction")).Click();
			win = Utils.WaitForGlob();
			ComboBox cb = win.FindFirstChild("CupType").AsComboBox();
			cb.Select("SAF80");
			cb.Collapse();

			win.FindFirstChild(a => a.ByName("Gripper")).Click();

			win = Utils.WaitForGlob();     //Save
			win.FindFirstDescendant(a => a.ByName("Actions...")).Click();
			mainWin.FindFirstChild().FindFirstChild(a => a.ByName("D  Save Config")).Click();

			// Saving under the reserved name "Default" is expected to be refused, and the refusal
			// is checked in the console history rather than in the UI.
			win.FindAllChildren(a => a.ByClassName("TextBox"))[3].AsTextBox().Text = "Default";
			win.FindFirstDescendant(a => a.ByName("OK")).Click();

			//Check the log file
			Utils.RunScriptWithOutput("Flux.MConsole.DumpHistory (@\"" + tempPath + "temp.txt\");" +
									" var result = \"done\";");			//Wait for script to finish executing

			Utils.WaitForFileExists();
			Assert.True(File.ReadAllText(tempPath + "temp.txt").Contains("Cannot save a configuration with name 'Default'"));
		}

		[Test(2166, "Flux should not crash when selecting two hem bends", Type=TestType.Automated)]
		public void Test_C257575()
		{
			Utils.OpenFile(tData + "C257575.fxdiag", false);
			AutomationElement nav = Utils.ExpandBendNavigator();
			// The bend navigator buttons labelled "2" and "5" are located by text, and their
			// screen points are taken before clicking.
			Point tBtn = nav.FindFirstDescendant(a => a.ByText("2")).GetClickablePoint();
			Point bBtn = nav.FindFirstDescendant(a => a.ByText("5")).GetClickablePoint();
			Utils.MouseClick(tBtn, false, false);
			// The Ctrl-click adds bend 5 to the selection, and the test passes if the "2 Bends"
			// glob opens for the pair.
			Utils.MouseClick(bBtn, Utils.KeyShort.CONTROL);

			AutomationElement win = Utils.WaitForGlob();
			Assert.IsNotNull(win.FindFirstChild(a => a.ByName("2 Bends")), "2 Bends glob not opened");
		}

		[Test(4534, "C25099: Flux should calculate correct gripper orientation for attached part", Type=TestType.Automated)]
		public void Test_C150316()
		{
			Utils.PerformBendTech(tData + "C25099.geo", "121087");
			Utils.DumpBendTech();
			// The dump written to temp.txt must match the stored reference text file.
			Assert.AreTextFilesEqual(tData + "Test_C25099/test.txt", tempPath + "temp.txt");
		}

		[Test(4535, "C29608: Flux should NOT display 'after' regrip options for the last bend op", Type=TestType.Automated)]
		public void Test_C150475()
		{
			Utils.PerformBendTech(tData + "06.04.dxf", "121100");
			AutomationElement anav = Utils.ExpandBendNavigator();
			// Double-clicking bend "4" in the navigator opens that bend's glob, where Add Regrip
			// lists the regrip timing options.
			anav.FindFirstDescendant(a => a.ByName("4")).DoubleClick();

			AutomationElement win = Utils.WaitForGlob();
			win.FindFirstDescendant(a => a.ByName("Add Regrip")).Click();
			// The options are searched across the whole main window: A to C must be present, and
			// the two "After" entries (D, E) must be absent.
			Assert.IsNotNull(Utils.MainWin.FindFirstDescendant(a => a.ByName("A  Before (Station)")), "During regrip option not displayed");
			Assert.IsNotNull(Utils.MainWin.FindFirstDescendant(a => a.ByName("B  Before (Clamping)")), "During regrip option not displayed");
			Assert.IsNotNull(Utils.MainWin.FindFirstDescendant(a => a.ByName("C  During (Parallel)")), "During regrip option not displayed");
			Assert.True(Utils.MainWin.FindFirstDescendant(a => a.ByName("D  After (Post-Bend)")) == null);
			Assert.True(Utils.MainWin.FindFirstDescendant(a => a.ByName("E  After (Station)")) == null);
		}

		[Test(4536, "Uneditable waypoints are grayed out in waypoint editor", Type=TestType.Automated)]
		public void Test_C145125()
		{
			AutomationElement mainWin = Utils.PerformBendTech(tData + "00.01.dxf", "121100");
			mainWin.FindFirstDescendant(a => a.ByName("1")).DoubleClick();

			AutomationElement win = Utils.WaitForGlob();
			Assert.IsNotNull(win.FindFirstChild(a => a.ByName("• Waypoints")), "Waypoints option is not displayed");
			win.FindFirstChild(a => a.ByName("• Waypoints")).Click();
			win = Utils.WaitForGlob();
			Assert.IsNotNull(win.FindFirstChild(a => a.ByName("Waypoints • 1")), "Waypoint editor glob is not displayed");

			Slider slider = win.FindFirstChild(a => a.ByClassName("Slider")).AsSlider();
			// Moving the slider to 4 puts the editor at the stage where, per the assertion
			// message, the waypoint fields must be disabled.
			slider.Value = 4;


			List<AutomationElement> children = win.FindAllChildren().ToList();
			AutomationElement advancedLabel = win.FindFirstChild(a => a.ByName("Advanced"));
			// Only children before the "Advanced" label count as waypoint fields, and with no
			// label all children are checked. Example: [Label, TextBox, TextBox, Advanced,
			// TextBox] gives index 3, so the two TextBoxes before it are tested. All() is true on
			// an empty sequence, so no fields found also passes.
			int advancedIndex = advancedLabel != null ? children.IndexOf(advancedLabel) : children.Count();

			var waypoints = children.Take(advancedIndex)
						  .Where(t => t.ClassName == "TextBox");

			Assert.True(waypoints.All(t => !t.IsEnabled), "Waypoint value fields should be grayed out at pinch point stage");
		}

		[Test(4537, "Flux enables insert part first option to avoid part die collision", Type=TestType.Automated)]
		public void Test_C145269()
		{
			AutomationElement mainWin = Utils.PerformBendTech(tData + "Insert_First.geo", "121100");

			AutomationElement anav = Utils.ExpandBendNavigator();
			AutomationElement firstBend = anav.FindFirstDescendant(a => a.ByName("2"));
			// X comes from the bend's column and Y from the "Die" row, so hovering there targets
			// the die cell for that bend, where a collision tooltip would appear.
			int toolInteractionPointX = firstBend.GetClickablePoint().X;
			int toolInteractionPointY = anav.FindFirstDescendant(a => a.ByText("Die")).GetClickablePoint().Y;

			{
				//opt 1
				AutomationElement win = OpenRobotStrategy(ref firstBend);
				var chb_insert = win.FindFirstDescendant(a => a.ByName("Insert part first")).AsCheckBox();
				// IsChecked is a nullable bool, so "!= true" clicks for both false and null,
				// leaving the box checked. Escape then closes the glob before the simulation runs.
				if (win.FindFirstDescendant(a => a.ByName("Insert part first")).AsCheckBox().IsChecked != true) chb_insert.Click();
				Utils.Type(Utils.KeyShort.ESCAPE);
				string firstSteps = GetRobotSteps();

				Utils.MouseMove(new Point(toolInteractionPointX, toolInteractionPointY));
				Assert.True(Utils.FindTooltip("Die collides with part") == null, "Part should NOT collide with die when 'Insert part first' is enabled");

				//opt 2
				win = OpenRobotStrategy(ref firstBend);
				chb_insert = win.FindFirstDescendant(a => a.ByName("Insert part first")).AsCheckBox();
				// The box is unchecked only if it is currently checked, so this run has the option
				// off.
				if (chb_insert.IsChecked == true) chb_insert.Click();
				Utils.Type(Utils.KeyShort.ESCAPE);
				string secondSteps = GetRobotSteps();

				Utils.MouseMove(new Point(toolInteractionPointX, toolInteractionPointY));
				Assert.IsNotNull(Utils.FindTooltip("Die collides with part"), "Part should collide with die when 'Insert part first' is disabled");
				// The step strings captured with the option on and off must differ, besides the
				// tooltip flipping between the two runs.
				Assert.False(firstSteps.EqualsIC(secondSteps), "Toggling 'Insert part first' should change the robot step sequence");
			}
		}

		/// <summary>
		/// Simulates the part's BendTech to Ops[1] in the Bending phase at position 0. It then
		/// concatenates each step's ToString into result, whose text RunScriptWithOutput returns.
		/// </summary>
		static string GetRobotSteps()
		{
			return Utils.RunScriptWithOutput(new List<string> {
				"var t = Flux.PartEditor.Current.Part.BendTech;",
				"t.SimulateTo(t.Ops[1], Flux.EBPhase.Bending, 0);",
				"var result = \"\"; foreach (var i in t.Ops[1].Steps) { result += i.ToString(); }"
			});
		}

		/// <summary>
		/// Double-clicks the target bend, goes to "• Robot Strategy" and asserts that the "Strategy
		/// #2" glob opened. It clicks Advanced only when the "Insert part first" checkbox is not
		/// yet found, so a repeat call does not toggle an already open expander.
		/// </summary>
		static AutomationElement OpenRobotStrategy(ref AutomationElement target)
		{
			target.DoubleClick();

			AutomationElement win = Utils.WaitForGlob();
			Assert.IsNotNull(win.FindFirstChild(a => a.ByName("• Robot Strategy")), "Robot Strategy option not displayed");
			win.FindFirstChild(a => a.ByName("• Robot Strategy")).Click();
			win = Utils.WaitForGlob();
			Assert.IsNotNull(win.FindFirstChild(a => a.ByName("Strategy #2")), "Robot Strategy glob not opened");

			{
				//Open advance expander
				if (win.FindFirstDescendant(a => a.ByName("Insert part first")) == null) win.FindFirstChild(a => a.ByName("Advanced")).Click();
			}

			// The caller looks up the checkbox in this returned glob.
			return win;
		}
	}
}
