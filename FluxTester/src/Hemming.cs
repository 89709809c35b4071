/*
 * Automated UI tests for hem bends in the Bend Tech module. Each test loads a drawing through
 * Utils, drives the running application with C# script strings, then checks FlaUI automation
 * elements, a rendered scene image, or a dumped text file against reference data under
 * Utils.tData. The per-test setup and cleanup hooks are empty, so state a test changes carries
 * over to later tests unless that test restores it. That state includes the machine options file,
 * the settings, the copied tool list and the DeveloperMC flag.
 */
using Flit;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Drawing;
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.WindowsAPI;
using FlaUI.Core.Definitions;
using FlaUI.Core.AutomationElements.PatternElements;
using FlaUI.Core.Input;
using FlaUI.Core.Tools;

namespace FluxTester
{
    /// <summary>
    /// Fixture 9, listed under the Bend Tech module, with the hem tests numbered inside it.
    /// </summary>
    [TestFixture(9, "Hemming Tests", Module = "Bend Tech")]
    class Hemming
    {
        [TestInitialize]
        void Setup()
        {
        }

        [TestCleanUp]
        void tearDown()
        {
        }

        /// <summary>
        /// Runs once for the fixture before its tests, calling Utils.FlushTempPath and then
        /// Utils.ResetFluxData with false.
        /// </summary>
        [FixtureInitialize]
        void PreSetup()
        {
            Utils.FlushTempPath();
            Utils.ResetFluxData(false);
        }

        // HEm Tests ------------------------------------------------------------------------------

        [Test(95, "Coining should NOT be displayed in bend glob for hem bends")]
        public void Test_C122226()
        {
            // Ops is zero-based, so selecting Ops[1] is expected to show in the glob as "Bend 2",
            // which the first assert checks.
            AutomationElement window1 = Utils.PerformBendTech(Utils.tData + "00.04.dxf", "120057", "");
            Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[1], Flux.EModifiers.None)");
            AutomationElement glob = Utils.WaitForGlob(window1, 5);
            Assert.IsNotNull(glob.FindFirstChild(a => a.ByName("Bend 2")), "");
            // FindFirstDescendant searches the whole glob tree, so this fails if a "Coining"
            // element appears at any depth, not just as a direct child.
            Assert.AreEqual(glob.FindFirstDescendant(a => a.ByName("Coining")), null);
        }

        [Test(96, "Coining should NOT be displayed in bend glob for hem bends")]
        public void Test_C122227()
        {
            // Unlike the previous test, this one opens the flat drawing without bend tech and
            // selects the first E2Bendline entity before any bending is set up.
            AutomationElement window = Utils.OpenFile(Utils.tData + "00.04.dxf", false);
            Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.Dwg.Entities.First(a=>a is Flux.E2Bendline), Flux.EModifiers.None)");
            AutomationElement glob = Utils.WaitForGlob(window, 5);
            Assert.IsNotNull(glob.FindFirstChild(a => a.ByName("Bend-line")), "");
            // Changes the bend-line's first combo box to item 1 before the part is folded, so the
            // later bend operation is built from that choice.
            var sel = glob.FindFirstChild(a => a.ByClassName("ComboBox")).AsComboBox();
            sel.Expand();
            sel.Select(1);
            sel.Collapse();

