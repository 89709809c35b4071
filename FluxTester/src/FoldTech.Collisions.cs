/*
 * UI-automation tests for fold tooling in Flux, driven through FlaUI and the shared Utils helpers.
 * Each test loads or scripts a part, runs fold tech on a numbered machine (often inside a
 * TmpMachine using block), and may then work the bend navigator and the floating "glob" panels
 * with mouse and keyboard. Results are checked in one of four ways: a script whose result variable
 * comes back as a string, a steps dump compared against a reference file in tData, a
 * console-history dump searched for a message, or a rendered bitmap. Several tests reuse the same
 * temp.txt under tempPath, so each one deletes or overwrites it before dumping.
 */
using Flit;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.WindowsAPI;
using FlaUI.Core.Input;
using System.Collections.Generic;
using FlaUI.Core.Definitions;
using System;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Threading;
using System.Drawing;
using System.Runtime.Intrinsics.X86;
using FlaUI.Core.Conditions;
using FlaUI.Core.Tools;
using SysTimer = System.Timers.Timer;

namespace FluxTester
{
	partial class FoldTech
    {
		/// <summary>
		/// The script builds a 500 x 150 rectangle of 2 mm DC01 with one bendline at y = 130,
		/// leaving a 20 mm strip beyond the bend, then folds it on machine 112004 with no part-file
		/// import.
		/// </summary>
		[Test ( 243, "C30748: Part too small error should NOT be reported for B37 machine", Type = TestType.KnownFailure )]
		public void Test_C149294 ()
        {
            // Flux is opened as a non-admin user before any script runs.
            Utils.OpenFlux(admin: false);
			//resetting to default B37 settings
			using (var m=new Utils.TmpMachine("112004"))
            {
				//resetting part to default
				List<string> lines = new List<string>()
										{
											$"var part = new Flux.Part {{ Dwg = new Flux.Drawing2 () }}; part.Info.Unit = Flux.FX.DefaultUnit; part.Info.MatlName = \"DC01\"; part.Info.Thickness = 2; Flux.Hub.Edit (part);",
											$"part.Dwg.Add (Flux.Pline.MakeRectangle(new Flux.Bound2(0, 0, 500, 150)));",
											$"var b = new Flux.E2Bendline (new List<Flux.Point2> {{new Flux.Point2 (0, 130), new Flux.Point2 (500, 130)}}, 1.3, 2, 2);",
											$"part.Dwg.Entities.Add (b);",
											$"part.DoFoldTo3D();",
											$"part.DoSwitchToFolding (Flux.EDoFlags.Default, Flux.FoldMachine.Get(\"112004\"));",
											$"Flux.PartEditor.Current.Skin = Flux.EPartView.FoldCAM;"
										};
				// The script ends by switching the editor skin to FoldCAM, so the bend navigator
				// is present for the check below.
				Utils.RunScript ( lines );
				var main = Utils.MainWin;

				var fr = Utils.ExpandBendNavigator ();

				// The test passes once the navigator expands; no collision state is queried.
				Assert.IsNotNull ( fr, "Fold tech not created" );
			} 
		}

		[Test ( 244, "C13878: Part rotor clamp collision should be reported", Type = TestType.Regression )]
		public void Test_C84316 ()
		{
			// The returned window is passed to WaitForGlob later so the panel is searched under
			// it.
			var window=Utils.PerformFoldTech ( Utils.tData + "C11657.geo", "112003");

			var fr = Utils.ExpandBendNavigator ();

			// Selecting column R3 first puts the scene click below on that rotation.
			var r3 = fr.FindFirstDescendant ( a => a.ByName ( "R3" ) );
			r3.Click ();

			// The camera is set to the top view with the two angles, then zoomed on model point
			// (0, -1133, 327), and that same point is turned into screen pixels so the click lands
			// on it.
			Utils.ChangeSceneView ( Utils.View.Top, -60, 45);
			Utils.ZoomScene ( 0, -1133, 327, 4);
			var p = Utils.MeasurePtToPixel ( new Utils.Measure ( 0, -1133, 327 ) );
			Utils.MouseClick ( p );

			var glob = Utils.WaitForGlob ( window );
			var rotation = glob.FindFirstChild(a => a.ByName("Rotation"));
			Assert.IsNotNull ( rotation, "Rotation glob not opened" );

			// The X-Offset label and its text box are sibling children; the box is taken as the
			// third element after the label in the flat child list, so a change in panel layout
			// breaks this index.
			var t = glob.FindFirstChild(a => a.ByName("X-Offset"));
			var l = glob.FindAllChildren ().ToList ();
			int idx = l.IndexOf( t );
			var xOffsetTB = l[idx + 3];

			// Return commits the new offset of 0 so the rotation is recomputed before its state is
			// read.
			xOffsetTB.AsTextBox ().Text = "0";
			Utils.Type ( Utils.KeyShort.RETURN );

			// The script assigns result, and RunScriptWithOutput returns that value as a string;
			// here it is the state of the last rotation.
			var res = Utils.RunScriptWithOutput ( "var result = Flux.PartEditor.Current.Part.FoldTech.Rotations.Last ().State.ToString();" );

			Assert.True ( "RotorCrash" == res );

			// The hover point takes its X from the R3 column and its Y from the Part-handling row,
			// which is the navigator cell whose tooltip reports the clamp collision.
			var r = new Point ( fr.FindFirstDescendant ( a => a.ByName ( "R3" ) ).GetClickablePoint ().X, fr.FindFirstDescendant ( a => a.ByName ( "Part-handling" ) ).GetClickablePoint ().Y );
			Utils.MouseMove ( r );

			var tooltip = Utils.FindTooltip ( "Collision with rotary clamp" );
			Assert.IsNotNull ( tooltip, "Tooltip not displayed" );
		}

