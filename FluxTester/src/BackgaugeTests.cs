/*
 * Drives Flux through UI automation to check back gauge behavior in Bend Tech: moving both gauges
 * together, crash and limit checks on gauge edits, copying Z positions to the next bend, and the
 * default or configured clamping choice per gauge. Most tests set up a machine, run Bend Tech on a
 * test part, set a camera view, and convert scene coordinates to screen points. They then click,
 * type and drag as a user would. Results are read back in one of two ways: a script run inside
 * Flux prints both gauge vectors as one comma-separated string, or the test reads the edit boxes
 * and combo boxes of the gauge popup. Machine setting files written by these tests are deleted
 * again, either in finally blocks or in the fixture cleanup.
 */
using FluxTester;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using FlaUI.Core.Definitions;
using Flit;
using FlaUI.Core.AutomationElements;
using System.Drawing;

namespace FluxTester
{
	[TestFixture(20, "Backgauge Tests", Module = "Bend Tech")]
	class BackgaugeTests
	{
		/// <summary>
		/// Copied from Utils once when the class initializes; file paths below are built by
		/// appending relative parts such as "machine/..." to these, so they are expected to end
		/// with a path separator.
		/// </summary>
		static string fluxDataPath = Utils.fluxDataPath;
		static string tempPath = Utils.tempPath;

		[TestCleanUp]
		private void TearDown()
		{
		}

		[FixtureInitialize]
		void PreSetup()
		{
            // Resets Flux data once, before the tests of this fixture run.
            Utils.ResetFluxData(false);
        }

        [FixtureCleanUp]
		void CleanUp()
		{
            // Removes the settings.curl file under machine 120057 after the fixture's tests have
            // run; File.Delete raises no error when the file does not exist, though it does when
            // the directory is missing.
            File.Delete(fluxDataPath + "machine/120057/settings.curl");
		}

