/*
 * Drives the folding application's user interface through FlaUI to check recentering (FZ38),
 * pusher, clearance, blank-holder, navigator and sequencing behaviour. Each test opens a part with
 * Utils.PerformFoldTech for a machine id, sometimes with a settings string as a third argument,
 * then clicks cells of the bend navigator. It reads controls from the property panel returned by
 * Utils.WaitForGlob and asserts toggle states, text, tooltips or absent elements, or hands a
 * reference file to CheckFoldSim or CheckFoldCode. Tests that pass a settings string to
 * PerformFoldTech delete that machine's settings.curl and reload the machine in a finally block.
 * The path prefixes tData, fluxDataPath and tempPath are shared by all the tests.
 */
using System.Drawing;
using Flit;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Input;
using FlaUI.Core.Definitions;
using System.Linq;
using System.IO;

namespace FluxTester
{
    internal partial class FoldTech
    {
        /// <summary>
        /// Adds a new side after the last bend, selects that bend again and flips the side, then
        /// checks the fold result against a stored simulation file.
        /// </summary>
        [Test (3038, "The part can be flipped in the new side", Type = TestType.AutomatedTest)]
        public void Test_C30052 ()
        {
            // The element returned here is kept as p and passed to WaitForGlob so the property
            // panel can be located from it.
            AutomationElement p = Utils.PerformFoldTech (tData + "06.02.dxf", "110001");
            AutomationElement nav = Utils.ExpandBendNavigator ();

            // Select last bend in navigator
            nav.FindFirstDescendant (a => a.ByName ("3")).DoubleClick ();

            // The same panel element is reused after the navigator is expanded again below, so the
            // Side and Flip Side buttons are searched in it.
            AutomationElement panelGlob = Utils.WaitForGlob (p);
            // Add new side
            AutomationElement panelNon;
            panelNon = panelGlob.FindFirstDescendant (a => a.ByName ("New Side"));
            // Asserting before Click gives a readable failure message instead of a null
            // dereference when the button is missing.
            Assert.IsNotNull (panelNon, "New side button not found");
            panelNon.Click ();

            // The navigator is expanded and looked up again after New Side is clicked, rather than
            // reusing the earlier reference.
            nav = Utils.ExpandBendNavigator ();
            // Select last bend in navigator
            nav.FindFirstDescendant (a => a.ByName ("3")).DoubleClick ();

            // Flip side
            panelGlob.FindFirstDescendant (a => a.ByName ("Side")).Click ();
            // Side is clicked first, so Flip Side is searched for in the panel as it stands after
            // that click.
            panelGlob.FindFirstDescendant (a => a.ByName ("Flip Side")).Click ();

            // Check nc and sim
            Utils.CheckFoldSim (tData + "Test_C30052/C30052.sim");
        }

        [Test (3039, "Flux should turn on recentering for a new side is created when 'use FZ38 for every side' option is enabled", Type = TestType.AutomatedTest)]
        public void Test_C116223 ()
        {
            // The finally block runs whether the assert passes or throws, so the settings file is
            // deleted and machine 112003 reloaded in either case.
            try
            {
                // The settings string enables BGInstalled and AlwaysTryRecenter, the condition
                // under which the new side is expected to get recentering switched on.
                AutomationElement p = Utils.PerformFoldTech (tData + "00.18.dxf", "112003", "(FoldCAMSettings){ ZBWConfig:{ BGInstalled:True  AlwaysTryRecenter:True } }");
                AutomationElement nav = Utils.ExpandBendNavigator ();

                // Select last bend in navigator
                nav.FindFirstDescendant (a => a.ByName ("4")).DoubleClick ();

                AutomationElement panelGlob = Utils.WaitForGlob (p);
                // Add new side
                AutomationElement panelNon;
                panelNon = panelGlob.FindFirstDescendant (a => a.ByName ("New Side"));
                Assert.IsNotNull (panelNon, "New side button not found");
                panelNon.Click ();

                // click gauging
                Utils.MouseClickAtNavigator ("4", "Gauging");
                // FindFirstChild searches only the panel's direct children, and the state is read
                // once, after the Gauging cell of bend 4 has been clicked.
                ToggleState tState = panelGlob.FindFirstChild (a => a.ByName ("Recenter (FZ38)")).AsToggleButton ().ToggleState;
                Assert.True (tState == ToggleState.On, "tState == FlaUI.Core.Definitions.ToggleState.On");
            }
            finally
            {
                // restore settings files
                System.IO.File.Delete (fluxDataPath + "machine/112003/settings.curl");
                // The reload script runs after the file deletion, so the machine is reloaded from
                // what remains on disk.
                Utils.RunScriptWithOutput ("Flux.FoldMachine.Reload (112003); var result = \"done\";");
            }
        }

