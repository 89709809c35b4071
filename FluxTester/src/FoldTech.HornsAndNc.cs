/*
 * Automated UI tests for fold technology, each a method of the partial FoldTech class marked with
 * a Test attribute. Most tests load a part file through Utils.PerformFoldTech with a machine id.
 * They then drive FlaUI automation elements such as the navigator, globs, combo boxes and text
 * boxes. Results are checked by comparing generated NC or simulation output with stored files
 * under tData, by reading the generated XML with LINQ to XML, or by asserting on elements and
 * tooltips. Tests that pass a settings string wrap their body in try/finally, so cleanup for that
 * same machine id runs even when an assertion throws.
 */
#region Using directives

using System;
using Flit;
using FlaUI.Core.AutomationElements;
using System.IO;
using System.Linq;
using FlaUI.Core.Definitions;
using FlaUI.Core.Conditions;
using FlaUI.Core.WindowsAPI;
using FlaUI.UIA3;
using FlaUI.Core.Capturing;
using System.Xml.Linq;
using FlaUI.Core;
using FlaUI.Core.Input;
using FlaUI.Core.Tools;

#endregion

namespace FluxTester
{
    internal partial class FoldTech
    {
        /// <summary>
        /// Sets the BGXSlack text box in the Gauging glob of navigator row 1 to 0.7, then compares
        /// the generated NC with the stored C120068.nc.
        /// </summary>
        [Test (4004, "Flux should output BG position + 'slack' as the final BG position in the NC", Type = TestType.Automated)]
        public void Test_C120068 ()
        {
            AutomationElement w = Utils.PerformFoldTech (tData + "00.01.dxf", "110002");
            AutomationElement n = Utils.FindElement (() => w.FindFirstChild ("Navigator"), 0.2, 5);

            Utils.MouseClickAtNavigator ("1", "Gauging");

            AutomationElement g = Utils.WaitForGlob (null, 5);
            // Clicks Gauging only when no child shows the text Slack, so the click happens only
            // while that section's content is absent and BGXSlack can then be found below.
            if (g.FindFirstChild (a => a.ByText ("Slack")) == null) g.FindFirstChild (a => a.ByName ("Gauging")).Click ();

            // The value is written as text, so "0.7" is entered exactly as typed into the field.
            g.FindFirstDescendant (a => a.ByAutomationId ("BGXSlack")).AsTextBox ().Text = "0.7";

            Utils.CloseGlob (g);
            Utils.CheckFoldCode (tData + "Test_C120068/C120068.nc");
        }


        /// <summary>
        /// Marks bend 1 as Pre-bent once, then builds NC for two machines in turn and compares each
        /// against its own stored file.
        /// </summary>
        [Test (4005, "C21169: Flux should output the full extent of the part into the machine as FZ1 par 1", Type = TestType.Automated)]
        public void Test_C120075 ()
        {
            // The two arrays are parallel: entry i of configurations is paired with folder nc[i].
            // The loop is bounded by configurations.Length, so nc needs at least as many entries.
            string[] configurations = new string[] { "110002", "112003" };
            string[] nc = new string[] { "TBC-5030 B27-V2", "TBC-7030 B34" };

            AutomationElement w = Utils.OpenFile (tData + "C120075.dxf", false);
            Utils.SelectBendline (1);

            AutomationElement g = Utils.WaitForGlob (w);
            ComboBox c = g.FindFirstDescendant (a => a.ByAutomationId ("BendProcess")).AsComboBox ();
            // If no item has the text Pre-bent, FirstOrDefault yields null and the Select call
            // throws, which ends the test before any NC is generated.
            c.Items.FirstOrDefault (i => i.Text == "Pre-bent").Select ();
            // Collapses the drop-down after selecting, before the glob is closed.
            c.Collapse ();
            Utils.CloseGlob (g);

            // For i = 0 this configures 110002 and compares against tData + "Test_C120075\TBC-5030
            // B27-V2\C120075.nc"; for i = 1 it uses 112003 with the TBC-7030 B34 folder.
            for (int i = 0; i < configurations.Length; ++i) {

                Utils.ConfigureMachine (configurations[i]);
                Utils.PerformFoldTech ();
                Utils.CheckFoldCode (tData + "Test_C120075\\" + nc[i] + "\\C120075.nc");
                // Runs after every comparison, so each machine's pass starts with a flushed temp
                // path.
                Utils.FlushTempPath ();
            }
        }