		[Test(171, "6A - Flux should allow users to move the BGs together (while maintaining their relative positions in Z and X axes) by selecting both gauges", Type = TestType.Interactive)]
		public void Test_C144540 ()
		{
			// Machine options in INI form with CRLF line breaks; ConfigureMachine gets an empty
			// second argument here, unlike Test_C84326, which passes a strategy string in that
			// position.
			string settings = "[Data]\r\nVersion = 2\r\n" +
				"Name = 5130 6A B23\r\n" +
				"BendGuard = 0\r\nBendAidLeft = 0\r\nBendAidRight = 0\r\nACBClassic = 1\r\nACBWireless = 1\r\nFastPressSpeed = 0\r\nIAxis = 2\r\nACBLaser = 0";
			Utils.ConfigureMachine ("120057", "", settings);

			var fe = Utils.PerformBendTech (Utils.tData + "00.01.dxf", "120057");
			Utils.ChangeSceneView (Utils.View.Top, -60, 45);
			Utils.ZoomExtents ();

			// Script run inside Flux: it reads both gauges of the current simulated operation and
			// leaves in result the two Vec strings joined by one comma, so the output is six
			// comma-separated numbers, three per gauge.
			var script = new List<string> {
				"var bg1 = Flux.PartEditor.Current.Part.BendTech.SimOp.Gauges[0]; var bg2 = Flux.PartEditor.Current.Part.BendTech.SimOp.Gauges[1]; ",
				"var lines = new List<string> ();",
				"lines.Add (bg1.Vec.ToString () + \",\");",
				"lines.Add (bg2.Vec.ToString ());",
				"var result = string.Join(\"\", lines);"
			};
			var old = Utils.RunScriptWithOutput (script);
			// Baseline before any interaction: the first components differ by 248 - (-248) = 496,
			// and the second and third components are equal, giving spacings of 0.
			Assert.AreEqual(old, "-248,17.8471,-8,248,17.8471,-8");

			// Scene coordinates are converted after the view and zoom are set, so the points match
			// this camera; the list order differs from the use order, since the right gauge is the
			// third entry and the midway point is the second.
			var mPts = Utils.MeasurePtsToPixel (new List<Utils.Measure> {
				new Utils.Measure (200, 220, 117),
				new Utils.Measure (0, 300, 117),
				new Utils.Measure (-200, 300, 117)
			});

			var backgaugeLeft = mPts [0];
			var backgaugeRight = mPts [2];
			var mouseMoveMidway = mPts [1];

			// The left gauge is clicked first. After a short wait, three TAB presses move focus
			// forward, "60" is typed and RETURN commits it. A SHIFT-click on the right gauge then
			// adds it to the selection.
			Utils.MouseClick (backgaugeLeft);
			Thread.Sleep (400);
			Enumerable.Range (0, 3).ToList ().ForEach (_ => Utils.Type (Utils.KeyShort.TAB));
			Utils.Type ("60");
			Utils.Type (Utils.KeyShort.RETURN);
			Utils.MouseClick (backgaugeRight, Utils.KeyShort.SHIFT);

			// The mouse goes to the midway point first, then the left gauge is dragged there with
			// both gauges selected; ESCAPE ends the interaction before positions are read again.
			Utils.MouseMove (mouseMoveMidway);
			Utils.DragAndDrop (backgaugeLeft, mouseMoveMidway);

			Utils.Type (Utils.KeyShort.ESCAPE);

			old = Utils.RunScriptWithOutput (script);
			var a = old.Split (',');

			// Spacing is the absolute difference per component between gauge 2 (fields 3-5) and
			// gauge 1 (fields 0-2). The first must still be 496 and the third still 0 as in the
			// baseline, while the second, 0 at the start, must round to 42 after the edit and
			// drag.
			var relativeDist1 = Math.Abs (double.Parse (a [3]) - double.Parse (a [0]));
			var relativeDist2 = Math.Abs (double.Parse (a [4]) - double.Parse (a [1]));
			var relativeDist3 = Math.Abs (double.Parse (a [5]) - double.Parse (a [2]));
			Assert.AreEqual(relativeDist1, 496d);
			Assert.AreEqual(Math.Round(relativeDist2), 42d);
			Assert.AreEqual(relativeDist3, 0d);

			//Test ZFront
			fe = Utils.PerformBendTech (Utils.tData + "00.01.dxf", "120057");
			Utils.ChangeSceneView (Utils.View.Right, -60, 45);
			Utils.ZoomExtents ();
			mPts = Utils.MeasurePtsToPixel (new List<Utils.Measure> {
				new Utils.Measure (248, 210, 98),
				new Utils.Measure (-169, 300, 110),
				new Utils.Measure (255, 0, 65),
				new Utils.Measure (248, 210, 0)
			});
			backgaugeLeft = mPts [0];
			backgaugeRight = mPts [1];
			mouseMoveMidway = mPts [2];
			// rightNext is the drop target; in this scenario mouseMoveMidway is only hovered, and
			// the drag runs from the left gauge to rightNext.
			var rightNext = mPts [3];

			Utils.MouseClick (backgaugeLeft);
			Thread.Sleep (400);
			Enumerable.Range (0, 3).ToList ().ForEach (_ => Utils.Type (Utils.KeyShort.TAB));
			// Two values are entered this time: "90", and after one more TAB, "-20". The asserts
			// below then expect a rounded second-component spacing of 72 and a third-component
			// spacing of 12, with the first still 496.
			Utils.Type ("90");
			Utils.Type (Utils.KeyShort.TAB);
			Utils.Type ("-20");
			Utils.Type (Utils.KeyShort.RETURN);
			Utils.MouseClick (backgaugeRight, Utils.KeyShort.SHIFT);

			Utils.MouseMove (mouseMoveMidway);
			Utils.DragAndDrop (backgaugeLeft, rightNext);

			Utils.Type (Utils.KeyShort.ESCAPE);

			old = Utils.RunScriptWithOutput (script);
			a = old.Split (',');

			relativeDist1 = Math.Abs (double.Parse (a [3]) - double.Parse (a [0]));
			relativeDist2 = Math.Abs (double.Parse (a [4]) - double.Parse (a [1]));
			relativeDist3 = Math.Abs (double.Parse (a [5]) - double.Parse (a [2]));
			Assert.AreEqual(relativeDist1, 496d);
			Assert.AreEqual(Math.Round(relativeDist2), 72d);
			Assert.AreEqual(relativeDist3, 12d);

			// Third scenario: the right view again with only "90" typed and a different drop
			// point; compared with the previous scenario, the third-component spacing is expected
			// back at 0, while the second stays at 72.
			fe = Utils.PerformBendTech (Utils.tData + "00.01.dxf", "120057");
			Utils.ChangeSceneView (Utils.View.Right, -60, 45);
			Utils.ZoomExtents ();
			mPts = Utils.MeasurePtsToPixel (new List<Utils.Measure> {
				new Utils.Measure (248, 210, 98),
				new Utils.Measure (-169, 308, 121),
				new Utils.Measure (255, 0, 65),
				new Utils.Measure (248, 300, 98)
			});
			backgaugeLeft = mPts [0];
			backgaugeRight = mPts [1];
			mouseMoveMidway = mPts [2];
			rightNext = mPts [3];

			Utils.MouseClick (backgaugeLeft);
			Thread.Sleep (400);
			Enumerable.Range (0, 3).ToList ().ForEach (_ => Utils.Type (Utils.KeyShort.TAB));
			Utils.Type ("90");
			Utils.Type (Utils.KeyShort.RETURN);
			Utils.MouseClick (backgaugeRight, Utils.KeyShort.SHIFT);

			Utils.MouseMove (mouseMoveMidway);
			Utils.DragAndDrop (backgaugeLeft, rightNext);

			Utils.Type (Utils.KeyShort.ESCAPE);

			old = Utils.RunScriptWithOutput (script);
			a = old.Split (',');

			relativeDist1 = Math.Abs (double.Parse (a [3]) - double.Parse (a [0]));
			relativeDist2 = Math.Abs (double.Parse (a [4]) - double.Parse (a [1]));
			relativeDist3 = Math.Abs (double.Parse (a [5]) - double.Parse (a [2]));
			Assert.AreEqual(relativeDist1, 496d);
			Assert.AreEqual(Math.Round(relativeDist2), 72d);
			Assert.AreEqual(relativeDist3, 0d);
		}