        [Test (3040, "Flux should try to use recentering for all sides when 'Try to use FZ38 for every side' option is enabled", Type = TestType.AutomatedTest)]
        public void Test_C116222 ()
        {
            try
            {
                // Uses the part stored in the Test_C116223 data folder with the same
                // AlwaysTryRecenter:True settings as the new-side test.
                AutomationElement p = Utils.PerformFoldTech (tData + "Test_C116223/C116223.dxf", "112003", "(FoldCAMSettings){ ZBWConfig:{ BGInstalled:True  AlwaysTryRecenter:True } }");

                // loop through bends
                for (int i = 1; i < 6; i++)
                {
                    // The loop runs i = 1 to 5, so the Gauging cells of bends "1" through "5" are
                    // each clicked in turn.
                    Utils.MouseClickAtNavigator (i.ToString (), "Gauging");
                    // The panel is fetched again on every pass so the toggle is read from the
                    // panel opened by the current click, not the previous bend's.
                    AutomationElement panelGlob = Utils.WaitForGlob (p);
                    ToggleState tState = panelGlob.FindFirstChild (a => a.ByName ("Recenter (FZ38)")).AsToggleButton ().ToggleState;
                    // check that recenter is on (Recentering initialized)
                    Assert.True (tState == ToggleState.On, "tState == FlaUI.Core.Definitions.ToggleState.On");
                }
            }
            finally
            {
                // restore settings files
                System.IO.File.Delete (fluxDataPath + "machine/112003/settings.curl");
                Utils.RunScriptWithOutput ("Flux.FoldMachine.Reload (112003); var result = \"done\";");
            }
        }

        [Test (3041, "Flux should NOT turn on recentering automatically for a new side when 'use FZ38 for every side' option is disabled", Type = TestType.AutomatedTest)]
        public void Test_C116224 ()
        {
            try
            {
                // Same steps as the AlwaysTryRecenter:True new-side test, but with the option set
                // to False, so the expected toggle state flips to Off.
                AutomationElement p = Utils.PerformFoldTech (tData + "00.18.dxf", "112003", "(FoldCAMSettings){ ZBWConfig:{ BGInstalled:True  AlwaysTryRecenter:False } }");
                AutomationElement nav = Utils.ExpandBendNavigator ();

                // Select last bend in navigator
                nav.FindFirstDescendant (a => a.ByName ("4")).DoubleClick ();
                AutomationElement panelGlob = Utils.WaitForGlob (p);

                // Add new side
                AutomationElement panelNon;
                panelNon = panelGlob.FindFirstDescendant (a => a.ByName ("New Side"));

                // Fails with a message if the New Side button was not found in the panel.
                Assert.IsNotNull (panelNon, "New side button not found");
                panelNon.Click ();

                // click gauging
                Utils.MouseClickAtNavigator ("4", "Gauging");
                ToggleState tState = panelGlob.FindFirstChild (a => a.ByName ("Recenter (FZ38)")).AsToggleButton ().ToggleState;
                // Off is expected here because recentering must not be switched on automatically
                // when the option is disabled.
                Assert.True (tState == ToggleState.Off, "tState == FlaUI.Core.Definitions.ToggleState.Off");
            }
            finally
            {
                // restore settings files
                System.IO.File.Delete (fluxDataPath + "machine/112003/settings.curl");
                Utils.RunScriptWithOutput ("Flux.FoldMachine.Reload (112003); var result = \"done\";");
            }
        }

