/*
 * UI tests for the fold-tech auto-tooling step, driven through FlaUI. Each test opens a drawing
 * with Utils.PerformFoldTech, expands the bend navigator and selects a bend or leg by its text. It
 * then either waits for the popup glob and checks a field, or hovers a navigator cell and expects
 * a tooltip. The static helpers follow the same path and assume Flux already shows the fold-tech
 * view. The two one-field structs let helpers take an element by ref.
 */
namespace FluxTester
{
    using FlaUI.Core;
    using FlaUI.Core.AutomationElements;
    using FlaUI.Core.Conditions;
    using FlaUI.Core.Definitions;
    using FlaUI.Core.Tools;
    using FlaUI.Core.WindowsAPI;
    using FlaUI.Core.Input;
    using FlaUI.UIA3;
    using FlaUI.UIA3.Converters;
    using System;
    using System.IO.Compression;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Flit;

	partial class FoldTech
	{
		/// <summary>
		/// These paths are copied from Utils once, when the class is first used, so later changes
		/// to the Utils values are not seen here.
		/// </summary>
		static string tData = Utils.tData;
		static string fluxPath = Utils.fluxPath;
		static string tempPath = Utils.tempPath;
		static string fluxDataPath = Utils.fluxDataPath;

		/// =========================================================
		/// <summary>rotation should be disabled */
		/// </summary>

		internal static void CheckRotationAngle (string rotAngle)
		{
			var nav = Utils.ExpandBendNavigator ();
			var leg = nav.FindFirstDescendant (a => a.ByName ("U"));
			leg.DoubleClick ();
			var glob = Utils.WaitForGlob ();
			// Reads the first TextBox anywhere in the glob and compares it by exact string
			// equality, so "90" and "90.0" count as different.
			var t = glob.FindFirstDescendant (a => a.ByClassName ("TextBox")).AsTextBox ().Text;
			Assert.True (t == rotAngle);
		}
		/// =========================================================
		/// <summary>Flux should let the edit value in navigator bend and show the tooltip warnings</summary>

		private static void CheckBendValueTooltip (string value, string toolTipMsg, ref WindowContext context)
		{
			var nav = Utils.ExpandBendNavigator ();
			var leg = nav.FindFirstDescendant (e => e.ByName ("4"));
			leg.DoubleClick ();

			// Unlike the other helpers, this one waits for the glob inside the window carried in
			// the context.
			var glob = Utils.WaitForGlob (context.w);
			glob.FindFirstChild (f => f.ByControlType (ControlType.Edit)).AsTextBox ().Text = value;
			// Clicking the glob's first child takes focus off the edit box before the pointer
			// moves to the navigator cell.
			glob.FindFirstChild ().Click ();

			// Hovering the cell at bend "4" in the "Blade" column is what makes the tooltip appear
			// for FindTooltip.
			Utils.MouseMoveAtNavigator ("4", "Blade");

			Assert.IsNotNull (Utils.FindTooltip (toolTipMsg), "Tool tip not displayed.");
		}

		/// =========================================================
		/// <summary>To restore ergo center to <No> */
		/// </summary>

		internal static void RestoreErgoCenter ()
		{
			var w = Utils.MainWin;
			Utils.Type ("w");
			var workflow = Utils.FindElement (() => w.FindFirstChild ("WorkflowPanel"), 0.2, 5);
			// First throws when no workflow step name starts with "Fold Tech".
			var foldStep = workflow.FindAllChildren ().First (a => a.Name.StartsWith ("Fold Tech"));
			Utils.MouseClick (foldStep.GetClickablePoint (), Utils.KeyShort.CONTROL);

			//find first child not working so recognizing with name
			workflow.FindFirstChild ().FindFirstChild (r => r.ByName ("Yes")).Click ();
			// The short pause lets the "Yes" click land before Escape dismisses the panel.
			Thread.Sleep (100);
			Utils.Type (Utils.KeyShort.ESCAPE);
		}

		/// <summary>
		/// The struct wraps a single element so a helper can receive the navigator by ref.
		/// </summary>
		[StructLayout (LayoutKind.Auto)]
		struct NavigatorContext
		{
			public AutomationElement nav;
		}

		[StructLayout (LayoutKind.Auto)]
		struct WindowContext
		{
			public AutomationElement w;
		}

		private static void CheckRetractHorns (string bendNo, ref NavigatorContext context)
		{
			var retractHorn = context.nav.FindFirstDescendant (b => b.ByText (bendNo));
			retractHorn.Click ();
			// The bend is selected first, then the cell in its "Blank-holder" column is clicked to
			// open that cell's glob.
			Utils.MouseClickAtNavigator (bendNo, "Blank-holder");

			var glob = Utils.WaitForGlob ();

			// If the RetractHorns combo is not yet a child, clicking Advanced reveals it, and
			// FindElement then polls until it appears.
			if (glob.FindFirstChild ("RetractHorns") == null)
				glob.FindFirstChild (e => e.ByName ("Advanced")).Click ();
			var retract = Utils.FindElement (() => glob.FindFirstChild ("RetractHorns")).AsComboBox ();
			// The pattern passes for either "Left" or "Right", and any other text, including
			// empty, fails.
			Assert.True (retract.SelectedItem.Text is "Left" or "Right", "retract.SelectedItem.Text is \"Left\" or \"Right\"");
		}

