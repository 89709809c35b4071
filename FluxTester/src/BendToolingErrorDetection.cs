/*
 * Drives the bending workspace through UI Automation to check that bend-tooling error conditions
 * are recorded in an operation's or cell component's state and shown as the matching tooltip in
 * the bend navigator. Most tests load a part file, either planning bends for it or opening a saved
 * diagnostic file, and expand the navigator. Some then change tooling, gauges, grippers, waypoints
 * or machine options through popup panels or scripts. Most read a state back as text through a
 * script and then hover a navigator cell, found by index or by crossing a bend column with a row
 * label, to find the tooltip. Tests share the single current part, and some scope a temporary
 * machine in a using block or close the part in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ComboBox = FlaUI.Core.AutomationElements.ComboBox;

using Flit;
using Microsoft.CSharp;

using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Definitions;
using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using FlaUI.Core.Tools;
using FlaUI.UIA3;

namespace FluxTester {
    /// <summary>
    /// Groups the bend-tooling error tests under one fixture; each method below carries a numeric
    /// id and a title in its Test attribute, and the title usually names the error state or tooltip
    /// it checks.
    /// </summary>
    [TestFixture (3, "Bend Tooling Error Detection", Module = "Bend Tech")]
    class BendToolingErrorDetection {
        /// <summary>
        /// Path settings are copied from Utils when the type is initialised; tests use these copies
        /// and direct Utils.tData reads interchangeably, which give the same string as long as
        /// Utils does not reassign it afterwards.
        /// </summary>
        static string tempPath = Utils.tempPath;
        static string tData = Utils.tData;
        static string fluxPath = Utils.fluxPath;
        static string fluxDataPath = Utils.fluxDataPath;
        static string resources = Utils.resources;

        /// <summary>
        /// No per-test cleanup runs here, so tests that must close their part do it themselves,
        /// either at the end or in a finally block.
        /// </summary>
        [TestCleanUp]
        void cleanUp () {
        }

        [FixtureCleanUp]
        void tearDown () {
        }

        /// <summary>
        /// Runs once before the fixture's tests: empties the temp folder, where later steps write
        /// temp.txt and test.png for comparison, and then calls ResetFluxData so every test starts
        /// from the same data.
        /// </summary>
        [FixtureInitialize]
        void PreSetup () {
            Utils.FlushTempPath ();
            Utils.ResetFluxData ();
        }

        [Test (52, "PunchDieCrash", Type = TestType.DevOnly)]
        public void Test_C65080 () {
            // Plans bending for the drawing on the machine named by the second argument; the same
            // machine string also names the folder from which the overbend test deletes
            // settings.curl.
            var scene = Utils.PerformBendTech (Utils.tData + "zbend.dxf", "120057");
            var nav = Utils.ExpandBendNavigator ();
            Assert.IsNotNull (nav, "Navigator not found.");
            // Selecting the first mount of op 0 whose text contains OWZ opens that mount's popup
            // panel, and WaitForGlob then returns the panel so the Flip Tool button can be found
            // in it.
            Utils.RunScript (@"Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First(a=>a.ToString().Contains(""OWZ"")), Flux.EModifiers.None);");
            var glob = Utils.WaitForGlob ().FindFirstDescendant (a => a.ByName ("Flip Tool"));
            glob.Click ();
            // Escape closes the panel after the flip, so the navigator cells are uncovered for the
            // hover that follows.
            Utils.Type (Utils.KeyShort.ESCAPE);
            // The navigator holds several ScrollViewer panes, and the third one, index 2, holds
            // the per-bend cells. The index is positional, so any pane added ahead of it would
            // shift every lookup in this class.
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            // ElementAt(1) takes the second cell of the pane, and the pointer rests on it for two
            // seconds so the hover tooltip has time to open before it is searched for.
            var bend2 = bends.FindAllChildren ().ElementAt (1);
            Mouse.MoveTo (bend2.GetClickablePoint ());
            Thread.Sleep (2000);
            Assert.IsNotNull (Utils.FindTooltip ("Punch collides with die"), "Tool tip not displayed.");
            // Op 2's state is passed out through the Windows clipboard instead of
            // RunScriptWithOutput. The half-second pause gives the script time to set the text
            // before Clipboard.GetText reads it.
            Utils.RunScript (@"System.Windows.Forms.Clipboard.SetText(Flux.PartEditor.Current.Part.BendTech.Ops[2].State.ToString());");
            Thread.Sleep (500);
            Assert.True (Clipboard.GetText ().Contains ("PunchDieCrash"));
        }
        [Test (58, "RamPartCrash", Type = TestType.DevOnly)]
        public void Test_C65081 () {
            var scene = Utils.PerformBendTech (Utils.tData + "c65081.geo", "120057");
            var nav = Utils.ExpandBendNavigator ();
            // Cell 7 of the bends pane is hovered while op 1's state is checked; the cell index
            // and the op index are not the same number, so both must be updated together if the
            // part file changes.
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            var bend2 = bends.FindChildAt (7);
            // The snippet assigns the string form of op 1's State to result, and
            // RunScriptWithOutput returns that text; Contains lets the check pass when other flags
            // appear alongside RamCrash.
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[1].State.ToString();");
            Assert.True (t.Contains ("RamCrash"));
            Mouse.MoveTo (bend2.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("Part collides with press beam"), "Tool tip not displayed.");
        }

        [Test (59, "BedPartCrash", Type = TestType.DevOnly)]
        public void Test_C65082 () {
            var scene = Utils.PerformBendTech (Utils.tData + "c65082.fx");
            var nav = Utils.ExpandBendNavigator ();
            // Moves the pointer onto the navigator before its panes are searched, so the pointer
            // starts away from the bend cell that is hovered later.
            Mouse.MoveTo (nav.GetClickablePoint ());
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            var bend2 = bends.FindChildAt (7);
            // Same pattern as the ram-crash test: cell 7 is paired with op 1, and the expected
            // state name FloorCrash is matched as a substring of the returned text.
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[1].State.ToString();");
            Assert.True (t.Contains ("FloorCrash"));
            Mouse.MoveTo (bend2.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("Part collides with floor"), "Tool tip not displayed.");
        }

        [Test (60, "BGPartCrash", Type = TestType.DevOnly)]
        public void Test_C65083 () {
            // Opens the saved file directly, without planning, so the op order and gauge setup
            // stored in the file are what the test edits.
            var scene = Utils.OpenFile (Utils.tData + "c65081.fx");
            // Sets a fixed left-side view with the two angle arguments before the navigator is
            // expanded.
            Utils.ChangeSceneView (Utils.View.Left, -60, 45);
            var nav = Utils.ExpandBendNavigator ();
            // The element named 3 is bend 3's column header and Gauges is a row label. Combining
            // the header's X with the row's Y gives the screen point of bend 3's gauge cell.
            var gaugeStop = nav.FindFirstDescendant (a => a.ByName ("3")); var gaugeBar = nav.FindFirstDescendant (a => a.ByName ("Gauges"));
            gaugeStop.Click ();
            // Clicks at that crossing point, which opens the gauge popup panel fetched by
            // WaitForGlob below.
            Utils.MouseClick (new System.Drawing.Point (gaugeStop.GetClickablePoint ().X, gaugeBar.GetClickablePoint ().Y));
            var glob = Utils.WaitForGlob ();
            // The third edit box in the panel receives 32, and Return commits the value before the
            // panel is closed.
            glob.FindAllChildren (a => a.ByClassName ("TextBox").And (a.ByControlType (ControlType.Edit))).ElementAt (2).AsTextBox ().Text = "32";
            Utils.Type (Utils.KeyShort.RETURN);
            Utils.CloseGlob (glob);
            // After the gauge change, op 1's state must contain BGCrash; the tooltip is then
            // sought on column 2 of the same Gauges row.
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[1].State.ToString();");
            Assert.True (t.Contains ("BGCrash"));
            Utils.MouseMove (new System.Drawing.Point (nav.FindFirstDescendant (a => a.ByName ("2")).GetClickablePoint ().X, gaugeBar.GetClickablePoint ().Y));
            Assert.IsNotNull (Utils.FindTooltip ("Back-gauge collides during step-change"), "Tool tip not displayed.");
        }


        [Test (61, "BGMissing error", Type = TestType.DevOnly)]
        public void Test_C65084 () {
            var scene = Utils.PerformBendTech (Utils.tData + "c65084.fx");
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            // Cell 10 is the one clicked; its clickable point is stored before the click so the
            // same screen position can be hovered later, even if Flip Part redraws the pane.
            AutomationElement bend1 = bends.FindChildAt (10);
            var p = bend1.GetClickablePoint ();
            bend1.Click ();
            // Moves the pointer to the screen origin, off the cell just clicked, before the panel
            // is awaited and Flip Part is pressed.
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            var glob = Utils.WaitForGlob (scene);
            glob.FindFirstDescendant (a => a.ByName ("Flip Part")).Click ();
            Thread.Sleep (500);
            // Half a second after the flip, op 0's state must contain BGMissing, and the stored
            // point is then hovered for the No back-gauges tooltip.
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].State.ToString();");
            Assert.True (t.Contains ("BGMissing"));
            Mouse.MoveTo (p);
            Assert.IsNotNull (Utils.FindTooltip ("No back-gauges"), "Tool tip not displayed.");
        }

        [Test (62, "BGDieCrash", Skip = true)]
        public void Test_C65085 () {
            var scene = Utils.PerformBendTech (Utils.tData + "00.01.dxf");
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            AutomationElement bend1 = bends.FindChildAt (4);
            bend1.Click ();
            Thread.Sleep (400);
            // The panel is taken as the first child of the navigator's parent instead of through
            // WaitForGlob. The 400 ms pause above gives it time to appear after the click on cell
            // 4.
            var glob = nav.Parent.FindFirstChild ();
            // The second edit box gets 14; Tab commits the field and Escape closes the panel.
            glob.FindAllChildren (a => a.ByClassName ("TextBox").And (a.ByControlType (ControlType.Edit))).ElementAt (1).AsTextBox ().Text = "14";
            Utils.Type (Utils.KeyShort.TAB);
            Utils.Type (Utils.KeyShort.ESCAPE);
            bends.Capture ();
            // The cell is looked up again after the edit, this time at index 2, and that cell is
            // hovered for the back-gauge and die tooltip.
            bend1 = bends.FindChildAt (2);
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].State.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t.Contains ("BGDieCrash"));
            Mouse.MoveTo (bend1.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("Back-gauge collides with die"), "Tool tip not displayed.");
        }

        [Test (63, "BGPunchCrash", Type = TestType.DevOnly)]
        public void Test_C65086 () {
            var scene = Utils.OpenFile (Utils.tData + "C65086.fx");
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            // Clicking cell 2 opens the panel whose second combo box chooses the gauge stop;
            // switching it to Stop 1 is the change that should produce BGPunchCrash on op 0.
            var bend1 = bends.FindChildAt (2);
            bend1.Click ();
            var glob = Utils.WaitForGlob (scene);
            var selectElement = glob.FindAllChildren (a => a.ByControlType (ControlType.ComboBox));
            ComboBox comboBox = selectElement[1].AsComboBox ();
            comboBox.Select ("Stop 1");
            comboBox.Collapse ();
            Utils.CloseGlob (glob);
            // Cell 0 is looked up only after the panel has closed, so its point reflects the
            // layout after the stop change.
            var p = bends.FindChildAt (0);
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].State.ToString();");
            // Moves the pointer to the screen origin before the state check, so the later move
            // onto cell 0 starts a new hover rather than continuing an old one.
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t.Contains ("BGPunchCrash"));
            Utils.MouseMove (p.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("Back-gauge collides with punch"), "Tool tip not displayed.");
        }

        [Test (64, "DieSpanErr", Type = TestType.DevOnly)]
        public void Test_C65088 () {
            var scene = Utils.PerformBendTech (Utils.tData + "00.01.dxf");
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            AutomationElement bend1 = bends.FindChildAt (2);
            bend1.Click ();
            Thread.Sleep (500);
            // WaitForGlob is given the navigator's parent, the element other tests pass as scene.
            // FindAllDescendants reaches edit boxes nested below the panel's direct children, and
            // the first one gets 100.
            var scenee = nav.Parent;
            var glob = Utils.WaitForGlob (scenee);
            glob.FindAllDescendants (a => a.ByClassName ("TextBox").And (a.ByControlType (ControlType.Edit))).ElementAt (0).AsTextBox ().Text = "100";
            Utils.Type (Utils.KeyShort.TAB);
            Utils.Type (Utils.KeyShort.ESCAPE);
            bends.Capture ();
            // Cell 2 is looked up again after Escape closes the panel, and op 0's state must
            // contain DieSpan once the edit has been applied.
            bend1 = bends.FindChildAt (2);
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].State.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t.Contains ("DieSpan"));
            Utils.MouseMove (bend1.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("Die span too short"), "Tool tip not displayed.");
        }

        [Test (65, "PunchSpanErr", Type = TestType.DevOnly)]
        public void Test_C65098 () {
            var scene = Utils.PerformBendTech (Utils.tData + "00.01.dxf");
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            // Same steps as the die-span test, but on the first cell and with the state read from
            // op 1, which must contain PunchSpan.
            AutomationElement bend1 = bends.FindChildAt (0);
            bend1.Click ();
            Thread.Sleep (500);
            var scenee = nav.Parent;
            var glob = Utils.WaitForGlob (scenee);
            glob.FindAllDescendants (a => a.ByClassName ("TextBox").And (a.ByControlType (ControlType.Edit))).ElementAt (0).AsTextBox ().Text = "100";
            Utils.Type (Utils.KeyShort.TAB);
            Utils.Type (Utils.KeyShort.ESCAPE);
            bends.Capture ();
            bend1 = bends.FindChildAt (0);
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[1].State.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t.Contains ("PunchSpan"));
            Mouse.MoveTo (bend1.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("Punch span too short"), "Tool tip not displayed.");
        }

        [Test (66, "PunchPartCollision (Overbend)", Type = TestType.DevOnly)]
        public void Test_C122298 () {
            var scene = Utils.OpenFile (Utils.tData + "11407959.fxdiag");
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            // Cell 12 is paired with op 12 here, so for this file the cell index and the op index
            // happen to match.
            bends.Capture ();
            var bend13 = bends.FindChildAt (12);
            // The saved diagnostic file already holds the overbend situation, so no edit is made;
            // the state is read and cell 12 is hovered directly.
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[12].State.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t.Contains ("PunchCrash"));
            Mouse.MoveTo (bend13.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("Punch collides with part (at overbend)"), "Tool tip not displayed.");
        }

        [Test (68, "PartBeamCollision (Overbend)", Type = TestType.BeakOnly)]
        public void Test_C122303 () {
            var scene = Utils.OpenFile (Utils.tData + @"bendtooling/12385.fxdiag");
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            bends.Capture ();
            // Cell 7 is paired with op 1 as in the ram-crash test, but the expected tooltip
            // carries the at overbend suffix.
            var bend2 = bends.FindChildAt (7);
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[1].State.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t.Contains ("RamCrash"));
            Mouse.MoveTo (bend2.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("Part collides with press beam (at overbend)"), "Tool tip not displayed.");
            // Closes the part, passing true, after both checks, so the next test does not inherit
            // it.
            Utils.ClosePart (true);
        }

        [Test (69, "Overbending collision", Type = TestType.DevOnly)]
        public void Test_C81910 () {
            // Writes a machine configuration for the same machine string used in planning. The ini
            // text sets each option the scenario depends on, including ACBLaser = 0, before the
            // geometry is planned.
            Utils.ConfigureMachine ("120057", "", @"[Data]
Version = 2
Name = 5130 6A B23
BendGuard = 1
ACBClassic = 1
ACBWireless = 1
FastPressSpeed = 0
IAxis = 2
ACBLaser = 0");

            var scene = Utils.PerformBendTech (Utils.tData + @"bendtooling/440967_1_A.geo");
            // A fixed right-side view followed by zoom-to-extents keeps the rendered scene close
            // enough to the stored reference image for the bitmap comparison.
            Utils.ChangeSceneView (Utils.View.Right, -60, 45);
            Utils.ZoomExtents ();
            var nav = Utils.ExpandBendNavigator ();
            // Column header 7 and the Part row label give the X and Y of bend 7's part cell; the
            // state of op 6 is the one checked for OverbendCrash.
            var stopA = nav.FindFirstDescendant (a => a.ByText ("7"));
            var content = nav.FindFirstDescendant (a => a.ByText ("Part"));
            var X = stopA.GetClickablePoint ().X;
            var Y = content.GetClickablePoint ().Y;
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[6].State.ToString();");
            Assert.True (t.Contains ("OverbendCrash"));
            Utils.MouseMove (new System.Drawing.Point (X, Y));
            Assert.IsNotNull (Utils.FindTooltip ("Flanges collide during overbend"), "Tool tip not displayed.");
            // Clicking the same cell selects that bend before the scene is zoomed and rendered to
            // test.png in the temp folder.
            Utils.MouseClick (new System.Drawing.Point (X, Y));
            Utils.ZoomScene (0, 0, 0, 1);
            Utils.RenderSceneToFile (tempPath + "test.png");
            // The machine's settings.curl is deleted before the bitmap assertion, so the file is
            // removed even when the image comparison then fails.
            File.Delete (fluxDataPath + @"machine\120057\settings.curl");
            // Compares the render with the reference image; the third argument is passed as given
            // to AreBitmapsEqual.
            Assert.AreBitmapsEqual (tData + @"bendtooling/Test_C81910/OverbendingCollision.png", tempPath + "test.png", 98);
        }

        [Test (70, "Punch part collision during part lower stage should be reported", Type = TestType.Manual)]
        public void Test_C149206 () {
            var scene = Utils.PerformBendTech (Utils.tData + @"swivel.geo", "121100");
            var nav = Utils.ExpandBendNavigator ();
            // Double-clicking bend 4's header opens its panel; the Robot Strategy section is then
            // clicked and the panel fetched again, because its content changes.
            var bend4 = nav.FindFirstDescendant (a => a.ByName ("4"));
            bend4.DoubleClick (); var glob = Utils.WaitForGlob (scene);
            var ss = glob.FindFirstChild (a => a.ByName ("• Robot Strategy"));
            ss.Click (); glob = Utils.WaitForGlob (scene);
            var selectElement = glob.FindAllChildren (a => a.ByControlType (ControlType.ComboBox));
            // The third combo box in the expanded panel is set to Slide back, and Escape closes
            // the panel; op 3 must then report PunchCrash.
            ComboBox comboBox = selectElement[2].AsComboBox ();
            comboBox.Select ("Slide back");
            comboBox.Collapse (); Utils.Type (Utils.KeyShort.ESCAPE);
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[3].State.ToString();");
            Assert.True (t.Contains ("PunchCrash"));
        }

        [Test (234, "Punch part collision during part extraction should be reported", Type = TestType.Manual)]
        public void Test_C148116 () {
            var scene = Utils.PerformBendTech (Utils.tData + @"bendtooling\c25503.geo", "121100");
            var nav = Utils.ExpandBendNavigator ();
            // The snippet reads op 7's state and also sets SimOp to op 7. The returned text must
            // be exactly OK before any change is made.
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[7].State.ToString(); Flux.PartEditor.Current.Part.BendTech.SimOp = Flux.PartEditor.Current.Part.BendTech.Ops[7];");
            Assert.True ("OK" == t);
            // Selecting op 7 by script opens its panel, and the Robot Strategy section is expanded
            // as in the previous test.
            Utils.RunScript (@"Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[7], Flux.EModifiers.None);");
            var glob = Utils.WaitForGlob (scene); var ss = glob.FindFirstChild (a => a.ByName ("• Robot Strategy"));
            ss.Click (); glob = Utils.WaitForGlob (scene);
            var selectElement = glob.FindAllChildren (a => a.ByControlType (ControlType.ComboBox));
            ComboBox comboBox = selectElement[2].AsComboBox ();
            // Before the change, the third combo box must show Unhook and an Up with Ram element
            // must be present, so the starting strategy is confirmed.
            Assert.AreEqual (comboBox.SelectedItem.Name, "Unhook");
            var up = glob.FindFirstChild (a => a.ByName ("Up with Ram"));
            Assert.IsNotNull (up, "Up wit Ram not found");
            // Choosing No extraction and closing the panel should turn op 7's state into exactly
            // PunchCrash, compared with == rather than Contains.
            comboBox.Select ("No extraction");
            comboBox.Collapse (); Utils.CloseGlob (glob);
            t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[7].State.ToString();");
            Assert.True ("PunchCrash" == t);
        }

        [Test (71, "BGSingle", Type = TestType.DevOnly)]
        public void Test_C65093 () {
            var scene = Utils.PerformBendTech (Utils.tData + "00.01.dxf");
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            AutomationElement bend = bends.FindChildAt (4);
            // The point of cell 4 is stored before the click, so the same position is hovered
            // after the panel edits.
            var p = bend.GetClickablePoint ();
            bend.Click (); var glob = Utils.WaitForGlob (scene);
            // The first edit box is set to 0 and Tab commits it; the panel's first child element
            // is then clicked, after which op 0 must report BGSingle.
            glob.FindAllChildren (a => a.ByClassName ("TextBox").And (a.ByControlType (ControlType.Edit))).ElementAt (0).AsTextBox ().Text = "0";
            Utils.Type (Utils.KeyShort.TAB); var popUp = glob.FindFirstChild (); popUp.Click ();
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].State.ToString();");
            Assert.True (t.Contains ("BGSingle"));
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Mouse.MoveTo (p);
            Assert.IsNotNull (Utils.FindTooltip ("Single back-gauge used"), "Tool tip not displayed.");
        }

        [Test (72, "PartDieCrash", Type = TestType.DevOnly)]
        public void Test_C65094 () {
            var scene = Utils.PerformBendTech (Utils.tData + "00.20.dxf");
            var nav = Utils.ExpandBendNavigator ();
            // Bend 1 is found by its header name instead of a pane index, and its panel gets 1000
            // in the first edit box.
            var bend1 = nav.FindFirstDescendant (a => a.ByName ("1"));
            bend1.Click (); Thread.Sleep (400);
            var glob = Utils.WaitForGlob (scene);
            glob.FindAllChildren (a => a.ByClassName ("TextBox").And (a.ByControlType (ControlType.Edit))).ElementAt (0).AsTextBox ().Text = "1000";

            // Tab commits the value and Escape closes the panel; cell 2 of the bends pane is then
            // hovered while op 0's state must contain DieCrash.
            Utils.Type (Utils.KeyShort.TAB); Utils.Type (Utils.KeyShort.ESCAPE);
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            var bend2 = bends.FindChildAt (2);
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].State.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t.Contains ("DieCrash"));
            Mouse.MoveTo (bend2.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("Die collides with part"), "Tool tip not displayed.");
        }

        [Test (73, "FlangeTooNarrow", Type = TestType.DevOnly)]
        public void Test_C65095 () {
            var scene = Utils.PerformBendTech (Utils.tData + "01.06.geo");
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            // Cell 13 is paired with op 4 for this part; neither is edited, so the check depends
            // only on the planned result for 01.06.geo.
            AutomationElement bend4 = bends.FindChildAt (13);
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[4].State.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t.Contains ("FlangeTooNarrow"));
            Mouse.MoveTo (bend4.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("Flange too narrow"), "Tool tip not displayed.");
        }

        [Test (74, "PunchCrash", Type = TestType.DevOnly)]
        public void Test_C65096 () {
            var scene = Utils.PerformBendTech (tData + @"bendtooling/c65096.dxf");
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            // Cell 2 is paired with op 2 on a planned drawing; the part alone must yield
            // PunchCrash without any edit.
            AutomationElement bend = bends.FindChildAt (2);
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[2].State.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t.Contains ("PunchCrash"));
            Mouse.MoveTo (bend.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("Punch collides with part"), "Tool tip not displayed.");
        }

        [Test (75, "PunchMissing", Type = TestType.DevOnly)]
        public void Test_C65097 () {
            var scene = Utils.PerformBendTech (Utils.tData + "01.06.geo");
            // The script removes the first mount from op 0's setup before the navigator is
            // expanded, so the navigator shows the setup without that mount.
            var script = "var ed = Flux.PartEditor.Current;";
            script += "ed.Part.BendTech.Ops[0].Setup.Mounts[0].Remove();";
            Utils.RunScript (script);
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            AutomationElement bend4 = bends.FindChildAt (0);
            // The state is read from op 2 while cell 0 is hovered. The tooltip text includes a
            // suggested tool name and must match in full as written.
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[2].State.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t.Contains ("PunchMissing"));
            Mouse.MoveTo (bend4.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("No Punch. Suggested tool OW200/K R1/86 H120 not found"), "Tool tip not displayed.");
        }

        [Test (76, "DieMissing", Type = TestType.DevOnly)]
        public void Test_C65099 () {
            var scene = Utils.PerformBendTech (Utils.tData + "00.01.dxf");
            var script = "var ed = Flux.PartEditor.Current;";
            // Removes the second mount, index 1, from op 0's setup; op 1 must then report
            // DieMissing, and cell 2 is hovered for No Die.
            script += "ed.Part.BendTech.Ops[0].Setup.Mounts[1].Remove();";
            Utils.RunScript (script);
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            AutomationElement bend = bends.FindChildAt (2);
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[1].State.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t.Contains ("DieMissing"));
            Mouse.MoveTo (bend.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("No Die"), "Tool tip not displayed.");
        }

        [Test (77, "GaugingSlightlyUnstable", Type = TestType.DevOnly)]
        public void Test_C81905 () {
            var scene = Utils.PerformBendTech (Utils.tData + "01.01.sldprt");
            var nav = Utils.ExpandBendNavigator ();
            // Only the tooltip is checked here: the crossing of column 2 and the Gauges row is
            // hovered with no state read and no edit.
            var X = nav.FindFirstDescendant (a => a.ByText ("2")).GetClickablePoint ().X;
            var Y = nav.FindFirstDescendant (a => a.ByText ("Gauges")).GetClickablePoint ().Y;
            Utils.MouseMove (new System.Drawing.Point (X, Y));
            Assert.IsNotNull (Utils.FindTooltip ("Gauging slightly unstable"), "Tool tip not displayed.");
        }

        [Test (78, "IncorrectBendingMethod", Type = TestType.DevOnly)]
        public void Test_C81907 () {
            var scene = Utils.PerformBendTech (tData + "00.01.dxf");
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            // Selecting mount 1 of op 0 opens its panel, which must offer Change Tool. Clicking it
            // opens BReplaceToolDlg, found under the main window by Utils.FindElement.
            Utils.RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[1], Flux.EModifiers.None);");
            var glob = Utils.WaitForGlob ().FindFirstDescendant (a => a.ByName ("Change Tool"));
            Assert.IsNotNull (glob, "Change tool button not found");
            glob.Click ();
            var replaceDlg = Utils.FindElement (() => Utils.MainWin.FindFirstChild (g => g.ByName ("BReplaceToolDlg")));
            Assert.IsNotNull (replaceDlg, "Replace tool dialog not opened");
            // Types EV005 into the search box inside the dialog's FXSearchBox. The 100 ms pause
            // gives the result list time to refresh before it is clicked.
            replaceDlg.FindFirstChild (g => g.ByClassName ("FXSearchBox")).FindFirstChild (g => g.ByControlType (ControlType.Edit)).AsTextBox ().Text = "EV005";
            Thread.Sleep (100);
            // GetClickablePoint returns a Point value, so Offset changes only this local copy. The
            // click lands 70 pixels above the first item of the result list.
            var selectIndex = replaceDlg.FindFirstChild (g => g.ByClassName ("ScrollViewer")).FindFirstChild ().GetClickablePoint ();
            selectIndex.Offset (0, -70);
            Utils.MouseClick (selectIndex);
            Thread.Sleep (1000);
            nav.FindFirstDescendant (a => a.ByName ("1")).Click ();
            // After the tool change, bend 1's panel is opened and its Coining check box toggled,
            // and Escape closes it.
            Utils.WaitForGlob (scene).FindFirstChild (a => a.ByClassName ("CheckBox").And (a.ByName ("Coining"))).AsCheckBox ().Toggle ();
            Utils.Type (Utils.KeyShort.ESCAPE);
            var bend1 = bends.FindFirstChild ();
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].State.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            // The state must equal IconExclaim exactly, and the first cell of the bends pane is
            // hovered for the Incorrect bending method tooltip.
            Assert.True (t == "IconExclaim");
            Mouse.MoveTo (bend1.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("Incorrect bending method"), "Tool tip not displayed.");
        }

        [Test (79, "Part Floor collision", Type = TestType.DevOnly)]
        public void Test_C84296 () {
            var scene = Utils.PerformBendTech (tData + @"bendtooling/c84296.fx");
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            // Cell 15 is paired with op 3, and the state must be exactly FloorCrash rather than
            // merely contain it.
            AutomationElement bend2 = bends.FindChildAt (15);
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[3].State.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t == "FloorCrash");
            Mouse.MoveTo (bend2.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("Part collides with floor"), "Tool tip not displayed.");
        }

        [Test (80, "Part collides with punch adapter", Type = TestType.DevOnly)]
        public void Test_C122051 () {
            // Both files are checked inside one try, so the finally block closes whichever part is
            // open when an assertion fails or when both checks pass.
            try {
                var scene = Utils.OpenFile (tData + @"bendtooling/c21130.fxdiag");
                var nav = Utils.ExpandBendNavigator ();
                AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
                AutomationElement bend = bends.FindChildAt (1);
                var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[1].State.ToString();");
                Utils.MouseMove (new System.Drawing.Point (0, 0));
                Assert.True (t.Contains ("PunchCrash"));
                Mouse.MoveTo (bend.GetClickablePoint ());
                Assert.IsNotNull (Utils.FindTooltip ("Punch collides with part"), "Tool tip not displayed.");

                // Opening the second file replaces the current part, so the navigator and the
                // bends pane are looked up again rather than reused from the first file.
                scene = Utils.OpenFile (tData + @"bendtooling/c21130-die.fxdiag");
                nav = Utils.ExpandBendNavigator ();
                bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
                bend = bends.FindChildAt (5);
                t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[2].State.ToString();");
                Utils.MouseMove (new System.Drawing.Point (0, 0));
                // Pauses after moving the pointer away, before the DieCrash check on op 2 and the
                // hover on cell 5.
                Thread.Sleep (500);
                Assert.True (t.Contains ("DieCrash"));
                Mouse.MoveTo (bend.GetClickablePoint ());
                Assert.IsNotNull (Utils.FindTooltip ("Die collides with part"), "Tool tip not displayed.");
            } finally {
                Utils.ClosePart (true);
            }
        }

        [Test (82, "BendTooLong", Type = TestType.DevOnly)]
        public void Test_C65092 () {
            var scene = Utils.PerformBendTech (tData + @"bendtooling/c65092.dxf");
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            // Cell 1 is paired with op 0, and the planned drawing alone must produce BendTooLong.
            AutomationElement bend = bends.FindChildAt (1);
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].State.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t.Contains ("BendTooLong"));
            Mouse.MoveTo (bend.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("Bend too long for machine"), "Tool tip not displayed.");
        }

        [Test (83, "PunchTooShort", Type = TestType.DevOnly)]
        public void Test_C84305 () {
            // The finally block closes the part whether or not the ToolTooShort check on op 0
            // passes.
            try {
                var scene = Utils.OpenFile (tData + @"bendtooling/c84305.fxdiag");
                var nav = Utils.ExpandBendNavigator ();
                AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
                AutomationElement bend = bends.FindChildAt (0);
                var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].State.ToString();");
                Utils.MouseMove (new System.Drawing.Point (0, 0));
                Assert.True (t.Contains ("ToolTooShort"));
                Mouse.MoveTo (bend.GetClickablePoint ());
                Assert.IsNotNull (Utils.FindTooltip ("Punch height too short"), "Tool tip not displayed.");
            } finally {
                Utils.ClosePart (true);
            }
        }

        [Test (84, "ACBSegmentsTooClose", Type = TestType.DevOnly)]
        public void Test_C122312 () {
            try {
                var scene = Utils.OpenFile (tData + @"bendtooling/c122312.fxdiag");
                var nav = Utils.ExpandBendNavigator ();
                AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
                AutomationElement bend = bends.FindChildAt (0);
                var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].State.ToString();");
                Utils.MouseMove (new System.Drawing.Point (0, 0));
                // SensorsTooClose must be the whole state text for op 0, compared with ==.
                Assert.True (t == "SensorsTooClose");
                Mouse.MoveTo (bend.GetClickablePoint ());
                Assert.IsNotNull (Utils.FindTooltip ("ACB sensor disks too close to each other"), "Tool tip not displayed.");
            } finally {
                Utils.ClosePart (true);
            }
        }

        [Test (85, "ACBOnEdge", Type = TestType.DevOnly)]
        public void Test_C122313 () {
            try {
                var scene = Utils.OpenFile (tData + @"bendtooling/c122313.fxdiag");
                var nav = Utils.ExpandBendNavigator ();
                AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
                AutomationElement bend = bends.FindChildAt (0);
                var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].State.ToString();");
                Utils.MouseMove (new System.Drawing.Point (0, 0));
                // As in the previous test, but the exact state must be SensorOnEdge and the
                // tooltip names the punch station edge.
                Assert.True (t == "SensorOnEdge");
                Mouse.MoveTo (bend.GetClickablePoint ());
                Assert.IsNotNull (Utils.FindTooltip ("ACB sensor mounted at edge of punch station"), "Tool tip not displayed.");
            } finally {
                Utils.ClosePart (true);
            }
        }

        [Test (86, "ACBnotEngaged", Type = TestType.DevOnly)]
        public void Test_C122314 () {
            try {
                var scene = Utils.OpenFile (tData + @"bendtooling/c122314.fxdiag");
                var nav = Utils.ExpandBendNavigator ();
                AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
                // Cell 8 is paired with op 1, whose state must contain ACBOffRange for the saved
                // file.
                AutomationElement bend = bends.FindChildAt (8);
                var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[1].State.ToString();");
                Utils.MouseMove (new System.Drawing.Point (0, 0));
                Assert.True (t.Contains ("ACBOffRange"));
                Mouse.MoveTo (bend.GetClickablePoint ());
                Assert.IsNotNull (Utils.FindTooltip ("No ACB disks engaged with part"), "Tool tip not displayed.");
            } finally {
                Utils.ClosePart (true);
            }
        }

        [Test (87, "NoHemBar", Type = TestType.BeakOnly)]
        public void Test_C122159 () {
            var scene = Utils.PerformBendTech (tData + @"bendtooling/00.07.dxf");
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            var bends1 = bends.FindChildAt (4);
            bends1.Click (); var glob = Utils.WaitForGlob (scene);
            // Remove sits in a section that may be collapsed. Advanced is clicked only when Remove
            // is not found, so a section that is already open is left as it is.
            if (glob.FindFirstDescendant (a => a.ByName ("Remove")) == null)
                glob.FindFirstDescendant (a => a.ByName ("Advanced")).Click ();
            glob.FindFirstDescendant (a => a.ByName ("Remove")).Click ();
            Thread.Sleep (200); Utils.Type (Utils.KeyShort.ESCAPE);
            // The cell is looked up again after the removal and Escape; op 1 must then report
            // NoHemmingBar.
            bends1 = bends.FindChildAt (4);
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[1].State.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t.Contains ("NoHemmingBar"));
            Mouse.MoveTo (bends1.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("No hemming-bar used"), "Tool tip not displayed.");
        }

        [Test (100, "Tool overload error should be reported in coining op", Type = TestType.Manual)]
        public void Test_C92913 () {
            var scene = Utils.OpenFile (tData + @"00.38.dxf");
            // A UIA3Automation instance is created for the block and disposed when the block ends;
            // the steps inside use Utils helpers.
            using (new UIA3Automation ()) {
                // Selects the first drawing entity through BHub, which opens a panel offering All
                // Bends. After that click the panel is taken again as the scene's first child.
                Utils.RunScript (@"Flux.BHub.SetSelection(Flux.PartEditor.Current.Part.Dwg.Entities[0], Flux.EModifiers.None);");
                var glob = Utils.WaitForGlob (scene);
                glob.FindFirstChild (a => a.ByName ("All Bends")).Click ();
                glob = scene.FindFirstChild ();
                ComboBox selectElement = glob.FindFirstChild (a => a.ByClassName ("ComboBox")).AsComboBox ();
                // The processing combo box is expanded, set to Coining and collapsed. The panel is
                // then closed and the b key starts bending, with 1.5 s allowed for planning.
                selectElement.Expand (); selectElement.Select ("Coining"); selectElement.Collapse ();
                Utils.CloseGlob (glob);
                Utils.Type ('b');
                Thread.Sleep (1500);
                var nav = Utils.ExpandBendNavigator ();
                AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
                AutomationElement bend2 = bends.FindChildAt (2);
                // Op 1 must contain DieOverload; the tooltip on cell 2 must carry the exact
                // percentage text shown.
                var t = Utils.RunScriptWithOutput ("var result=Flux.PartEditor.Current.Part.BendTech.Ops[1].State.ToString();");
                Utils.MouseMove (new System.Drawing.Point (0, 0));
                Assert.True (t.Contains ("DieOverload"));
                Mouse.MoveTo (bend2.GetClickablePoint ());
                Assert.IsNotNull (Utils.FindTooltip ("Die overloaded (161.1%)"), "Tooltip not displayed.");
            }
        }

        [Test (103, "No Material on Regrip Station Cup error", Type = TestType.DevOnly)]
        public void Test_C123197 () {
            // Plans the drawing on a different machine string, and the R1 cell is double-clicked
            // to open its regrip panel.
            var scene = Utils.PerformBendTech (Utils.tData + @"06.02.dxf", "121088");
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            nav.FindFirstDescendant (a => a.ByName ("R1")).DoubleClick (); Thread.Sleep (400);
            var glob = Utils.WaitForGlob (scene);
            // After the RG-Stations section is clicked, the panel is taken again from the
            // navigator's parent, because its content changed; its first text box gets 120.
            glob.FindFirstChild (a => a.ByName ("• RG-Stations")).Click ();
            glob = nav.Parent.FindFirstChild ();
            glob.FindFirstChild (a => a.ByClassName ("TextBox")).AsTextBox ().Text = "120";
            Utils.Type (Utils.KeyShort.ESCAPE);
            var bend1 = bends.FindChildAt (92);
            // This check reads the CState of the first regrip in the cell instead of an op's
            // State, and it must be exactly RGStnLeaking. Cell 92 is the one hovered.
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Cell.Regrips[0].CState.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t == "RGStnLeaking");
            Mouse.MoveTo (bend1.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("No material over regrip-station cup"), "Tooltip not displayed.");
        }

        [Test (104, "Part unstable on regrip station warning", Type = TestType.DevOnly)]
        public void Test_C123198 () {
            var scene = Utils.PerformBendTech (Utils.tData + "06.02.dxf", "121100");
            List<string> Cmd = new List<string> ();
            // The four statements run as one script list: they fetch the first regrip station,
            // cast its Item to BRegripStn and call UpdateArm for arms 2 and 3 with the same
            // remaining arguments.
            Cmd.Add (@"var Station = Flux.PartEditor.Current.Part.BendTech.Cell.RegripStns[0];");
            Cmd.Add (@"var mStn = (Flux.BRegripStn) Station.Item;");
            Cmd.Add (@"mStn.UpdateArm (Station, 2, 270, 0, 2);");
            Cmd.Add (@"mStn.UpdateArm (Station, 3, 270, 0, 2);");
            Utils.RunScript (Cmd);
            var nav = Utils.ExpandBendNavigator ();
            // Moves the pointer to the navigator's top-left corner before the pane is searched;
            // cell 92 is then hovered for the unstable-part tooltip.
            Mouse.MoveTo (nav.BoundingRectangle.Location);
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            var bend1 = bends.FindChildAt (92);
            // The first regrip's CState must be exactly RGStnFlimsy after the arm updates.
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Cell.Regrips[0].CState.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t == "RGStnFlimsy");
            Mouse.MoveTo (bend1.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("Part on regrip-station unstable (too little suction)"), "Tooltip not displayed.");
        }

        [Test (105, "No Material under Gripper Cup error", Type = TestType.DevOnly)]
        public void Test_C122337 () {
            // The script is built before planning and run after it: it assigns a cup gripper by
            // name and selects the cell's GripperBC, which opens the Gripper panel.
            string Cmd = @"var cell = Flux.PartEditor.Current.Part.BendTech.Cell;";
            Cmd += @"cell.Gripper = Flux.BCupGrip.Get(""65x65-4-30"");";
            Cmd += @"Flux.Hub.SetSelection(cell.GripperBC, Flux.EModifiers.None);";
            var scene = Utils.PerformBendTech (Utils.tData + "08.24.dxf", "121100");
            Utils.RunScript (Cmd);
            var glob = Utils.WaitForGlob (scene);
            Assert.IsNotNull (glob.FindFirstChild (g => g.ByName ("Gripper")), "");
            // The second edit control in the Gripper panel is set to 0 before the panel is closed;
            // the pickup's CState must then be exactly CupLeaking.
            glob.FindAllChildren (a => a.ByControlType (ControlType.Edit))[1].AsTextBox ().Text = "0";
            Utils.CloseGlob (glob);
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            // Cell 44 of the bends pane is the one hovered for the suction-cup tooltip.
            AutomationElement bend1 = bends.FindChildAt (44);
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Cell.Pickup.CState.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t == "CupLeaking");
            Mouse.MoveTo (bend1.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("No material under suction cup"), "Tooltip not displayed.");
        }

        [Test (106, "Suction cup too close to a hole warning", Type = TestType.BeakOnly)]
        public void Test_C122338 () {
            string Cmd = @"var cell = Flux.PartEditor.Current.Part.BendTech.Cell;";
            // Assigns the same cup gripper as the previous test but makes no selection, so the
            // panel is opened by typing e and then g below.
            Cmd += @"cell.Gripper = Flux.BCupGrip.Get(""65x65-4-30"")";
            var scene = Utils.PerformBendTech (Utils.tData + "08.24.dxf", "121100");
            Utils.RunScript (Cmd);
            var nav = Utils.ExpandBendNavigator ();
            Utils.Type ('e'); Utils.Type ('g'); Thread.Sleep (400);
            var glob = Utils.WaitForGlob (scene);
            // The first text box in that panel gets 40; Tab commits and Escape closes. The first
            // regrip's CState must then contain CupNearHole, and cell 49 is hovered.
            glob.FindFirstChild (a => a.ByClassName ("TextBox")).AsTextBox ().Text = "40";
            Utils.Type (Utils.KeyShort.TAB); Utils.Type (Utils.KeyShort.ESCAPE);
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            AutomationElement bend1 = bends.FindChildAt (49);
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Cell.Regrips[0].CState.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t.Contains ("CupNearHole"));
            Mouse.MoveTo (bend1.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("Suction cup close to hole"), "Tooltip not displayed.");
        }

        [Test (206, "Rotation direction unpredictable error when a wrist rotation is programmed with wrist angle at 0/180 degrees", Type = TestType.DevOnly)]
        public void Test_C148694 () {
            var window = Utils.PerformBendTech (tData + @"LZ0182_Ind_06.fxdiag", "121100");
            // Selecting the second regrip opens the panel titled Regrip R2, since index 1 in
            // Regrips is shown as R2.
            Utils.RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Cell.Regrips[1], Flux.EModifiers.None)");
            var main = Utils.WaitForGlob (window);
            Assert.IsNotNull (main.FindFirstChild (a => a.ByName ("Regrip R2")), "");
            main.FindFirstChild (a => a.ByName ("• Waypoints")).Click ();
            Thread.Sleep (200); main = Utils.WaitForGlob (window);
            // After the Waypoints section opens, the slider is set to 6 to pick a waypoint. The
            // pitch/roll box is the seventh sibling after the Pitch, Roll label, and it is set to
            // 0.
            main.FindFirstChild (a => a.ByClassName ("Slider")).AsSlider ().Value = 6;
            var children = main.FindAllChildren ().ToList ();
            var pitchroll = children.ElementAt (children.IndexOf (main.FindFirstChild (a => a.ByName ("Pitch, Roll"))) + 7).AsTextBox ();
            pitchroll.Text = "0";
            Utils.Type (Utils.KeyShort.RETURN);
            // After Return, the Check Waypoints dialog is polled every second for up to five
            // seconds, since the check may take a while; its OK button is reached through the
            // dialog's parent.
            var retrySettings = new RetrySettings ();
            retrySettings.Timeout = TimeSpan.FromSeconds (5);
            retrySettings.Interval = TimeSpan.FromSeconds (1);
            AutomationElement obj = Retry.Find (() => window.FindFirstDescendant (a => a.ByName ("Check Waypoints")), retrySettings);
            Assert.IsNotNull (obj, "Check waypoints dialog is not opened");
            obj.Parent.FindFirstChild (a => a.ByName ("OK")).Click ();
            Utils.CloseGlob (main);
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
            AutomationElement bend1 = bends.FindChildAt (71);
            // The second regrip's CState must contain D180Rotate, and cell 71 is hovered for the
            // rotation-direction tooltip.
            var t = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Cell.Regrips[1].CState.ToString();");
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Assert.True (t.Contains ("D180Rotate"));
            Mouse.MoveTo (bend1.GetClickablePoint ());
            Assert.IsNotNull (Utils.FindTooltip ("D-Axis rotates 180 degrees between steps (rotation direction unpredictable)"), "Tooltip not displayed.");
        }

        [Test (208, "Span too short error - based on 'Min. Overhang ...' setting", Type = TestType.BeakOnly)]
        public void Test_C148700 () {
            try {
                var scene = Utils.OpenFile (tData + @"bendtooling/test_c148700/test.fxdiag");
                var nav = Utils.ExpandBendNavigator ();
                // Selects the upper mount of op 0, the punch, so the OW202/S panel opens; the
                // Segments section is then clicked and the panel taken again as the scene's first
                // child.
                Utils.RunScript (@"Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First (a=>a.IsUpper), Flux.EModifiers.None)");
                var glob = Utils.WaitForGlob (scene);
                Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("OW202/S")), "Punch glob not opened");
                glob.FindFirstChild (a => a.ByName ("Segments")).Click ();
                Thread.Sleep (200);
                glob = scene.FindFirstChild ();
                var remove = glob.FindFirstDescendant (a => a.ByName ("Remove"));
                // Clicks Remove until it is disabled. The button is found again after each click,
                // because the panel is rebuilt, and a 200 ms pause separates the clicks.
                while (remove.IsEnabled) {
                    remove.Click ();
                    Thread.Sleep (200);
                    remove = glob.FindFirstDescendant (a => a.ByName ("Remove"));
                }
                // The combo box offers span lengths. 489.9 must raise Punch span too short on cell
                // 0, and 491 must not, so the limit lies between them.
                var selectElement = glob.FindFirstChild (a => a.ByControlType (ControlType.ComboBox)).AsComboBox ();
                selectElement.Expand ();
                selectElement.Select ("489.9");
                selectElement.Collapse ();
                AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
                var bend2 = bends.FindChildAt (0);
                var p = bend2.GetClickablePoint ();
                Utils.MouseMove (p);
                Assert.IsNotNull (Utils.FindTooltip ("Punch span too short"), "Tool tip not displayed.");

                selectElement = glob.FindFirstChild (a => a.ByControlType (ControlType.ComboBox)).AsComboBox ();
                selectElement.Expand ();
                selectElement.Select ("491");
                selectElement.Collapse ();
                // Moving to the screen origin and back onto the stored point starts a new hover,
                // so the tooltip reflects the newly chosen length.
                Utils.MouseMove (new System.Drawing.Point (0, 0));
                Utils.MouseMove (p);
                Assert.AreEqual (Utils.FindTooltip ("Punch span too short"), null);

                // With BendToolShorterBy raised to 2, the boundary moves: 492.9 must now be
                // reported as too short while 495 is not.
                Utils.RunScript (@"Flux.PartEditor.Current.Part.BendTech.Settings.OpDefault.BendToolShorterBy = 2;");
                selectElement = glob.FindFirstChild (a => a.ByControlType (ControlType.ComboBox)).AsComboBox ();
                selectElement.Expand ();
                selectElement.Select ("492.9");
                selectElement.Collapse ();
                Utils.MouseMove (new System.Drawing.Point (0, 0));
                Utils.MouseMove (p);
                Assert.IsNotNull (Utils.FindTooltip ("Punch span too short"), "Tool tip not displayed.");

                selectElement = glob.FindFirstChild (a => a.ByControlType (ControlType.ComboBox)).AsComboBox ();
                selectElement.Expand ();
                selectElement.Select ("495");
                selectElement.Collapse ();
                Utils.MouseMove (new System.Drawing.Point (0, 0));
                Mouse.MoveTo (p);
                // AreEqual with null checks that no matching tooltip is found for 495.
                Assert.AreEqual (Utils.FindTooltip ("Punch span too short"), null);
            } finally {
                Utils.ClosePart (true);
            }
        }

        [Test (212, "Flux should NOT report part acb laser collision when acb laser is disabled", Type = TestType.Manual)]
        public void Test_C149214 () {
            // Deletes any temp.txt left from an earlier run, so WaitForFileExists below only sees
            // the file written by this script.
            if ((File.Exists (tempPath + "temp.txt")))
                File.Delete (tempPath + "temp.txt");
            var path = tData + @"bendtooling\c30467.fx";
            // The script installs the machine, disables its ACB laser, loads the part and reads op
            // 5's state. It then enables the laser, reloads the part and reads op 5 again, so the
            // file holds two lines: laser off, then laser on.
            var cmds = new List<string> {
                @"Flux.Machine.Install (""120096"");",
                @"var m = (Flux.BendMachine)Flux.Machine.Get (""120096""); m.HasACBLaser = false;",
                @"var part = Flux.Part.LoadFX(@""" + path + @""");",
                @"part.BendTech.Ops[5].DoFlip(); part.BendTech.Ops[5].DoFlip();",
                @"var res = new List<string>(); res.Add (part.BendTech.Ops[5].State.ToString());",
                @"m.HasACBLaser = true;",
                @"var part = Flux.Part.LoadFX(@""" + path + @""");",
                @"part.BendTech.Ops[5].DoFlip(); part.BendTech.Ops[5].DoFlip();",
                @"res.Add (part.BendTech.Ops[5].State.ToString()); Flux.Machine.Uninstall(""120096"");",
                @"var file = @""" + tempPath + @"temp.txt"";",
                @"System.IO.File.WriteAllLines(file, res);",
            };
            // The op is flipped twice, an even number of times, before each read; the results are
            // written to temp.txt and the machine is uninstalled within the same script.
            Utils.RunScript (cmds);
            Utils.WaitForFileExists ();
            // Both states are checked at once by comparing temp.txt with a reference file line by
            // line.
            Assert.AreTextFilesEqual (tData + @"bendtooling/errordetection/Test_C149214.txt", tempPath + "temp.txt");
        }

        [Test (220, "Mount collides with interior of the part error should be reported", Type = TestType.DevOnly)]
        public void Test_C149269 () {
            var scene = Utils.OpenFile (tData + @"bendtooling/errordetection/c30526.fxdiag");
            Utils.ChangeSceneView (Utils.View.Left, -60, 45);
            // The navigator is located by name without expanding it, and the last ScrollViewer
            // under it is used as the bends pane, rather than index 2.
            var nav = scene.FindFirstChild ("Navigator");
            var bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer")).Last ();
            // Cell 1's point is hovered for the punch tip angle tooltip and then clicked, so the
            // scene shows that bend when it is rendered.
            var Pt = bends.FindChildAt (1).GetClickablePoint ();
            Utils.MouseMove (Pt);
            Assert.IsNotNull (Utils.FindTooltip ("Punch collides with part (punch tip angle more than bend interior angle)"), "Tooltip not displayed.");
            Utils.MouseClick (Pt);
            // Called without a path, RenderSceneToFile produces the test.png in the temp folder
            // that the comparison reads.
            Utils.RenderSceneToFile ();
            Assert.AreBitmapsEqual (tData + @"bendtooling/errordetection/c30526.png", tempPath + "test.png", 99);
        }

        [Test (2051, "Part cell component collision should be detected and reported in pickup/regrip/deposit ops", Type = TestType.DevOnly)]
        public void Test_C149343 () {
            var scene = Utils.OpenFile (tData + @"C149343.fxdiag");
            var nav = Utils.ExpandBendNavigator ();
            // Clicks the D1 header with the extra true argument; the Deposit panel must then open.
            var pt = nav.FindFirstDescendant (a => a.ByName ("D1")).GetClickablePoint ();
            Utils.MouseClick (pt, true);
            var glob = Utils.WaitForGlob (scene);
            Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Deposit")), "Deposit glob not opened.");
            // The rotation box is three siblings after the Rotate, Pitch label. It is set to 95
            // and committed with Return.
            var rotation = glob.FindFirstChild (a => a.ByName ("Rotate, Pitch"));
            var children = glob.FindAllChildren ().ToList ();
            var rotationText = children.ElementAt (children.IndexOf (rotation) + 3).AsTextBox ();
            rotationText.Text = "95";
            Utils.Type (Utils.KeyShort.RETURN);
            // The crossing of D1's column and the Cell row is hovered for the cell-component
            // collision tooltip.
            var y = nav.FindFirstDescendant (a => a.ByName ("Cell")).GetClickablePoint ().Y;
            Utils.MouseMove (new System.Drawing.Point (pt.X, y));
            Assert.IsNotNull (Utils.FindTooltip ("Part collides with cell components"), "Tool tip not displayed.");
        }

        [Test (2046, "Part regrip station collision during 'abovestation' stage should be reported", Type = TestType.DevOnly)]
        public void Test_C145632 () {
            var scene = Utils.OpenFile (tData + @"bendtooling/selvotro/swivelOverride.fxdiag");
            var nav = Utils.ExpandBendNavigator ();
            // No edit is made: the saved file already contains the collision, found at R1's column
            // in the Cell row.
            var X = nav.FindFirstDescendant (a => a.ByText ("R1")).GetClickablePoint ().X;
            var Y = nav.FindFirstDescendant (a => a.ByText ("Cell")).GetClickablePoint ().Y;
            Utils.MouseMove (new System.Drawing.Point (X, Y));
            Assert.IsNotNull (Utils.FindTooltip ("Part collides with regrip station"), "Tool tip not displayed.");
        }

        [Test (2047, "Part regrip station collision should be reported", Type = TestType.DevOnly)]
        public void Test_C144654 () {
            var scene = Utils.OpenFile (tData + @"C28180.fxdiag");
            // Regrips[7] is the eighth regrip, so the panel that opens must be titled Regrip R8.
            Utils.RunScript (@"Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Cell.Regrips[7], Flux.EModifiers.None)");
            var main = Utils.WaitForGlob (scene);
            Assert.IsNotNull (main.FindFirstChild (a => a.ByName ("Regrip R8")), "");
            main.FindFirstChild (a => a.ByName ("• Waypoints")).Click ();
            main = Utils.WaitForGlob (scene);
            // Selects waypoint 1 with the slider and sets the third text box to 150. Return
            // triggers the Check Waypoints dialog, which is looked for after a short pause.
            main.FindFirstChild (a => a.ByClassName ("Slider")).AsSlider ().Value = 1;
            main.FindAllChildren (a => a.ByClassName ("TextBox")).ElementAt (2).AsTextBox ().Text = "150";
            Utils.Type (Utils.KeyShort.RETURN);
            Thread.Sleep (100);
            var obj = scene.FindFirstDescendant (a => a.ByName ("Check Waypoints"));
            Assert.IsNotNull (obj, "Check waypoints dialog is not opened");
            obj.Parent.FindFirstChild (a => a.ByName ("OK")).Click ();
            var nav = Utils.ExpandBendNavigator ();
            // R8's column and the Cell row give the cell whose tooltip must report the
            // regrip-station collision.
            var X = nav.FindFirstDescendant (a => a.ByText ("R8")).GetClickablePoint ().X;
            var Y = nav.FindFirstDescendant (a => a.ByText ("Cell")).GetClickablePoint ().Y;
            Utils.MouseMove (new System.Drawing.Point (X, Y));
            Assert.IsNotNull (Utils.FindTooltip ("Part collides with regrip station"), "Tool tip not displayed.");
        }

        [Test (2050, "Part collision with ACB laser rail (sensors and energry chain)", Type = TestType.DevOnly)]
        public void Test_C123305 () {
// Machine text for a temporary machine with only the laser ACB enabled; it is passed to TmpMachine
// below.
var mcDef = @"[Data]
Version = 2
Name = 5130X 6A B23 BM60
BendGuard = 1
ACBClassic = 0
ACBWireless = 0
ACBLaser = 1";
            // The temporary machine exists for the using block and is disposed when the block
            // ends, even when an assertion inside throws.
            using (var machine = new Utils.TmpMachine ("121100", "", mcDef)) {
                var scene = Utils.PerformBendTech (Utils.tData + @"BendTooling/ErrorDetection/Test_C123305/C123305.fx", "121100");
                var nav = Utils.ExpandBendNavigator ();
// Clicks bend 2's ACB cell to open its panel; the pointer is then moved away so it does not cover
// the panel controls.
var X = nav.FindFirstDescendant (a => a.ByName ("2")).GetClickablePoint ().X;
var Y = nav.FindFirstDescendant (a => a.ByName ("ACB")).GetClickablePoint ().Y;
Utils.MouseClick (X, Y);
var main = Utils.WaitForGlob (scene);
Utils.MouseMove (new System.Drawing.Point (0, 0));
// The first combo box must start at None and is switched to Identify, which is the setting under
// test.
var selectElement = main.FindAllChildren (a => a.ByControlType (ControlType.ComboBox))[0].AsComboBox ();
Assert.AreEqual (selectElement.SelectedItem.Name, "None");
selectElement.Select ("Identify");
selectElement.Collapse ();
Utils.MouseMove (X, Y);
// The tooltip popup is found as a Popup child of the scene's parent through Retry.Find. Its dump
// is then compared from temp.txt with a reference text file.
var toolTip = Retry.Find (() => scene.Parent.FindFirstChild (a => a.ByClassName ("Popup")), Utils.RetrySettings (0.2, 5));
Utils.DumpAutomationElement (toolTip);
Assert.AreTextFilesEqual (tData + @"BendTooling/ErrorDetection/Test_C123305/acbErrorToolTip.txt", tempPath + "temp.txt");
            }
        }

        [Test (2061, "Machine overload error for B23/B03 - Flux should report machine overload error if 1.3 times the TBS calculated press force > tonnage of the tool", Type = TestType.DevOnly)]
        public void Test_C145239 () {
            var main = Utils.OpenFile (tData + @"bendtooling/PressForceCheck.geo");
// Uses a 2.4 thickness and starts bending with b; the one-second pause gives the thickness change
// time to apply first.
Utils.SetThickness (2.4);
Thread.Sleep (1000);
Utils.Type ('b');
var nav = Utils.ExpandBendNavigator ();
var bend1Y = nav.FindFirstDescendant (a => a.ByText ("1")).GetClickablePoint ();
Utils.MouseMove (bend1Y);
var toolTip = Utils.FindTooltip ("90");
Utils.DumpAutomationElement (toolTip.Parent);
Assert.AreTextFilesEqual (tData + @"BendTooling/ErrorDetection/Test_C145239/pressforceToolTip.txt", tempPath + "temp.txt");
var X = nav.FindFirstDescendant (a => a.ByText ("1")).GetClickablePoint ().X;
// Bend 1's column in the Machine row must show the overload with the exact percentage 119.6%.
var Y = nav.FindFirstDescendant (a => a.ByText ("Machine")).GetClickablePoint ().Y;
Utils.MouseMove (new System.Drawing.Point (X, Y));
Assert.IsNotNull (Utils.FindTooltip ("Machine overload (119.6%)"), "Tool tip not displayed.");
main = Utils.OpenFile (tData + @"bendtooling/PressForceCheck.geo");
Utils.SetThickness (2.4);
Utils.SelectBendline (1);
var glob = Utils.WaitForGlob (main);
Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Bend-line")), "");
var selectElement = glob.FindFirstChild (a => a.ByClassName ("ComboBox")).AsComboBox ();
Assert.IsNotNull (selectElement, "Processing dropdown not displayed");
var t = selectElement.SelectedItem;
Assert.AreEqual (t.Name, "Standard");
selectElement.Select ("Coining");
Utils.Type (Utils.KeyShort.ESCAPE);
// The navigator is expanded again after replanning. With coining, the same Machine cell must now
// report 123.4% instead of 119.6%.
Utils.Type ('b');
nav = Utils.ExpandBendNavigator ();
bend1Y = nav.FindFirstDescendant (a => a.ByText ("1")).GetClickablePoint ();
Utils.MouseMove (bend1Y);
toolTip = Utils.FindTooltip ("90");
Utils.DumpAutomationElement (toolTip.Parent);
Assert.AreTextFilesEqual (tData + @"BendTooling/ErrorDetection/Test_C145239/pressforceToolTip1.txt", tempPath + "temp.txt");
X = nav.FindFirstDescendant (a => a.ByText ("1")).GetClickablePoint ().X;
Y = nav.FindFirstDescendant (a => a.ByText ("Machine")).GetClickablePoint ().Y;
Utils.MouseMove (new System.Drawing.Point (X, Y));
Assert.IsNotNull (Utils.FindTooltip ("Machine overload (123.4%)"), "Tool tip not displayed.");
        }

        [Test (2070, "SkippedBend is detected", Type = TestType.DevOnly)]
        public void Test_C65089 () {
            var scene = Utils.OpenFile (tData + @"BendTooling/ErrorDetection/C65089.fx");
            var nav = Utils.ExpandBendNavigator ();
            AutomationElement bends = nav.FindAllChildren (a => a.ByClassName ("ScrollViewer").And (a.ByControlType (ControlType.Pane)))[2];
// The pane lookup is not used for the hover; bend 1's column crossed with the Part row is hovered
// instead, for the Bend skipped tooltip.
var X = nav.FindFirstDescendant (a => a.ByText ("1")).GetClickablePoint ().X;
var Y = nav.FindFirstDescendant (a => a.ByText ("Part")).GetClickablePoint ().Y;
Utils.MouseMove (new System.Drawing.Point (X, Y));
Assert.IsNotNull (Utils.FindTooltip ("Bend skipped"), "Tool tip not displayed.");
        }

        [Test (2092, "Robot collision with ACB laser rail (sensors and energry chain)", Type = TestType.DevOnly)]
        public void Test_C123304 () {
            var mcDef = @"[Data]
Version = 2
Name = 5130X 6A B23 BM60
BendGuard = 1
ACBClassic = 0
ACBWireless = 0
ACBLaser = 1";
            using (var machine = new Utils.TmpMachine ("121100", "", mcDef)) {
                var scene = Utils.OpenFile (Utils.tData + @"bendtooling/errordetection/Wanne.fx");
                var nav = Utils.ExpandBendNavigator ();
                // Runs twice: each pass waits, double-clicks R1, opens Advanced when Remove Regrip
                // is hidden and clicks Remove Regrip, so the removal is done on R1 twice.
                for (int i = 0; i < 2; i++) {
                    Thread.Sleep (500);
                    nav.FindFirstDescendant (a => a.ByName ("R1")).DoubleClick ();
                    var main = Utils.WaitForGlob (scene);
                    if (main.FindFirstDescendant (a => a.ByName ("Remove Regrip")) == null)
                        main.FindFirstChild (a => a.ByName ("Advanced")).Click ();
                    main.FindFirstDescendant (a => a.ByName ("Remove Regrip")).Click ();
                }
                // Bends 2 and 3 are each hovered in the ACB row, and the pointer is moved away
                // before each one so every hover starts fresh.
                List<string> bends = new List<string> () { "2", "3" };
                for (int i = 0; i < bends.Count; i++) {
                    Utils.MouseMove (new System.Drawing.Point (0, 0));
                    Thread.Sleep (100);
                    var X = nav.FindFirstDescendant (a => a.ByName (bends[i])).GetClickablePoint ().X;
                    var Y = nav.FindFirstDescendant (a => a.ByName ("ACB")).GetClickablePoint ().Y;
                    Utils.MouseMove (X, Y);
                    Assert.IsNotNull (Utils.FindTooltip ("Robot collides with ACB Laser"), "Tooltip not displayed.");
                }
            }
        }

        [Test (2093, "Gripper collision with ACB laser rail (sensors and energry chain)", Type = TestType.DevOnly)]
        public void Test_C123303 () {
            var scene = Utils.OpenFile (tData + @"C123303.fxdiag");
            var nav = Utils.ExpandBendNavigator ();
            var X = nav.FindFirstDescendant (a => a.ByName ("1")).GetClickablePoint ().X;
            var Y = nav.FindFirstDescendant (a => a.ByName ("ACB")).GetClickablePoint ().Y;
            Utils.MouseClick (X, Y);
            var main = Utils.WaitForGlob (scene);
            // In bend 1's ACB panel the first combo box must change from Disk to Laser and the
            // second from None to Identify.
            var selectElement = main.FindAllChildren (a => a.ByControlType (ControlType.ComboBox))[0].AsComboBox ();
            Assert.AreEqual (selectElement.SelectedItem.Name, "Disk");
            selectElement.Select ("Laser");
            selectElement.Collapse ();
            selectElement = main.FindAllChildren (a => a.ByControlType (ControlType.ComboBox))[1].AsComboBox ();
            Assert.AreEqual (selectElement.SelectedItem.Name, "None");
            selectElement.Select ("Identify");
            selectElement.Collapse ();
            // Copy to All applies these ACB settings to every bend; clicking the panel's first
            // child element then closes it.
            main.FindFirstDescendant (a => a.ByName ("Copy to All")).Click ();
            main.FindFirstChild ().Click ();
            // Bend 1's Gripper cell uses the same X with the Gripper row's Y. Its panel's Position
            // Z box, three siblings after the Position label, is set to -60.
            var y = nav.FindFirstDescendant (a => a.ByName ("Gripper")).GetClickablePoint ().Y;
            Utils.MouseClick (X, y);
            main = Utils.WaitForGlob (scene);
            Assert.IsNotNull (main.FindFirstDescendant (a => a.ByName ("Gripper")), "Gripper glob not opened");
            var positionZ = main.FindFirstChild (a => a.ByName ("Position"));
            var children = main.FindAllChildren ().ToList ();
            var positionZText = children.ElementAt (children.IndexOf (positionZ) + 3).AsTextBox ();
            positionZText.Text = "-60";
            Utils.Type (Utils.KeyShort.RETURN);
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Utils.MouseMove (X, y);
            Assert.IsNotNull (Utils.FindTooltip ("Gripper collides with ACB Laser"), "Tooltip not displayed.");
        }

        [Test (2083, "Flux should display 1.3 times the TBS calculated press force as the press force for B23 /B03 machines", Type = TestType.DevOnly)]
        public void Test_C145236 () {
            var main = Utils.OpenFile (tData + "bendtooling/PressForceCheck.geo");
            // Uses a 1.6 thickness and starts bending; the bend settings dialog is then reached
            // through the settings and A  Bend Settings elements.
            Utils.SetThickness (1.6);
            Thread.Sleep (100);
            Utils.Type ('b');
            main.FindFirstDescendant (a => a.ByName ("settings")).Click ();
            main.FindFirstDescendant (a => a.ByName ("A  Bend Settings")).Click ();
            // The dialog is the main window's first child, cast to a window. Its dump must match
            // pressforce.txt before Escape closes it.
            var glob = main.FindFirstChild ().AsWindow ();
            Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Bend Settings")), "");
            Utils.DumpAutomationElement (glob);
            Assert.AreTextFilesEqual (tData + @"BendTooling/ErrorDetection/Test_C145236/pressforce.txt", tempPath + "temp.txt");
            Utils.Type (Utils.KeyShort.ESCAPE);
            var nav = Utils.ExpandBendNavigator ();
            var bend1Y = nav.FindFirstDescendant (a => a.ByText ("1")).GetClickablePoint ();
            Utils.MouseMove (bend1Y);
            // Hovering bend 1's header opens a Popup that is polled for through Retry.Find; its
            // dump is compared with the stored tooltip text.
            var toolTip = Retry.Find (() => main.Parent.FindFirstChild (a => a.ByClassName ("Popup")), Utils.RetrySettings (0.2, 5));
            Utils.DumpAutomationElement (toolTip);
            Assert.AreTextFilesEqual (tData + @"BendTooling/ErrorDetection/Test_C145236/pressforceToolTip.txt", tempPath + "temp.txt");
            main = Utils.OpenFile (tData + @"bendtooling/PressForceCheck.geo");
            Utils.SetThickness (1.63);
            Utils.SelectBendline (1);
            var bendLine = Utils.WaitForGlob (main);
            Assert.IsNotNull (bendLine.FindFirstChild (a => a.ByName ("Bend-line")), "");
            var selectElement = bendLine.FindFirstChild (a => a.ByClassName ("ComboBox")).AsComboBox ();
            Assert.IsNotNull (selectElement, "Processing dropdown not displayed");
            var t = selectElement.SelectedItem;
            Assert.AreEqual (t.Name, "Standard");
            selectElement.Select ("Coining");
            Utils.Type (Utils.KeyShort.ESCAPE);
            Utils.Type ('b');
            main.FindFirstDescendant (a => a.ByName ("settings")).Click ();
            main.FindFirstDescendant (a => a.ByName ("A  Bend Settings")).Click ();
            glob = main.FindFirstChild ().AsWindow ();
            Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Bend Settings")), "");
            Utils.DumpAutomationElement (glob);
            Assert.AreTextFilesEqual (tData + @"BendTooling/ErrorDetection/Test_C145236/pressforce1.txt", tempPath + "temp.txt");
            Utils.Type (Utils.KeyShort.ESCAPE);
            nav = Utils.ExpandBendNavigator ();
            bend1Y = nav.FindFirstDescendant (a => a.ByText ("1")).GetClickablePoint ();
            Utils.MouseMove (bend1Y);
            toolTip = Retry.Find (() => main.Parent.FindFirstChild (a => a.ByClassName ("Popup")), Utils.RetrySettings (0.2, 5));
            Utils.DumpAutomationElement (toolTip);
            Assert.AreTextFilesEqual (tData + @"BendTooling/ErrorDetection/Test_C145236/pressforceToolTip1.txt", tempPath + "temp.txt");
        }

        [Test (2085, "Tool overload error - Flux should report tool overload error if TBS calculated press force > tonnage of the tool", Type = TestType.DevOnly)]
        public void Test_C145237 () {
            var main = Utils.OpenFile (tData + @"bendtooling/PressForceCheck.geo");
            // Uses a 1.6 thickness: the bend 1 header tooltip is compared as text, then the Die
            // row must report the die overloaded at 106%.
            Utils.SetThickness (1.6);
            Thread.Sleep (100);
            Utils.Type ('b');
            var nav = Utils.ExpandBendNavigator ();
            var bend1Y = nav.FindFirstDescendant (a => a.ByText ("1")).GetClickablePoint ();
            Utils.MouseMove (bend1Y);
            var toolTip = Utils.FindTooltip ("90");
            Utils.DumpAutomationElement (toolTip.Parent);
            Assert.AreTextFilesEqual (tData + @"BendTooling/ErrorDetection/Test_C145237/pressforceToolTip.txt", tempPath + "temp.txt");
            var X = nav.FindFirstDescendant (a => a.ByText ("1")).GetClickablePoint ().X;
            var Y = nav.FindFirstDescendant (a => a.ByText ("Die")).GetClickablePoint ().Y;
            Utils.MouseMove (new System.Drawing.Point (X, Y));
            Assert.IsNotNull (Utils.FindTooltip ("Die overloaded (106%)"), "Tool tip not displayed.");
            // Selecting mount 0, the punch, opens its panel. Change Tool opens the replace dialog,
            // where OW210,H240 is searched and a point 50 pixels below the first result is
            // clicked.
            Utils.RunScript (@"Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[0], Flux.EModifiers.None);");
            var glob = Utils.WaitForGlob ().FindFirstDescendant (a => a.ByName ("Change Tool"));
            Assert.IsNotNull (glob, "Change tool button not found");
            glob.Click ();
            var replaceDlg = Utils.FindElement (() => Utils.MainWin.FindFirstChild (g => g.ByName ("BReplaceToolDlg")));
            Assert.IsNotNull (replaceDlg, "Replace tool dialog not opened");
            replaceDlg.FindFirstChild (g => g.ByClassName ("FXSearchBox")).FindFirstChild (g => g.ByControlType (ControlType.Edit)).AsTextBox ().Text = "OW210,H240";
            Thread.Sleep (100);
            var selectIndex = replaceDlg.FindFirstChild (g => g.ByClassName ("ScrollViewer")).FindFirstChild ().GetClickablePoint ();
            selectIndex.Offset (0, 50);
            Utils.MouseClick (selectIndex);
            // After the punch is replaced, bend 1's Punch cell must report the punch overloaded at
            // the same 106% as the die.
            var y = nav.FindFirstDescendant (a => a.ByText ("Punch")).GetClickablePoint ().Y;
            Utils.MouseMove (new System.Drawing.Point (X, y));
            Assert.IsNotNull (Utils.FindTooltip ("Punch overloaded (106%)"), "Tool tip not displayed.");
        }

        [Test (2086, "Tool overload error for Delem - Flux should report tool overload error if TBS calculated press force > tonnage of the tool", Type = TestType.DevOnly)]
        public void Test_C167886 () {
            var main = Utils.OpenFile (tData + @"bendtooling/PressForceCheck.geo");
            // The script installs the machine only when it is missing, folds the part to 3D unless
            // its source is already 3D, sets thickness 1.6, switches to bending on that machine
            // and shows the bending view.
            var runScript = new List<string> { @"if (BendMachine.Get(""120436"") == null) BendMachine.Install (""120436"");", "var part = Flux.PartEditor.Current.Part; if (!part.Info.IsSrc3D) part.DoFoldTo3D();",
                "part.Info.Thickness = 1.6; part.DoSwitchToBending (Flux.EDoFlags.Default, Flux.BendMachine.Get(\"120436\"));","Flux.PartEditor.Current.Skin = Flux.EPartView.BendCAM;"};
            Utils.RunScript (runScript);
            var nav = Utils.ExpandBendNavigator ();
            var bend1Y = nav.FindFirstDescendant (a => a.ByText ("1")).GetClickablePoint ();
            Utils.MouseMove (bend1Y);
            var toolTip = Utils.FindTooltip ("90");
            Utils.DumpAutomationElement (toolTip.Parent);
            Assert.AreTextFilesEqual (tData + @"BendTooling/ErrorDetection/Test_C167886/pressforceToolTip.txt", tempPath + "temp.txt");
            var X = nav.FindFirstDescendant (a => a.ByText ("1")).GetClickablePoint ().X;
            var Y = nav.FindFirstDescendant (a => a.ByText ("Die")).GetClickablePoint ().Y;
            Utils.MouseMove (new System.Drawing.Point (X, Y));
            Assert.IsNotNull (Utils.FindTooltip ("Die overloaded (106%)"), "Tool tip not displayed.");
            Utils.RunScript (@"Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[0], Flux.EModifiers.None);");
            var glob = Utils.WaitForGlob ().FindFirstDescendant (a => a.ByName ("Change Tool"));
            Assert.IsNotNull (glob, "Change tool button not found");
            glob.Click ();
            var replaceDlg = Utils.FindElement (() => Utils.MainWin.FindFirstChild (g => g.ByName ("BReplaceToolDlg")));
            Assert.IsNotNull (replaceDlg, "Replace tool dialog not opened");
            // Same flow as the previous test on this machine, but the replacement punch is
            // searched with OW210,H140, and both overloads are again expected at 106%.
            replaceDlg.FindFirstChild (g => g.ByClassName ("FXSearchBox")).FindFirstChild (g => g.ByControlType (ControlType.Edit)).AsTextBox ().Text = "OW210,H140";
            Thread.Sleep (100);
            var selectIndex = replaceDlg.FindFirstChild (g => g.ByClassName ("ScrollViewer")).FindFirstChild ().GetClickablePoint ();
            selectIndex.Offset (0, 50);
            Utils.MouseClick (selectIndex);
            var y = nav.FindFirstDescendant (a => a.ByText ("Punch")).GetClickablePoint ().Y;
            Utils.MouseMove (new System.Drawing.Point (X, y));
            Assert.IsNotNull (Utils.FindTooltip ("Punch overloaded (106%)"), "Tool tip not displayed.");
        }

        [Test (2105, "Laser sensor part collision should be detected before/after angle measurement is done", Type = TestType.DevOnly)]
        public void Test_C122281 () {
            // Machine text with both bend aids and the laser ACB enabled, passed to the temporary
            // machine below.
            var mcDef = @"[Data]
Version = 2
Name = 5130 6A B23
BendGuard = 1
BendAidLeft = 1
BendAidRight = 1
ACBClassic = 0
ACBWireless = 0
FastPressSpeed = 0
IAxis = 2
ACBLaser = 1";
            using (var machine = new Utils.TmpMachine ("120057", "", mcDef)) {
                var main = Utils.PerformBendTech (Utils.tData + @"BendTooling/ErrorDetection/Test_C122281/InnerBrace.fx");
                var nav = Utils.ExpandBendNavigator ();
                var X = nav.FindFirstDescendant (a => a.ByName ("1")).GetClickablePoint ().X;
                var Y = nav.FindFirstDescendant (a => a.ByName ("ACB")).GetClickablePoint ().Y;
                Utils.MouseClick (X, Y);
                var glob = Utils.WaitForGlob (main);
                // In bend 1's ACB panel, the fourth combo box, index 3, must start at Remain last
                // and is switched to Park position. The tooltip containing Laser is then dumped
                // and compared.
                var selectElement = glob.FindAllChildren (a => a.ByControlType (ControlType.ComboBox))[3].AsComboBox ();
                Assert.AreEqual (selectElement.SelectedItem.Name, "Remain last");
                selectElement.Select ("Park position");
                selectElement.Collapse ();
                Utils.MouseMove (new System.Drawing.Point (0, 0));
                // The column and row points are taken again before each hover, after the panel
                // edits.
                X = nav.FindFirstDescendant (a => a.ByName ("1")).GetClickablePoint ().X;
                Y = nav.FindFirstDescendant (a => a.ByName ("ACB")).GetClickablePoint ().Y;
                Utils.MouseMove (X, Y);
                var toolTip = Utils.FindTooltip ("Laser");
                Utils.DumpAutomationElement (toolTip.Parent);
                Assert.AreTextFilesEqual (tData + @"BendTooling/ErrorDetection/Test_C122281/toolTip.txt", tempPath + "temp.txt");
                // The fourth combo box is restored to Remain last. The third goes from Step-change
                // to Bending, and the third text box gets 98, committed with Return.
                selectElement = glob.FindAllChildren (a => a.ByControlType (ControlType.ComboBox))[3].AsComboBox ();
                selectElement.Select ("Remain last");
                selectElement = glob.FindAllChildren (a => a.ByControlType (ControlType.ComboBox))[2].AsComboBox ();
                Assert.AreEqual (selectElement.SelectedItem.Name, "Step-change");
                selectElement.Select ("Bending");
                glob.FindAllChildren (a => a.ByClassName ("TextBox")).ElementAt (2).AsTextBox ().Text = "98";
                Utils.Type (Utils.KeyShort.RETURN);
                Utils.MouseMove (new System.Drawing.Point (0, 0));
                X = nav.FindFirstDescendant (a => a.ByName ("1")).GetClickablePoint ().X;
                Y = nav.FindFirstDescendant (a => a.ByName ("ACB")).GetClickablePoint ().Y;
                Utils.MouseMove (X, Y);
                toolTip = Utils.FindTooltip ("Laser");
                Utils.DumpAutomationElement (toolTip.Parent);
                Assert.AreTextFilesEqual (tData + @"BendTooling/ErrorDetection/Test_C122281/toolTip1.txt", tempPath + "temp.txt");
                // After the second dump is compared, a tooltip reporting the part and ACB-Laser
                // sensor collision must also be present.
                Assert.IsNotNull (Utils.FindTooltip ("Part collides with ACB-Laser sensor"), "Tooltip not displayed.");
            }
        }

        [Test (2112, "Bend aid unstable warning should be displayed correctly", Type = TestType.DevOnly)]
        public void Test_C123236 () {
            // Machine text with bend aid 0 fitted and bend aid 1 set to NIL; the three bend-aid
            // tests that follow use variants of it.
            var mcDef = @"[Data]
Version = 3
Name = 5130 6A B23
BendGuard = 1
ACBClassic = 0
ACBWireless = 0
ACBLaser = 1
BendAid0=B23_5085
BendAid1=NIL
IAxis = 2
Version=4
FastPressSpeed=0
Toolmaster=0";
            using (var machine = new Utils.TmpMachine ("120067", "", mcDef)) {
                var main = Utils.MainWin;
                // Opens the part and starts bending with the b key, sent as a string here rather
                // than a char.
                Utils.OpenFile (tData + @"BendAid\c123231.fx");
                Utils.Type ("b");
                var nav = Utils.ExpandBendNavigator ();
                var X = nav.FindFirstDescendant (a => a.ByName ("1")).GetClickablePoint ().X;
                // Bend 1's Bend-Aid cell opens the Bend Aid • #1 panel. Its Position (Z, R) box,
                // three siblings after that label, gets 1865.
                var Y = nav.FindFirstDescendant (a => a.ByName ("Bend-Aid")).GetClickablePoint ().Y;
                Utils.MouseClick (X, Y);
                var glob = Utils.WaitForGlob (main);
                Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Bend Aid • #1")), "Bend Aid glob not opened");
                var accordion = glob.FindFirstChild (a => a.ByName ("Position (Z, R)"));
                var children = glob.FindAllChildren ().ToList ();
                var text = children.ElementAt (children.IndexOf (accordion) + 3).AsTextBox ();
                text.Text = "1865";
                Utils.Type (Utils.KeyShort.RETURN);
                Utils.MouseMove (new System.Drawing.Point (0, 0));
                // The pointer leaves and returns to the same cell, so the new hover shows the
                // unstable warning for the changed position.
                Utils.MouseMove (X, Y);
                Assert.IsNotNull (Utils.FindTooltip ("Bending aids slightly unstable"), "Tool tip not displayed.");
            }
        }

        [Test (2113, "Bend aid - part collision should be reported correctly", Type = TestType.DevOnly)]
        public void Test_C123232 () {
            // Here both bend-aid slots are fitted, unlike the neighbouring tests, which set slot 1
            // to NIL.
            var mcDef = @"[Data]
Version = 3
Name = 5130 6A B23
BendGuard = 1
ACBClassic = 0
ACBWireless = 0
ACBLaser = 1
BendAid0=B23_5085
BendAid1=B23_5085
IAxis = 2
Version=4
FastPressSpeed=0
Toolmaster=0";
            using (var machine = new Utils.TmpMachine ("120067", "", mcDef)) {
                var main = Utils.MainWin;
                Utils.OpenFile (tData + @"BendAid\c123231.fx");
                Utils.Type ("b");
                var nav = Utils.ExpandBendNavigator ();
                var X = nav.FindFirstDescendant (a => a.ByName ("2")).GetClickablePoint ().X;
                var Y = nav.FindFirstDescendant (a => a.ByName ("Bend-Aid")).GetClickablePoint ().Y;
                Utils.MouseClick (X, Y);
                var glob = Utils.WaitForGlob (main);
                Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Bend Aid • #2")), "Bend Aid glob not opened");
                // The check box of bend aid #2 is forced on, and its position is set to 1610. The
                // 500 ms pause lets the change apply before the hover.
                glob.FindFirstChild (a => a.ByControlType (ControlType.CheckBox)).AsCheckBox ().IsToggled = true;
                var accordion = glob.FindFirstChild (a => a.ByName ("Position (Z, R)"));
                var children = glob.FindAllChildren ().ToList ();
                var text = children.ElementAt (children.IndexOf (accordion) + 3).AsTextBox ();
                text.Text = "1610";
                Utils.Type (Utils.KeyShort.RETURN);
                Thread.Sleep (500);
                Utils.MouseMove (new System.Drawing.Point (0, 0));
                Utils.MouseMove (X, Y);
                Assert.IsNotNull (Utils.FindTooltip ("Part collides with bending aid"), "Tool tip not displayed.");
            }
        }

        [Test (2116, "'Bend aid not used' tooltip should be displayed when bend aid is not enabled for a bend", Type = TestType.DevOnly)]
        public void Test_C123238 () {
            var mcDef = @"[Data]
Version = 3
Name = 5130 6A B23
BendGuard = 1
ACBClassic = 0
ACBWireless = 0
ACBLaser = 1
BendAid0=B23_5085
BendAid1=NIL
IAxis = 2
Version=4
FastPressSpeed=0
Toolmaster=0";
            using (var machine = new Utils.TmpMachine ("120067", "", mcDef)) {
                var main = Utils.MainWin;
                Utils.OpenFile (tData + @"BendAid\c123231.fx");
                Utils.Type ("b");
                var nav = Utils.ExpandBendNavigator ();
                // No panel is opened: bend 2's Bend-Aid cell is hovered as loaded and must read
                // Bending aids not used.
                var X = nav.FindFirstDescendant (a => a.ByName ("2")).GetClickablePoint ().X;
                var Y = nav.FindFirstDescendant (a => a.ByName ("Bend-Aid")).GetClickablePoint ().Y;
                Utils.MouseMove (new System.Drawing.Point (0, 0));
                Utils.MouseMove (X, Y);
                Assert.IsNotNull (Utils.FindTooltip ("Bending aids not used"), "Tool tip not displayed.");
            }
        }

        [Test (2117, "'Bend aids missing' warning should be displayed when bend aid is enabled but is not engaged with the part", Type = TestType.DevOnly)]
        public void Test_C123237 () {
            var mcDef = @"[Data]
Version = 3
Name = 5130 6A B23
BendGuard = 1
ACBClassic = 0
ACBWireless = 0
ACBLaser = 1
BendAid0=B23_5085
BendAid1=NIL
IAxis = 2
Version=4
FastPressSpeed=0
Toolmaster=0";
            using (var machine = new Utils.TmpMachine ("120067", "", mcDef)) {
                var main = Utils.MainWin;
                Utils.OpenFile (tData + @"BendAid\c123231.fx");
                Utils.Type ("b");
                var nav = Utils.ExpandBendNavigator ();
                var X = nav.FindFirstDescendant (a => a.ByName ("1")).GetClickablePoint ().X;
                var Y = nav.FindFirstDescendant (a => a.ByName ("Bend-Aid")).GetClickablePoint ().Y;
                Utils.MouseClick (X, Y);
                var glob = Utils.WaitForGlob (main);
                Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Bend Aid • #1")), "Bend Aid glob not opened");
                // Bend aid #1 is enabled and moved to 1155, a position at which the Bending aids
                // missing warning must appear.
                glob.FindFirstChild (a => a.ByControlType (ControlType.CheckBox)).AsCheckBox ().IsToggled = true;
                var accordion = glob.FindFirstChild (a => a.ByName ("Position (Z, R)"));
                var children = glob.FindAllChildren ().ToList ();
                var text = children.ElementAt (children.IndexOf (accordion) + 3).AsTextBox ();
                text.Text = "1155";
                Utils.Type (Utils.KeyShort.RETURN);
                Utils.MouseMove (new System.Drawing.Point (0, 0));
                Utils.MouseMove (X, Y);
                Assert.IsNotNull (Utils.FindTooltip ("Bending aids missing"), "Tool tip not displayed.");
            }
        }

        [Test (2118, "Collision between bending part and lower tool clamping is not reported or displayed", Type = TestType.DevOnly)]
        public void Test_C158206 () {
            var main = Utils.PerformBendTech (tData + @"791-45.1.441-152_0.geo", "121100");
            var nav = Utils.ExpandBendNavigator ();
            // Bend 4's column in the Machine row must show the die rail collision straight after
            // planning, without any edit.
            var X = nav.FindFirstDescendant (a => a.ByName ("4")).GetClickablePoint ().X;
            var Y = nav.FindFirstDescendant (a => a.ByName ("Machine")).GetClickablePoint ().Y;
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Utils.MouseMove (X, Y);
            Assert.IsNotNull (Utils.FindTooltip ("Part collides with die rail"), "Tooltip not displayed.");
        }

        [Test (2119, "Part BG collision should be reported", Type = TestType.DevOnly)]
        public void Test_C148119 () {
            var main = Utils.PerformBendTech (tData + @"C25100.geo", "121101");
            var nav = Utils.ExpandBendNavigator ();
            // Double-clicking bend 3 opens the Bend 3 panel. Opening Waypoints must retitle it
            // Waypoints • 3, so the same element is used without fetching it again.
            nav.FindFirstDescendant (a => a.ByName ("3")).DoubleClick ();
            var glob = Utils.WaitForGlob (main);
            Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Bend 3")), "Waypoints glob not opened");
            glob.FindFirstChild (a => a.ByName ("• Waypoints")).Click ();
            Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Waypoints • 3")), "Waypoints glob not opened");
            // Selects waypoint 0 and sets the second and third text boxes to 12.2 and 45, each
            // committed with Return, before OK is pressed.
            glob.FindFirstChild (a => a.ByClassName ("Slider")).AsSlider ().Value = 0;
            glob.FindAllChildren (a => a.ByClassName ("TextBox")).ElementAt (1).AsTextBox ().Text = "12.2";
            Utils.Type (Utils.KeyShort.RETURN);
            glob.FindAllChildren (a => a.ByClassName ("TextBox")).ElementAt (2).AsTextBox ().Text = "45";
            Utils.Type (Utils.KeyShort.RETURN);
            main.FindFirstDescendant (a => a.ByName ("OK")).Click ();
            var X = nav.FindFirstDescendant (a => a.ByName ("3")).GetClickablePoint ().X;
            // Bend 3's column in the Gauges row must then report the back-gauge and part
            // collision.
            var Y = nav.FindFirstDescendant (a => a.ByName ("Gauges")).GetClickablePoint ().Y;
            Utils.MouseMove (new System.Drawing.Point (0, 0));
            Utils.MouseMove (X, Y);
            Assert.IsNotNull (Utils.FindTooltip ("Back-gauge collides with part"), "Tooltip not displayed.");
        }

        [Test (2120, "Flux should report punch and die collision during overbend when coining is enabled", Type = TestType.DevOnly)]
        public void Test_C146515 () {
            var main = Utils.PerformBendTech (tData + @"BendTooling/ErrorDetection/Test_C146515/C146515.fx");
            var nav = Utils.ExpandBendNavigator ();
            // Points for the bend 2 and bend 1 headers and for the Punch and Die rows are all
            // captured before the tools change, and they are reused below.
            var bend1Y = nav.FindFirstDescendant (a => a.ByName ("2")).GetClickablePoint ();
            var bend1 = nav.FindFirstDescendant (a => a.ByName ("1")).GetClickablePoint ();
            var X = nav.FindFirstDescendant (a => a.ByName ("1")).GetClickablePoint ().X;
            var punchY = nav.FindFirstDescendant (a => a.ByName ("Punch")).GetClickablePoint ().Y;
            var dieY = nav.FindFirstDescendant (a => a.ByName ("Die")).GetClickablePoint ().Y;
            // Clicks bend 2 and then replaces op 0's punch with a search for OW211,R1, clicking 50
            // pixels below the first result; bend 1's Punch cell must then report the tip-angle
            // collision.
            Utils.MouseClick (bend1Y);
            Utils.RunScript (@"Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[0], Flux.EModifiers.None);");
            var glob = Utils.WaitForGlob ().FindFirstDescendant (a => a.ByName ("Change Tool"));
            Assert.IsNotNull (glob, "Change tool button not found");
            glob.Click ();
            var replaceDlg = Utils.FindElement (() => Utils.MainWin.FindFirstChild (g => g.ByName ("BReplaceToolDlg")));
            Assert.IsNotNull (replaceDlg, "Replace tool dialog not opened");
            replaceDlg.FindFirstChild (g => g.ByClassName ("FXSearchBox")).FindFirstChild (g => g.ByControlType (ControlType.Edit)).AsTextBox ().Text = "OW211,R1";
            Thread.Sleep (100);
            var selectIndex = replaceDlg.FindFirstChild (g => g.ByClassName ("ScrollViewer")).FindFirstChild ().GetClickablePoint ();
            selectIndex.Offset (0, 50);
            Utils.MouseClick (selectIndex);
            Utils.MouseMove (new System.Drawing.Point (X, punchY));
            Assert.IsNotNull (Utils.FindTooltip ("Punch collides with part (punch tip angle more than bend interior angle)"), "Tool tip not displayed.");

            // Replaces the die, mount 1, using a search for EV044,V16,H100 and a click 70 pixels
            // above the first result.
            Utils.RunScript (@"Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[1], Flux.EModifiers.None);");
            glob = Utils.WaitForGlob ().FindFirstDescendant (a => a.ByName ("Change Tool"));
            Assert.IsNotNull (glob, "Change tool button not found");
            glob.Click ();
            replaceDlg = Utils.FindElement (() => Utils.MainWin.FindFirstChild (g => g.ByName ("BReplaceToolDlg")));
            Assert.IsNotNull (replaceDlg, "Replace tool dialog not opened");
            replaceDlg.FindFirstChild (g => g.ByClassName ("FXSearchBox")).FindFirstChild (g => g.ByControlType (ControlType.Edit)).AsTextBox ().Text = "EV044,V16,H100";
            Thread.Sleep (100);
            selectIndex = replaceDlg.FindFirstChild (g => g.ByClassName ("ScrollViewer")).FindFirstChild ().GetClickablePoint ();
            selectIndex.Offset (0, -70);
            Utils.MouseClick (selectIndex);
            Utils.MouseMove (bend1);
            var retrySettings = new RetrySettings {
                Timeout = TimeSpan.FromSeconds (5),
                Interval = TimeSpan.FromSeconds (1)
            };
            // The tooltip on bend 1's header is found by the text Coining; its parent is dumped
            // and compared before the punch collision is checked again.
            var obj = Utils.FindTooltip ("Coining");
            Utils.DumpAutomationElement (obj.Parent);
            Assert.AreTextFilesEqual (tData + @"BendTooling/ErrorDetection/Test_C146515/coiningToolTip.txt", tempPath + "temp.txt");
            Utils.MouseMove (new System.Drawing.Point (X, punchY));
            Assert.IsNotNull (Utils.FindTooltip ("Punch collides with part (punch tip angle more than bend interior angle)"), "Tool tip not displayed.");
            // Clicking bend 1 with the extra true argument opens its panel; the first combo box
            // set to 1 must lead to the die tip-angle collision on the Die row.
            Utils.MouseClick (bend1, true);
            var bend1Bot = Utils.WaitForGlob (main);
            Assert.IsNotNull (bend1Bot, "Bend 1 glob not opened.");
            var selectElement = bend1Bot.FindAllChildren (a => a.ByControlType (ControlType.ComboBox))[0].AsComboBox ();
            selectElement.Select ("1");
            selectElement.Collapse ();
            Utils.MouseMove (new System.Drawing.Point (X, dieY));
            Assert.IsNotNull (Utils.FindTooltip ("Die collides with part (die angle more than bend interior angle)"), "Tool tip not displayed.");
        }

        [Test (4513, "C40466: Flux should report BG-Die collision", Type = TestType.PGOnly)]
        public void Test_C200673 () {
            var main = Utils.OpenFile (Utils.tData + @"C200673.fxdiag");
            var nav = Utils.ExpandBendNavigator ();
            // R2's column in the Die row of the saved file must show the back-gauge and die
            // collision.
            var X = nav.FindFirstDescendant (a => a.ByName ("R2")).GetClickablePoint ().X;
            var Y = nav.FindFirstDescendant (a => a.ByName ("Die")).GetClickablePoint ().Y;
            Utils.MouseMove (new System.Drawing.Point (X, Y));
            Assert.IsNotNull (Utils.FindTooltip ("Back-gauge collides with die"), "Tool tip not displayed.");
        }

        [Test (4517, "Machine overload error for Delem - Flux should report machine overload error if the TBS calculated press force > tonnage of the machine", Type = TestType.DevOnly)]
        public void Test_C145240 () {
            // Uses a temporary machine with empty configuration text; it is disposed when the
            // block ends, even when an assertion fails.
            using (var machine = new Utils.TmpMachine ("120436", "", "")) {
                Utils.OpenFile (tData + "C145240.geo");
                Utils.Type ('b');
                var nav = Utils.ExpandBendNavigator ();
                var bend1Y = nav.FindFirstDescendant (a => a.ByText ("1")).GetClickablePoint ();
                Utils.MouseMove (bend1Y);
                // The header tooltip is found by its 1101 kN text and compared as a dump, and the
                // Machine row must show 110.1%.
                var toolTip = Utils.FindTooltip ("1101 kN");
                Utils.DumpAutomationElement (toolTip.Parent);
                Assert.AreTextFilesEqual (tData + @"BendTooling/ErrorDetection/C145240/test.txt", tempPath + "temp.txt");
                var X = nav.FindFirstDescendant (a => a.ByText ("1")).GetClickablePoint ().X;
                var Y = nav.FindFirstDescendant (a => a.ByText ("Machine")).GetClickablePoint ().Y;
                Utils.MouseMove (new System.Drawing.Point (X, Y));
                Assert.IsNotNull (Utils.FindTooltip ("Machine overload (110.1%)"), "Tool tip not displayed.");
                // After reopening with thickness 2 and coining, the stored bend 1 header point is
                // reused without expanding the navigator again, so this step depends on the layout
                // staying the same.
                var main = Utils.OpenFile (tData + "C145240.geo");
                Utils.SetThickness (2);
                Utils.SelectBendline (1);
                var glob = Utils.WaitForGlob (main);
                Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Bend-line")), "");
                var selectElement = glob.FindFirstChild (a => a.ByClassName ("ComboBox")).AsComboBox ();
                Assert.IsNotNull (selectElement, "Processing dropdown not displayed");
                var t = selectElement.SelectedItem;
                Assert.AreEqual (t.Name, "Standard");
                selectElement.Select ("Coining");
                Utils.Type (Utils.KeyShort.ESCAPE);
                Utils.Type ('b');
                Utils.MouseMove (bend1Y);
                // The coining run must show 1750 kN and 175%; together with 1101 kN at 110.1%, the
                // force and the percentage change in the same ratio.
                toolTip = Utils.FindTooltip ("1750 kN");
                Utils.DumpAutomationElement (toolTip.Parent);
                Assert.AreTextFilesEqual (tData + @"BendTooling/ErrorDetection/C145240/test1.txt", tempPath + "temp.txt");
                Utils.MouseMove (new System.Drawing.Point (X, Y));
                Assert.IsNotNull (Utils.FindTooltip ("Machine overload (175%)"), "Tool tip not displayed.");
            }
        }

        [Test (2144, "Confirmation dialog should not be displayed on generating NC code if all errors are masked", Type = TestType.DevOnly)]
        public void Test_C146496 () {
            var main = Utils.PerformBendTech (tData + @"bendtooling/errordetection/C146496.geo");
            var nav = Utils.ExpandBendNavigator ();
            var bend1Y = nav.FindFirstDescendant (a => a.ByText ("1")).GetClickablePoint ();
            // Clicks bend 1's header to open its panel. Mask Errors is reached through Advanced
            // only when it is not already visible, and then clicked.
            Utils.MouseClick (bend1Y);
            var glob = Utils.WaitForGlob (main);
            Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Bend 1")), "Bend glob not opened.");
            if (glob.FindFirstDescendant (a => a.ByName ("Mask Errors")) == null)
                glob.FindFirstChild (a => a.ByName ("Advanced")).Click ();
            glob.FindFirstDescendant (a => a.ByName ("Mask Errors")).Click ();
            var bend2Y = nav.FindFirstDescendant (a => a.ByText ("2")).GetClickablePoint ();
            // Clicking bend 2's header replaces the content of the same panel, which must now be
            // titled Bend 2, and its errors are masked the same way.
            Utils.MouseClick (bend2Y);
            Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Bend 2")), "Bend glob not opened.");
            if (glob.FindFirstDescendant (a => a.ByName ("Mask Errors")) == null)
                glob.FindFirstChild (a => a.ByName ("Advanced")).Click ();
            glob.FindFirstDescendant (a => a.ByName ("Mask Errors")).Click ();
            glob.FindFirstChild ().Click ();
            // With both bends masked, generating NC code must not show an element named ?, the
            // confirmation dialog this test checks for.
            main.FindFirstDescendant (a => a.ByName ("nc-code")).Click ();
            Assert.True (main.FindFirstDescendant (a => a.ByName ("?")) == null, "Confirmation dlg displayed");
        }

        [Test (5015, "Verify tools are not used in a machine with different valencies ( no adapters available)", Type = TestType.PGOnly)]
        public void Test_C84306 () {
            using (var machine = new Utils.TmpMachine ("1520001", "", "")) {
                var main = Utils.PerformBendTech (tData + @"00.01.dxf", "1520001");
                var nav = Utils.ExpandBendNavigator ();
                // Point is a value type, so changing bend1.Y only moves this local copy; bend 1's
                // X is combined with the Punch row and then with the Die row.
                var bend1 = nav.FindFirstDescendant (a => a.ByName ("1")).GetClickablePoint ();
                Utils.MouseClick (bend1);
                bend1.Y = nav.FindFirstDescendant (a => a.ByName ("Punch")).GetClickablePoint ().Y;
                Utils.MouseMove (bend1);
                Assert.IsNotNull (Utils.FindTooltip ("No Punch"), "No Punch error is not displayed");
                bend1.Y = nav.FindFirstDescendant (a => a.ByName ("Die")).GetClickablePoint ().Y;
                Utils.MouseMove (bend1);
                Assert.IsNotNull (Utils.FindTooltip ("No Die"), "No Die error is not displayed");
                // Recompute is run and confirmed through the mOK button. The navigator and points
                // are then found again, and both missing-tool errors must still be shown.
                main.FindFirstDescendant (a => a.ByName ("recompute")).Click ();
                main.FindFirstDescendant (a => a.ByAutomationId ("mOK")).Click ();
                nav = Utils.ExpandBendNavigator ();
                bend1 = nav.FindFirstDescendant (a => a.ByName ("1")).GetClickablePoint ();
                Utils.MouseClick (bend1);
                bend1.Y = nav.FindFirstDescendant (a => a.ByName ("Punch")).GetClickablePoint ().Y;
                Utils.MouseMove (bend1);
                Assert.IsNotNull (Utils.FindTooltip ("No Punch"), "No Punch error is not displayed");
                bend1.Y = nav.FindFirstDescendant (a => a.ByName ("Die")).GetClickablePoint ().Y;
                Utils.MouseMove (bend1);
                Assert.IsNotNull (Utils.FindTooltip ("No Die"), "No Die error is not displayed");
            }
        }

        [Test (2146, "'Bend aids missing' warning should not be reported when bend aid is enabled and engaged with the part", Type = TestType.DevOnly)]
        public void Test_C123240 () {
            // Machine text with only bend aid slot 1 fitted, the reverse of the earlier bend-aid
            // tests.
            var mcDef = @"[Data]
Version = 3
Name = 5130 6A B23
BendGuard = 1
ACBClassic = 0
ACBWireless = 0
ACBLaser = 1
BendAid0=NIL
BendAid1=B23_5085
IAxis = 2
Version=4
FastPressSpeed=0
Toolmaster=0";
            using (var machine = new Utils.TmpMachine ("120067", "", mcDef)) {
                var main = Utils.MainWin;
                Utils.OpenFile (tData + @"BendAid\c123231.fx");
                Utils.Type ("b");
                var nav = Utils.ExpandBendNavigator ();
                var X = nav.FindFirstDescendant (a => a.ByName ("2")).GetClickablePoint ().X;
                var Y = nav.FindFirstDescendant (a => a.ByName ("Bend-Aid")).GetClickablePoint ().Y;
                Utils.MouseClick (X, Y);
                var glob = Utils.WaitForGlob (main);
                Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Bend Aid • #2")), "Bend Aid glob not opened");
                // The first combo box of bend aid #2 must show 1 and is switched to 2 before the
                // position is set to 1577.
                var aID = glob.FindFirstChild (a => a.ByClassName ("ComboBox")).AsComboBox ();
                Assert.AreEqual (aID.SelectedItem.Name, "1");
                aID.Select ("2");
                var accordion = glob.FindFirstChild (a => a.ByName ("Position (Z, R)"));
                var children = glob.FindAllChildren ().ToList ();
                var text = children.ElementAt (children.IndexOf (accordion) + 3).AsTextBox ();
                text.Text = "1577";
                Utils.Type (Utils.KeyShort.RETURN);
                Utils.MouseMove (new System.Drawing.Point (0, 0));
                Utils.MouseMove (X, Y);
                // This time the warning must be absent: FindTooltip has to return null for Bending
                // aids missing.
                Assert.True (Utils.FindTooltip ("Bending aids missing") == null);
            }
        }

        [Test (2147, "Flux should report part collision with Toolmaster / Docking Station", Type = TestType.DevOnly)]
        public void Test_C214210 () {
            var main = Utils.OpenFile (Utils.tData + @"bendtooling/Errordetection/C214210.fxdiag");
            // Dumps the whole bend plan to temp.txt, which is then compared with a stored text
            // file instead of hovering any cell.
            Utils.DumpBendTech ();
            Assert.AreTextFilesEqual (tData + @"bendtooling/Errordetection/C214210.txt", tempPath + "temp.txt");
        }

        [Test (2149, "Flux detects and reports gripper - table collision", Type = TestType.DevOnly)]
        public void Test_C214159 () {
            Utils.OpenFile (Utils.tData + @"bendtooling/errordetection/C214159.fxdiag");
            var nav = Utils.ExpandBendNavigator ();
            // R1's column in the Gripper row must report the gripper and machine table collision.
            var X = nav.FindFirstDescendant (a => a.ByName ("R1")).GetClickablePoint ().X;
            var Y = nav.FindFirstDescendant (a => a.ByName ("Gripper")).GetClickablePoint ().Y;
            Utils.MouseMove (new System.Drawing.Point (X, Y));
            Assert.IsNotNull (Utils.FindTooltip ("Gripper collides with machine table"), "Tool tip not displayed.");
        }

        [Test (2168, "Flux should show part-part collision warning for 2 flanges collision", Type = TestType.DevOnly)]
        public void Test_C165611 () {
            Utils.OpenFile (Utils.tData + @"bendtooling/errordetection/C165611.fx");
            var nav = Utils.ExpandBendNavigator ();
            // Bend 5's column in the Part row must report the two-flange collision during bending.
            var X = nav.FindFirstDescendant (a => a.ByName ("5")).GetClickablePoint ().X;
            var Y = nav.FindFirstDescendant (a => a.ByName ("Part")).GetClickablePoint ().Y;
            Utils.MouseMove (new System.Drawing.Point (X, Y));
            Assert.IsNotNull (Utils.FindTooltip ("Flanges collide during bending"), "Tool tip not displayed.");
        }
    }
}