        /// <summary>
        /// Enables TBCPusher together with recentering and expects the pusher toggle for bend 2 to
        /// be On.
        /// </summary>
        [Test (3042, "C28638: Flux should use the pusher to re-center (FZ38) the sides when enabled in machine settings", Type = TestType.AutomatedTest)]
        public void Test_C145115 ()
        {
            try
            {
                // pusher is disabled by default, enable it
                AutomationElement p = Utils.PerformFoldTech (tData + "06.04.dxf", "112003", "(FoldCAMSettings){ TBCPusher:True ZBWConfig:{ BGInstalled:True  AlwaysTryRecenter:True } }");

                // trigger measurement calculation
                Utils.MouseClickAtNavigator ("2", "Gauging");

                // get bends1's properties
                AutomationElement bendProperties1 = Utils.WaitForGlob (p);

                // click bend properties if not already open
                AutomationElement pusher = bendProperties1.FindFirstChild (a => a.ByName ("Use pusher"));
                // If the pusher toggle is not yet among the panel's children, the Gauging group is
                // clicked to open it, and the toggle is looked up again afterwards.
                if(pusher == null)
                    bendProperties1.FindFirstChild (a => a.ByName ("Gauging")).Click ();

                // Use pusher check
                pusher = bendProperties1.FindFirstChild (a => a.ByName ("Use pusher"));
                // The toggle is read from the second lookup, which reflects the panel after the
                // optional Gauging click.
                Assert.True (pusher.AsToggleButton ().ToggleState == ToggleState.On, "pusher.AsToggleButton ().ToggleState == FlaUI.Core.Definitions.ToggleState.On");
            }
            finally
            {
                // restore settings files
                System.IO.File.Delete (fluxDataPath + "machine/112003/settings.curl");
                Utils.RunScriptWithOutput ("Flux.FoldMachine.Reload (112003); var result = \"done\";");
            }
        }

        /// <summary>
        /// Same steps as the pusher-On test, but with a part whose fouling side is a radius flange,
        /// so the toggle is expected Off.
        /// </summary>
        [Test (3043, "C28638: Flux should NOT use the pusher to re-center (FZ38) the sides when the fouling side is a radius flange", Type = TestType.AutomatedTest)]
        public void Test_C145118 ()
        {
            try
            {
                // pusher is disabled by default, enable it
                AutomationElement p = Utils.PerformFoldTech (tData + "Test_C145118/radius40.fx", "112003", "(FoldCAMSettings){ TBCPusher:True ZBWConfig:{ BGInstalled:True  AlwaysTryRecenter:True } }");

                // trigger measurement calculation
                Utils.MouseClickAtNavigator ("2", "Gauging");

                // get bends1's properties
                AutomationElement bendProperties1 = Utils.WaitForGlob (p);

                // click bend properties if not already open
                AutomationElement pusher = bendProperties1.FindFirstChild (a => a.ByName ("Use pusher"));
                // Opens the Gauging group only when the first lookup returned null.
                if(pusher == null)
                    bendProperties1.FindFirstChild (a => a.ByName ("Gauging")).Click ();

                // Repeated lookup so the assert uses the toggle found after the group was possibly
                // opened.
                pusher = bendProperties1.FindFirstChild (a => a.ByName ("Use pusher"));

                // Use pusher check
                Assert.True (pusher.AsToggleButton ().ToggleState == ToggleState.Off, "pusher.AsToggleButton ().ToggleState == FlaUI.Core.Definitions.ToggleState.Off");
            }
            finally
            {
                // restore settings files
                System.IO.File.Delete (fluxDataPath + "machine/112003/settings.curl");
                Utils.RunScriptWithOutput ("Flux.FoldMachine.Reload (112003); var result = \"done\";");
            }
        }

        /// <summary>
        /// Uses a part with no fouling plane above 35 mm and checks bend 4 rather than bend 2.
        /// </summary>
        [Test (3044, "C28638: Flux should NOT use the pusher to re-center (FZ38) when there is no fouling plane greater than 35mm", Type = TestType.AutomatedTest)]
        public void Test_C145117 ()
        {
            try
            {
                // pusher is disabled by default, enable it
                AutomationElement p = Utils.PerformFoldTech (tData + "pusherTest.geo", "112003", "(FoldCAMSettings){ TBCPusher:True ZBWConfig:{ BGInstalled:True  AlwaysTryRecenter:True } }");

                // trigger measurement calculation
                Utils.MouseClickAtNavigator ("4", "Gauging");

                // get bends1's properties
                AutomationElement bendProperties1 = Utils.WaitForGlob (p);

                // click bend properties if not already open
                AutomationElement pusher = bendProperties1.FindFirstChild (a => a.ByName ("Use pusher"));
                // Opens the Gauging group only when the pusher toggle was not found directly.
                if(pusher == null)
                    bendProperties1.FindFirstChild (a => a.ByName ("Gauging")).Click ();

                // Second lookup after the group may have been opened.
                pusher = bendProperties1.FindFirstChild (a => a.ByName ("Use pusher"));
                // Use pusher check
                Assert.True (pusher.AsToggleButton ().ToggleState == ToggleState.Off, "pusher.AsToggleButton ().ToggleState == FlaUI.Core.Definitions.ToggleState.Off");
            }
            finally
            {
                // restore settings files
                System.IO.File.Delete (fluxDataPath + "machine/112003/settings.curl");
                Utils.RunScriptWithOutput ("Flux.FoldMachine.Reload (112003); var result = \"done\";");
            }
        }