		/// <summary>
		/// Same flow as Test_C144540, but on machine 120056 with its own name setting; the starting
		/// gauge vectors are expected to be identical.
		/// </summary>
		[Test(172, "5A - Flux should allow users to move the BGs together (while maintaining their relative positions in Z and X axes) by selecting both gauges", Type = TestType.Interactive)]
		public void Test_C144533 ()
		{
			string settings = "[Data]\r\nVersion = 2\r\n" +
				"Name = 5130 5A B23\r\n" +
				"BendGuard = 0\r\nBendAidLeft = 0\r\nBendAidRight = 0\r\nACBClassic = 1\r\nACBWireless = 1\r\nFastPressSpeed = 0\r\nIAxis = 2\r\nACBLaser = 0";
			Utils.ConfigureMachine ("120056", "", settings);
			var fe = Utils.PerformBendTech (Utils.tData + "00.01.dxf", "120056");
			Utils.ChangeSceneView (Utils.View.Top, -60, 45);
			Utils.ZoomExtents ();

			var script = new List<string> {
				"var bg1 = Flux.PartEditor.Current.Part.BendTech.SimOp.Gauges[0]; var bg2 = Flux.PartEditor.Current.Part.BendTech.SimOp.Gauges[1]; ",
				"var lines = new List<string> ();",
				"lines.Add (bg1.Vec.ToString () + \",\");",
				"lines.Add (bg2.Vec.ToString ());",
				"var result = string.Join(\"\", lines);"
			};
			var old = Utils.RunScriptWithOutput (script);
			Assert.AreEqual(old, "-248,17.8471,-8,248,17.8471,-8");

			// Here mPts[2] (scene X 0) serves as the right-gauge point and mPts[1] as the midway
			// point; the pair is selected by SHIFT-clicking the midway point and is dragged from
			// it to mPts[2].
			var mPts = Utils.MeasurePtsToPixel (new List<Utils.Measure> {
				new Utils.Measure (-190, 205, 151),
				new Utils.Measure(195, 205, 151),
				new Utils.Measure (0, 205, 151)
			});

			var backgaugeLeft = mPts [0];
			var backgaugeRight = mPts [2];
			var mouseMoveMidway = mPts [1];

			Utils.MouseClick (backgaugeLeft);
			Thread.Sleep (400);
			Enumerable.Range (0, 3).ToList ().ForEach (_ => Utils.Type (Utils.KeyShort.TAB));
			Utils.Type ("60");
			Utils.Type (Utils.KeyShort.RETURN);
			// A 200 ms pause separates committing the value from the mouse actions, and the
			// selecting click uses LSHIFT where the other scenarios use SHIFT.
			System.Threading.Thread.Sleep (200);
			Utils.MouseMove (mouseMoveMidway);
			Utils.MouseClick (mouseMoveMidway, Utils.KeyShort.LSHIFT);
			Utils.MouseMove (backgaugeRight);
			Utils.DragAndDrop (mouseMoveMidway, backgaugeRight);

			Utils.Type (Utils.KeyShort.ESCAPE);

			old = Utils.RunScriptWithOutput (script);
			var a = old.Split (',');

			var relativeDist1 = Math.Abs (double.Parse (a [3]) - double.Parse (a [0]));
			var relativeDist2 = Math.Abs (double.Parse (a [4]) - double.Parse (a [1]));
			var relativeDist3 = Math.Abs (double.Parse (a [5]) - double.Parse (a [2]));
			Assert.AreEqual(relativeDist1, 496d);
			Assert.AreEqual(Math.Round(relativeDist2), 42d);
			Assert.AreEqual(relativeDist3, 0d);

			//Test ZFront
			fe = Utils.PerformBendTech (Utils.tData + "00.01.dxf", "120056");
			Utils.ChangeSceneView (Utils.View.Right, -60, 45);
			Utils.ZoomExtents ();
			mPts = Utils.MeasurePtsToPixel (new List<Utils.Measure> {
				new Utils.Measure (-132, 375, 102),
				new Utils.Measure (247.7, 250, 130),
				new Utils.Measure (255, 0, 65),
				new Utils.Measure (247.7, 250, 170),
			});
			// In this scenario the second point is the one SHIFT-clicked, the third is only
			// hovered, and the drag starts at the left gauge after a one-second pause.
			backgaugeLeft = mPts [0];
			mouseMoveMidway = mPts [1];
			backgaugeRight = mPts [2];
			var rightNext = mPts [3];

			Utils.MouseClick (backgaugeLeft);
			Thread.Sleep (400);
			Enumerable.Range (0, 3).ToList ().ForEach (_ => Utils.Type (Utils.KeyShort.TAB));
			Utils.Type ("90");
			Utils.Type (Utils.KeyShort.RETURN);
			Utils.MouseClick (mouseMoveMidway, Utils.KeyShort.SHIFT);
			Utils.MouseMove (backgaugeRight);
			Thread.Sleep (1000);
			Utils.DragAndDrop (backgaugeLeft, rightNext);

			Utils.Type (Utils.KeyShort.ESCAPE);

			old = Utils.RunScriptWithOutput (script);
			a = old.Split (',');

			relativeDist1 = Math.Abs (double.Parse (a [3]) - double.Parse (a [0]));
			relativeDist2 = Math.Abs (double.Parse (a [4]) - double.Parse (a [1]));
			relativeDist3 = Math.Abs (double.Parse (a [5]) - double.Parse (a [2]));
			Assert.AreEqual(relativeDist1, 496d);
			// Besides the spacing, an absolute position is checked: gauge 2's second component
			// must be exactly 3, and since the rounded spacing is 0, gauge 1's lies within
			// rounding of 3 as well.
			Assert.AreEqual(double.Parse (a [4]), 3d);
			Assert.AreEqual(Math.Round(relativeDist2), 0d);
			Assert.AreEqual(relativeDist3, 0d);

			fe = Utils.PerformBendTech (Utils.tData + "00.01.dxf", "120056");
			Utils.ChangeSceneView (Utils.View.Right, -60, 45);
			// ZoomScene with a 0.75 factor replaces ZoomExtents here, and the drop point's second
			// coordinate is 900 instead of 250.
			Utils.ZoomScene (0, 0, 0, 0.75);
			mPts = Utils.MeasurePtsToPixel (new List<Utils.Measure> {
				new Utils.Measure (-132, 375, 102),
				new Utils.Measure (247.7, 250, 130),
				new Utils.Measure (255, 0, 65),
				new Utils.Measure (247.7, 900, 130),
			});
			backgaugeLeft = mPts [0];
			mouseMoveMidway = mPts [1];
			backgaugeRight = mPts [2];
			rightNext = mPts [3];

			Utils.MouseClick (backgaugeLeft);
			Thread.Sleep (400);
			Enumerable.Range (0, 3).ToList ().ForEach (_ => Utils.Type (Utils.KeyShort.TAB));
			Utils.Type ("60");
			Utils.Type (Utils.KeyShort.RETURN);
			Utils.MouseClick (mouseMoveMidway, Utils.KeyShort.SHIFT);
			Utils.MouseMove (backgaugeRight);
			Thread.Sleep (1000);
			Utils.DragAndDrop (mouseMoveMidway, rightNext);

			Utils.Type (Utils.KeyShort.ESCAPE);

			old = Utils.RunScriptWithOutput (script);
			a = old.Split (',');

			relativeDist1 = Math.Abs (double.Parse (a [3]) - double.Parse (a [0]));
			relativeDist2 = Math.Abs (double.Parse (a [4]) - double.Parse (a [1]));
			relativeDist3 = Math.Abs (double.Parse (a [5]) - double.Parse (a [2]));
			Assert.AreEqual(relativeDist1, 496d);
			// Gauge 2's second component must be exactly 600, with gauge 1's within rounding of
			// it, while the first-component spacing stays 496.
			Assert.AreEqual(double.Parse (a [4]), 600d);
			Assert.AreEqual(Math.Round(relativeDist2), 0d);
			Assert.AreEqual(relativeDist3, 0d);
		}

