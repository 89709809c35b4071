/*
 * Automated UI tests for the nesting features of the Flux CAM application, driven through FlaUI
 * with key presses, mouse clicks at sheet coordinates converted to pixels, and scripts run inside
 * the application. Each test opens a drawing or .fx file, runs a quick nest or changes a setting,
 * and then compares the result against a stored expected file. Those files are text dumps of the
 * layout or selection, reference bitmaps, or NC output checked by CutUtils. The fixture configures
 * machine 97 before the tests and, once they finish, removes that machine and any .txt and .png
 * files from the temp folder. The static helpers at the end turn menu choices into key letters and
 * run the comparison scripts. HoldKey keeps the held key in a static field, so every press must be
 * followed by HoldKey(0).
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using FlaUI.Core.Definitions;
using Flit;

using static FluxTester.FluxCut.CutUtils;
using FlaUI.Core.Capturing;
using System.Drawing;
using FluxTester.FluxCut;
using FluxTester.FluxCut.Smoke;
using System.Text;
using KeyShort = FluxTester.Utils.KeyShort;

namespace FluxTester
{
	//
	//  Part Nesting
	//
	[TestFixture (1501, "Nesting Test", Module = "FluxCut", Subsystem = "Nesting")]
    internal partial class Nesting
	{
        /// <summary>
        /// Layout file that most tests open, either from the test data folder or through
        /// CutUtils.OpenCutFile. Expected results are stored under tData in folders named "Test_"
        /// plus the test id.
        /// </summary>
        const string FXFILE = "123.fx";
		/// <summary>
		/// Machine id installed by Init and removed by CleanUp. Test_C200834 and Test_C240200 also
		/// pass it to EnableDetectLine.
		/// </summary>
		const string TESTMACHINEID = "97";

        // Initialize test run.
        [FixtureInitialize]
        public void Init() => Utils.ConfigureMachine (TESTMACHINEID);

        // Cleanup after ALL tests in this fixture run.
        [FixtureCleanUp]
        public void CleanUp()
        {
            // Contains is a substring match on the full path, so a file such as "x.txt.bak" is
            // deleted as well. The sweep also removes the test.png that CheckLuxScreen writes.
            foreach (var file in Directory.GetFiles (Utils.tempPath))
            {
                if (file.Contains (".txt") || file.Contains (".png")) File.Delete (file);
            }
            // Runs after the temp sweep and undoes the Init configuration. Machine 130167, which
            // Test_C214764 configures, is not removed here.
            Utils.UninstallMachine (TESTMACHINEID);
        }

        /// <summary>
        /// Sets the part thickness and the default cut machine by script, explodes all blocks,
        /// retools every element, then applies the "Similar" option and counts the selected cut
        /// steps.
        /// </summary>
        [Test (424, "Similar option highlights Parts with the same angle and tooling should be selected together",
    Type = TestType.Manual)]
        public void Test_C122099()
        {
            // The script that follows reads the current part, so it has to run after the file is
            // open.
            Utils.OpenFile (Utils.tData + "thinComplex.dxf", false);
			// test data has a verticle unneeded vertex line meeting the left part that part of geometry is merged.

			// sequence's index are di000005 and di000022 which are the two DIs in the drawing that are adjacent and have the same tooling (thickness 4).
			Utils.RunScript ("Flux.PartEditor.Current.Part.Info.Thickness = 4; Flux.CutMachine.Default = Flux.CutMachine.Get (2230001);");
            // Double-clicks the fixed test point so that a glob opens for the element under it.
            DoubleClickTestPoint ();
            var wgd = Utils.WaitForGlob ();
            Assert.IsNotNull (wgd, "Glob not visible");
            // "All Blocks" selects every block, and the glob is then waited for again before
            // "Explode" is looked up in it.
            var ablock = wgd.FindFirstChild (y => y.ByName ("All Blocks"));
            ablock.Click (false);
            wgd = Utils.WaitForGlob ();
            var explode = wgd.FindFirstDescendant (y => y.ByName ("Explode"));
            explode.Click (false);
            Utils.Type ("l");
            // Recompute checks the current skin before choosing the menu letter, so the same
            // option works in both skins.
            Recompute (RecomputeOption.RetoolAllElements);
            DoubleClickTestPoint ();
            // The glob is fetched again because the earlier reference belongs to a glob that
            // DoubleClickTestPoint has replaced.
            wgd = Utils.WaitForGlob ();
            // "Similar" extends the selection to steps that share the clicked element's angle and
            // tooling.
            var simglob = wgd.FindFirstChild (y => y.ByName ("Similar"));
            simglob.Click (false);
            // The script counts AllSteps entries with IsSelected set and returns the count as
            // text, which is why the expected value is the string "55".
            var results = Utils.RunScriptWithOutput ([
                "int count = 0;",
                "foreach (var v in Flux.Part.Current.CutTech.AllSteps) { if (v.IsSelected) count++; } ",
                "var result = count.ToString();"]);
            Assert.AreEqual (results, "55");
        }
        [Test (437, "Parts Selection using the options: 'Same parts', 'Similar parts in row' and 'Similar parts in column' ",
 Type = TestType.Manual)]
        public void Test_C123187()
        {
            // Each option gets a freshly opened file and a new multi-part nest, so a selection
            // made in one pass never carries into the next.
            string[] options = ["Same Parts", "Similar Parts in Row", "Similar Parts in Column"];
            for (int i = 0; i < 3; i++)
            {
                var str = options[i];
                Utils.OpenFile(Utils.tData + FXFILE, false);
                DoNewQuickNest(false);
                // Clicks the part at sheet point (50, 90). SelectPartsBy assumes this click has
                // opened that part's glob.
                Utils.MouseClick(Utils.MeasurePtToPixel(new(50, 90)));
                SelectPartsBy(str);
                // For the option "Same Parts" the result is compared with
                // tData/Test_C123187/test_Same Parts.txt.
                CheckSelectedParts("C123187", "test_" + str);
            }
        }

        [Test (428, "Moving the part by dragging", Type = TestType.Manual)]
		public void Test_C122169()
		{
			Utils.OpenFile (Utils.tData + FXFILE);

			// true makes DoNewQuickNest Shift-click the Quick-Nest button, giving a single-part
			// nest.
			DoNewQuickNest (true);

            // Points are given in sheet measure units and converted to screen pixels, so the test
            // does not depend on zoom or window size.
            List<Utils.Measure> pts = [new(50,90), new(150, 90)];
            var points = Utils.MeasurePtsToPixel (pts);
			Utils.MouseClick (points[0]);
			// The drag starts from wherever the mouse ended after the click, which is points[0].
			Utils.DragAndDrop (Mouse.Position, points[1], MouseButton.Left);
			// Escape ends the move, and then the layout dump is compared with the stored text.
			Utils.Type (KeyShort.ESCAPE);

            CheckPartsInLayout("C122169", "test_MovePartByDrag");
        }

		[Test (1510, "Moving the part by selecting it", Type = TestType.Manual)]
		public void Test_C122170()
        {
            Utils.OpenFile(Utils.tData + FXFILE);

            DoNewQuickNest(true);

            List<Utils.Measure> pts = [new(50,90), new(150, 90)];
            var points = Utils.MeasurePtsToPixel(pts);
            // Unlike the drag test, no button is held here: after this click the mouse is only
            // moved to points[1].
            Utils.MouseClick(points[0], true, false);
            Utils.MouseMove (points[1]);
            Utils.Type (KeyShort.ESCAPE);

            CheckPartsInLayout("C122170", "test_MovePartBySelect");
        }

        [Test (1511, "Creating array of parts in layout", Type = TestType.Manual)]
		public void Test_C122172()
        {
            Utils.OpenFile(Utils.tData + FXFILE);

            DoNewQuickNest(true);

            // points[0] picks a part, points[1] to points[2] is the first drag, and points[3] to
            // points[4] is the second drag made after select-all.
            List<Utils.Measure> pts = [new(50, 90), new(87, 167), new(190, 1500), new (90, 1360), new(3000, 1500)];
            var points = Utils.MeasurePtsToPixel(pts);
            Utils.MouseClick(points[0]);
            //move mouse away so the glob doesn't get openned
            Utils.MoveGlob (1000, 1000, null);
            Utils.DragAndDrop (points[1], points[2], MouseButton.Left);
			Utils.Type (KeyShort.ESCAPE);

            // Ctrl+A selects everything in the layout, so the second drag works on the result of
            // the first one.
            Utils.Type ('a', KeyShort.CONTROL);
            //move mouse away so the glob doesn't get openned
            Utils.MoveGlob (1000, 1000, null);
            Utils.DragAndDrop (points[3], points[4], MouseButton.Left);
            Utils.Type (KeyShort.ESCAPE);
            CheckPartsInLayout("C122172", "test_CreatePartsArray");
        }

        [Test (434, "Overlapping parts are shown in red", Type = TestType.Manual)]
		public void Test_C123184()
        {
            Utils.OpenFile(Utils.tData + FXFILE);

            DoNewQuickNest(true);

            // Control is held while Escape is pressed. HoldKey(0) then releases it, because
            // otherwise Control would stay down for every later input.
            HoldKey (VirtualKeyShort.CONTROL);
            Utils.Type (KeyShort.ESCAPE);
            HoldKey (0);

            // Compares the rendered scene with the reference image, passing 95 as the tolerance
            // argument.
            CheckLuxScreen("C123184", "test_OverlappingParts");
		}

		[Test (1513, "Group parts together", Type = TestType.Manual)]
		public void Test_C123186()
        {
            Utils.OpenFile(Utils.tData + FXFILE);

            // false gives a plain-click, multi-part nest.
            DoNewQuickNest(false);
            Utils.MouseClick(Utils.MeasurePtToPixel(new(50, 90)));
            // Keeps the glob that SelectPartsBy returns, so the Group button is searched for in
            // that same glob.
            var glob = SelectPartsBy("Similar");
            var group = glob.FindFirstDescendant(x => x.ByName("Group"));
            group.Click (false);
            Utils.Type (KeyShort.ESCAPE);

            // After grouping, clicking the part at (150, 90) is checked against test_grouped. The
            // same click after Ungroup is checked against test_ungrouped, so the two files record
            // the selection with and without the group.
            Utils.MouseClick(Utils.MeasurePtToPixel(new(150, 90)));
            CheckSelectedParts("C123186", "test_grouped");

            Utils.MouseClick(Utils.MeasurePtToPixel(new(50, 90)));
            // The glob is fetched again after the click because the click opens a new one.
            glob = Utils.WaitForGlob()!;
            var ungroup = glob.FindFirstDescendant(x => x.ByName("Ungroup"));
            ungroup.Click (false);
            Utils.MouseClick(Utils.MeasurePtToPixel(new(150, 90)));
            CheckSelectedParts("C123186", "test_ungrouped");
        }

        [Test (1514, "Nest start corner option", Type = TestType.Manual)]
		public void Test_C123192()
        {
            // i indexes the combobox items in step with options, so options must list the corners
            // in the order the combobox shows them.
            int i = 0;
            Utils.OpenFile(Utils.tData + FXFILE);
            DoNewQuickNest (true);
            string[] options = ["Bottom left", "Bottom right", "Top left", "Top right"];
            foreach (var option in options)
            {
                // Opens the workflow panel and right-clicks nothing: it clicks the Quick-Nest
                // entry's clickable point so that its settings appear in the SheafEditor.
                Utils.MainWin.FindFirstDescendant (e => e.ByName("workflow")).Click (false);
                var panel = Utils.FindElement(() => Utils.MainWin.FindFirstChild ("WorkflowPanel"));
                var quickNest = panel.FindAllChildren().First(a => a.Name.StartsWith("Quick-Nest"));
                var btnPt = quickNest.GetClickablePoint();
                Utils.MouseClick(btnPt);
                var sheafEd = Utils.MainWin.FindFirstChild("SheafEditor")!;
                // The second ComboBox in the editor pane ([1]) is taken to be the start-corner
                // box, so this depends on the order of the controls.
                var nestBox = sheafEd.FindFirstChild(x => x.ByControlType(FlaUI.Core.Definitions.ControlType.Pane))
                    .FindAllChildren(a => a.ByControlType(FlaUI.Core.Definitions.ControlType.ComboBox))[1]
                    .AsComboBox();
                nestBox.Expand();
                nestBox.Items[i++].Click(false);
                // Clicks the Quick-Nest entry again, and then DoNewQuickNest runs a nest that uses
                // the chosen corner.
                Utils.MouseClick(btnPt);
                DoNewQuickNest (true);
                CheckPartsInLayout("C123192", "test_" + option!);
            }
        }

		[Test (1517, "Nesting options under Nesting icon in the command bar", Type = TestType.Manual)]
		public void Test_C145736()
        {
            // The names line up by index with RenestOption values 0 to 4, so menuOptions[i] names
            // the output of (RenestOption)i. Cancel, value 5, is never reached by the loop.
            string[] menuOptions = ["CreateRemSheet", "UseFullSheet", "SpreadAlongX", "SpreadAlongY", "SpreadAlongXandY"];

            Utils.OpenFile(Utils.tData + FXFILE);
            DoNewQuickNest (true);

            // points[0] selects a part, and points[1] to points[2] is the drag that adds more
            // parts before renesting.
            List<Utils.Measure> pts = [new(50,90), new(87, 167), new(1500,1500)];
            var points = Utils.MeasurePtsToPixel(pts);
			Utils.MouseClick (points[0]);
			Utils.MoveGlob (1000, 1000, null);
			Utils.DragAndDrop (points[1], points[2], MouseButton.Left);
            // Waits for the glob to appear before Escape closes it.
            Utils.WaitForGlob ();
			Utils.Type (KeyShort.ESCAPE);

			for (int i = 0; i < 5; i++)
			{
                // The int is cast to the enum. For example, i = 2 gives SpreadPartsAlongX, which
                // Renest types as 'c'.
                Renest((RenestOption)i);
                CheckPartsInLayout("C145736", "test_" + menuOptions[i]);
                // A two-second pause between renests before the next menu is opened.
                Thread.Sleep (2000);
			}
        }

		[Test (3516, "Display of support pins in Cut view", Type = TestType.Manual)]
		public void Test_C200391()
		{
			Utils.OpenFile (Utils.tData + FXFILE);
			Utils.Type ('n');
			// Opens the settings from the command bar. The surrounding key presses 'n' and 'a'
			// lead to the SheafEditor that holds the Cut View page.
			Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("settings")).Click (false);
			Utils.Type ('a');
            var sheafEd = Utils.MainWin.FindFirstChild ("SheafEditor")!;
            sheafEd.FindFirstDescendant (a => a.ByName ("Cut View")).Click (false);
            var scroll = sheafEd.FindFirstChild (a => a.ByClassName ("ScrollViewer"));
			// Turns on "Show support pins", and the scene is then compared with the supportPins
			// reference image.
			scroll.FindFirstChild (a => a.ByName ("Show support pins")).Click (false);

            CheckLuxScreen("C200391", "supportPins");
		}


        [Test (3539, "Remove Measure point")]
        public void Test_C200834()
        {
            CutUtils.OpenCutFile("measurePointSample.fx");
            // Turns on line detection for the test machine before the measure points are edited.
            CutUtils.EnableDetectLine(Utils.MainWin, TESTMACHINEID);

            Utils.Type('l');
            Thread.Sleep(300); // wait for loading of file

            // 'n' with its own short wait, then Escape, before the layout glob is opened.
            Utils.Type('n');
            Thread.Sleep(300);
            Utils.Type(KeyShort.ESCAPE);

            // The sheet origin is clicked once to select it. After ChangeMeasurePoints it is
            // clicked again to remove the measure point there.
            Point ptZero = Utils.MeasurePtToPixel(new(0, 0));
            Utils.MouseClick(ptZero);
            LayoutGlob.Open(false).ClickChangeMeasurePoints();
            Utils.MouseClick(ptZero);
            // Checks the NC output against the "removemeasurepoints" expectation for this test.
            CutUtils.ValidateNC(CutUtils.ECutTestType.FNesting, "removemeasurepoints", "Test_C200834");
            Utils.ForceCloseFlux();
        }


        [Test (3548, "Adding a Measure point to a sheared sheet")]
        public void Test_C240200()
        {
            // The first file is opened only so that line detection can be turned on. Escape closes
            // it before the sheared part is opened.
            CutUtils.OpenCutFile("measurePointSample.fx");
            CutUtils.EnableDetectLine(Utils.MainWin, TESTMACHINEID);
            Utils.Type (KeyShort.ESCAPE);

            CutUtils.OpenCutFile("Sheared_part.fx");
            // In change-measure-points mode, clicking the origin adds a measure point to the
            // sheared sheet.
            LayoutGlob.Open(false).ClickChangeMeasurePoints();
            Point ptZero = Utils.MeasurePtToPixel(new(0, 0));
            Utils.MouseClick(ptZero);
            CutUtils.ValidateNC(CutUtils.ECutTestType.FNesting, "shearedpart", "Test_C240200");
        }


		[Test (3571, "Sheet margins option", Type = TestType.Manual)]
		public void Test_C214103()
        {
            // Opens the layout settings through the workflow panel. Image [7] is chosen by
            // position, so it depends on the panel order.
            CutUtils.OpenCutFile (FXFILE);
            var mWin = Utils.MainWin;
            Utils.Type('l');
            System.Threading.Thread.Sleep (500);
            var panel = Utils.FindElement (() => mWin.FindFirstChild ("CmdBar").FindFirstChild (x => x.ByName ("workflow")));
            panel.Click (false);
            var wfPanel = mWin.FindFirstChild("WorkflowPanel")!;
            var img = wfPanel.FindAllChildren(x => x.ByClassName("Image"));
            img[7].Click (false);
            var sheafEd = mWin.FindFirstChild("SheafEditor")!;
            var scroll = sheafEd.FindFirstChild(x => x.ByClassName("ScrollViewer"))!;
            // The settings text boxes have the automation id "None", so they are picked by index.
            // Indices 2 to 5 are set to 50 for the margins, and Test_C214104 uses index 6 for part
            // spacing.
            var tf = scroll.FindAllChildren (x => x.ByAutomationId ("None"));
            tf[2].AsTextBox ().Text = "50";
            tf[3].AsTextBox ().Text = "50";
            tf[4].AsTextBox ().Text = "50";
            tf[5].AsTextBox ().Text = "50";
            // Two Escapes followed by a half-second pause come before the new quick nest.
            Utils.Type (KeyShort.ESCAPE);

            Utils.Type (KeyShort.ESCAPE);
            System.Threading.Thread.Sleep (500);
            DoNewQuickNest(false);
            // This is CutUtils' three-argument CheckPartsInLayout, not the two-argument helper in
            // this class.
            CutUtils.CheckPartsInLayout (CutUtils.ECutTestType.FNesting, "sheetmargins", "Test_C214103");
            Utils.ForceCloseFlux();
        }
        [Test (3572, "Spacing between parts", Type = TestType.Manual)]
		public void Test_C214104()
        {
            CutUtils.OpenCutFile (FXFILE);
            var mWin = Utils.MainWin;
            Utils.Type('l');
            var panel = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (x => x.ByName ("workflow")));
            panel.Click (false);
            var wfPanel = mWin.FindFirstChild("WorkflowPanel")!;
            var img = wfPanel.FindAllChildren(x => x.ByClassName("Image"));
            img[7].Click (false);
            var sheafEd = mWin.FindFirstChild ("SheafEditor")!;
            var scroll = sheafEd.FindFirstChild (x => x.ByClassName ("ScrollViewer"));
            var tf = scroll.FindAllChildren (x => x.ByAutomationId ("None"));
            tf[6].AsTextBox ().Text = "50";
            Utils.Type (KeyShort.ESCAPE);

            Utils.Type (KeyShort.ESCAPE);
            System.Threading.Thread.Sleep (500);
            DoNewQuickNest(false);
            CutUtils.CheckPartsInLayout (CutUtils.ECutTestType.FNesting, "spacingbetweenparts", "Test_C214104");
            Utils.ForceCloseFlux();
        }

        [Test (3573, "Sheet loading method in layout settings", Type = TestType.Manual)]
        public void Test_C214108()
        {
            // Every pass reopens the file and force-closes the application at its end, so each NC
            // check starts from a fresh session.
            string[] options = ["Manual", "With pallet changer"];
            for (int i = 0; i < options.Length; i++)
            {
                CutUtils.OpenCutFile(FXFILE);
                Utils.Type('l');
                // The keys l, n, t, a lead to the settings tree that the next line walks.
                Utils.Type('n');
                Utils.Type('t');
                Utils.Type('a');
                Thread.Sleep (1000);
                var sheafEd = Utils.MainWin.FindFirstChild ("SheafEditor")!;
                // Walks the tree path Settings > Cut CAM > Layout > Sheet handling.
                var scroll = sheafEd.FindFirstChild (x => x.ByClassName ("TreeView")).FindFirstChild (y => y.ByName ("Settings")).FindFirstChild (y => y.ByName ("Cut CAM")).FindFirstChild(y => y.ByName("Layout")).FindFirstChild(y => y.ByName("Sheet handling"));
                scroll.Click (false);
                var sheetLoading = sheafEd.FindFirstChild(x => x.ByClassName("ScrollViewer"))!;
                // The first ComboBox in the scroll viewer is taken to be the loading method.
                var cbox = sheetLoading.FindFirstChild (x => x.ByClassName ("ComboBox")).AsComboBox ();
                cbox.Select(options[i] ?? "");
                Utils.Type (KeyShort.ESCAPE);

                // The option text also names the expected NC file, for example "With pallet
                // changer".
                CutUtils.ValidateNC(CutUtils.ECutTestType.FNesting, options[i] ?? "", "Test_C214108");
                Utils.ForceCloseFlux();
            }
        }
        [Test (3574, "Sheet loading corner in layout settings", Type = TestType.Manual)]
        public void Test_C214109()
        {
            // Unlike Test_C214108, the file is opened once and every pass reuses the same session,
            // typing 't' and 'a' again each time.
            string[] options = ["Bottom left", "Bottom right", "Top right", "Top left"];
            CutUtils.OpenCutFile (FXFILE);
            Utils.Type('l');

            Utils.Type('n');
            for (int i = 0; i < options.Length; i++)
            {
                Utils.Type('t');

                Utils.Type('a');
                // Waits for the glob rather than using a fixed sleep.
                Utils.WaitForGlob ();
                var sheafEd = Utils.MainWin.FindFirstChild ("SheafEditor")!;
                var scroll = sheafEd.FindFirstChild (x => x.ByClassName ("TreeView")).FindFirstChild (y => y.ByName ("Settings")).FindFirstChild (y => y.ByName ("Cut CAM")).FindFirstChild(y => y.ByName("Layout")).FindFirstChild(y => y.ByName("Sheet handling"));
                scroll.Click (false);
                var sheetLoading = sheafEd.FindFirstChild(x => x.ByClassName("ScrollViewer"))!;
                // Found by its automation id "LoadingCorner" instead of by position.
                var cbox = sheetLoading.FindFirstChild ("LoadingCorner").AsComboBox ();
                cbox.Select(options[i] ?? "");
                Utils.Type (KeyShort.ESCAPE);

                CutUtils.ValidateNC(CutUtils.ECutTestType.FNesting, options[i] ?? "", "Test_C214109");
            }
        }
        [Test (3575, "Measure sheet position in layout settings", Type = TestType.Manual)]
        public void Test_C214110()
        {
            string[] options = ["Don't measure", "With height regulation"];
            CutUtils.OpenCutFile (FXFILE);
            Utils.Type('l');

            Utils.Type('n');
            for (int i = 0; i < options.Length; i++)
            {
                Utils.Type('t');

                Utils.Type('a');
                Utils.WaitForGlob ();
                var sheafEd = Utils.MainWin.FindFirstChild ("SheafEditor")!;
                var scroll = sheafEd.FindFirstChild (x => x.ByClassName ("TreeView")).FindFirstChild (y => y.ByName ("Settings")).FindFirstChild (y => y.ByName ("Cut CAM")).FindFirstChild(y => y.ByName("Layout")).FindFirstChild(y => y.ByName("Sheet handling")); 
                scroll.Click (false);
                var sheetLoading = sheafEd.FindFirstChild (x => x.ByClassName ("ScrollViewer"))!;
                // Found by its automation id "MeasureSheetPos".
                var cbox = sheetLoading.FindFirstChild("MeasureSheetPos").AsComboBox ();
                cbox.Select (options[i] ?? "");
                Utils.Type (KeyShort.ESCAPE);

                CutUtils.ValidateNC(CutUtils.ECutTestType.FNesting, options[i] ?? "", "Test_C214110");
            }
        }
        [Test (3576, "Measuring corner in layout settings", Type = TestType.Manual)]
        public void Test_C214111()
        {
            string[] options = ["Bottom left", "Bottom right", "Top right", "Top left"];
            CutUtils.OpenCutFile (FXFILE);
            Utils.Type('l');

            Utils.Type('n');
            for (int i = 0; i < options.Length; i++)
            {
                Utils.Type('t');

                Utils.Type('a');
                Utils.WaitForGlob ();
                var sheafEd = Utils.MainWin.FindFirstChild ("SheafEditor")!;
                var scroll = sheafEd.FindFirstChild (x => x.ByClassName ("TreeView")).FindFirstChild (y => y.ByName ("Settings")).FindFirstChild (y => y.ByName ("Cut CAM")).FindFirstChild(y => y.ByName("Layout")).FindFirstChild(y => y.ByName("Sheet handling"));
                scroll.Click (false);
                var sheetLoading = sheafEd.FindFirstChild (x => x.ByClassName ("ScrollViewer"))!;
                // Found by its automation id "MeasureCorner".
                var cbox = sheetLoading.FindFirstChild ("MeasureCorner").AsComboBox ();
                cbox.Select (options[i] ?? "");
                Utils.Type (KeyShort.ESCAPE);

                CutUtils.ValidateNC(CutUtils.ECutTestType.FNesting, options[i] ?? "", "Test_C214111");
            }
        }
        /// <summary>
        /// Marked to be skipped, for the reason given in SkipReason.
        /// </summary>
        [Test(3577, "Cutting end optimization", Type = TestType.Manual, Skip = true, SkipReason = "End optimization combobox is often not found and this need dev fix.")]
        public void Test_C214543()
        {
            string[] options = ["None", "Ramp down", "Optimize w/o dimple", "Optimize with dimple"];
            CutUtils.OpenCutFile(FXFILE);
            var mWin = Utils.MainWin;
            Utils.Type("2");                                                                    // p2 open Cut Machine DB
            Utils.Type("d");                                                                    //   d  open additional settings
            Utils.Type("b");                                                                    //   b  open Tooling Editor
            var mdb = Utils.FindElement(() => mWin.FindFirstChild(x => x.ByName("MachineDBDlg")));
            // StdCutMachineID comes from the static import of CutUtils. Clicking it in the
            // installed list selects the machine whose settings are edited.
            mdb.FindFirstChild("cInstalledFrame").FindFirstChild(y => y.ByName(StdCutMachineID ?? "")).Click(false);
            var end = mdb.FindFirstChild(b => b.ByName("CutEndOptimization")).AsCheckBox();
            end.ToggleState = FlaUI.Core.Definitions.ToggleState.On; // could've been toggled on before
            Utils.Type(KeyShort.ESCAPE); // close mdb
            Utils.Type("w");    // choose workflow menu
            System.Threading.Thread.Sleep(500);
            var panel = mWin.FindFirstChild("WorkflowPanel")!;
            var img = panel.FindAllChildren(x => x.ByClassName("Image"));    // images[4] = Laser CAM in SheafEditor
            img[4].Click(false);
            var scrollWin = mWin.FindFirstChild()!;       // need global root to find Laser CAM
            var scroll = scrollWin.FindFirstChild(x => x.ByClassName("ScrollViewer"));
            // The entry name starts with TESTMACHINEID, the machine that Init configured.
            scroll.FindFirstChild(y => y.ByName("97. FX-Laser")).Click(false);
            Utils.Type(KeyShort.ESCAPE);
            DoNewQuickNest(true);        // make sure machine is chosen
            Utils.Type(KeyShort.ESCAPE);
            for (int i = 0; i < options.Length; i++)
            {
                // The Laser CAM settings are reopened on every pass because Escape closes them
                // each time.
                var sheafEd = Tooling.OpenLaserCAMSettings();
                var cbox = sheafEd.FindFirstChild("EndOptimization").AsComboBox();
                Assert.IsNotNull(cbox, "End optimization combobox not found");
                cbox.Select(options[i] ?? "");
                Utils.Type(KeyShort.ESCAPE);
                // The replacement happens after Select, which still needs the original text. For
                // example, "Optimize w/o dimple" becomes "Optimize w o dimple" for the file name.
                if (options[i].Contains('/')) options[i] = options[i].Replace('/', ' ');                        // / is not valid filename char
                CutUtils.ValidateNC(CutUtils.ECutTestType.FNesting, options[i] ?? "", "Test_C214543");
            }
        }
        [Test(3579, "Use pie strategy in Contour of Laser cut glob", Type = TestType.Manual)]
        public void Test_C214764()
        {
            // Uses its own machine, 130167, which the file UsePie.fx and the entry clicked below
            // expect.
            Utils.ConfigureMachine ("130167");
            CutUtils.OpenCutFile("UsePie.fx");
            var mWin = Utils.MainWin;
            Utils.Type("w");        // select Layout Tooling option
            System.Threading.Thread.Sleep(500);
            var panel = mWin.FindFirstChild("WorkflowPanel")!;
            var img = panel.FindAllChildren(x => x.ByClassName("Image"));
            img[3].Click(false);
            var scrollWin = mWin.FindFirstChild()!;
            var scroll = scrollWin.FindFirstChild(x => x.ByClassName("ScrollViewer"));
            scroll.FindFirstChild(y => y.ByName("130167. L99_1030-6kW")).Click(false);
            System.Threading.Thread.Sleep(500);
            Utils.Type('l');        // select Laser Cut Glob
            // Opens the laser cut glob with argument 1 and applies the "All inner" choice.
            LaserCutGlob.Open(1).ClickAllInner();
            // LaserCAMScrollDown returns the settings container that holds the pie-strategy
            // checkbox and the text boxes used below.
            var laserUser = STooling.LaserCAMScrollDown(true);
            laserUser.FindFirstChild(y => y.ByName("Use pie strategy when scrapping smaller circles")).Click(false);
            // The profile is checked once with the pie strategy on, and again after the maximum
            // diameter is changed, each against its own expected file.
            CutUtils.CheckLaserCutProfile(CutUtils.ECutTestType.FNesting, "allinnerpiestrategy", "Test_C214764");
            var laserBoxes = laserUser.FindAllChildren(x => x.ByClassName("TextBox"));
            // Index 9 among the TextBox children, so this depends on the field order.
            laserBoxes[9].AsTextBox().Text = "30"; // Pie Strategy Rem Max Diameter
            CutUtils.CheckLaserCutProfile(CutUtils.ECutTestType.FNesting, "allinnerpiestrategymax30", "Test_C214764");
        }
        [Test(3580, "Beam offset in Machine and Layout settings", Type = TestType.Manual)]
        public void Test_C214663()
        {
            string[] options = ["By controller", "By software", "None"];
            CutUtils.OpenCutFile("BeamOffset.fx");
            var win = Utils.MainWin;
            // Beam Offset = By Controller, By Software, None, cut files are labeled by the option but in reverse case e.g. ...byNone.nc
            for (int i = 0; i < options.Length; i++)
            {
                Utils.Type('l');                                // select Layout Glob
                Utils.Type('t');                                // select Tooling page
                Utils.Type('b');                                // open Machine DB (B)
                var sheafEd = Utils.FindElement(() => win.FindFirstChild("SheafEditor"));       // This selects the LayoutGlob in
                if (sheafEd == null) sheafEd = win.FindFirstDescendant("cCloseBtn").Parent;     // the main page after p/b
                                                                                                // close Write NC (X)
                sheafEd.FindFirstDescendant(a => a.ByName("Laser CAM")).Click(false);   // Laser CAM setting
                // The BeamOffset combobox is searched for inside the first scroll viewer under the
                // editor.
                var scroll = sheafEd.FindFirstDescendant(x => x.ByClassName("ScrollViewer"));
                var cbox = scroll.FindFirstChild("BeamOffset").AsComboBox();        // Beam offset is combobox
                cbox.Select(options[i] ?? "");
                Utils.Type(KeyShort.ESCAPE);

                CutUtils.ValidateNC(CutUtils.ECutTestType.FNesting, options[i] ?? "", "Test_C214663");
            }
            // Resets the application data after the three beam-offset passes.
            Utils.ResetFluxData();
        }
        [Test (1047, "Change sheet size multiple times", Type = TestType.Manual)]
		public void Test_C167415()
        {
            CutUtils.OpenCutFile (FXFILE);
            Utils.Type ('n');
            // Change sheet size multiple times to trigger the bug where dialog
            // stopped responding after second change
            var sizes = new[] { ("3500", "4000"), ("3000", "5000"), ("4000", "6000") };

            foreach (var (width, height) in sizes)
            {
                // The layout glob is reopened for each size because Escape closes it after Done.
                var layoutGlob = LayoutGlob.Open(false);

                // Wait for dialog to be fully responsive
                System.Threading.Thread.Sleep (150);

                // Set values
                layoutGlob.SheetWidth = width;
                layoutGlob.SheetHeight = height;

                // Click done
                layoutGlob.ClickDone();

                // Escape is pressed after Done, and only then is the saved size read back by
                // script.
                Utils.Type (KeyShort.ESCAPE);

                // Verify the sheet size was saved correctly
                VerifySheetSize (width, height);
            }
        }

        /// <summary>
        /// Clicks the fixed sheet point (1660, 470.5), converted to pixels. The true argument is
        /// what Test_C122099 uses to open a glob there.
        /// </summary>
        internal static void DoubleClickTestPoint()
			=> Utils.MouseClick (Utils.MeasurePtToPixel (new (1660, 470.5)), true);

        /// <summary>
        /// Holds the key down until the next call, which releases it; 0 holds none.
        /// </summary>
        internal static void HoldKey(VirtualKeyShort key)
        {
            // Releasing the old key first means that HoldKey(A) followed by HoldKey(B) leaves only
            // B down.
            if (heldKey != 0)
                Keyboard.Release (heldKey);
            heldKey = key;
            if (key != 0)
                Keyboard.Press (key);
        }
        /// <summary>
        /// Static and shared by all callers. A value of 0 means no key is held.
        /// </summary>
        private static VirtualKeyShort heldKey;

        /// <summary>
        /// The order of these members does not decide the keys. Recompute maps each member to a
        /// letter according to the current skin.
        /// </summary>
        internal enum RecomputeOption
        {
            RetoolAllElements,
            ToolOnlyUntooledElements,
            Sequence,
            Routing,
            Cancel
        }
        /// <summary>
        /// Test_C145736 casts the ints 0 to 4 to this enum, so the order of the first five members
        /// must match its menuOptions names.
        /// </summary>
        internal enum RenestOption
        {
            RearrangeToCreateRemSheet,
            RearrangeToFullSheet,
            SpreadPartsAlongX,
            SpreadPartsAlongY,
            SpreadPartsAlongXY,
            Cancel
        }
        internal static void DoNewQuickNest(bool singlePart = false)  // quickNestWizard
        {
            // 'l' comes first. The workflow panel is then opened, and the Quick-Nest entry is
            // found by its name prefix.
            Utils.Type('l');
            Utils.MainWin.FindFirstDescendant(e => e.ByName("workflow")).Click(false);
            var panel = Utils.FindElement(() => Utils.MainWin.FindFirstChild("WorkflowPanel"));
            var panelCh = panel.FindAllChildren();
            var quickNest = panelCh.First(a => a.Name.StartsWith("Quick-Nest"));
            var btnPt = quickNest.GetClickablePoint();
            // When a "Layout" entry is present, it is chosen with Ctrl-click, Left and Return
            // before the real click.
            if (panelCh.FirstOrDefault(a => a.Name.StartsWith("Layout")) != null)   // click as button is goofy, needs multilpe clicks
            {
                Utils.MouseClick(btnPt, KeyShort.CONTROL);
                Utils.Type(KeyShort.LEFT);
                Utils.Type(KeyShort.RETURN);
            }
            // Shift-click gives a single-part nest, and a plain click gives a multi-part nest.
            Utils.MouseClick(btnPt, singlePart ? KeyShort.SHIFT : KeyShort.None);
            // The half-second wait comes before Escape closes the wizard.
            Thread.Sleep(500);                  // wait for website to load
            Utils.Type(KeyShort.ESCAPE);
        }

        internal static AutomationElement SelectPartsBy(string option)
        {     // assume the glob is the current one
            // Uses whatever glob is open, so the caller must already have clicked a part. The glob
            // is returned so the caller can click more buttons in it, as Group does.
            var glob = Utils.WaitForGlob () !;
            glob.FindFirstChild (x => x.ByName (option)).Click (false);
            return glob;
        }
        internal static void Renest (RenestOption option)
        {
            // Switches to the Layout skin first, so the nesting menu is opened from the layout.
            Utils.RunScript ("Flux.PartEditor.Current.Skin = Layout");
            Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (x => x.ByName ("nesting"))).Click (false);
            // RearrangeToCreateRemSheet to SpreadPartsAlongXY map to 'a' to 'e'. Cancel, or any
            // other value, maps to 'f'.
            char c = option switch
            {
                RenestOption.RearrangeToCreateRemSheet => 'a',
                RenestOption.RearrangeToFullSheet => 'b',
                RenestOption.SpreadPartsAlongX => 'c',
                RenestOption.SpreadPartsAlongY => 'd',
                RenestOption.SpreadPartsAlongXY => 'e',
                _ => 'f'        // cancel
            };
            // Waits until a menu item appears under the main window's first child, so that the
            // letter is typed into the open menu.
            Utils.FindElement (() => Utils.MainWin.FindFirstChild ().FindFirstChild (x => x.ByControlType (ControlType.MenuItem)));
            Utils.Type (c);
        }
        internal static void Recompute (RecomputeOption option = RecomputeOption.RetoolAllElements)
        {
            Utils.Type (KeyShort.ESCAPE);       // close any menus before reading the skin
            // The recompute menu letters differ by skin. For example, RetoolAllElements is 'd' in
            // Layout and 'a' otherwise, and in Layout both Cancel and RetoolAllElements map to
            // 'd'.
            bool bLayout = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Skin.ToString()") == "Layout";
            Utils.FindElement (() => Utils.MainWin.FindFirstChild ("CmdBar").FindFirstChild (x => x.ByName ("recompute"))).Click (false);
            char c = option switch
            {
                RecomputeOption.RetoolAllElements => bLayout ? 'd' : 'a',
                RecomputeOption.ToolOnlyUntooledElements => bLayout ? 'a' : 'b',
                RecomputeOption.Sequence => bLayout ? 'b' : 'c',
                RecomputeOption.Routing => bLayout ? 'c' : 'd',
                _ => bLayout ? 'd' : 'e'        // cancel
            };
            // As in Renest, waits for a menu item before typing the letter.
            Utils.FindElement (() => Utils.MainWin.FindFirstChild ().FindFirstChild (x => x.ByControlType (ControlType.MenuItem)));
            Utils.Type (c);
        }
        internal static void CheckLuxScreen (string folder, string filename = "test")
        {
            // A single fixed temp file is overwritten on every call, and CleanUp deletes it.
            var tempFile = Utils.tempPath + "test.png";
            Utils.RenderSceneToFile(tempFile);
            // For folder "C123184" and filename "test_OverlappingParts", the reference is tData +
            // "Test_C123184/test_OverlappingParts.png", and 95 is passed as the tolerance.
            Assert.AreBitmapsEqual (Utils.tData + "Test_" + folder + "/" + filename + ".png", tempFile, 95);
        }
        internal static void CheckPartsInLayout (string folder, string filename)
        {
            // Dumps the current layout into a StringBuilder inside the application. The variable
            // named result is what RunScriptWithOutput hands back.
            string[] luaScript = [
                "StringBuilder layData = new ();",
                "Flux.Layout.Current.Dump (layData);",
                "var result = layData.ToString ();"
                ];
            var results = Utils.RunScriptWithOutput ([.. luaScript]);
            Assert.AreTextEqual (Utils.tData + "Test_" + folder + "/" + filename + ".txt", results);
        }
        internal static void CheckSelectedParts (string folder, string filename)
        {
            // The foreach is built from several literals joined into one script line. The \\n in
            // the source becomes \n in the script, so each outline of a selected part ends its own
            // line.
            string[] script = [
                "StringBuilder selectedParts = new ();",
                "foreach (var part in Flux.Layout.Current.Children) {" +
                "   if (part.IsSelected) {" +
                "      foreach (var v in part.PartOutlines) selectedParts.Append (v.ToString () + '\\n');" +
                "  }" +
                "}",
                "var result = selectedParts.ToString ();"
                ];
            var results = Utils.RunScriptWithOutput ([.. script]);
            Assert.AreTextEqual (Utils.tData + "Test_" + folder + "/" + filename + ".txt", results);
        }

        internal static void VerifySheetSize (string expectedWidth, string expectedHeight)
        {
            // For example, a 3500 by 4000 sheet should come back as "3500x4000".
            string script =
                $"var s = Flux.Layout.Current.SheetSize; var result = s.X.ToString() + \"x\" + s.Y.ToString();";
            var actual = Utils.RunScriptWithOutput (script);

            // The comparison is on text, so it passes only if the script's ToString of X and Y
            // gives the same digits that were typed in.
            string expected = $"{expectedWidth}x{expectedHeight}";
            Assert.AreEqual (expected, actual,
                $"Sheet size saved correctly. Expected: {expected}, Got: {actual}");
        }
        internal static bool DoAnyPartOverlaps()
            => bool.Parse (Utils.RunScriptWithOutput ("var result = Flux.Layout.Current.Children.Any (a => a.IsColliding).ToString();"));
        internal static bool AreAllPartsNestedWithinSheet(bool includeTooling = false)
        {
            // Chooses which part bound is tested: GetNestBound when tooling is included,
            // GetBoundSansTooling otherwise.
            string bnd = includeTooling ? "GetNestBound ()" : "GetBoundSansTooling ()";
            string[] script = [
                "var lay = Flux.Layout.Current;",
                "var sm = lay.SheetMargin;",
                "var size = lay.SheetSize;",
                "var bound = new Flux.Bound2 (sm.Left - 0.1, sm.Bottom - 0.1, size.X - sm.Right + 0.1, size.Y - sm.Top + 0.1);",
                "var result = lay.Children.All (a => bound.Contains (a." + bnd + ")).ToString();"];
            // All over the layout children is true when every part's bound lies inside that area,
            // and bool.Parse turns the returned "True" or "False" into the result.
            return bool.Parse (Utils.RunScriptWithOutput ([.. script]));
        }
    }
}
