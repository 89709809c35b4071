/*
 * UI-automation tests for the fold navigator, run through FlaUI against the running application
 * via the shared Utils helpers. Most tests fold a part for a given machine id, expand the bend
 * navigator and find a cell by crossing a column header's X with a row label's Y. They then assert
 * that an element, tooltip or panel child is present or absent, or compare a dumped element
 * against a reference text file. Tests that write machine settings undo them in a finally block by
 * deleting that machine's settings.curl and reloading the machine through a script.
 */
using FlaUI.Core.AutomationElements;
using Flit;
using System;
using System.Drawing;
using System.IO;
using System.Linq;

namespace FluxTester
{
    partial class FoldTech
    {
        /// <summary>
        /// FindFirstDescendant returns null when nothing matches, so this passes only when no
        /// element named R1 exists anywhere under the navigator.
        /// </summary>
        [Test (2094, "C36205: Rotation cells should NOT be displayed in fold navigator when there are no rotations b/w sides", Type = TestType.Full)]
        public void Test_C150704 ()
        {
            AutomationElement flux = Utils.PerformFoldTech (tData + "00.01.dxf", "112004", "");
            AutomationElement nav = Utils.ExpandBendNavigator ();
            Assert.True (nav.FindFirstDescendant (a => a.ByName ("R1")) == null);
        }

        /// <summary>
        /// The "Gripper: C2" child is checked before the absence of "Editing", so a wrong or empty
        /// panel cannot make the second assertion pass by accident.
        /// </summary>
        [Test (2095, "Editing option should not be listed for parts with more than 2 sides", Type = TestType.Full)]
        public void Test_C57939 ()
        {
            AutomationElement flux = Utils.PerformFoldTech (tData + "00.16.dxf", "112001", "");
            AutomationElement nav = Utils.ExpandBendNavigator ();
            Utils.SelectFoldGripper ();
            AutomationElement gripperGlob = Utils.WaitForGlob (flux, 5);            
            Assert.IsNotNull (gripperGlob.FindFirstChild (a => a.ByName ("Gripper: C2")), "Gripper glob not opened.");
            Assert.True (gripperGlob.FindFirstChild (a => a.ByName ("Editing")) == null);
        }

        [Test (2098, "C18955: Flux should detect part rotor cover collision", Type = TestType.Full)]
        public void Test_C116326 ()
        {
            AutomationElement flux = Utils.OpenFile (tData + "C19695.dxf", false);
            Utils.ConfigureMachine ("112003", "", "");
            Utils.SelectBendline (2);
            AutomationElement glob = Utils.WaitForGlob (flux, 5);
            Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Bend-line")), "");
            // The Delete button is searched among all descendants of the panel, not only its
            // direct children.
            glob.FindFirstDescendant (a => a.ByName ("Delete")).Click ();
            // The 'f' and Escape sequence runs here after the part edit, and again after the
            // inventory edits and the settings change below; the navigator is expanded only after
            // it.
            Utils.Type ('f');
            Utils.Type (Utils.KeyShort.ESCAPE);
            AutomationElement navigator = Utils.ExpandBendNavigator ();
            // Only the X of the "U" column header and the Y of the "Part-handling" row label are
            // kept, so the hovered point lies where that column and row cross. For example, header
            // X 640 and row Y 410 give the cell at (640, 410).
            var columnu = navigator.FindFirstDescendant (a => a.ByText ("U")).GetClickablePoint ().X;
            var rowPartHandling = navigator.FindFirstDescendant (a => a.ByText ("Part-handling")).GetClickablePoint ().Y;
            Point cell = new Point (columnu, rowPartHandling);
            Utils.MouseMove (cell);
            Assert.IsNotNull (Utils.FindTooltip ("Collision with rotor cover"), "Tool tip not displayed.");
        }