        /// <summary>
        /// Runs without a settings string, so there is no finally block and no settings file is
        /// deleted.
        /// </summary>
        [Test (3045, "C34801: ZBW insert/extract clearance should not be negative", Type = TestType.AutomatedTest)]
        public void Test_C150601 ()
        {
            AutomationElement p = Utils.PerformFoldTech (tData + "Test_C150601/C150601.fx", "112003");

            // select bend2
            AutomationElement nav = Utils.ExpandBendNavigator ();
            // Bend 2 is single-clicked here, then its Blade cell is clicked to open the blade
            // properties.
            nav.FindFirstDescendant (a => a.ByName ("2")).Click ();
            // select blade property
            Utils.MouseClickAtNavigator ("2", "Blade");

            // The Clearance group is clicked only when the ZBWInsertClear field is not already
            // among the panel's children.
            AutomationElement pBlank = Utils.WaitForGlob (p);
            // iterate over properties to select "ZBWInsertClear/ZBWExtractClear" options
            AutomationElement extractAndInsert = pBlank.FindFirstChild (a => a.ByAutomationId ("ZBWInsertClear"));
            // click if unavailable
            if(extractAndInsert == null)
                pBlank.FindFirstChild (a => a.ByName ("Clearance")).Click ();

            // get insert and extract clearance values
            string insertClearance = pBlank.FindFirstChild (a => a.ByAutomationId ("ZBWInsertClear")).AsTextBox ().Text;
            // Both clearances are compared as text: a value such as "-1.5" contains '-' and fails
            // the test, while "0" or "3.2" pass.
            string extractClearance = pBlank.FindFirstChild (a => a.ByAutomationId ("ZBWExtractClear")).AsTextBox ().Text;

            // assert
            Assert.False (extractClearance.Contains ('-') || insertClearance.Contains ('-'), "extract.Contains ('-') || insert.Contains ('-')");
        }

        /// <summary>
        /// Disables both angle sensors in the settings for machine 110001 and expects no ACB entry
        /// in the navigator.
        /// </summary>
        [Test (3046, "Flux should NOT use angle measurement when both sensors are disabled", Type = TestType.AutomatedTest)]
        public void Test_C120085 ()
        {
            // The finally block deletes the settings file of machine 110001, the machine used in
            // this test.
            try
            {
                // first open the page - need code when No Angle is Used
                Utils.PerformFoldTech (tData + "00.01.dxf", "110001", "(FoldCAMSettings){ ZBWConfig:{ ACBLInstalled:False  ACBUInstalled:False } }");

                // expand navigator
                AutomationElement nav = Utils.ExpandBendNavigator ();
                // check ACB is unavailable
                Assert.True (nav.FindFirstDescendant (a => a.ByName ("ACB")) == null, "nav.FindFirstDescendant (a => a.ByName (\"ACB\")) is null");
            }
            finally
            {
                //restore settings files
                System.IO.File.Delete (fluxDataPath + "machine/110001/settings.curl");
                // Reloads machine 110001 after its settings file is removed.
                Utils.RunScriptWithOutput ("Flux.FoldMachine.Reload (110001); var result = \"done\";");
            }
        }

        [Test (3047, "C11599: X3 retraction should not be added when previous bend is hem bend", Type = TestType.AutomatedTest)]
        public void Test_C84315 ()
        {
            // Opens the part on machine 110001 with no extra settings, so no cleanup is needed
            // afterwards.
            AutomationElement p = Utils.PerformFoldTech (tData + "Test_C84315/C84315.psm", "110001");

            // select bend
            AutomationElement nav = Utils.ExpandBendNavigator ();
            // Bend 8 is double-clicked so its panel opens and the Unskip Bend button can be found
            // in it.
            nav.FindFirstDescendant (a => a.ByName ("8")).DoubleClick ();
            // read panel
            AutomationElement g = Utils.WaitForGlob (p);
            // Unskipping bend 8 comes before the tooltip check on bend 4, so the tooltip reflects
            // the sequence with bend 8 active.
            g.FindFirstDescendant (a => a.ByName ("Unskip Bend")).Click ();
            // Only hovers over the Blade-holder cell of bend 4 so its tooltip appears; nothing is
            // clicked.
            Utils.MouseMoveAtNavigator ("4", "Blank-holder");
            // The tooltip text must match exactly for FindTooltip to return an element.
            Assert.IsNotNull (Utils.FindTooltip ("Collision with upper blank-holder"), "Tool tip not displayed.");
            // check nc and fsim
            Utils.CheckFoldSim (tData + "Test_C84315/C84315.sim");
        }

