/*
 * UI automation tests that drive the running Flux application through FlaUI to check fold
 * technology on specific machines. Most tests start with Utils.PerformFoldTech on a part file and
 * a machine number, then open the bend navigator and a bend's "glob" panel and change its
 * controls. They then assert on the visible UI state, on generated NC, simulation or XML output
 * compared with reference files under tData, or that Flux did not crash. Paths such as tData,
 * tempPath and fluxDataPath come from the partial class. Tests needing special machine settings
 * create a Utils.TmpMachine in a using scope, so its disposal runs when the scope exits, even
 * after a failed assertion.
 */
using FlaUI.Core.AutomationElements.PatternElements;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Definitions;
using Flit;
using System.Linq;
using System.Xml.Linq;
using System.Threading;
using FlaUI.Core.Conditions;

namespace FluxTester
{
    partial class FoldTech
    {
        /// <summary>
        /// Opens the blank-holder glob for bend 2, checks that the ENW300 hem option is enabled,
        /// switches to an ENW tool and back, then compares the dumped NC code with the stored
        /// reference.
        /// </summary>
        [Test (2152, "Flux should not use ENW tools other than ENW300 for Hem bend", Type = TestType.Unit)]
        public void Test_C202401 ()
        {
            var elem = Utils.PerformFoldTech (tData + $"C202401.geo", "112004", "");
            var nav = Utils.ExpandBendNavigator();

            // The second click combines the X of bend "2" with the Y of the "Blank-holder" row,
            // which targets the navigator cell where that bend's column meets that row.
            var pos = nav.FindFirstDescendant(x => x.ByName("2")).GetClickablePoint();
            var pos2 = nav.FindFirstDescendant(x => x.ByName("Blank-holder")).GetClickablePoint().Y;
            Utils.MouseClick(pos, false);
            Utils.MouseClick(pos.X, pos2, true);

            AutomationElement glob = Utils.WaitForGlob();
            Assert.IsNotNull(glob.FindFirstChild (a => a.ByName("BH: Bend 2")), "BH glob not opened");
            // "Horn Retract" is visible only in the expanded advanced section, so "Advanced" is
            // clicked only when it is missing; an unconditional click could collapse a section
            // that is already open.
            if (glob.FindFirstChild(a => a.ByName("Horn Retract")) == null)
                glob.FindFirstChild(a => a.ByName("Advanced")).Click();
            Assert.True(glob.FindFirstChild (a => a.ByName ("Hem with ENW300")).IsEnabled);

            // now change core composition to ENW tool
            var cb = glob.FindAllChildren(a => a.ByControlType(ControlType.ComboBox))[0].AsComboBox();
            Assert.AreEqual(cb.SelectedItem.Name, "Core composition");
            cb.Select("ENW tool");
            // The glob is fetched again after the selection so that later lookups see the children
            // rebuilt for the ENW tool, including the tool combo at index 1.
            glob = Utils.WaitForGlob();
            var cb1 = glob.FindAllChildren(a => a.ByControlType(ControlType.ComboBox))[1].AsComboBox();
            cb1.Select("ENW120"); // use 120 because ENW300 adds 0.7 hem pre-fold bend

            // The composition combo is looked up again, not reused, because the glob was
            // refetched. Restoring "Core composition" means the NC reference reflects the state
            // after this round trip.
            cb = glob.FindAllChildren(a => a.ByControlType(ControlType.ComboBox))[0].AsComboBox();
            cb.Select("Core composition");

            // now close the globe
            glob.FindFirstChild().Click();
            // DumpFoldTech writes temp.nc under tempPath, which is then compared line by line as
            // text with the stored C202401.nc.
            Utils.DumpFoldTech ("");
            Assert.AreTextFilesEqual(tData + "C202401.nc", tempPath + "temp.nc");
        }