        [Test (4006, "C36319: Use of Slack parameter during NOTCH type gauging", Type = TestType.Automated)]
        public void Test_C151802 ()
        {
            try {
                // The settings text requests Notch gauging with FGXSlack 0.56 on machine 112002;
                // the NC is then compared with the stored C151802.nc.
                AutomationElement w = Utils.PerformFoldTech (tData + "00.07.dxf", "112002", @"(FluxSettings){
   Bend:{ ACBSystems:[ Laser Wireless Classic ] }
   Fold:{
      OpDefault:{ FGXSlack:0.56  FoldFGStrategy:Notch }
      ZBWConfig:{ AlwaysTryRecenter:False  ZbwBLPosition:Forward  ZbwBRPosition:Forward }
      MCConfig:{
         FCFrame:CF-002  FUpperBlade:OBW-90-V2  FLowerBlade:UBW-90-V2  FGrippers:[
         LongTBF MagnetTF MagnetBF Horizontal Vertical ] } } }");

                Utils.CheckFoldCode (tData + "Test_C151802/C151802.nc");

            } finally { // Revert changes to original state
                // Runs in finally, so the settings file for the same machine id given above is
                // removed and the reload script runs even if the NC comparison throws.
                File.Delete (fluxDataPath + "machine/112002/settings.curl");
                Utils.RunScriptWithOutput ("Flux.FoldMachine.Reload (112002); var result = \"done\";");
            }
        }


        [Test (4007, "Flux should output FZ9 when ZBW blades are used", Type = TestType.Automated)]
        public void Test_C122058 ()
        {
            AutomationElement w = Utils.PerformFoldTech (tData + "00.26.dxf", "110005");
            Utils.CheckFoldCode (tData + "Test_C122058/C122058.nc");
        }


        /// <summary>
        /// Opens the Blank-holder glob of row 1 on machine 110005, moves to its next page, and
        /// asserts that a checkbox named Hem with ENW300 exists before checking NC and simulation
        /// output.
        /// </summary>
        [Test (4008, "C10234: 'Hem with ENW300' option should be displayed in BH glob when a negative hem is performed", Type = TestType.Automated)]
        public void Test_C150582 ()
        {
            try {
                AutomationElement w = Utils.PerformFoldTech (tData + "Test_C150583/C150583.dxf", "110005", @"(FluxSettings){
   Bend: { ACBSystems: [Laser Wireless Classic] }
   Fold:{
      TBCPusher:True OpDefault:{ FGXSlack: 0.05 }
      ZBWConfig:{ AlwaysTryRecenter: False ZbwBLPosition:Backward ZbwBRPosition:Backward }
      MCConfig:{
         FCFrame:CF-B33  FLowerSupports:[ LSUP-000 LSUP-001 LSUP-002 ]
         FUpperBlade:OBW-B33  FLowerBlade:UBW-B33  FENWTools:[ ENW110-50 ENW110-40 ENW110-30 ENW200 ENW120 ENW300 ]
         FGrippers:[ LongTBF MagnetTF MagnetBF Horizontal Vertical ] } } }");

                AutomationElement n = Utils.FindElement (() => w.FindFirstChild ("Navigator"), 0.2, 5);

                Utils.MouseClickAtNavigator ("1", "Blank-holder");

                AutomationElement g = Utils.WaitForGlob (null, 5);
                g.FindFirstChild (a => a.ByName ("Next")).Click ();

                // Advanced is clicked only when the option is not already a direct child. The
                // lookup below searches all descendants and needs both conditions, CheckBox
                // control type and that name.
                if (g.FindFirstChild (a => a.ByName ("Hem with ENW300")) == null)
                    g.FindFirstChild (a => a.ByText ("Advanced")).Click ();

                CheckBox e = g.FindFirstDescendant (a => a.ByControlType (ControlType.CheckBox).And (a.ByName ("Hem with ENW300"))).AsCheckBox ();
                Assert.IsNotNull (e, "Hem with ENW 300 option not displayed");

                // NC and simulation files are compared only after the checkbox assertion has
                // passed.
                Utils.CheckFoldCode (tData + "Test_C150582/C150582.nc");
                Utils.CheckFoldSim (tData + "Test_C150582/C150582.sim");

            } finally { // Revert changes to original state
                File.Delete (fluxDataPath + "machine/110005/settings.curl");
                Utils.RunScriptWithOutput ("Flux.FoldMachine.Reload (110005); var result = \"done\";");
            }
        }


