/*
 * Drives the FluxCut application through FlaUI to check how it sequences cuts. Each test opens a
 * sample file and changes one sequencing setting, either by running a script line against the
 * application's object model or by clicking in the settings pane. It then recomputes or generates
 * NC and compares the result with reference NC text, a reference screenshot, or the traverse time
 * read back from the UI. Setting helpers that run a script then open the settings pane and assert
 * that the matching combo box shows the same value. Most tests change a setting, press Escape to
 * close the pane, recompute, and only then read results, so that the change has taken effect
 * before anything is measured.
 */
using System.Threading;
using static FluxTester.Nesting;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Definitions;
using FlaUI.Core.Input;
using Flit;
using static FluxTester.Utils;
using static FluxTester.FluxCut.CutUtils;
using System;
using System.Data;
using System.Linq;
using Assert = Flit.Assert;
using System.Drawing;

namespace FluxTester
{
    [TestFixture (1503, "Sequencing tests", Module = "FluxCut", Subsystem = "Sequence")]
    class Sequencing
    {
        /// <summary>
        /// FXFILE is the default sample opened from tData, and the two machine ids are the ones
        /// Init configures.
        /// </summary>
        const string FXFILE = "123.fx",
            TESTMACHINEID = "97", TESTMACHINEID1 = "130221";
        const ECutTestType TYPE = ECutTestType.FSequencing;
        /// <summary>
        /// Root folder for the reference NC text and PNG files; CheckNC and CheckLuxScreen add
        /// "Test_&lt;folder&gt;/&lt;filename&gt;" to it.
        /// </summary>
        private static readonly string SEQFOLDER = tData + "CutSequencing/";

        [FixtureInitialize]
        public void Init ()
        {
            // Both machines are configured once for the whole fixture, with empty strings for the
            // other two arguments.
            ConfigureMachine (TESTMACHINEID, "", "");
            ConfigureMachine (TESTMACHINEID1, "", "");
        }

        [FixtureCleanUp]
        public void CleanUp ()
        {
            DeleteTempFile (null);
            // test.png is the file CheckLuxScreen renders into under tempPath.
            DeleteTempFile ("test.png");
        }

        [Test (1500, "Sequencing from user given start corner", Type = TestType.Static)]
        public void Test_C200962 ()
        {
            // The second argument false is passed to OpenFile; the 'n' key is the same shortcut
            // the helpers press when the editor skin is not "Layout".
            OpenFile (tData + FXFILE, false);
            Type ('n');
            // Each corner name is pasted into a script as a Flux.ECorner member, so it must match
            // an enum member exactly; the reference file becomes, for example,
            // Test_C200962/SeqStartsFrom_TopLeft.txt.
            foreach (string corner in new[] { "BottomLeft", "BottomRight", "TopRight", "TopLeft" })
            {
                Sequencing.ShowTraverseLines ();
                Sequencing.SetSortStartCorner (corner);
                Sequencing.CheckNC ("C200962", "SeqStartsFrom_" + corner);
            }
        }

        [Test (1501, "Sequencing by user given sort direction", Type = TestType.Static)]
        public void Test_C200963 ()
        {
            OpenFile (tData + FXFILE, false);
            Type ('n');
            // The names must be Flux.Sheaf.EBeltSortDir members; after spaces are stripped from
            // the combo text, SetSortDirection compares it with the name case-insensitively.
            foreach (string item in new[] { "Auto", "XFirst", "YFirst", "Staggered" })
            {
                Sequencing.ShowTraverseLines ();
                Sequencing.SetSortDirection (item);
                Sequencing.CheckNC ("C200963", "SeqSortBy_" + item);
            }
        }

        [Test (1502, "Heads up traverse b/w cuts - max distance setting", Type = TestType.Static)]
        public void Test_C145744() //Case:25008
        {
            // Runs twice: i == 1 sets 1000 µm and compares against test1.png, and i == 2 sets 100
            // µm and compares against test2.png; the file is reopened each pass, so the first
            // value does not carry over.
            for (int i = 1; i < 3; i++)//small(1000µm) and medium(100µm) setting
            {
                OpenFile (tData + "C29523.fx", false);
                // Presses 'n' only when the script reports a skin other than "Layout";
                // SetMaxHeadDownTraverseDistTo repeats the same check after the file is open.
                if (RunScriptWithOutput ("var result = Flux.PartEditor.Current.Skin.ToString();", 5000) != "Layout")
                    Type ('n');
                // The helper types the value into the settings pane and recomputes the sequence
                // itself, so the traverse lines shown next already reflect the new distance.
                Sequencing.SetMaxHeadDownTraverseDistTo (i == 1 ? 1000 : 100);
                ShowTraverseLines ();
                Sequencing.CheckLuxScreen ("C145744", $"test{i}");
            }
            
        }      