		[Test(207, "Flux should NOT crash when BG position is adjusted", Type = TestType.Smoke)]
		public void Test_C148699 ()
		{
			// Opens a saved diagram instead of running Bend Tech; the script then makes index 3 of
			// the part's operations the simulated one before the gauge is clicked.
			Utils.OpenFile (Utils.tData + "bendtooling/28480.fxdiag");

			Utils.ChangeSceneView (Utils.View.Top, -60, 45);
			Utils.ZoomScene (380, 210, 159, 2);

			Utils.RunScript ("var t = Flux.PartEditor.Current.Part.BendTech; t.SimOp = t.Ops[3];");
			Thread.Sleep (400);

			var backgaugeLeft = Utils.MeasurePtToPixel (new Utils.Measure (380, 210, 159));
			// The drop point is the gauge's screen point shifted 100 pixels to the right at the
			// same height.
			var backgaugeLeftClick = new Point (backgaugeLeft.X + 100, backgaugeLeft.Y);

			Utils.MouseClick (backgaugeLeft);
			Utils.DragAndDrop (backgaugeLeft, backgaugeLeftClick);
			// Only the absence of a crash is checked; the gauge's resulting position is not read.
			Assert.False (Utils.FluxCrashed ());
		}

		[Test(305, "Flux should NOT allow BG positions which will cause collision with die/die rail", Skip = true, Type = TestType.Interactive)]
		public void Test_C150522 ()
		{
			var fe = Utils.PerformBendTech (Utils.tData + "00.01.dxf", "120056");
			Utils.ChangeSceneView (Utils.View.Right, -60, 45);
			Utils.ZoomExtents ();

			var script = new List<string> {
				"var bg1 = Flux.PartEditor.Current.Part.BendTech.SimOp.Gauges[0]; var bg2 = Flux.PartEditor.Current.Part.BendTech.SimOp.Gauges[1]; ",
				"var lines = new List<string> ();",
				"lines.Add (bg1.Vec.ToString () + \",\");",
				"lines.Add (bg2.Vec.ToString ());",
				"var result = string.Join(\"\", lines);"
			};

			var mPts = Utils.MeasurePtsToPixel (new List<Utils.Measure> {
				new Utils.Measure (-132, 375, 102),
				new Utils.Measure (247.7, 250, 130),
				new Utils.Measure (255, 0, 65),
				new Utils.Measure (247.7, 250, 0),
			});
			var backgaugeLeft = mPts [0];
			var backgaugeRight = mPts [1];
			var mouseMoveMidway = mPts [2];
			var postion1 = mPts [3];

			Utils.MouseClick (backgaugeLeft);
			Thread.Sleep (400);
			Enumerable.Range (0, 3).ToList ().ForEach (_ => Utils.Type (Utils.KeyShort.TAB));
			Utils.Type ("90");
			Utils.Type (Utils.KeyShort.RETURN);
			Utils.MouseClick (backgaugeRight, Utils.KeyShort.SHIFT);
			Utils.MouseMove (mouseMoveMidway);

			// The snapshot is taken after both gauges are selected but before the drag, so set1
			// holds the positions the drag starts from.
			var set1 = Utils.RunScriptWithOutput (script);

			Utils.DragAndDrop (backgaugeLeft, postion1);

			Utils.Type (Utils.KeyShort.ESCAPE);

			var set2 = Utils.RunScriptWithOutput (script);
			var set1a = set1.Split (',');
			var set2a = set2.Split (',');

			// Each of the six components must stay within 0.5 of its value from before the drag,
			// meaning the drag to postion1 left both gauges where they were; the loop length is
			// taken from set2a.
			for (int i = 0; i < set2a.Length; i++)
				Assert.True (Math.Abs (double.Parse (set1a [i]) - double.Parse (set2a [i])) < 0.5);

			Utils.MouseClick (backgaugeLeft);

			// The popup's third Edit child is set to "-100". After RETURN, the popup is looked up
			// again, and the same field must still show the text it had before, meaning the entry
			// was not kept.
			var xposEdit = Utils.WaitForGlob (null, 5);
			var current = xposEdit.FindAllChildren (f => f.ByControlType (ControlType.Edit)) [2].AsTextBox ();
			var currentValue = current.Text;
			current.Text = "-100";
			Utils.Type (Utils.KeyShort.RETURN);

			xposEdit = Utils.WaitForGlob (null, 5);
			var current1 = xposEdit.FindAllChildren (f => f.ByControlType (ControlType.Edit)) [2].AsTextBox ();
			Assert.AreEqual (current1.Text, currentValue);
		}

