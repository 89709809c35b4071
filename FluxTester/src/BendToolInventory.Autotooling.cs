using FlaUI.Core.AutomationElements;
using FlaUI.Core.Definitions;
using Flit;
using System;
using System.IO;
using System.Threading;
using static FluxTester.Utils;

#nullable enable

namespace FluxTester {
    /// <summary>
    /// Bend Tools Inventory with/without ARV file
    /// </summary>
    partial class BendToolInventory {
        static string fluxPath = Utils.fluxPath;
        static string fluxDataPath = Utils.fluxDataPath;
        static string resources = Utils.resources;
        static string tempPath = Utils.tempPath;
        static string tData = Utils.tData;


        /// <summary>
        /// Only tools available in the inventory should be used in autotooling
        /// </summary>
        [TestAttribute (5034, "Only tools available in the inventory should be used in autotooling", Type = TestType.Regression)]
        public void Test_C84537 () {
            try{
            Utils.OpenFlux ();

            AutomationElement mainWin = Utils.MainWin;
            AutomationElement bToolsDlg = Utils.OpenFluxDlg(FluxDBDlg.BendTools);
            Assert.IsNotNull (bToolsDlg, "Bend tool dialog is not opened");

            //click "+" -> "Reset Tool-list"
            bToolsDlg.FindFirstDescendant ("btnActions").Click(false);
            mainWin.FindFirstDescendant (cf => cf.ByName("_H  Reset Tool-list")).Click(false);
            
            //click Yes
            AutomationElement yesWin = bToolsDlg.FindFirstDescendant (cf => cf.ByClassName ("Window"));
            yesWin.FindFirstDescendant (cf => cf.ByName("Yes")).Click(false);

            // The search text selects which library tool the following "Add One Set" puts into
            // stock, so each search must come before its add.
            bToolsDlg.FindFirstDescendant (cf => cf.ByClassName ("FXSearchBox")).FindFirstChild (cf => cf.ByClassName ("TextBox")).AsTextBox().Text = "OW200/s r1/";

            // The checkbox is set before adding, and the next search relies on the same setting,
            // so only one toggle is needed for both tools.
            bToolsDlg.FindFirstChild("chkZero").AsCheckBox().IsToggled=true;

            bToolsDlg.FindFirstDescendant (cf => cf.ByName ("Add One Set")).Click(false);

            //add second tool
            bToolsDlg.FindFirstDescendant (cf => cf.ByClassName ("FXSearchBox")).FindFirstChild (cf => cf.ByClassName ("TextBox")).AsTextBox().Text = "EV003 W10/30 R1";

            //add one set
            bToolsDlg.FindFirstDescendant (cf => cf.ByName ("Add One Set")).Click(false);

            //save
            bToolsDlg.FindFirstChild("btnSave").Click(false);

            //close
            bToolsDlg.FindFirstChild("cCloseBtn").Click(false);

            //Open dxf and perform Bend tech
            PerformBendTech(tData+ "00.20.dxf", "120057");
            // Selecting the first mount by script opens its global setup, which shows the punch
            // that autotooling picked from stock.
            RunScript("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[0], Flux.EModifiers.None)");
            
            //check for "OW200/S"
            AutomationElement globalSetupWin = Utils.WaitForGlob();
            // Only tools added to stock above should appear, so finding this name shows
            // autotooling stayed within the inventory.
            Assert.IsNotNull(globalSetupWin.FindFirstChild(t=>t.ByName("OW200/S")),"OW200/S punch tool is not used");
             
            //Change tool - filter should be enabled by default
            globalSetupWin.FindFirstDescendant (cf => cf.ByName ("Change Tool")).Click(false);

            // The replace dialog is expected as the main window's first child, so the name check
            // guards against a different window having opened.
            var replaceToolWin = mainWin.FindFirstChild();
            Assert.AreEqual(replaceToolWin.Name, "BReplaceToolDlg");
            //Verify "OW200/s" is listed -> uncheck filter and find tooltip
            replaceToolWin.FindFirstChild("cFilter").AsCheckBox().IsToggled=false;
            // With the filter off the list shows more than stocked tools, so the tooltip confirms
            // the chosen tool is still listed and named as expected.
            Assert.IsNotNull (Utils.FindTooltip("OW200/S"), "OW200/s tool is not displayed");
            // Clicking the dialog's first child closes it before the next mount is selected.
            replaceToolWin.FindFirstChild().Click(false);

            //selecting second mount and checking for "EV003"
            Utils.RunScript("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[2], Flux.EModifiers.None)");
            // The global setup element is fetched again because selecting another mount replaces
            // the previous one.
            globalSetupWin = Utils.WaitForGlob();
            Assert.IsNotNull(globalSetupWin.FindFirstChild(t=>t.ByName("EV003")),"EV003 die tool is not used");

            //Change tool - filter should be enabled by default
            globalSetupWin.FindFirstDescendant (cf => cf.ByName ("Change Tool")).Click(false);

            replaceToolWin = mainWin.FindFirstChild();
            Assert.AreEqual(replaceToolWin.Name, "BReplaceToolDlg");

            //Verify "EV003" is listed -> uncheck filter and find tooltip
            replaceToolWin.FindFirstChild("cFilter").AsCheckBox().IsToggled=false;
            Assert.IsNotNull (Utils.FindTooltip("EV003"), "EV003 tool is not displayed");
            replaceToolWin.FindFirstChild().Click(false);
        }
            finally{
                // Removing the inventory file and unloading library 1 run even when a step above
                // throws, so a stocked tool list from this test does not steer autotooling in
                // later tests.
                File.Delete(fluxDataPath+"bendtools/1/inventory.curl");
                Utils.RunScript("Flux.BToolLibrary.Unload (1);");
            }
        }


