/*
 * Drives the FluxCut application through UI automation to check laser tooling and CAM settings
 * against stored NC output. The constructor installs one test machine and Dispose removes it and
 * deletes the temp file, so every test runs against that machine. Each test opens a cut file,
 * changes settings through the settings panels, glob editors or finishing-rules table, often
 * recomputes tooling, and then calls ValidateNC with a per-pass label. The static helpers at the
 * end open and scroll the Cut CAM and Laser CAM panels, click context-menu items and set the part
 * material by script. Several tests call these helpers again between passes.
 */
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using FlaUI.Core.AutomationElements;
using static FluxTester.LTT;
using static FluxTester.FluxCut.CutUtils;
using static FluxTester.Utils;
using static FluxTester.Tooling;

namespace FluxTester.FluxCut.Smoke
{
	[Flit.TestFixture(2502, "Laser Tooling", Module = "FluxCut")]
	public class STooling : IDisposable
	{
		private const string TESTMACHINEID = "97"; //Test Machine 7x7.24 (0mm DOS)
		/// <summary>
		/// Every ValidateNC call in this class passes this value as its first argument, so all
		/// results in the fixture share one test type.
		/// </summary>
		private const ECutTestType SMOKETOOLING = ECutTestType.SmokeTooling;

		public STooling()
		{
			// Runs before any test body on this instance, so each test starts with the machine
			// identified by TESTMACHINEID already configured.
			ConfigureMachine(TESTMACHINEID);
		}

		public void Dispose()
		{
			// Undoes the constructor's setup by uninstalling the same machine ID; the temp file is
			// deleted afterwards.
			UninstallMachine(TESTMACHINEID);
			DeleteTempFile();
		}

		[Flit.Test(2545, "Scrap cutting for the part", Type = Flit.TestType.Regression)]
		public void Test_C151088()
		{
			// Two passes: the first creates scrap tooling and the second deletes it, giving the
			// labels "test_scrapCreated" and then "test_scrapDeleted".
			bool[] types = { true, false };
			OpenCutFile("InnerContour.fx");
			// Tooling is recomputed once before the loop, so both scrap passes edit the same
			// freshly tooled part.
			Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
			foreach (bool item in types)
			{
				EditScrapTooling(item);
				// The 'n' key comes before validation and the 'l' key after it, so every pass ends
				// in the state the next pass expects.
				Type('n');
				ValidateNC(SMOKETOOLING, $"test_scrap{(item == true ? "Created" : "Deleted")}", MethodBase.GetCurrentMethod()!.Name);
				Type('l');
			}
		}

		[Flit.Test(2546, "Adding Microjoints", Type = Flit.TestType.Regression)]
		public void Test_C151089()
		{
			OpenCutFile("InnerContour.fx");
			Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
			// Three passes that all add microjoints first: i=0 only adds ("test_add"), i=1 adds
			// then clicks "Remove All" ("test_removeAll"), and i=2 adds then clicks "Reduce"
			// ("test_reduce").
			for (int i = 0; i < 3; i++)
			{
				Type('l');
				var glob = Tooling.LaserCutGlobForPart("InnerContour.fx", 0, 0);
				// The contour node is clicked first so that the microjoint controls under the glob
				// belong to that contour.
				AutomationElement? contour = glob.FindFirstChild(cf => cf.ByName("Contour"))!;
				contour.Click();
				// If no "Add" button is visible, the "Microjoints" section is still collapsed, so
				// it is clicked open before the button is looked up again.
				if (glob.FindFirstDescendant(cf => cf.ByName("Add")) is null) glob.FindFirstChild(cf => cf.ByName("Microjoints"))!.Click();
				glob.FindFirstDescendant(cf => cf.ByName("Add"))!.Click();
				// Pass 0 skips this step, so its NC reflects only the added microjoints.
				if (i != 0) glob.FindFirstDescendant(cf => cf.ByName($"{(i == 1 ? "Remove All" : "Reduce")}"))!.Click();
				ValidateNC(SMOKETOOLING, $"test_{(i == 0 ? "add" : (i == 1 ? "removeAll" : "reduce"))}", MethodBase.GetCurrentMethod()!.Name);
			}
		}