		[Test(4518, "Flux should copy Z1 and Z2 position from one bend to the next when 'Copy to Next' is selected", Type = TestType.Automated)]
		public void Test_C146492 ()
		{
			Utils.PerformBendTech (Utils.tData + "00.01.dxf", "120057");
			// The cell for bend 1 is clicked by combining the X of the navigator element named "1"
			// with the Y of the one named "Gauges"; the same Y is reused for bend 2 later.
			var divButton = Utils.ExpandBendNavigator();

			var xButton1 = divButton.FindFirstDescendant (f => f.ByName ("1")).GetClickablePoint ().X;
			var y2Button = divButton.FindFirstDescendant (f => f.ByName ("Gauges")).GetClickablePoint ().Y;

			Utils.MouseClick (xButton1, y2Button, false);

			var glob = Utils.WaitForGlob (null, 5);
			var edits = glob.FindAllDescendants(f => f.ByControlType (ControlType.Edit));
			var pos1 = edits [0].AsTextBox ();
			// Only the first field's text is saved as a string here, while pz1 and pz2 are element
			// wrappers whose Text is read at the assertions.
			var originalVal = pos1.Text;
			var pz1 = edits [1].AsTextBox ();
			var pz2 = edits [2].AsTextBox ();

			var copyButton = glob.FindFirstDescendant (f => f.ByName ("Copy to Next")).GetClickablePoint ();
			Utils.MouseMove (copyButton);
			// Hovering the button must show the tooltip naming the Z1 and Z2 positions before the
			// button is clicked.
			Assert.IsNotNull(Utils.FindTooltip( "Copy gauge Z1,Z2 positions to the next bend"), "Tool tip not displayed.");
			Utils.MouseClick (copyButton);

			var xButton2 = divButton.FindFirstDescendant (f => f.ByName ("2")).GetClickablePoint ().X;
			Utils.MouseClick (new Point (xButton2, y2Button));
			Utils.WaitForGlob (null, 5);

			// The edits are fetched again from the same glob element after bend 2 is opened, and
			// each of the three fields is compared with its bend 1 counterpart.
			var edits1 = glob.FindAllDescendants(f => f.ByControlType (ControlType.Edit));
			var pos1a = edits1 [0].AsTextBox ();
			var newVal = pos1a.Text;
			var pzz1 = edits1 [1].AsTextBox ();
			var pzz2 = edits1 [2].AsTextBox ();

			Assert.AreEqual (originalVal, newVal);
			Assert.True (pz1.Text == pzz1.Text, "p.Text == p1.Text");
			Assert.True (pz2.Text == pzz2.Text, "r.Text == r1.Text");
		}