        /// <summary>
        /// Import multiple tools with arv file for Bend Tools
        /// </summary>
        [TestAttribute (2167, "Import multiple tools with arv file for Bend Tools", Type = TestType.BVT)]
        public void Test_C157663 () {
            AutomationElement mainWin = Utils.MainWin;
            AutomationElement bToolsDlg = Utils.OpenFluxDlg(FluxDBDlg.BendTools);
            Assert.IsNotNull (bToolsDlg, "Bend tools dialog not opened");

            //click "+" -> "Import from ARV"
            bToolsDlg.FindFirstDescendant (cf => cf.ByAutomationId ("btnActions")).Click (false);
            mainWin.FindFirstDescendant (cf => cf.ByName ("F  Import from ARV")).Click (false);

            //import dialog
            AutomationElement dlgOpen = Utils.FindElement (()=>bToolsDlg.FindFirstChild (cf => cf.ByName("Open")));
            dlgOpen.FindFirstDescendant (cf => cf.ByControlType  (ControlType.Edit).And(cf.ByName ("File name:"))).Click(false);

            //arv file location
            Utils.Type (Utils.tData, null);
            Utils.Type (KeyShort.RETURN, null);
            // Gives the file dialog time to move into the typed folder before the file names are
            // entered.
            Thread.Sleep (1000);

            //import all mount tools in inventory
            Utils.Type (""+
                "\"_A_OW202_S_R1_28_H120_WL_2057658_V110.arv\" " +
                "\"_A_OW202_S_R1_28_H120_WL_2057658_V411.arv\" " +
                "\"_A_OW202_S_R1_28_H120_WL_2057658_V415.arv\" ", null);
           
            Utils.Type (KeyShort.RETURN, null);

            //Adding multiple tools takes time, so waiting for the import dialog
            AutomationElement toolpaths = Utils.FindElement (()=>mainWin.FindFirstChild (cf => cf.ByName ("BToolArvDlg")));
            Assert.IsNotNull (toolpaths, "Import tool dialog not opened");
            toolpaths.FindFirstChild(cf => cf.ByName ("Confirm")).Click(false);

            //Wait for the file to be modified and check file contents
            Utils.WaitForFileAccess(Utils.fluxDataPath + "bendtools/0/bendtools.curl");
            String toothData = File.ReadAllText(Utils.fluxDataPath + "bendtools/0/bendtools.curl");
            // All three files share this tool name, so its presence shows the import reached the
            // library file.
            Assert.True(toothData.Contains("OW202/S R1/28 H120 WL 2057658"), "test.Contains (\"OW202/S R1/28 H120 WL 2057658\")");
            // A crash during import could leave stale file contents that still pass the text
            // check.
            Assert.False (Utils.FluxCrashed (), "Utils.FluxCrashed ()");
            bToolsDlg.FindFirstChild().Click(false);
        }
    }
}