        [Flit.Test(2547, "Stitch cutting threshold", Type = Flit.TestType.Regression)]
        public void Test_C151092()
        {
            OpenCutFile("StitchCut.fx");
            // Each value goes into the second TextBox of the Laser CAM panel, and the pass number
            // sets the label: "30" gives "test_flyline1" and "45" gives "test_flyline2".
            string[] flylines = { "30", "45" };
            for (int i = 0; i < flylines.Length; i++)
            {
                Type('l');
                AutomationElement? flyline = OpenLaserCAMSettings().FindAllChildren(cf => cf.ByClassName("TextBox"))[1];
                TextBox? txtBox = flyline?.AsTextBox();
                // If the TextBox is not found, the text is not changed, but the pass still
                // recomputes and validates.
                if (txtBox is not null) txtBox.Text = flylines[i];
                Type(KeyShort.ESCAPE);
                // Escape closes the settings before the full retool, so the new flyline threshold
                // is used when tooling is rebuilt.
                Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                Type('n');
                ValidateNC(SMOKETOOLING, $"test_flyline{i + 1}", MethodBase.GetCurrentMethod()!.Name);
            }
        }

        [Flit.Test(2548, "Microjoint settings in Cut CAM", Type = Flit.TestType.Regression)]
        public void Test_C162529()
        {
            OpenCutFile("InnerContour.fx");
            string[] mj = { "Hard", "Soft" };
            for (int i = 0; i < mj.Length; i++)
            {
                Type('l');
                // The combo box is found by its automation id; if it is missing, the
                // null-conditional call skips the selection.
                AutomationElement? combobox = OpenCutCAMSettings().FindFirstChild("MicrojointType");
                // Items are chosen by index, while the label comes from mj[i], so pass 0 is named
                // "test_mHard" and pass 1 "test_mSoft" whatever text the combo items show.
                combobox?.AsComboBox().Select(i);
                Type(KeyShort.ESCAPE);
                Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                Type('n');
                ValidateNC(SMOKETOOLING, $"test_m{mj[i]}", MethodBase.GetCurrentMethod()!.Name);
            }
        }

		[Flit.Test(1007, "Pie Strategy check", Type = Flit.TestType.Regression)]
		public void Test_C214043()
		{
			OpenCutFile("PieStrategy.fxdiag");
			// Scrolls the Laser CAM panel up first so that the TextBox collection read on the next
			// line starts from the top of the panel.
			OpenLaserCAMSettings().FindFirstDescendant("PageUp")!.Click();
			// There is no second expander, so 9 instead of 10
			Utils.MainWin.FindFirstChild("SheafEditor")!.FindFirstDescendant(cf => cf.ByClassName("ScrollViewer"))!.FindAllChildren(cf => cf.ByClassName("TextBox"))[9].AsTextBox().Text = "10";
			// Return commits the typed value to the editor before NC validation.
			Type(KeyShort.RETURN);
			ValidateNC(SMOKETOOLING, "test", MethodBase.GetCurrentMethod()!.Name);
		}

