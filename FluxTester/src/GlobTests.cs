/*
 * UI automation tests for the Flux bend-tooling "glob" panels, driven through FlaUI and the Utils
 * helpers. Each test first sets up state: it copies tool-list or library files, writes a machine
 * options.ini, or imports dies through a Flux script. It then runs BendTech or opens a file and
 * selects a mount or segment, by script or by mouse click, so that a glob panel appears. Finally
 * it looks up elements in that panel by name, class or control type. Files under
 * Utils.fluxDataPath are only picked up after Flux caches are flushed or unloaded, so each file
 * change is followed by such a script. Most tests undo their changes in a finally block.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Drawing;
using System.Drawing.Imaging;
using Flit;
using FlaUI;
using FlaUI.Core;
using FlaUI.Core.Definitions;
using FlaUI.UIA3;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Input;
using FlaUI.Core.Conditions;
using FlaUI.Core.WindowsAPI;
using FlaUI.Core.EventHandlers;
using System.Threading;
using System.Linq;
using System.Windows;

namespace FluxTester {
// Bend Tooling tests

#region GlobTests 
    [TestFixture (15, "Glob tests", Module = "Bend Tech")]
    partial class GlobTests {
        [TestInitialize()]
        void Setup() {}

        /// <summary>
        /// Runs after each test and unloads tool library 0, so a test that replaced or uninstalled
        /// library files does not leave a stale in-memory copy for the next test.
        /// </summary>
        [TestCleanUp()]
        void tearDown() { Utils.RunScript("Flux.BToolLibrary.Unload (0);"); }
        /// <summary>
        /// Resets the Flux data folder once for the whole fixture, before any test runs.
        /// </summary>
        [FixtureInitialize()]
        void PreSetup() { Utils.ResetFluxData(false); }


        /// <summary>
        /// Checks that the replace-tool dialog shows only the tools of the chosen tool list, and
        /// that the choice is still set when the dialog is reopened.
        /// </summary>
        [Test(16, "Tools not in the selected 'Tool-list' should not be displayed in replace tool panel. ", Type = TestType.Automated)]
        public void Test_C148303() {
            // Installs the 408 list, overwriting any existing copy. Flux only sees the new file
            // after the Flush script that follows, which sets result so RunScriptWithOutput has a
            // value to return.
            File.Copy(Utils.tData+"bendtooling/test_C148303/408.btools", Utils.fluxDataPath+ "bendtools/lists/408.btools", true);
            Utils.RunScriptWithOutput("Flux.BToolLists.Flush (); var result = \"done\";", 5000);           
            // Runs BendTech on the DXF for machine 120057. The returned root element is where the
            // glob and the replace dialog are searched for later.
            FlaUI.Core.AutomationElements.AutomationElement fluxRoot = Utils.PerformBendTech(Utils.tData+"00.01.dxf", "120057", "");
            // Launch glob
            Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First(a=>a.IsUpper), Flux.EModifiers.None)");
            // Selecting the first upper mount by script is what raises the glob. WaitForGlob then
            // returns that panel.
            FlaUI.Core.AutomationElements.AutomationElement globPanel = Utils.WaitForGlob(fluxRoot, 5);
            // Replace a tool
            globPanel.FindFirstDescendant(cf => cf.ByName("Change Tool")).Click();
            // The pause gives the dialog time to appear. The code expects the dialog to be the
            // first child of the root, and the name assertion confirms this before anything else
            // is touched.
            Thread.Sleep(500);
            FlaUI.Core.AutomationElements.AutomationElement replacePanel = fluxRoot.FindFirstChild();
            try {
                Assert.AreEqual(replacePanel.Name, "BReplaceToolDlg");
                // The filter box is ticked before a list is chosen, so the scroll list holds only
                // the tools of the chosen list.
                replacePanel.FindFirstChild("cFilter").AsCheckBox().IsToggled = true;
                // Set tool list to 408
                var combo = replacePanel.FindFirstChild("cGamut").AsComboBox();
                // After 408 is selected, the scroll viewer must hold exactly three Text children,
                // one for each tool in the copied list.
                combo.Expand();
                combo.Select("408");
                combo.Collapse();
                // Check the panel has only 3 tools
                Assert.AreEqual(replacePanel.FindFirstChild(cf => cf.ByClassName("ScrollViewer")).FindAllChildren(cf => cf.ByControlType(ControlType.Text)).Length, 3);
                // Close panel and re-open it
                replacePanel.FindFirstChild().Click();
                // The dialog was closed by clicking its first child, so it is reopened from the
                // glob here.
                globPanel.FindFirstDescendant(cf => cf.ByName("Change Tool")).Click();
                Thread.Sleep(500);
                replacePanel = fluxRoot.FindFirstChild();
                Assert.AreEqual(replacePanel.Name, "BReplaceToolDlg");
                // The combo is looked up again because the reopened dialog is a new element tree,
                // and the old reference belongs to the closed one.
                combo = replacePanel.FindFirstChild("cGamut").AsComboBox();
                // Check tool list was retained
                Assert.AreEqual(combo.SelectedItem.Name, "408");
                // Check the panel has only 3 tools
                Assert.AreEqual(replacePanel.FindFirstChild(cf => cf.ByClassName("ScrollViewer")).FindAllChildren(cf => cf.ByControlType(ControlType.Text)).Length, 3);
            }
            finally {
                // Cleanup
                replacePanel.FindFirstChild().Click();
                // Cleanup closes the dialog, removes the list file and flushes the lists again, so
                // later tests do not see list 408.
                File.Delete(Utils.fluxDataPath+ "bendtools/lists/408.btools");
                Utils.RunScriptWithOutput("Flux.BToolLists.Flush (); var result = \"done\";", 5000);
            }
        }

        /// <summary>
        /// Selecting the whole Mounts collection, not one mount, brings up the station glob for the
        /// saved project with the DV adapter.
        /// </summary>
        [Test (128, "New setup option should not be displayed in station glob when dv adapter is present in the station.", Type = TestType.Regression)]
        public void Test_C122100() {
            // Open test file
            FlaUI.Core.AutomationElements.AutomationElement fluxRoot = Utils.OpenFile(Utils.tData+"bendtooling/dvtest.fx", false);
            // Launch glob
            Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts, Flux.EModifiers.None)");
            // The panel must have a top-level "Setup" child, but no "New Setup" element may appear
            // anywhere below it.
            FlaUI.Core.AutomationElements.AutomationElement globPanel = Utils.WaitForGlob(fluxRoot, 5);
            // Check 'Setup' section has btn 'New Setup'
            Assert.IsNotNull(globPanel.FindFirstChild(cf => cf.ByName("Setup")), "");
            // Check 'Dies' section doesn't have btn 'New Setup'
            Assert.AreEqual(globPanel.FindFirstDescendant(cf => cf.ByName("New Setup")), null);
        }


        /// <summary>
        /// Checks, for the first punch mount in a saved diagnostic file, that no Flip Tool button
        /// is offered.
        /// </summary>
        [Test (129, "Flip tool option should NOT be displayed for symmetric tools", Type = TestType.Regression)]
        public void Test_C120092() {
            // Open test file
            FlaUI.Core.AutomationElements.AutomationElement fluxRoot = Utils.OpenFile(Utils.tData+"c120092.fxdiag", false);
            // Launch glob
            Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First (a=>a.Tool is Flux.BPunch), Flux.EModifiers.None)");
            // The Change Tool assertion confirms that the tool glob has loaded before checking for
            // the absence of another button.
            FlaUI.Core.AutomationElements.AutomationElement globPanel = Utils.WaitForGlob(fluxRoot, 5);
            Assert.IsNotNull(globPanel.FindFirstDescendant(cf => cf.ByName("Change Tool")), "");
            // Check for the flip tool button
            FlaUI.Core.AutomationElements.AutomationElement flipBtn = globPanel.FindFirstDescendant(cf => cf.ByName("Flip Tool"));
            // The flip button may sit in the collapsed Advanced section. The section is expanded
            // only when the button is not found at once.
            if (flipBtn == null) {
                globPanel.FindFirstDescendant(cf => cf.ByName("Advanced")).Click();
            }
            // The second search runs with Advanced expanded, so a null here means the button
            // really is absent, not just hidden.
            flipBtn = globPanel.FindFirstDescendant(cf => cf.ByName("Flip Tool"));
            Assert.AreEqual(flipBtn, null);
        }

        /// <summary>
        /// Selects two segments in the 3D view and reads the length shown in the segment glob's
        /// combo box after each click.
        /// </summary>
        [Test (130, "Selected segment length should be displayed next to segment dropdown in segment glob", Type = TestType.Automated)]
        public void Test_C123249()
        {           
            // The machine options text for 120057 uses CRLF line endings and sets IAxis = 2 and
            // ACBLaser = 1.
            string set = "[Data]\r\nVersion = 2\r\nName = 5130 6A B23\r\nBendGuard = 1\r\nBendAidLeft = 1\r\nBendAidRight = 1\r\nACBClassic = 1\r\nACBWireless = 1\r\nFastPressSpeed = 0\r\nIAxis = 2\r\nACBLaser = 1";
            try{
            Utils.ConfigureMachine ("120057", "", set);
            // Perform bend
            FlaUI.Core.AutomationElements.AutomationElement fluxRoot = Utils.PerformBendTech(Utils.tData+"00.01.dxf", "120057", "");
            // open segment glob
            Utils.ChangeSceneView (Utils.View.Front, -60, 45);
            // The view is fixed to Front with the two angles, so these two model points map to
            // stable screen pixels. They are converted only after the view change.
            List<System.Drawing.Point> pts = Utils.MeasurePtsToPixel(new List<Utils.Measure>() {new Utils.Measure(-15, -30, 323), new Utils.Measure(262, -30, 323)});
            // A Ctrl-click on the first point picks a segment and raises its glob.
            Utils.MouseClick(pts[0], Utils.KeyShort.Ctrl, false);
            // options.ini is removed as soon as the selection is made. The finally block deletes
            // it again in case an earlier step threw; File.Delete does not throw for a missing
            // file.
            File.Delete (Utils.fluxDataPath + "machine/120057/options.ini");
            FlaUI.Core.AutomationElements.AutomationElement globPanel = Utils.WaitForGlob(fluxRoot, 5);
            // check segment length
            Assert.AreEqual((globPanel.FindFirstChild(cf => cf.ByClassName("ComboBox")).AsComboBox().SelectedItem as AutomationElement).Name, "500");
            // A plain click on the second point selects another segment in the same glob. The
            // short pause lets the combo update before its selected item is read, which is
            // expected to change from "500" to "10".
            Utils.MouseClick(pts[1], false, false);
            Thread.Sleep(200);
            Assert.AreEqual((globPanel.FindFirstChild(cf => cf.ByClassName("ComboBox")).AsComboBox().SelectedItem as AutomationElement).Name, "10");
            }finally{
                // Removes the machine options and unloads all machines, so that later tests reload
                // 120057 with its default configuration.
                File.Delete(Utils.fluxDataPath+"machine/120057/options.ini");
                Utils.RunScript("Flux.Machine.UnloadAll();");
            }
        }
    

        /// <summary>
        /// Expands the punch glob's Advanced section, adds a gap, and checks the color of the
        /// panel's left edge around its vertical middle.
        /// </summary>
        [Test (175, "Expanded section of a glob should NOT be borderless", Type = TestType.Manual)]
        public void Test_C144541() {
            try {
                // This options text uses bare LF line endings and turns ACBLaser off, unlike the
                // segment test.
                Utils.ConfigureMachine ("120057", "", "[Data]\nVersion = 2\nName = 5130 6A B23\nBendGuard = 1\nBendAidLeft = 1\nBendAidRight = 1\nACBClassic = 1\nACBWireless = 1\nFastPressSpeed = 0\nIAxis = 2\nACBLaser = 0");
                // Turns off the developer flag in the Flux script environment before BendTech
                // runs.
                Utils.RunScript("Flux.FX.DeveloperMC = false;");
                // Call BendTech
                FlaUI.Core.AutomationElements.AutomationElement fluxRoot = Utils.PerformBendTech(Utils.tData+"00.01.dxf", "120057", "");
                // Open the glob
                Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First (a=>a.Tool is Flux.BPunch), Flux.EModifiers.None)");
                FlaUI.Core.AutomationElements.AutomationElement globPanel = Utils.WaitForGlob(fluxRoot, 5);
                // The tool name OW202/S must appear as a direct child, which shows the glob is for
                // the expected punch.
                Assert.IsNotNull(globPanel.FindFirstChild(cf => cf.ByName("OW202/S")), "");
                // Open Advanced section
                FlaUI.Core.AutomationElements.AutomationElement gapButton = globPanel.FindFirstDescendant(cf => cf.ByName("Add Gap"));
                // The Add Gap button is only visible with Advanced expanded. Advanced is clicked
                // only when the button is missing, so an already open section is not collapsed.
                if (gapButton == null) {
                    globPanel.FindFirstChild(cf => cf.ByName("Advanced")).Click();
                    Thread.Sleep(200);
                }
                gapButton = globPanel.FindFirstDescendant(cf => cf.ByName("Add Gap"));
                gapButton.Click();
                Thread.Sleep(200);
                // The capture is taken after Add Gap and a short pause, so it shows the expanded
                // section.
                Bitmap screenshot = globPanel.Capture();
                // Check different y-positions for same color
                List<int> list = new List<int> ();
                // Samples x = 0 at y = (Height + i) / 2 for i from 0 to 9, using integer division.
                // For Height 200 this gives rows 100, 100, 101, 101 and so on up to 104. Every
                // sample must equal the same ARGB value.
                for (int i = 0; i < 10; ++i) list.Add(screenshot.GetPixel(0, (screenshot.Height+i)/2).ToArgb());
                screenshot.Dispose();
                list.ForEach(a => Assert.AreEqual(a, -10461081));
            }
            finally {
                File.Delete(Utils.fluxDataPath+"machine/120057/options.ini");
                Utils.RunScript("Flux.Machine.UnloadAll();");
            }
        }

        /// <summary>
        /// Flips one segment through the glob's Segments section and checks the IsFlipped flags of
        /// the first two pieces of the first two mounts.
        /// </summary>
        [Test (306, "Flux should allow to flip individual segments of the insert and holder", Type = TestType.Smoke)]
        public void Test_C150530() {
            // Open project
            Utils.OpenFile(Utils.tData+"bendtooling/Test_C150530.fx", false);
            // Launch glob
            Utils.RunScript("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts.First (), Flux.EModifiers.None);");
            // Passing null instead of a root element lets WaitForGlob find the panel without one.
            FlaUI.Core.AutomationElements.AutomationElement globPanel = Utils.WaitForGlob(null, 5);
            // Switch to segments section
            globPanel.FindFirstChild(cf => cf.ByName("Segments")).Click();
            // Switching to Segments rebuilds the panel, so it is fetched again before the flip
            // button is searched for.
            globPanel = Utils.WaitForGlob(null, 5);
            // get the flip segment button
            FlaUI.Core.AutomationElements.AutomationElement flipBtn = globPanel.FindFirstDescendant(cf => cf.ByName("Flip Segment"));
            // Check flip button is displayed
            Assert.IsNotNull(flipBtn, "Flip tool button not displayed");
            flipBtn.Click();
            // bool.ToString yields "True" or "False". The expected "TrueTrueFalseFalse" means
            // piece 0 of both mounts is flipped and piece 1 of both is not.
            string flipStates = Utils.RunScriptWithOutput("var m = Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts; var result = m[0].Pieces[0].IsFlipped.ToString() + m[1].Pieces[0].IsFlipped.ToString() + m[0].Pieces[1].IsFlipped.ToString() + m[1].Pieces[1].IsFlipped.ToString();", 5000);
            // check flip states
            Assert.AreEqual(flipStates, "TrueTrueFalseFalse");
        }

        /// <summary>
        /// Runs in two phases on one die mount. With one multi-V die imported, "Other V" must be
        /// absent, reported to case 122260. With both dies imported it must be present, and
        /// clicking it must change the I-axis position, reported to case 122262.
        /// </summary>
        [Test (310, "Other die option should be displayed in die glob for multi v dies", Type = TestType.Regression)]
        public void Test_C122261() {
            // Backslash paths are embedded in verbatim @"..." strings inside the script, so they
            // need no further escaping.
            string testPath = Utils.tData+"bendtooling\\Test_c122261\\";
            try {
                string dPath1 = testPath+"Multi-V_H30_W7_4_84_2462304_V140.arv";
                string dPath2 = testPath+"Multi-V_H30_W12_84_2462304_V140.arv";
                // Import one die 
                string [] cmds = {"var t = new Flux.TBendLibImport ();", "t.Load (new string[] {@\""+dPath1+"\"}, true); ", "Directory.CreateDirectory (@\""+Utils.fluxDataPath+"bendtools\\0\"); t.Save (@\""+Utils.fluxDataPath+"bendtools\\0\\bendtools.curl\");", "Flux.BToolLibrary.Unload (0); Flux.BTLIndex.Flush (); var result = \"done\";"};
                // The four script lines are, in order: create an importer, load dies, create
                // library folder 0 and save bendtools.curl, then unload the library and flush the
                // index.
                Utils.RunScriptWithOutput(cmds, 5000);
                // Perform BendTech
                Utils.PerformBendTech(testPath+"double-v.geo", "120057", "");
                // Replace tool
            Utils.ReplaceBendMount("Multi-V H30", 0, 1);
                // Launch glob
                Utils.RunScript("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Setups[0].Mounts[1],Flux.EModifiers.None);");
                // Mount 1 of the first setup is the die that ReplaceBendMount just changed to the
                // Multi-V H30.
                FlaUI.Core.AutomationElements.AutomationElement globPanel = Utils.WaitForGlob(null, 5);
                // Expand adapter options section
                if (globPanel.FindFirstDescendant(cf => cf.ByName("Add Adapter")) == null) globPanel.FindFirstChild(cf=>cf.ByName("Advanced")).Click();
                // Check 'Other V' option is not displayed
                FlaUI.Core.AutomationElements.AutomationElement otherV = globPanel.FindFirstDescendant(cf => cf.ByName("Other V"));
                // Results go to a separate case through SetResult instead of an assertion, so a
                // failure here does not stop the second phase.
                if (otherV == null) Utils.SetResult(122260, Utils.runID, Utils.TestStatus.Passed, "");
                else Utils.SetResult(122260, Utils.runID, Utils.TestStatus.Failed, "Other V button displayed with only one of the multi V dies");
                // Import both dies 
                cmds[1] = "t.Load (new string[] {@\""+dPath1+"\", @\""+dPath2+"\"}, true); ";
                // Only the load line is swapped for one that loads both dies. The other script
                // lines are reused, so the saved library is overwritten.
                Utils.RunScriptWithOutput(cmds, 5000);
                // Perform BendTech
                Utils.PerformBendTech(testPath+"double-v.geo", "120057", "");
            Utils.ReplaceBendMount("Multi-V H30", 0, 1);
                // Launch glob
                Utils.RunScript("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Setups[0].Mounts[1],Flux.EModifiers.None);");
                // BendTech and the replacement are run again so that the glob is built against the
                // two-die library.
                globPanel = Utils.WaitForGlob(null, 5);
                // Expand adapter options section
                if (globPanel.FindFirstDescendant(cf => cf.ByName("Add Adapter")) == null) globPanel.FindFirstChild(cf=>cf.ByName("Advanced")).Click();
                // Get iAxis pos
                string iPre = Utils.RunScriptWithOutput("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].Steps.First (a=>a.ToString ().Contains (\"Bending\")).IAxisPos (1).ToString ();", 5000);
                // Check 'Other V' option is displayed
                otherV = globPanel.FindFirstDescendant(cf => cf.ByName("Other V"));
                // The I-axis position of the first step whose text contains "Bending" is captured
                // before the click. A later read is compared with it to show that Other V moved
                // the axis.
                Assert.IsNotNull(otherV, "");
                otherV.Click();
                // Get iAxis pos
                string iPost = Utils.RunScriptWithOutput("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].Steps.First (a=>a.ToString ().Contains (\"Bending\")).IAxisPos (1).ToString ();", 5000);
                // Check iaxis positons are different
                if (iPre != iPost) Utils.SetResult(122262, Utils.runID, Utils.TestStatus.Passed, "");
                else Utils.SetResult(122262, Utils.runID, Utils.TestStatus.Failed, "");
            }
            finally {
                // Cleanup
                Utils.RunScript("Flux.BToolLibrary.Uninstall (0, true); Flux.BTLIndex.Flush (); var result = \"done\";");
                // Uninstalls library 0, flushes the index and closes Flux, so the next test starts
                // from a fresh instance.
                Utils.CloseFlux();
            }
        }

        /// <summary>
        /// Same Other V check, but with a prepared library, inventory and tool list copied in
        /// instead of dies imported by script.
        /// </summary>
        [Test (311, "'Other V' die option should be displayed when only one of the dies is in inventory and 'tool inventory check' is disabled", Type = TestType.Regression)]
        public void Test_C122264() {
            string testPath = Utils.tData+"bendtooling\\Test_c122261\\";
            // The same curl file is installed as both the library and the inventory. The unload
            // and flush that follow make Flux read both files again.
            Directory.CreateDirectory(Utils.fluxDataPath+"bendtools/0");
            File.Copy(Utils.tData+"bendtooling/test_c122264/bendtools.curl", Utils.fluxDataPath+"bendtools/0/bendtools.curl", true);
            File.Copy(Utils.tData+"bendtooling/test_c122264/bendtools.curl", Utils.fluxDataPath+"bendtools/0/inventory.curl", true);
            File.Copy(Utils.tData+"bendtooling/test_c122264/test_c122264.btools", Utils.fluxDataPath+"bendtools/lists/test_C122264.btools", true);
            Utils.RunScript("Flux.BToolLibrary.Unload (0); Flux.BTLIndex.Flush (); var result = \"done\";");
            try {
                // Perform BendTech
                Utils.PerformBendTech(testPath+"double-v.geo", "120057", "");
                // Replace tool
            Utils.ReplaceBendMount("Multi-V H30", 0, 1);
                // Launch glob
                Utils.RunScript("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Setups[0].Mounts[1],Flux.EModifiers.None);");
                // Mount 1 of setup 0 is the die replaced just before.
                FlaUI.Core.AutomationElements.AutomationElement globPanel = Utils.WaitForGlob(null, 5);
                // Expand adapter options section
                if (globPanel.FindFirstDescendant(cf => cf.ByName("Add Gap")) == null) globPanel.FindFirstChild(cf=>cf.ByName("Advanced")).Click();
                // Check 'Other V' option is displayed
                FlaUI.Core.AutomationElements.AutomationElement otherV = globPanel.FindFirstDescendant(cf => cf.ByName("Other V"));
                // The I-axis position is read before and after the Other V click. The two string
                // values must differ.
                Assert.IsNotNull(otherV, "'Other V' option not displayed");
                // Get iAxis pos
                string iPre = Utils.RunScriptWithOutput("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].Steps.First (a=>a.ToString ().Contains (\"Bending\")).IAxisPos (1).ToString ();", 5000);
                otherV.Click();
                // Get iAxis pos
                string iPost = Utils.RunScriptWithOutput("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].Steps.First (a=>a.ToString ().Contains (\"Bending\")).IAxisPos (1).ToString ();", 5000);
                // Check iaxis positons are different
                Assert.True(iPre != iPost, "before != after");
            }
            finally {
                // Cleanup
                File.Delete(Utils.fluxDataPath+ "bendtools/lists/test_c122264.btools");
                // Uninstalls library 0 with its files and flushes the index, so the copied library
                // and inventory do not carry over.
                Utils.RunScript("Flux.BToolLibrary.Uninstall (0, true); Flux.BTLIndex.Flush (); var result = \"done\";");
            }
        }

        /// <summary>
        /// Writes a machine configuration with IAxis=0, imports both dies, and checks that Other V
        /// is not offered.
        /// </summary>
        [Test (312, "'Other V' die option should not be displayed when machine has no I axis", Type = TestType.Regression)]
        public void Test_C150533() {
            string testPath = Utils.tData+"bendtooling\\Test_c122261\\";
            try {
                string dPath1 = testPath+"Multi-V_H30_W7_4_84_2462304_V140.arv";
                string dPath2 = testPath+"Multi-V_H30_W12_84_2462304_V140.arv";
                // set machine config
                string set = "[Data]\r\nVersion=3\r\nName=5130 6A B23\r\nBendGuard=1\r\nACBClassic=1\r\nACBWireless=1\r\nACBLaser=0\r\nFastPressSpeed=0\r\nBendAid0=NIL\r\nBendAid1=NIL\r\nIAxis=0";
                // options.ini is written straight to disk. The first script line reloads machine
                // 120057, so the no-I-axis settings take effect before the dies are imported.
                File.WriteAllText (Utils.fluxDataPath + "machine/120057/options.ini", set);
                // Import two dies
                string [] cmds = {"Flux.Machine.Reload (\"120057\"); var t = new Flux.TBendLibImport ();", "t.Load (new string[] {@\""+dPath1+"\", @\""+dPath2+"\"}, true); ", "Directory.CreateDirectory (@\""+Utils.fluxDataPath+"bendtools\\0\"); t.Save (@\""+Utils.fluxDataPath+"bendtools\\0\\bendtools.curl\");", "Flux.BToolLibrary.Unload (0); Flux.BTLIndex.Flush (); var result = \"done\";"};
                Utils.RunScriptWithOutput(cmds, 5000);
                // Perform BendTech
                Utils.PerformBendTech(testPath+"double-v.geo", "120057", "");
                // Replace tool
                Utils.ReplaceBendMount("Multi-V H30", 0, 1);
                    // Launch glob
                    Utils.RunScript("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Setups[0].Mounts[1],Flux.EModifiers.None);");
                    // Mount 1 of setup 0 is the die replaced by ReplaceBendMount.
                    FlaUI.Core.AutomationElements.AutomationElement globPanel = Utils.WaitForGlob(null, 5);
                    // Expand adapter options section
                    if (globPanel.FindFirstDescendant(cf => cf.ByName("Add Adapter")) == null) globPanel.FindFirstChild(cf=>cf.ByName("Advanced")).Click();
                    // Check 'Other V' option is not displayed
                    FlaUI.Core.AutomationElements.AutomationElement otherV = globPanel.FindFirstDescendant(cf => cf.ByName("Other V"));
                    // With both dies present, the only setting that differs from the two-die case
                    // of the earlier test is IAxis=0.
                    Assert.AreEqual(otherV, null);
            }
            finally {
                // Cleanup
                File.Delete(Utils.fluxDataPath + "machine/120057/options.ini");
                // Restores the machine by deleting its options and unloading all machines, then
                // uninstalls library 0 and flushes the index.
                Utils.RunScript("Flux.Machine.UnloadAll (); Flux.BToolLibrary.Uninstall (0, true); Flux.BTLIndex.Flush (); var result = \"done\";");
            }
        }
    }
#endregion GlobTests
}
