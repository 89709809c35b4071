/*
 * UI automation tests drive the running Flux application through FlaUI and check bend-tooling
 * behaviour. Most tests open a part, run bend tech (directly or by pressing 'b'), make a selection
 * by script or by mouse, and wait for the glob. They then either assert on glob and dialog
 * elements, or dump the bend tech and compare tempPath + "temp.txt" against a reference file under
 * tData. The two hem-position tests change Flux settings inside try/finally so ResetFluxData
 * restores them even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Drawing;
using System.Xml.Linq;
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Tools;
using FlaUI.UIA3;
using FlaUI.Core.WindowsAPI;
using static FluxTester.Utils;
using FlaUI.Core.Input;
using FlaUI.Core.Definitions;
using FlaUI.Core.Conditions;
using System.Security.Principal;

namespace FluxTester
{
	partial class GlobTests
	{
		/// <summary>
		/// Runs bend tech on C149323.dxf for machine 120057 and swaps the die on the first op's
		/// second mount. It checks that the op state reports DieOverload, then that applying "Wider
		/// Die" from the glob removes that option.
		/// </summary>
		[Flit.Test (2135, "Wider die option should be displayed in die glob when 'die overload' error is reported", Type = Flit.TestType.Normal)]
		public void Test_C149324 ()
		{
			var win = PerformBendTech (tData + "bendtooling/C149323.dxf", "120057");
			// Selecting through the script hub targets Mounts[1] directly, with no screen
			// coordinates involved.
			RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[1], Flux.EModifiers.None);");

			var glob = WaitForGlob(null);
			var btn = glob.FindFirstDescendant (a => a.ByName ("Change Tool"));
			Flit.Assert.IsNotNull (btn, "Change tool button not found");
			btn.Click ();

			var dlg = FindElement (() => MainWin.FindFirstChild (a => a.ByName ("BReplaceToolDlg")));
			Flit.Assert.IsNotNull (dlg, "Replace tool dialog not opened");

			// Filters the tool list to EV004; the short sleep lets the list refresh before its
			// position is read.
			dlg.FindFirstChild (a => a.ByClassName ("FXSearchBox")).FindFirstChild (a => a.ByControlType (ControlType.Edit)).AsTextBox ().Text = "EV004";
			Thread.Sleep (100);

			var clickPt = dlg.FindFirstChild(a => a.ByClassName("ScrollViewer")).FindFirstChild().GetClickablePoint();
			// Point is a struct held in a local, so Offset moves clickPt in place, 70 pixels above
			// the clickable point of the list's first child.
			clickPt.Offset(0, -70);
			MouseClick(clickPt);
			// The script stores the first op's State as a string in result, and the returned text
			// must contain DieOverload.
			var t = RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].State.ToString();");
			Flit.Assert.True (t.Contains ("DieOverload"));

			// Reselects the same mount so a fresh glob is shown for the overloaded setup.
			RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[1], Flux.EModifiers.None);");
			glob = WaitForGlob(null);
			var opt = glob.FindFirstDescendant (a => a.ByName ("Wider Die"));
			Flit.Assert.IsNotNull (opt, "Wider Die option not displayed");
			opt.Click ();

            // Fetches the glob again after Wider Die was applied; the option's absence is the pass
            // condition.
            glob = WaitForGlob(null);
			opt = glob.FindFirstDescendant (a => a.ByName ("Wider Die"));
			Flit.Assert.True (opt == null);
		}

		/// <summary>
		/// Selects two bendlines, holding left Shift on the second click to add it to the
		/// selection. It sets 10 in the composite glob and asserts that no Explode element exists.
		/// </summary>
		[Flit.Test (2138, "Explode option should NOT be displayed in composite glob when multiple large radius bends are selected together", Type = Flit.TestType.Normal)]
		public void Test_C145376 ()
		{
			var win = OpenFile (tData + "06.02.dxf");
			// Converts the two drawing positions (30,405) and (89,408) into screen points on the
			// two bendlines.
			var pts = MeasurePtsToPixel ([new Measure(30, 405), new Measure (89, 408)]);

			MouseClick (pts [0]);
			MouseClick (pts [1], (KeyShort)VirtualKeyShort.LSHIFT);
			var glob = WaitForGlob (win);
			Flit.Assert.IsNotNull (glob, "Bendline glob not opened.");

			// Index [1] takes the second edit box among the glob's direct children, so the glob
			// must expose at least two.
			var composite = glob.FindAllChildren (a => a.ByControlType (ControlType.Edit)) [1].AsTextBox ();
			composite.Text = "10";
			// Tab commits the typed value before Escape dismisses the glob.
			Type (KeyShort.TAB);
			Type (KeyShort.ESCAPE);

            Flit.Assert.True(glob.FindFirstDescendant(a => a.ByName("Explode")) == null);
		}

        /// <summary>
        /// Enters 3 and then 4 into the same bendline's glob. Explode must be absent after 3 and
        /// present after 4 and a further click.
        /// </summary>
        [Flit.Test (2139, "Explode option should be displayed in bendline glob for large radius bends", Type = Flit.TestType.Normal)]
        public void Test_C145351()
        {
            var win = OpenFile(tData + "06.02.dxf");
			var pts = MeasurePtsToPixel([new Measure(30, 405)]);

			MouseClick(pts[0]);
			var glob = WaitForGlob(win);
			Flit.Assert.IsNotNull(glob, "Bendline glob not opened.");

			var composite = glob.FindAllChildren(a => a.ByControlType(ControlType.Edit))[1].AsTextBox();
			composite.Text = "3";
			Type(KeyShort.TAB);
			Type(KeyShort.ESCAPE);

			Flit.Assert.True(glob.FindFirstDescendant(a => a.ByName("Explode")) == null);

            MouseClick(pts[0]);
            glob = WaitForGlob(win);
            Flit.Assert.IsNotNull(glob, "Bendline glob not opened.");

            composite = glob.FindAllChildren(a => a.ByControlType(ControlType.Edit))[1].AsTextBox();
            composite.Text = "4";
            Type(KeyShort.TAB);
            Type(KeyShort.ESCAPE);

			// The new click does not refresh glob, so the Explode search runs on the element found
			// at the second WaitForGlob.
			MouseClick(pts[0]);
			Flit.Assert.IsNotNull(glob.FindFirstDescendant(a => a.ByName("Explode")), "Explode option not displayed.");
        }

        /// <summary>
        /// Changes the machine from the document tab's prompt to 120057, closes and reopens the
        /// part, and checks the tab text after bend tech.
        /// </summary>
        [Flit.Test (4516, "C167518: Flux will remember the last bend machine used, when changing it from document tab", Type = Flit.TestType.Normal)]
        public void Test_C167518()
        {
			// Closes open parts only when Flux is already running, so the document panel starts
			// empty.
			if(IsRunning()) CloseAllParts();
            PerformBendTech(tData + "00.01.dxf", "120315");
			var docsPanel = MainWin.FindFirstChild(a => a.ByClassName("ScrollViewer"));
			FlaUI.Core.AutomationElements.AutomationElement el = docsPanel.FindAllChildren().First(a => a.Name.Contains("00.01"));
			Flit.Assert.IsNotNull(el, "part not displayed.");

			var r = el.BoundingRectangle;
			// Clicks 5 pixels inside the tab's bottom-right corner; for a tab at X=100 with
			// Width=200, the click lands at X=295.
			MouseClick(r.X + (r.Width - 5), r.Y + (r.Height - 5));
			docsPanel.FindFirstChild(a => a.ByClassName("FXPromptBox")).FindFirstChild(a => a.ByControlType(ControlType.Edit)).AsTextBox().Text = "120057";
			Type(KeyShort.RETURN);

			CloseAllParts();
			OpenFile(tData + "00.01.dxf");

			// Pressing 'b' runs bend tech on the reopened part without naming a machine, so the
			// tab must show the remembered one.
			Type('b');
			var txt = FindElement(() => docsPanel.FindFirstChild(a => a.ByClassName("TextBlock")));
			Flit.Assert.True (txt.Name.Contains ("5130 6A B23"));
        }

		/// <summary>
		/// Replaces the first mount's tool with OW320 R1.6, then compares the gap result before and
		/// after a Ctrl+Z undo.
		/// </summary>
		[Flit.Test (4520, "C200340: Flux allows users to create a bending window with blade tools and adapters", Type = Flit.TestType.Normal)]
		public void Test_C200340 ()
		{
			PerformBendTech (tData + "00.01.dxf", "120057");
			RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[0], Flux.EModifiers.None);");

            var glob = WaitForGlob(null);
			var btn = glob.FindFirstDescendant (a => a.ByName ("Change Tool"));
			Flit.Assert.IsNotNull (btn, "Change tool button not found");
			btn.Click ();

			var dlg = FindElement (() => MainWin.FindFirstChild (a => a.ByName ("BReplaceToolDlg")));
			dlg.FindFirstChild (a => a.ByClassName ("FXSearchBox")).FindFirstChild (a => a.ByClassName ("TextBox")).AsTextBox ().Text = "OW320 R1.6";
			// Waits 300 ms, longer than the other tests, before reading the filtered list's
			// position.
			Thread.Sleep (300);

			var clickPt = dlg.FindFirstChild(a => a.ByClassName("ScrollViewer")).FindFirstChild().GetClickablePoint();
			// The click goes 50 pixels below the first list child's clickable point.
			clickPt.Offset(0, 50);
			MouseClick(clickPt);

			AddGapAndCompare ('A');
			// Undoes the last step so the 'B' comparison runs on the state before it.
			Type ('z', KeyShort.CONTROL);
			AddGapAndCompare ('B');
		}

		/// <summary>
		/// Sheet-metallizes a STEP part with many holes for machine 120057 and compares the
		/// bend-tech dump with C148117.txt.
		/// </summary>
		[Flit.Test (2141, "Flux should sheet metallize a part with large number of holes correctly", Type = Flit.TestType.Normal)]
		public void Test_C148117 ()
		{
			OpenFile (tData + "bendtooling/C148117.stp");
			ConfigureMachine ("120057");
			Type ('b');
			// Polls without limit every 2 seconds until the command bar has a child whose name
			// matches "add" by EqualsIC. Any exception from the lookup is swallowed and retried.
			while (true) {
				try {
					FindElement (() => MainWin.FindFirstChild ("CmdBar").FindAllChildren ().First (a => a.Name.EqualsIC ("add")));
					break;
				} catch {
					Thread.Sleep (2000);
				}
			}

			DumpBendTech ("");
			Flit.Assert.AreTextFilesEqual (tData + "bendtooling/C148117.txt", tempPath + "temp.txt");
		}

		/// <summary>
		/// Runs bend tech with no machine argument and compares the dump with the stored C149223
		/// result.
		/// </summary>
		[Flit.Test (2142, "Flux should NOT consider a small angle bend with large radius as bump bend", Type = Flit.TestType.Normal)]
		public void Test_C149223 ()
		{
			PerformBendTech (tData + "bendtooling/C149223.dxf");
			DumpBendTech ("");
			Flit.Assert.AreTextFilesEqual (tData + "bendtooling/C149223.txt", tempPath + "temp.txt");
		}

		/// <summary>
		/// Opens the .fxdiag file, sends 'c' and Return, and passes only if Flux has not crashed.
		/// </summary>
		[Flit.Test (4521, "C39255: Flux generates NC code for a 3066 machine without crash", Type = Flit.TestType.Normal)]
		public void Test_C162810()
		{
			OpenFile(tData + "Fold-02.fxdiag");
			Type('c');
			Type(KeyShort.RETURN);
			Flit.Assert.False(FluxCrashed(), "FluxCrashed ()");
		}

		/// <summary>
		/// The input comes from the Test_C84226 folder, but the reference is the Test_C13196 file.
		/// </summary>
		[Flit.Test (4522, "C13196: Large radius bends with angle 180/0 degrees (hem bends) should be treated as radius bends and not hem bends", Type = Flit.TestType.Normal)]
		public void Test_C84226 ()
		{
			PerformBendTech(tData + @"Test_C84226\Bump bend.dxf");
			DumpBendTech ("");
			Flit.Assert.AreTextFilesEqual(tData + @"BendTooling/Test_C13196/test.txt", tempPath + "temp.txt");
		}

		/// <summary>
		/// Loads CustomDB.csv into the bend deductions database and picks the KRB200 tool for bend
		/// 1. It expects the tooltip "1 (Custom)".
		/// </summary>
		[Flit.Test (4523, "C38309: Custom deduction values are used for Rollbend", Type = Flit.TestType.Normal)]
		public void Test_C162807()
		{
			OpenFlux(false, "");
			var main = MainWin;
            var dlg = OpenFluxDlg(FluxDBDlg.BendDeductions);
			dlg.FindFirstChild(a => a.ByAutomationId("cAction")).Click();
			Type('b');

            var settings = new RetrySettings
            {
                Timeout = System.TimeSpan.FromSeconds(10),
                Interval = System.TimeSpan.FromSeconds(1)
            };
            // Polls once a second for up to 10 seconds for an element named Open under the main
            // window.
            var res = Retry.Find(() => main.FindFirstDescendant(a => a.ByName("Open")), settings);
            res.FindFirstDescendant(a => a.ByName("All locations")).Click();
            // Typing the folder path after focusing "All locations" and pressing Return navigates
            // the file dialog to the test data.
            Type(tData + "Test_C162807");
			Type(KeyShort.RETURN);
			FindElement(() => res.FindFirstDescendant(a => a.ByControlType(ControlType.Edit).And(a.ByName("File name:")))).Click();
			Type("CustomDB.csv");
			Type(KeyShort.RETURN);
			Type(KeyShort.ESCAPE);
			PerformBendTech(tData + "Test_C162807\\1.0038_1mm_90B0.dxf");

			var nav = ExpandBendNavigator();
			// Takes the X of the navigator's "1" column and the Y of its "Die" row, so the click
			// hits the die cell of bend 1.
			int x = nav.FindFirstDescendant(a => a.ByText("1")).GetClickablePoint().X;
			int y = nav.FindFirstDescendant(a => a.ByName("Die")).GetClickablePoint().Y;
			MouseClick(new Point(x, y));

			var glob = WaitForGlob(null);
			var btn = glob.FindFirstDescendant (a => a.ByName ("Change Tool"));
			btn.Click ();

			var dlg2 = FindElement (() => MainWin.FindFirstChild (a => a.ByName ("BReplaceToolDlg")));
			dlg2.FindFirstChild (a => a.ByClassName ("FXSearchBox")).FindFirstChild (a => a.ByClassName ("TextBox")).AsTextBox ().Text = "KRB200";
			Thread.Sleep (100);

			var clickPt = dlg2.FindFirstChild(a => a.ByClassName("ScrollViewer")).FindFirstChild().GetClickablePoint();
			clickPt.Offset(0, -50);
			MouseClick(clickPt);
			// Moves the pointer to the top screen edge in the same column, where the
			// custom-deduction tooltip is looked for.
			MouseMove(new Point(x, 0));

			Flit.Assert.IsNotNull(FindTooltip("1 (Custom)"), "Tooltip not displayed");
		}

		[Flit.Test (4524, "Flux should try to use the preferred hemming block position specified in settings", Type = Flit.TestType.Normal)]
		public void Test_C84223 ()
		{
			try {
				// Writes settings with HemPosition:Center, the preference under test.
				Utils.SetFluxSettings ("(FluxSettings){ Bend:{ ACBSystems:[ Laser Wireless Classic ] ACB2SensorLength:750  HemPosition:Center }Env:{ Language:EN  Unit:MM }}");
				// Clears Flux.FX.Settings and unloads all machines after the new settings are
				// written.
				Utils.RunScript ("Flux.FX.Settings = null; Flux.Machine.UnloadAll ();");
				Utils.OpenFile (tData + "00.04.dxf");
				// The thickness is set to 1.5 before bend tech; the sleep gives the change time to
				// apply before 'b' is sent.
				SetThickness (1.5);
				Thread.Sleep (1000);
				Type ('b');
				DumpBendTech ("");
				Flit.Assert.AreTextFilesEqual (tData + @"BendTooling/Test_C84223/test.txt", tempPath + "temp.txt");
			} finally {
				ResetFluxData (false);
			}
		}

        /// <summary>
        /// Uses the same Center preference on 00.04.dxf at its default thickness, where a different
        /// hem position is expected, and compares with test2.txt.
        /// </summary>
        [Flit.Test (4525, "Flux should use a different hemming position if the preferred position is infeasible", Type = Flit.TestType.Normal)]
        public void Test_C84224 ()
        {
            try {
                Utils.SetFluxSettings ("(FluxSettings){ Bend:{ ACBSystems:[ Laser Wireless Classic ] ACB2SensorLength:750  HemPosition:Center }Env:{ Language:EN  Unit:MM }}");
                Utils.RunScript ("Flux.FX.Settings = null; Flux.Machine.UnloadAll ();");
                Utils.OpenFile (tData + "00.04.dxf");
                Type ('b');
                DumpBendTech ("");
                Flit.Assert.AreTextFilesEqual (tData + @"BendTooling/Test_C84224/test2.txt", tempPath + "temp.txt");
            } finally {
                ResetFluxData (false);
            }
        }

        /// <summary>
        /// Installs catalog 2 and the FBD-8025 machine, then switches an 11520 part from 120057 to
        /// 1520004 through the tab prompt. It checks that there is no crash and the expected tab
        /// name.
        /// </summary>
        [Flit.Test (5007, "Flux should switch machines without crashing", Type = Flit.TestType.Destructible)]
        public void Test_C84458 ()
        {
            OpenFlux(false, "");
			Utils.InstallCatalog(2);
			var dlg = OpenFluxDlg(FluxDBDlg.Machines);
			dlg.FindFirstChild(a => a.ByClassName("FXSearchBox")).FindFirstChild(a => a.ByControlType(ControlType.Edit)).AsTextBox().Text = "FBD-8025";
			dlg.FindFirstChild("cAvailable").FindFirstDescendant(a => a.ByName("FBD-8025")).Click();
			dlg.FindFirstChild("cInstall").Click();
			dlg.FindFirstChild().Click();

			PerformBendTech(tData + "11520.fx", "120057");
			var docsPanel = MainWin.FindFirstChild(a => a.ByClassName("ScrollViewer"));
			// Uses the first TextBlock in the documents panel as the part's tab and clicks 5
			// pixels inside its bottom-right corner to open the prompt.
			var r = docsPanel.FindFirstChild(a => a.ByClassName("TextBlock")).BoundingRectangle;
			MouseClick(r.X + (r.Width - 5), r.Y + (r.Height - 5));
			docsPanel.FindFirstChild(a => a.ByClassName("FXPromptBox")).FindFirstChild(a => a.ByControlType(ControlType.Edit)).AsTextBox().Text = "1520004";
			Type(KeyShort.RETURN);

			Flit.Assert.False (FluxCrashed (), "FluxCrashed ()");
			// The tab name must list part, material, thickness and the FBD-8025 machine, separated
			// by bullets.
			Flit.Assert.IsNotNull (docsPanel.FindFirstChild (a => a.ByName ("11520 • Steel • 1.5mm • FBD-8025")), "Tooling is not done for Amada Machine");
		}
	}
}