        [Test (1503, "Heads up traverse b/w ALL cuts - max distance = 0", Type = TestType.Static)]
        public void Test_C145745() //Case:25008
        {
            OpenFile (tData + "C29523.fx", false);
            if (RunScriptWithOutput ("var result = Flux.PartEditor.Current.Skin.ToString();", 5000) != "Layout")
                Type ('n');
            // With 0 as the maximum head-down distance, every traverse is expected to be head-up,
            // and the screen is compared against the single reference image test.png.
            Sequencing.SetMaxHeadDownTraverseDistTo (0);
            ShowTraverseLines ();
            Sequencing.CheckLuxScreen ("C145745");
        }

        [Test (1504, "Running the sequence", Type = TestType.Static)]
        public void Test_C122173 ()
        {
            OpenFile (tData + FXFILE, false);
            DoNewQuickNest();
            Type ('z');
            // Takes the first element named "sequence" and uses its parent as the sequence panel
            // that the child indexes below refer to.
            var sequence = MainWin.FindAllDescendants (a => a.ByName ("sequence"))[0].Parent;

            var slider = sequence.FindFirstChild (a => a.ByClassName ("Slider"));
            // Clicking the slider's third child moves the mouse onto it, so Mouse.Position becomes
            // the drag start; the drag then moves it 100 pixels to the right.
            slider.FindChildAt (2).Click ();
            var pos = Mouse.Position;
            DragAndDrop (pos, new Point (pos.X + 100, pos.Y));

            sequence.FindChildAt (7).Click (); //Running the sequence btn
            // Waits a fixed 6 s for the run to play out before the scene is rendered and compared.
            Thread.Sleep (6000);
            CheckLuxScreen ("C122173");
        }

        [Test (1505, "Editing the sequence", Type = TestType.Static)]
        public void Test_C123195 ()
        {
            OpenFile (tData + FXFILE, false);
            DoNewQuickNest();
            Type ('z');
            var sequence = MainWin.FindAllDescendants (a => a.ByName ("sequence"))[0].Parent;
            // The first child of Custom control type is the canvas whose indexed children are
            // dragged onto each other below.
            var canvas = sequence.FindFirstChild (a => a.ByControlType (ControlType.Custom));
            for (int i = 1; i < 11; i++)
            {
                // Scrolls once, before the fifth pass, and the scrolled view stays for passes 5 to
                // 10; the 300 ms pause lets the view settle before indexes are clicked.
                if (i == 5)
                {
                    Mouse.Scroll (25);
                    Thread.Sleep (300);
                }

                // Each pass clicks child 3*i, then child 8*(11-i), and drags between the two mouse
                // positions; for example, i = 1 uses children 3 and 80, and i = 10 uses children
                // 30 and 8.
                canvas.FindChildAt (3 * i).Click ();
                var firstPoint = Mouse.Position;
                canvas.FindChildAt (8 * (11 - i)).Click ();
                var secondPoint = Mouse.Position;

                DragAndDrop (firstPoint, secondPoint);
            }
            CheckNC ("C123195", "EditSeq");
        }

        [Test (1506, "Interlock sequence nesting", Type = TestType.Static)]
        public void Test_C157656()
        {
            // The first call opens the file and sequence tab and gives a baseline NC with the
            // interlock off.
            OpenSequenceTab (out var sequence);

            CheckNC("C157656", "test_InterlockOFF");

            // OpenSequenceTab reopens InnerContours3.fx, so the clicks below start from the
            // freshly loaded file rather than the state left by the first NC check.
            OpenSequenceTab (out var sequenceSetting);           
            sequenceSetting.FindChildAt (3).Click ();
            sequenceSetting.FindChildAt (5).Click ();

            var renderTab = sequenceSetting.FindFirstChild (a => a.ByControlType (ControlType.Custom));
            // The canvas texts are located by XPath position; clicking Text[4] and then Text[9]
            // gives the two mouse points for the drag.
            renderTab.FindFirstByXPath ("/Text[4]").Click ();
            Point firstPoint = Mouse.Position;
            renderTab.FindFirstByXPath ("/Text[9]").Click ();
            Point secondPoint = Mouse.Position;
            DragAndDrop (firstPoint, secondPoint);

            CheckNC("C157656", "test_InterlockON"); 
        }


        [Test (1507, "Laser sequence type: Partwise", Type = TestType.Static)]
        public void C150741 ()
        {
            OpenJobOrLayout (tData + "Seq1.fxlyt");
            // PartwiseNative is set first, so the final value Partwise is reached by changing from
            // PartwiseNative rather than from whatever the layout stored.
            SetLaserSequence ("PartwiseNative", false);
            SetLaserSequence ("Partwise");
            CheckNC ("C150741", "test_LaserSeq_Partwise"); 
        }

