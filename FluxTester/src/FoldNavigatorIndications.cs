/*
 * UI tests that load parts into the fold view and check what the bend navigator reports for chosen
 * stages and rows. Most tests follow one path: PerformFoldTech loads a file, ExpandBendNavigator
 * returns the grid, and the X of a column label is combined with the Y of a row label to hover one
 * cell. The test then asserts that a tooltip with the expected text is found. Some tests first
 * edit values in a glob, change the tool inventory, or pass a settings string and undo it in a
 * finally block. The nested fixture turns an experimental off-center flag on for its own tests and
 * checks through a shared chain of helpers: ShiftPartCenter, then CheckErrOffCenter and its two
 * wrappers.
 */
using System;
using System.Drawing;
using System.Linq;
using System.IO;

using FlaUI.Core.WindowsAPI;
using FlaUI.Core.Capturing;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Tools;
using FlaUI.Core.Definitions;

using Flit;



namespace FluxTester
{
    using static Utils;

    /// <summary>
    /// Fixture whose static PreSetup, marked FixtureInitialize, calls ResetFluxData (false). Its
    /// Setup and TearDown methods have empty bodies, so every test builds all of its own state
    /// through PerformFoldTech or OpenFile.
    /// </summary>
    [TestFixture (2001, "Fold Navigator Indications", Module = "Fold Tech")]
    class FoldNavigatorIndications
    {
        [TestInitialize]
        public void Setup ()
        {
        }

        [FixtureInitialize]
        public static void PreSetup ()
        {
            // Tests here start from whatever this reset leaves. The nested PartOffCenter fixture
            // makes the same call in its own PreSetup before it changes its experimental flag.
            ResetFluxData (false);
        }

        [FixtureCleanUp]
        public void TearDown ()
        {
        }

        [Test(2021, "Flane-Flange collision is indicated", Type = TestType.UITest)]
        public void Test_C30061 ()
        {
            // PerformFoldTech gets the path built from tData and the file name, plus a second
            // string argument. Every check after this goes through the navigator element that
            // ExpandBendNavigator returns.
            var foldBuilder = PerformFoldTech (tData + "FR1749820_A_FLUX.dxf", "112003");
            var navigator = ExpandBendNavigator ();
            // The navigator is treated as a grid. A column is found by its stage label text and a
            // row by its row label text, so only the X of the column label and only the Y of the
            // row label are kept. If a label is missing, FindFirstDescendant returns null and the
            // chained GetClickablePoint call throws, which fails the test before any hover.
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("6")).GetClickablePoint ().X;
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Flange")).GetClickablePoint ().Y;
            // Example: if label '6' is clickable at (410, 220) and 'Flange' at (95, 515), the
            // pointer moves to (410, 515). That is the cell where bend 6 crosses the Flange row,
            // and the tooltip shown there is what the next line checks.
            MouseMove (new Point (sPos, bPos));
            // The assert checks only that FindTooltip returns a non-null element for this exact
            // text. The message string is what gets reported when nothing with that text is found.
            Assert.IsNotNull (FindTooltip ("Collision between two flanges in this part"), "Tool tip not displayed.");
        }