        [Test (4009, "C34929: ACB Laser - Number of pieces for ACB Laser quality check", Type = TestType.Automated)]
        public void Test_C150614 ()
        {
            // Reset the fold configuration on completion of this test
            try {
                // ACBCheckFrequency is set to 998 here; the same number is expected in the XML
                // below.
                Utils.PerformFoldTech (tData + "00.01.dxf", "110002", @"(FluxSettings){
   Bend:{ ACBSystems:[ Laser Wireless Classic ] }
   Fold:{
      ZBWConfig:{ ACBCheckFrequency:998  BGInstalled:True  AlwaysTryRecenter:False }
      MCConfig:{
         FCFrame:CF-002  FUpperBlade:OBW-90-V2  FLowerBlade:UBW-90-V2 } } }");

                Utils.GenerateXML ();
                // The XML file name follows the input part name, 00.01.dxf giving 00.01.xml.
                XElement x = XElement.Load (fluxDataPath + "/Output/Code/00.01.xml");

                // Element returns null when NumeroPezziControlloQualitaAcbLaser is missing, so
                // reading Value would then throw before the assertion.
                string v = x.Element ("NumeroPezziControlloQualitaAcbLaser").Value;
                // object.Equals compares the strings exactly, so "998" with surrounding whitespace
                // would fail.
                Assert.True (object.Equals (v, "998"), "ACB value is 998");

            } finally { // Revert changes to original state
                File.Delete (fluxDataPath + "machine/110002/settings.curl");
                Utils.RunScriptWithOutput ("Flux.FoldMachine.Reload (110002); var result = \"done\";");
            }
        }


        [Test (4010, "C35581: Flux crashes when fold NC is generated for specified part", Type = TestType.Automated)]
        public void Test_C157666 ()
        {
            // Reset the fold configuration on completion of this test
            try {
                AutomationElement w = Utils.PerformFoldTech (tData + "C157666.dxf", "112003", @"(FluxSettings){
   Bend:{ ACBSystems:[ Laser Wireless Classic ] }
   Fold:{
      TBCPusher:True  HasFoldRobot:True  OpDefault:{ FGXSlack:0.05  PreferCenteringOnLSide:False }
      ZBWConfig:{ AlwaysTryRecenter:False  ZbwBLPosition:Backward  ZbwBRPosition:Backward }
      MCConfig:{
         FCFrame:CF-B33  FUpperBlade:OBW-B33  FLowerBlade:UBW-B33  FGrippers:[
         LongTBF MagnetTF MagnetBF Horizontal Vertical ] } } }");

                Utils.GenerateXML ();
                // The crash check runs only after XML generation, the step this test exercises
                // with the given settings on machine 112003.
                Assert.False (Utils.FluxCrashed (), "Utils.FluxCrashed ()");

            } finally { // Revert changes to original state
                File.Delete (fluxDataPath + "machine/112003/settings.curl");
                Utils.RunScriptWithOutput ("Flux.FoldMachine.Reload (112003); var result = \"done\";");
            }
        }