        [Test (1508, "Laser sequence type: Partwise native", Type = TestType.Static)]
        public void C150742()
        {
            OpenJobOrLayout (tData + "Seq1.fxlyt");
            SetLaserSequence ("PartwiseNative", false);
            CheckNC ("C150742", "test_LaserSeq_PartwiseNative");
        }

        [Test (1509, "Laser sequence type: Inner first", Type = TestType.Static)]
        public void C150743()
        {
            OpenJobOrLayout (tData + "Seq2.fxlyt");
            SetLaserSequence ("InnerFirst");
            CheckNC ("C150743", "test_LaserSeq_InnerFirst"); 
        }

        [Test (1524, "Laser sequence type: Sort by contour size (By cutting type)", Type = TestType.Static)]
        public void C150744()
        {
            OpenJobOrLayout (tData + "Seq2.fxlyt");
            // Any name starting with "Sort" is mapped to SortByCC inside SetLaserSequence.
            SetLaserSequence ("SortByCC");
            CheckNC ("C150744", "test_LaserSeq_ByCC"); 
        }


        [Test (1567, "Laser processing sequence type: Standard", Type = TestType.Static)]
        public void C150746()
        {
            OpenJobOrLayout (tData + "Seq3.fxlyt");
            SetLaserProcessingSequence ("Standard");
            CheckNC ("C150746", "test_LaserProcSeq_Std"); 
        }

        [Test (1568, "Laser processing sequence type: Mark then Cut", Type = TestType.Static)]
        public void C150747()
        {
            OpenJobOrLayout (tData + "Seq3.fxlyt");
            SetLaserProcessingSequence ("MarkCut");
            CheckNC ("C150747", "test_LaserProcSeq_MC");
        }

        [Test (1569, "Laser processing sequence type: Pierce then Cut", Type = TestType.Static)]
        public void C150748()
        {
            OpenJobOrLayout (tData + "Seq3.fxlyt");
            SetLaserProcessingSequence ("PierceCut");
            CheckNC ("C150748", "test_LaserProcSeq_PC");
        }

        [Test (1570, "Laser processing sequence type: Mark > Pierce > Cut", Type = TestType.Static,
            Skip = true, SkipReason="Bug has been found in setting in Flux (Case.38752).")]
        public void C150749()
        {
            OpenJobOrLayout (tData + "Seq3.fxlyt");
            SetLaserProcessingSequence ("MarkPierceCut");
            CheckNC ("C150749", "test_LaserProcSeq_MPC");
        }

        [Test (1571, "Laser processing sequence type: Pierce > Mark > Cut", Type = TestType.Static)]
        public void C150750()
        {
            OpenJobOrLayout (tData + "Seq3.fxlyt");
            SetLaserProcessingSequence ("PierceMarkCut");
            CheckNC ("C150750", "test_LaserProcSeq_PMC"); 
        }

        [Test (1572, "Pre-piercing part by part", Type = TestType.Static)]
        public void C201044()
        {
            OpenJobOrLayout (tData + "Seq3.fxlyt");
            SetLaserSequence ("Partwise", false);
            // closeSetting is false, so the settings window stays open for the clicks below; the
            // name is normalised to "PierceCut" before it goes into the script.
            SetLaserProcessingSequence ("Pierce then Cut", false); //as default(Standard) sequence type, the cpb is invibisle

            Type ('t');
            Type ('a');
            // The settings window is found as "SheafEditor" or, failing that, as the parent of its
            // close button, the same fallback used by the other helpers.
            var setting = MainWin.FindFirstChild ("SheafEditor") ?? MainWin.FindFirstDescendant ("cCloseBtn").Parent;
            var cpb = FindElement (() => setting.FindFirstChild (a => a.ByClassName ("ScrollViewer")));
            cpb.FindFirstChild (a => a.ByName ("Do pre-piercing part-by-part")).Click ();

            foreach (string processingType in new[] { "Pierce then Cut", "Pierce > Mark > Cut" })
            {
                SetLaserProcessingSequence (processingType);
                // Only ">" and spaces are removed here, not "then", so the names become
                // "test_PrePierceWhilePiercethenCut" and "test_PrePierceWhilePierceMarkCut".
                var fileName = "test_PrePierceWhile" + RemoveAll (processingType, ">", " ");
                CheckNC ("C201044", fileName);
            }
        }

        [Test (1048, "Move pierce points to reduce traverse", Type = TestType.Static)]
        public void Test_C200379()
        {
            FluxCut.CutUtils.OpenCutFile ("InnerParts.fxlyt");
            // The baseline traverse time is read before the setting changes; GetTraverseTime
            // clicks the sequence button and parses the "Traverse" text.
            var timeBefore = GetTraverseTime ();

            OpenSequenceSettings ();
            GetSettingsPane ().FindFirstChild (a => a.ByName ("Move pierce points to reduce traverse")).Click ();
            // Escape closes the settings pane before the recompute, and the second Escape below
            // closes the sequence view that GetTraverseTime opened.
            Type (KeyShort.ESCAPE);
            FluxCut.CutUtils.Recompute (FluxCut.CutUtils.RecomputeOption.Sequence);
            var timeAfter = GetTraverseTime ();

            Type (KeyShort.ESCAPE);
            // The comparison is strict, so equal times fail the test.
            Assert.True (timeAfter < timeBefore, "Time reduced when the checkbox is enabled");
        }