        [Flit.Test(2549, "Changing parameter based on Technology table", Type = Flit.TestType.Regression)]
        public void Test_C151090()
        {
            OpenCutFile("InnerContours3.fx");
            // The 'k' key has to come first; OpenLTTSettings is then retried through FindElement
            // until the settings panel appears.
            Type('k');
            AutomationElement[] settings = FindElement(() => GeneralSettings.OpenLTTSettings(true)).FindAllChildren(e => e.ByClassName("TextBox"));
            // The first three TextBoxes map in order to the values checked below: index 0 to
            // AppLength "5", index 1 to AppRadius "10", index 2 to AppAngle "15".
            settings[0].AsTextBox().Text = "5";
            settings[1].AsTextBox().Text = "10";
            settings[2].AsTextBox().Text = "15";
            Type(KeyShort.ESCAPE);
            // Two Escapes are sent, one for each level opened by the 'k' key and the settings
            // panel, before tooling is recomputed.
            Type(KeyShort.ESCAPE);
            Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
            // Read after the retool so that the glob shows the approach values that the technology
            // table produced for the part.
            AutomationElement glob = Tooling.LaserCutGlobForPart("InnerContours3.fx", 0, 0);
            CheckSetting("AppLength", "5");
            CheckSetting("AppRadius", "10");
            CheckSetting("AppAngle", "15");
            Type(KeyShort.ESCAPE);
            // Resets and closes the LTT settings that the test changed, after the checks.
            GeneralSettings.ResetLTTSettings();
            GeneralSettings.CloseLTTSetting();

            // Local function that captures glob, so it can only run after glob is assigned; it
            // reads the TextBox found by automation id and asserts that its text equals the
            // expected value.
            void CheckSetting(string setting, string value)
            {
                var text = glob.FindFirstChild(setting).AsTextBox().Text;
                Flit.Assert.AreEqual(text, value);
            }
        }
        [Flit.Test(2550, "Cut/Mark open polylines backwards in Laser cam", Type = Flit.TestType.Regression)]
        public void Test_C151093()
        {
            OpenCutFile("OpenPolyline.fx");
            Type('l');
            // The option is a checkbox toggled by a click, so the test expects it to start
            // unchecked in the freshly opened file.
            OpenLaserCAMSettings().FindFirstChild(cf => cf.ByName("Cut/Mark open polylines backwards"))!.Click();
            Type(KeyShort.ESCAPE);
            ValidateNC(SMOKETOOLING, "test_backward", MethodBase.GetCurrentMethod()!.Name);
        }

        [Flit.Test(2551, "Process for open polylines in Laser CAM", Type = Flit.TestType.Regression)]
        public void Test_C202381()
        {
            OpenCutFile("OpenPolyline.fx");
            // Each entry is selected by its visible text, and the label uses its lower-cased form:
            // "Mark" gives "test_mark" and "Based on layer" gives "test_based on layer", spaces
            // included.
            string[] process = { "None", "Mark", "Cut", "Based on layer" };
            for (int i = 0; i < process.Length; i++)
            {
                Type('l');
                var combo = FindElement(() => OpenLaserCAMSettings().FindFirstChild("OpenPlineProcess"));
                combo.AsComboBox().Select(process[i]);
                Type(KeyShort.ESCAPE);
                Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                ValidateNC(SMOKETOOLING, $"test_{process[i].ToLower()}", MethodBase.GetCurrentMethod()!.Name);
            }
        }

        [Flit.Test(2552, "Mark forming footprint in Laser CAM", Type = Flit.TestType.Regression)]
		public void Test_C202382()
		{
            OpenCutFile("countersink.geo");
            Type('l');
            OpenLaserCAMSettings().FindFirstChild(cf => cf.ByName("Mark forming footprint"))!.Click();
            Type(KeyShort.ESCAPE);
            // The 'r' and 'a' keys come after the setting is closed, and validation then runs with
            // isRaster set.
            Type('r');
            Type('a');
            ValidateNC(SMOKETOOLING, $"test_footprint", MethodBase.GetCurrentMethod()!.Name, isRaster: true);
        }