        [Test (3048, "C17356: Flux should allow to adjust the split length of a BH composition manually", Type = TestType.AutomatedTest)]
        public void Test_C120093 ()
        {
            // Opens the part on machine 110002; bend 5 starts with a blank-holder span that is too
            // short.
            AutomationElement p = Utils.PerformFoldTech (tData + "Test_C120093/C120093.fx", "110002");

            //Collision
            Utils.MouseMoveAtNavigator ("5", "Blank-holder");
            // Establishes the failing state first, so the later tooltip shows that the JawGap
            // change removed the problem.
            Assert.IsNotNull (Utils.FindTooltip ("Blank-holder span is too short"), "Tool tip not displayed.");
            // open BH property

            Utils.MouseClickAtNavigator ("5", "Blank-holder");
            // Clicking the Blank-holder cell opens the panel that contains the JawGap text box.
            AutomationElement g = Utils.WaitForGlob (p);
            // set new value
            g.FindFirstDescendant (a => a.ByAutomationId ("JawGap")).AsTextBox ().Text = "150";
            // The Return key is sent after setting the text so the new value of 150 is entered
            // before the panel is collapsed.
            Utils.Type (Utils.KeyShort.RETURN);
            // collapse
            g.FindFirstChild ().Click ();
            //No Collision
            Utils.MouseMoveAtNavigator ("5", "Blank-holder");
            // The second hover reads the tooltip after the change; both tooltip checks use the
            // same bend 5 cell.
            Assert.IsNotNull (Utils.FindTooltip ("No collisions with blank-holders"), "Tool tip not displayed.");
        }

        [Test (3049, "C29039: FZ12 - first piece to be packed should be the horn pieces if unused in core composition", Type = TestType.AutomatedTest)]
        public void Test_C145253 ()
        {
            // No settings string is passed, so the test relies on machine 112003 as currently
            // configured.
            AutomationElement p = Utils.PerformFoldTech (tData + "06.04.dxf", "112003");

            // select 2nd bend
            AutomationElement nav = Utils.ExpandBendNavigator ();
            // Selects bend 2 in the navigator before its Blank-holder cell is clicked.
            nav.FindFirstDescendant (a => a.ByName ("2")).Click ();
            // select blank-holder property
            Utils.MouseClickAtNavigator ("2", "Blank-holder");

            // The Split / Pack group is opened only when the Left combo box is not already
            // present; both Left and Right are then set to "+199" and the resulting NC code is
            // checked against a stored file.
            AutomationElement pBlank = Utils.WaitForGlob (p);
            // iterate over properties to select "Split / Pack" options, if unavailable
            AutomationElement splitPack = pBlank.FindFirstDescendant (a => a.ByAutomationId ("Left"));
            // click if unavailable
            if(splitPack == null)
                pBlank.FindFirstDescendant (a => a.ByName ("Split / Pack")).Click ();
            // set Left side as +199
            pBlank.FindFirstDescendant (a => a.ByAutomationId ("Left")).AsComboBox ().Select ("+199");

            // set Right side as +199
            pBlank.FindFirstDescendant (a => a.ByAutomationId ("Right")).AsComboBox ().Select ("+199");

            // Check CNC
            Utils.CheckFoldCode (tData + "Test_C145253/C145253.nc");
        }