		[Test ( 245, "C29954: X feed strategy should be simulated correctly", Type = TestType.Regression )]
		public void Test_C148150 ()
		{
			var window = Utils.PerformFoldTech ( Utils.tData + "c29954.geo", "112003");

			var fr = Utils.ExpandBendNavigator ();

			var r1 = fr.FindFirstDescendant ( a => a.ByName ( "1" ) );
			r1.DoubleClick ();

			var glob = Utils.WaitForGlob ( window );
			var bend = glob.FindFirstChild ( a => a.ByName ( "Bend 1" ) );
			Assert.IsNotNull ( bend, "" );
			// The strategy box is the second combo box in the panel (index 1); its default must be
			// "2 Blades" before it is changed to X-Feed.
			var strategy = glob.FindAllChildren (a => a.ByControlType( ControlType.ComboBox))[1].AsComboBox () ;
			Assert.True ( strategy.SelectedItem.Text == "2 Blades" );

			strategy.Select ( "X-Feed" );

			strategy.Collapse ();

			Utils.CloseGlob ( glob );

			// The old dump is deleted first so the comparison cannot pass on a file left by an
			// earlier test.
			if (File.Exists ( tempPath + "temp.txt" ))
				File.Delete ( tempPath + "temp.txt" );

			// The path is put into a verbatim C# string inside the script, so backslashes in
			// tempPath pass through unescaped.
			Utils.RunScript($"Flux.PartEditor.Current.Part.FoldTech.DumpSteps (@\"{tempPath + "temp.txt"}\");");
			Utils.WaitForFileExists (timeout: 10);

			Assert.AreTextFilesEqual ( Utils.tData+"Test_C148150.txt", tempPath + "temp.txt" );
		}

		[Test ( 246, "C9993: Part BH collision should be reported", Type = TestType.Regression )]
		public void Test_C122285 ()
        {
			using (var m=new Utils.TmpMachine ( "110005" ) )
            {
				var window = Utils.PerformFoldTech ( Utils.tData + "00.18.dxf", "110005");

				var fr = Utils.ExpandBendNavigator ();

				// The clickable point of column 6 supplies the X used for both clicks: first to
				// select bend 6, then on the Blank-holder row.
				var p= fr.FindFirstDescendant ( a => a.ByName ( "6" ) ).GetClickablePoint ();

				Utils.MouseClick ( p );//select b6

				Utils.MouseClick ( p.X, fr.FindFirstDescendant ( a => a.ByName ( "Blank-holder" ) ).GetClickablePoint ().Y, true );//use b6 bg

				var glob = Utils.WaitForGlob ( window );
				var d = glob.FindFirstChild ( a => a.ByName ( "BH: Bend 6" ) );
				Assert.IsNotNull ( d, "BH glob not opened" );

				// Horn Retract only shows once the Advanced section is expanded, so Advanced is
				// clicked only when that control is missing.
				if (glob.FindFirstChild ( a => a.ByName ( "Horn Retract" ) ) == null)
					glob.FindFirstChild ( a => a.ByName ( "Advanced" ) ).Click ();

				// The extraction strategy is the third combo box (index 2); its default "Both" is
				// checked and then switched to None.
				var strategy = glob.FindAllChildren ( a => a.ByControlType ( ControlType.ComboBox ) )[2].AsComboBox ();
				//auto extraction (None/Both) should be selected by default
                Assert.AreEqual ( strategy.SelectedItem.Name ,  "Both"  );
				strategy.Select ( "None" );

				strategy.Collapse ();

				// The two op states are joined with no separator, so the expected text is
				// "UJawCrash" for Ops[4] followed by "UJawCrash, BGUnnecessary" for Ops[5].
				var res = Utils.RunScriptWithOutput ( "var result = Flux.PartEditor.Current.Part.FoldTech.Ops[4].State.ToString() + Flux.PartEditor.Current.Part.FoldTech.Ops[5].State.ToString();" );

				Assert.AreEqual ( "UJawCrashUJawCrash, BGUnnecessary", res );
			}
        }