        [Test (3025, "C10599: 'Extend Hem' option should be displayed in BH panel when heel hemming is performed.", Type = TestType.Automated)]
        public void Test_C84364 ()
        {
            AutomationElement w = Utils.PerformFoldTech (tData + "Test_C84364/C84364.dxf", "110002");
            AutomationElement n = Utils.ExpandBendNavigator ();

            Utils.MouseClickAtNavigator ("4", "Blank-holder");

            AutomationElement g = Utils.WaitForGlob (w);
            // Expands Advanced only when Extended Hem is not yet a direct child; the lookup is
            // then repeated and asserted.
            if (g.FindFirstChild (a => a.ByName ("Extended Hem")) == null)
                g.FindFirstChild (a => a.ByName ("Advanced")).Click ();

            AutomationElement h = g.FindFirstChild (a => a.ByName ("Extended Hem"));
            Assert.IsNotNull (h, "Extended Hem not found");

            // Clicks the option before comparing the simulation, so the stored C84364.sim reflects
            // the extended hem.
            h.Click ();
            Utils.CheckFoldSim (tData + "Test_C84364/C84364.sim");
        }


        [Test (3026, "C35758: Flux crashes when selecting Blade in unloading stage", Type = TestType.Automated)]
        public void Test_C162333 ()
        {
            AutomationElement w = Utils.PerformFoldTech (tData + "00.01.dxf", "112004");
            AutomationElement n = Utils.ExpandBendNavigator ();

            n.FindFirstDescendant (a => a.ByName ("U")).Click ();

            // i = 0 passes true and i = 1 passes false to SelectFoldBlade. After each selection
            // the application must still be running and must not have crashed.
            for (int i = 0; i < 2; ++i) {
                Utils.SelectFoldBlade (i == 0);
                Assert.True (Utils.IsRunning () && !Utils.FluxCrashed (), "Utils.IsRunning () && !Utils.FluxCrashed ()");
            }
        }


        [Test (3027, "Advanced horn tool settings in BH panel", Type = TestType.Automated)]
        public void Test_C68968 ()
        {
            AutomationElement w = Utils.PerformFoldTech (tData + "00.01.dxf", "112004");
            AutomationElement n = Utils.ExpandBendNavigator ();

            n.FindFirstDescendant (a => a.ByName ("1")).Click ();

            // Open BH config
            Utils.MouseClickAtNavigator ("1", "Blank-holder");

            AutomationElement g = Utils.WaitForGlob (w);
            // The check for expansion uses the name Horn Retract, while the assertions in the
            // related tests look up the automation ids Horns and RetractHorns.
            if (g.FindFirstChild (a => a.ByName ("Horn Retract")) == null)
                g.FindFirstChild (a => a.ByName ("Advanced")).Click ();

            string[] options = { "Left", "Right", "Both" };
            for (int i = 0; i < options.Length; ++i) {

                // Each pass selects one option in the same glob and compares with its own file,
                // for example "Both" with tData + "Test_C68968/Both.nc".
                g.FindFirstDescendant (a => a.ByAutomationId ("Horns")).AsComboBox ().Select (options[i]);
                Utils.CheckFoldCode (tData + "Test_C68968/" + options[i] + ".nc");
            }
        }


        [Test (3028, "Horn tools combo box should not be displayed for a bend when ENW tools are used.", Type = TestType.Automated)]
        public void Test_C68963 ()
        {
            AutomationElement w = Utils.PerformFoldTech (tData + "00.14.dxf", "112004");
            AutomationElement n = Utils.ExpandBendNavigator ();

            n.FindFirstDescendant (a => a.ByName ("4")).Click ();

            // Open BH config
            Utils.MouseClickAtNavigator ("4", "Blank-holder");

            AutomationElement g = Utils.WaitForGlob (w);
            // The string overload of FindFirstChild matches on automation id. Both combo boxes
            // must be absent from the glob of bend 4.
            Assert.True (g.FindFirstChild ("Horns") == null && g.FindFirstChild ("RetractHorns") == null,
                "g.FindFirstChild (\"Horns\") == null && g.FindFirstChild (\"RetractHorns\") == null");
        }


        [Test (3029, "Combo boxes to enable horn tools should be displayed in the BH panel", Type = TestType.Automated)]
        public void Test_C68964 ()
        {
            AutomationElement w = Utils.PerformFoldTech (tData + "00.01.dxf", "112004");
            AutomationElement n = Utils.ExpandBendNavigator ();

            n.FindFirstDescendant (a => a.ByName ("1")).Click ();

            // Open BH config
            Utils.MouseClickAtNavigator ("1", "Blank-holder");

            AutomationElement g = Utils.WaitForGlob (w);
            if (g.FindFirstChild (a => a.ByName ("Horn Retract")) == null)
                g.FindFirstChild (a => a.ByName ("Advanced")).Click ();

            Assert.IsNotNull (g.FindFirstChild ("Horns"), "Horn option not found");
            Assert.IsNotNull (g.FindFirstChild ("RetractHorns"), "Horn Retract option not found");
        }