        [Flit.Test(2553, "Pre-cutting", Type = Flit.TestType.Regression)]
        public void Test_C162458()
        {
            // To verify part cutting saw for several passes "Blank is already sheared-to-size"
            OpenCutFile("partB.fx");
            Type('l');
            // Stage 1 of four. Each stage reopens Cut CAM through CutCAMScrollDown(true), which
            // scrolls the panel up, and nothing resets earlier stages, so every later NC result
            // also carries the changes made before it.
            CutCAMScrollDown(true).FindFirstChild(cf => cf.ByName("Blank is already sheared-to-size"))!.Click();
            Type(KeyShort.ESCAPE);
            Type('n');
            ValidateNC(SMOKETOOLING, $"test_precutting", MethodBase.GetCurrentMethod()!.Name);

            Type('l');
            // Stage 2 writes "15" into TextBox index 9, the measuring-distance field named by the
            // label.
            CutCAMScrollDown(true).FindAllChildren(cf => cf.ByClassName("TextBox"))[9].AsTextBox().Text = "15";
            Type(KeyShort.ESCAPE);
            Type('n');
            ValidateNC(SMOKETOOLING, $"test_measuringDistance", MethodBase.GetCurrentMethod()!.Name);

            Type('l');
            // Stage 3 sets the four TextBoxes at indices 10 to 13 to "10" for over-travel; the
            // collection is read fresh because the panel was rebuilt.
            AutomationElement[] overTravelValues = CutCAMScrollDown(true).FindAllChildren(cf => cf.ByClassName("TextBox"));
            for (int i = 10; i <= 13; i++) { overTravelValues[i].AsTextBox().Text = "10"; }
            Type(KeyShort.ESCAPE);
            Type('n');
            ValidateNC(SMOKETOOLING, $"test_overTravel", MethodBase.GetCurrentMethod()!.Name);

            Type('l');
            AutomationElement[] marginValues = CutCAMScrollDown(true).FindAllChildren(cf => cf.ByClassName("TextBox"));
            // Stage 4 sets indices 5 to 8, four more boxes, to "10" for the margins.
            for (int i = 5; i <= 8; i++) { marginValues[i].AsTextBox().Text = "10"; }
            Type(KeyShort.ESCAPE);
            Type('n');
            ValidateNC(SMOKETOOLING, $"test_margins", MethodBase.GetCurrentMethod()!.Name);
        }

        [Flit.Test(2554, "Recompute tooling and sequence", Type = Flit.TestType.Regression)]
        public void Test_C151095()
        {
            OpenCutFile("partB.fx");
            Type('l');
            // The glob is found from the part name and the screen point 645, 360; the Dimple
            // checkbox is set directly, not clicked, so setting it twice would not turn it off.
            AutomationElement dimple = LaserCutGlobForPart("partB", 645, 360).FindFirstChild("Dimple")!;
            dimple.AsCheckBox().IsToggled = true;
            Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
            ValidateNC(SMOKETOOLING, $"test_recompute", MethodBase.GetCurrentMethod()!.Name);
        }