		[Test ( 258, "C32599: Flux should NOT crash when fold tooling is performed for specified part", Type = TestType.Crasher )]
		public void Test_C150481 ()
		{
			Utils.PerformFoldTech ( Utils.tData + "C32599.stp", "112003");

			// A crash is checked straight after fold tech, before the navigator is touched.
			Assert.False ( Utils.FluxCrashed ( true ), "Utils.FluxCrashed ()");

			var fr = Utils.ExpandBendNavigator ();

			Assert.IsNotNull ( fr, "" );
		}

		[Test ( 268, "KB40 pallet for part load should be enabled only when KB40 loader and BGs for centering are enabled", Type = TestType.Regression )]
		public void Test_C150504 ()
		{
			// The doubled braces in the interpolated string produce literal braces in the settings
			// text; each run below flips exactly one flag with Replace, so either KB40 off or the
			// blank-holder off must leave QPallet null.
			string settingsVaribles = $"(FoldCAMSettings){{ UsingKB40:True  HasFoldRobot:True  OpDefault:{{ FGXSlack:0.05 }} ZBWConfig:{{ BGInstalled:True  ZbwBLPosition:Backward  ZbwBRPosition:Backward }}}}";
			//performing fold tech with KB40 disabled
			var window = Utils.PerformFoldTech ( tData + "03.01.dxf", "112003", settingsVaribles.Replace ("UsingKB40:True", "UsingKB40:False"));

			var res = Utils.RunScriptWithOutput ( "var result = (Flux.PartEditor.Current.Part.FoldTech.QPallet != null).ToString();" );
			Assert.AreEqual ( res, "False" );

			//performing fold tech with BG disabled
			window = Utils.PerformFoldTech ( tData + "03.01.dxf", "112003", settingsVaribles.Replace ( "BGInstalled:True", "BGInstalled:False" ) );

			res = Utils.RunScriptWithOutput ( "var result = (Flux.PartEditor.Current.Part.FoldTech.QPallet != null).ToString();" );
			Assert.AreEqual ( res, "False" );
		}

		[Test ( 269, "C28802: KB40 pallet page", Type = TestType.KnownFailure )]
		public void Test_C149332 ()
		{
			// The finally block deletes settings.curl for machine 112003 and reloads that machine
			// even when an assertion fails; the reload script sets result so RunScriptWithOutput
			// has a value to return.
			try
			{
				string settingsVaribles = $"(FoldCAMSettings){{ UsingKB40:True  HasFoldRobot:True  OpDefault:{{ FGXSlack:0.05 }} ZBWConfig:{{ BGInstalled:True  ZbwBLPosition:Backward  ZbwBRPosition:Backward }}}}";

				var window = Utils.PerformFoldTech ( tData + "03.01.dxf", "112003", settingsVaribles );

				var res = Utils.RunScriptWithOutput ( "var result = (Flux.PartEditor.Current.Part.FoldTech.QPallet != null).ToString();" );
				Assert.AreEqual ( res, "True" );

				// Pressing K is expected to switch the editor skin to the KB40 pallet view, which
				// the next script confirms.
				Utils.Type ( "K" );

				res = Utils.RunScriptWithOutput ( "var result = (Flux.PartEditor.Current.Skin == Flux.EPartView.KB40Pallet).ToString();" );

				Assert.AreEqual ( res, "True" );

				Utils.RenderSceneToFile ( null );

				// The rendered scene is read from test.png in tempPath and compared with the
				// reference image, with 100 as the tolerance argument.
				Assert.AreBitmapsEqual ( tData + @"Test_C149332\KB40PalletView.png", tempPath + "test.png", 100 );
			}
			finally
			{
				File.Delete ( fluxDataPath + "machine/112003/settings.curl" );
				Utils.RunScriptWithOutput ( "Flux.FoldMachine.Reload (112003); var result = \"done\";" );
			}
		}