        /// <summary>
        /// Checks that choosing the ENW tool with the ENW Prebend option removes "Use two steps"
        /// from the blank-holder panel.
        /// </summary>
        [Test (2102, "C15465: Enabling ENW pre-bend should turn off the 'use two steps' option", Type = TestType.Full)]
        public void Test_C84369 ()
        {
            AutomationElement flux = Utils.PerformFoldTech (tData + "17.08.dxf", "110005", "");
            AutomationElement navigator = Utils.ExpandBendNavigator ();
            // The whole point of the column 4 header is kept, because its X is reused below for
            // the Blank-holder row.
            var clickColumn = navigator.FindFirstDescendant (a => a.ByText ("4")).GetClickablePoint ();            
            Utils.MouseClick (clickColumn, true);
            int blankHolderRow = navigator.FindFirstDescendant (a => a.ByText ("Blank-holder")).GetClickablePoint ().Y;
            // Clicking at column 4's X and the Blank-holder row's Y opens the panel that the next
            // assertion expects to be titled "BH: Bend 4".
            Utils.MouseClick (clickColumn.X, blankHolderRow);
            AutomationElement glob = Utils.WaitForGlob ();
            Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("BH: Bend 4")), "BH glob not opened");
            var bhCombo = glob.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox)).AsComboBox ();
            bhCombo.Select ("ENW tool");
            // Index 1 picks the second combo box in child order, the one after the blank-holder
            // combo. If fewer than two combo boxes exist, this throws instead of failing an
            // assertion.
            var enwCombo = glob.FindAllChildren (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox))[1].AsComboBox ();
            enwCombo.Select ("ENW300");
            // The lookup is passed to FindElement as a delegate rather than as an already found
            // element.
            AutomationElement enwPreBend = Utils.FindElement (() => glob.FindFirstDescendant (a => a.ByName ("ENW Prebend")));
            enwPreBend.Click ();
            // The header point is read again after the panel edits instead of reusing the earlier
            // value.
            clickColumn = navigator.FindFirstDescendant (a => a.ByText ("4")).GetClickablePoint ();
            Utils.MouseClick (clickColumn, true);
            // The check runs on the panel element captured before the second header click.
            Assert.True (glob.FindFirstChild (a => a.ByName ("Use two steps")) == null);
        }

        /// <summary>
        /// Enables the ZBW500 blade in the tool inventory, refolds, and compares the blade cell's
        /// tooltip for bend 8 with a stored reference.
        /// </summary>
        [Test (2103, "C10909: Flux should avoid ZBW collision by adjusting the air gap", Type = TestType.Full)]
        public void Test_C84343 ()
        {
            AutomationElement flux = Utils.PerformFoldTech (tData + "Test_C84343/C10909.fx", "112003", "");
            var invButton = flux.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("inventory"));
            invButton.Click ();
            // The null-conditional ?.Parent lets a failed lookup reach the Assert.IsNotNull
            // message as null rather than throwing here.
            AutomationElement inventory = Utils.FindElement (() => flux.FindFirstChild ().FindFirstChild (a => a.ByName ("Tool Inventory")))?.Parent;
            Assert.IsNotNull (inventory, "Fold tool inventory not opened");
            // The combo box is searched in the first child of class "Window", not inside the
            // inventory element found above.
            AutomationElement invWindow = flux.FindFirstChild (a => a.ByClassName ("Window"));
            var combo = invWindow.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox)).AsComboBox ();
            combo.Click ();
            combo.Select ("ZBW Blades");
            // The blade is searched only inside the FToolList after the "ZBW Blades" category is
            // selected, so the combo selection must come first.
            AutomationElement zbwBlade = inventory.FindFirstChild (a => a.ByClassName ("FToolList")).FindFirstDescendant (a => a.ByName ("ZBW500"));
            Assert.IsNotNull (zbwBlade, "ZBW blade not found");
            zbwBlade.DoubleClick ();
            // The Available checkbox is set for the blade opened by the double-click, before the
            // inventory is closed.
            inventory.FindFirstChild (a => a.ByName ("Available")).AsCheckBox ().IsChecked = true;
            inventory.FindFirstChild ("cCloseBtn").Click ();
            Utils.Type ('f');
            Utils.Type (Utils.KeyShort.ESCAPE);
            AutomationElement navigator = Utils.ExpandBendNavigator ();
            // Column 8 is clicked first, and its X is then crossed with the Y of the "Blade" row
            // for the hover.
            var columnNo8 = navigator.FindFirstDescendant (a => a.ByName ("8")).GetClickablePoint ();
            Utils.MouseClick (columnNo8, false);
            Point cell = new Point (columnNo8.X, navigator.FindFirstDescendant (a => a.ByName ("Blade")).GetClickablePoint ().Y);
            Utils.MouseMove (cell);
            // If no tooltip with that text is found, .Parent throws before the file comparison
            // runs.
            Utils.DumpAutomationElement (Utils.FindTooltip ("Uses ZBW blade").Parent);
            // The reference comes from Utils.tData, and the actual text is read from temp.txt
            // under tempPath, the same file the next test compares after its own dump.
            Assert.AreTextFilesEqual (Utils.tData + @"Test_C84343/airgap.txt", tempPath + @"temp.txt");
        }
        
        [Test (2104, "C14048: Flux should not skip negative bends which have projection less than 100mm", Type = TestType.Full)]
        public void Test_C84314 ()
        {
            // The part is loaded from a .geo file rather than a .dxf, with the machine id passed
            // as a string.
            AutomationElement flux = Utils.PerformFoldTech (tData + "Test_C84314/Lift2.geo", "112003", "");
            AutomationElement navigator = Utils.ExpandBendNavigator ();
            var clickColumn = navigator.FindFirstDescendant (a => a.ByText ("4")).GetClickablePoint ();            
            // The mouse is moved onto the column 4 header itself, so it rests on a navigator cell.
            Utils.MouseMove (clickColumn);
            // The tooltip is looked up by the text "-90", and its parent element is dumped for the
            // file comparison.
            AutomationElement toolTip = Utils.FindTooltip ("-90");
            Utils.DumpAutomationElement (toolTip.Parent);
            Assert.AreTextFilesEqual (tData + @"Test_C84314/toolTip.txt", tempPath + @"temp.txt");
        }

        /// <summary>
        /// Makes "Magnet" available as a gripper, then checks that choosing it leaves no "Surface"
        /// child in the gripper panel.
        /// </summary>
        [Test (2109, "The 'Surface' drop down should not be displayed when there is only one gripping surface for selected gripper type", Type = TestType.Full)]
        public void Test_C57943 ()
        {
            AutomationElement flux = Utils.PerformFoldTech (tData + "00.20.dxf", "112003", "");
            var invButton = flux.FindFirstChild ("CmdBar").FindFirstChild (a => a.ByName ("inventory"));
            invButton.Click ();
            AutomationElement inventory = Utils.FindElement (() => flux.FindFirstChild ().FindFirstChild (a => a.ByName ("Tool Inventory")))?.Parent;
            Assert.IsNotNull (inventory, "Fold tool inventory not opened");
            AutomationElement invWindow = flux.FindFirstChild (a => a.ByClassName ("Window"));
            var combo = invWindow.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox)).AsComboBox ();
            combo.Click ();
            combo.Select ("Grippers");
            AutomationElement gripper = inventory.FindFirstChild (a => a.ByClassName ("FToolList")).FindFirstDescendant (a => a.ByName ("Magnet"));
            Assert.IsNotNull (gripper, "Gripper not found");
            gripper.DoubleClick ();
            inventory.FindFirstChild (a => a.ByName ("Available")).AsCheckBox ().IsChecked = true;
            inventory.FindFirstChild ("cCloseBtn").Click ();
            Utils.Type ('f');
            Utils.Type (Utils.KeyShort.ESCAPE);
            AutomationElement navigator = Utils.ExpandBendNavigator ();
            Utils.SelectFoldGripper ();
            AutomationElement glob = Utils.WaitForGlob ();            
            Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Gripper: L1")), "Gripper glob not opened");
            // The combo variable is reused for the gripper panel's first combo box, so the
            // inventory combo box is no longer referenced after this.
            combo = glob.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox)).AsComboBox ();
            combo.Select ("Magnet");
            Assert.True (glob.FindFirstChild (a => a.ByName ("Surface")) == null);
        }

        /// <summary>
        /// Moves the first gauge's left Z to 300 and expects a ZBW carrier collision tooltip on the
        /// Gauging cell of bend 1.
        /// </summary>
        [Test (2110, "C9842: Flux should detect and report ZBW carrier plate collisions during referencing", Type = TestType.Full)]
        public void Test_C84359 ()
        {
            AutomationElement flux = Utils.PerformFoldTech (tData + "C15323.dxf", "110001", "");
            Utils.SelectBackGauge ();
            // The script selects the first entry of the current part's SimOp.Gauges with no
            // modifier keys, so a part with no gauges would make it fail.
            Utils.RunScript ("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.FoldTech.SimOp.Gauges[0], Flux.EModifiers.None)");
            AutomationElement navigator = Utils.ExpandBendNavigator ();            
            AutomationElement glob = Utils.WaitForGlob (flux, 5);
            Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Gauges: L1")), "Gauges glob not opened");
            // "Fine position" is clicked only when "Left (Z, X)" is not shown yet, so fields that
            // are already expanded stay as they are.
            if (glob.FindFirstDescendant (a => a.ByName ("Left (Z, X)")) == null)
                glob.FindFirstChild (a => a.ByName ("Fine position")).Click ();
            AutomationElement finePosZX = glob.FindFirstChild (a => a.ByName ("Left (Z, X)"));
            var listGlob = glob.FindAllChildren ().ToList ();            
            // The Z text box is taken as the third child after the "Left (Z, X)" label in child
            // order. A label at index 5 gives index 8; if the label is missing, IndexOf returns -1
            // and index 2 is used instead.
            AutomationElement zPosition = listGlob[listGlob.IndexOf (finePosZX) + 3];
            zPosition.AsTextBox ().Text = "300";            
            // Return follows the text assignment so that 300 is entered into the field before the
            // hover.
            Utils.Type (Utils.KeyShort.RETURN);
            var clickColumn = navigator.FindFirstDescendant (a => a.ByText ("1")).GetClickablePoint ().X;
            Point cell = new Point (clickColumn, navigator.FindFirstDescendant (a => a.ByText ("Gauging")).GetClickablePoint ().Y);
            Utils.MouseMove (cell);
            Assert.IsNotNull (Utils.FindTooltip ("Part collides with ZBW/ZBW carrier during gauging"), "Tool tip not displayed.");
        }

        /// <summary>
        /// Marks bend 1 as post-bent and bend 2 as pre-bent, then checks the fold output against a
        /// stored NC file.
        /// </summary>
        [Test (3000, "C34391: Flux should NOT process bends marked as 'post/pre-bent'", Type = TestType.Full)]
        public void Test_C150584 ()
        {
            AutomationElement flux = Utils.OpenFile (tData + "07.06.geo", false);
            Utils.ConfigureMachine ("112002", "", "");
            string[] option = new string[] { "Post-bent", "Pre-bent" };
            // Each pass pairs bend-line i+1 with option[i]: i=0 gives bend 1 "Post-bent", and i=1
            // gives bend 2 "Pre-bent". Escape closes each panel before the next bend-line is
            // selected.
            for (int i = 0; i < option.Length; i++) {
                Utils.SelectBendline (i + 1);
                AutomationElement glob = Utils.WaitForGlob (flux, 5);
                var options = glob.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox)).AsComboBox ();
                options.Select (option[i]);
                Utils.Type (Utils.KeyShort.ESCAPE);
            }
            // The empty arguments fold the part that is already open, keeping the bend markings
            // and machine set above.
            flux = Utils.PerformFoldTech ("", "", "");
            Utils.CheckFoldCode (tData + @"Test_C150584/C150584.nc");
        }

        [Test (3001, "C40667: Flux crashes when fold tooling is performed for specified part", Type = TestType.Quick)]
        public void Test_C168083 ()
        {
            try {
                // DeveloperMC is turned on for the test body and always turned off again in the
                // finally block.
                Utils.RunScript ("Flux.FX.DeveloperMC = true;");
                Utils.OpenFile (tData + @"Test_C168083/C38212.geo", false);
                // Settings literal with KB40, the TBC pusher, an FGX slack of 0.05 and both ZBW
                // positions set to Backward, passed to the machine configuration.
                string tbcSettings = "(FoldCAMSettings){ UsingKB40:True TBCPusher:True OpDefault:{ FGXSlack:0.05 } ZBWConfig:{ ZbwBLPosition:Backward ZbwBRPosition:Backward } }";
                Utils.ConfigureMachine ("112003", tbcSettings, "");
                Utils.Type ("f");
                Utils.Type (Utils.KeyShort.ESCAPE);
                // Passes only if the process is still running and FluxCrashed(true) reports no
                // crash.
                Assert.True (Utils.IsRunning () && !Utils.FluxCrashed (true));
                Assert.IsNotNull (Utils.ExpandBendNavigator (), "");
            } finally {
                Utils.RunScript ("Flux.FX.DeveloperMC = false;");
                // Deleting the written settings file and reloading machine 112003 keeps the
                // modified settings from reaching later tests.
                File.Delete (fluxDataPath + @"machine/112003/settings.curl");
                Utils.RunScriptWithOutput (@"Flux.FoldMachine.Reload (112003); var result = ""done"";", 5000);
            }
        }

        /// <summary>
        /// Unlike the other tests, this one is static, and it only checks the stored ZBW carrier
        /// lengths for three machines.
        /// </summary>
        [Test (3002, "C29830: Default length of ZBW plate", Type = TestType.Manual)]
        public static void Test_C147905 ()
        {
            // The arrays are parallel by index, so machine 112004 at i=2 expects "660" in its ZBW
            // carrier fields.
            var machine = new string[] { "110005", "112003", "112004" };
            var length = new string[] { "900", "900", "660" };
            var defaultOption = new string[] { "Machine Defaults (TBC-5030 B33)", "Machine Defaults (TBC-7030 B34)", "Machine Defaults (TBC-7020 B37)" };
            for (int i = 0; i < machine.Length; i++) {
                AutomationElement window = Utils.PerformFoldTech ($"{tData}00.01.dxf", machine[i],"");
                window.FindFirstDescendant (a => a.ByName ("settings")).Click ();
                Utils.FindElement (() => window.FindFirstDescendant (a => a.ByName ("B  Machine Defaults"))).Click ();
                var sheafEditor = Utils.FindElement (() => window.FindFirstChild ("SheafEditor"));
                sheafEditor.FindFirstDescendant (a => a.ByName ("Fold Settings"))
                                   .FindFirstChild (a => a.ByName ("ZBW Carriers")).Click ();
                var textBoxes = window.FindAllDescendants (a => a.ByClassName ("TextBox"));
                for (int j = 0; j < textBoxes.Length; j++) {
                    // Text boxes at indices 0, 4 and 6 are skipped. Every other text box found
                    // anywhere in the window must equal the machine's expected length.
                    if (!new[] { 0, 4, 6 }.Contains (j))
                        Assert.AreEqual (textBoxes[j].AsTextBox ().Text, length[i]);
                }                
                // The first child of the SheafEditor is clicked before the loop moves on to the
                // next machine.
                sheafEditor.FindFirstChild ().Click ();
            }
        }

        [Test (3003, "C11153: Blank holder - part collision is indicated", Type = TestType.Normal)]
        public void Test_C77268 ()
        {
            AutomationElement flux = Utils.PerformFoldTech (tData + "Test_C77268/C11153.dxf", "110001", "");
            // The helper takes the column and row by their labels, so no point arithmetic is
            // needed here, unlike the earlier tests.
            Utils.MouseClickAtNavigator ("2", "Blank-holder");
            AutomationElement glob = Utils.WaitForGlob (flux, 5);
            ComboBox combo = glob.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.ComboBox)).AsComboBox ();
            combo.Select ("Core composition");
            // The panel's first child is clicked after the combo change, before the same navigator
            // cell is hovered.
            glob.FindFirstChild ().Click ();
            Utils.MouseMoveAtNavigator ("2", "Blank-holder");
            Assert.IsNotNull (Utils.FindTooltip ("Collision with upper blank-holder"), "Tool tip not displayed.");
        }
        /// <summary>
        /// Passes as long as clicking the Blade cell in the U column leaves no crash reported.
        /// </summary>
        [Test (3004, "C35758: Flux not crashing when clicking on Blade from Unloading stage", Type = TestType.Full)]
        public void Test_C150712 ()
        {
            AutomationElement flux = Utils.PerformFoldTech (tData + "00.01.dxf", "112004", "");
            Utils.MouseClickAtNavigator ("U", "Blade");
            Assert.False (Utils.FluxCrashed ());
        }

        [Test (3005, "C36153: Possibility to activate/deactivate pusher for first referencing with inner gauges", Type = TestType.Full)]
        public void Test_C162419 ()
        {
            try {
                // Pusher settings with BGInstalled true and AlwaysTryRecenter false, passed
                // straight to PerformFoldTech, which is the third argument left empty in the other
                // tests.
                string pusherSettings = "(FoldCAMSettings){ TBCPusher: True ZBWConfig:{ BGInstalled: True AlwaysTryRecenter:False } }";
                AutomationElement flux = Utils.PerformFoldTech (tData + @"Test_C162419/C162419.dxf", "110001", pusherSettings);
                Utils.MouseClickAtNavigator ("1", "Gauging");
                AutomationElement glob = Utils.WaitForGlob (flux, 5);
                // "Gauging" is clicked only when "Use pusher" is not visible yet, and the
                // assertion then checks the panel again.
                if (glob.FindFirstChild (a => a.ByName ("Use pusher")) == null)
                    glob.FindFirstChild (a => a.ByName ("Gauging")).Click ();
                Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Use pusher")), "Use pusher not found");
            } finally {
                // The finally block removes machine 110001's settings file and reloads it even
                // when an assertion above fails.
                File.Delete (fluxDataPath + @"machine/110001/settings.curl");
                Utils.RunScriptWithOutput (@"Flux.FoldMachine.Reload (110001); var result = ""done"";", 5000);
            }
        }
    }
}