		[Test(4519, "Flux should position back gauge for Duct model", Type = TestType.Automated)]
		public void Test_C163311 ()
		{
			Utils.PerformBendTech (Utils.tData + "Duct.3d", "120067");
			// The Bend Tech data of the Duct model is dumped, and the file at tempPath +
			// "temp.txt" must match the stored reference text file.
			Utils.DumpBendTech ("");
			Assert.AreTextFilesEqual (Utils.tData + "BendTooling/Test_C163311/test.txt", tempPath + "temp.txt");
		}

		[Test(5018, "Clamp 2 position should be used in bend 1 for the attached part", Type = TestType.Automated)]
		public void Test_C84211() {
			// TmpMachine is scoped by using, so it is disposed when the block ends even if an
			// assert fails; its settings turn BendGuard on, unlike those of the interactive tests
			// above.
			using (var m = new Utils.TmpMachine ("120056", "[Data]\nVersion = 2\nName=5130 5A B23\nBendGuard = 1\nBendAidLeft = 0\nBendAidRight = 0\nACBClassic = 1\nACBWireless = 1\nFastPressSpeed = 0\nIAxis = 2\nACBLaser = 0")) {
				//Open 15-23006021.stp in Flux
				var projectWindow = Utils.PerformBendTech (Utils.tData + "15-23006021.stp", "120056");
				var exp = Utils.ExpandBendNavigator ();
				var xButton1 = exp.FindFirstDescendant (f => f.ByName ("1")).GetClickablePoint ().X;
				var y2Button = exp.FindFirstDescendant (f => f.ByName ("Gauges")).GetClickablePoint ().Y;

				Utils.MouseClick (new Point (xButton1, y2Button));
				var glob = Utils.WaitForGlob (projectWindow, 5);
				Assert.IsNotNull (glob.FindFirstChild (f => f.ByName ("Gauges")), "Gauge glob is not opened");

				// The popup's first ComboBox holds the back gauge choice and its second the clamp;
				// for bend 1 of this part, gauge "1" must show "Clamp 2".
				var backgaugeSelect = glob.FindAllChildren (f => f.ByControlType (ControlType.ComboBox)) [0].AsComboBox ();
				Assert.AreEqual (backgaugeSelect.SelectedItem.Name, "1");

				var clampSelect = glob.FindAllChildren (f => f.ByControlType (ControlType.ComboBox)) [1].AsComboBox ();
				Assert.AreEqual (clampSelect.SelectedItem.Name, "Clamp 2");
			}
		}