        [Test (1049, "Ignore holes smaller than this", Type = TestType.Static)]
        public void Test_C200466()
        {
            FluxCut.CutUtils.OpenCutFile ("BL_01.fx");
            Thread.Sleep (200);
            Type ('n');
            var timeBefore = GetTraverseTime ();

            OpenSequenceSettings ();
            var settingsPane = GetSettingsPane ();
            settingsPane.FindFirstChild (a => a.ByName ("Move pierce points to reduce traverse")).Click ();
            // Sets the first text box whose AutomationId is "None" to 10; fields in this pane are
            // told apart only by position.
            settingsPane.FindFirstChild (a => a.ByAutomationId ("None")).AsTextBox ().Text = "10";
            Type (KeyShort.ESCAPE);

            FluxCut.CutUtils.Recompute (FluxCut.CutUtils.RecomputeOption.Sequence);
            var timeAfter = GetTraverseTime ();
            Type (KeyShort.ESCAPE);
            // Here the time is expected to grow, unlike the other traverse-time tests.
            Assert.True (timeAfter > timeBefore, "Time increased when the checkbox is enabled");
        }

        [Test (1050, "Microjoint nested holes if tilting/falling through", Type = TestType.Static)]
        public void Test_C200465()
        {
            FluxCut.CutUtils.OpenCutFile ("mjnestedholes.fxlyt");
            OpenSequenceSettings ();
            GetSettingsPane ().FindFirstChild (a => a.ByName ("Microjoint nested holes if tilting/falling through")).Click ();
            Type (KeyShort.ESCAPE);

            FluxCut.CutUtils.Recompute (FluxCut.CutUtils.RecomputeOption.Sequence);
            ClickSequence ();
            // The count is the second TextBlock of the first Window child, and only this value is
            // asserted, as the string "1".
            var nestedHoles = MainWin.FindAllChildren (a => a.ByClassName ("Window"))[0]
                .FindAllChildren (a => a.ByClassName ("TextBlock"))[1].Name;
            var fallingThrough = MainWin.FindAllChildren (a => a.ByClassName ("Window"))[1]
                .FindAllDescendants (a => a.ByClassName ("TextBlock"))[5].Name;

            Type (KeyShort.ESCAPE);
            Assert.True (nestedHoles == "1", "1 part is falling through");
        }

        [Test (1051, "Minimum cutting head height when traversing", Type = TestType.Static)]
        public void Test_C200467()
        {
            FluxCut.CutUtils.OpenCutFile ("mjnestedholes.fxlyt");
            OpenSequenceSettings ();
            // Sets the second TextBox child of the pane to 35; the assertion looks for that value
            // in a TC_POS_LEVEL command.
            GetSettingsPane ().FindAllChildren (a => a.ByClassName ("TextBox"))[1].AsTextBox ().Text = "35";
            Type (KeyShort.ESCAPE);

            GenerateNC ();
            // Reads the temp.txt file under tempPath, the same file CheckNC compares, expecting
            // GenerateNC to have written it.
            var data = System.IO.File.ReadAllText ($"{tempPath}temp.txt");
            Assert.True (data.Contains ("TC_POS_LEVEL(35)"), "NC output should contain TC_POS_LEVEL(35) command");
        }

        [Test (1052, "Route traverse around holes", Type = TestType.Static)]
        public void Test_C200469()
        {
            FluxCut.CutUtils.OpenCutFile ("RouteAroundWithTippingAllowance.fx");
            var timeBefore = GetTraverseTime ();

            OpenSequenceSettings ();
            var settingsPane = GetSettingsPane ();
            settingsPane.FindFirstChild (a => a.ByName ("Route traverse lines around holes")).Click ();
            // The fourth "None" text box of the pane is set to 3.5 after the routing checkbox is
            // ticked; the index depends on the order of the pane's fields.
            settingsPane.FindAllChildren (a => a.ByAutomationId ("None"))[3].AsTextBox ().Text = "3.5";
            Type (KeyShort.ESCAPE);

            FluxCut.CutUtils.Recompute (FluxCut.CutUtils.RecomputeOption.Sequence);
            var timeAfter = GetTraverseTime ();
            Type (KeyShort.ESCAPE);
            Assert.True (timeAfter < timeBefore, "Time decreased when the checkbox is enabled");
        }