        [Test (3030, "C30930: 'KB40 loader' option should NOT be available in machine settings for B37 machine", Type = TestType.Automated)]
        public void Test_C149329 ()
        {
            AutomationElement w = Utils.PerformFoldTech (tData + "00.01.dxf", "112004");

            w.FindFirstDescendant (a => a.ByName ("settings")).Click ();
            w.FindFirstDescendant (a => a.ByName ("B  Machine Defaults")).Click ();

            // Retry.Find keeps calling the lookup under the given retry settings, because the
            // SheafEditor may not exist right after the Machine Defaults click.
            AutomationElement mDefaults = Retry.Find (() => w.FindFirstChild ("SheafEditor"), Utils.RetrySettings ());
            mDefaults.FindFirstDescendant (a => a.ByClassName ("TextBlock").And (a.ByName ("Fold Settings"))).Click ();
            // Only direct children of the ScrollViewer are checked for the KB40 entry. If the
            // ScrollViewer itself is not found, the chained call throws instead of asserting.
            Assert.True (mDefaults.FindFirstChild (a => a.ByClassName ("ScrollViewer")).FindFirstChild (a => a.ByName ("KB40 loader installed")) == null,
                "mDefaults.FindFirstChild (a => a.ByClassName (\"ScrollViewer\")).FindFirstChild (a => a.ByName (\"KB40 loader installed\")) == null");

            // Escape closes the settings view.
            Utils.Type (Utils.KeyShort.ESCAPE);
        }


        [Test (3031, "C28939: FZ38 'recenter' option should be disabled when horizontal/vertical pliers are in use", Type = TestType.Automated)]
        public void Test_C144635 ()
        {
            AutomationElement w = Utils.PerformFoldTech (tData + "00.04.dxf", "112004");
            string[] grippers = { "Horizontal", "Vertical" };

            // The bound of 2 matches the two entries in grippers, so pass 0 selects Horizontal and
            // pass 1 selects Vertical.
            for (int i = 0; i < 2; ++i) {
                Utils.SelectFoldGripper ();

                AutomationElement g = Utils.WaitForGlob (w);
                Assert.IsNotNull (g.FindFirstChild (a => a.ByName ("Gripper: L1")), "Gripper glob not opened.");

                // Takes the first ComboBox child of the gripper glob, without matching by name or
                // id.
                g.FindFirstChild (a => a.ByControlType (ControlType.ComboBox)).AsComboBox ().Select (grippers[i]);
                Utils.Type (Utils.KeyShort.ESCAPE);

                Utils.MouseClickAtNavigator ("1", "Gauging");
                // The glob is looked up again because the Gauging click opens a different glob, so
                // the earlier reference would not point to it.
                g = Utils.WaitForGlob (w);

                Assert.True (g.FindFirstChild (a => a.ByName ("Recenter (FZ38)")) == null, "g.FindFirstChild (a => a.ByName (\"Recenter (FZ38)\")) == null");
                Utils.Type (Utils.KeyShort.ESCAPE);
            }
        }


