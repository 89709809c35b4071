/*
 * UI tests for the bend tools dialog's tool import, driven through FlaUI. Each test opens the bend
 * tools dialog and picks an entry from its actions menu. It then types paths into the standard
 * Open or Save As dialog, and works with the window named "BToolArvDlg" that appears afterwards.
 * Results are checked in one of two ways: by reading a curl file under fluxDataPath that the
 * import writes, or by finding status text inside that window. Keystrokes sent by Type go to
 * whichever control has focus, so the order of clicks and typing matters throughout. Tests that
 * leave files behind delete them in finally blocks, so they do not affect later runs.
 */
using FlaUI.Core.Conditions;
using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using Flit;
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using FlaUI.Core.AutomationElements;
using static FluxTester.Utils;
using FlaUI.Core.Definitions;
using System.Linq;

namespace FluxTester
{
    partial class BendToolInventory
    {
        /// <summary>
        /// Imports one ARV file and expects the tool name "OW202/S R1/28 H120 TEST" in
        /// bendtools/0/bendtools.curl. That name is not in the file name OW202.arv, so it must come
        /// from the file's contents.
        /// </summary>
        [Test(2011, "Flux should allow importing of tools as ARV files", Type = TestType.UI)]
        public void Test_C84548()
        {
            AutomationElement w = MainWin;
            AutomationElement bToolsDlg = OpenFluxDlg(Utils.FluxDBDlg.BendTools);
            Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");
            bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnActions")).Click();
            // The menu entry is looked up from the main window, not from bToolsDlg. Its name
            // includes a leading letter and two spaces, and it must match exactly.
            w.FindFirstDescendant(cf => cf.ByName("F  Import from ARV")).Click();
            var res = FindElement(() => bToolsDlg.FindFirstChild(cf => cf.ByName("Open")));
            // Clicking the File name edit gives it focus, so the full path typed next lands in
            // that field. The Enter after it submits the dialog.
            res.FindFirstDescendant(cf => cf.ByControlType(FlaUI.Core.Definitions.ControlType.Edit).And(cf.ByName("File name:"))).Click();
            Type(Utils.tData + @"BendTooling\Test_C84548\OW202.arv");
            Type(KeyShort.RETURN);

            var importDialog = FindElement(() => w.FindFirstChild(cf => cf.ByName("BToolArvDlg")));
            Assert.IsNotNull(importDialog, "Import tool dialog not opened");
            importDialog.FindFirstChild(cf => cf.ByName("Confirm")).Click();

            // This waits on the same curl file that is read on the next line, before reading it.
            // The path joins forward slashes onto fluxDataPath, which Windows accepts.
            WaitForFileAccess(Utils.fluxDataPath + @"bendtools/0/bendtools.curl");
            var text = File.ReadAllText(Utils.fluxDataPath + @"bendtools/0/bendtools.curl");
            Assert.True(text.Contains("OW202/S R1/28 H120 TEST"), "test.Contains (\"OW202/S R1/28 H120 TEST\")");

        }