        [Test (2160, "B34 and B32: incorrect unload rotation center reference system", Type = TestType.Unit)]
        public void Test_C200489 ()
        {
            // The finally block deletes machine 112003's settings.curl and the generated XML and
            // reloads that machine through a script. This runs even when an assertion fails, so
            // later tests do not inherit these settings.
            try
            {
            var elem = Utils.PerformFoldTech (tData + $"C200489.dxf", "112003",
                                                                        "(FoldCAMSettings){ UsingKB40:True TBCPusher:True OpDefault:{ FGXSlack:0.05 } ZBWConfig:{ BGInstalled:True  AlwaysTryRecenter:False } }");
            var nav = Utils.ExpandBendNavigator();
            var exp = nav.FindFirstDescendant (x => x.ByText ("U"));
            Utils.MouseClick (exp.GetClickablePoint(), true);
            AutomationElement glob = Utils.WaitForGlob (elem);
            Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Unloading")), "Unloading glob not opened");
            var rot = glob.FindFirstChild (a => a.ByName ("Rotation"));
            var list = glob.FindAllChildren().ToList();
            // The rotation value box is taken as the third child after the "Rotation" label in the
            // glob's child order. For example, a label at index 10 gives index 13, so a change in
            // layout would pick a different control.
            var item = list[list.IndexOf(rot) + 3];
            item.AsTextBox().Text = "90";
            Utils.Type (Utils.KeyShort.RETURN);
            Utils.GenerateXML ();
            // Utils.GenerateXML is expected to write the part's XML under Output/Code.
            // RotationCenterZ is compared as a string, so only the exact text "399" passes.
            var doc = XElement.Load (fluxDataPath + "/Output/Code/C200489.xml");
            var vall = doc.Element ("UnloadingPhaseInformation").Element ("RotationCenterZ");
            var xval = vall.Value;
            Assert.True (xval == "399", "xVal == \"399\"");
            }
            finally
            {
                System.IO.File.Delete (fluxDataPath + "machine/112003/settings.curl");
                System.IO.File.Delete (fluxDataPath + "/Output/Code/C200489.xml");
                Utils.RunScriptWithOutput ($"Flux.FoldMachine.Reload (112003); var result = \"done\";");
            }
        }

        [Test (5029, "Changing Fold machine after tooling", Type = TestType.Widget)]
        public void Test_C214236()
        {
            // Any parts already open are closed first when Flux is running, so the part list holds
            // only the part folded here.
            if (Utils.IsRunning())
                Utils.CloseAllParts ();
            // The part is folded on machine 112003 inside the 112004 temporary-machine scope and
            // then moved to 112004 through the prompt box.
            using (new Utils.TmpMachine ("112004")) {
                var elem = Utils.PerformFoldTech (tData + $"00.01.dxf", "112003");
                var t = Utils.MainWin.FindFirstChild (a => a.ByClassName ("ScrollViewer"));
                // The entry is found by the part name "00.01", and the click lands 5 pixels inside
                // its bottom-right corner, which opens the machine prompt box.
                var t2 = t.FindAllChildren ().First (a => a.Name.Contains ("00.01"));
                var r = t2.BoundingRectangle;
                Utils.MouseClick (r.X + r.Width - 5, r.Y + r.Height - 5, false);
                // find the text box with fold machine and give new machine number
                var tb = t.FindFirstChild (a => a.ByClassName ("FXPromptBox")).FindFirstChild (a => a.ByControlType (ControlType.Edit)).AsTextBox ();
                tb.Text = "112004";
                Utils.Type (Utils.KeyShort.RETURN);
                // A fixed 300 ms pause gives the list time to rename the entry. The assertion then
                // expects the exact new label, including material, thickness and machine text.
                Thread.Sleep (300);
                Assert.IsNotNull (t.FindFirstChild (a => a.ByName ("00.01 • DC01 • 2.5mm • TBC-7020 B37")), "Fold machine is not changed");
            }
        }

        /// <summary>
        /// Opens the gripper glob for the folded part and checks that the "Gripper" combo accepts
        /// and shows "2-Surface Magnet".
        /// </summary>
        [Test (5030, "Changing gripper by opening Gripper glob", Type = TestType.Widget)]
        public void Test_C214237 ()
        {
            // generate the code with a gripper
            var elem = Utils.PerformFoldTech (tData + $"00.01.dxf", "112003");
            Utils.SelectFoldGripper();
            AutomationElement glob = Utils.WaitForGlob();
            Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Gripper: L1")), "Gripper glob is not opened");
            // change gripper
            var eb = glob.FindFirstChild (a => a.ByAutomationId ("Gripper")).AsComboBox();
            eb.Select ("2-Surface Magnet");
            Assert.AreEqual(eb.SelectedItem.Name, "2-Surface Magnet");
        }