		[Test (5503, "Bends that are not possible should be skipped in auto-tooling", Type = TestType.UI)]
		public void Test_C239426()
		{
			var art = Utils.PerformFoldTech (tData + "01.03.geo", "112003");

			string[] bendnumbers = ["3", "4", "5"];

			for (int i = 0; i < bendnumbers.Length; i++)
			{
				// For each of bends 3, 4 and 5 the pointer rests on the bend's cell for one
				// second, and "Bend Skipped" must then be shown.
				var bendcol = art.FindFirstDescendant (a => a.ByText (bendnumbers[i]));
				var nump = bendcol.GetClickablePoint ();

				Utils.MouseMove (nump);
				Thread.Sleep (1000);
				Assert.IsNotNull (Utils.FindTooltip ("Bend Skipped"), "tool tip not displayed");
			}
		}

		[Test (5504, "Pre-bend limit for hem bend in manual steps", Type = TestType.UI)]
		public void Test_C242992()
		{
			/* open file */
			var fluxArt = Utils.PerformFoldTech (tData + "00.07.dxf", "112003");

			/* navigate to bend 1 */
			var nav = Utils.ExpandBendNavigator ();
			var leg = nav.FindFirstDescendant (a => a.ByText ("1"));
			leg.DoubleClick ();

			/* retriving the glob and prebends option */
			var glob = Utils.WaitForGlob ();

			var prebends = glob.FindFirstChild (a => a.ByName ("Pre-bending").And (a.ByControlType (ControlType.CheckBox))).AsCheckBox ();
			// Click toggles the box from its current state and does not force it on.
			prebends.Click ();

			var method = fluxArt.FindFirstDescendant (a => a.ByText ("Manual bend"));
			// When no "Manual bend" text exists, the null-conditional skips the button click.
			method?.Parent.FindFirstChild (a => a.ByControlType (ControlType.Button)).Click ();

			/* mouseover prebendangle texbox and checking the warning message */
			var presptangle = fluxArt.FindFirstDescendant (a => a.ByAutomationId ("PrebendAngle"));
			var ptangle = presptangle.GetClickablePoint ();
			Utils.MouseMove (ptangle);

			// The tooltip text, including its double spaces, must match exactly; it announces the
			// 144 limit that is checked below.
			Assert.IsNotNull (Utils.FindTooltip ("1  ►  144"), "tool tip not displayed");

			/* enter random text grater than dont put bend angle and it should be set to 144 */
			glob.FindFirstChild ("PrebendAngle").AsTextBox ().Text = "145";
			// Return commits the typed value. Re-reading the box shows the clamped result, so 145
			// must come back as 144.
			Utils.Type (Utils.KeyShort.RETURN);
			Assert.AreEqual (glob.FindFirstChild ("PrebendAngle").AsTextBox ().Text, "144");
		}

		/// =========================================================
		/// <summary>Flux should limit the part width for ergonomic centering */
		/// </summary>

		[Test (5500, "Flux should limit the part width for ergonomic centering", Type = TestType.UI)]
		public void Test_C214235()
		{
			/* open Files */
			Utils.PerformFoldTech (tData + "partwidth.geo", "112004");

			var nav = Utils.ExpandBendNavigator ();
			var leg = nav.FindFirstDescendant (a => a.ByText ("L"));
			leg.DoubleClick ();

			var glob = Utils.WaitForGlob ();
			var ergo = glob.FindFirstChild ("ErgoSide1").AsComboBox ();

			// For this part the ergonomic centering must remain at "<No>".
			Assert.True (ergo.SelectedItem.Text == "<No>");
		}


		/// =========================================================
		/// <summary>Part - ENW tool collision should be indicated in fold navigator */
		/// </summary>
		/// 
		[Test (5501, "Part - ENW tool collision should be indicated in fold navigator", Type = TestType.UI)]
		public void Test_C239428()
		{
			Utils.PerformFoldTech (tData + "00.03.dxf", "112003");

			var nav = Utils.ExpandBendNavigator ();
			var leg = nav.FindFirstDescendant (a => a.ByText ("1"));
			leg.Click ();

			// The names are swapped: x holds the Y of the "Blank-holder" column and y holds the X
			// of bend "1". MouseClick(y, x) therefore hits the cell where that row meets that
			// column.
			var x = nav.FindFirstDescendant (a => a.ByName ("Blank-holder")).GetClickablePoint ().Y;
			var y = nav.FindFirstDescendant (a => a.ByName ("1")).GetClickablePoint ().X;

			Utils.MouseClick (y, x);

			var glob = Utils.WaitForGlob ();
			var combo = glob.FindFirstChild (a => a.ByControlType (ControlType.ComboBox)).AsComboBox ();
			combo.Select ("ENW tool");
			// Parking the pointer at the screen origin makes the next hover a fresh entry into the
			// cell, so the tooltip can appear again.
			Utils.MouseMove (new System.Drawing.Point (0, 0));
			Utils.MouseMoveAtNavigator ("1", "Blank-holder");

			Assert.IsNotNull (Utils.FindTooltip ("Collision with ENW tool"), "Tool tip not displayed.");
		}
	}
}