        /// <summary>
        /// This import uses the DXF menu entry, but the same "BToolArvDlg" window appears. The test
        /// also checks a rendered preview against a reference image.
        /// </summary>
        [Test(2012, "Flux should allow multiple tool imports simultaneously", Type = TestType.UI)]
        public void Test_C84554()
        {
            AutomationElement w = MainWin;
            AutomationElement bToolsDlg = OpenFluxDlg(Utils.FluxDBDlg.BendTools);
            Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");
            bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnActions")).Click();
            w.FindFirstDescendant(cf => cf.ByName("G  Import from DXF")).Click();
            var res = FindElement(() => bToolsDlg.FindFirstChild(cf => cf.ByName("Open")));
            // Clicking "All locations" and typing a folder path followed by Enter moves the Open
            // dialog to that folder. After that, only bare file names need to be typed.
            res.FindFirstDescendant(cf => cf.ByName("All locations")).Click();
            Type(Utils.tData + @"BendTooling\Test_C84554");
            Type(KeyShort.RETURN);
            FindElement(() => res.FindFirstDescendant(cf => cf.ByControlType(FlaUI.Core.Definitions.ControlType.Edit).And(cf.ByName("File name:")))).Click();
            // Several quoted names separated by spaces select multiple files at once in the Open
            // dialog.
            Type(@"""1233.dxf"" ""1302.dxf"" ""11145_edit.dxf"" ");
            Type(KeyShort.RETURN);
            var importDialog = FindElement(() => w.FindFirstChild(cf => cf.ByName("BToolArvDlg")));
            Assert.IsNotNull(importDialog, "Import tool dialog not opened");
            var list = importDialog.FindFirstChild(cf => cf.ByClassName("ScrollViewer"));
            list.FindFirstDescendant(cf => cf.ByName("1233")).Click();
            // Clicking "1233" in the list is followed by a wait that lasts while the window has at
            // most one Image child, with 10 as the limit argument. The next line then takes the
            // last Image child as the preview.
            WaitWhileTrue(() => importDialog.FindAllChildren().Where(a => a.ControlType == FlaUI.Core.Definitions.ControlType.Image).Count() <= 1, 10);
            var grp = FindElement(() => importDialog.FindAllChildren().Where(a => a.ControlType == FlaUI.Core.Definitions.ControlType.Image).Last());
            Utils.CaptureAutomationElement(grp.BoundingRectangle);
            // The comparison reads test.png under tempPath, so the capture on the previous line
            // must produce that file. The value 98 is passed as the third argument.
            Assert.AreBitmapsEqual(tData + @"BendTooling\Test_C84554\sample.png", tempPath + @"test.png", 98);
            importDialog.FindFirstChild(cf => cf.ByName("Confirm")).Click();

            WaitForFileAccess(Utils.fluxDataPath + @"bendtools/0/bendtools.curl");
            var text = File.ReadAllText(Utils.fluxDataPath + @"bendtools/0/bendtools.curl");
            // The file 11145_edit.dxf is matched by its full stored name, "11145 R0.8/88 H66.5".
            // The other two files are checked only by the substrings "1233" and "1302".
            Assert.True(text.Contains("11145 R0.8/88 H66.5"), "test.Contains (\"11145 R0.8/88 H66.5\")");
            Assert.True(text.Contains("1233"), "test.Contains (\"1233\")");
            Assert.True(text.Contains("1302"), "test.Contains (\"1302\")");
        }


        /// <summary>
        /// Three ARV files are imported together. The combined result is read from
        /// bendtools/1/updated.curl, not from bendtools/0/bendtools.curl. The six assertions check
        /// ear segments of lengths 75, 80 and 130 for both LeftEar and RightEar, and the two spaces
        /// between fields must match exactly.
        /// </summary>
        [Test(2013, "Flux should combine multiple arvs to create a single tool when 'ProfilNummer' attribute is same", Type = TestType.UI)]
        public void Test_C122025()
        {
            try
            {
                AutomationElement w = MainWin;
                AutomationElement bToolsDlg = OpenFluxDlg(Utils.FluxDBDlg.BendTools);
                Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");
                bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnActions")).Click();
                w.FindFirstDescendant(cf => cf.ByName("F  Import from ARV")).Click();
                var res = FindElement(() => bToolsDlg.FindFirstChild(cf => cf.ByName("Open")));
                res.FindFirstDescendant(cf => cf.ByName("All locations")).Click();
                Type(Utils.tData + @"BendTooling\Test_C122025");
                Type(KeyShort.RETURN);
                // This fixed one-second pause comes between navigating to the folder and clicking
                // the File name edit. The edit is looked up directly here, without FindElement.
                Thread.Sleep(1000);
                res.FindFirstDescendant(cf => cf.ByControlType(FlaUI.Core.Definitions.ControlType.Edit).And(cf.ByName("File name:"))).Click();
                Type(@"""OW320-F R1_28 13.5_H100 2299088.arv"" ""OW320-F_R1_28_13_5_H100_992061_V110.arv"" ""OW320-F_R1_28_13_5_H100_2299087_V140.arv"" ");
                Type(KeyShort.RETURN);
                var importDialog = FindElement(() => w.FindFirstChild(cf => cf.ByName("BToolArvDlg")));
                Assert.IsNotNull(importDialog, "Import tool dialog not opened");
                importDialog.FindFirstChild(cf => cf.ByName("Confirm")).Click();

                WaitForFileAccess(Utils.fluxDataPath + @"bendtools/1/updated.curl");
                var text = File.ReadAllText(Utils.fluxDataPath + @"bendtools/1/updated.curl");
                Assert.True(text.Contains("Kind:LeftEar  Length:75"), "test.Contains (\"Kind:LeftEar  Length:75\")");
                Assert.True(text.Contains("Kind:LeftEar  Length:80"), "test.Contains (\"Kind:LeftEar  Length:80\")");
                Assert.True(text.Contains("Kind:LeftEar  Length:130"), "test.Contains (\"Kind:LeftEar  Length:130\")");
                Assert.True(text.Contains("Kind:RightEar  Length:75"), "test.Contains (\"Kind:RightEar  Length:75\")");
                Assert.True(text.Contains("Kind:RightEar  Length:80"), "test.Contains (\"Kind:RightEar  Length:80\")");
                Assert.True(text.Contains("Kind:RightEar  Length:130"), "test.Contains (\"Kind:RightEar  Length:130\")");
            }
            finally
            {
                // Deleting updated.curl even when an assertion fails means Test_C149232, which
                // waits on the same path, never reads content left over from this test.
                File.Delete(Utils.fluxDataPath + @"bendtools/1/updated.curl");
            }
        }