		//Backgauge clamping (Second+Second)
		[Test(5019, "Backgauge clamping (S + S): Flux should use the selected clamping strategy", Type = TestType.Automated)]
		public void Test_C84326 ()
		{
			// The finally block deletes both machine files and reloads machine 120057 in Flux even
			// when an assert fails, so the StopStop strategy set below is not left in place.
			try {
				// The second argument sets BGClampStrategy to StopStop; with it, part 00.16.dxf
				// shows "Stop 2" for both gauges, while Test_C84330 expects "Clamp 1" for gauge 1
				// of the same part without it.
				Utils.ConfigureMachine ("120057", "(FluxSettings) { Bend:{ BGClampStrategy:StopStop } }",
					"[Data]\nVersion = 2\n\nName = 5130 6A B23\nBendGuard = 1\nBendAidLeft = 0\nBendAidRight = 0\nACBClassic = 1\nACBWireless = 1\nFastPressSpeed = 0\nIAxis = 2\nACBLaser = 0");
				var projectWindow = Utils.PerformBendTech (Utils.tData + "00.16.dxf", "120057");
				var exp = Utils.ExpandBendNavigator ();
				var xButton1 = exp.FindFirstDescendant (f => f.ByName ("1")).GetClickablePoint ().X;
				var y2Button = exp.FindFirstDescendant (f => f.ByName ("Gauges")).GetClickablePoint ().Y;

				Utils.MouseClick (new Point (xButton1, y2Button));
				var glob = Utils.WaitForGlob (projectWindow, 5);
				Assert.IsNotNull (glob.FindFirstChild (f => f.ByName ("Gauges")), "Gauge glob is not opened");

				var backgaugeSelect = glob.FindAllChildren (f => f.ByControlType (ControlType.ComboBox)) [0].AsComboBox ();
				Assert.AreEqual (backgaugeSelect.SelectedItem.Name, "1");

				var clampSelect = glob.FindAllChildren (f => f.ByControlType (ControlType.ComboBox)) [1].AsComboBox ();
				Assert.AreEqual (clampSelect.SelectedItem.Name, "Stop 2");

				// After gauge "2" is chosen and a 300 ms pause passes, the clamp ComboBox is
				// located again instead of reusing the earlier element, and it must read "Stop 2".
				backgaugeSelect.Select ("2");
				Thread.Sleep (300);
				clampSelect = glob.FindAllChildren (f => f.ByControlType (ControlType.ComboBox)) [1].AsComboBox ();
				Assert.AreEqual (clampSelect.SelectedItem.Name, "Stop 2");
			} finally {
                File.Delete(fluxDataPath + "machine/120057/settings.curl");
                File.Delete(fluxDataPath + "machine/120057/options.ini");
                Utils.RunScript ("Flux.Machine.Reload (120057);");
			}
		}