        [Flit.Test(2557, "Import DXF and tool", Type = Flit.TestType.Regression)]
        public void Test_C213957()
        {
            // Starts from reset Flux data and a fresh application, and resets again at the end, so
            // the settings this test changes do not carry over into other tests.
            ResetFluxData();
            OpenFlux();
            AutomationElement main = Utils.MainWin;

            //Toolset Settings
            AutomationElement openLaserCAMSettings = OpenLaserCAMSettings();
            AutomationElement panel = openLaserCAMSettings.Parent;  //PropPanel is hidden when try to scroll down
            // The open-polyline process is set to "Mark" before the scroll, while the combo box is
            // still reachable near the top of the panel.
            openLaserCAMSettings.FindFirstChild("OpenPlineProcess")!.AsComboBox().Select("Mark");
            openLaserCAMSettings.FindFirstChild("VerticalScrollBar").FindFirstChild("PageUp").Click();
            // TextBox index 5 is counted after the PageUp scroll, so the scroll has to come first
            // for the index to select the intended field.
            openLaserCAMSettings.FindAllChildren(e => e.ByClassName("TextBox"))[5].AsTextBox().Text = "5";
            // The Reports group is expanded and PageDown is sent before "Import/Export" is
            // clicked, so that section and its TextProcess combo box come into view.
            panel.FindFirstDescendant(cf => cf.ByName("Reports")).FindFirstChild(cf => cf.ByName("Reports")).Click();
            Type(KeyShort.PAGEDOWN);
            panel.FindFirstDescendant(cf => cf.ByName("Import/Export")).Click();
            panel.FindFirstChild(cf => cf.ByClassName("ScrollViewer")).FindFirstChild("TextProcess")!.AsComboBox().Select("Mark");

            //Nesting Settings
            CutCAMScrollDown();
            // Button index 2 is clicked and then index 0 is double-clicked to reach the
            // finishing-rules table.
            AutomationElement[] finishingRules = OpenCutCAMSettings().FindAllChildren(cf => cf.ByClassName("Button"));
            finishingRules[2].Click();               //Finishing Rules button
            finishingRules[0].DoubleClick();         //Finishing Rules button

            //CutCAMPanel -> ScrollViewer -> Your Finishing rules
            AutomationElement finishingRulesTable = main.FindFirstChild("SheafEditor").FindFirstChild(cf => cf.ByClassName("ScrollViewer")).FindFirstChild(cf => cf.ByClassName("FinishRulesTable"));
            // In the rules table, "All" is changed to "Inner". The second "9999x9999" cell becomes
            // "10x10", and the second "None" cell becomes "Cut up scrap". Index 1 is used because
            // the first match of each name belongs to another row.
            finishingRulesTable.FindFirstDescendant(cf => cf.ByName("All")).Click();
            ClickMenuItem("Inner");
            finishingRulesTable.FindAllDescendants(cf => cf.ByName("9999x9999"))[1].Click();
            Type("10x10");       
            finishingRulesTable.FindAllDescendants(cf => cf.ByName("None"))[1].Click();  
            ClickMenuItem("Cut up scrap");
            Type(KeyShort.ESCAPE);

            OpenCutFile("Tooling.dxf");
            AutomationElement docsPanel = main.FindFirstChild("DocsPanel");
            Rectangle layerThreeRow = docsPanel.FindFirstChild(cf => cf.ByClassName("TextBlock")).BoundingRectangle;
            // Clicks the centre of the first TextBlock in the docs panel. The centre uses integer
            // division, so a row at X=100 with Width=51 is clicked at X=125.
            MouseClick((layerThreeRow.X + (layerThreeRow.Width / 2)), (layerThreeRow.Y + (layerThreeRow.Height / 2)));
            // The prompt box opened by that click takes the material name, and Return confirms it.
            docsPanel.FindFirstChild(cf => cf.ByClassName("FXPromptBox")).FindFirstChild(cf => cf.ByControlType(FlaUI.Core.Definitions.ControlType.Edit)).AsTextBox().Text = "1.0038";
            Type(KeyShort.RETURN);
            // A second click, 8 pixels in from the right edge and 15 pixels up from the bottom of
            // the same row, opens the field that takes "1.5".
            MouseClick((layerThreeRow.Right - 8), (layerThreeRow.Bottom - 15));     //Change the Cut diameter
            Type("1.5");
            Type(KeyShort.RETURN);
            Type('l');
            Type('w');
            // The one-second pause between the 'w' key and Shift+Q gives the application time to
            // finish before the NC step starts.
            Thread.Sleep(1000);
            Type('q', KeyShort.SHIFT);
            ValidateNC(SMOKETOOLING, "Tooling", MethodBase.GetCurrentMethod()!.Name);
            ResetFluxData();

            // Same path as ClickContextMenuItem (SheafEditor, Popup, ContextMenu, named item), but
            // it goes through the captured main window; a menu must already be open from the
            // preceding cell click.
            void ClickMenuItem(string name) => 
                main.FindFirstChild("SheafEditor").FindFirstChild(cf => cf.ByClassName("Popup")).FindFirstChild(cf => cf.ByClassName("ContextMenu")).FindFirstChild(cf => cf.ByName(name)).Click();
        }

        [Flit.Test(2558, "Flyline tooling", Type = Flit.TestType.Regression)]
        public void Test_C214023()
        {
            // Runs inside a temporary machine that is disposed when the block ends, on top of the
            // machine configured by the constructor.
            using (new Utils.TmpMachine("130002"))
            {
                OpenCutFile("fLY.fx");
                // Pass 0 keeps the file's own flyline settings and is labelled "Flyline"; pass 1
                // sets the second Laser CAM TextBox to "70" and is labelled "Flyline1".
                for (int i = 0; i < 2; i++)
                {
                    Type('l');
                    if (i == 1)
                    {
                        AutomationElement? flylineDistance = OpenLaserCAMSettings().FindAllChildren(e => e.ByClassName("TextBox"))[1];
                        if (flylineDistance != null) flylineDistance.AsTextBox().Text = "70";
                    }
                    Type(KeyShort.ESCAPE);
                    // Both passes retool all elements after Escape, so pass 1 picks up the new
                    // distance, and both end with the same 'w', pause, Shift+Q sequence before
                    // validation.
                    Nesting.Recompute(Nesting.RecomputeOption.RetoolAllElements);
                    Type('w');
                    Thread.Sleep(1000);
                    Type('q', KeyShort.SHIFT);
                    ValidateNC(SMOKETOOLING, $"Flyline{(i == 0 ? "" : "1")}", MethodBase.GetCurrentMethod()!.Name);
                }
            }
        }