        /// <summary>
        /// The selected ARV refers to a damaged drawing, so the window lists it under "Failed to
        /// Import" with the drawing's name in brackets. No Confirm is clicked in this test.
        /// </summary>
        [Test(2014, "Flux should report 'Failed to import: damaged drawing' error message when importing arv with invalid drawing", Type = TestType.UI)]
        public void Test_C149231()
        {
            AutomationElement w = MainWin;
            AutomationElement bToolsDlg = OpenFluxDlg(Utils.FluxDBDlg.BendTools);
            Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");
            bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnActions")).Click();
            w.FindFirstDescendant(cf => cf.ByName("F  Import from ARV")).Click();
            var res = FindElement(() => bToolsDlg.FindFirstChild(cf => cf.ByName("Open")));
            res.FindFirstDescendant(cf => cf.ByControlType(FlaUI.Core.Definitions.ControlType.Edit).And(cf.ByName("File name:"))).Click();
            Type(Utils.tData + @"BendTooling\Test_C149231\OW202_S_R1_28_H220_2666227_V150.arv");
            Type(KeyShort.RETURN);

            var importDialog = FindElement(() => w.FindFirstChild(cf => cf.ByName("BToolArvDlg")));
            Assert.IsNotNull(importDialog.FindFirstDescendant(cf => cf.ByName("Failed to Import")), "Failed to import not displayed.");
            Assert.IsNotNull(importDialog.FindFirstDescendant(cf => cf.ByName("OW202_S_R1_28_H220_2666227_V150.arv (Tool drawing damaged: 2666226_s.wzg)")), "");

            // Clicking the window's first child is what closes it. This depends on the order of
            // that window's children.
            importDialog.FindFirstChild().Click();
        }

