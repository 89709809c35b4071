/*
 * Regression UI tests that drive the bend tools dialog through FlaUI: they open it, type into its
 * search box or import tool files through a standard Open dialog, change piece counts by clicking
 * computed screen points, and save. Most tests then confirm the result by reading the inventory or
 * list file under Utils.fluxDataPath and searching it for an expected substring. One test confirms
 * an error by dumping the console history to a text file instead. Several tests find a row by name
 * in the dialog's ScrollViewer and then act on its preceding sibling, so they depend on the list's
 * child order.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Definitions;
using Flit;
using FluxTester;

using System.Linq;

namespace FluxTester
{
    partial class BendToolInventory
    {
        /// <summary>
        /// Filters to one tool, adds a length of 77, saves, then clicks once in the count row
        /// beside the new length and saves again, expecting the inventory line below.
        /// </summary>
        [Test(2017, "Reducing the number of available pieces to zero removes the custom length", Type = TestType.Regression)]
        public void Test_C84546()
        {
            AutomationElement bToolsDlg = Utils.OpenFluxDlg(Utils.FluxDBDlg.BendTools);
            Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");

            var searchBox = bToolsDlg.FindFirstDescendant(a => a.ByControlType(ControlType.Custom));
            Assert.IsNotNull(searchBox, "Search bar not displayed.");

            // The search text is set directly on the edit inside the first Custom descendant, so
            // the list below shows only matching tools.
            searchBox.FindFirstChild(a => a.ByControlType(ControlType.Edit)).AsTextBox().Text = "OW201,H119.8,R0.5";

            var removeAll = bToolsDlg.FindFirstDescendant(a => a.ByName("Add _Length"));
            // The variable name aside, this clicks the element named "Add _Length"; the typed 77
            // and RETURN go to whatever field that click focuses.
            removeAll.Click(false);
            Utils.Type("77");
            Utils.Type(Utils.KeyShort.RETURN);

            Utils.FindElement(() => bToolsDlg.FindFirstDescendant(a => a.ByAutomationId("btnSave"))).Click(false);
            // The dialog's last child is taken as the tool list, and the class-name assertion
            // stops the test if the layout puts something else last.
            var listElements = bToolsDlg.FindAllChildren().Last();
            Assert.AreEqual(listElements.ClassName, "ScrollViewer");
            var searchElement = listElements.FindFirstChild(a => a.ByName("77"));
            var elements = listElements.FindAllChildren();
            // The count label is the sibling just before the "77" entry; if that entry is not
            // found, IndexOf gives -1, index becomes -2 and the next line throws.
            int index = elements.ToList().IndexOf(searchElement) - 1;
            var leaver = elements[index];
            Assert.AreEqual(leaver.Name, "1 ×");
            var origin = leaver.GetClickablePoint();
            int toolWidth = leaver.BoundingRectangle.Width;
            // Halfway across the gap between the count label and the length entry, e.g. origin.X
            // 100, width 40, entry X 300 gives 100 + (300 - 100 - 40) / 2 = 180, and the click
            // lands at 205.
            int desire = origin.X + (searchElement.GetClickablePoint().X - origin.X - toolWidth) / 2;
            var button = new System.Drawing.Point(desire + 25, origin.Y);
            Utils.MouseClick(button, false , true);
            Utils.FindElement(() => bToolsDlg.FindFirstDescendant(a => a.ByAutomationId("btnSave"))).Click(false);
            string test_Inv = "OW201/K R0.5/86 H119.8\"=2,2x10,2x15,2x20,4x25,2x30,2x35,2x40,2x45,2x50,2x100,2x200,2x300,4x500,2xL100,2xR100";
            // Waiting for file access keeps the read from racing the save requested just above.
            Utils.WaitForFileAccess(Utils.fluxDataPath + "bendtools/1/inventory.curl");
            var inversFile = System.IO.File.ReadAllText(Utils.fluxDataPath + "bendtools/1/inventory.curl");
            // Only a substring match is needed, so other tools in the file do not affect the
            // result.
            Assert.True(inversFile.Contains(test_Inv));

        }

        /// <summary>
        /// Imports two ARV files, raises the count of the L09/L15/WL pair from 3 and saves, then
        /// clicks the same point with the extra flag and saves again, expecting the stored value to
        /// go 4 and then back to 3.
        /// </summary>
        [Test(2018, "Counter in sensor disc pair inventory doesn´t work as expected", Type = TestType.Regression)]
        public void Test_C162510()
        {
            AutomationElement application = Utils.MainWin;

            var bToolsDlg = Utils.OpenFluxDlg(Utils.FluxDBDlg.BendTools);
            Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");
            
            bToolsDlg.FindFirstDescendant(a=>a.ByAutomationId("btnActions")).Click(false);
            application.FindFirstDescendant(a => a.ByName("F  Import from ARV")).Click(false);
            var importDlg = Utils.FindElement(() => bToolsDlg.FindFirstChild(a => a.ByName("Open")));
            importDlg.FindFirstDescendant(a => a.ByName("All locations")).Click(false);
            // Typing into the "All locations" box navigates the Open dialog to the test-data
            // folder before any file name is entered.
            Utils.Type(Utils.tData + "BendTooling\\Test_C162510");
            Utils.Type(Utils.KeyShort.RETURN);
            // Gives the Open dialog time to show the folder before the file name field is used.
            System.Threading.Thread.Sleep(1000);
            importDlg.FindFirstDescendant(a => a.ByControlType(ControlType.Edit).And(a.ByName("File name:"))).Click(false);
            // Both names are quoted and space-separated so the Open dialog selects the two files
            // in one step.
            Utils.Type("\"_L_OW200_S_R1_86_H220_2072178_V150.arv\" \"OW200_S_R1_86_H220_2058797_V150.arv\"");
            Utils.Type(Utils.KeyShort.RETURN);
            var tl = Utils.FindElement(() => application.FindFirstChild(a => a.ByName("BToolArvDlg")));
            Assert.IsNotNull(tl, "Import tool dialog not opened");
            tl.FindFirstChild(a => a.ByName("Confirm")).Click(false);

            var listElements = bToolsDlg.FindAllChildren().Last();
            Assert.AreEqual(listElements.ClassName, "ScrollViewer");
            var searchElement = listElements.FindFirstChild(a => a.ByName("L09/L15/WL"));

            var elements = listElements.FindAllChildren();
            int index = elements.ToList().IndexOf(searchElement) - 1;
            var leaver = elements[index];
    
            // The pair is expected to start at 3 after the import; the first save should then
            // store 4.
            Assert.AreEqual(leaver.Name, "3 ×");
            var origin = leaver.GetClickablePoint();
            int toolWidth = leaver.BoundingRectangle.Width;
            int desire = origin.X + (searchElement.GetClickablePoint().X - origin.X - toolWidth) / 2;
            // Same midpoint formula as the first test, but offset by only 4 pixels.
            var button = new System.Drawing.Point(desire + 4, origin.Y);
            Utils.MouseClick(button, false);//click on the count
            bToolsDlg.FindFirstDescendant(a => a.ByName("Save")).Click(false);

            System.Threading.Thread.Sleep(100);
            // The list is fetched again after the save and indexed with the earlier position, so
            // the row order must not change between saves.
            listElements = bToolsDlg.FindAllChildren().Last();
            elements = listElements.FindAllChildren();
            leaver = elements[index];
            Utils.WaitForFileAccess(Utils.fluxDataPath + "bendtools/0/inventory.curl");

            var inversFile = System.IO.File.ReadAllText(Utils.fluxDataPath + "bendtools/0/inventory.curl");
            Assert.True(inversFile.Contains("\"L09/WL/OW200/S~L15/WL/OW200/S\"=4"));
            // The extra argument is what separates this click from the one above; the test expects
            // it to bring the count back to 3.
            Utils.MouseClick(button, false ,true);
            bToolsDlg.FindFirstDescendant(a => a.ByName("Save")).Click(false);
            System.Threading.Thread.Sleep(100);
            listElements = bToolsDlg.FindAllChildren().Last();
            elements = listElements.FindAllChildren();
            leaver = elements[index];
            Assert.AreEqual(leaver.Name, "3 ×");
            inversFile = System.IO.File.ReadAllText(Utils.fluxDataPath + "bendtools/0/inventory.curl");
            Assert.True(inversFile.Contains("\"L09/WL/OW200/S~L15/WL/OW200/S\"=3"));
        }

        /// <summary>
        /// Imports one ARV tool, then, in the same session, runs bend tech on a part and checks
        /// that the Replace Tool dialog can find the imported tool by height.
        /// </summary>
        [Test(2019, "Newly imported tool cannot be used immediately", Type = TestType.Regression)]
        public void Test_C163332()
        {  
            AutomationElement application = Utils.MainWin;
            var bToolsDlg = Utils.OpenFluxDlg(Utils.FluxDBDlg.BendTools);
            Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");

            bToolsDlg.FindFirstDescendant(a => a.ByAutomationId("btnActions")).Click(false);
            application.FindFirstDescendant(a => a.ByName("F  Import from ARV")).Click(false);
            var importDlg = Utils.FindElement(() => bToolsDlg.FindFirstChild(a => a.ByName("Open")));
            importDlg.FindFirstDescendant(a => a.ByControlType(ControlType.Edit).And(a.ByName("File name:"))).Click(false);
            Utils.Type(Utils.tData + "BendTooling\\Test_C163332\\119_6.arv");
            Utils.Type(Utils.KeyShort.RETURN);
            var tl = Utils.FindElement(() => application.FindFirstChild(a => a.ByName("BToolArvDlg")));
            Assert.IsNotNull(tl, "Import tool dialog not opened");
            tl.FindFirstChild(a => a.ByName("Confirm")).Click(false);

            bToolsDlg.FindFirstChild().Click(false);

            Utils.PerformBendTech(Utils.tData + "00.01.dxf", "120057");
            // Selecting the first mount of the first operation is what makes the "Change Tool"
            // element available below.
            Utils.RunScript("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[0], Flux.EModifiers.None);");
            var changeToolWin = Utils.WaitForGlob().FindFirstDescendant(a => a.ByName("Change Tool"));
            Assert.IsNotNull(changeToolWin, "Change tool button not found");
            changeToolWin.Click(false);
            var replaceDlg = Utils.FindElement(() => Utils.MainWin.FindFirstChild(a => a.ByName("BReplaceToolDlg")));
            Assert.IsNotNull(replaceDlg, "Replace tool dialog not opened");
            // The search box sits inside the dialog's FXSearchBox child; setting "119.6" filters
            // the candidates to the imported height.
            replaceDlg.FindFirstChild(a => a.ByClassName("FXSearchBox")).FindFirstChild(a => a.ByControlType(ControlType.Edit)).AsTextBox().Text = "119.6";
            AutomationElement pane = replaceDlg.FindFirstChild(a => a.ByClassName("ScrollViewer"));
            // The text must match exactly, including the line break and the double spaces.
            var importedTool = Utils.FindElement(() => pane.FindFirstChild(a => a.ByText("OW202\nR1  28°  H119.6")));
            Assert.IsNotNull(importedTool, "Search tool not displayed");
            replaceDlg.FindFirstChild().Click(false);
        }

        /// <summary>
        /// Imports a tool list, changes a count and the collection selection, confirms the warning
        /// window, saves, and checks that the list file still holds the tool with a count of 3.
        /// </summary>
        [Test(2020, "Flux crashes when saving the bend tool collection with modified priority of tool", Type = TestType.Regression)]
        public void Test_C162363()
        {
            // The finally block deletes the saved list even when an assertion fails, so later runs
            // do not start with it on disk.
            try
            {
                AutomationElement application = Utils.MainWin;
                var bToolsDlg = Utils.OpenFluxDlg(Utils.FluxDBDlg.BendTools);
                Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");

                bToolsDlg.FindFirstDescendant(a=>a.ByAutomationId("btnActions")).Click(false);
                application.FindFirstDescendant(a => a.ByName("E  Import Tool-list")).Click(false);
                var importDlg = Utils.FindElement(() => bToolsDlg.FindFirstChild(a => a.ByName("Open")));

                importDlg.FindFirstDescendant(a => a.ByControlType(ControlType.Edit).And(a.ByName("File name:"))).Click(false);

                Utils.Type(Utils.tData + "BendTooling\\Test_C122038\\test.btools");
                Utils.Type(Utils.KeyShort.RETURN);

                var zeroCount = Utils.FindElement(() => bToolsDlg.FindFirstDescendant(a => a.ByAutomationId("chkZero")));
                zeroCount.Click(false);

                var listElements = bToolsDlg.FindFirstChild(a => a.ByClassName("ScrollViewer"));
                Assert.AreEqual(listElements.ClassName, "ScrollViewer");
                // The row is found by its text "-  3  +", so it must show a count of exactly 3
                // when this runs.
                var searchElement = listElements.FindFirstChild(a => a.ByName("-  3  +"));
                var pos = searchElement.BoundingRectangle;
                // Clicks 8 pixels in from the right edge at mid-height, e.g. X 500, width 60, Y
                // 200, height 20 gives the point (552, 210).
                Utils.MouseClick(new System.Drawing.Point(pos.Right - 8, pos.Y + pos.Height / 2));
                var boolDlg = bToolsDlg.FindFirstChild("cbCollection");
                boolDlg.Click(false);
                // UP then RETURN picks the entry above the current one in the cbCollection box,
                // which is expected to bring up the warning window checked next.
                Utils.Type(Utils.KeyShort.UP);
                Utils.Type(Utils.KeyShort.RETURN);
                             
                var warnDlg = Utils.FindElement(() => bToolsDlg.FindFirstChild(a=>a.ByControlType(ControlType.Window)));
                Assert.IsNotNull(warnDlg, "Window tool dialog not opened");
                bToolsDlg.FindFirstDescendant(a => a.ByName("Save")).Click(false);
                Utils.WaitForFileAccess(Utils.fluxDataPath + "bendtools/Lists/test.btools");
                var saveFile = System.IO.File.ReadAllText(Utils.fluxDataPath + "bendtools/Lists/test.btools");
            
                Assert.True(saveFile.Contains("OW200/K R1.6/86 H119.2\"=3"));

            }
            finally
            {
                System.IO.File.Delete(Utils.fluxDataPath + "bendtools/Lists/test.btools");
            }
        }
        
        /// <summary>
        /// Imports a tool list from the C187442 test folder and passes only if the console history
        /// afterwards contains "Could not import tools".
        /// </summary>
        [Test(2101, "Flux no longer crashes when importing an invalid tool list", Type = TestType.Regression)]
        public void Test_C187442()
        {
            AutomationElement application = Utils.MainWin;
            var bToolsDlg = Utils.OpenFluxDlg(Utils.FluxDBDlg.BendTools);
            Assert.IsNotNull(bToolsDlg, "Bend tools dialog not opened");

            bToolsDlg.FindFirstDescendant(a => a.ByAutomationId("btnActions")).Click(false);
            application.FindFirstDescendant(a => a.ByName("E  Import Tool-list")).Click(false);
            var importDlg = Utils.FindElement(() => bToolsDlg.FindFirstChild(a => a.ByName("Open")));

            importDlg.FindFirstDescendant(a => a.ByControlType(ControlType.Edit).And(a.ByName("File name:"))).Click(false);

            Utils.Type(Utils.tData + "BendTooling\\Test_C187442\\C187442.btools");
            Utils.Type(Utils.KeyShort.RETURN);
            // The script writes the console history to temp.txt under tempPath, so the assertion
            // below can read the import message from disk.
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}" + "temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists(null);

            Assert.True(System.IO.File.ReadAllText(tempPath + "temp.txt").Contains("Could not import tools"));
        }
    }
}