            // The bend-line glob is closed first, so the later wait returns the glob for the
            // selected bend operation rather than this one.
            Utils.CloseGlob(glob);
            // Folds the part to 3D, switches it to bending on machine 120057, and shows the
            // BendCAM view; the result variable gives the script an output value.
            string res = Utils.RunScriptWithOutput(@"Flux.PartEditor.Current.Part.DoFoldTo3D(); " +
                "Flux.PartEditor.Current.Part.DoSwitchToBending (Flux.EDoFlags.Default, Flux.BendMachine.Get(120057)); " +
                "Flux.PartEditor.Current.Skin = Flux.EPartView.BendCAM; " +
                "var result = \"done\";");
            Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[1], Flux.EModifiers.None);");
            glob = Utils.WaitForGlob(window, 5);
            Assert.IsNotNull(glob.FindFirstChild(a => a.ByName("Bend 2")), "");
            Assert.AreEqual(glob.FindFirstDescendant(a => a.ByName("Coining")), null);
        }

        [Test(97, "Hemming with FEV hem die")]
        public void Test_C123130()
        {
            // INI-style option text that ConfigureMachine applies to machine 120057 for this test
            // only.
            string backGauge = @"[Data]
Version = 2
Name = 5130 6A B23
BendGuard = 1
BendAidLeft = 1
BendAidRight = 1
ACBClassic = 1
ACBWireless = 1
FastPressSpeed = 0
IAxis = 2
ACBLaser = 1";
            Utils.ConfigureMachine("120057", "", backGauge);
            Utils.PerformBendTech(Utils.tData + "bendtooling/test_c123130/00.04.dxf", "120057", "");
            // Simulates the second operation, matching the reference image bend2.png.
            Utils.RunScript("Flux.PartEditor.Current.Part.BendTech.SimOp = Flux.PartEditor.Current.Part.BendTech.Ops[1];");
            // Fixes the camera direction and angles so the rendered image can match the stored
            // reference.
            Utils.ChangeSceneView(Utils.View.Left, -60, 45);
            Utils.RenderSceneToFile(Utils.tempPath + "test.png");
            // cleanUp
            File.Delete(Utils.fluxDataPath + "machine\\120057\\options.ini");
            Utils.RunScript("Flux.Machine.UnloadAll ();");
            Assert.AreBitmapsEqual(Utils.tData + "bendtooling/test_c123130/bend2.png",
                Utils.tempPath + "test.png", 98);
        }

        [Test(112, "Flux should allow tool change from EV-F to EV die in hem bends in I axis machines")]
        public void Test_C123202()
        {
            // DeveloperMC is turned off before the file opens; this test does not set it back.
            Utils.RunScript("Flux.FX.DeveloperMC = false;");
            AutomationElement window = Utils.OpenFile(Utils.tData + "bendtooling/c25212.fxdiag", false);
            // Selects the first lower mount (IsUpper false) in the setup of the first operation,
            // then opens Change Tool from its glob.
            Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First(a=>!a.IsUpper), Flux.EModifiers.None)");
            AutomationElement Glob = Utils.WaitForGlob(window, 5);
            Glob.FindFirstDescendant(a => a.ByName("Change Tool")).Click();
            // Retry.Find polls every 0.3 s for up to 10 s until the replace-tool dialog appears.
            AutomationElement replaceToolDlg = Retry.Find(() => window.FindFirstChild(a => a.ByName("BReplaceToolDlg")),
                new RetrySettings { Interval = TimeSpan.FromSeconds(0.3), Timeout = TimeSpan.FromSeconds(10) });
            // The filter is switched on here, while the non-I-axis test switches it off, so each
            // test lists the dies it expects.
            replaceToolDlg.FindFirstChild("cFilter").AsCheckBox().IsToggled = true;
            Thread.Sleep(300);
            // First throws if no list entry's name contains "EV-TEST", which fails the test before
            // the enabled check.
            AutomationElement EVF = replaceToolDlg.FindFirstChild(a => a.ByClassName("ScrollViewer")).FindAllChildren().First(a => a.Name.Contains("EV-TEST"));
            Assert.True(EVF.IsEnabled, "die.IsEnabled");
            var point = EVF.GetClickablePoint();
            point.Offset(0, -60); // point on top of the die i.e on the icon of the die
            Utils.MouseClick(point);
            Thread.Sleep(500); // allow updating UI due to changing the tool
            // Reads the first die mount of the second operation to confirm the replacement reached
            // the hem bend.
            string tool = Utils.RunScriptWithOutput("var result = Flux.PartEditor.Current.Part.BendTech.Ops[1].DieMounts[0].ToString ();");
            Assert.AreEqual(tool, "BendMount: EV-TEST 425");
        }

        [Test(113, "Flux should NOT allow tool change from EV-F to EV die in hem bends in non I axis machines")]
        public void Test_C123203()
        {
            // Uses a separate diagram file, c25212a, for the non-I-axis case.
            AutomationElement window = Utils.OpenFile(Utils.tData + "/bendtooling/c25212a.fxdiag", false);
            Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First(a=>!a.IsUpper), Flux.EModifiers.None)");
            AutomationElement Glob = Utils.WaitForGlob(window, 5);
            Glob.FindFirstDescendant(a => a.ByName("Change Tool")).Click();
            AutomationElement replaceToolDlg = Retry.Find(() => window.FindFirstChild(a => a.ByName("BReplaceToolDlg")),
                new RetrySettings { Interval = TimeSpan.FromSeconds(0.3), Timeout = TimeSpan.FromSeconds(10) });
            Assert.AreEqual(replaceToolDlg.Name, "BReplaceToolDlg");
            replaceToolDlg.FindFirstChild("cFilter").AsCheckBox().IsToggled = false;
            Thread.Sleep(300);
            AutomationElement EVF = replaceToolDlg.FindFirstChild(a => a.ByClassName("ScrollViewer")).FindAllChildren().First(a => a.Name.Contains("EV002"));
            var point = EVF.GetClickablePoint();
            point.Offset(0, -60); // point on top of the die i.e on the icon of the die
            Utils.MouseMove(point);
            // Hovering over the EV002 icon should raise a "Process mismatch" tooltip;
            // throwOnTimeOut makes a missing tooltip end the test with an exception.
            Assert.IsNotNull(Utils.FindElement(() => replaceToolDlg.FindFirstDescendant(a => a.ByName("Process mismatch")), 0.2, 5, throwOnTimeOut: true),
                "Tool tip not displayed");
            Utils.MouseClick(point);
            // The value is taken right after the click and asserted only after the Image child is
            // clicked, so that click runs whether or not the check fails.
            bool res = EVF.IsOffscreen;
            replaceToolDlg.FindFirstChild(a => a.ByClassName("Image")).Click();
            Assert.False(res, "res");
        }

        [Test(114, "Flux should display same sort options as bend tool inventory in replace tool dialog")]
        public void Test_C123204()
        {
            AutomationElement window = Utils.PerformBendTech(Utils.tData + "00.01.dxf", "120057", "");
            // The sort options are read first from the bend tool inventory dialog and reused as
            // the expected lists for both mount rows.
            AutomationElement invenotryDlg = Utils.OpenFluxDlg(Utils.FluxDBDlg.BendTools);

            // get the bend tool inventory sorting options
            var sort = invenotryDlg.FindFirstChild("cbSortBy").AsComboBox();
            sort.Expand();
            // Items is read while the combo box is expanded.
            var ToolInventorySortOptions = sort.Items;
            sort.Collapse();
            invenotryDlg.FindFirstChild().Click();

            // get the replace tool sorting options
            Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First(a=>a.IsUpper), Flux.EModifiers.None)");
            AutomationElement Glob = Utils.WaitForGlob(window, 5);
            Glob.FindFirstDescendant(a => a.ByName("Change Tool")).Click();
            AutomationElement replaceToolDlg = Utils.FindElement(() => window.FindFirstChild(a => a.ByName("BReplaceToolDlg")), 0.2, 5);
            sort = replaceToolDlg.FindFirstChild("cSort").AsComboBox();
            sort.Expand();
            // Two copies are made because the upper row is expected to lack "V.Width" and the
            // lower row to lack "Radius"; First throws if either name is absent from the inventory
            // list.
            var list1 = ToolInventorySortOptions.ToList();
            var list2 = ToolInventorySortOptions.ToList();
            list1.Remove(ToolInventorySortOptions.First(a => a.Name == "V.Width"));
            list2.Remove(ToolInventorySortOptions.First(a => a.Name == "Radius"));
            Assert.AreEqual(list1.ToArray(), sort.Items);
            sort.Collapse();
            replaceToolDlg.FindFirstChild().Click();

            // do the same for the lower row
            Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First(a=>!a.IsUpper), Flux.EModifiers.None)");
            Glob = Utils.WaitForGlob(window, 5);
            Glob.FindFirstDescendant(a => a.ByName("Change Tool")).Click();
            replaceToolDlg = Utils.FindElement(() => window.FindFirstChild(a => a.ByName("BReplaceToolDlg")), 0.2, 5);
            sort = replaceToolDlg.FindFirstChild("cSort").AsComboBox();
            sort.Expand();
            Assert.AreEqual(list2.ToArray(), sort.Items);
            sort.Collapse();
            replaceToolDlg.FindFirstChild().Click();
        }

        [Test(210, "The segments of the die and the hem bar should be the same when 'tool inventory check' is disabled")]
        public void Test_C149208()
        {
            // Sets InfiniteBInventory to True; the next test is identical except that it uses
            // False and a different reference file.
            Utils.SetFluxSettings(@"(FluxSettings){ 
            Bend:{ ACBSystems:[ Laser Wireless Classic ] ACBErrorTolerance:0.5  InfiniteBInventory:True }
            Env:{ Language:EN  Unit:MM }}");
            // Clears the settings object and unloads the machines so the bend tech below starts
            // from the settings just written.
            Utils.RunScript("Flux.FX.Settings = null; Flux.Machine.UnloadAll ();");

            // Removes any earlier temp.txt so the comparison cannot pass on a dump left by a
            // previous test.
            if (File.Exists(Utils.tempPath + "temp.txt"))
                File.Delete(Utils.tempPath + "temp.txt");
            // Copies the tool list into the data folder, overwriting any existing copy; both tests
            // use the same list.
            File.Copy(Utils.tData + "bendtooling/test_C149208/Lindl_5230.btools", Utils.fluxDataPath + "bendtools/lists/Lindl_5230.btools", true);
            Utils.PerformBendTech(Utils.tData + "bendtooling/test_C149208/0815_Falzung_mit_Spalt.geo", "120057", "");
            Utils.ExpandBendNavigator();
            Utils.DumpBendTech("");
            Assert.AreTextFilesEqual(Utils.tData + "bendtooling/test_C149208/C149208.txt", Utils.tempPath + "temp.txt");
        }

        [Test(211, "The segments of the die and the hem bar should be the same when 'tool inventory check' is enabled")]
        public void Test_C149209()
        {
            // Same flow as the previous test with InfiniteBInventory False, compared against
            // C149209.txt.
            Utils.SetFluxSettings(@"(FluxSettings){ 
            Bend:{ ACBSystems:[ Laser Wireless Classic ] ACBErrorTolerance:0.5  InfiniteBInventory:False }
            Env:{ Language:EN  Unit:MM }}");
            Utils.RunScript("Flux.FX.Settings = null; Flux.Machine.UnloadAll ();");

            if (File.Exists(Utils.tempPath + "temp.txt"))
                File.Delete(Utils.tempPath + "temp.txt");
            File.Copy(Utils.tData + "bendtooling/test_C149208/Lindl_5230.btools", Utils.fluxDataPath + "bendtools/lists/Lindl_5230.btools", true);
            Utils.PerformBendTech(Utils.tData + "bendtooling/test_C149208/0815_Falzung_mit_Spalt.geo", "120057", "");
            Utils.ExpandBendNavigator();
            Utils.DumpBendTech("");
            Assert.AreTextFilesEqual(Utils.tData + "bendtooling/test_C149208/C149209.txt", Utils.tempPath + "temp.txt");
        }
    }
}