        //All the parameters of this portion altered (Original case: C195546)
        [Flit.Test(2570, "Check tooling for different materials and thickness ", Type = Flit.TestType.Regression)]
        public void Test_C214026()
        {
            ResetFluxData();
            // Two materials times three thicknesses give six passes, labelled "1.0038-2",
            // "1.0038-10", "1.0038-25", "Steel-2", "Steel-10" and "Steel-25".
            string[] material = {"1.0038", "Steel"};
            int[] thickness = {2, 10, 25}; 

            foreach (string item in material) 
            { 
                foreach(int z in thickness)
                {
                    // The part is reopened on every pass, so each material and thickness pair
                    // starts from the file rather than from the previous pass.
                    OpenCutFile("PartST.fx");
                    Type('2');
                    // SetMaterial assigns the name through a script that does nothing when the
                    // part has bend or fold technology.
                    SetMaterial(item);
                    SetThickness(z);
                    Thread.Sleep(500);  //In some cases it's not setting complete data immediately is taking time (Seen in few scenarios of C166304)
                    Type('l');
                    ValidateNC(SMOKETOOLING, $"{item}-{z}", MethodBase.GetCurrentMethod()!.Name);
                }
            }
        }

        [Flit.Test(2571, "Laser marking rules", Type = Flit.TestType.Regression)]
        public void Test_C214022()
        {
            OpenCutFile("LaserMark.fx");
            // No setting is changed; the check covers only the marking rules stored in
            // LaserMark.fx.
            Type('w');
            Thread.Sleep(500);
            Type('q', KeyShort.SHIFT);
            ValidateNC(SMOKETOOLING, "LaserMarkRules", MethodBase.GetCurrentMethod()!.Name);
        }

        [Flit.Test(2572, "Large cutting condition and its parameters", Type = Flit.TestType.Regression)]
        public void Test_C151167()
        {
            OpenCutFile("partB.fx");
            // Opens the laser cut glob at index 0 and sets the cut condition, approach length,
            // radius and angle, and microjoint switch and width through its properties. Escape
            // then closes it before validation.
            LaserCutGlob glob = LaserCutGlob.Open(0);
            glob.CutCondition = ECutCondition.Large;
            glob.AppLen = "4";
            glob.AppRadius = "3";
            glob.AppAngle = "75";
            glob.MJOnOff = true;
            glob.MJWidth = "2";
            Type(KeyShort.ESCAPE);
            ValidateNC(SMOKETOOLING, "large", MethodBase.GetCurrentMethod()!.Name, isRaster: true);
        }

		[Flit.Test(2573, "Medium cutting conditon", Type = Flit.TestType.Regression)]
		public void Test_C151168()
		{
			OpenCutFile("partB.fx");
			LaserCutGlob glob = LaserCutGlob.Open(0);
			// Same steps as the Large test; only the cut condition and the label differ.
			glob.CutCondition = ECutCondition.Medium;
			glob.AppLen = "4";
			glob.AppRadius = "3";
			glob.AppAngle = "75";
			glob.MJOnOff = true;
			glob.MJWidth = "2";
			Type(KeyShort.ESCAPE);
			ValidateNC(SMOKETOOLING, "medium", MethodBase.GetCurrentMethod()!.Name, isRaster: true);
		}

		[Flit.Test(2574, "Small cutting condition", Type = Flit.TestType.Regression)]
		public void Test_C151169()
		{
			OpenCutFile("partB.fx");
			LaserCutGlob glob = LaserCutGlob.Open(0);
			// Small condition with smaller values than the Large and Medium tests: approach 3,
			// radius 2, angle 60 and microjoint width 1.5.
			glob.CutCondition = ECutCondition.Small;
			glob.AppLen = "3";
			glob.AppRadius = "2";
			glob.AppAngle = "60";
			glob.MJOnOff = true;
			glob.MJWidth = "1.5";
			Type(KeyShort.ESCAPE);
			ValidateNC(SMOKETOOLING, "small", MethodBase.GetCurrentMethod()!.Name, isRaster: true);
		}