		[Test(5020, "Backgauge clamping (C + S): Flux should use the selected clamping strategy", Type = TestType.Automated)]
		public void Test_C84327() {
			try {
				var opt = "(FluxSettings) { Bend:{ BGClampStrategy:ClampStop } }";
				// The ClampStop strategy goes straight to PerformBendTech as its third argument;
				// gauge 1 then shows "Clamp 1" and gauge 2 "Stop 2", where the default in
				// Test_C84329 gives "Stop 2" for both on the same part.
				var projectWindow = Utils.PerformBendTech (Utils.tData + "00.01.dxf", "120057", opt);

				var exp = Utils.ExpandBendNavigator ();
				var xButton1 = exp.FindFirstDescendant (f => f.ByName ("1")).GetClickablePoint ().X;
				var y2Button = exp.FindFirstDescendant (f => f.ByName ("Gauges")).GetClickablePoint ().Y;

				Utils.MouseClick (new Point (xButton1, y2Button));
				var glob = Utils.WaitForGlob (projectWindow, 5);
				Assert.IsNotNull (glob.FindFirstChild (f => f.ByName ("Gauges")), "Gauge glob is not opened");

				var backgaugeSelect = glob.FindAllChildren (f => f.ByControlType (ControlType.ComboBox)) [0].AsComboBox ();
				Assert.AreEqual (backgaugeSelect.SelectedItem.Name, "1");

				var clampSelect = glob.FindAllChildren (f => f.ByControlType (ControlType.ComboBox)) [1].AsComboBox ();
				Assert.AreEqual (clampSelect.SelectedItem.Name, "Clamp 1");

				backgaugeSelect.Select ("2");
				Thread.Sleep (300);
				clampSelect = glob.FindAllChildren (f => f.ByControlType (ControlType.ComboBox)) [1].AsComboBox ();
				Assert.AreEqual (clampSelect.SelectedItem.Name, "Stop 2");
			} finally {
                // Only settings.curl is deleted here, followed by a reload of machine 120057.
                File.Delete(fluxDataPath + "machine/120057/settings.curl");
                Utils.RunScript ("Flux.Machine.Reload (120057);");
			}
		}

		[Test(5021, "Backgauge clamping default: extruded part", Type = TestType.Automated)]
		public void Test_C84329() {
			// No strategy is set, so this reads the default for part 00.01.dxf: "Stop 2" for both
			// gauges.
			var projectWindow = Utils.PerformBendTech (Utils.tData + "00.01.dxf", "120057");
			var exp = Utils.ExpandBendNavigator ();
			var xButton1 = exp.FindFirstDescendant (f => f.ByName ("1")).GetClickablePoint ().X;
			var y2Button = exp.FindFirstDescendant (f => f.ByName ("Gauges")).GetClickablePoint ().Y;

			Utils.MouseClick (new Point (xButton1, y2Button));
			var glob = Utils.WaitForGlob (projectWindow, 5);
			Assert.IsNotNull (glob.FindFirstChild (f => f.ByName ("Gauges")), "Gauge glob is not opened");

			var backgaugeSelect = glob.FindAllChildren (f => f.ByControlType (ControlType.ComboBox)) [0].AsComboBox ();
			Assert.AreEqual (backgaugeSelect.SelectedItem.Name, "1");

			var clampSelect = glob.FindAllChildren (f => f.ByControlType (ControlType.ComboBox)) [1].AsComboBox ();
			Assert.AreEqual (clampSelect.SelectedItem.Name, "Stop 2");

			backgaugeSelect.Select ("2");
			Thread.Sleep (300);
			clampSelect = glob.FindAllChildren (f => f.ByControlType (ControlType.ComboBox)) [1].AsComboBox ();
			Assert.AreEqual (clampSelect.SelectedItem.Name, "Stop 2");
		}

		[Test(5022, "Backgauge clamping default: box part", Type = TestType.Automated)]
		public void Test_C84330() {
			// Default strategy for part 00.16.dxf: gauge 1 must use "Clamp 1" and gauge 2 "Stop
			// 2".
			var projectWindow = Utils.PerformBendTech (Utils.tData + "00.16.dxf", "120057");
			var exp = Utils.ExpandBendNavigator ();
			var xButton1 = exp.FindFirstDescendant (f => f.ByName ("1")).GetClickablePoint ().X;
			var y2Button = exp.FindFirstDescendant (f => f.ByName ("Gauges")).GetClickablePoint ().Y;

			Utils.MouseClick (new Point (xButton1, y2Button));
			var glob = Utils.WaitForGlob (projectWindow, 5);
			Assert.IsNotNull (glob.FindFirstChild (f => f.ByName ("Gauges")), "Gauge glob is not opened");

			var backgaugeSelect = glob.FindAllChildren (f => f.ByControlType (ControlType.ComboBox)) [0].AsComboBox ();
			Assert.AreEqual (backgaugeSelect.SelectedItem.Name, "1");

			var clampSelect = glob.FindAllChildren (f => f.ByControlType (ControlType.ComboBox)) [1].AsComboBox ();
			Assert.AreEqual (clampSelect.SelectedItem.Name, "Clamp 1");

			backgaugeSelect.Select ("2");
			Thread.Sleep (300);
			clampSelect = glob.FindAllChildren (f => f.ByControlType (ControlType.ComboBox)) [1].AsComboBox ();
			Assert.AreEqual (clampSelect.SelectedItem.Name, "Stop 2");
		}
	}
}