        /// <summary>
        /// With temporary machine 112004, selecting the back gauge must open a glob that contains
        /// the "Loading" stage.
        /// </summary>
        [Test(5031, "Clicking Pliers should open Loading stage of Fold navigator in B37 and B43 machines", Type = TestType.Widget)]
        public void Test_C214238()
        {
            using (new Utils.TmpMachine ("112004")) {
                Utils.PerformFoldTech (tData + $"00.01.dxf", "112004");
                Utils.SelectBackGauge();
                var glob = Utils.WaitForGlob();

                Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Loading")), "Loading stage of fold navigator is not opened");
            }
        }

        [Test (2165, "Flux should not crash with the B43 part", Type = TestType.Integration)]
        public void Test_C167980 ()
        {
            // Loads a saved diagnostic file instead of folding a part, then opens bends 6 and 7
            // around a blank-holder click. The test passes only if Flux has not crashed.
            Utils.OpenFile (tData + $"C167980.fxdiag", false);
            var nav = Utils.ExpandBendNavigator ();
            nav.FindFirstDescendant (a => a.ByText ("6")).DoubleClick(false);
            Utils.MouseClickAtNavigator ("6", "Blank-holder");
            nav.FindFirstDescendant (a => a.ByText ("7")).DoubleClick(false);
            Assert.False (Utils.FluxCrashed ());
        }

        [Test (4038, "C10391: Flux should output BY axis movement", Type = TestType.Integration)]
        public void Test_C120072 ()
        {
            // Folds the part on machine 110001 and checks the resulting fold code against the
            // stored reference NC.
            Utils.PerformFoldTech (tData + $"Test_C120072/C10391.dxf", "110001");
            Utils.CheckFoldCode (tData + $"Test_C120072/C10391.nc");
        }

        [Test (4039, "C35598: Part manipulator moves out of the table during part unloading", Type = TestType.Integration)]
        public void Test_C162411 ()
        {
            // Sets the unload rotation to 180 in the unloading glob, then checks both the NC code
            // and the simulation output against references.
            var elem = Utils.PerformFoldTech (tData + $"Test_C162411/test1.geo", "112003");
            var nav = elem.FindFirstChild ("Navigator");
            nav.FindFirstDescendant (a => a.ByText ("U")).DoubleClick();
            var glob = Utils.WaitForGlob ();
            Assert.IsNotNull (glob, "Unloading glob is not opened");
            glob.FindFirstChild ("UnloadRotate").AsTextBox ().Text = "180";
            Utils.Type (Utils.KeyShort.RETURN);
            Utils.CheckFoldCode (tData + $"Test_C162411/C162411.nc");
            Utils.CheckFoldSim (tData + $"Test_C162411/C162411.sim");
        }

        [Test (4040, "C27784: Representation of blank holder in simulation is incorrect", Type = TestType.Integration)]
        public void Test_C200459 ()
        {
            Utils.PerformFoldTech (tData + $"Test_C200459/C27784.dxf", "112003");
            var nav = Utils.ExpandBendNavigator();
            // The context is passed by ref, so CheckRetractHorns can update the state it carries
            // from bend 4 to bend 8.
            var context = new NavigatorContext { nav = nav };
            foreach (var s in new[] { "4", "8" })
                CheckRetractHorns (s, ref context);
            Utils.CheckFoldSim (tData + $"Test_C200459/C27784.sim");
            Utils.CheckFoldCode (tData + $"Test_C200459/C27784.nc");
        }

        [Test (4041, "C40384: FZ50 removed from NC code in B37 and B43 machines", Type = TestType.Integration)]
        public void Test_C200694 ()
        {
            // Each machine in turn reruns the fold on the same part, dumps the code to temp.nc and
            // waits for the file to exist. The text must not contain "FZ50|" for any machine.
            var machines = new[] { "112003", "110005" };
            var file = tempPath + "temp.nc";
            foreach (var machine in machines) {
                Utils.PerformFoldTech (tData + $"C40384.fx", machine);
                Utils.DumpFoldTech ();
                Utils.WaitForFileExists ();
                var text = System.IO.File.ReadAllText (file);
                Assert.False (text.Contains ("FZ50|"), "FZ50 does not exist in NC code");
            }
        }