        [Test (1053, "Max head down traverse distance", Type = TestType.Static)]
        public void Test_C200468()
        {
            FluxCut.CutUtils.OpenCutFile ("RouteAroundWithTippingAllowance.fx");
            var timeBefore = GetTraverseTime ();

            OpenSequenceSettings ();
            var settingsPane = GetSettingsPane ();
            // Writes 555 into the third "None" text box; only the setting change and the recompute
            // lie between the two time readings.
            settingsPane.FindAllChildren (a => a.ByAutomationId ("None"))[2].AsTextBox ().Text = "555";
            Type (KeyShort.ESCAPE);

            FluxCut.CutUtils.Recompute (FluxCut.CutUtils.RecomputeOption.Sequence);
            var timeAfter = GetTraverseTime ();
            Type (KeyShort.ESCAPE);
            Assert.True (timeAfter < timeBefore, "Time decreased when the checkbox is enabled");
        }

        [Test (1054, "Supperessed gas on/off icon in the seq tab", Type = TestType.Static)]
        public void Test_C202328()
        {
            FluxCut.CutUtils.OpenCutFile ("DV.fx");
            OpenSequenceSettings ();
            GetSettingsPane ().FindFirstChild (a => a.ByName ("Turn off gas between contours to prevent tilting")).Click ();
            Type (KeyShort.ESCAPE);

            ClickSequence ();
            // The gas state is read from the HelpText of the fourth Image under the first
            // ScrollViewer in the sequence view.
            var gasState = MainWin.FindFirstDescendant (a => a.ByClassName ("ScrollViewer"))
                .FindAllChildren (a => a.ByClassName ("Image"))[3].HelpText;

            Assert.True (gasState.Contains ("Traverse to next cut with gas on"), "Traverse to next cut with gas on");
        }

        [Test (1055, "Move pierce points to prevent tilting", Type = TestType.Static)]
        public void Test_C200380()
        {
            FluxCut.CutUtils.OpenCutFile ("MovePierceToAvoidTipping.fx");
            OpenSequenceSettings ();
            GetSettingsPane ().FindFirstChild (a => a.ByName ("Move pierce points to prevent tilting")).Click ();
            Type (KeyShort.ESCAPE);

            // The short pause lets the UI settle after the pane closes before 'n' is pressed;
            // ValidateNC is then given the same test type as TYPE.
            Thread.Sleep (200);
            Type ('n');
            ValidateNC (ECutTestType.FSequencing, "test", "Test_C200380");
        }

        [Test (1056, "Allowance when routing around tilting holes", Type = TestType.Static)]
        public void Test_C200960()
        {
            FluxCut.CutUtils.OpenCutFile ("LiftNozzle.fx");
            OpenSequenceSettings ();
            var settingsPane = GetSettingsPane ();
            settingsPane.FindFirstChild (a => a.ByName ("Route traverse lines around holes")).Click ();
            // Uses the same fourth "None" field as Test_C200469, here with 10, and checks NC
            // output instead of time.
            settingsPane.FindAllChildren (a => a.ByAutomationId ("None"))[3].AsTextBox ().Text = "10";
            Type (KeyShort.ESCAPE);

            FluxCut.CutUtils.Recompute (FluxCut.CutUtils.RecomputeOption.Sequence);
            ValidateNC (ECutTestType.FSequencing, "test", "Test_C200960");
        }

        [Test (1057, "Lift nozzle if routing penalty more than", Type = TestType.Static)]
        public void Test_C200959()
        {
            FluxCut.CutUtils.OpenCutFile ("LiftNozzle.fx");
            OpenSequenceSettings ();
            var settingsPane = GetSettingsPane ();
            settingsPane.FindFirstChild (a => a.ByName ("Route traverse lines around holes")).Click ();
            // Writes 110 into the fifth "None" text box while routing around holes is on.
            settingsPane.FindAllChildren (a => a.ByAutomationId ("None"))[4].AsTextBox ().Text = "110";
            Type (KeyShort.ESCAPE);

            FluxCut.CutUtils.Recompute (FluxCut.CutUtils.RecomputeOption.Sequence);
            ValidateNC (ECutTestType.FSequencing, "test", "Test_C200959");
        }

        [Test (1058, "Always reposition with head-up between parts", Type = TestType.Static)]
        public void Test_C200961()
        {
            FluxCut.CutUtils.OpenCutFile ("LiftNozzle.fx");
            Type ('n');
            OpenSequenceSettings ();
            GetSettingsPane ().FindFirstChild (a => a.ByName ("Always reposition with head-up between parts")).Click ();
            Type (KeyShort.ESCAPE);

            FluxCut.CutUtils.Recompute (FluxCut.CutUtils.RecomputeOption.Sequence);
            ValidateNC (ECutTestType.FSequencing, "test", "Test_C200961");
        }

        #region Helper methods

