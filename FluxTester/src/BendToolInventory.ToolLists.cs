/*
 * UI-automation tests drive the Flux bend-tools dialog through FlaUI to check tool and tool-list
 * handling. They cover a confirmation before deleting a custom tool, Untitled numbering of new
 * lists, no crash when New Tool-list or the Actions menu is used again, and whether Remove Catalog
 * is offered depending on the installed bend machine. Every test opens the dialog with
 * Utils.OpenFluxDlg and clicks its Actions button, then looks up the popup menu entries from the
 * main window rather than from the dialog, matching them by their letter-prefixed names. Several
 * tests verify results in files under fluxDataPath, and most undo their changes before returning
 * so the next test starts from the same state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Windows.Threading;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

using Microsoft.Win32;
using Flit;
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Definitions;
using FlaUI.UIA3;
using FlaUI.Core.WindowsAPI;

namespace FluxTester
{
    partial class BendToolInventory
    {
        [Test (177, "Flux should display confirmation dialog before deleting a custom tool", Type = Flit.TestType.Interactive)]
        public void Test_C144589()
        {
            // The main window is kept because popup menus and message boxes are searched for from
            // it, not from the bend-tools dialog.
            var flux = Utils.MainWin;
            var dlgBendTools = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
            Assert.IsNotNull (dlgBendTools, "Bend tools dialog not opened.");

            // Import a custom bend tool list
            dlgBendTools.FindFirstDescendant (cf => cf.ByAutomationId("btnActions")).Click ();
            // The short pause lets the Actions popup appear before its entry is looked up; the
            // lookup itself is not retried.
            Thread.Sleep (100);
            flux.FindFirstDescendant(cf => cf.ByName("F  Import from ARV")).Click();

            // The Open file dialog is found as a child of the bend-tools dialog, and FindElement
            // takes a lambda so the lookup can be repeated while the dialog is still opening.
            var openDlg = Utils.FindElement(() => dlgBendTools.FindFirstChild(cf => cf.ByName("Open")), 0.2, 5.0, true);
            openDlg.FindFirstDescendant(cf => cf.ByControlType(FlaUI.Core.Definitions.ControlType.Edit).And(cf.ByName("File name:"))).Click();
            // The path is typed into the focused File name box and confirmed with Return, so the
            // Edit must be clicked first or the keystrokes go elsewhere.
            Utils.Type($@"{Utils.tData}test_c144588\FEV W8_30 R1.arv");
            Utils.Type(Utils.KeyShort.RETURN);

            // After the file is chosen, an import dialog appears under the main window and must be
            // confirmed before the tool exists in the inventory.
            var confirmDlg = Utils.FindElement(() => flux.FindFirstChild(cf => cf.ByName("BToolArvDlg")), 0.2, 5.0, true);
            confirmDlg.FindFirstChild("cConfirm").Click();

            // Go to Custom category
            var cbCatalogs = dlgBendTools.FindFirstChild("cbCatalogs").AsComboBox();
            // Imported tools are expected in the "00. Custom" catalog, which must be selected so
            // that Delete Tool acts on the custom tool.
            cbCatalogs.Select("00. Custom");
            cbCatalogs.Collapse();

            // Click on delete button
            dlgBendTools.FindFirstChild(cf => cf.ByName("Delete Tool")).Click();
            Thread.Sleep(300);
            // The first child of the main window is taken to be the warning raised by Delete Tool;
            // the 300 ms wait before it gives the dialog time to open, and the dump logs its
            // element tree.
            var element = flux.FindFirstChild();     // Should be warning dialog
            Utils.DumpAutomationElement(element);
            // Answering No must leave the tool in place, which the file check below confirms.
            element.FindFirstChild(cf => cf.ByName("No")).Click();      // Do NOT delete warning dlg

            // Verify tool NOT deleted
            var fileContent = File.ReadAllText(fluxDataPath + @"bendtools/0/inventory.curl");
            // The catalog data on disk must still contain the imported tool's entry line; if No
            // had deleted it, this line would be missing.
            Assert.True(fileContent.Contains("FEV W8/30 R1\"=3,2x100,2x200,2x300,2x500"), "File.ReadAllText (fluxDataPath + \"bendtools/0/inventory.curl\").Contains (\"FEV W8/30 R1\\\"=3,2x100,2x200,2x300,2x500\")");

            // Verify confirmation dialog
            dlgBendTools.FindFirstChild().Click();
            // The message text is read from temp.txt under tempPath after the dialog's first child
            // is clicked, and must contain the exact confirmation wording.
            var file = File.ReadAllText(tempPath + "temp.txt");
            Assert.True(file.Contains("Are you sure you want to delete this tool?"), "File.ReadAllText (tempPath + \"temp.txt\").Contains (\"Are you sure you want to delete this tool?\")");
        }

        [Test (178, "New bend tool lists should be named Untitled'x' where x is integer increments", Type = Flit.TestType.Manual)]
        public void Test_C144591()
        {
            var flux = Utils.MainWin;
            var dlgBendTools = Utils.OpenFluxDlg(Utils.FluxDBDlg.BendTools);
            Assert.IsNotNull(dlgBendTools, "Bend tools dialog not opened.");

            // Create two new tool lists
            for (int i = 0; i < 2; i++)
            {
                dlgBendTools.FindFirstDescendant(cf => cf.ByAutomationId("btnActions")).Click();
                // The New Tool-list entry is expected under the "B" prefix on the first pass and
                // under "A" on the second, since the menu labels differ once a list has been
                // created.
                flux.FindFirstDescendant(cf => cf.ByName(((i == 0) ? "B" : "A") + "  New Tool-list")).Click();
                // Names are checked in order: pass i = 0 expects "Untitled1" and pass i = 1
                // expects "Untitled2".
                Assert.AreEqual(dlgBendTools.FindFirstChild("cbCollection").AsComboBox().SelectedItem.Text, "Untitled" + (i+1));

                // Each list gets every tool matching "FEV Holder" and is saved, so it is not empty
                // when the next list is made.
                dlgBendTools.FindFirstChild("chkZero").AsCheckBox().IsToggled = true;
                dlgBendTools.FindFirstChild(cf => cf.ByClassName("FXSearchBox")).FindFirstChild(cf => cf.ByControlType(FlaUI.Core.Definitions.ControlType.Edit)).AsTextBox().Text = "FEV Holder";
                dlgBendTools.FindFirstChild(cf => cf.ByName("Add All")).Click();
                dlgBendTools.FindFirstChild("btnSave").Click();
            }

            // The selected list is renamed to NewList, which frees the name Untitled2.
            dlgBendTools.FindFirstChild("imgRename").Click();
            dlgBendTools.FindFirstChild("txtRename").AsTextBox().Text = "NewList";
            dlgBendTools.FindFirstChild("imgOK").Click();
            dlgBendTools.FindFirstChild("btnSave").Click();

            dlgBendTools.FindFirstDescendant(cf => cf.ByAutomationId("btnActions")).Click();
            flux.FindFirstDescendant(cf => cf.ByName("A  New Tool-list")).Click();
            // The next new list must take the freed number and be called Untitled2 again, not
            // Untitled3.
            Assert.AreEqual(dlgBendTools.FindFirstChild("cbCollection").AsComboBox().SelectedItem.Text, "Untitled2");

            dlgBendTools.FindFirstChild().Click();      // Ignore any warning that tool lists will be deleted
            // FindElement retries until the Discard button of the prompt under the dialog appears,
            // then throws away the unsaved third list.
            Utils.FindElement(() => dlgBendTools.FindFirstChild().FindFirstDescendant(cf => cf.ByName("Discard"))).Click();

            // The lists folder is deleted recursively and recreated empty, then the Flux script
            // call flushes the tool lists so the application matches the emptied folder.
            Directory.Delete(fluxDataPath + "bendtools/lists", true);
            Directory.CreateDirectory(fluxDataPath + "bendtools/lists");
            Utils.RunScript ("Flux.BToolLists.Flush ();");
        }

        [Test (179, "Flux should NOT crash when a new tool list is added ", Type = TestType.Automated)]
        public void Test_C144592()
        {
            var flux = Utils.MainWin;
            var tlDlg = Utils.OpenFluxDlg(Utils.FluxDBDlg.BendTools);
            Assert.IsNotNull(tlDlg, "Bend tools dialog not opened");

            // Add a tool
            var actionsBtn = tlDlg.FindFirstDescendant(cf => cf.ByName("Actions..."));
            actionsBtn.Click();
            var item = flux.FindFirstDescendant(cf => cf.ByName("B  New Tool-list"));
            Assert.IsNotNull(item, "New tool list button not displayed.");
            item.Click();
            var searchBar = tlDlg.FindFirstDescendant(cf => cf.ByControlType(ControlType.Custom));
            Assert.IsNotNull(searchBar, "Search bar not displayed.");
            // The search text limits the tool grid so that Add All adds only the tools matching
            // this one description.
            searchBar.FindFirstChild(cf => cf.ByControlType(ControlType.Edit)).AsTextBox().Text = "OW201,H119.8,R0.5";
            var allBtn = tlDlg.FindFirstDescendant(cf => cf.ByName("_Add All"));
            Assert.IsNotNull(allBtn, "Add all button not displayed.");
            allBtn.Click();
            // Clicking Actions with unsaved changes raises a prompt under the main window, and its
            // Discard button is looked up there.
            actionsBtn.Click();

            var discardbtn = flux.FindFirstDescendant(cf => cf.ByName("_Discard"));
            Assert.IsNotNull(discardbtn, "Discard button not found.");
            discardbtn.Click();

            // Verify Flux does NOT crash when New tool-list is selected again
            item = flux.FindFirstDescendant(cf => cf.ByName("B  New Tool-list"));
            // New Tool-list is chosen again after the discard, which is the step that must not
            // crash Flux.
            item.Click();
            Assert.False (Utils.FluxCrashed (true), "Utils.FluxCrashed ()");
            // Escape leaves the new list empty, so the dialog is expected to warn that empty tool
            // lists will be deleted.
            Utils.Type(Utils.KeyShort.ESCAPE);

            // Verify warning is displayed
            var warningText = Utils.FindElement(() => tlDlg.FindFirstChild().FindFirstDescendant(cf => cf.ByName("Empty tool lists will be deleted.")));
            Assert.IsNotNull(warningText, "Warning not displayed");
            discardbtn = flux.FindFirstDescendant(cf => cf.ByName("_Discard"));
            discardbtn.Click();
        }

        [Test (197, "Flux should NOT crash when actions button is selected", Type = TestType.Automated)]
        public void Test_C148196()
        {
            var flux = Utils.MainWin;
            var tlDlg = Utils.OpenFluxDlg (Utils.FluxDBDlg.BendTools);
            Assert.IsNotNull(tlDlg, "Bend tools dialog not opened");

            // Add a tool
            var actionsBtn = tlDlg.FindFirstDescendant(cf => cf.ByName("Actions..."));
            actionsBtn.Click();
            var item = flux.FindFirstDescendant(cf => cf.ByName("B  New Tool-list"));
            Assert.IsNotNull(item, "New tool list button not displayed.");
            item.Click();
            var searchBar = tlDlg.FindFirstDescendant(cf => cf.ByControlType(ControlType.Custom));
            Assert.IsNotNull(searchBar, "Search bar not displayed.");
            searchBar.FindFirstChild(cf => cf.ByControlType(ControlType.Edit)).AsTextBox().Text = "OW201,H119.8,R0.5";
            var allBtn = tlDlg.FindFirstDescendant(cf => cf.ByName("_Add All"));
            Assert.IsNotNull(allBtn, "Add all button not displayed.");
            allBtn.Click();
            // Saving first means the next Actions click opens the menu directly instead of the
            // unsaved-changes prompt.
            tlDlg.FindFirstDescendant(cf => cf.ByAutomationId("btnSave")).Click();      // Save list

            // Verify Flux accepts click on Actions button after save
            actionsBtn.Click();
            Assert.False(Utils.FluxCrashed(true), "Utils.FluxCrashed ()");

            Thread.Sleep(500);
            // Delete the list for future use
            flux.FindFirstDescendant(cf => cf.ByName("C  Delete Tool-list")).Click();
            Thread.Sleep(150);
            flux.FindFirstChild().FindFirstChild(cf => cf.ByName("Yes")).Click();

            // close the dialog
            tlDlg.FindFirstChild().Click();
        }

        [Test (198, "Flux should NOT display 'Actions' list when 'save' button is enabled", Type = TestType.Automated)]
        public void Test_C148284()
        {
            var flux = Utils.MainWin;
            var tlDlg = Utils.OpenFluxDlg(Utils.FluxDBDlg.BendTools);
            Assert.IsNotNull(tlDlg, "Bend tools dialog not opened");

            // Add a tool
            var actionsBtn = tlDlg.FindFirstDescendant(cf => cf.ByName("Actions..."));
            actionsBtn.Click();

            // Verify the Actions dropdown is displayed
            var menuList = Utils.FindElement(() => flux.FindFirstDescendant(cf => cf.ByName("A  Add Catalog")))?.Parent;
            Assert.IsNotNull(menuList, "Action list not displayed");

            // select New tool-list
            var item = menuList.FindFirstChild(cf => cf.ByName("B  New Tool-list"));
            Assert.IsNotNull(item, "New tool list button not displayed.");
            item.Click();
            var searchBar = tlDlg.FindFirstDescendant(cf => cf.ByControlType(ControlType.Custom));
            Assert.IsNotNull(searchBar, "Search bar not displayed.");
            searchBar.FindFirstChild(cf => cf.ByControlType(ControlType.Edit)).AsTextBox().Text = "OW201,H119.8,R0.5";
            var allBtn = tlDlg.FindFirstDescendant(cf => cf.ByName("_Add All"));
            Assert.IsNotNull(allBtn, "Add all button not displayed.");
            allBtn.Click();

            // check actions list since there are unsaved changes
            actionsBtn.Click();
            // With unsaved changes, Actions shows a prompt under the dialog whose "!" element
            // marks it; Discard is found through that element's parent.
            var warning = tlDlg.FindFirstChild().FindFirstChild(cf => cf.ByName("!"));
            Assert.IsNotNull(warning, "Unsaved changes dialog is NOT displayed.");
            Thread.Sleep(100);
            warning.Parent.FindFirstChild(cf => cf.ByName("Discard")).Click();

            // Verify Flux DOESN'T crash when actions button is clicked
            Assert.False(Utils.FluxCrashed(true), "Utils.FluxCrashed ()");
            Thread.Sleep(500);

            // Verify there are NO options to delete tool-lists because the one in use is a Flux User Tool List
            menuList = Utils.FindElement(() => flux.FindFirstDescendant(cf => cf.ByName("A  Add Catalog")))?.Parent;
            Assert.IsNotNull(menuList, "Action list not displayed");
            // A menu without any "C  Delete Tool-list" entry makes FindFirstChild return null,
            // which is what this assertion expects.
            Assert.AreEqual(menuList.FindFirstChild(cf => cf.ByName("C  Delete Tool-list")), null);
            // The menu is closed by clicking its last child, whatever entry that is, so the popup
            // is not left open.
            menuList.FindAllChildren().Last().Click();
        }

        [Test (216, "Flux should NOT allow Trumpf catalog to be deleted when bend cell machine is installed.", Type = TestType.Catalog)]
        public void Test_C123247()
        {
            // Flux is closed before the machine is configured so that the next OpenFluxDlg starts
            // it with the new setup.
            Utils.OpenFlux(false);      // close Flux if it is running
            Utils.ConfigureMachine("121100");
            // The using block disposes the temporary catalog even when an assertion in the block
            // throws.
            using (new Utils.TmpCatalog (2))
            {
                var flux = Utils.MainWin;
                // One RetrySettings value is reused by both Retry.Find calls, which poll until the
                // menu entry appears.
                var retrySettings = Utils.RetrySettings(0.2, 5.0, true);
                var tlDlg = Utils.OpenFluxDlg(Utils.FluxDBDlg.BendTools);

                var cbCatalogs = tlDlg.FindFirstChild("cbCatalogs").AsComboBox();
                cbCatalogs.Select("01. Trumpf");
                cbCatalogs.Collapse();

                tlDlg.FindFirstChild("btnActions").Click();
                // Verify menu does NOT have a remove catalog option when machine is CONNECTED.
                var menuList = FlaUI.Core.Tools.Retry.Find(() => flux.FindFirstDescendant(cf => cf.ByName("A  Add Catalog")), retrySettings).Parent;
                // With machine 121100 configured, the Trumpf catalog's menu must have no Remove
                // Catalog entry, so the lookup must return null.
                Assert.AreEqual(menuList.FindFirstChild(cf => cf.ByName("B  Remove Catalog")), null);
                Utils.Type(Utils.KeyShort.ESCAPE);

                // The Amada catalog is checked in the same Flux session as a contrast: it must
                // still offer Remove Catalog.
                cbCatalogs.Select("02. Amada");
                cbCatalogs.Collapse();
                tlDlg.FindFirstChild("btnActions").Click();
                // Verify menu DOES HAVE a remove catalog option when machine is one NOT connected.
                menuList = FlaUI.Core.Tools.Retry.Find(() => flux.FindFirstDescendant(cf => cf.ByName("A  Add Catalog")), retrySettings).Parent;
                // An empty message is passed, so a failure here reports no custom text.
                Assert.IsNotNull(menuList.FindFirstChild(cf => cf.ByName("B  Remove Catalog")), "");
                Utils.Type(Utils.KeyShort.ESCAPE);
            }
        }

        [Test (217, "Flux should allow Trumpf catalog to be deleted when NO bend cell machine is installed.", Type = TestType.Catalog)]
        public void Test_C123248()
        {
            Utils.OpenFlux(false);      // close Flux if it is running
            using (new Utils.TmpCatalog (2))
            {
                // The machine is uninstalled inside the using block, after the temporary catalog
                // is set up and before the dialog opens.
                Utils.UninstallMachine("121100");
                var flux = Utils.MainWin;
                var retrySettings = Utils.RetrySettings(0.2, 5.0, true);
                var tlDlg = Utils.OpenFluxDlg(Utils.FluxDBDlg.BendTools);

                var cbCatalogs = tlDlg.FindFirstChild("cbCatalogs").AsComboBox();
                cbCatalogs.Select("01. Trumpf");
                cbCatalogs.Collapse();

                // Verify menu DOES HAVE a remove catalog option when machine is NOT installed.
                tlDlg.FindFirstChild("btnActions").Click();
                var menuList = FlaUI.Core.Tools.Retry.Find(() => flux.FindFirstDescendant(cf => cf.ByName("A  Add Catalog")), retrySettings).Parent;
                // Without the machine, even the Trumpf catalog's menu must offer Remove Catalog;
                // Escape then closes the menu before the block ends.
                Assert.IsNotNull(menuList.FindFirstChild(cf => cf.ByName("B  Remove Catalog")), "");
                Utils.Type(Utils.KeyShort.ESCAPE);
            }
        }
    }
}