        [Test ( 273, "C15324: Flux should apply the sequence defined in the 2d part without a need for refresh", Type = TestType.Crasher )]
		public void Test_C122156 ()
        {
			Utils.PerformFoldTech ( tData + "C15323.dxf", "112003");

			// Switching to the Drawing skin lets the bendline be selected on the flat drawing.
			Utils.RunScript ( "Flux.PartEditor.Current.Skin = Flux.EPartView.Drawing;" );

			Utils.SelectBendline ( 1 );

			var glob = Utils.WaitForGlob ();
			// Both drawing points are turned into pixels while the view is unchanged, before any
			// panel is moved.
			var pts = Utils.MeasurePtsToPixel ( new List<Utils.Measure> { new Utils.Measure ( 468.428, 200, 0 ), new Utils.Measure ( 468.428, 610, 0 ) } );
			var seqVar=glob.FindFirstDescendant(a=>a.ByName("Sequence..."));
			seqVar.Click ();

			glob = Utils.WaitForGlob ();
			// The first check box in the sequence panel is cleared before the first point is
			// clicked and set again before the second.
			glob.FindFirstChild ( a=>a.ByControlType( ControlType.CheckBox ) ).AsCheckBox().IsToggled=false;

			// The panel is dragged by a point just inside its top-left corner to its parent's
			// top-left corner.
			Utils.DragAndDrop ( new Point ( glob.BoundingRectangle.X + 20, glob.BoundingRectangle.Y + 10 ), new Point ( glob.Parent.BoundingRectangle.X, glob.Parent.BoundingRectangle.Y ) );

			Utils.MouseClick ( pts[0] );

			glob.FindFirstChild ( a => a.ByControlType ( ControlType.CheckBox ) ).AsCheckBox ().IsToggled = true;

			Utils.MouseClick ( pts[1] );

			glob = Utils.WaitForGlob ();
			Utils.CloseGlob ( glob );

			// Fold tech runs again with no arguments on the current part, and the wait that
			// follows lasts until the CmdBar shows an nc-code entry.
			Utils.PerformFoldTech ();

			Retry.WhileNull ( () => Utils.MainWin.FindFirstChild ( "CmdBar" ).FindFirstChild ( a => a.ByName ( "nc-code" ) ) );

			Utils.DeleteTempFile ();
			Utils.RunScript ( $"Flux.MConsole.DumpHistory (@\"{tempPath + "temp.txt"}\");" );
			Utils.WaitForFileExists ( timeout: 10 );

			// The console history must report that the sequence set in the drawing was used.
			Assert.True ( File.ReadAllText ( tempPath + "temp.txt" ).Contains ( "User-defined sequence used" ) );
		}

		[Test ( 274, "Test part 21.21.sldprt (all functions)", Type = TestType.SelectionTest )]
		public void Test_C150511 ()
        {
			using (var m = new Utils.TmpMachine ( "112004" ) )
            {

				Utils.PerformFoldTech ( tData + "21.12.sldprt", "112004" );

				Utils.DeleteTempFile ();
				// The script ends by assigning result, so RunScriptWithOutput has a value to
				// return after the dump is written.
				Utils.RunScriptWithOutput ( $"Flux.PartEditor.Current.Part.FoldTech.DumpSteps (@\"{tempPath + "temp.txt"}\"); var result = \"done\";" );
				Utils.WaitForFileExists ( timeout: 10 );

				Assert.AreTextFilesEqual ( tData + "21.21.txt", tempPath + "temp.txt" );
			}
		}

		[Test ( 275, "Flux should warn tooling may be incorrect for shallow Z bends", Type = TestType.Regression )]
		public void Test_C118023 ()
		{
			using (var m=new Utils.TmpMachine ( "112004" ) )
            {

				Utils.PerformFoldTech ( tData + "bendregionsoverlap.geo", "112004" );

				Utils.DeleteTempFile ();
				Utils.RunScript ( $"Flux.MConsole.DumpHistory (@\"{tempPath + "temp.txt"}\");" );
				Utils.WaitForFileExists ( timeout: 10 );
				// The warning must name bends 1 and 2 as the shallow bends.
				Assert.True ( File.ReadAllText ( tempPath + "temp.txt" ).Contains ( "Bend radius is too small for some bends; tooling may not be correct (1, 2)" ) );
			}
		}