        /// <summary>
        /// First exports a filtered tool to tempPath, then imports that same file again. The import
        /// must report the tool as skipped.
        /// </summary>
        [Test(2015, "Flux should skip importing tools, if tools is already present in the tool library", Type = TestType.UI)]
        public void Test_C84550()
        {
            try
            {
                AutomationElement w = MainWin;
                AutomationElement bToolsDlg = OpenFluxDlg(Utils.FluxDBDlg.BendTools);
                Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");
                var searchBar = bToolsDlg.FindFirstDescendant(cf => cf.ByControlType(FlaUI.Core.Definitions.ControlType.Custom));
                Assert.IsNotNull(searchBar, "Search bar not displayed.");
                // The comma-separated search text is set before Export. The exported file is then
                // named "OW201_K R0.5_86 H119.8.arv", and both the import step and the finally
                // block use that exact name.
                searchBar.FindFirstChild(cf => cf.ByControlType(FlaUI.Core.Definitions.ControlType.Edit)).AsTextBox().Text = "OW201,H119.8,R0.5";
                bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnActions")).Click();
                w.FindFirstDescendant(cf => cf.ByName("I  Export to ARV")).Click();
                var window = FindElement(() => bToolsDlg.FindFirstChild(cf => cf.ByName("Save As")));
                window.FindFirstDescendant(cf => cf.ByName("All locations")).Click();
                Type(tempPath);
                Type(KeyShort.RETURN);
                Thread.Sleep(500);
                // Alt+S uses the Save button's keyboard shortcut in the Save As dialog. Escape
                // then follows before the main window and the bend tools dialog are looked up
                // again.
                Type('s', KeyShort.ALT);
                Type(KeyShort.ESCAPE);

                w = MainWin;
                bToolsDlg = OpenFluxDlg(Utils.FluxDBDlg.BendTools);
                Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");
                bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnActions")).Click();

                // This time the import entry is found as a grandchild through the main window's
                // first child, not by a descendant search. This relies on that first child holding
                // the menu.
                w.FindFirstChild().FindFirstChild(cf => cf.ByName("F  Import from ARV")).Click();
                var res = FindElement(() => bToolsDlg.FindFirstChild(cf => cf.ByName("Open")));
                res.FindFirstDescendant(cf => cf.ByName("All locations")).Click();
                Type(tempPath);
                Type(KeyShort.RETURN);
                Thread.Sleep(250);
                res.FindFirstDescendant(cf => cf.ByControlType(FlaUI.Core.Definitions.ControlType.Edit).And(cf.ByName("File name:"))).Click();
                // In the exported file name, the tool name's slashes appear as underscores. The
                // skipped entry checked below shows the name with slashes, "OW201/K R0.5/86
                // H119.8".
                Type(@"OW201_K R0.5_86 H119.8.arv");
                Type(KeyShort.RETURN);

                var importDialog = FindElement(() => w.FindFirstChild(cf => cf.ByName("BToolArvDlg")));
                Assert.IsNotNull(importDialog, "Import tool dialog not opened");
                Assert.IsNotNull(importDialog.FindFirstDescendant(cf => cf.ByName("Tools Skipped (standard tools)")), "Skipped to import not displayed.");
                Assert.IsNotNull(importDialog.FindFirstDescendant(cf => cf.ByName("OW201/K R0.5/86 H119.8")), "");
                importDialog.FindFirstChild().Click();
            }
            finally
            {
                // The exported ARV is removed even if the test fails, so a later export does not
                // find an existing file under tempPath.
                File.Delete(tempPath + "OW201_K R0.5_86 H119.8.arv");
            }           
        }

        /// <summary>
        /// Uses an ARV with the same file name as Test_C149231 but taken from a different folder.
        /// This one imports successfully and writes a Custom segment of length 25 with quantity 1
        /// into updated.curl.
        /// </summary>
        [Test(2016, "Flux should update standard tools when a custom segment is included in arv", Type = TestType.UI)]
        public void Test_C149232()
        {
            try
            {
                AutomationElement w = MainWin;
                AutomationElement bToolsDlg = OpenFluxDlg(Utils.FluxDBDlg.BendTools);
                Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");
                bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnActions")).Click();
                w.FindFirstDescendant(cf => cf.ByName("F  Import from ARV")).Click();
                var res = FindElement(() => bToolsDlg.FindFirstChild(cf => cf.ByName("Open")));
                res.FindFirstDescendant(cf => cf.ByControlType(FlaUI.Core.Definitions.ControlType.Edit).And(cf.ByName("File name:"))).Click();
                Type(Utils.tData + @"BendTooling\Test_C149232\OW202_S_R1_28_H220_2666227_V150.arv");
                Type(KeyShort.RETURN);

                var importDialog = FindElement(() => w.FindFirstChild(cf => cf.ByName("BToolArvDlg")));
                Assert.IsNotNull(importDialog, "Import tool dialog not opened");
                importDialog.FindFirstChild(cf => cf.ByName("Confirm")).Click();

                WaitForFileAccess(Utils.fluxDataPath + @"bendtools/1/updated.curl");
                var text = File.ReadAllText(Utils.fluxDataPath + @"bendtools/1/updated.curl");
                Assert.True(text.Contains("Kind:Custom  Length:25  Qty:1"), "test.Contains (\"Kind:Custom  Length:25  Qty:1\")");
            }
            finally
            {
                // Removing updated.curl afterwards keeps this import's result from being read by
                // other tests that check the same path.
                File.Delete(Utils.fluxDataPath + @"bendtools/1/updated.curl");
            }
        }


    }
}