        [Test (4042, "B43: Pusher should be active with feasible part", Type = TestType.Integration)]
        public void Test_C201305 ()
        {
            // This temporary machine is disposed at the end of the test, so its settings stay
            // active only while the test runs.
            using var f = new Utils.TmpMachine ("112005", "(FoldCAMSettings){TBCPusher:True ZBWConfig:{ BGInstalled:True }}");
            Utils.PerformFoldTech (tData + $"C42135.dxf" );
            var nav = Utils.ExpandBendNavigator ();
            nav.FindFirstDescendant (a => a.ByText ("5")).Click();
            Utils.MouseClickAtNavigator ("5", "Gauging") ;
            var glob = Utils.WaitForGlob ();
            // Recenter (FZ38) is switched on first. "Use pusher" is read only after the Gauging
            // section is expanded, clicking its header when the option is not yet visible.
            var tb = glob.FindFirstChild (a => a.ByName ("Recenter (FZ38)")).AsToggleButton ();
            tb.ToggleState = ToggleState.On;
            if (glob.FindFirstChild (a => a.ByName ("Use pusher")) == null)
                glob.FindFirstChild (a => a.ByName ("Gauging")).Click();

            // The pusher toggle is looked up through Utils.FindElement, because it may appear only
            // after the expansion click.
            var state = Utils.FindElement (() => glob.FindFirstChild (a => a.ByName ("Use pusher")), 0.2).AsToggleButton ();
            Assert.True (state.ToggleState == ToggleState.On, "Pusher is enabled");
        }

        [Test (4043, "C42384: Flux should not crash when auto-place is selected for a part", Type = TestType.Integration)]
        public void Test_C202429()
        {
            // setting specific machine from setting curl
            using (new Utils.TmpMachine ("112003", "(FoldCAMSettings) { TBCPusher:True ZBWConfig:{ BGInstalled:True  AlwaysTryRecenter:True } }")) {
                var elem = Utils.PerformFoldTech (tData + $"C42384.fx", "112003");
                var nav = Utils.ExpandBendNavigator ();
                AutomationElement glob = null;
                // Each tuple pairs a bend number with the expected pusher state: on for bend 1 and
                // off for bend 2. glob is declared outside the loop, so afterwards it still holds
                // bend 2's glob.
                foreach (var(bendNo, state) in new[] { ("1", true), ("2", false) }) {
                    nav.FindFirstDescendant (a => a.ByName (bendNo)).Click();
                    Utils.MouseClickAtNavigator (bendNo, "Gauging");
                    // The glob is located by its "Glob" automation id under the fold element
                    // rather than through Utils.WaitForGlob.
                    glob = Utils.FindElement (() => elem.FindFirstChild (a => a.ByAutomationId ("Glob")), 0.2);
                    if (glob.FindFirstChild (a => a.ByName ("Use pusher")) == null)
                        glob.FindFirstChild (a => a.ByName ("Gauging")).Click();
                    // The condition requires both the name and the CheckBox class, so another
                    // element also named "Use pusher" is not taken for the toggle.
                    var pusher = Utils.FindElement (() => glob.FindFirstChild (a => a.ByName ("Use pusher").And (a.ByClassName ("CheckBox"))), 0.2).AsToggleButton ().IsToggled;

                    Assert.True (pusher == state, "Pusher usage is not correct");
                }
                // click on auto-place (last button of the glob)
                nav.FindFirstDescendant (a => a.ByName ("1")).Click();
                Utils.MouseClickAtNavigator ("1", "Gauging");
                nav.FindFirstDescendant (a => a.ByName ("2")).Click();
                var but = glob.FindAllChildren (x => x.ByControlType (ControlType.Button)).Last ().AsButton ();
                Assert.IsNotNull (but.FindFirstChild (a => a.ByText ("Auto-Place")), "Auto-Place button is not found");
                but.Invoke ();
                Assert.False (Utils.FluxCrashed ());
            }
        }