        /// <summary>
        /// Checks that clicking the Blank-holder, Gauging and Blade cells of bend 1 opens the
        /// matching panel each time.
        /// </summary>
        [Test (5010, "Selecting a Cell in the Fold navigator should open the corresponding glob", Type = TestType.ControlledTest)]
        public void Test_C187565 ()
        {
            // open a part and expand it.
            AutomationElement p = Utils.PerformFoldTech (tData + "00.01.dxf", "112003");
            // The navigator is expanded once and reused for every click in this test.
            AutomationElement nav = Utils.ExpandBendNavigator ();

            // click bend including side for each of bends (bend, side, gauge, blade). 
            // check if the corresponding glob is opened for each case

            //get bend position
            Point click = nav.FindFirstDescendant (a => a.ByName ("1")).GetClickablePoint ();
            // Only the X of this point is kept for the later clicks, so every click stays in bend
            // 1's column.
            Utils.MouseClick (click);

            //get BH position
            click.Y = nav.FindFirstDescendant (a => a.ByName ("Blank-holder")).GetClickablePoint ().Y;
            // X stays at bend 1's column and only Y changes: if bend 1's point is (120, 40) and
            // the Blank-holder row is at Y = 85, the click goes to (120, 85).
            Utils.MouseClick (click);
            // WaitForGlob is called with null here instead of the part element.
            AutomationElement panelGlob = Utils.WaitForGlob (null);
            // The panel title "BH: Bend 1" confirms that the panel opened belongs to bend 1.
            Assert.IsNotNull (panelGlob.FindFirstChild (a => a.ByName ("BH: Bend 1")), "BH panel is not opened");

            //get Gauging position
            click.Y = nav.FindFirstDescendant (a => a.ByName ("Gauging")).GetClickablePoint ().Y;
            Utils.MouseClick (click);
            panelGlob = Utils.WaitForGlob (null);
            // The panel is fetched again after each click, so each assert checks the panel opened
            // by that click.
            Assert.IsNotNull (panelGlob.FindFirstChild (a => a.ByName ("Gauges: L1")), "Gauge panel is not opened");

            //get Blade position
            click.Y = nav.FindFirstDescendant (a => a.ByName ("Blade")).GetClickablePoint ().Y;
            Utils.MouseClick (click);
            panelGlob = Utils.WaitForGlob (null);
            // The last check expects the blade panel for bend 1.
            Assert.IsNotNull (panelGlob.FindFirstChild (a => a.ByName ("Blade: Bend 1")), "blade panel is not opened");
        }

        /// <summary>
        /// Drags bend 6 to the left of bend 1 and expects the console history to end with the
        /// sequence error.
        /// </summary>
        [Test (5012, "Sides cannot be processed in this sequence", Type = TestType.ControlledTest)]
        public void Test_C30030 ()
        {

            AutomationElement p = Utils.PerformFoldTech (tData + "24.17.fx", "112003");
            AutomationElement nav = Utils.ExpandBendNavigator ();

            // Both points come from the navigator after it has been expanded, so they are in
            // screen coordinates.
            Point from = nav.FindFirstDescendant (a => a.ByName ("6")).GetClickablePoint ();
            Point to = nav.FindFirstDescendant (a => a.ByName ("1")).GetClickablePoint ();
            // Moves the drop point 40 pixels to the left of bend 1's clickable point, for example
            // (300, 50) becomes (260, 50).
            to.Offset (-40, 0);
            Utils.DragAndDrop (from, to);

            // The console history is written to temp.txt under tempPath, and that same path is
            // waited for and read below.
            Utils.RunScriptWithOutput ("Flux.MConsole.DumpHistory (@\"" + tempPath + "temp.txt\"); var result = \"done\";");
            // Waits for the dump file before reading it, using a limit of 10.
            Utils.WaitForFileExists (tempPath + "temp.txt", 10);

            // Only the last line of the dump is checked; Last throws if the file has no lines.
            string lastLine = File.ReadLines (tempPath + "temp.txt").Last ();

            // The error text only has to appear somewhere in the last line, not match it exactly.
            Assert.True (lastLine.Contains ("Sides cannot be processed in this sequence"), "lastLine.Contains (\"Sides cannot be processed in this sequence\")");

        }

        // Glob should not be displayed if the bend radii and K factors of the part are acceptable
        [Test (5013, "GAP panel should not be displayed if the bend radii and K factors of the part are acceptable", Type = TestType.ControlledTest)]
        public void Test_C47521 ()
        {
            // Settings string that sets FoldGAP2D to Ask for this run.
            string p = "(FluxSettings){ Fold:{ FoldGAP2D:Ask}}";
            // The file is opened before the machine is configured, and the returned window is
            // searched at the end.
            AutomationElement w = Utils.OpenFile (tData + "01.01.sldprt");
            // Applies the settings string to machine 112003, with an empty third argument.
            Utils.ConfigureMachine ("112003", p,"");
            // After typing f and then Escape, the window is searched for an Adapt Geometry panel.
            Utils.Type ('f');
            Utils.Type (Utils.KeyShort.ESCAPE);
            // Passes only if no direct child of the window is named "Adapt Geometry".
            Assert.True (w.FindFirstChild (a => a.ByName ("Adapt Geometry")) == null, "w.FindFirstChild (a => a.ByName (\"Adapt Geometry\")) == null");
        }
    }
}