        /// <summary>
        /// Renders the current scene into tempPath test.png and compares it with the reference PNG
        /// at SEQFOLDER/Test_&lt;folder&gt;/&lt;filename&gt;.png, passing 95 as the third argument.
        /// </summary>
        internal static void CheckLuxScreen (string folder, string filename = "test")
        {
            var temp = tempPath + "test.png";
            RenderSceneToFile (temp);
            Assert.AreBitmapsEqual ($"{SEQFOLDER}/Test_{folder}/{filename}.png", temp, 95);
        }


        /// <summary>
        /// If CmdBar is missing, the chained call throws and the catch presses 'x' instead; if only
        /// the traverse button is missing, the null-conditional skips the click and nothing else
        /// happens.
        /// </summary>
        internal static void ShowTraverseLines () //Show the traverse lines in 3D-Visualization
        {
            try
            {
                MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("traverse"))?.Click ();
            }
            catch { Type ('x'); }
        }

        /// <summary>
        /// Expects the value in µm and writes it as plain digits into the third Edit under any
        /// Pane, found by XPath.
        /// </summary>
        internal static void SetMaxHeadDownTraverseDistTo (int value) //in µm
        {
            var main = MainWin;
            if (RunScriptWithOutput ("var result = Flux.PartEditor.Current.Skin.ToString();", 5000) != "Layout")//Nested Part
                Type ('n');
            main.FindFirstChild (a => a.ByAutomationId ("CmdBar"))
                .FindFirstChild (a => a.ByName ("settings")).Click ();
            Type ('a');

            FindElement (() => main.FindFirstDescendant (a => a.ByName ("Sequence").And (a.ByClassName ("TextBlock")))).Click ();
            main.FindFirstByXPath ("//Pane/Edit[3]").AsTextBox ().Text = $"{value}";
            // Return commits the typed value before the sequence recompute, so the rendered
            // traverse lines use the new distance.
            Type (KeyShort.RETURN);
            Nesting.Recompute (Nesting.RecomputeOption.Sequence);
        }

        /// <summary>
        /// Presses Escape to clear any open state, opens settings with 'a', and returns the "Cut
        /// CAM" tree item, not the settings pane. The three levels below it are expanded only when
        /// expandTree is true.
        /// </summary>
        public static AutomationElement OpenLayoutSettings (bool expandTree = true)
        {
            Type (KeyShort.ESCAPE);
            FindElement (() => MainWin.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("settings"))).Click ();
            Type ('a');