		//VAPORIZE not added in combo box
		[Flit.Test(2575, "Vaporize cutting condition", Type = Flit.TestType.Regression)]
		public void Test_C151170()
		{
			OpenCutFile("partB.fx");
			// One pass per EVaporize value. The combo text comes from ParseVP and the label from
			// the enum name. If the combo box is not found, selection is skipped but the pass
			// still validates.
			foreach (EVaporize item in Enum.GetValues(typeof(EVaporize)))
			{
				Type('l');
				var combo = OpenLaserCAMSettings().FindFirstChild("Vaporize");
				combo?.AsComboBox().Select(item.ParseVP());
				Type(KeyShort.ESCAPE);
				Recompute(RecomputeOption.RetoolAllElements);
				ValidateNC(SMOKETOOLING, $"Vaporize_{item}", MethodBase.GetCurrentMethod()!.Name, isRaster: true);
			}
		}

        [Flit.Test(2576, "Verify marked layer on inner contour", Type = Flit.TestType.Regression)]
        public void Test_C151171()
        {
            OpenCutFile("partB.fx");
            Type('2');
            // After the '2' key, the entity glob at index 1 is opened and its layer is set to "1".
            // The 'l' key is sent only after Escape closes the glob.
            var ico = Entity2Glob.Open(1);
            ico.Layer = "1";
            Type(KeyShort.ESCAPE);
            Type('l');
            ValidateNC(SMOKETOOLING, "marklayer", MethodBase.GetCurrentMethod()!.Name, isRaster: true);
        }

		[Flit.Test(2602, "Finishing rules", Type = Flit.TestType.Regression)]
		public void Test_C151086()
		{
			// 1) Open a part in the Flux Cut and open Finishing rules
			OpenCutFile("finRules.fx");
			AutomationElement main = Utils.MainWin;
			AutomationElement[] finishingRs = OpenCutCAMSettings().FindAllChildren(cf => cf.ByClassName("Button"));
			finishingRs[2].Click();               //Finishing Rules button
			// This uses a single click on button 0, whereas the DXF import test double-clicks the
			// same button.
			finishingRs[0].Click();         //Finishing Rules button
			AutomationElement finishingRulesTable = main.FindFirstChild("SheafEditor").FindFirstChild(cf => cf.ByClassName("ScrollViewer")).FindFirstChild(cf => cf.ByClassName("FinishRulesTable"));


			// 2) List: All - Can match - Inner - Size smaller than - Outer - Cut up scrap - Preferred MicroJoints - 
			// In the left panel, remove All -> Can match -> Check the checkbox 
			finishingRulesTable.FindFirstDescendant(cf => cf.ByName("All")).Click();
			ClickContextMenuItem("Inner");

			// In the right panel, For Size smaller than - Outer - change the size from 25x25 to 26x26
			finishingRulesTable.FindFirstDescendant(cf => cf.ByName("25x25")).Click();
			Type("26x26");

			// For Size greater than - Inner - change the size from 9999x9999 to 60x60
			finishingRulesTable.FindAllDescendants(cf => cf.ByName("9999x9999"))[1].Click();
			Type("60x60");

			//Preferred MicroJoints - replace Automatic with Two and Three
			finishingRulesTable.FindFirstDescendant(cf => cf.ByName("Auto microjoint")).Click();
			ClickContextMenuItem("Three microjoints");

			// Cut up scrap - replace Default with None and Yes
			finishingRulesTable.FindFirstDescendant(cf => cf.ByName("None")).Click();
			ClickContextMenuItem("Cut up scrap");

			// This repeats the same "None" lookup, which finds a different cell only because the
			// earlier choice renamed the first match.
			finishingRulesTable.FindFirstDescendant(cf => cf.ByName("None")).Click();
			ClickContextMenuItem("Two microjoints");

			Type(KeyShort.ESCAPE);

			// 3) Recompute NC data
			Recompute(RecomputeOption.RetoolAllElements);

			// 4) Verify generated NC data
			ValidateNC(SMOKETOOLING, "finRules", MethodBase.GetCurrentMethod()!.Name, isRaster: true);

		}

