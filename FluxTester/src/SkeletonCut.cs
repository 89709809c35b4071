/*
 * Automated UI tests for the FluxCut skeleton cut settings (remainder sheets and slice cuts),
 * driven through FlaUI. Each test opens the same fixture layout and switches to layout view where
 * needed. It then opens the skeleton cuts settings pane or a selected cut's glob, types values
 * into fields it finds by label position or automation ID, and commits them with TAB. Results are
 * checked by running script text inside the application against Flux.Layout.Current and comparing
 * the returned text with literal strings, reference text files under sliceFolder, or NC output.
 * The static helpers at the end hold the shared UI steps. Their order matters: the settings pane
 * must be opened, or a cut clicked and its Segments glob opened, before any field edit.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Input;
using Flit;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;

using static FluxTester.Nesting;
using static FluxTester.Utils;

namespace FluxTester
{
	/// <summary>
	/// Every test in this fixture begins by reopening fxFile, so it starts from the same saved
	/// layout rather than from the previous test's edits.
	/// </summary>
	[ TestFixture (1505, "Skeleton cut tests", Module = "FluxCut", Subsystem = "Nesting")]
	class SkeletonCut
	{
		#region Fixture setup and cleanup
		/// <summary>
		/// Layout fixture opened from tData at the start of every test; the hard-coded coordinates
		/// and expected strings below all assume its parts and its 3000 by 1500 sheet.
		/// </summary>
		const string fxFile = "123.fx";
		const string testMachineID = "97";

		/// <summary>
		/// Runs once for the fixture and configures machine testMachineID before any test opens the
		/// layout.
		/// </summary>
		[ FixtureInitialize]
		public void Init () => ConfigureMachine (machineID: testMachineID);

		/// <summary>
		/// Removes the temporary file that CheckNC and Test_C200988 compare against reference
		/// files.
		/// </summary>
		[ FixtureCleanUp ()]
		public void CleanUp () => DeleteTempFile ();

		#endregion

	#region 'Add slice sheet skeleton' optional steps

		[ Test (1537, "Adding Remnant sheet", Type = TestType.Functional)]
		public void Test_C150728 ()
			{
				OpenFile (filePath: tData + fxFile);

				// Two script lines: declare result, then append ToString of every remnant part
				// with no separator. With two remnants, both path strings run together, as in the
				// expected value checked after the second deletion.
				List<string> commands = ["string result = \"\";", "foreach (var v in Flux.Layout.Current.RemnantParts.ToList()) { result += v.ToString(); }"];

				Renest (RenestOption.RearrangeToCreateRemSheet);

				// The default click toggles "Create remainder sheet" on and sets the minimum width
				// to 150 before the panel closes.
				CreateRemainderSheet (minWidth: 150);
				CheckRemnant ("M2826.429199,0 H3000 V1500 H2826.429199 Z");
				// Each deletion passes RenestOption.Cancel, so the remaining parts stay where they
				// are. The next CheckRemnant expects the remnant outline to follow the newly
				// cleared area.
				DeleteSomePartsInTheLayout (0, 1500, 400, 0, RenestOption.Cancel);

				CheckRemnant ("M0,0 H345 V1500 H0 Z");
				DeleteSomePartsInTheLayout (0, 1500, 3000, 1150, RenestOption.Cancel);

				CheckRemnant ("M0,1221 H3000 V1500 H0 ZM0,0 H345 V1221 H0 Z");
				DeleteSomePartsInTheLayout (3000, 1150, 2300, 0, RenestOption.Cancel);

				CheckRemnant ("M2216.429199,0 H3000 V1500 H2216.429199 ZM0,1221 H2216.429199 V1500 H0 Z");
				DeleteSomePartsInTheLayout (0, 500, 2300, 0, RenestOption.Cancel);

				CheckRemnant ("M0,0 H3000 V463.000031 H0 ZM2216.429199,463.000031 H3000 V1500 H2216.429199 Z");

				Renest (RenestOption.RearrangeToCreateRemSheet);
				CheckRemnant ("M956.429138,0 H3000 V1500 H956.429138 Z");

				// The second call clicks the same "Create remainder sheet" checkbox again; the
				// assertion below expects that click to have switched the setting off.
				CreateRemainderSheet (closeSettingPanel: true);

				Assert.False (bool.Parse (RunScriptWithOutput ("var result = Flux.Layout.Current.Settings.Skeleton.CreateRemnantSheet.ToString();")));

				// Exact string comparison, so any change in how the application formats remnant
				// coordinates fails the test.
				void CheckRemnant (string input) => Assert.True (input == RunScriptWithOutput (commands));
			}

	#endregion

		/// <summary>
		/// Root of the reference files; each test reads from a subfolder named after the test.
		/// </summary>
		readonly string sliceFolder = tData + @"SkeletonCuts\";

		[ Test (1538, "Adding Slice sheet skeleton", Type = TestType.Functional)]
		public void Test_C150729 ()
			{
				OpenFile (filePath: tData + fxFile);

				// The first call clicks "Slice sheet skeleton" on with the default 500 by 500
				// spacing.
				CreateSliceCuts (closeSettingPanel: true);
				const string command = "var result = Flux.Layout.Current.Settings.Skeleton.SliceSheet.ToString ();";
				Assert.True (bool.Parse (RunScriptWithOutput (command)));
				Assert.AreTextEqual (sliceFolder + "Test_C150729/test1_slicecuts.txt", DumpSkeletonCutsData ());

				// Create slice cuts from the same layout
				CreateSliceCuts (xSpacing: 250, ySpacing: 350, click: false, closeSettingPanel: true);
				// The previous call passed click: false, which leaves the checkbox untouched, so
				// slicing stays on and this dump reflects only the new 250/350 spacing on the
				// unchanged layout.
				Assert.AreTextEqual (sliceFolder + "Test_C150729/test2_slicecuts.txt", DumpSkeletonCutsData ());

				// Delete some parts and rearrange the layout
				MouseClick (point: MeasurePtToPixel (new (50, 90)));
				// The click at (50, 90) selects one part, and this menu entry widens the selection
				// to similar parts before DELETE removes them.
				SelectPartsBy ("Similar Parts in Column");
				Utils.Type (KeyShort.DELETE);

				MouseClick (point: MeasurePtToPixel (new (150, 90)));
				SelectPartsBy ("Similar Parts in Row");
				Utils.Type (KeyShort.DELETE);

				Renest (RenestOption.RearrangeToFullSheet);

				Assert.AreTextEqual (sliceFolder + "Test_C150729/test3_slicecuts.txt", DumpSkeletonCutsData ());
				// This call clicks the checkbox a third time, turning slicing off, which the next
				// assertion confirms.
				CreateSliceCuts (closeSettingPanel: true);
				Assert.False (bool.Parse (RunScriptWithOutput (command)));
			}

		[ Test (1539, "Edit final X offset of the remainder cut", Type = TestType.Functional)]
		public void Test_C200985 ()
			{
				OpenFile (filePath: tData + fxFile);

				// Puts the editor into layout view, which DeleteSomePartsInTheLayout asserts as a
				// precondition.
				Type (key: 'n');
				DeleteSomePartsInTheLayout (x1: -25, y1: 100, x2: 1200, y2: 1600);

				var settingPane = CreateRemainderSheet (closeSettingPanel: false);
				// idx is the position of the label among the pane's children. The editable box is
				// expected immediately before its label, hence the idx - 1 in SetField. If the
				// label is absent, idx is -1 and the lookup targets index -2.
				var idx = Array.FindIndex (settingPane.FindAllChildren (), a => a.Name == "Final cut X offset");

				List<string> commands = ["string result = \"\";", "foreach (var v in Flux.Layout.Current.RemnantParts.ToList()) { result += v.ToString(); }"];

				// The values are applied out of order (0, 100, then 50), and each is followed by a
				// check of the single remnant it produces.
				SetField (0);
				Assert.True (RunScriptWithOutput (commands) == "M2335,0 H3000 V1500 H2335 Z");

				SetField (100);
				Assert.True (RunScriptWithOutput (commands) == "M2433,0 H3000 V1500 H2433 Z");

				SetField (50);
				Assert.True (RunScriptWithOutput (commands) == "M2384,0 H3000 V1500 H2384 Z");

				CloseGlob (settingPane.Parent);

				// Writes the value and then TABs out of the box so the field commits before the
				// next script reads the remnant.
				void SetField (int value)
					{
						settingPane.FindChildAt (idx - 1).AsTextBox ().Text = value.ToString ();
						Type (key: KeyShort.TAB);
					}
			}

		[ Test (1540, "Check whether setting 0 microjoint spacing produces no microjoints ", Type = TestType.Functional)]
		public void Test_C200986 ()
			{
				OpenFile (filePath: tData + fxFile);

				Type (key: 'n');
				DeleteSomePartsInTheLayout (x1: -25, y1: 100, x2: 1200, y2: 1600);

				var settingPane = CreateSliceCuts (closeSettingPanel: false);
				var idx = Array.FindIndex (settingPane.FindAllChildren (), a => a.Name == "Microjoint spacing on long cuts (0 = no internal microjoints)");
				// Same convention as elsewhere: the text box sits directly before its label in
				// child order.
				settingPane.FindChildAt (idx - 1).AsTextBox ().Text = "0";

				Type (key: KeyShort.TAB);
				Assert.AreTextEqual (sliceFolder + "Test_C200986/test_SliceCut-NilMJ.txt", DumpSkeletonCutsData ());

				CloseGlob (settingPane.Parent);
			}

		[ Test (1541, "Edit the spacing between the microjoint on the slice cuts", Type = TestType.Functional)]
		public void Test_C200987 ()
			{
				OpenFile (filePath: tData + fxFile);

				Type (key: 'n');
				DeleteSomePartsInTheLayout (x1 : -25, y1 : 100, x2 : 1500, y2 : 1600);
				Type (key: KeyShort.ESCAPE);
				// After the parts are removed, 'k' changes view so the LaserPageView settings
				// button can be found.
				Type (key: 'k');

				var settings = FindElement (searchMethod: () => MainWin.FindFirstChild ().FindFirstChild (e => e.ByClassName ("LaserPageView")));
				settings.FindFirstChild ("cSettingsBtn").Click ();
				var settingPane = MainWin.FindFirstChild ("SheafEditor").FindFirstChild (a => a.ByClassName ("ScrollViewer"));
				var idx = Array.FindIndex (settingPane.FindAllChildren (), a => a.Name == "Microjoint settings");
				// Relies on fixed child order: the fifth child counting from the "Microjoint
				// settings" label is the box set to 1 for this test.
				settingPane.FindChildAt (idx + 4).AsTextBox ().Text = "1";
				CloseGlob (settingPane.Parent);
				CloseGlob (settings.Parent);

				// i runs 1 to 3, giving spacings of 100, 200 and 300 checked against NC references
				// test_SliceCut-MJ1 to MJ3.
				for (int i = 1; i < 4; i++)
					{
						settingPane = CreateSliceCuts (closeSettingPanel: false);
						idx = Array.FindIndex (settingPane.FindAllChildren (), a => a.Name == "Microjoint spacing on long cuts (0 = no internal microjoints)");
						settingPane.FindChildAt (idx - 1).AsTextBox ().Text = (i * 100).ToString ();

						Type (key: KeyShort.TAB);
						CheckNC (folder: "C200987", filename: $"test_SliceCut-MJ{i}");
					}

				Type (key: KeyShort.ESCAPE);
			}

		[ Test (1542, "Process the sheet cuts after all the parts are cut", Type = TestType.Functional)]
		public void Test_C200988 ()
			{
				OpenFile (filePath: tData + fxFile);

				// The checkbox click inside the loop toggles "Process sheet cuts after all parts"
				// on each pass, so references _0 and _1 capture the sequence with the option in
				// opposite states.
				for (int i = 0; i < 2; i++)
					{
						var settingPane = CreateSliceCuts (closeSettingPanel: false);
						var idx = Array.FindIndex (settingPane.FindAllChildren (), a => a.Name == "Process sheet cuts after all parts");
						settingPane.FindChildAt (idx).Click ();
						CloseGlob (settingPane.Parent);

						var layout = FindElement (searchMethod: () => MainWin.FindFirstDescendant (a => a.ByName ("sequence")));
						Type (key: KeyShort.ESCAPE);
						layout.Click ();

						// Clicks the fourth child of the sequence element's parent, then dumps its
						// Pane child; the assertion reads that dump from tempFile.
						layout.Parent.FindChildAt (3).Click ();
						DumpAutomationElement (layout.Parent.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Pane)));
						Assert.AreTextFilesEqual (reference: $"{sliceFolder}Test_C200988/test_ProcessSliceCutOrder_{i}.txt", test: tempFile);
					}
			}

		[ Test (1543, "Edit the microjoint gap at the sheet edge", Type = TestType.Functional)]
		public void Test_C200989 ()
			{
				OpenFile (filePath: tData + fxFile);
				DeleteSomePartsInTheLayout (x1 : -25, y1 : 100, x2 : 1500, y2 : 1600);

				var fn = CreateSliceCuts (closeSettingPanel: false);
				var idx = Array.FindIndex (fn.FindAllChildren (), a => a.Name == "Microjoint gap at sheet edge");
				// Gaps of 0, 5, 10, 15, 20 and 25 are paired with reference files _0 through _5.
				for (int i = 0; i < 6; i++)
					{
						fn.FindChildAt (idx - 1).AsTextBox ().Text = $"{i * 5}";
						Type (key: KeyShort.TAB);
						Assert.AreTextEqual (file1: $"{sliceFolder}Test_C200989/test_MJGapAtSheetEdge_{i}.txt", DumpSkeletonCutsData ());
					}

				CloseGlob (fn.Parent);
			}

		[ Test (1544, "Edit the microjoint gap at the part edge", Type = TestType.Functional)]
		public void Test_C200990 ()
			{
				OpenFile (filePath: tData + fxFile);
				DeleteSomePartsInTheLayout (x1 : -25, y1 : 100, x2 : 1500, y2 : 1600);

				var fn = CreateSliceCuts (closeSettingPanel: false);
				// The pierce distance is zeroed first, so each reference reflects only the part
				// edge gap.
				var idx = Array.FindIndex (fn.FindAllChildren (), a => a.Name == "Pierce distance from part edge");
				fn.FindChildAt (idx - 1).AsTextBox ().Text = "0";

				idx = Array.FindIndex (fn.FindAllChildren (), a => a.Name == "Microjoint gap at part edge");
				for (int i = 0; i < 6; i++)
					{
						fn.FindChildAt (idx - 1).AsTextBox ().Text = $"{i * 5}";
						// No TAB is sent here, so a half-second pause precedes each dump.
						Thread.Sleep (500);
						Assert.AreTextEqual (file1: $"{sliceFolder}Test_C200990/test_MJGapAtPartEdge_{i}.txt", DumpSkeletonCutsData ());
					}

				CloseGlob (fn.Parent);
			}

		[ Test (1545, "Edit the pierce distance from the part edge ", Type = TestType.Functional)]
		public void Test_C200991 ()
			{
				OpenFile (filePath: tData + fxFile);

				var fn = CreateSliceCuts (closeSettingPanel: false);
				var idx = Array.FindIndex (fn.FindAllChildren (), a => a.Name == "Pierce distance from part edge");
				// Pierce distances of 10, 20 and 30 map to references _1 to _3.
				for (int i = 1; i < 4; i++)
					{
						fn.FindChildAt (idx - 1).AsTextBox ().Text = (i * 10).ToString ();
						Assert.AreTextEqual (file1: $"{sliceFolder}Test_C200991/test_MovePierceDistFromPart_{i}.txt", file2: DumpSkeletonCutsData ());
					}

				CloseGlob (fn.Parent);
			}

		[ Test (1546, "Edit the overtravel distance of the sheet cut beyond the sheet edge", Type = TestType.Functional)]
		public void Test_C200992 ()
			{
				OpenFile (filePath: tData + fxFile);

				var fn = CreateSliceCuts (closeSettingPanel: false);
				// Four boxes lie three children apart before this label (idx - 10, - 7, - 4, - 1).
				// Each pass sets all four to the same value: 0, 5, then 10.
				var idx = Array.FindIndex (fn.FindAllChildren (), a => a.Name == "Overtravel after sheet edge");

				for (int i = 0; i < 3; i++)
					{
						fn.FindChildAt (idx - 10).AsTextBox ().Text = (i * 5).ToString ();
						fn.FindChildAt (idx - 7).AsTextBox ().Text = (i * 5).ToString ();
						fn.FindChildAt (idx - 4).AsTextBox ().Text = (i * 5).ToString ();
						fn.FindChildAt (idx - 1).AsTextBox ().Text = (i * 5).ToString ();

						Type (key: KeyShort.TAB);
						Assert.AreTextEqual (file1: $"{sliceFolder}Test_C200992/test_OvertravelDistBeyondSheet_{i}.txt", file2: DumpSkeletonCutsData ());
					}

				CloseGlob (fn.Parent);
			}

		[ Test (1547, "Force the pierce to happen within sheet ", Type = TestType.Functional)]
		public void Test_C200993 ()
			{
				OpenFile (filePath: tData + fxFile);
				CreateSliceCuts ();
				// The first NC comparison is taken with default settings, before the pierce option
				// is clicked.
				CheckNC ("C200993", "PierceOnSheet_OFF");

				var settingPane = OpenSheetCuttingRulesSettings ();
				// Dragging the first child of the vertical scroll bar down by 200 pixels brings
				// "Start by piercing on sheet" into view so it can be clicked.
				var pt = settingPane.FindFirstChild ("VerticalScrollBar").FindFirstChild ().GetClickablePoint ();
				var pt1 = pt;
				var pt2 = pt;
				pt2.Y += 200;
				DragAndDrop (pt1, pt2, MouseButton.Left, true);
				settingPane.FindFirstChild (e => e.ByText ("Start by piercing on sheet")).Click ();
				CheckNC ("C200993", "PierceOnSheet_ON");
			}

		[ Test (1548, "Check the working of the option to measure the nozzle height from sheet edge", Type = TestType.Functional)]
		public void Test_C200994 ()
			{
				OpenFile (filePath: tData + fxFile);
				var fn = CreateSliceCuts (closeSettingPanel: false);

				var pt = fn.FindFirstChild ("VerticalScrollBar").FindFirstChild ().GetClickablePoint ();
				var pt1 = pt;
				var pt2 = pt;
				pt2.Y += 500;
				DragAndDrop (pt1, pt2, MouseButton.Left, true);

				// The element array is captured once after scrolling. Both indices come from it,
				// while FindChildAt queries the live children, so the child order must not change
				// in between.
				var elements = fn.FindAllChildren ();
				var idx = Array.FindIndex (elements, a => a.Name == "Microjoint gap at sheet edge");
				fn.FindChildAt (idx - 1).AsTextBox ().Text = "0";

				var idx2 = Array.FindIndex (elements, a => a.Name == "Measuring distance from sheet edge");
				// i takes the values 0, 2, 4, 6, 8 and 10; each value names its own reference
				// file.
				for (int i = 0; i < 11; i += 2)
					{
						fn.FindChildAt (idx2 - 1).AsTextBox ().Text = i.ToString ();
						Type (key: KeyShort.TAB);

						Assert.AreTextEqual (file1: $"{sliceFolder}Test_C200994/test_NozzleHtMeasurePts_{i}.txt", file2: DumpNozzleHtMeasurePts ());
					}
			}

		[ Test (1549, "Reverse the tooling of any individual slice lines and segments", Type = TestType.Functional)]
		public void Test_C200995 ()
			{
				OpenFile (filePath: tData + fxFile);

				Type (key: 'n');
				DeleteSomePartsInTheLayout (x1: -25, y1: 100, x2: 1500, y2: 1600, RenestOption.RearrangeToCreateRemSheet);

				CreateSliceCuts ();
				Assert.AreTextEqual (file1: $"{sliceFolder}Test_C200995/test_BeforeReversingSliceCuts.txt", file2: DumpSkeletonCutsData ());

				// Reverse the slice lines perpendicular to the joint orientation
				List<Point> lies = MeasurePtsToPixel ([new (500, 1500), new (2500, 500), new (2500, 1500)]);

				// Every point gets its line reversed, but only the first two also get segment
				// reversal. ReverseSliceSegments works on the glob that ReverseSliceLine has just
				// opened.
				for (int i = 0; i < lies.Count; i++)
					{
						ReverseSliceLine (lies [i]);

						if (i < 2)
							ReverseSliceSegments (lies [i]);
					}

				Assert.AreTextEqual (file1: $"{sliceFolder}Test_C200995/test_AfterReversingSliceCuts.txt", file2: DumpSkeletonCutsData ());
			}

		[ Test (1551, "Delete any individual slice line and the slice segment within the slice line", Type = TestType.Functional)]
		public void Test_C200996 ()
			{
				OpenFile (filePath: tData + fxFile);

				Type (key: 'n');
				DeleteSomePartsInTheLayout (x1: -25, y1: 100, x2: 1500, y2: 1600, RenestOption.RearrangeToCreateRemSheet);

				CreateSliceCuts ();
				int initialCount = GetSliceSegementsCount ();

				// Even indices delete a whole slice line and odd indices delete one segment,
				// alternating across the four points.
				var lies = MeasurePtsToPixel ([new (2500, 1225), new (2500, 500), new (3000, 1000), new (3000, 500)]);
				for (int i = 0; i < lies.Count; i++)
					{
						if (int.IsEvenInteger (i))
							DeleteSliceLine (lies [i]);
						else
							DeleteSliceSegment (lies [i]);

						// Deleting the line at the third point removes 11 SliceCut steps; every
						// other action removes one. initialCount is updated in place, so starting
						// from N the checks expect N-1, N-2, N-13, then N-14.
						int deletedSliceSegs = i == 2 ? 11 : 1;
						Assert.True (GetSliceSegementsCount () == (initialCount -= deletedSliceSegs));
					}
			}

		[ Test (1552, "Move any individual slice cut by mouse drag", Type = TestType.Functional)]
		public void Test_C200997 ()
			{
				OpenFile (filePath: tData + fxFile);

				Type (key: 'n');
				DeleteSomePartsInTheLayout (x1: -25, y1: 100, x2: 1500, y2: 1600);

				CreateSliceCuts ();

				// 1) Slice line 1
				var lies = MeasurePtsToPixel ([new (500, 1435), new (620, 1435), new (2800, 500), new (2800, 620)]);

				MouseClick (point: lies [0]);
				// The click selects the slice line, and the drag moves it from x = 500 to 620; the
				// expected dump shows where the application placed it.
				DragAndDrop (start: lies [0], stop: lies [1]);

				// Opening Segments selects a single SliceCut, so the onlySelected dump yields one
				// line.
				WaitForGlob ().FindFirstChild (a => a.ByName ("Segments")).Click ();
				Assert.True ("(618.719,1490)...(618.719,-5)" == DumpSkeletonCutsData (onlySelected: true));

				// 2) Slice line 2
				MouseClick (point: lies [2]);
				DragAndDrop (start: lies [2], stop: lies [3]);

				WaitForGlob ().FindFirstChild (a => a.ByName ("Segments")).Click ();
				Assert.True ("(10,621.184)...(3005,621.184)" == DumpSkeletonCutsData (onlySelected: true));
			}

		[ Test (1553, "Move any individual slice cut (along X and Y) using position option", Type = TestType.Functional)]
		public void Test_C200998 ()
			{
				OpenFile (filePath: tData + fxFile);

				Type (key: 'n');

				CreateSliceCuts ();

				List<Point> lies = MeasurePtsToPixel ([new (500, 1500), new (3000, 500)]);
				for (int i = 0; i < lies.Count; i++)
					MoveSliceLine (sliceLineLie: lies [i]);

				Assert.AreTextEqual (file1: $"{sliceFolder}Test_C200998/test_MoveSliceLines.txt", file2: DumpSkeletonCutsData ());
			}

		[ Test (1554, "Change the cutting condition of an individual slice cut ", Type = TestType.Functional)]
		public void Test_C200999 ()
			{
				OpenFile (filePath: tData + fxFile);
				Type (key: 'n');

				CreateSliceCuts ();

				var lies = MeasurePtsToPixel ([new (500, 1500), new (1000, 1500), new (1500, 1500), new (2000, 1500), new (2500, 1500), new (3000, 500)]);
				// The names must match the combo box entries, and their order matches the six
				// points in lies.
				string[] ccs = ["Large", "Medium", "Small", "Mark", "Vaporize", "Dot mark"];

				for (int i = 0; i < ccs.Length; i++)
					{
						MouseClick (point: lies [i]);
						WaitForGlob ().FindFirstChild (a => a.ByName ("Segments")).Click ();

						var window = WaitForGlob ();
						var cutCondition = window.FindFirstChild ("CutCondition").AsComboBox ();

						cutCondition.Select (ccs [i]);
						Type (key: KeyShort.RETURN);
					}

				// The script walks the SliceCut steps, casts through LaserPathCut, LaserStep and
				// CutStep to read IsSelected, and sets result to the selected cut's cutting
				// condition name. The doubled braces become single braces in the script text.
				List<string> commands = ["string result;", "foreach (var cut in Flux.Layout.Current.AllSteps.OfType<Flux.SliceCut> ()) {" +
								$"   var lpc = (Flux.LaserPathCut)cut; " +
								$" var cutStep = (Flux.CutStep)((Flux.LaserStep)lpc); "+
								$" if (cutStep.IsSelected) {{ result = lpc.CC.Name.ToString(); " +
								$"return; }}}}"];

				// The second pass reselects each line, since the earlier edits only applied the
				// combo choices.
				for (int i = 0; i < ccs.Length; i++)
					{
						MouseClick (point: lies [i]);
						WaitForGlob ().FindFirstChild (a => a.ByName ("Segments")).Click ();

						var cc = RunScriptWithOutput (commands);
						string outcome = ccs [i];
						// The combo entry "Dot mark" is reported by the model as "Dot-mark".
						if (outcome == "Dot mark")
							outcome = "Dot-mark";
						Assert.True (RunScriptWithOutput (commands) == outcome);
					}
			}

		[ Test (1555, "Change the pierce condition of an individual slice cut ", Type = TestType.Functional)]
		public void Test_C201000 ()
			{
				OpenFile (filePath: tData + fxFile);
				Type (key: 'n');

				CreateSliceCuts ();

				var lies = MeasurePtsToPixel ([new (500, 1500), new (1000, 1500), new (2000, 1500)]);
				string[] pcs = ["Normal", "Gentle", "Mark"];

				for (int i = 0; i < pcs.Length; i++)
					{
						MouseClick (point: lies [i]);
						WaitForGlob ().FindFirstChild (a => a.ByName ("Segments")).Click ();

						var window = WaitForGlob ();
						var pierceType = window.FindFirstChild ("PierceType").AsComboBox ();

						pierceType.Select (pcs [i]);
						Type (key: KeyShort.RETURN);
					}

				List<string> commands = ["string result;",
									"foreach (var cut in Flux.Layout.Current.AllSteps.OfType<Flux.SliceCut> ()) {" +
									$"   var cutStep = (Flux.CutStep)((Flux.LaserStep)((Flux.LaserPathCut)cut)); " +
									$" if (cutStep.IsSelected) {{ result = cut.PierceCondition.Name.ToString(); return; }}}}"];

				for (int i = 0; i < pcs.Length; i++)
					{
						MouseClick (point: lies [i]);
						WaitForGlob ().FindFirstChild (a => a.ByName ("Segments")).Click ();

						string pc = pcs [i];
						// The combo entry "Mark" is reported by the model as "MarkPt".
						if (pc == "Mark")
							pc = "MarkPt";
						Assert.True (RunScriptWithOutput (commands) == pc);
					}
			}

		[ Test (1556, "Navigate to individual segments of a single slice cut using the 'prev' & 'next' options.", Type = TestType.Functional)]
		public void Test_C201001 ()
			{
				OpenFile (filePath: tData + fxFile);
				Type (key: 'n');

				CreateSliceCuts ();

				var pts = MeasurePtsToPixel ([new (500, 1500), new (3000, 500)]);
				// The expected segments are listed in the order the Next button visits them on the
				// line at x = 500.
				var testResults = new List<string> () { "(500,1197)...(500,-5)", "(500,1297)...(500,1280)", "(500,1397)...(500,1380)", "(500,1490)...(500,1480)" };

				MouseClick (point: MeasurePtToPixel (new (500, 1500)));
				WaitForGlob ().FindFirstChild (a => a.ByName ("Segments")).Click ();

				for (int i = 0; i < testResults.Count; i++)
					{
						Assert.True (testResults[i] == DumpSkeletonCutsData (onlySelected: true));
						WaitForGlob ().FindFirstChild (a => a.ByText ("Next")).Click ();
					}

				// The assertions expect the fourth Next to wrap back to the first segment, after
				// which Prev steps backwards from the last one.
				for (int i = 0; i < testResults.Count; i++)
					{
						// Index trace: i = 0 gives [0], i = 1 gives [^1] = [3], i = 2 gives [2],
						// and i = 3 gives [1]. That matches Prev moving from the first segment to
						// the last and then downward.
						Assert.True (testResults[i == 0 ? i : ^i] == DumpSkeletonCutsData (onlySelected: true));
						WaitForGlob ().FindFirstChild (a => a.ByText ("Prev")).Click ();
					}
			}

		[ Test (1557, "Change the sheet overtravel distance of any individual slice cut", Type = TestType.Functional)]
		public void Test_C201002 ()
			{
				OpenFile (filePath: tData + fxFile);
				DeleteSomePartsInTheLayout (x1: -25, y1: 100, x2: 1200, y2: 1600);

				CreateSliceCuts ();

				var pts = MeasurePtsToPixel ([new (500, 1500), new (0, 1000)]);
				for (int i = 0; i < pts.Count; i++)
					{
						MouseClick (point: pts [i]);
						WaitForGlob ().FindFirstChild (a => a.ByName ("Segments")).Click ();

						for (int j = 0; j < 2; j++)
							{
								var window = WaitForGlob ();
								// On j = 0 the segment is reversed in place; on j = 1 the glob
								// moves to the next segment.
								window.FindFirstDescendant (a => a.ByText (j == 0 ? "Reverse" : "Next")).Click ();

								var jointGap = window.FindFirstChild ("SliceJointGapSheet").AsTextBox ();
								jointGap.Text = "0";

								(var key, var testOutput, var delta) = (i, j) switch
								{
									(0, 0) => (Lie.Top, "(500,1483)...(500,#)", 1500),
									(0, 1) => (Lie.Bottom, "(500,15)...(500,-#)", 0),
									(1, 0) => (Lie.Left, "(15,1000)...(-#,1000)", 0),
									_      => (Lie.Right, "(2327,1000)...(#,1000)", 3000),	// (1, 1)		    
								};

								// Change the sheet overtravel distance
								for (int k = 0; k < 4; k++)
									{
										const int step = 10;
										var delta2 = k * step;
										window.FindFirstChild ($"SliceOvertravelAt{key}").AsTextBox ().Text = $"{delta2}";
										Type (key: KeyShort.TAB);

										// Trace for (0, 0) with delta = 1500: k = 0 gives 1501,
										// and k = 1 to 3 give 1510, 1520 and 1530. For (0, 1),
										// delta = 0 yields "-1" and then "-10", "-20" and "-30".
										Assert.True (testOutput.Replace (oldValue: "#", newValue: $"{delta + (k == 0 ? 1 : delta2)}") == DumpSkeletonCutsData (onlySelected: true));
									}

							}
					}
			}

		[ Test (1558, "Modify the pierce distance of any individual slice cut", Type = TestType.Functional)]
		public void Test_C201003 ()
			{
				OpenFile (filePath: tData + fxFile);
				DeleteSomePartsInTheLayout (x1: -25, y1: 100, x2: 1200, y2: 1600);

				CreateSliceCuts ();

				// Indexed as i * 4 + j: the first four entries belong to the vertical line and the
				// last four to the horizontal one. For example, i = 1 and j = 2 reads entry 6.
				string[] testResults = 
				[
					"(500,1318.5)...(500,1294)",
					"(500,1131)...(500,1108)",
					"(500,943.5)...(500,922)",
					"(500,756)...(500,736)",
					"(99.5,1000)...(124,1000)",
					"(207,1000)...(230,1000)",
					"(314.5,1000)...(336,1000)",
					"(422,1000)...(442,1000)"
				];

				var pts = MeasurePtsToPixel ([new (500, 1500), new (0, 1000)]);
				for (int i = 0; i < pts.Count; i++)
					{
						MouseClick (point: pts [i]);
						WaitForGlob ().FindFirstChild (a => a.ByName ("Segments")).Click ();

						var window = WaitForGlob ();
						for (int j = 0; j < 4; j++)
							{
								// Next is clicked before every edit, so each j changes a different
								// segment of the same line.
								window.FindFirstChild (a => a.ByText ("Next")).Click ();

								// Change the pierce distance from the end segments
								window.FindFirstChild ("SliceJointGapPart").AsTextBox ().Text = "0";
								// The pierce distances are 1.5, 3, 4.5 and 6.
								window.FindFirstChild ("SliceAppLength").AsTextBox ().Text = $"{(j + 1) * 1.5}";

								Type (key: KeyShort.TAB);

								Assert.True (testResults[(i * 4) + j] == DumpSkeletonCutsData (onlySelected: true));
							}						
					}
			}

		[ Test (1559, "Check whether only the valid options under the glob to edit individual slice cut are enabled to the user to edit", Type = TestType.Functional)]
		public void Test_C201004 ()
			{
				OpenFile (filePath: tData + fxFile);
				DeleteSomePartsInTheLayout (x1 : -25, y1 : 100, x2 : 1200, y2 : 1600);

				CreateSliceCuts ();

				var pts = MeasurePtsToPixel ([new (500, 1500), new (0, 1000), new (2500, 1500), new (3000, 500)]);
				for (int i = 0; i < 2; i++)
					{
						MouseClick (point: pts [i]);
						WaitForGlob ().FindFirstChild (a => a.ByName ("Segments")).Click ();

						// Relies on the declaration order of Lie. For i = 0 the calls are Top,
						// Bottom, then InBetween; for i = 1, Top + 3 is Left and Bottom + 1 is
						// Right. Reordering the enum breaks this.
						Verify (Lie.Top + i * 3);

						WaitForGlob ().FindFirstChild (a => a.ByText ("Prev")).Click ();
						Verify (Lie.Bottom + i);

						WaitForGlob ().FindFirstChild (a => a.ByText ("Prev")).Click ();
						Verify (Lie.InBetween);
					}

				Type (key: KeyShort.ESCAPE);
				// This deletion keeps the layout through Cancel. The remaining two points are then
				// checked as the vertical and horizontal sheet cut cases.
				DeleteSomePartsInTheLayout (x1: 0, y1: 580, x2: 2500, y2: 384, RenestOption.Cancel);

				// For sheet cut only
				for (int i = 2; i < pts.Count; i++)
					{
						MouseClick (point: pts [i]);
						WaitForGlob ().FindFirstChild (a => a.ByName ("Segments")).Click ();
						Verify (i == 2 ? Lie.Vertical : Lie.Horizontal);
					}
			}

		[ Test (1560, "Edit the microjoint gap at the sheet for an individual slice cut", Type = TestType.Functional)]
		public void Test_C201005 ()
			{
				OpenFile (filePath: tData + fxFile);
				DeleteSomePartsInTheLayout (x1: -25, y1: 100, x2: 1200, y2: 1600);

				CreateSliceCuts ();

				var pts = MeasurePtsToPixel ([new (500, 1500), new (0, 1000)]);
				// Sheet edge gaps of 0, 5, 10 and 15 for each line, indexed the same way as i * 4
				// + j.
				string[] testResults =
				[
					"(500,1490)...(500,1480)", 
					"(500,1495)...(500,1480)", 
					"(500,1490)...(500,1480)", 
					"(500,1485)...(500,1480)", 
					"(10,1000)...(18,1000)",
					"(5,1000)...(18,1000)",
					"(10,1000)...(18,1000)",
					"(15,1000)...(18,1000)"
				];

				for (int i = 0; i < pts.Count; i++)
					{
						MouseClick (point: pts [i]);
						WaitForGlob ().FindFirstChild (a => a.ByName ("Segments")).Click ();

						var win = WaitForGlob ();

						// Disable pierce distance
						win.FindFirstChild ("SliceAppLength").AsTextBox ().Text = "0";

						for (int j = 0; j < 4; j++)
							{
								// The gap is set to j * 5 on the same segment each time, with TAB
								// committing it before the dump.
								win.FindFirstChild ("SliceJointGapSheet").AsTextBox ().Text = $"{j * 5}";
								Type (key: KeyShort.TAB);

								Assert.True (testResults[(i * 4) + j] == DumpSkeletonCutsData (onlySelected: true));
							}
					}
			}

		[ Test (1563, "Edit the microjoint gap at the part for an individual slice cut", Type = TestType.Functional)]
		public void Test_C201006 ()
			{
				OpenFile (filePath: tData + fxFile);
				DeleteSomePartsInTheLayout (x1: -25, y1: 100, x2: 1200, y2: 1600);

				CreateSliceCuts ();

				var pts = MeasurePtsToPixel ([new (500, 1500), new (0, 1000)]);
				string[] testResults =
				[
					"(500,1320)...(500,1294)",
					"(500,1315)...(500,1299)",
					"(500,1310)...(500,1304)",
					"(500,1307)...(500,1307)",
					"(98,1000)...(124,1000)",
					"(103,1000)...(119,1000)",
					"(108,1000)...(114,1000)",
					"(111,1000)...(111,1000)"
				];

				for (int i = 0; i < pts.Count; i++)
					{
						MouseClick (point: pts [i]);
						WaitForGlob ().FindFirstChild (a => a.ByName ("Segments")).Click ();

						var win = WaitForGlob ();

						// Disable pierce distance
						win.FindFirstChild (a => a.ByText ("Next")).Click ();
						win.FindFirstChild ("SliceAppLength").AsTextBox ().Text = "0";

						for (int j = 0; j < 4; j++)
							{
								win.FindFirstChild ("SliceJointGapPart").AsTextBox ().Text = $"{j * 5}";
								Type (key: KeyShort.TAB);

								Assert.True (testResults[(i * 4) + j] == DumpSkeletonCutsData (onlySelected: true));
							}
					}
			}

		[ Test (1564, "Modify the nozzle height measure distance for an individual slice cut", Type = TestType.Functional)]
		public void Test_C201007 ()
			{
				OpenFile (filePath: tData + fxFile);

				CreateSliceCuts ();

				var pts = MeasurePtsToPixel ([new (500, 1500), new (0, 1000)]);
				for (int i = 0; i < pts.Count; i++)
					{
						MouseClick (point: pts [i]);
						WaitForGlob ().FindFirstChild (a => a.ByName ("Segments")).Click ();

						var win = WaitForGlob ();

						// On the vertical line only, Prev first moves the glob to a different
						// segment before the edits.
						if (i == 0)
							win.FindFirstChild (a => a.ByText ("Prev")).Click ();

						// Disable microjoint gap
						win.FindFirstChild ("SliceJointGapSheet").AsTextBox ().Text = "0";

						for (int j = 0; j < 5; j++)
							{
								// Change the nozzle height measure distance for individual cuts
								win.FindFirstChild ("SliceMeasureDist").AsTextBox ().Text = $"{(j + 1) * 2}";
								Type (key: KeyShort.TAB);

								// The file name joins i and j, so i = 1 with j = 4 (distance 10)
								// reads test_NozzleHtMeasurePts_14.txt.
								Assert.AreTextEqual (file1: $"{sliceFolder}Test_C201007/test_NozzleHtMeasurePts_{i}{j}.txt", file2: DumpNozzleHtMeasurePts ());
							}
					}
			}

		[ Test (1565, "Slice cut should adjust correctly when user move the parts within the layout", Type = TestType.Functional)]
		public void Test_C201008 ()
			{
				OpenFile (filePath: tData + fxFile);

				Type (key: 'n');
				Renest (RenestOption.RearrangeToFullSheet);
				CreateSliceCuts (xSpacing: 250, ySpacing: 250);
				Assert.AreTextEqual (file1: $"{sliceFolder}Test_C201008/test_RefreshSliceLines-0.txt", file2: DumpSkeletonCutsData ());

				// Move parts using Drag >> rearrange
				// Note: Few parts may be moved within the layout
				// Along Y-direction
				var pts = MeasurePtsToPixel ([new (2800, 1040), new (0, 1100), new (11.5, 1036), new (13, 1300), new (480, 1050), new (730, -53), new (520, 13), new (120, 13)]);
				// The parts above y = 1110 are removed first, without rearranging, so the drag and
				// move below operate on a known set of parts.
				DeleteSomePartsInTheLayout (x1: 0, y1: 1500, x2: 3000, y2: 1110, RenestOption.Cancel);
				DragAndDrop (pts [0], pts [1], MouseButton.Left, false);
				MouseClick (point: pts [2]);

				// The selected parts are moved and grouped through the glob, then clicked at two
				// points before ESCAPE ends the edit.
				MoveGlob (1000, 1000);
				WaitForGlob ().FindFirstDescendant (a => a.ByName ("Group")).Click ();

				MouseClick (point: pts [2]);
				Thread.Sleep (100);
				MouseClick (point: pts [3]);

				Type (key: KeyShort.ESCAPE);

				Assert.AreTextEqual (file1: $"{sliceFolder}Test_C201008/test_RefreshSliceLines-1.txt", file2: DumpSkeletonCutsData ());

				// Along X-direction
				DeleteSomePartsInTheLayout (0, 1050, 550, -50, RenestOption.Cancel);
				DragAndDrop (pts [4], pts [5], MouseButton.Left, false);
				MouseClick (point: pts [6]);

				MoveGlob (1000, 1000);
				WaitForGlob ().FindFirstDescendant (a => a.ByName ("Group")).Click ();

				DragAndDrop (start: pts [6], stop: pts [7]);

				Type (key: KeyShort.ESCAPE);

				Assert.AreTextEqual (file1: $"{sliceFolder}Test_C201008/test_RefreshSliceLines-2.txt", file2: DumpSkeletonCutsData ());

				// Try re-arranging
				Renest (RenestOption.RearrangeToFullSheet);
				Assert.AreTextEqual (file1: $"{sliceFolder}Test_C201008/test_RefreshSliceLines-3.txt", file2: DumpSkeletonCutsData ());
			}

//---------------------------------------------

		[ Test (1566, "Add option to mark remainder sheet thickness, size and material", Type = TestType.Functional)]
		public void Test_C168077 ()
			{
				OpenFile (filePath: tData + fxFile);

				Renest (RenestOption.RearrangeToCreateRemSheet);
				// Reads the text of the first LaserText step, which holds the remainder marking.
				string command = "var result = ((Flux.LaserText)(Flux.Layout.Current.AllSteps.OfType<Flux.LaserText> ().First())).Text;";

				var settingPane = CreateRemainderSheet (minWidth: 150, closeSettingPanel: false);
				var idx = Array.FindIndex (settingPane.FindAllChildren (), a => a.Name == "Mark remainder sheet with size, material & thickness");
				// The label's own element is clicked here, not the box before it, which toggles
				// the marking option.
				settingPane.FindChildAt (idx).Click ();

				Thread.Sleep (500);
				Assert.True (RunScriptWithOutput (command) == "Steel 1.5mm 173.57x1500");

				CloseGlob (settingPane.Parent);

				DeleteSomePartsInTheLayout (x1: -25, y1: 100, x2: 1500, y2: 1600);
				Assert.True (RunScriptWithOutput (command) == "Steel 1.5mm 439x1500");

				CreateRemainderSheet (closeSettingPanel: true);
				// After the second CreateRemainderSheet call clicks the remainder option again,
				// the marking text is expected to be empty.
				Assert.True (RunScriptWithOutput (command) == "");
			}

		/// <summary>
		/// Opens the skeleton cuts pane, optionally clicks "Create remainder sheet" (each click
		/// toggles it), and writes minWidth. It returns null when it closes the panel, so callers
		/// that need the pane must pass closeSettingPanel: false.
		/// </summary>
		internal static AutomationElement CreateRemainderSheet (int minWidth = 500, bool click = true, bool closeSettingPanel = true)
			{
				var settingPane = OpenSheetCuttingRulesSettings ();

				if (click)
					settingPane.FindFirstChild (a => a.ByName ("Create remainder sheet")).Click ();

				// Depends on TextBox order in the pane: index 2 is the minimum width, while
				// CreateSliceCuts writes indices 0 and 1.
				var bounds = settingPane.FindAllChildren (a => a.ByClassName ("TextBox"));
				bounds [2].AsTextBox ().Text = minWidth.ToString ();

				if (closeSettingPanel)
					{
						CloseGlob (settingPane.Parent);
						return null;
					}
				else
					return settingPane;
			}

		/// <summary>
		/// Same pattern for slicing. It ensures layout view, optionally clicks "Slice sheet
		/// skeleton" (which toggles it), and writes the X and Y spacing into the first two text
		/// boxes. It returns the pane only when it is left open.
		/// </summary>
		internal static AutomationElement CreateSliceCuts (int xSpacing = 500, int ySpacing = 500, bool click = true, bool closeSettingPanel = true)
			{
				if (RunScriptWithOutput ("var result = Flux.PartEditor.Current.Skin.ToString();") != "Layout")
					Type (key: 'n');

				var fn = OpenSheetCuttingRulesSettings ();
				if (click)
					fn.FindFirstChild (a => a.ByName ("Slice sheet skeleton")).Click ();

				var bounds = fn.FindAllChildren (a => a.ByClassName ("TextBox"));
				bounds [0].AsTextBox ().Text = xSpacing.ToString ();
				bounds [1].AsTextBox ().Text = ySpacing.ToString ();

				if (closeSettingPanel)
					{
						CloseGlob (fn.Parent);
						return null;
					}
				else
					return fn;
			}

		/// <summary>
		/// Brings the editor into layout view, opens settings from the command bar, sends 'a',
		/// selects the "Skeleton cuts" page, and returns its ScrollViewer. Every field lookup by
		/// label index in the tests runs against this element.
		/// </summary>
		internal static AutomationElement OpenSheetCuttingRulesSettings ()
			{
				if (RunScriptWithOutput ("var result = Flux.PartEditor.Current.Skin.ToString();") != "Layout")
					Type (key: 'n');

				MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("settings")).Click ();
				Type (key: 'a');
				// If no SheafEditor child exists, the window is taken as the parent of the first
				// cCloseBtn descendant instead.
				var mnWin = MainWin.FindFirstChild ("SheafEditor") ?? MainWin.FindFirstDescendant ("cCloseBtn").Parent;
				mnWin.FindFirstDescendant (a => a.ByName ("Skeleton cuts")).Click ();

				return mnWin.FindFirstDescendant (a => a.ByClassName ("ScrollViewer"));
			}

		/// <summary>
		/// Requires layout view. It drags a selection rectangle between two measured points,
		/// deletes the selection, and then applies option, which by default rearranges to the full
		/// sheet; Cancel keeps the other parts in place.
		/// </summary>
		internal void DeleteSomePartsInTheLayout (int x1 = -25, int y1 = 100, int x2 = 1200, int y2 = 1600, RenestOption option = RenestOption.RearrangeToFullSheet)
			{
				Assert.True (RunScriptWithOutput ("var result = Flux.PartEditor.Current.Skin.ToString();") == "Layout");
				var lies = MeasurePtsToPixel ([new (x1, y1), new (x2, y2)]);

				DragAndDrop (lies [0], lies [1], MouseButton.Left, false);

				Type (key: KeyShort.DELETE);
				Renest (option);
			}

		/// <summary>
		/// Builds a script that writes each SliceCut as "(start)...(end)" with coordinates rounded
		/// to 3 places, one per line, then trims the text. With onlySelected, only cuts whose
		/// CutStep reports IsSelected are written, and the tests compare that output with a single
		/// line.
		/// </summary>
		public string DumpSkeletonCutsData (bool onlySelected = false)
			{
				List<string> commands = [
					"StringBuilder sb = new ();",

					"foreach (var cut in Flux.Layout.Current.AllSteps.OfType<Flux.SliceCut> ()) {" +
					"   var sliceCut = (Flux.SliceCut)cut;" +
					"  var sliceCutPts = $\"({sliceCut.Start.Round(3)})...({sliceCut.End.Round(3)})\";" +
					(onlySelected ? "if (((Flux.CutStep)((Flux.LaserStep)((Flux.LaserPathCut)cut))).IsSelected) { sb.AppendLine (sliceCutPts); return; }" : "sb.AppendLine (sliceCutPts);") +
					"}",

					"string result = sb.ToString ().Trim ();"
				];

				return RunScriptWithOutput (commands);
			}

		/// <summary>
		/// Writes every measuring point of every SliceCut, rounded to 3 places, one per line.
		/// Unlike DumpSkeletonCutsData, it does not trim the text, so the reference files must
		/// match it as produced.
		/// </summary>
		public string DumpNozzleHtMeasurePts ()
			{
				List<string> commands = [
					"StringBuilder sb = new ();",

					"foreach (var cut in Flux.Layout.Current.AllSteps.OfType<Flux.SliceCut> ()) {" +
					"   var pts = ((Flux.SliceCut)cut).MeasurePoints.ToList ();" +
					"  foreach (var pt in pts) sb.AppendLine (pt.Round(3).ToString());" +
					"}",

					"string result = sb.ToString ();"
				];

				return RunScriptWithOutput (commands);
			}

		#region Globals

		/// <summary>
		/// Shared path, under tempPath, read by CheckNC and Test_C200988 and removed by CleanUp.
		/// </summary>
		static string tempFile = tempPath + "temp.txt";

		/// <summary>
		/// Generates NC output with an empty suffix and no trimming, then compares tempFile with
		/// the reference at sliceFolder/Test_{folder}/test_{filename}.txt.
		/// </summary>
		void CheckNC (string folder, string filename)
			{
				NCFileCreation (suffix: "", trimNC: false);
				Assert.AreTextFilesEqual (reference: $"{sliceFolder}/Test_{folder}/test_{filename}.txt", test: tempFile);
			}

		/// <summary>
		/// Reverse the slice line perpendicular to the joint orientation.
		/// </summary>
		internal static void ReverseSliceLine (Point sliceLineLie)
			{
				MouseClick (point: sliceLineLie);
				WaitForGlob ().FindFirstDescendant (a => a.ByName ("Flip direction")).Click ();
			}

		/// <summary>
		/// Reverse the slice line segments along the joint direction.
		/// </summary>
		internal static void ReverseSliceSegments (Point sliceLineLie)
			{
				// Acts on the glob already open for the cut selected by an earlier click, so it
				// must follow ReverseSliceLine or another selection of the same cut.
				WaitForGlob ().FindFirstChild (a => a.ByName ("Segments")).Click ();
				WaitForGlob ().FindFirstDescendant (a => a.ByName ("Reverse")).Click ();
			}

		// Delete individual slice lines
		internal static void DeleteSliceLine (Point sliceLineLie)
			{
				// Clicking the line opens its glob, whose Delete removes the whole slice line.
				MouseClick (point: sliceLineLie);
				WaitForGlob ().FindFirstDescendant (a => a.ByName ("Delete")).Click ();
			}

		// Delete individual slice segments
		internal static void DeleteSliceSegment (Point sliceLineLie)
			{
				// Only checks the execution but not responsible for checking undo/redo
				MouseClick (point: sliceLineLie);
				// Opens the segment list and moves one step with Next before Delete, so the second
				// segment in Next order is removed, not the first.
				WaitForGlob ().FindFirstChild (a => a.ByName ("Segments")).Click ();
				WaitForGlob ().FindFirstChild (a => a.ByText ("Next")).Click ();
				WaitForGlob ().FindFirstDescendant (a => a.ByName ("Delete")).Click ();
			}

		/// <summary>
		/// Counts SliceCut steps in the layout; the tests treat each step as one slice segment.
		/// </summary>
		internal static int GetSliceSegementsCount () => int.Parse (RunScriptWithOutput ("string result = Flux.Layout.Current.AllSteps.OfType<Flux.SliceCut> ().ToList().Count.ToString();"));

		// Adjust slice line position
		internal static void MoveSliceLine (Point sliceLineLie)
			{
				// The click opens the line's glob, which holds the SliceLinePosition box.
				MouseClick (point: sliceLineLie);

				var textBox = WaitForGlob ().FindFirstChild ("SliceLinePosition").AsTextBox ();
				textBox.Text += 100.ToString ();
			}

		/// <summary>
		/// The member names are inserted into automation IDs such as SliceOvertravelAtTop, and
		/// Test_C201004 relies on the declaration order for arithmetic.
		/// </summary>
		enum Lie { Top, Bottom, Right, Left, InBetween, Vertical, Horizontal }
		/// <summary>
		/// Asserts which per-cut fields are enabled. Vertical and Horizontal stand for pure sheet
		/// cuts: both of their overtravel boxes and the sheet gap are enabled, and the part gap and
		/// pierce length are disabled. Other values are part slice segments: the end segments
		/// enable measuring distance, their own overtravel box and the sheet gap, while InBetween
		/// disables them.
		/// </summary>
		static void Verify (Lie side)
			{
				// For sheet cut
				if (side == Lie.Vertical || side == Lie.Horizontal)
					{
						CheckEnabled (textBox: "SliceMeasureDist");                             // Nozzle height measurement dist is always enabled
						CheckEnabled (textBox: $"SliceOvertravelAt{(side == Lie.Vertical ? "Top" : "Left")}", isEnable: true);
						CheckEnabled (textBox: $"SliceOvertravelAt{(side == Lie.Vertical ? "Bottom" : "Right")}", isEnable: true);
						CheckEnabled (textBox: "SliceJointGapSheet", isEnable: true);         // Always enabled
						CheckEnabled ("SliceJointGapPart", false);
						CheckEnabled ("SliceAppLength", false);
						return;
					}

				// For slice cut - part cut
				var isEnable = side != Lie.InBetween;
				CheckEnabled (textBox: "SliceMeasureDist", isEnable);
				if (isEnable)
					CheckEnabled (textBox: $"SliceOvertravelAt{side}", isEnable);

				CheckEnabled ("SliceJointGapSheet", isEnable);
				CheckEnabled ("SliceJointGapPart", isEnable: true);        		            // Always enabled
				CheckEnabled ("SliceAppLength", isEnable: true);
			}

		/// <summary>
		/// Looks up the box by automation ID in the currently open glob and asserts its enabled
		/// state, which is expected to be enabled unless stated otherwise.
		/// </summary>
		internal static void CheckEnabled (string textBox, bool isEnable = true) => Assert.True (WaitForGlob ().FindFirstChild (textBox).AsTextBox ().IsEnabled == isEnable);

		#endregion
	}
}