            var sheafEditor = MainWin.FindFirstChild ("SheafEditor") ?? MainWin.FindFirstDescendant ("cCloseBtn").Parent;
            // Walks from the TreeView through its first child to the item named "Cut CAM"; each
            // step is a direct-child lookup.
            var cutCAM = sheafEditor.FindFirstChild (a => a.ByClassName ("TreeView")).FindFirstChild ().FindFirstChild (a => a.ByName ("Cut CAM"));
            if (expandTree)
            {
                ExpandItem (cutCAM.FindFirstChild ());
                ExpandItem (cutCAM.FindFirstChild (a => a.ByName ("Layout")));
                ExpandItem (cutCAM.FindFirstChild (a => a.ByName ("Laser CAM")));
            }
            return cutCAM; //Cut CAM-------[0]
        }
        /// <summary>
        /// Clicks the named descendant of the Cut CAM tree item. Going up three parents from that
        /// item passes its tree parent and the TreeView to reach the settings window, whose
        /// ScrollViewer child is returned as the pane.
        /// </summary>
        internal static AutomationElement OpenThisCutCAMSettings(string setting)
        {
            var cutCAMsettings = OpenLayoutSettings();
            FindElement(() => cutCAMsettings.FindFirstDescendant(a => a.ByName(setting))).Click();
            return cutCAMsettings.Parent.Parent.Parent.FindFirstChild(a => a.ByClassName("ScrollViewer"));
        }

        /// <summary>
        /// Closes any open glob and the settings window, makes sure the sequence panel with its
        /// slider is open, clicks its fourth child, and dumps the canvas element.
        /// </summary>
        internal static void DumpSequence ()
        {
            CloseGlob (null);
            CloseGlob (MainWin.FindFirstDescendant ("cCloseBtn")?.Parent); //Closing the sheaf editor if it is opened
            var sequence = FindElement (() =>
                MainWin.FindFirstDescendant (a => a.ByName ("sequence"))
            );
            // 'z' is pressed only when the panel has no Slider child.
            if (sequence.Parent.FindFirstChild (a => a.ByClassName ("Slider")) == null)
                Type ('z'); //47846
            sequence.Parent.FindChildAt (3).Click ();
            var canvas = sequence.Parent.FindFirstChild (a => a.ByControlType (ControlType.Custom));
            DumpAutomationElement (canvas, null);
        }

        /// <summary>
        /// Sets the value by script, then checks it in the UI. For example, ("Pierce then Cut",
        /// true) runs "Flux.Layout.Current.Config.SettingsLaserSeq.LaserProcessSeq =
        /// Flux.Sheaf.ELaserProcessSeq.PierceCut;", then asserts that the first combo box shows a
        /// matching value.
        /// </summary>
        internal static void SetLaserSequence (string sequenceType, bool isProcessingSeq = false, bool closeSetting = true)
        {
            // Builds the enum type name "ELaserSeq" or "ELaserProcessSeq"; Substring(1) drops the
            // leading "E" to get the matching property name.
            var newRenderSeqInfo = "ELaser" + (isProcessingSeq ? "Process" : "") + "Seq";//23.09.2021 new tab "Render sequence"(Enum+bar of /Config.cs)
            // Names starting with "Sort" become "SortByCC"; the rest lose "then", ">" and spaces,
            // so "Pierce > Mark > Cut" becomes "PierceMarkCut".
            sequenceType = sequenceType.StartsWith("Sort") ? "SortByCC" : RemoveAll (sequenceType, "then", ">", " ");
            RunScript ($"Flux.Layout.Current.Config.SettingsLaserSeq.{newRenderSeqInfo.Substring(1)} = Flux.Sheaf.{newRenderSeqInfo}.{sequenceType};");

            var settings = FindSheafEditor();
            // FindSheafEditor returns null when no settings window is open; only then is it opened
            // and its Sequence page selected.
            if (settings == null)
            {
                MainWin.FindFirstDescendant(a => a.ByName("settings")).Click();
                Type('a');
                settings = FindElement(() => MainWin.FindFirstChild("SheafEditor"));
                FindElement(() => settings.FindFirstChild(a => a.ByClassName("TreeView")).FindFirstChild().FindFirstDescendant(a => a.ByName("Sequence"))).Click();
                settings = FindSheafEditor(); //Case 36305
            }

            //Open the settings after setting change from Job manager:
            var parameters = settings.FindFirstDescendant(a => a.ByClassName("ScrollViewer"));

            // The processing sequence is the first ComboBox in the pane, and the laser sequence is
            // the second.
            var processSeqState = parameters.FindAllChildren(a => a.ByClassName("ComboBox"))[isProcessingSeq ? 0 : 1];
            var comboBox = processSeqState.AsComboBox();
            // For sort types both sides are the constant "SortByCC"; otherwise the combo text is
            // normalised the same way as the requested name.
            var selectedItem = sequenceType.StartsWith("Sort") ? "SortByCC" : RemoveAll(comboBox.SelectedItem.Text, "then", ">", " ");

            Assert.True (selectedItem.Equals (sequenceType, StringComparison.InvariantCultureIgnoreCase), "selectedItem.Equals (sequenceType, StringComparison.InvariantCultureIgnoreCase)");

            // When closeSetting is false the window stays open, so the caller can keep clicking in
            // it.
            if (closeSetting) CloseGlob(settings);
        }
        internal static void SetLaserProcessingSequence (string sequenceType, bool closeSetting = true) => SetLaserSequence (sequenceType, true, closeSetting);

        /// <summary>
        /// Removes each string in the order given, with ordinal, case-sensitive Replace; "then" is
        /// removed before spaces, and with no arguments the input is returned unchanged.
        /// </summary>
        private static string RemoveAll (string input, params string[] charsToBeRemoved) //input: string entered by a user to remove certain characters
        {
            foreach (var ch in charsToBeRemoved)
                input = input.Replace (ch, "");
            return input;
        }

        /// <summary>
        /// Closes the Glob and WorkflowPanel windows, presses Escape, opens settings with 't' then
        /// 'a', selects the Sequence page, and returns its ScrollViewer.
        /// </summary>
        internal static AutomationElement OpenSequenceSettings () //V5.0
        {
            CloseGlob (MainWin.FindFirstChild ("Glob"));
            CloseGlob (MainWin.FindFirstChild ("WorkflowPanel"));
            Type (KeyShort.ESCAPE);

            var main = MainWin;
            Type ('t');
            Type ('a');
            var sheafEditor = FindElement (() => main.FindFirstChild ("SheafEditor"));
            // Falls back to the parent of the close button when no child is named "SheafEditor".
            if (sheafEditor == null)
                sheafEditor = main.FindFirstDescendant ("cCloseBtn").Parent;
            sheafEditor.FindFirstDescendant (a => a.ByName ("Sequence").And (a.ByClassName ("TextBlock"))).Click ();
            return sheafEditor.FindFirstDescendant (a => a.ByClassName ("ScrollViewer"));
        }

        /// <summary>
        /// Returns the direct ScrollViewer child of the settings window, which is the pane the
        /// tests click in after OpenSequenceSettings.
        /// </summary>
        private FlaUI.Core.AutomationElements.AutomationElement GetSettingsPane ()
        {
            var sheafEditor = MainWin.FindFirstChild ("SheafEditor") ?? MainWin.FindFirstDescendant ("cCloseBtn").Parent;
            return FindElement (() => sheafEditor.FindFirstChild (a => a.ByClassName ("ScrollViewer")));
        }

        /// <summary>
        /// Reads the traverse time from the first TextBlock whose name starts with "Traverse" and
        /// parses the part after '='. For example, "Traverse = 12.5" gives 12.5, parsed with the
        /// current culture.
        /// </summary>
        private double GetTraverseTime ()
        {
            ClickSequence ();
            var texts = MainWin.FindAllDescendants (a => a.ByClassName ("TextBlock"))
                .Select (x => x.Name);

            var timeText = texts.FirstOrDefault (x => x.StartsWith ("Traverse"));
            // Throws if no such text exists or it has no '='.
            return Double.Parse (timeText.Split ('=')[1].Trim ());
        }

        private void ClickSequence () => FindElement (() => MainWin.FindFirstDescendant (a => a.ByName ("sequence"))).Click ();

        /// <summary>
        /// Writes the NC output to tempPath temp.txt; for example, ("C200962",
        /// "SeqStartsFrom_TopLeft") is compared with SEQFOLDER +
        /// "Test_C200962/SeqStartsFrom_TopLeft.txt".
        /// </summary>
        internal static void CheckNC (string folder, string filename = "test") //v4.1
        {
            NCFileCreation ("", false);
            Assert.AreTextFilesEqual ($"{SEQFOLDER}Test_{folder}/{filename}.txt", tempPath + "temp.txt");
        }


        internal static void SetSortStartCorner (string option) //rotate the cut jobs using the start option
        {
            // The option is pasted into the script unchanged, so it must match a Flux.ECorner
            // member.
            RunScript ($"Flux.Layout.Current.Config.Settings.ElemSortStart = Flux.ECorner.{option};");
            var cutCAM = OpenThisCutCAMSettings("Cut CAM");
            var comboBox = cutCAM.FindFirstChild("ElemSortStart").AsComboBox();
            // Spaces are removed from the displayed text before the comparison, so "Bottom Left"
            // matches "BottomLeft"; the comparison ignores case under the current culture.
            Assert.True (RemoveAll (comboBox.SelectedItem.Text, " ").Equals (option, StringComparison.CurrentCultureIgnoreCase), "RemoveAll (comboBox.SelectedItem.Text, \" \").Equals (option, StringComparison.CurrentCultureIgnoreCase)");
            // cutCAM here is the pane returned by OpenThisCutCAMSettings, so its parent is the
            // settings window that gets closed.
            CloseGlob(cutCAM.Parent); //close the toolbox screen
        }

        internal static void SetSortDirection (string option)
        {
            // Same pattern as SetSortStartCorner: script first, then the combo found by
            // "ElemSortDirection" is checked, and the window is closed.
            RunScript ($"Flux.Layout.Current.Config.Settings.ElemSortDirection = Flux.Sheaf.EBeltSortDir.{option};");
            var cutCAM = OpenThisCutCAMSettings("Cut CAM");
            var comboBox = cutCAM.FindFirstChild("ElemSortDirection").AsComboBox();
            Assert.True (RemoveAll (comboBox.SelectedItem.Text, " ").Equals (option, StringComparison.CurrentCultureIgnoreCase), "RemoveAll (comboBox.SelectedItem.Text, \" \").Equals (option, StringComparison.CurrentCultureIgnoreCase)");
            CloseGlob(cutCAM.Parent); //close the toolbox screen
        }

        /// <summary>
        /// Always reopens InnerContours3.fx, presses 'n' and 'z', and returns the parent of the
        /// first element named "sequence".
        /// </summary>
        internal static void OpenSequenceTab (out AutomationElement sequence)
        {
            OpenFile (tData + "InnerContours3.fx", false);
            Type ('n');
            Type ('z');
            sequence = MainWin.FindFirstDescendant (a => a.ByName ("sequence")).Parent;
        }

        /// <summary>
        /// Expands a tree item by setting its toggle state to On.
        /// </summary>
        internal static void ExpandItem (AutomationElement ae) => ae.AsToggleButton ().ToggleState = ToggleState.On;
        
        /// <summary>
        /// Tries the "SheafEditor" child first, then the parent of a "cCloseBtn" descendant, and
        /// returns null if neither is found.
        /// </summary>
        internal static AutomationElement FindSheafEditor()
        {
            var sheafEditor = MainWin.FindFirstChild("SheafEditor");
            if (sheafEditor == null)
            {
                sheafEditor = MainWin.FindFirstDescendant("cCloseBtn")?.Parent;
            }
            return sheafEditor;
        }

        #endregion
    }
}