        [Test(2022, "Blank holder - part collision is indicated", Type = TestType.UITest)]
        public void Test_C30062 ()
        {
            // Bend 5 on the Blank-holder row must name the upper blank-holder. Test_C118719 hovers
            // the same row label on another file and expects the lower blank-holder text, so only
            // the tooltip text tells the two cases apart.
            var foldBuilder = PerformFoldTech (tData + "C30062.fx", "");
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("5")).GetClickablePoint ().X;
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Blank-holder")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bPos));
            Assert.IsNotNull (FindTooltip ("Collision with upper blank-holder"), "Tool tip not displayed.");
        }

        [Test(2023, "Blade - part collision is indicated", Type = TestType.UITest)]
        public void Test_C30063 ()
        {
            // The column X still comes from the label '5'. If the part's bend numbering changes, a
            // different cell is hovered and the expected text no longer matches.
            var foldBuilder = PerformFoldTech (tData + "03.02.dxf", "110001");
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("5")).GetClickablePoint ().X;
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Blade")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bPos));
            Assert.IsNotNull (FindTooltip ("Collision with folding blade"), "Tool tip not displayed.");
        }

        [Test(2024, "Lower BH - part collision is indicated", Type = TestType.UITest)]
        public void Test_C118719 ()
        {
            // Bend 3 on the Blank-holder row is the counterpart of the check in Test_C30062. Here
            // the expected text names the lower blank-holder instead of the upper one.
            var foldBuilder = PerformFoldTech (tData + "30_P00061.dxf", "110001");
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("3")).GetClickablePoint ().X;
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Blank-holder")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bPos));
            Assert.IsNotNull (FindTooltip ("Collision with lower blank-holder"), "Tool tip not displayed.");
        }

        /// <summary>
        /// Columns can carry stage labels such as R1 as well as bend numbers. Here the X of R1 is
        /// crossed with the Part-handling row.
        /// </summary>
        [Test(2025, "Part rotation out of table error should be reported when the edges of the part go out of the table during rotation", Type = TestType.UITest)]
        public void Test_C150557 ()
        {
            var foldBuilder = PerformFoldTech (tData + "7020-sizeOK.geo", "112004");
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("R1")).GetClickablePoint ().X;
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Part-handling")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bPos));
            Assert.IsNotNull (FindTooltip ("Part rotation out of table"), "Tool tip not displayed.");
            // The whole flow runs a second time with another file and another second argument. The
            // navigator is fetched again instead of reused, so the second hover uses positions
            // from the newly loaded job. Both runs expect the same text.
            foldBuilder = PerformFoldTech (tData + "7030-sizeOK.fx", "112003");
            navigator = ExpandBendNavigator ();
            sPos = navigator.FindFirstDescendant (cf => cf.ByText ("R1")).GetClickablePoint ().X;
            bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Part-handling")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bPos));
            Assert.IsNotNull (FindTooltip ("Part rotation out of table"), "Tool tip not displayed.");
        }
        //<summary>Detection of insufficient overlapping of metal sheet\- vacuum </summary>
        [Test(2026, "Detection of insufficient overlapping of metal sheet- vacuum", Type = TestType.UITest)]
        public void Test_C150718 ()
        {
            var foldBuilder = PerformFoldTech (tData + "35055.fx", "");
            var navigator = ExpandBendNavigator ();
            // Labels are matched by text, and FindFirstDescendant returns the first match in tree
            // order. If another element in the navigator also reads '1', whichever is found first
            // decides the column.
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ().X;
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Part-handling")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bPos));
            Assert.IsNotNull (FindTooltip ("Insufficient part-gripper overlap"), "Tool tip not displayed.");
        }

        //<summary>Manual extraction indicator for 05.07</summary>
        [Test(2027, "Manual extraction indicator for 05.07", Type = TestType.UITest)]
        public void Test_C2430 ()
        {
            // PerformFoldTech is handed files of several kinds across this class, such as dxf, fx,
            // fxprf, geo, STP and sldprt. These tests rely only on the navigator it leaves behind.
            var foldBuilder = PerformFoldTech (tData + "05.07.fxprf", "110005");
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("3")).GetClickablePoint ().X;
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Part-handling")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bPos));
            Assert.IsNotNull (FindTooltip ("Requires manual extraction"), "Tool tip not displayed.");
        }
        //<summary>Gripper overrun - 07.06</summary>
        [Test(2028, "Gripper overrun - 07.06", Type = TestType.UITest)]
        public void Test_C118718 ()
        {
            // Gripper overrun is expected at bend 4 on Part-handling straight after loading, with
            // nothing edited. Test_C57948 reaches the same text by typing a gripper position
            // instead.
            var foldBuilder = PerformFoldTech (tData + "07.06.geo", "110005");
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("4")).GetClickablePoint ().X;
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Part-handling")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bPos));
            Assert.IsNotNull (FindTooltip ("Gripper overrun"), "Tool tip not displayed.");
        }

        [Test(2029, "Gauge not engaged with part", Type = TestType.UITest)]
        public void Test_C118720 ()
        {
            // The file name contains a space and is joined to tData as it stands. Bend 15 is
            // hovered on the Gauging row.
            var foldBuilder = PerformFoldTech (tData + "Side Split.fx", "110005");
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("15")).GetClickablePoint ().X;
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Gauging")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bPos));
            Assert.IsNotNull (FindTooltip ("Gauge not engaged with part"), "Tool tip not displayed.");
        }

        [Test(2030, "Gripper overlap less than optimal for C118717", Type = TestType.UITest)]
        public void Test_C118717 ()
        {
            var foldBuilder = PerformFoldTech (tData + "C118717.geo", "110002");
            var navigator = ExpandBendNavigator ();
            // The inventory is opened through the CmdBar child of the element PerformFoldTech
            // returned, by clicking the child named 'inventory'.
            foldBuilder.FindFirstChild ("CmdBar").FindFirstChild (cf => cf.ByName ("inventory")).Click ();
            // FindElement receives a lambda instead of a result, so the lookup runs inside it. The
            // Tool Inventory element sits two levels under foldBuilder, and its Parent w is the
            // panel that holds the tool list, the Available checkbox and cCloseBtn. The
            // null-conditional sets w to null instead of throwing, so the assert below reports a
            // missing panel.
            var w = FindElement (() => foldBuilder.FindFirstChild ().FindFirstChild (cf => cf.ByName ("Tool Inventory")))?.Parent;
            Assert.IsNotNull (w, "Fold tool inventory not opened");
            // The category combo box is looked up under foldBuilder's child of class Window, not
            // under w. That makes it a separate lookup from the panel.
            var win = foldBuilder.FindFirstChild (cf => cf.ByClassName ("Window"));
            var combo = win.FindFirstChild (cf => cf.ByControlType (ControlType.ComboBox)).AsComboBox ();
            combo.Select ("Grippers");
            // The list is searched for Magnet only after Grippers is selected. A missing entry
            // gives null, which the next assert reports.
            AutomationElement magnet = w.FindFirstChild (cf => cf.ByClassName ("FToolList")).FindFirstDescendant (cf => cf.ByName ("Magnet"));
            Assert.IsNotNull (magnet, "Gripper not found");
            // The Magnet entry is double-clicked before Available is set to true. The checkbox
            // change is therefore made while that entry is the last one acted on in the list.
            magnet.DoubleClick ();
            w.FindFirstChild (cf => cf.ByName ("Available")).AsCheckBox ().IsChecked = true;
            w.FindFirstChild ("cCloseBtn").Click ();
            // The script switches the current part to folding and sets the FoldCAM skin after the
            // inventory closes. The navigator is then expanded again, and the old reference from
            // before the inventory change is replaced.
            RunScript ("Flux.PartEditor.Current.Part.DoSwitchToFolding (); Flux.PartEditor.Current.Skin = Flux.EPartView.FoldCAM;");
            navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ().X;
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Part-handling")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bPos));
            Assert.IsNotNull (FindTooltip ("Part-gripper overlap less than optimal"), "Tool tip not displayed.");
        }
        [Test(2052, "Flux should reduce airgap so that the blade maintains sufficient contact with the part (narrow/tapered flanges)", Type = TestType.UITest)]
        public void Test_C150569 ()
        {
            // Only a path is passed here: an STP model inside a subfolder of tData.
            var window = PerformFoldTech (tData + "Test_C150569/F68712.STP");
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ().X;
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Blade")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bPos));
            // The popup is fetched with FlaUI's Retry.Find and RetrySettings instead of
            // FindTooltip. It is searched among the children of the window's parent, not inside
            // the window.
            var popup = Retry.Find (() => window.Parent.FindFirstChild (cf => cf.ByClassName ("Popup")), RetrySettings ());
            DumpAutomationElement (popup);
            // The expected text file in the test data is compared with temp.txt under tempPath
            // right after the popup is dumped. The stored file must match the whole popup text, so
            // changing the expected wording means editing airgapToolTip.txt.
            Assert.AreTextFilesEqual (tData + "Test_C150569/airgapToolTip.txt", tempPath + "temp.txt");
        }
        [Test(2053, "ACB sensor settings should be displayed in machine defaults -> ZBW carrier page", Type = TestType.UITest)]
        public void Test_C120078 ()
        {
            // This test only inspects the settings pages. The navigator is expanded first, then
            // the settings command is used.
            var foldBuilder = PerformFoldTech (tData + "00.01.dxf", "112004");
            var navigator = ExpandBendNavigator ();
            // The settings entry is found by the name 'settings'. The next line clicks 'B  Machine
            // Defaults', whose name has two spaces after B and must match exactly.
            foldBuilder.FindFirstDescendant (cf => cf.ByName ("settings")).Click ();
            foldBuilder.FindFirstChild ().FindFirstChild (cf => cf.ByName ("B  Machine Defaults")).Click ();
            var win = foldBuilder.FindFirstChild ();
            // The defaults window is identified by its exact title. The assert message is empty,
            // so a failure here reports no text.
            Assert.IsNotNull (win.FindFirstChild (cf => cf.ByName ("Machine Defaults (TBC-7020 B37)")), "");
            // The SheafEditor child holds a Fold Settings node. Its ZBW Carriers child opens the
            // page whose contents are checked below.
            var sheEditor = foldBuilder.FindFirstChild ("SheafEditor");
            var fSettings = sheEditor.FindFirstDescendant (cf => cf.ByName ("Fold Settings"));
            fSettings.FindFirstChild (cf => cf.ByName ("ZBW Carriers")).Click ();
            // The first ScrollViewer under foldBuilder is taken as that page. Both sensor options
            // must be its direct children, not deeper descendants.
            var scr = foldBuilder.FindFirstDescendant (cf => cf.ByClassName ("ScrollViewer"));
            Assert.IsNotNull (scr.FindFirstChild (cf => cf.ByName ("Lower ACB sensor installed")), "Lower ACB sensor installed not displayed.");
            Assert.IsNotNull (scr.FindFirstChild (cf => cf.ByName ("Upper ACB sensor installed")), "Upper ACB sensor installed not displayed.");
            // The click on the editor's first child comes after the asserts, as its last step.
            sheEditor.FindFirstChild ().Click ();
        }

        [Test(2054, "ACB sensor usage settings should be displayed when ACB sensors are enabled", Type = TestType.UITest)]
        public void Test_C120079 ()
        {
            // This repeats the navigation of Test_C120078 up to the same ScrollViewer, then goes
            // one step further.
            var foldBuilder = PerformFoldTech (tData + "00.01.dxf", "112004");
            var navigator = ExpandBendNavigator ();
            foldBuilder.FindFirstDescendant (cf => cf.ByName ("settings")).Click ();
            foldBuilder.FindFirstChild ().FindFirstChild (cf => cf.ByName ("B  Machine Defaults")).Click ();
            var win = foldBuilder.FindFirstChild ();
            Assert.IsNotNull (win.FindFirstChild (cf => cf.ByName ("Machine Defaults (TBC-7020 B37)")), "");
            var sheEditor = foldBuilder.FindFirstChild ("SheafEditor");
            var fSettings = sheEditor.FindFirstDescendant (cf => cf.ByName ("Fold Settings"));
            fSettings.FindFirstChild (cf => cf.ByName ("ZBW Carriers")).Click ();
            var scr = foldBuilder.FindFirstDescendant (cf => cf.ByClassName ("ScrollViewer"));
            var lACB = scr.FindFirstChild (cf => cf.ByName ("Lower ACB sensor installed"));
            Assert.IsNotNull (lACB, "Lower ACB sensor installed not displayed.");
            Assert.IsNotNull (scr.FindFirstChild (cf => cf.ByName ("Upper ACB sensor installed")), "Upper ACB sensor installed not displayed.");
            // The two usage options are asserted only after the Lower ACB sensor installed entry
            // has been clicked. The test expects them as direct children of the same ScrollViewer
            // once that click is done.
            lACB.Click ();
            Assert.IsNotNull (scr.FindFirstChild (cf => cf.ByName ("Use ACB even with ZBW blades")), "Use ACB even with ZBW blades not displayed.");
            Assert.IsNotNull (scr.FindFirstChild (cf => cf.ByName ("Use ACB even with ENW tools")), "Use ACB even with ENW tools not displayed.");
            sheEditor.FindFirstChild ().Click ();
        }

        [Test(2055, "Flux should use ACB sensor in fold tooling when sensors are enabled", Type = TestType.UITest)]
        public void Test_C120080 ()
        {
            // The try/finally runs the cleanup whether the tooltip asserts pass or throw. A
            // missing tooltip therefore still deletes the settings file and reloads.
            try {
                // This settings string is PerformFoldTech's third argument. It sets ACBLInstalled
                // and ACBUInstalled to True under Fold and ZBWConfig.
                var cfg = "(FluxSettings){ Fold:{ ZBWConfig:{ ACBLInstalled:True  ACBUInstalled:True }}}";
                var foldBuilder = PerformFoldTech (tData + "00.01.dxf", "112004", cfg);
                var navigator = ExpandBendNavigator ();
                var sPos1 = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ().X;
                // sPos2 keeps the whole point while sPos1 keeps only X. Only the X of each is
                // used, and both are crossed with the same ACB row Y.
                var sPos2 = navigator.FindFirstDescendant (cf => cf.ByText ("2")).GetClickablePoint ();
                var bAcb = navigator.FindFirstDescendant (cf => cf.ByText ("ACB")).GetClickablePoint ().Y;
                MouseMove (new Point (sPos1, bAcb));
                Assert.IsNotNull (FindTooltip ("Angle measurement enabled"), "Tool tip not displayed.");
                // Bend 2 reuses bend 1's row Y, so both hovers stay on the ACB row and both expect
                // the enabled text.
                MouseMove (new Point (sPos2.X, bAcb));
                Assert.IsNotNull (FindTooltip ("Angle measurement enabled"), "Tool tip not displayed.");
            }
            finally {
                // The settings.curl file is deleted from the folder under fluxDataPath named by
                // the same value that was passed to PerformFoldTech, and the reload is called with
                // that value. File.Delete does nothing when the file is absent but throws when the
                // folder path does not exist. The script sets result, which RunScriptWithOutput
                // returns.
                File.Delete (fluxDataPath + @"machine/112004/settings.curl");
                RunScriptWithOutput ("Flux.FoldMachine.Reload (112004); var result = \"done\";");
            }
        }
        [Test(2056, "Flux should NOT use ACB for negative bends when 'upper ACB sensor' is disabled", Type = TestType.UITest)]
        public void Test_C120081 ()
        {
            try {
                // With the upper sensor off and the lower on, bend 1 must show measurement
                // disabled while bend 2 still shows enabled on the same row.
                var cfg = "(FluxSettings){ Fold:{ ZBWConfig:{ ACBLInstalled:True  ACBUInstalled:False }}}";
                var foldBuilder = PerformFoldTech (tData + "00.01.dxf", "112004", cfg);
                var navigator = ExpandBendNavigator ();
                var sPos1 = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ().X;
                var sPos2 = navigator.FindFirstDescendant (cf => cf.ByText ("2")).GetClickablePoint ();
                var bAcb = navigator.FindFirstDescendant (cf => cf.ByText ("ACB")).GetClickablePoint ().Y;
                MouseMove (new Point (sPos1, bAcb));
                Assert.IsNotNull (FindTooltip ("Angle measurement disabled"), "Tool tip not displayed.");
                MouseMove (new Point (sPos2.X, bAcb));
                Assert.IsNotNull (FindTooltip ("Angle measurement enabled"), "Tool tip not displayed.");
            }
            finally {
                File.Delete (fluxDataPath + @"machine/112004/settings.curl");
                RunScriptWithOutput ("Flux.FoldMachine.Reload (112004); var result = \"done\";");
            }
        }
        [Test(2057, "Flux should NOT use ACB for bends greater than 100 degrees", Type = TestType.UITest)]
        public void Test_C120083 ()
        {
            try {
                // Both sensors are on, yet bend 1 of this fx file must report measurement
                // disabled.
                var cfg = "(FluxSettings){ Fold:{ ZBWConfig:{ ACBLInstalled:True  ACBUInstalled:True }}}";
                var foldBuilder = PerformFoldTech (tData + "C120083.fx", "112004", cfg);
                var navigator = ExpandBendNavigator ();
                var sPos1 = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ().X;
                var bAcb = navigator.FindFirstDescendant (cf => cf.ByText ("ACB")).GetClickablePoint ().Y;
                MouseMove (new Point (sPos1, bAcb));
                Assert.IsNotNull (FindTooltip ("Angle measurement disabled"), "Tool tip not displayed.");
            }
            finally {
                File.Delete (fluxDataPath + @"machine/112004/settings.curl");
                RunScriptWithOutput ("Flux.FoldMachine.Reload (112004); var result = \"done\";");
            }
        }
        [Test(2058, "Flux should NOT use ACB with ZBW when setting is disabled", Type = TestType.UITest)]
        public void Test_C120087 ()
        {

            try {
                // Only ACBLInstalled and ACBwithZBW are given. ACBUInstalled does not appear in
                // this string.
                var cfg = "(FluxSettings){ Fold:{ ZBWConfig:{ ACBLInstalled:True ACBwithZBW:False }}}";
                var foldBuilder = PerformFoldTech (tData + "ZBW Blades.dxf", "112004", cfg);
                var navigator = ExpandBendNavigator ();
                var sPos1 = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ().X;
                var bAcb = navigator.FindFirstDescendant (cf => cf.ByText ("ACB")).GetClickablePoint ().Y;
                MouseMove (new Point (sPos1, bAcb));
                Assert.IsNotNull (FindTooltip ("Angle measurement disabled"), "Tool tip not displayed.");
            }
            finally {
                File.Delete (fluxDataPath + @"machine/112004/settings.curl");
                RunScriptWithOutput ("Flux.FoldMachine.Reload (112004); var result = \"done\";");
            }
        }
        [Test(2059, "Flux should NOT use ACB with ENW when setting is disabled", Type = TestType.UITest)]
        public void Test_C120088 ()
        {
            try {
                // Bend 5 of 03.01.dxf is checked with ACBwithENW set to False. Test_C120090 loads
                // the same file with it set to True and checks bend 6 after choosing the ENW tool.
                var cfg = "(FluxSettings){ Fold:{ ZBWConfig:{ ACBLInstalled:True ACBUInstalled:True ACBwithENW:False }}}";
                var foldBuilder = PerformFoldTech (tData + "03.01.dxf", "112004", cfg);
                var navigator = ExpandBendNavigator ();
                var sPos1 = navigator.FindFirstDescendant (cf => cf.ByText ("5")).GetClickablePoint ().X;
                var bAcb = navigator.FindFirstDescendant (cf => cf.ByText ("ACB")).GetClickablePoint ().Y;
                MouseMove (new Point (sPos1, bAcb));
                Assert.IsNotNull (FindTooltip ("Angle measurement disabled"), "Tool tip not displayed.");
            }
            finally {
                File.Delete (fluxDataPath + @"machine/112004/settings.curl");
                RunScriptWithOutput ("Flux.FoldMachine.Reload (112004); var result = \"done\";");
            }
        }
        [Test(2060, "Flux should use ACB with ZBW when setting is enabled", Type = TestType.UITest)]
        public void Test_C120089 ()
        {
            try {
                // The file and bend are the same as in Test_C120087, and the two strings differ
                // only in ACBwithZBW. The expected tooltip moves from disabled there to enabled
                // here.
                var cfg = "(FluxSettings){ Fold:{ ZBWConfig:{ ACBLInstalled:True ACBwithZBW:True }}}";
                var foldBuilder = PerformFoldTech (tData + "ZBW Blades.dxf", "112004", cfg);
                var navigator = ExpandBendNavigator ();
                var sPos1 = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ().X;
                var bAcb = navigator.FindFirstDescendant (cf => cf.ByText ("ACB")).GetClickablePoint ().Y;
                MouseMove (new Point (sPos1, bAcb));
                Assert.IsNotNull (FindTooltip ("Angle measurement enabled"), "Tool tip not displayed.");
            }
            finally {
                File.Delete (fluxDataPath + @"machine/112004/settings.curl");
                RunScriptWithOutput ("Flux.FoldMachine.Reload (112004); var result = \"done\";");
            }
        }
        //<summary>Test: Flux should skip negative bends which have projections more than 100 mm</summary> 
        [Test(2041, "Flux should skip negative bends which have projections more than 100 mm", Type = TestType.UITest)]
        public void Test_C84313 ()
        {
            // Only a path is passed, to a geo file in its own subfolder. The expected popup text
            // is kept beside it as skipToolTip.txt.
            var window = PerformFoldTech (tData + "Test_C84313/Lift1.geo");
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("4")).GetClickablePoint ();
            // The label's own point is used, so the hover stays on the bend label rather than a row cell.
            MouseMove (sPos);
            // As in Test_C150569, the popup is found under window.Parent with Retry.Find, dumped,
            // and compared with the stored text file through temp.txt under tempPath.
            var popup = Retry.Find (() => window.Parent.FindFirstChild (cf => cf.ByClassName ("Popup")), RetrySettings ());
            DumpAutomationElement (popup);
            Assert.AreTextFilesEqual (tData + "Test_C84313/skipToolTip.txt", tempPath + "temp.txt");
        }

        [Test(2042, "'Insufficient part-gripper overlap' error should be displayed when gripping is not possible", Type = TestType.UITest)]
        public void Test_C57945 ()
        {
            var window = PerformFoldTech (tData + "00.01.dxf", "112004");
            // The gripper is selected for editing before WaitForGlob is handed the window. The
            // glob returned must contain a child named 'Gripper: L1'.
            SelectFoldGripper ();
            var glob = WaitForGlob (window);
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Gripper: L1")), "Gripper glob not opened.");
            // The last ComboBox among the glob's direct children is taken. It must read Top before
            // it is set to Front, so adding combo boxes to the glob or reordering them changes
            // which one is edited.
            var combo = glob.FindAllChildren (cf => cf.ByControlType (ControlType.ComboBox)).Last ().AsComboBox ();
            Assert.AreEqual (combo.SelectedItem.Text, "Top");
            combo.Select ("Front");
            // The navigator is expanded only after Front is chosen, so the hovered cell reflects
            // the part after that change.
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ().X;
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Part-handling")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bPos));
            Assert.IsNotNull (FindTooltip ("Insufficient part-gripper overlap"), "Tool tip not displayed.");
        }

        [Test(2043, "'Part Gripper overlap less than optimal' warning should be displayed if the overlap between part and gripper is less than ideal", Type = TestType.UITest)]
        public void Test_C57946 ()
        {
            var window = PerformFoldTech (tData + "00.14.dxf");
            SelectFoldGripper ();
            var glob = WaitForGlob (window);
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Gripper: L1")), "Gripper glob not opened.");
            // The field to edit is found by position: in the glob's direct children, the element
            // three places after the 'Position (X,R)' label. Example: a label at index 4 gives
            // index 7. If the label is not a direct child, IndexOf returns -1 and index 2 is used.
            // An index past the end throws.
            var posChild = glob.FindFirstChild (cf => cf.ByName ("Position (X,R)"));
            var gwChildren = glob.FindAllChildren ().ToList ();
            var grTmp = gwChildren[gwChildren.IndexOf (posChild) + 3];
            // The text is set directly and then Return is sent. On this file, 154 gives the
            // less-than-optimal warning.
            grTmp.AsTextBox ().Text = "154";
            Type (KeyShort.RETURN);
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ().X;
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Part-handling")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bPos));
            Assert.IsNotNull (FindTooltip ("Part-gripper overlap less than optimal"), "Tool tip not displayed.");
        }

        [Test(2044, "'Insufficient part-gripper overlap' error should be displayed when position value is edited and gripping is not possible", Type = TestType.UITest)]
        public void Test_C57947 ()
        {
            var window = PerformFoldTech (tData + "00.14.dxf");
            SelectFoldGripper ();
            var glob = WaitForGlob (window);
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Gripper: L1")), "Gripper glob not opened.");
            var posChild = glob.FindFirstChild (cf => cf.ByName ("Position (X,R)"));
            var gwChildren = glob.FindAllChildren ().ToList ();
            var grTmp = gwChildren[gwChildren.IndexOf (posChild) + 3];
            // The lookup is the same as in Test_C57946 on the same file. Only the typed value
            // differs, 165 instead of 154, and the expected text moves from the warning to the
            // insufficient-overlap error.
            grTmp.AsTextBox ().Text = "165";
            Type (KeyShort.RETURN);
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ().X;
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Part-handling")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bPos));
            Assert.IsNotNull (FindTooltip ("Insufficient part-gripper overlap"), "Tool tip not displayed.");
        }

        [Test(2045, "'Gripper overrun' error should be displayed when gripper has to travel beyond its allowed stroke", Type = TestType.UITest)]
        public void Test_C57948 ()
        {
            var window = PerformFoldTech (tData + "00.01.dxf", "110001");
            SelectFoldGripper ();
            var glob = WaitForGlob (window);
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Gripper: L1")), "Gripper glob not opened.");
            var posChild = glob.FindFirstChild (cf => cf.ByName ("Position (X,R)"));
            var gwChildren = glob.FindAllChildren ().ToList ();
            var grTmp = gwChildren[gwChildren.IndexOf (posChild) + 3];
            // The value 344, typed in the same relative field on another file and second argument,
            // must give Gripper overrun at bend 1.
            grTmp.AsTextBox ().Text = "344";
            Type (KeyShort.RETURN);
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ().X;
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Part-handling")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bPos));
            Assert.IsNotNull (FindTooltip ("Gripper overrun"), "Tool tip not displayed.");
        }

        [Test(2048, "Part Yclamp rotor cover collision should be detected and reported", Type = TestType.UITest)]
        public void Test_C90287 ()
        {
            // The file is opened and the machine configured in two separate calls here. The bend
            // line's processing is changed before the navigator is used at all.
            var window = OpenFile (tData + "C90287.dxf", false);
            ConfigureMachine ("112003");
            SelectBendline ();
            var glob = WaitForGlob (window);
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Bend-line")), "");
            var combo = glob.FindFirstChild (cf => cf.ByClassName ("ComboBox")).AsComboBox ();
            Assert.IsNotNull (combo, "Processing dropdown not displayed");
            // The processing dropdown must start at Standard. It is then switched to Pre-bent.
            var selBox = combo.SelectedItem;
            Assert.AreEqual (selBox.Name, "Standard");
            combo.Select ("Pre-bent");
            // Escape, the key 'f', and a click on window's first child of class Window are sent in
            // that order before the navigator is expanded.
            Type (KeyShort.ESCAPE);
            Type ('f');
            var win = window.FindFirstChild (cf => cf.ByClassName ("Window"));
            win.Click ();
            var navigator = ExpandBendNavigator ();
            var xPos = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ().X;
            var yPos = navigator.FindFirstDescendant (cf => cf.ByText ("Part-handling")).GetClickablePoint ().Y;
            MouseMove (new Point (xPos, yPos));
            Assert.IsNotNull (FindTooltip ("Collision with rotor cover"), "Tool tip not displayed.");
        }

        [Test(2049, "Flux should not skip bends for which correct solution can be found automatically", Type = TestType.UITest)]
        public void Test_C112156 ()
        {
            // Bends 3 and 4 are hovered on the same Part-handling row. The Y is read once and
            // reused for the second column, and both must show the insufficient-overlap text.
            var window = PerformFoldTech (tData + "C19534.dxf");
            var navigator = ExpandBendNavigator ();
            var xPos = navigator.FindFirstDescendant (cf => cf.ByText ("3")).GetClickablePoint ().X;
            var yPos = navigator.FindFirstDescendant (cf => cf.ByText ("Part-handling")).GetClickablePoint ().Y;
            MouseMove (new Point (xPos, yPos));
            Assert.IsNotNull (FindTooltip ("Insufficient part-gripper overlap"), "Tool tip not displayed.");
            var xPos1 = navigator.FindFirstDescendant (cf => cf.ByText ("4")).GetClickablePoint ().X;
            MouseMove (new Point (xPos1, yPos));
            Assert.IsNotNull (FindTooltip ("Insufficient part-gripper overlap"), "Tool tip not displayed.");
        }
        //<summary>Flux should detect and report when there is no contact between BH and the part when hemming with back of the BH</summary>
        [Test(2031, "Flux should detect and report when there is no contact between BH and the part when hemming with back of the BH", Type = TestType.UITest)]
        public void Test_C120044 ()
        {
            var window = PerformFoldTech (tData + "C20849.fx");
            var navigator = ExpandBendNavigator ();
            // Labels are matched by Name here instead of Text. The whole point of bend 7 is kept,
            // the label is clicked, and then the Blank-holder cell at the same X is clicked with
            // true as MouseClick's third argument.
            var sPos = navigator.FindFirstDescendant (cf => cf.ByName ("7")).GetClickablePoint ();
            var bPos = navigator.FindFirstDescendant (cf => cf.ByName ("Blank-holder")).GetClickablePoint ().Y;
            MouseClick (sPos);
            MouseClick (sPos.X, bPos, true);
            var glob = WaitForGlob (window);
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("BH: Bend 7")), "BH glob not opened");
            // Horn Retract is looked for first, and Advanced is clicked only when it is missing. A
            // glob that already lists Horn Retract is left as it is.
            if (glob.FindFirstChild (cf => cf.ByName ("Horn Retract")) == null)
                glob.FindFirstChild (cf => cf.ByName ("Advanced")).Click ();
            // The hem option is searched among all descendants of the glob through FindElement,
            // not just its direct children.
            var hemOpt = FindElement (() => glob.FindFirstDescendant (cf => cf.ByName ("Hem with ENW300")));
            hemOpt.Click ();
            // After the option is clicked, the pointer goes back to the same Blank-holder cell of
            // bend 7, where the no-contact tooltip is expected.
            MouseMove (new Point (sPos.X, bPos));
            Assert.IsNotNull (FindTooltip ("Blank-holder not touching part"), "Tool tip not displayed.");
        }

        [Test(2032, "Gauge - part collision is indicated", Type = TestType.UITest)]
        public void Test_C30064 ()
        {
            var window = PerformFoldTech (tData + "00.03.dxf", "112004");
            var navigator = ExpandBendNavigator ();
            // The L column label is clicked, and the glob that opens must be named Loading.
            var sPos = navigator.FindFirstDescendant (cf => cf.ByName ("L")).GetClickablePoint ();
            MouseClick (sPos);
            var glob = WaitForGlob (window);
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Loading")), "Loading glob not opened");
            // Fine position is clicked only when 'Right (Z, X)' is not already a child. This makes
            // the label present for the offset lookup below.
            if (glob.FindFirstChild (cf => cf.ByName ("Right (Z, X)")) == null)
                glob.FindFirstChild (cf => cf.ByName ("Fine position")).Click ();
            var rightChild = glob.FindFirstChild (cf => cf.ByName ("Right (Z, X)"));
            var glChildren = glob.FindAllChildren ().ToList ();
            // As with the gripper fields, the element three places after the 'Right (Z, X)' label
            // is edited and set to 220.
            var gfTmp = glChildren[glChildren.IndexOf (rightChild) + 3];
            gfTmp.AsTextBox ().Text = "220";
            Type (KeyShort.RETURN);
            // The navigator reference from before the edit is reused. The Gauging row Y is crossed
            // with the X of the L column.
            var gaugePt = navigator.FindFirstDescendant (cf => cf.ByName ("Gauging")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos.X, gaugePt));
            Assert.IsNotNull (FindTooltip ("Gauge collides with part"), "Tool tip not displayed.");

        }

        [Test(2033, "Flux should detect part collision with BG during bending, when ZBW is enabled", Type = TestType.UITest)]
        public void Test_C84363 ()
        {
            var window = PerformFoldTech (tData + "C15347.dxf");
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByName ("2")).GetClickablePoint ();
            var bladePt = navigator.FindFirstDescendant (cf => cf.ByName ("Blade")).GetClickablePoint ().Y;
            MouseClick (sPos);
            MouseClick (sPos.X, bladePt, true);
            // The pointer moves to the screen's top-left corner, away from the navigator, before
            // the Blade glob is waited for.
            MouseMove (new Point (0, 0));
            var glob = WaitForGlob (window);
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Blade: Bend 2")), "Blade glob not opened");
            // ZBW Settings is clicked only when Length is not already a child. The Position label
            // must be present before its offset lookup.
            if (glob.FindFirstChild (cf => cf.ByName ("Length")) == null)
                glob.FindFirstChild (cf => cf.ByName ("ZBW Settings")).Click ();
            var posChild = glob.FindFirstChild (cf => cf.ByName ("Position"));
            var glbChilds = glob.FindAllChildren ().ToList ();
            // The element three places after 'Position' is set to 275. The Blade cell of bend 2
            // must then report the mounting-frame collision.
            var gchpTmp = glbChilds[glbChilds.IndexOf (posChild) + 3];
            gchpTmp.AsTextBox ().Text = "275";
            Type (KeyShort.RETURN);
            MouseMove (new Point (sPos.X, bladePt));
            Assert.IsNotNull (FindTooltip ("Collision with ZBW mounting frame"), "Tool tip not displayed.");
        }
        [Test(2034, "Linear force overload error for blades", Type = TestType.UITest)]
        public void Test_C118727 ()
        {
            var window = PerformFoldTech (tData + "17.08.dxf");
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByName ("4")).GetClickablePoint ();
            var bladePt = navigator.FindFirstDescendant (cf => cf.ByName ("Blade")).GetClickablePoint ().Y;
            MouseClick (sPos);
            MouseClick (sPos.X, bladePt, true);
            MouseMove (new Point (0, 0));
            var glob = WaitForGlob (window);
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Blade: Bend 4")), "Blade glob not opened");
            // The element three places after the Air-gap label is set to 1. The Blade cell of bend
            // 4 must then show blade overload.
            var posChild = glob.FindFirstChild (cf => cf.ByName ("Air-gap"));
            var glbChilds = glob.FindAllChildren ().ToList ();
            var gchpTmp = glbChilds[glbChilds.IndexOf (posChild) + 3];
            gchpTmp.AsTextBox ().Text = "1";
            Type (KeyShort.RETURN);
            MouseMove (new Point (sPos.X, bladePt));
            Assert.IsNotNull (FindTooltip ("Blade overload"), "Tool tip not displayed.");
        }

        [Test(2035, "Part rotor support collision during rotation should be detected and reported", Type = TestType.UITest)]
        public void Test_C150607 ()
        {
            var window = PerformFoldTech (tData + "512.1.fx", "112004");
            var navigator = ExpandBendNavigator ();
            // The R2 column is crossed with the Part-handling row. No edits are made before the
            // hover.
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("R2")).GetClickablePoint ().X;
            var bpPt = navigator.FindFirstDescendant (cf => cf.ByText ("Part-handling")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bpPt));
            Assert.IsNotNull (FindTooltip ("Collision with rotor cover"), "Tool tip not displayed.");
        }

        [Test(2036, "Part rotor support collision status should be detected and reported for unload stage", Type = TestType.UITest)]
        public void Test_C150725 ()
        {
            // The pointer is parked at the screen origin before anything is loaded. Later, the U
            // column, matched by Name, is clicked with true as the second argument.
            MouseMove (new Point (0, 0));
            var window = PerformFoldTech (tData + "512.2.fx", "112004");
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByName ("U")).GetClickablePoint ();
            MouseClick (sPos, true);
            var glob = WaitForGlob (window);
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Unloading")), "Unloading glob not opened");
            var rotChild = glob.FindFirstChild (cf => cf.ByName ("Rotation"));
            var glbChilds = glob.FindAllChildren ().ToList ();
            // The element three places after the Rotation label is set to 90. The Part-handling
            // cell of the U column must then report the rotor cover collision.
            var gchpTmp = glbChilds[glbChilds.IndexOf (rotChild) + 3];
            gchpTmp.AsTextBox ().Text = "90";
            Type (KeyShort.RETURN);
            var bPos = navigator.FindFirstDescendant (cf => cf.ByName ("Part-handling")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos.X, bPos));
            Assert.IsNotNull (FindTooltip ("Collision with rotor cover"), "Tool tip not displayed.");
        }

        [Test(2037, "Simulation displays two bending steps for 11.03", Type = TestType.UITest)]
        public void Test_C12857 ()
        {
            // Bend 3 on the Blade row must show the two-step text straight after loading the fx
            // file.
            var window = PerformFoldTech (tData + "11.03.fx");
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("3")).GetClickablePoint ().X;
            var bpPt = navigator.FindFirstDescendant (cf => cf.ByText ("Blade")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bpPt));
            Assert.IsNotNull (FindTooltip ("Bend requires two steps"), "Tool tip not displayed.");
        }

        [Test(2038, "No gripper indicator for 24.05", Type = TestType.UITest)]
        public void Test_C2423 ()
        {
            var window = PerformFoldTech (tData + "24.05.dxf");
            var navigator = ExpandBendNavigator ();
            // Bend 5 is clicked before SelectFoldGripper, yet the glob must still be named
            // 'Gripper: L1'. The X for the hover is read again by Text after the edit.
            navigator.FindFirstDescendant (cf => cf.ByName ("5")).Click ();
            SelectFoldGripper ();
            var glob = WaitForGlob (window);
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Gripper: L1")), "Gripper glob not opened.");
            var posChild = glob.FindFirstChild (cf => cf.ByName ("Position (X,R)"));
            var globChildren = glob.FindAllChildren ().ToList ();
            var gchpTmp = globChildren[globChildren.IndexOf (posChild) + 3];
            // The value 92 is typed in the field three places after 'Position (X,R)'.
            gchpTmp.AsTextBox ().Text = "92";
            Type (KeyShort.RETURN);
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("5")).GetClickablePoint ().X;
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Part-handling")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bPos));
            Assert.IsNotNull (FindTooltip ("Insufficient part-gripper overlap"), "Tool tip not displayed.");
        }
        //<summary>TEST: Part BH collision during part extraction should be reported</summary>
        [Test(2039, "Part BH collision during part extraction should be reported", Type = TestType.UITest)]
        public void Test_C112151 ()
        {
            // The flow matches Test_C90287 up to the navigator, on another file. Here the
            // Blank-holder row of bend 1 is hovered for the upper blank-holder collision.
            var window = OpenFile (tData + "00.20.dxf", false);
            ConfigureMachine ("112003");
            SelectBendline ();
            var glob = WaitForGlob (window);
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Bend-line")), "");
            var combo = glob.FindFirstChild (cf => cf.ByClassName ("ComboBox")).AsComboBox ();
            Assert.IsNotNull (combo, "Processing dropdown not displayed");
            var selBox = combo.SelectedItem;
            Assert.AreEqual (selBox.Name, "Standard");
            combo.Select ("Pre-bent");
            Type (KeyShort.ESCAPE);
            Type ('f');
            var win = window.FindFirstChild (cf => cf.ByClassName ("Window"));
            win.Click ();
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ().X;
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Blank-holder")).GetClickablePoint ().Y;
            MouseMove (new Point (sPos, bPos));
            Assert.IsNotNull (FindTooltip ("Collision with upper blank-holder"), "Tool tip not displayed.");
        }
        //<summary>TEST: Enable or disable ZBW blades in the inventory</summary> 
        [Test(2040, "Enable or disable ZBW blades in the inventory", Type = TestType.UITest)]
        public void Test_C12862 ()
        {
            var window = PerformFoldTech (tData + "00.20.dxf");
            // The inventory is opened through window's CmdBar, the same way Test_C118717 does it
            // through foldBuilder.
            window.FindFirstChild ("CmdBar").FindFirstChild (cf => cf.ByName ("inventory")).Click ();
            var w = FindElement (() => window.FindFirstChild ().FindFirstChild (cf => cf.ByName ("Tool Inventory")))?.Parent;
            Assert.IsNotNull (w, "Fold tool inventory not opened");
            var win = window.FindFirstChild (cf => cf.ByClassName ("Window"));
            var combo = win.FindFirstChild (cf => cf.ByControlType (ControlType.ComboBox)).AsComboBox ();
            combo.Click ();
            // The combo is clicked open before ZBW Blades is selected.
            combo.Select ("ZBW Blades");
            // All ListItem descendants of FToolList are collected once, after the category is
            // chosen. An empty result means the loop runs no passes.
            var blades = w.FindFirstChild (cf => cf.ByClassName ("FToolList")).FindAllDescendants (cf => cf.ByControlType (ControlType.ListItem));
            for(var i = 0; i < blades.Length; i++) {
                var toolName = blades[i].Name;
                Assert.IsNotNull (toolName, toolName + " blade not found");
                // Each item is double-clicked, and then the Available checkbox on the same panel w
                // is cleared. w is looked up once, so every pass reuses the same panel.
                blades[i].DoubleClick ();
                w.FindFirstChild (cf => cf.ByName ("Available")).AsCheckBox ().IsChecked = false;
            }
            w.FindFirstChild ("cCloseBtn").Click ();
            // The script reports whether the part's FoldTech is null, and the assert needs the
            // string 'True'. This runs after the inventory closes and before the fold view is
            // switched to again.
            Assert.AreEqual (RunScriptWithOutput ("var result = (Flux.PartEditor.Current.Part.FoldTech == null).ToString ();"), "True");
            RunScript ("Flux.PartEditor.Current.Part.DoSwitchToFolding (); Flux.PartEditor.Current.Skin = Flux.EPartView.FoldCAM;");
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByName ("1")).GetClickablePoint ();
            MouseClick (sPos);
            // Point is a struct, so only this local copy's Y changes. The X of bend 1 is kept and
            // crossed with the Blade row's Y.
            sPos.Y = navigator.FindFirstDescendant (cf => cf.ByName ("Blade")).GetClickablePoint ().Y;
            MouseClick (sPos);
            // WaitForGlob is called without the window. The glob must be the Blade glob of bend 1.
            var glob = WaitForGlob ();
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Blade: Bend 1")), "");
            // The hover target is the 'Use ZBW blade' text inside the glob, not a navigator cell.
            var invPos = glob.FindFirstDescendant (cf => cf.ByText ("Use ZBW blade")).GetClickablePoint ();
            MouseMove (invPos);
            Assert.IsNotNull (FindTooltip ("No ZBW blades available"), "Tool tip not displayed.");
            // Escape is sent before the inventory is reopened. w is then fetched again instead of
            // reused.
            Type (KeyShort.ESCAPE);
            window.FindFirstChild ("CmdBar").FindFirstChild (cf => cf.ByName ("inventory")).Click ();
            w = FindElement (() => window.FindFirstChild ().FindFirstChild (cf => cf.ByName ("Tool Inventory")))?.Parent;
            Assert.IsNotNull (w, "Fold tool inventory not opened");

            // Only ZBW100 is enabled again, and with a single click, unlike the double-clicks used
            // when disabling. The category is not reselected before this search.
            var lstW = w.FindFirstChild (cf => cf.ByClassName ("FToolList")).FindFirstDescendant (cf => cf.ByName ("ZBW100"));
            Assert.IsNotNull (lstW, "ZBW blade not found");
            lstW.Click ();
            w.FindFirstChild (cf => cf.ByName ("Available")).AsCheckBox ().IsChecked = true;
            w.FindFirstChild ("cCloseBtn").Click ();
            // The fold view is switched to again and the navigator expanded again. The Blade cell
            // of bend 1 is then hovered for the 'Uses ZBW blade' text.
            RunScript ("Flux.PartEditor.Current.Part.DoSwitchToFolding (); Flux.PartEditor.Current.Skin = Flux.EPartView.FoldCAM;");
            navigator = ExpandBendNavigator ();
            sPos = navigator.FindFirstDescendant (cf => cf.ByName ("1")).GetClickablePoint ();
            MouseClick (sPos);
            sPos.Y = navigator.FindFirstDescendant (cf => cf.ByName ("Blade")).GetClickablePoint ().Y;
            MouseMove (sPos);
            Assert.IsNotNull (FindTooltip ("Uses ZBW blade"), "Tool tip not displayed.");
        }
        //<summary>The ENW bending preference should be such that usage of ENW tools can be easily toggled </summary>
        [Test(2065, "'Use Two steps' option should be displayed when ENW prebend is disabled", Type = TestType.UITest)]
        public void Test_C84370 ()
        {
            var window = PerformFoldTech (tData + "17.08.dxf", "110005");
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("4")).GetClickablePoint ();
            // Bend 4 is clicked with true as the second argument, then the Blank-holder cell at
            // the same X is clicked to open the BH glob.
            MouseClick (sPos, true);
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Blank-holder")).GetClickablePoint ().Y;
            MouseClick (sPos.X, bPos);
            var glob = WaitForGlob ();
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("BH: Bend 4")), "BH glob not opened");
            var dpType = glob.FindFirstChild (cf => cf.ByControlType (ControlType.ComboBox)).AsComboBox ();
            dpType.Select ("ENW tool");
            // The process combo is the second ComboBox child, at index 1. The first is the type
            // combo set to ENW tool just above.
            var dpProc = glob.FindAllChildren (cf => cf.ByControlType (ControlType.ComboBox))[1].AsComboBox ();
            dpProc.Select ("ENW300");
            // ENW Prebend is clicked twice. It is looked up again through FindElement before the
            // second click instead of reusing the first reference.
            var NPrebend = FindElement (() => glob.FindFirstDescendant (cf => cf.ByName ("ENW Prebend")));
            NPrebend.Click ();
            NPrebend = FindElement (() => glob.FindFirstDescendant (cf => cf.ByName ("ENW Prebend")));
            NPrebend.Click ();
            // Bend 4 is clicked again. The glob reference from before is then searched for 'Use
            // two steps' without a new WaitForGlob.
            sPos = navigator.FindFirstDescendant (cf => cf.ByText ("4")).GetClickablePoint ();
            MouseClick (sPos, true);
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Use two steps")), "Use two steps not displayed.");
        }

        [Test(2066, "Setup glob should be displayed with options to save and load fsetup files", Type = TestType.UITest)]
        public void Test_C150700 ()
        {
            var window = PerformFoldTech (tData + "00.01.dxf", "112004");
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ();
            MouseClick (sPos, true);
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Blank-holder")).GetClickablePoint ().Y;
            MouseClick (sPos.X, bPos);
            var glob = WaitForGlob ();
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("BH: Bend 1")), "BH glob not opened");
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Setup")), "Setup not displayed.");
            // After Setup is clicked, WaitForGlob runs again and its result replaces glob. The new
            // glob must have Setup as a child and Save... and Load... among its descendants.
            glob.FindFirstChild (cf => cf.ByName ("Setup")).Click ();
            glob = WaitForGlob ();
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Setup")), "Setup glob not opened");
            Assert.IsNotNull (glob.FindFirstDescendant (cf => cf.ByName ("Save...")), "Save not displayed");
            Assert.IsNotNull (glob.FindFirstDescendant (cf => cf.ByName ("Load...")), "Load not displayed");
            // The same checks are repeated from the Blade row of bend 1, each time from a fresh
            // click on the bend label.
            sPos = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ();
            MouseClick (sPos, true);
            bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Blade")).GetClickablePoint ().Y;
            MouseClick (sPos.X, bPos);
            glob = WaitForGlob ();
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Blade: Bend 1")), "Blade glob not opened");
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Setup")), "Setup not displayed.");
            glob.FindFirstChild (cf => cf.ByName ("Setup")).Click ();
            glob = WaitForGlob ();
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("Setup")), "Setup glob not opened");
            Assert.IsNotNull (glob.FindFirstDescendant (cf => cf.ByName ("Save...")), "Save not displayed");
            Assert.IsNotNull (glob.FindFirstDescendant (cf => cf.ByName ("Load...")), "Load not displayed");
        }
        //<summary>Flux should use ACB with ENW when setting is enabled</summary>
        [Test(2081, "Flux should use ACB with ENW when setting is enabled", Type = TestType.UITest)]
        public void Test_C120090 ()
        {
            try {
                var cfg = "(FluxSettings){ Fold:{ ZBWConfig:{ ACBLInstalled:True ACBUInstalled:True ACBwithENW:True }}}";
                // PerformFoldTech's return value is not stored. The try/finally cleanup matches
                // the other ACB tests.
                PerformFoldTech (tData + "03.01.dxf", "112004", cfg);
                var navigator = ExpandBendNavigator ();
                var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("6")).GetClickablePoint ();
                MouseClick (sPos, true);
                var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Blank-holder")).GetClickablePoint ().Y;
                MouseClick (sPos.X, bPos);
                var glob = WaitForGlob ();
                Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("BH: Bend 6")), "BH glob not opened");
                var dpType = glob.FindFirstChild (cf => cf.ByControlType (ControlType.ComboBox)).AsComboBox ();
                // ENW tool is chosen in the BH glob of bend 6 before the ACB row is hovered at the
                // same column.
                dpType.Select ("ENW tool");
                var bPos2 = navigator.FindFirstDescendant (cf => cf.ByText ("ACB")).GetClickablePoint ().Y;
                MouseMove (new Point (sPos.X, bPos2));
                Assert.IsNotNull (FindTooltip ("Angle measurement enabled"), "Tool tip not displayed.");
            }
            finally {
                File.Delete (fluxDataPath + @"machine/112004/settings.curl");
                RunScriptWithOutput ("Flux.FoldMachine.Reload (112004); var result = \"done\";");
            }
        }
        [Test(2097, "The ENW plate should be hidden when the view is from the top", Type = TestType.Unstable)]
        public static void Test_C167524 ()
        {
            var window = PerformFoldTech (tData + "00.01.dxf", "112004");
            var navigator = Utils.ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ();
            MouseClick (sPos, true);
            var bPos = navigator.FindFirstDescendant (cf => cf.ByText ("Blank-holder")).GetClickablePoint ().Y;
            MouseClick (sPos.X, bPos);
            var glob = WaitForGlob ();
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("BH: Bend 1")), "BH glob not opened");
            // The first ComboBox child must read 'Core composition' before ENW tool is selected.
            // Collapse closes its list before the scene view changes.
            var dpType = glob.FindAllChildren (cf => cf.ByControlType (ControlType.ComboBox))[0].AsComboBox ();
            Assert.AreEqual (dpType.SelectedItem.Name, "Core composition");
            dpType.Select ("ENW tool");
            dpType.Collapse ();
            // The view is set to Top with two further numbers. The pixel position computed below
            // depends on this view, so the view change has to come first.
            Utils.ChangeSceneView (Utils.View.Top, -60, 45);
            // MeasurePtToPixel turns a scene point into a screen position. Clicking there must
            // open a glob with a child showing 'Plane'.
            MouseClick (Utils.MeasurePtToPixel (new Utils.Measure (0, -100, 0)));
            glob = WaitForGlob (window);
            Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByText ("Plane")), "Plane glob not opened");
        }

        [Test(5006, "Flux should mount ZBW tools automatically to avoid part blade collisions", Type = TestType.RegressionSuite)]
        public void Test_C84345 ()
        {
            var window = PerformFoldTech (tData + "96025-1-P630__SWP_001.sldprt");
            var navigator = ExpandBendNavigator ();
            var sPos = navigator.FindFirstDescendant (cf => cf.ByName ("4")).GetClickablePoint ();
            MouseClick (sPos);
            // Point is a struct, so only Y is replaced. The X of bend 4 is kept for the Blade row
            // hover.
            sPos.Y = navigator.FindFirstDescendant (cf => cf.ByName ("Blade")).GetClickablePoint ().Y;
            MouseMove (sPos);
            Assert.IsNotNull (FindTooltip ("Uses ZBW blade"), "ZBW blade not used");
        }
        //<summary>Flux should report collisions between the part and the support table during rotation stages</summary>
        [Test(2163, "Flux should report collisions between the part and the support table during rotation stages", Type = TestType.UITest)]
        public void Test_C168137 ()
        {
            var window = PerformFoldTech (tData + "C168137.fx", "112004");
            var navigator = ExpandBendNavigator ();
            // The R1 and R3 columns share the Part-handling row Y. Both hovers must report the
            // support table collision.
            var xPos = navigator.FindFirstDescendant (cf => cf.ByText ("R1")).GetClickablePoint ().X;
            var xPos1 = navigator.FindFirstDescendant (cf => cf.ByText ("R3")).GetClickablePoint ().X;
            var yPos = navigator.FindFirstDescendant (cf => cf.ByText ("Part-handling")).GetClickablePoint ().Y;
            MouseMove (new Point (xPos, yPos));
            Assert.IsNotNull (FindTooltip ("Collision with support table"), "Tool tip not displayed.");
            MouseMove (new Point (xPos1, yPos));
            Assert.IsNotNull (FindTooltip ("Collision with support table"), "Tool tip not displayed.");
        }

        /// <summary>
        /// Static copies of the Utils path values, assigned when this class's static fields are
        /// initialised, so a later reassignment in Utils is not seen here. Inside this class they
        /// take precedence over the same-named Utils members imported by using static.
        /// </summary>
        private static string tData = Utils.tData;
        private static string fluxPath = Utils.fluxPath;
        private static string tempPath = Utils.tempPath;
        private static string fluxDataPath = Utils.fluxDataPath;

        /// <summary>
        /// Nested fixture whose PreSetup sets Flux.Experimental.CheckFoldOffCenter and saves it,
        /// and whose TearDown clears it and saves again. Each test loads a file with a second
        /// argument and feeds shift values through the three check helpers.
        /// </summary>
        [TestFixture (4000, "Part Off Center warning and error", Module = "Fold Tech")]
        class PartOffCenter
        {
            [TestInitialize]
            public void Setup ()
            {
            }
            [FixtureInitialize]
            public static void PreSetup ()
            {
                ResetFluxData (false);
                // This runs after ResetFluxData, so the flag written here is the last change made
                // in setup. RunScriptWithOutput returns the script's result value.
                RunScriptWithOutput ("Flux.Experimental.CheckFoldOffCenter = true; Flux.Experimental.Save(); var result = \"done\";");
            }
            [FixtureCleanUp]
            public void TearDown ()
            {
                // The flag is cleared and saved, so fixtures that run later see it set to false.
                RunScriptWithOutput ("Flux.Experimental.CheckFoldOffCenter = false; Flux.Experimental.Save(); var result = \"done\";");
            }

            [Test(4012, "Off center warning and error for part of length 0 to 200 (5030)", Type = TestType.UITest)]
            public void Test_C120057 ()
            {
                //OffCenter test for machine size 5030 
                var window = PerformFoldTech (tData + "C120057.dxf", "110002");
                // The Navigator child of window is looked up through FindElement before any shift.
                // The result is not kept.
                FindElement (() => window.FindFirstChild ("Navigator"));
                // The three calls run in order on the same loaded part. Each string is typed into
                // PartXShift as given, so '7' and then '158' make two separate checks for the
                // warning text.
                CheckErrOffCenter (new string [] { "0" }); // Part is off center: Error
                CheckWarnOffCenter (new string[] { "7", "158" }); // Part is slightly off center: Warning
                CheckOffCenter (new string[] { "32", "133" }); // No intra-part collisions: No indication 
            }

            [Test (4013, "Off center warning and error for part of length 0 to 200 (7030)", Type = TestType.UITest)]
            public void Test_C120063 ()
            {
                //OffCenter test for machine size 7030 
                var window = PerformFoldTech (tData + "C120057.dxf", "112002");
                FindElement (() => window.FindFirstChild ("Navigator"));
                // With the second argument 112002, the error, warning and no-indication values are
                // symmetric around zero, here 76/-76, 51/-51 and 0. The 110002 tests use
                // asymmetric pairs.
                CheckErrOffCenter (new string[] { "76", "-76" });//Part is off center: Error
                CheckWarnOffCenter (new string[] { "51", "-51" });// Part is slightly off center: Warning
                CheckOffCenter(new string[] {"0"});// No intra-part collisions: No indication
            }

            [Test(4014, "Off center warning and error for part of length 200 to 600 (5030)", Type = TestType.UITest)]
            public void Test_C120058 ()
            {
                //OffCenter test for part of length 200 - 600 - machine size 5030
                var window = PerformFoldTech (tData + "00.01.dxf", "110002");
                FindElement (() => window.FindFirstChild ("Navigator"));
                // For 00.01.dxf with 110002, the error is expected at -19 and 184, the warning at
                // 0, and no indication at 32 and 133.
                CheckErrOffCenter (new string[] { "-19", "184" }); // Part is off center: Error
                CheckWarnOffCenter (new string[] { "0" }); // Part is slightly off center: Warning
                CheckOffCenter (new string[] { "32", "133" }); // No intra-part collisions: No indication 
            }
            [Test (4015, "Off center warning and error for part of length 200 to 600 (7030)", Type = TestType.UITest)]
            public void Test_C120064 ()
            {
                //OffCenter test for part of length 200 - 600 - machine size 7030
                var window = PerformFoldTech (tData + "00.01.dxf", "112002");
                FindElement (() => window.FindFirstChild ("Navigator"));
                CheckErrOffCenter(new string[] {"101", "-101"});//Part is off center: Error
                CheckWarnOffCenter(new string[] { "51", "-51" });// Part is slightly off center: Warning
                CheckOffCenter(new string[] { "0" });// No intra-part collisions: No indication
            }
            [Test (4016, "Off center warning and error for part of length 600 to 800 (5030)", Type = TestType.UITest)]
            public void Test_C120059 ()
            {
                //OffCenter test for part of length 600 - 800 - machine size 5030
                var window = PerformFoldTech (tData + "C120059.dxf", "110002");
                FindElement (() => window.FindFirstChild ("Navigator"));
                // The same layout on C120059.dxf: error at 234 and -69, no indication at 158 and
                // 7.
                CheckErrOffCenter (new string[] { "234", "-69" }); // Part is off center: Error
                CheckWarnOffCenter (new string[] { "0" }); // Part is slightly off center: Warning
                CheckOffCenter (new string[] { "158", "7" }); // No intra-part collisions: No indication 
            }
            [Test (4017, "Off center warning and error for part of length 600 to 800 (7030)", Type = TestType.UITest)]
            public void Test_C120065 ()
            {
                //OffCenter test for part of length 600 - 800 - machine size 7030
                var window = PerformFoldTech (tData + "C120059.dxf", "112002");
                FindElement (() => window.FindFirstChild ("Navigator"));
                CheckErrOffCenter(new string[] {"151", "-151"});//Part is off center: Error
                CheckWarnOffCenter(new string[] { "76", "-76" });// Part is slightly off center: Warning
                CheckOffCenter(new string[] { "0" });// No intra-part collisions: No indication
            }
            [Test (4018, "Off center warning and error for part of length 800 to 1000 (5030)", Type = TestType.UITest)]
            public void Test_C120060 ()
            {
                //OffCenter test for part of length 800 - 1000 - machine size 5030
                var window = PerformFoldTech (tData + "C120060.dxf", "110002");
                FindElement (() => window.FindFirstChild ("Navigator"));
                // Here the values sit close together: a warning at 184 and no indication at 183,
                // then -19 and -18. A one-step shift changes the expected text.
                CheckErrOffCenter (new string[] { "259", "-94" }); // Part is off center: Error
                CheckWarnOffCenter (new string[] { "184", "-19" }); // Part is slightly off center: Warning
                CheckOffCenter (new string[] { "183", "-18" }); // No intra-part collisions: No indication 
            }
            [Test (4019, "Off center warning and error for part of length 800 to 1000 (7030)", Type = TestType.UITest)]
            public void Test_C120066 ()
            {
                //OffCenter test for part of length 800 - 1000 - machine size 7030
                var window = PerformFoldTech (tData + "C120060.dxf", "112002");
                FindElement (() => window.FindFirstChild ("Navigator"));
                CheckErrOffCenter(new string[] {"176", "-176"});//Part is off center: Error
                CheckWarnOffCenter(new string[] { "101", "-101" });// Part is slightly off center: Warning
                CheckOffCenter(new string[] { "100", "-100" });// No intra-part collisions: No indication
            }
            [Test(4020, "Off center warning and error for part of length > 1000 (5030)", Type = TestType.UITest)]
            public void Test_C120061 ()
            {
                //OffCenter test for part of length > 1000 - machine size 5030
                var window = PerformFoldTech (tData + "03.01.dxf", "110002");
                FindElement (() => window.FindFirstChild ("Navigator"));
                CheckErrOffCenter (new string[] { "274", "-129" }); // Part is off center: Error
                CheckWarnOffCenter (new string[] { "174", "-29" }); // Part is slightly off center: Warning 
                // Three positions are checked for no indication on this file. The helper loops
                // over however many are given.
                CheckOffCenter (new string[] { "0", "173", "-28" }); // No intra-part collisions: No indication 
            }
            [Test(4021, "Off center warning and error for part of length > 1000 (7030)", Type = TestType.UITest)]
            public void Test_C120067 ()
            {
                //OffCenter test for part of length > 1000 - machine size 7030
                var window = PerformFoldTech (tData + "03.01.dxf", "112002");
                FindElement (() => window.FindFirstChild ("Navigator"));
                CheckErrOffCenter(new string[] {"201", "-201"});//Part is off center: Error
                CheckWarnOffCenter(new string[] { "101", "-101" });// Part is slightly off center: Warning
                CheckOffCenter(new string[] { "100", "-100" });// No intra-part collisions: No indication
            }

            [Test(4022, "Off center warning/error should NOT be displayed for part position within range from machine center", Type = TestType.UITest)]
            public void Test_C120062 ()
            {
                //No Offcenter indication since position is within range from printed centre i.e including the set limits of 50mm
                var window = PerformFoldTech (tData + "00.01.dxf", "110001");
                FindElement (() => window.FindFirstChild ("Navigator"));
                // Only the warning and no-indication helpers run for this second argument. No
                // error position is checked.
                CheckWarnOffCenter(new string[] { "0" });// Part is slightly off center: Warning
                CheckOffCenter(new string[] { "32", "133" });// No intra-part collisions: No indication
            }
            /// <summary>
            /// Expands the navigator and clicks bend 1. It then opens the Blank-holder cell of bend
            /// 1 through MouseClickAtNavigator, types finalPos into the glob's PartXShift field,
            /// sends Return and closes the glob. Every off-center check goes through this method,
            /// so every shift is made from that one glob.
            /// </summary>
            public static void ShiftPartCenter (string finalPos = "" )
            {
                var navigator = Utils.ExpandBendNavigator ();
                navigator.FindFirstDescendant (cf => cf.ByText ("1")).Click ();
                Utils.MouseClickAtNavigator ("1", "Blank-holder");
                // FindElement receives a lambda that first waits for the glob and then takes its
                // PartXShift child. The text replaces whatever the field held before.
                var txtPos = FindElement (()=>Utils.WaitForGlob ().FindFirstChild ("PartXShift")).AsTextBox();
                txtPos.Text = finalPos;
                Type (KeyShort.RETURN);
                Utils.CloseGlob ();
            }
            /// <summary>
            /// Loops over the positions in array order. For each one it shifts the part, hovers the
            /// Flange cell of bend 1 and asserts a tooltip with msg. An empty array checks nothing,
            /// and msg defaults to the error text.
            /// </summary>
            public static void CheckErrOffCenter (string[] pPosition, string msg = "Part is off-center")
            {
                for (var i = 0; i < pPosition.Length; i++) {
                    ShiftPartCenter (pPosition[i]);
                    // The hover comes right after the glob is closed. It targets the Flange row of
                    // bend 1, a different row from the Blank-holder cell used to make the shift.
                    MouseMoveAtNavigator ("1", "Flange");
                    var tooltip = Utils.FindTooltip (msg);
                    // The verbatim strings with doubled quotes wrap msg in quotes, for example
                    // "Part is off-center" Tool tip not displayed.
                    Assert.IsNotNull (tooltip, @"""" + msg + @""" Tool tip not displayed");
                }
            }
            /// <summary>
            /// Same loop, but the expected text is 'Part is slightly off-center'.
            /// </summary>
            public static void CheckWarnOffCenter (string[] pPosition) => CheckErrOffCenter (pPosition, "Part is slightly off-center");
            /// <summary>
            /// Same loop, but the expected text at Flange is 'No intra-part collisions', which
            /// these tests use as the no-indication case.
            /// </summary>
            public static void CheckOffCenter (string[] pPosition) => CheckErrOffCenter (pPosition, "No intra-part collisions");

            /// <summary>
            /// The nested class's own copy of Utils.tData. Inside PartOffCenter it is used instead
            /// of the outer class's field of the same name.
            /// </summary>
            private static string tData = Utils.tData;
        }
    }
}