        // Glob settings
        // #501144 Toolset settings: Laser CAM looking wrong In flux cut (when click on 'Toolset settings' - All the AutomationElements are shifted to left alignment)
        internal static AutomationElement OpenCutCAMSettings()
        {
            // Closes any open Glob and WorkflowPanel, pauses, and sends Escape before the 't' and
            // 'a' keys, so the toolset editor opens from a known state.
            AutomationElement mainWin = Utils.MainWin;
            CloseGlob(mainWin.FindFirstChild("Glob"));
            CloseGlob(mainWin.FindFirstChild("WorkflowPanel"));
            Thread.Sleep(500);
            Type(KeyShort.ESCAPE);
            Type('t');
            Type('a');
            // Uses the SheafEditor if it exists; otherwise it takes the parent of the "cCloseBtn"
            // element as the container.
            AutomationElement cutCamExplorerBar = mainWin.FindFirstChild("SheafEditor") ?? mainWin.FindFirstDescendant("cCloseBtn").Parent;
            cutCamExplorerBar.FindFirstDescendant(cf => cf.ByName("Cut CAM")).FindFirstChild(cf => cf.ByName("Cut CAM")).Click();
            // Returns the panel's ScrollViewer. Callers index its TextBox and Button children by
            // position, so reordering controls in the panel changes which field each index
            // reaches.
            return cutCamExplorerBar.FindFirstDescendant(cf => cf.ByClassName("ScrollViewer"));
        }

		internal static void CheckNC(string folder, string filename = "test")
		{
			// Creates the NC file, then compares tempPath + "temp.txt" with the expected text; for
			// folder "Tooling" and the default filename, the expected file is
			// {tData}Cut/Test_Tooling/test.txt.
			NCFileCreation("");
			Flit.Assert.AreTextFilesEqual($"{tData}Cut/Test_{folder}/{filename}.txt", tempPath + "temp.txt");
		}

        /// <summary>
        /// Resolves the file name against tData before handing it to Utils.OpenFile.
        /// </summary>
        public AutomationElement OpenFile(string file) => Utils.OpenFile(tData + file);

        public static AutomationElement CutCAMScrollDown(bool isUp = false)
        {
            // Opens Cut CAM through FindElement and then clicks PageDown, or PageUp when isUp is
            // true, on its vertical scroll bar. The same panel is returned so that callers read
            // controls in the scrolled position.
            var panel = FindElement(OpenCutCAMSettings);
            panel.FindFirstChild("VerticalScrollBar").FindFirstChild(isUp ? "PageUp" : "PageDown").Click();
            return panel;
        }

		/// <summary>
		/// Backslashes are escaped before quotes so that the backslash added in front of a quote is
		/// not doubled: a"b becomes a\"b and a\b becomes a\\b inside the script string literal.
		/// </summary>
		internal static void SetMaterial(string name = "DC01") => RunScript("var part = Flux.PartEditor.Current.Part;if (part.BendTech is null && part.FoldTech is null) part.Info.MatlName = \""
            + name?.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\";");

        public static AutomationElement LaserCAMScrollDown(bool isUp = false)
        {
            // Same scroll pattern as CutCAMScrollDown, but applied to the Laser CAM panel.
            var panel = FindElement(OpenLaserCAMSettings);
            panel.FindFirstChild("VerticalScrollBar").FindFirstChild(isUp ? "PageUp" : "PageDown").Click();
            return panel;
        }

        /// <summary>
        /// Clicks the named item in the ContextMenu inside the SheafEditor's Popup. A cell click
        /// must come first to open that menu, or the lookup finds nothing.
        /// </summary>
        internal static void ClickContextMenuItem(string name) =>
            Utils.MainWin.FindFirstChild("SheafEditor").FindFirstChild(cf => cf.ByClassName("Popup")).FindFirstChild(cf => cf.ByClassName("ContextMenu")).FindFirstChild(cf => cf.ByName(name)).Click();
    }
}