		[Test ( 276, "C11866: Manual extraction strategy should be used to avoid part BH collision", Type = TestType.Regression )]
		public void Test_C84491 ()
		{
			using (var m=new Utils.TmpMachine ( "110001" ))
			{

				// The part is loaded from an .fx file and switched to folding on 110001 inside one
				// script; the steps are dumped, and the last op's state flags come back as the
				// result.
				var lines = new List<string> ();
				lines.Add ( $"var p = Flux.FX.LoadPart (@\"{tData + "manual extraction.fx"}\");" );
				lines.Add ( $"p.DoSwitchToFolding (Flux.EDoFlags.Default, Flux.FoldMachine.Get(110001));" );
				lines.Add ( $"p.FoldTech.DumpSteps (@\"{tempPath + "temp.txt"}\");" );
				lines.Add ( $"var result = p.FoldTech.Ops.Last().State.ToString();" );

				string res = Utils.RunScriptWithOutput ( lines );
				Assert.AreEqual ( res, "ENWCrashOverbend, ManualExtract, FrontGrip, BGUnnecessary" );
			}

		}

		[Test ( 277, "Manual extraction strategy should NOT be used for Fx Fold auto machine", Type = TestType.Regression )]
		public void Test_C84492 ()
		{
			// The same part on machine 112003, with no TmpMachine, must produce a last-op state
			// without ManualExtract.
			var lines = new List<string> ();
			lines.Add ( $"var p = Flux.FX.LoadPart (@\"{tData + "manual extraction.fx"}\");" );
			lines.Add ( $"p.DoSwitchToFolding (Flux.EDoFlags.Default, Flux.FoldMachine.Get(112003));" );
			lines.Add ( $"var result = p.FoldTech.Ops.Last().State.ToString();" );

			string res = Utils.RunScriptWithOutput ( lines );
			Assert.False ( res.Contains ( "ManualExtract" ) );
		}

		[Test ( 278, "C9169: Manual extraction strategy should NOT be used for Fx Fold auto machine", Type = TestType.Regression )]
		public void Test_C84358 ()
		{
			using (var m=new Utils.TmpMachine ( "110001" ) )
            {
				Utils.DeleteTempFile ();

				var lines = new List<string> ();
				// The part is only loaded, not switched to folding, so the dump reflects the fold
				// tech already held in the .fx file.
				lines.Add ( $"var p = Flux.FX.LoadPart (@\"{tData + "C84358.fx"}\");" );
				lines.Add ( $"p.FoldTech.DumpSteps (@\"{tempPath + "temp.txt"}\"); var result = \"done\";" );

				Utils.RunScriptWithOutput ( lines );
				Assert.AreTextFilesEqual ( tData + "C84358.txt", tempPath + "temp.txt" );
			}
		}


		[Test ( 279, "C30739: Collision should not be reported for blade collision with hem flange", Type = TestType.KnownFailure )]
		public void Test_C149358 ()
		{
			using (var m=new Utils.TmpMachine ( "110001" ) )
            {

				var window = Utils.PerformFoldTech ( tData + "C30739.stp", "110001");

				var fr = Utils.ExpandBendNavigator ();

				//moving mouse to blade
				var x = fr.FindFirstDescendant ( a => a.ByText ( "2" ) ).GetClickablePoint ().X;
				var y = fr.FindFirstDescendant ( a => a.ByText ( "Blade" ) ).GetClickablePoint ().Y;
				Utils.MouseMove ( new Point ( x, y ) );

				// The tooltip is a Popup child of the main window's parent, found by retrying with
				// the two retry settings.
				var tooltip = Retry.Find ( () => window.Parent.FindFirstChild ( a => a.ByClassName ( "Popup" ) ), Utils.RetrySettings ( 0.2, 5 ) );

				// The dump of the tooltip element is read from temp.txt by the comparison that
				// follows.
				Utils.DumpAutomationElement ( tooltip );

                Assert.AreTextFilesEqual ( tData+"Test_C149358/airgapToolTip.txt", tempPath + "temp.txt");

				//moving mouse to blade
				x = fr.FindFirstDescendant ( a => a.ByText ( "5" ) ).GetClickablePoint ().X;
				y = fr.FindFirstDescendant ( a => a.ByText ( "Blade" ) ).GetClickablePoint ().Y;
				Utils.MouseMove ( new Point ( x, y ) );

				tooltip = Retry.Find ( () => window.Parent.FindFirstChild ( a => a.ByClassName ( "Popup" ) ), Utils.RetrySettings ( 0.2, 5 ) );

				Utils.DumpAutomationElement ( tooltip );

				Assert.AreTextFilesEqual ( tData + "Test_C149358/airgapToolTip.txt", tempPath + "temp.txt" );
			}
		}
	}
}