        [Test (3032, "C35812: Part-handling error should be reported when part is not held by the rotor", Type = TestType.Automated)]
        public void Test_C162412 ()
        {
            AutomationElement w = Utils.PerformFoldTech (tData + "00.07.dxf", "112004");
            Utils.MouseClickAtNavigator ("1", "Gauging");

            // Place part at risk of being dropped
            AutomationElement g = Utils.WaitForGlob (w);
            // PositionY is looked up by automation id; when it is absent, the element named
            // Handling is clicked so the field can be found.
            if (g.FindFirstChild ("PositionY") == null) g.FindFirstChild (a => a.ByName ("Handling")).Click ();

            // -300 places the part, as the comment above says, where it may not be held. The clamp
            // handling chosen next should then be reported as not holding it.
            g.FindFirstChild ("PositionY").AsTextBox ().Text = "-300";
            Utils.Type (Utils.KeyShort.ESCAPE);

            // Select 'clamp' handling
            Utils.MouseClickAtNavigator ("1", "Gauging");
            g = Utils.WaitForGlob (w);

            if (g.FindFirstChild ("Handling") == null) g.FindFirstChild (a => a.ByName ("Handling")).Click ();
            // Select returns the chosen item, and that item is then clicked.
            g.FindFirstChild ("Handling").AsComboBox ().Select ("Clamp (X2/X4)").Click ();

            Utils.Type (Utils.KeyShort.ESCAPE);

            // The error is read from the tooltip shown when hovering over row L, Part-handling,
            // not from a glob.
            Utils.MouseMoveAtNavigator ("L", "Part-handling");
            Assert.IsNotNull (Utils.FindTooltip ("Rotary clamp not holding part"), "Tool tip not displayed.");
        }


        [Test (3033, "Flux should NOT use oblique centering for parts which extend too far towards the machine frame", Type = TestType.Automated)]
        public void Test_C84522 ()
        {
            Utils.PerformFoldTech (tData + "Test_C84522/C84522.fx", "110002");

            Utils.MouseMoveAtNavigator ("1", "Gauging");
            // Hovering over row 1, Gauging must show this tooltip for the stored .fx part on
            // machine 110002.
            Assert.IsNotNull (Utils.FindTooltip ("Gauge not engaged with part"), "Tool tip not displayed.");
        }


        [Test (3034, "C34250: While tooling flux should respect the priority of the grippers assigned in the inventory", Type = TestType.Automated)]
        public void Test_C200316 ()
        {
            // Expected selected gripper per pass: pass 0 runs with an empty extra settings string
            // and expects Long Vacuum; pass 1 puts MagnetT first in FGrippers and expects Magnet.
            string[] grippers = { "Long Vacuum", "Magnet" };
            string extraSettings = "";

            // Reset the fold configuration on completion of this test
            try {
                for (int i = 0; i < 2; ++i) {
                    // Only the second pass sets the string, so pass 0 runs PerformFoldTech with
                    // "".
                    if (i == 1) extraSettings = @"(FoldCAMSettings){ MCConfig:{ FGrippers:[ MagnetT LongTBF MagnetTF MagnetBF Horizontal Vertical ] } }";
                    AutomationElement w = Utils.PerformFoldTech (tData + "00.01.dxf", "112003", extraSettings);

                    Utils.SelectFoldGripper ();

                    AutomationElement g = Utils.WaitForGlob (w);
                    Assert.IsNotNull (g.FindFirstChild (a => a.ByName ("Gripper: L1")), "Gripper glob not opened.");

                    // Compares the Name of the combo box's SelectedItem, not its text.
                    Assert.AreEqual (g.FindFirstChild ("Gripper").AsComboBox ().SelectedItem.Name, grippers[i]);
                }

            } finally { // Revert changes to original state
                File.Delete (fluxDataPath + "machine/112003/settings.curl");
                Utils.RunScriptWithOutput ("Flux.FoldMachine.Reload (112003); var result = \"done\";");
            }
        }

        [Test (4023, "C36195: Negative (wrong) value of PAR1 of FZ4", Type = TestType.Automated)]
        public void Test_C162413 ()
        {
            Utils.PerformFoldTech (tData + "3062537_03.dxf", "112003");
            Utils.GenerateXML ();
            XElement x = XElement.Load (fluxDataPath + "/Output/Code/3062537_03.xml");

            // Finds every NumeroFz under Lati whose value is "4", takes the Par1 sibling through
            // its parent, and parses it as a double. All returns true when no FZ4 is present, so
            // such a file also passes. A NumeroFz without a Par1 sibling would throw.
            bool allPositive =
            x.Element ("Lati").Descendants ("NumeroFz")
            .Where (a => a.Value == "4")
            .Select (a => a.Parent.Element ("Par1"))
            .All (a => double.Parse (a.Value) > 0);

            Assert.True (allPositive, "FZ4 Par1 is positive");
        }
    }
}
