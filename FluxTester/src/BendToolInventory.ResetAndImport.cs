/*
 * Automated UI tests drive the bend tools dialog through FlaUI, perform inventory and tool-list
 * actions, then check the result by reading files that Flux writes under Utils.fluxDataPath and
 * searching them for substrings. Each test opens the dialog with OpenFluxDlg and finds controls by
 * name, automation id or control type. It sends keystrokes through Type and clicks btnSave before
 * it reads any file. Three tests write and read the same catalog-1 inventory file, so their
 * expected text depends on the state that file is in when each one starts. Popup menu items and
 * confirmation windows are looked up from the main window, not from the dialog.
 */
using System;
using System.IO;
using System.Linq;
using FluxTester;
using Flit;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Definitions;
using FlaUI.Core.Tools;

using static FluxTester.Utils;
using FlaUI.Core.WindowsAPI;

namespace FluxTester
{
    partial class BendToolInventory
    {
        /// <summary>
        /// Filters to one tool, adds a custom length of 75 and saves, then applies Add One Set and
        /// saves again. In the expected line, 75 appears once and without a count prefix, while the
        /// standard lengths carry counts, so the set must not have added to the custom length.
        /// </summary>
        [Test(2005, "'Add one set' option should NOT add to any custom tool lengths",
            Type = TestType.Automated)]
        public void Test_C84541()
        {
            var bToolsDlg = OpenFluxDlg(FluxDBDlg.BendTools);
            Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");

            // The search bar is the first Custom-typed descendant. Its Edit child takes a
            // comma-separated filter, so the buttons clicked afterwards act on the tool whose line
            // is checked at the end.
            var searchBar = bToolsDlg.FindFirstDescendant(cf => cf.ByControlType(ControlType.Custom));
            Assert.IsNotNull(searchBar, "Search bar not displayed.");

            var searchText = searchBar.FindFirstChild(cf => cf.ByControlType(ControlType.Edit)).AsTextBox();
            searchText.Text = "OW201,H119.8,R0.5";

            AutomationElement customToolName = bToolsDlg.FindFirstDescendant(cf => cf.ByName("Add _Length"));
            customToolName.Click();

            // Type sends keystrokes to whatever has focus after Add _Length is clicked, and RETURN
            // commits the value before btnSave is pressed.
            Type("75");
            Type(KeyShort.RETURN);

            // The btnSave lookup is passed as a lambda, so FindElement can run the search itself
            // instead of relying on one FindFirstDescendant call made at this moment.
            FindElement(() => bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnSave")), 0.2, 5)
                .Click();

            AutomationElement withoutOneSet = bToolsDlg.FindFirstDescendant(cf => cf.ByName("Add One Set"));
            withoutOneSet.Click();

            FindElement(() => bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnSave")), 0.2, 5)
                .Click();

            // The file is awaited before ReadAllText so that the read follows the save. The path
            // is built by plain concatenation, so fluxDataPath must end in a separator.
            WaitForFileAccess(Utils.fluxDataPath + "bendtools/1/inventory.curl");
            var actualViewText = File.ReadAllText(Utils.fluxDataPath + "bendtools/1/inventory.curl");

            // Contains runs on the whole file text, so the tool line must match character for
            // character, including the order and count of every length; any change to the standard
            // set breaks this string.
            string searchString = "OW201/K R0.5/86 H119.8\"=2,2x10,2x15,2x20,6x25,3x30,3x35,3x40,3x45,3x50,75,3x100,3x200,3x300,6x500,3xL100,3xR100";
            Assert.True(actualViewText.Contains(searchString), "test.Contains (searchString)");

        }

        /// <summary>
        /// Applies Reset to Zero to the filtered tool and saves. The tool passes only if its key no
        /// longer appears anywhere in inventory.curl, which means a reset tool is written with no
        /// line at all.
        /// </summary>
        [Test(2006, "'Reset to zero' option should set all the standard tool lengths to zero",
            Type = TestType.Automated)]
        public void Test_C84538()
        {
            var bToolsDlg = OpenFluxDlg(FluxDBDlg.BendTools);
            Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");

            var searchBar = bToolsDlg.FindFirstDescendant(cf => cf.ByControlType(ControlType.Custom));
            Assert.IsNotNull(searchBar, "Search bar not displayed.");

            var searchText = searchBar.FindFirstChild(cf => cf.ByControlType(ControlType.Edit)).AsTextBox();
            searchText.Text = "OW201,H119.8,R0.5";

            AutomationElement customToolName = bToolsDlg.FindFirstDescendant(cf => cf.ByName("_Reset to Zero"));
            customToolName.Click();

            FindElement(() => bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnSave")), 0.2, 5)
                .Click();

            WaitForFileAccess(Utils.fluxDataPath + "bendtools/1/inventory.curl");
            var actualViewText = File.ReadAllText(Utils.fluxDataPath + "bendtools/1/inventory.curl");

            Assert.False(actualViewText.Contains("OW201/K R0.5/86 H119.8"), "test.Contains (\"OW201/K R0.5/86 H119.8\")");

        }

        /// <summary>
        /// Adds 77, 96, 77 and 96, saving after each, so two of the additions repeat a length that
        /// is already present before Reset to Zero is applied. The same absence check as the
        /// previous test then shows that custom lengths were removed along with the standard ones.
        /// </summary>
        [Test(2007, "'Reset to zero' option should remove all custom tool lengths",
            Type = TestType.Automated)]
        public void Test_C84539()
        {
            var bToolsDlg = OpenFluxDlg(FluxDBDlg.BendTools);
            Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");

            var searchBar = bToolsDlg.FindFirstDescendant(cf => cf.ByControlType(ControlType.Custom));
            Assert.IsNotNull(searchBar, "Search bar not displayed.");

            var searchText = searchBar.FindFirstChild(cf => cf.ByControlType(ControlType.Edit)).AsTextBox();
            searchText.Text = "OW201,H119.8,R0.5";

            AutomationElement customToolName = bToolsDlg.FindFirstDescendant(cf => cf.ByName("Add _Length"));
            customToolName.Click();

            Type("77");
            Type(KeyShort.RETURN);

            FindElement(() => bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnSave")), 0.2, 5)
                .Click();

            customToolName = bToolsDlg.FindFirstDescendant(cf => cf.ByName("Add _Length"));
            customToolName.Click();

            Type("96");
            Type(KeyShort.RETURN);

            FindElement(() => bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnSave")), 0.2, 5)
                .Click();

            customToolName = bToolsDlg.FindFirstDescendant(cf => cf.ByName("Add _Length"));
            customToolName.Click();

            Type("77");
            Type(KeyShort.RETURN);

            FindElement(() => bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnSave")), 0.2, 5)
                .Click();

            customToolName = bToolsDlg.FindFirstDescendant(cf => cf.ByName("Add _Length"));
            customToolName.Click();

            Type("96");
            Type(KeyShort.RETURN);

            FindElement(() => bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnSave")), 0.2, 5)
                .Click();

            AutomationElement withoutOneSet = bToolsDlg.FindFirstDescendant(cf => cf.ByName("_Reset to Zero"));
            withoutOneSet.Click();

            FindElement(() => bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnSave")), 0.2, 5)
                .Click();

            WaitForFileAccess(Utils.fluxDataPath + "bendtools/1/inventory.curl");
            var actualViewText = File.ReadAllText(Utils.fluxDataPath + "bendtools/1/inventory.curl");

            Assert.False(actualViewText.Contains("OW201/K R0.5/86 H119.8"), "test.Contains (\"OW201/K R0.5/86 H119.8\")");

        }

        /// <summary>
        /// Imports test.btools from the test data folder, clicks chkZero, and resets the tool list
        /// after confirming. It then clicks chkZero again, filters to one tool, applies Add All and
        /// saves. The saved list must contain both that tool and the Machines entry.
        /// </summary>
        [Test(2008, "'Reset tool list' option for the tool list",
            Type = TestType.Automated)]
        public void Test_C122038()
        {
            // The finally block deletes the saved list under fluxDataPath even when an assertion
            // or lookup throws, so the next run starts without that file.
            try
            {
                var mWindow = MainWin;

                var bToolsDlg = OpenFluxDlg(FluxDBDlg.BendTools);
                Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");

                var actions = bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnActions"));
                actions.Click();

                // Menu items opened by btnActions are searched from the main window, and their
                // names, each with a leading letter followed by two spaces, must match exactly.
                var importToolList = mWindow.FindFirstDescendant(cf => cf.ByName("E  Import Tool-list"));
                importToolList.Click();

                // The Open dialog is a child of the bend tools dialog; the path is typed into its
                // File name edit box and RETURN confirms it.
                var fileDlg = FindElement(() => bToolsDlg.FindFirstChild(cf => cf.ByName("Open")), 0.2, 5);

                fileDlg.FindFirstDescendant(cf => cf.ByControlType(ControlType.Edit).And(cf.ByName("File name:"))).Click();
                Type(Utils.tData + "BendTooling\\Test_C122038\\test.btools");
                Type(KeyShort.RETURN);

                var withOneSet = FindElement(() => bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("chkZero")), 0.2, 5);
                withOneSet.Click();

                actions = bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnActions"));
                actions.Click();

                AutomationElement exportToolList = mWindow.FindFirstDescendant(cf => cf.ByName("H  Reset Tool-list"));
                exportToolList.Click();

                // The reset asks for confirmation, which is answered by clicking Yes in the first
                // descendant of class Window under the main window.
                AutomationElement confDlg = mWindow.FindFirstDescendant(cf => cf.ByClassName("Window"));
                confDlg.FindFirstDescendant(cf => cf.ByName("Yes")).Click();

                var searchBox = bToolsDlg.FindFirstDescendant(cf => cf.ByControlType(ControlType.Custom));
                Assert.IsNotNull(searchBox, "Search bar not displayed.");

                var searchTxt = searchBox.FindFirstChild(cf => cf.ByControlType(ControlType.Edit)).AsTextBox();
                searchTxt.Text = "OW201,H119.8,R0.5";

                // chkZero is looked up again after the reset instead of reusing the reference
                // found before it.
                withOneSet = FindElement(() => bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("chkZero")), 0.2, 5);
                withOneSet.Click();

                AutomationElement customToolName = bToolsDlg.FindFirstDescendant(cf => cf.ByName("Add All"));
                customToolName.Click();

                FindElement(() => bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnSave")), 0.2, 5)
                    .Click();

                WaitForFileAccess(Utils.fluxDataPath + "bendtools/Lists/test.btools");
                var actualViewText = File.ReadAllText(Utils.fluxDataPath + "bendtools/Lists/test.btools");

                Assert.True(actualViewText.Contains("OW201/K R0.5/86 H119.8"), "test.Contains (\"OW201/K R0.5/86 H119.8\")");
                Assert.True(actualViewText.Contains("Machines:[ 120057 ]"), "test.Contains (\"Machines:[ 120057 ]\")");
            }
            finally
            {
                File.Delete(Utils.fluxDataPath + "bendtools/Lists/test.btools");
            }
        }

        /// <summary>
        /// Imports OW202.arv as a custom tool, deletes it with confirmation, and checks that the
        /// custom catalog's inventory file holds the Data:&lt; &gt; entry. It then bends a part and
        /// verifies that the Change Tool search no longer offers the deleted tool.
        /// </summary>
        [Test(2009, "Flux should allow custom tools to be deleted",
            Type = TestType.Automated)]
        public void Test_C84561()
        {
            var mainWin = MainWin;


            var bToolsDlg = OpenFluxDlg(FluxDBDlg.BendTools);
            Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");

            var actions = bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnActions"));
            actions.Click();

            var arvTest = mainWin.FindFirstDescendant(cf => cf.ByName("F  Import from ARV"));
            arvTest.Click();

            var fileDlg = FindElement(() => bToolsDlg.FindFirstChild(cf => cf.ByName("Open")), 0.2, 5);

            fileDlg.FindFirstDescendant(cf => cf.ByControlType(ControlType.Edit).And(cf.ByName("File name:"))).Click();
            Type(Utils.tData + "BendTooling\\Test_C84561\\OW202.arv");
            Type(KeyShort.RETURN);

            var importDlg = FindElement(() => mainWin.FindFirstChild(cf => cf.ByName("BToolArvDlg")), 0.2, 5);
            Assert.IsNotNull(importDlg, "Import tool dialog not opened");
            importDlg.FindFirstChild(cf => cf.ByName("Confirm")).Click();

            bToolsDlg.FindFirstDescendant(cf => cf.ByName("Delete Tool")).Click();

            var confDlg = mainWin.FindFirstDescendant(cf => cf.ByClassName("Window"));
            confDlg.FindFirstDescendant(cf => cf.ByName("Yes")).Click();

            // Clicks the dialog's first child. RunScript then executes Flux script text that
            // unloads library 0, after which the main window and the dialog are fetched anew.
            bToolsDlg.FindFirstChild().Click();

            RunScript("Flux.BToolLibrary.Unload (0);");

            mainWin = MainWin;
            bToolsDlg = OpenFluxDlg(FluxDBDlg.BendTools);
            Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");

            // Selects the catalog named 00. Custom in cbCatalogs; the inventory file in folder 0
            // is the one expected to contain Data:< >.
            var catalogList = bToolsDlg.FindFirstChild("cbCatalogs").AsComboBox();
            catalogList.Select("00. Custom");
            catalogList.Collapse();

            WaitForFileAccess(Utils.fluxDataPath + "bendtools/0/inventory.curl");
            var actualViewText = File.ReadAllText(Utils.fluxDataPath + "bendtools/0/inventory.curl");
            Assert.True(actualViewText.Contains("Data:< >"), "test.Contains (\"Data:< >\")");

            bToolsDlg.FindFirstChild().Click();
            // Bends 00.01.dxf with the given machine id, then selects the first mount of the first
            // bending operation, which the Change Tool button in the window returned by
            // WaitForGlob needs.
            PerformBendTech(Utils.tData + "00.01.dxf", "120057");

            RunScript("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[0], Flux.EModifiers.None);");

            var globWin = WaitForGlob();

            AutomationElement changeToolBtn = globWin.FindFirstDescendant(cf => cf.ByName("Change Tool"));
            Assert.IsNotNull(changeToolBtn, "Change tool button not found");
            changeToolBtn.Click();

            AutomationElement searchTool = FindElement(() => MainWin.FindFirstChild(cf => cf.ByName("BReplaceToolDlg")), 0.2, 5);
            Assert.IsNotNull(searchTool, "Replace tool dialog not opened");
            // Typing TEST into the replace dialog's search box filters the list to the name suffix
            // the imported tool carried.
            searchTool.FindFirstChild(cf => cf.ByClassName("FXSearchBox")).FindFirstChild(cf => cf.ByControlType(ControlType.Edit)).AsTextBox().Text = "TEST";

            // The tool entry is matched by its full text, whose two lines are joined by a newline,
            // under the ScrollViewer. The test passes only when no element matches.
            var foundTool = searchTool.FindFirstChild(cf => cf.ByClassName("ScrollViewer")).FindFirstChild(cf => cf.ByText("OW202/S R1/28 H120 TEST\nR1  28°  H120"));
            Assert.True(foundTool == null, "searchTool is null");

            searchTool.FindFirstChild().Click();
        }

        /// <summary>
        /// Imports a DXF tool profile through the same Open dialog and BToolArvDlg confirmation as
        /// the ARV import. It then checks the catalog-0 bendtools.curl, rather than the inventory
        /// file, for the DXF file's base name.
        /// </summary>
        [Test(2010, "Flux should allow importing custom tools as DXF files",
            Type = TestType.Automated)]
        public void Test_C84549()
        {
            var mainWin = MainWin;

            var bToolsDlg = OpenFluxDlg(FluxDBDlg.BendTools);
            Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");

            var actions = bToolsDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnActions"));
            actions.Click();

            var dxfImport = mainWin.FindFirstDescendant(cf => cf.ByName("G  Import from DXF"));
            dxfImport.Click();

            var fileDlg = FindElement(() => bToolsDlg.FindFirstChild(cf => cf.ByName("Open")), 0.2, 5);

            fileDlg.FindFirstDescendant(cf => cf.ByControlType(ControlType.Edit).And(cf.ByName("File name:"))).Click();
            Type(Utils.tData + "BendTooling\\Test_C84549\\ALIKO_TH_R10.dxf");
            Type(KeyShort.RETURN);

            var importDlg = FindElement(() => mainWin.FindFirstChild(cf => cf.ByName("BToolArvDlg")), 0.2, 5);
            Assert.IsNotNull(importDlg, "Import tool dialog not opened");
            importDlg.FindFirstChild(cf => cf.ByName("Confirm")).Click();

            WaitForFileAccess(Utils.fluxDataPath + "bendtools/0/bendtools.curl");
            var actualViewText = File.ReadAllText(Utils.fluxDataPath + "bendtools/0/bendtools.curl");
            Assert.True(actualViewText.Contains("ALIKO_TH_R10"), "test.Contains (\"ALIKO_TH_R10\")");
        }
    }
}