        [Test (4044, "C41775: Enabling and disabling pre-bend changes fold strategy", Type = TestType.Integration)]
        public void Test_C202430 ()
        {
            // Opens bend 6's glob, expects the X-Feed strategy, turns pre-bending on and off
            // again, and expects the strategy to still be X-Feed.
            AutomationElement glob;
            // fold a part
            var elem = Utils.PerformFoldTech (tData + $"C10098.dxf", "112003");
            var nav = elem.FindFirstChild ("Navigator");
            // double click on a bend to open the globe
            nav.FindFirstDescendant (a => a.ByText ("6")).DoubleClick ();
            glob = Utils.WaitForGlob ();
            var cb = glob.FindFirstChild ("FoldStrokeStrategy").AsComboBox ();
            Assert.IsNotNull (cb, "Strategy selection combo box not found");
            Assert.True (cb.SelectedItem.Text == "X-Feed", "X-Feed strategy is used");
            var check = glob.FindFirstChild (a => a.ByName ("Pre-bending").And (a.ByControlType (ControlType.CheckBox))).AsCheckBox ();
            check.Click();                       
            // The null-conditional skips the click when no "Manual bend" prompt is shown after
            // pre-bending is enabled.
            elem.FindFirstDescendant (a => a.ByText ("Manual bend"))?.Parent.FindFirstChild (a => a.ByControlType (ControlType.Button)).Click();       // button need to be used for manual bend
            check.IsChecked = false;
            // The strategy combo is fetched again so the assertion reads its state after
            // pre-bending was switched off.
            cb = glob.FindFirstChild ("FoldStrokeStrategy").AsComboBox ();
            Assert.IsNotNull (cb, "Strategy selection combo box not found");
            Assert.True (cb.SelectedItem.Text == "X-Feed", "X-Feed strategy is used");
        }

        [Test(4045, "C44455: Workflow panel should not open in KB40 pallet page", Type = TestType.Integration)]
        public void Test_C239420()
        {
            // Temporary settings for machine 112003 enable KB40 and the fold robot, with both ZBW
            // positions set to Backward.
            var s = "(FoldCAMSettings){ UsingKB40:True  HasFoldRobot:True  OpDefault:{ FGXSlack:0.05 } ZBWConfig:{ BGInstalled:True  ZbwBLPosition:Backward  ZbwBRPosition:Backward }}";
            using var file = new Utils.TmpMachine("112003", s);
            var elem = Utils.PerformFoldTech(tData + $"00.01.dxf");
            Utils.Type('k'); // move to single part page
            // Waits for the "stations" item in the command bar as proof that the KB40 pallet page
            // is shown, failing with the given message if it never appears.
            Utils.FindElement(() => Utils.MainWin.FindFirstChild("CmdBar").FindFirstChild(a => a.ByName("stations")), 0.2, 5d, true, "KB40 pallet page not found");
            Utils.Type('w'); // show workflow panel
            Assert.True(elem.FindFirstChild("WorkflowPanel") == null, "Workflow panel is NOT displayed");
        }

        [Test (5502, "99% pre-bend for 90-degree bends", Type = TestType.Unit)]
        public void Test_C214489()
        {
            // The tooltip must show a pre-bend range ending at 89.1, which is 99% of 90 (0.99 × 90
            // = 89.1).
            var elem = Utils.PerformFoldTech (tData + $"00.01.dxf", "112003");
            var nav = Utils.ExpandBendNavigator ();
            nav.FindFirstDescendant (x => x.ByText ("1")).DoubleClick();
            var glob = Utils.WaitForGlob ();
            glob.FindFirstChild (a => a.ByName ("Pre-bending").And (a.ByControlType (ControlType.CheckBox))).AsCheckBox ().Click ();       // check box need to be clicked for prebend bend
            elem.FindFirstDescendant (a => a.ByText ("Manual bend"))?.Parent.FindFirstChild (a => a.ByControlType (ControlType.Button)).Click();  // button need to be clicked for manual bend
            var cntrl = elem.FindFirstDescendant (a => a.ByAutomationId ("PrebendAngle")).GetClickablePoint ();
            Utils.MouseMove (cntrl);
            Assert.IsNotNull (Utils.FindTooltip ("0  ►  89.1"), "tool tip not displayed");
            // Entering 89.2, just above that limit, must leave the box reading 89.1 after Return,
            // as the assertion below requires.
            glob.FindFirstChild ("PrebendAngle").AsTextBox().Text = "89.2";
            Utils.Type (Utils.KeyShort.RETURN);
            Assert.AreEqual (glob.FindFirstChild ("PrebendAngle").AsTextBox().Text, "89.1");
        }
    }
}
