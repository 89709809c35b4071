/*
 * Automated UI tests that drive the Flux application through FlaUI to check how angle-measurement
 * sensors, laser ones above all, are shown, placed and validated when bend technology runs. Each
 * test prepares a machine through Utils, using options INI text, a FluxSettings string or both,
 * and runs bend technology on a test part. It then checks the result by comparing a rendered scene
 * with a reference bitmap, reading controls in the glob panel, finding a tooltip, or comparing a
 * dumped text file. The tests share the running Flux instance and the Flux data folder on disk.
 * Tests that change machine files therefore restore them, either by deleting them and calling
 * Flux.Machine.Reload, through a Utils.TmpMachine using block, or with ResetFluxData in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Flit;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Definitions;
using FlaUI.Core.AutomationElements.PatternElements;
using FlaUI.Core.Input;
using System.Linq;
using System.Threading;
using System.IO;

namespace FluxTester
{
	/// <summary>
	/// Holds the data paths as statics so that the nested fixture, which derives from this class,
	/// can use them without qualification.
	/// </summary>
	internal class AngleMeasurement
	{

        /// <summary>
        /// Copied from Utils once, at type initialization. Every use joins these paths to relative
        /// names such as "machine/120057/options.ini" by plain string concatenation, not
        /// Path.Combine.
        /// </summary>
        static string fluxPath = Utils.fluxPath;
        static string fluxDataPath = Utils.fluxDataPath;
        static string resources = Utils.resources;
        static string tempPath = Utils.tempPath;

        /// <summary>
        /// The fixture derives from its containing class only to reach the static path fields
        /// above. Its setup and teardown hooks are empty, so any cleanup is done inside each test.
        /// </summary>
        [TestFixture (16, "Tests for ACB laser support", Module="Angle measurement")]
		class ACBLaser: AngleMeasurement
		{
			/// SETUP
			[TestInitialize]
			void Setup ()
			{
			}
			/// TEAR DOWN
			[TestCleanUp]
			void tearDown ()
			{
			}
			/// PRESETUP
			[FixtureInitialize]
			void PreSetup ()
			{
                // Flux is opened before its data is reset, and this runs once for the whole
                // fixture, not per test. Tests therefore depend on earlier tests putting machine
                // files back.
                Utils.OpenFlux(false);
                Utils.ResetFluxData(true);
			}

			/// <summary>
			/// 1. launch flux using machine name with ACB laser enabled 
			/// 2. perform bend guard 
			/// 3. verify that energy chain and ACB laser sensors are displayed
			/// </summary>
			[Test(140, "ACB laser energy chain should be displayed along with sensor disks", Type = TestType.HalfGulp)]
			public void Test_C123261 ()
			{
                Thread.Sleep(1000);
                // The options text is INI content with CRLF line breaks. The same block recurs
                // across tests, with only the ACBClassic, ACBWireless, BendGuard, BendAid and
                // ACBLaser flags changing; here the laser is enabled.
                string options = "[Data]\r\nVersion = 2\r\nName = 5130 6A B23\r\nBendGuard = 1\r\nBendAidLeft = 1\r\nBendAidRight = 1\r\nACBClassic = 1\r\nACBWireless = 1\r\nFastPressSpeed = 0\r\nIAxis = 2\r\nACBLaser = 1";
                Utils.ConfigureMachine("120057", "", options);
                Utils.PerformBendTech(Utils.tData + "00.01.dxf", "120057");
                // The scene is rendered before the machine files are removed, so the image shows
                // the laser-enabled configuration.
                Utils.RenderSceneToFile(tempPath + "test.png");
                // Deleting options.ini and reloading the machine puts machine 120057 back before
                // the assertion runs. A failed bitmap comparison therefore still leaves the
                // machine restored for later tests, since there is no finally block.
                File.Delete(fluxDataPath + "machine/120057/options.ini");
                // The script sets result so that RunScriptWithOutput has a value to return once
                // the reload has run.
                Utils.RunScriptWithOutput("Flux.Machine.Reload (120057); var result = \"done\";",5000);
                // The reference images for several tests sit in the Test_C123262 folder. This call
                // passes no third argument, unlike the calls that pass 98.
                Assert.AreBitmapsEqual(Utils.tData + "Test_C123262/chainWithSensor.png", tempPath + "test.png");
			}

            /// <summary>
			/// 1. launch flux using machine name with ACB laser enabled 
			/// 2. toggle stroke direction several times 
			/// 3. verify that ACB lase sensor moves with the sensors and are positioned correctly
			/// </summary>
			[Test(141, "ACB laser energy chain should move with the sensors", Type = TestType.HalfGulp)]
			public void Test_C123263 ()
			{
                string options = "[Data]\r\nVersion = 2\r\nName = 5130 6A B23\r\nBendGuard = 1\r\nBendAidLeft = 1\r\nBendAidRight = 1\r\nACBClassic = 1\r\nACBWireless = 1\r\nFastPressSpeed = 0\r\nIAxis = 2\r\nACBLaser = 1";
                // The options are written straight into the machine folder as well as passed to
                // ConfigureMachine, so options.ini exists on disk before bend technology runs.
                File.WriteAllText(fluxDataPath + "machine/120057/options.ini", options);
                Utils.ConfigureMachine("120057", options, "");
                Utils.PerformBendTech(Utils.tData + "00.01.dxf", "120057");
                Utils.ZoomExtents();
                // Every other element is set to wireframe or turned off, and only the laser is
                // drawn solid, so the rendered image is dominated by the laser sensor's position.
                Utils.RunScript("Flux.PartEditor.Current.Part.BendTech.Settings.View.ShowBendAid = Flux.EShading.Off;\r\n" +
                                "Flux.PartEditor.Current.Part.BendTech.Settings.View.ShowBPunch = Flux.EShading.Wireframe; \r\n" +
                                "Flux.PartEditor.Current.Part.BendTech.Settings.View.ShowBWorkpiece = Flux.EShading.Wireframe;\r\n" +
                                "Flux.PartEditor.Current.Part.BendTech.Settings.View.ShowBendBG = Flux.EShading.Wireframe;\r\n" +
                                "Flux.PartEditor.Current.Part.BendTech.Settings.View.ShowBACBLaser = Flux.EShading.Solid");
                // The render is taken only after both key presses, so the reference image matches
                // the state reached after two steps.
                Utils.Type(Utils.KeyShort.PAGEDOWN);
                Utils.Type(Utils.KeyShort.PAGEDOWN);
                Utils.RenderSceneToFile(tempPath + "test.png");
                File.Delete (fluxDataPath + "machine/120057/options.ini"); 
                // Both machine files are removed before the reload, so neither the options nor any
                // settings left in the machine folder carry over into later tests.
                File.Delete(fluxDataPath + "machine/120057/settings.curl");
                Utils.RunScriptWithOutput("Flux.Machine.Reload (120057); var result = \"done\";",5000);
				Assert.AreBitmapsEqual(Utils.tData + "Test_C123262/chainMovesWithSensor.png", tempPath + "test.png", 98);
			}

			/// <summary>
			/// Skip=true keeps this test from running. Its steps enable the laser in
			/// experimental.ini and then untick it again through the Experimental dialog.
			/// </summary>
			[Test(142, "ACB laser sensors and energy chain should not be displayed when ACB laser is disabled in experimental settings", Skip=true, Type = TestType.HalfGulp)]
			public void Test_C187403 ()
			{
                File.WriteAllText(fluxDataPath + "system/experimental.ini", "[Settings]\nACBLaser = 1");
                string options = "[Data]\r\nVersion = 2\r\nName = 5130 6A B23\r\nBendGuard = 1\r\nBendAidLeft = 1\r\nBendAidRight = 1\r\nACBClassic = 1\r\nACBWireless = 1\r\nFastPressSpeed = 0\r\nIAxis = 2\r\nACBLaser = 1";
                Utils.ConfigureMachine("120057", "", options);
                // Flux is reopened only after experimental.ini and the machine options are in
                // place, so the new session starts from those files.
                Utils.OpenFlux(true, "");
                AutomationElement flux = Utils.PerformBendTech(Utils.tData + "00.01.dxf", "120057");
                flux.FindFirstDescendant(cf => cf.ByAutomationId("menuHelp")).Click();
                flux.FindFirstDescendant(cf => cf.ByAutomationId("menuExperimental")).Click();
                Thread.Sleep(200);
                // The Experimental panel is looked up as a child of the main window's first child;
                // the checkbox and OK button below are found the same way.
                Assert.IsNotNull (flux.FindFirstChild().FindFirstChild(cf=>cf.ByName("Experimental")), "Experimental settings panel not opened.");
                flux.FindFirstChild().FindFirstChild(cf => cf.ByName ("Support for ACB Laser")).AsCheckBox ().IsToggled = false;
                flux.FindFirstChild().FindFirstChild(cf => cf.ByName("OK")).Click();
                Thread.Sleep(200);
				// Bend technology runs a second time after OK, so the rendered scene reflects the
				// unticked setting rather than the first run.
				Utils.PerformBendTech(Utils.tData + "00.01.dxf", "120057");
                Utils.RenderSceneToFile(tempPath + "test.png");
                File.Delete(fluxDataPath + "machine/120057/options.ini"); 
                Utils.RunScriptWithOutput("Flux.Machine.Reload (120057); var result = \"done\";",5000);
                // This test uses the same chain.png reference as Test_C123262, so disabling the
                // laser in experimental settings must look identical to ACBLaser = 0 in the
                // machine options.
                Assert.AreBitmapsEqual(Utils.tData + "Test_C123262/chain.png", tempPath + "test.png");
            }

            [Test(143, "ACB laser sensors and energy chain should not be displayed when ACB laser is disabled in machine config", Type = TestType.HalfGulp)]
			public void Test_C123262 ()
			{
                // This is the only options block in the file with ACBLaser = 0; every other flag
                // is the same as in the laser-enabled tests.
                string options = "[Data]\r\nVersion = 2\r\nName = 5130 6A B23\r\nBendGuard = 1\r\nBendAidLeft = 1\r\nBendAidRight = 1\r\nACBClassic = 1\r\nACBWireless = 1\r\nFastPressSpeed = 0\r\nIAxis = 2\r\nACBLaser = 0";
                Utils.ConfigureMachine("120057", "", options);
                Utils.PerformBendTech(Utils.tData + "00.01.dxf", "120057");
                Utils.RenderSceneToFile(tempPath + "test.png");
                File.Delete(fluxDataPath + "machine/120057/options.ini");
                Utils.RunScriptWithOutput("Flux.Machine.Reload (120057); var result = \"done\";",5000);
                Assert.AreBitmapsEqual(Utils.tData + "Test_C123262/chain.png", tempPath + "test.png", 98);
			}

            [Test(144, "ACB laser sensors and energy chain should be displayed when ACB laser is enabled in machine config and disabled in machine defaults", Type = TestType.HalfGulp)]
			public void Test_C187411 ()
			{
                // The settings list only Wireless and Classic under ACBSystems, while the options
                // below set ACBLaser = 1. The expected image still shows the sensor, so the
                // machine options decide.
                string config = "(FluxSettings){Bend:{ACBSystems:[ Wireless Classic ] ACBErrorTolerance:0.5 HemPrebendAngle:30 }}";
                string options = "[Data]\r\nVersion = 2\r\nName = 5130 6A B23\r\nBendGuard = 1\r\nBendAidLeft = 1\r\nBendAidRight = 1\r\nACBClassic = 1\r\nACBWireless = 1\r\nFastPressSpeed = 0\r\nIAxis = 2\r\nACBLaser = 1";
                // Here the FluxSettings string is the second argument and the options text is the
                // third.
                Utils.ConfigureMachine ("120057", config, options);
                Utils.PerformBendTech(Utils.tData + "00.01.dxf", "120057");
                Utils.RenderSceneToFile(tempPath + "test.png");
                File.Delete(fluxDataPath + "machine/120057/options.ini");
                File.Delete(fluxDataPath + "machine/120057/settings.curl");
                Utils.RunScriptWithOutput("Flux.Machine.Reload (120057); var result = \"done\";",5000);
                Assert.AreBitmapsEqual(Utils.tData + "Test_C123262/chainWithSensor.png", tempPath + "test.png");
			}

            [Test(222, "ACB glob should NOT be opened when ACB segment is selected", Type = TestType.FullGulp)]
			public void Test_C149275 ()
			{
                string config = "(FluxSettings){Bend:{ACBSystems:[ Wireless Classic ] ACBErrorTolerance:0.5 HemPrebendAngle:30 }}";
                Utils.ConfigureMachine ("120057", config);
                Utils.PerformBendTech(Utils.tData + "00.01.dxf", "120057");
                // The camera is fixed to the front view at -60 and 45 so that the model point
                // clicked next lands on a predictable pixel.
                Utils.ChangeSceneView (Utils.View.Front, -60, 45);
                // MeasurePtToPixel turns model coordinates into screen pixels for the current
                // camera, so this click depends on the view set just before it.
                Utils.MouseClick(Utils.MeasurePtToPixel (new Utils.Measure (0, -30, 290)));
                AutomationElement glob = Utils.WaitForGlob (Utils.MainWin, 5);
                AutomationElement acbBend = glob.FindFirstChild (cf => cf.ByName ("ACB: Bend 1"));
                AutomationElement acbSegment = glob.FindFirstChild (cf => cf.ByName ("OW202/S"));
                // The glob must list the segment (OW202/S) but not the bend-level "ACB: Bend 1"
                // entry.
                Assert.AreEqual (acbBend, null);
                Assert.IsNotNull (acbSegment, "");
			}

			[Test(226, "Verify ACB sensors can be repositioned by drag-drop when ACB mode is set to 'None'", Type = TestType.Gulp)]
			public void Test_C149373 ()
			{
                // id_ holds the path of the part geometry file that bend technology is run on.
                string id_ = Utils.tData + "bendtooling/C25865.geo";
				// Bend guard, bend aids and the classic and wireless ACBs are all switched off, so
				// the laser is the only ACB on machine 220047.
				string options = "[Data]\r\nVersion = 2\r\nName = 5130 6A B23\r\nBendGuard = 0\r\nBendAidLeft = 0\r\nBendAidRight = 0\r\nACBClassic = 0\r\nACBWireless = 0\r\nFastPressSpeed = 0\r\nIAxis = 2\r\nACBLaser = 1";
                Utils.ConfigureMachine("220047", "", options);
				Utils.PerformBendTech (id_, "220047");
                var MainWin = Utils.MainWin;
                Utils.ChangeSceneView (Utils.View.Front, -60, 45);
                AutomationElement flux = Utils.MainWin;
                // The LuxPanel's clickable point serves as the centre for ZoomScene.
                AutomationElement panel = flux.FindFirstChild (cf => cf.ByClassName ("LuxPanel"));
                Point p = panel.GetClickablePoint();
                Utils.ZoomScene ((int)p.X, (int)p.Y, 0, 0.5);

                // The start point is a model-space position converted to pixels after the zoom. If
                // the view or zoom above changes, this point no longer hits the sensor.
                Point start = Utils.MeasurePtToPixel (new Utils.Measure (-1832, -238, -63.2));
				// The sensor is clicked and hovered before the drag. The drag then moves it 200
				// pixels to the right on the same row.
				Utils.MouseClick (start);
                Utils.MouseMove(start);
                Point end = new Point (start.X + 200, start.Y);
				Utils.DragAndDrop (start, end);
                AutomationElement glob = Utils.WaitForGlob (flux, 5);
                Assert.IsNotNull (glob.FindFirstChild (cf => cf.ByName ("ACB: Bend 1")), "");
				// The first edit box in the glob is parsed as an integer. int.Parse throws a
				// FormatException on non-numeric text, which fails the test before the assertion
				// runs.
				int result = int.Parse (glob.FindFirstChild (a=>a.ByControlType(ControlType.Edit)).AsTextBox ().Text);
				Assert.True (result > 0, "int.Parse (glob.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Edit)).AsTextBox ().Text) > 0");
			}

            [Test(227, "ACB laser sensor should NOT move in regrip op", Type = TestType.Sip)]
			public void Test_C144827 ()
			{
                // The laser is enabled in experimental.ini before the diagnostic file is opened,
                // so the file loads with laser support on.
                File.WriteAllText(fluxDataPath + "system/experimental.ini", "[Settings]\nACBLaser = 1");
                Utils.OpenFile(Utils.tData + "bendtooling/C27783.fxdiag", false);
                // Selecting the first regrip through a script shows that operation without
                // clicking in the scene.
                Utils.RunScript("Flux.Hub.SetSelection(Flux.PartEditor.Current.Part.BendTech.Cell.Regrips[0], Flux.EModifiers.None)");
                Utils.RenderSceneToFile(null);
                // The reference path uses "bendTooling" with a capital T, while other paths in
                // this file use "bendtooling".
                Assert.AreBitmapsEqual(Utils.tData + "bendTooling/C27783.png", tempPath + "test.png", 96);
			}

            [Test(236, "ACB laser should NOT be used when ACB laser trace length is too small", Type = TestType.Gulp)]
			public void Test_C122277 ()
			{
                string options = "[Data]\r\nVersion = 2\r\nName = 5130 6A B23\r\nBendGuard = 1\r\nBendAidLeft = 1\r\nBendAidRight = 1\r\nACBClassic = 0\r\nACBWireless = 0\r\nFastPressSpeed = 0\r\nIAxis = 2\r\nACBLaser = 1";
				// The using block calls Dispose on the temporary machine when the block exits,
				// including when an assertion throws.
				using (var temp_ = new Utils.TmpMachine ("120067", "", options)) {
					AutomationElement flux = Utils.PerformBendTech (Utils.tData + "bendtooling/C122277.geo", "120067");
					AutomationElement navigator = Utils.ExpandBendNavigator ();
                    // The row of the "ACB" entry and the column of bend "1" together give the
                    // navigator cell for bend 1's ACB.
                    int y = navigator.FindFirstDescendant(cf => cf.ByName("ACB")).GetClickablePoint ().Y;
                    int x = navigator.FindFirstDescendant(cf => cf.ByName("1")).GetClickablePoint ().X;
					Utils.MouseClick (x, y);
					AutomationElement glob = Utils.WaitForGlob (flux, 5);
                    // The pointer is moved away from the cell, so the later move back onto it is a
                    // fresh hover that can raise the tooltip.
                    Utils.MouseMove(new Point (0, 0));
					// The first combo box in the glob is read as the ACB mode.
					ComboBox mode = glob.FindAllChildren(cf=>cf.ByControlType(ControlType.ComboBox)) [0].AsComboBox();
					// The bend starts in mode None. Switching to Identify is what makes the app
					// evaluate the laser trace.
					Assert.AreEqual (mode.SelectedItem.Name, "None");
					mode.Select ("Identify");
					mode.Collapse ();
					// The script reads back the state of the first bend operation, which must be
					// ACBLengthVeryLow here, the stronger of the two trace-length states checked
					// in this file.
					string state = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].State.ToString();",5000);
					Assert.AreEqual ("ACBLengthVeryLow", state);
					Utils.MouseMove (new Point (x, y));
					Assert.IsNotNull (Utils.FindTooltip ("Laser trace too small"), "Tooltip not displayed.");
				}
			}

            [Test(237, "Laser trace length is not optimal warning should be displayed when trace length is < 20mm", Type = TestType.Gulp)]
			public void Test_C122280 ()
			{
                string options = "[Data]\r\nVersion = 2\r\nName = 5130 6A B23\r\nBendGuard = 1\r\nBendAidLeft = 1\r\nBendAidRight = 1\r\nACBClassic = 0\r\nACBWireless = 0\r\nFastPressSpeed = 0\r\nIAxis = 2\r\nACBLaser = 1";
				using (var temp_ = new Utils.TmpMachine ("120067", "", options)) {
					AutomationElement doc = Utils.OpenFile (Utils.tData + "bendtooling/C122277.geo", false);
					// The part is edited in sketch mode. Setting the last edit box next to "dY" to
					// 13 and pressing Return changes the geometry before the part is folded and
					// bent.
					doc.FindFirstChild ("CmdBar").FindFirstChild (cf => cf.ByName ("sketch")).Click ();
					Utils.SelectBendline (1);
                    doc.FindFirstDescendant(cf => cf.ByName("dY")).Parent.FindAllChildren(cf => cf.ByControlType(ControlType.Edit)).Last().AsTextBox().Text = "13";
					Utils.Type (Utils.KeyShort.RETURN);
					// The second script uses part, which only the first script declares. The third
					// switches the view to BendCAM so that the navigator is available.
					var scripts = new List<string> ();
					scripts.Add ("var part = Flux.PartEditor.Current.Part; part.DoFoldTo3D();");
					scripts.Add ("part.DoSwitchToBending (Flux.EDoFlags.Default, Flux.BendMachine.Get(\"120067\"));");
					scripts.Add ("Flux.PartEditor.Current.Skin = Flux.EPartView.BendCAM;");
					Utils.RunScript (scripts);
                    AutomationElement navigator = Utils.ExpandBendNavigator();
                    int y = navigator.FindFirstDescendant(cf => cf.ByName("ACB")).GetClickablePoint().Y;
                    int x = navigator.FindFirstDescendant(cf => cf.ByName("1")).GetClickablePoint().X;
                    Utils.MouseClick(x, y);
					AutomationElement glob = Utils.WaitForGlob (doc, 5);
                    Utils.MouseMove(new Point (0, 0));
					ComboBox mode = glob.FindAllChildren (cf=>cf.ByControlType (ControlType.ComboBox))[0].AsComboBox ();
					// Unlike Test_C122277, the mode here is already Identify without being
					// changed, and the expected state is the milder ACBLengthLow.
					Assert.AreEqual (mode.SelectedItem.Name, "Identify");
					string state = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Part.BendTech.Ops[0].State.ToString();",5000);
					Assert.AreEqual ("ACBLengthLow", state);
					Utils.MouseMove (new Point (x, y));
					Assert.IsNotNull (Utils.FindTooltip ("Laser trace length not optimal"), "Tooltip not displayed.");
				}
			}

			[Test(2069, "Flux should NOT use an ACB disk for a bend whose angle is out of range of its measurement capacity", Type = TestType.Gulp)]
			public void Test_C144602 ()
			{
				AutomationElement doc = Utils.OpenFile (Utils.tData + "Test_C144602/Halterung_ElektroboxV2.fxdiag", false);
				// Recompute is clicked and then confirmed with mOK before the navigator is read.
				doc.FindFirstDescendant (cf => cf.ByName ("recompute")).Click ();
				doc.FindFirstDescendant (cf => cf.ByAutomationId ("mOK")).Click ();
                AutomationElement navigator = Utils.ExpandBendNavigator ();
                // Here the navigator cells are matched by text (ByText), while other tests match
                // them by name.
                int x = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ().X;
				int y = navigator.FindFirstDescendant (cf => cf.ByText ("ACB")).GetClickablePoint ().Y;
				Utils.MouseMove (new Point (x, y));
                AutomationElement tooltip = Utils.FindTooltip("Disk");
                // Dumping the tooltip's parent fills the file at tempPath + "temp.txt", which the
                // next assertion compares with the reference.
                Utils.DumpAutomationElement(tooltip.Parent);
                Assert.AreTextFilesEqual(Utils.tData + "Test_C144602/acbToolTip.txt", tempPath + "temp.txt");
				Utils.MouseClick (new Point (x, y));
				AutomationElement glob = Utils.WaitForGlob (doc, 5);
                // The second combo box (index 1) in the glob is the disk type.
                ComboBox diskType = glob.FindAllChildren (cf => cf.ByControlType (ControlType.ComboBox))[1].AsComboBox ();
				diskType.Select ("Show all...");
				// The combo box is looked up again after "Show all..." is chosen instead of
				// reusing the earlier element, before "R05/R10/WL" is selected.
				diskType = glob.FindAllChildren (cf => cf.ByControlType (ControlType.ComboBox))[1].AsComboBox ();
				diskType.Select ("R05/R10/WL");
				// Escape closes the glob. The cell coordinates are then read again, so the hover
				// targets the cell as it is laid out after the disk change.
				Utils.Type (Utils.KeyShort.ESCAPE);
				x = navigator.FindFirstDescendant (cf => cf.ByText ("1")).GetClickablePoint ().X;
				y = navigator.FindFirstDescendant (cf => cf.ByText ("ACB")).GetClickablePoint ().Y;
				Utils.MouseClick (new Point (0, 0));
				Utils.MouseMove (new Point (x, y));
				tooltip = Utils.FindTooltip ("Bend angle outside ACB sensor range");
                Utils.DumpAutomationElement(tooltip.Parent);
                Assert.AreTextFilesEqual(Utils.tData + "Test_C144602/acbToolTip1.txt", tempPath + "temp.txt");
			}

			[Test(2082, "ACB laser sensor - part collisions should be detected and reported", Type = TestType.Gulp)]
			public void Test_C122276 ()
			{
				// This shorter options block leaves out the bend aid, FastPressSpeed and IAxis
				// keys and keeps only the laser as an ACB.
				string options = "[Data]\r\nVersion = 2\r\nName = 5130 6A B23\r\nBendGuard = 1\r\nACBClassic = 0\r\nACBWireless = 0\r\nACBLaser = 1";
				using (var temp_ = new Utils.TmpMachine ("120057", "", options)) {
					AutomationElement doc = Utils.PerformBendTech (Utils.tData + "acbLaserColl_Bend2.geo", "120057");
                    AutomationElement navigator = Utils.ExpandBendNavigator();
                    // The collision is checked in bend 2's ACB cell, matching the part file name.
                    int x = navigator.FindFirstDescendant(cf => cf.ByName("2")).GetClickablePoint().X;
                    int y = navigator.FindFirstDescendant(cf => cf.ByName("ACB")).GetClickablePoint().Y;
					Utils.MouseClick (x, y);
					AutomationElement glob = Utils.WaitForGlob (doc, 5);
                    Utils.MouseMove(new Point (0, 0));
					ComboBox mode = glob.FindAllChildren(cf => cf.ByControlType (ControlType.ComboBox))[0].AsComboBox();
					Assert.AreEqual (mode.SelectedItem.Name, "None");
					mode.Select ("Identify");
					mode.Collapse ();
					Utils.MouseMove (x, y);
					Assert.IsNotNull (Utils.FindTooltip ("Part collides with ACB-Laser sensor"), "Tooltip not displayed.");
				}
			}

			[Test(2084, "Laser trace too small error should be displayed when laser trace is < 10 mm", Type = TestType.Gulp)]
			public void Test_C122279 ()
			{
				string options = "[Data]\r\nVersion = 2\r\nName = 5130 6A B23\r\nBendGuard = 1\r\nACBClassic = 0\r\nACBWireless = 0\r\nACBLaser = 1";
				using (var temp_ = new Utils.TmpMachine ("120057", "", options)) {
					AutomationElement doc = Utils.PerformBendTech (Utils.tData + "122279.geo", "120057");
					AutomationElement navigator = Utils.ExpandBendNavigator ();
					int x = navigator.FindFirstDescendant (cf => cf.ByName ("1")).GetClickablePoint ().X;
					int y = navigator.FindFirstDescendant (cf => cf.ByName ("ACB")).GetClickablePoint ().Y;
					Utils.MouseClick (x, y);
					AutomationElement glob = Utils.WaitForGlob (doc, 5);
					Utils.MouseMove (new Point (0, 0));
					ComboBox mode = glob.FindAllChildren(cf=>cf.ByControlType (ControlType.ComboBox))[0].AsComboBox();
					Assert.AreEqual (mode.SelectedItem.Name, "None");
					mode.Select ("Identify");
					mode.Collapse ();
					Utils.MouseMove (x, y);
					Assert.IsNotNull (Utils.FindTooltip ("Laser trace too small"), "Tooltip not displayed.");
				}
			}

            [Test(2089, "Flux should detect and report part ACB collisions", Type = TestType.Gulp)]
			public void Test_C84504 ()
			{
				AutomationElement doc = Utils.PerformBendTech (Utils.tData + "03.07.fxprf", "120057");
				AutomationElement navigator = Utils.ExpandBendNavigator ();
				// The first mount of the first operation is selected through a script, and that
				// selection opens the glob awaited below.
				Utils.RunScript ("Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[0], Flux.EModifiers.None);");
				AutomationElement glob = Utils.WaitForGlob (doc, 5);
				// The second combo box (index 1) is the mount type. Changing it to L08/L14/ZM sets
				// up the collisions checked on bends 5 and 6.
				ComboBox mountType = glob.FindAllChildren(cf=>cf.ByControlType (ControlType.ComboBox))[1].AsComboBox();
				mountType.Select ("L08/L14/ZM");
				Utils.Type (Utils.KeyShort.ESCAPE);
				// Bends 5 and 6 share the ACB row, so one y value serves both tooltip checks.
				int x = navigator.FindFirstDescendant (cf => cf.ByText ("5")).GetClickablePoint ().X;
				int y = navigator.FindFirstDescendant (cf => cf.ByText ("ACB")).GetClickablePoint ().Y;
				int x1 = navigator.FindFirstDescendant (cf => cf.ByText ("6")).GetClickablePoint ().X;
				Utils.MouseMove (new Point (x, y));
				Assert.IsNotNull (Utils.FindTooltip ("Part collides with ACB sensor"), "Tooltip not displayed.");
				Utils.MouseMove (new Point (x1, y));
				Assert.IsNotNull (Utils.FindTooltip ("Part collides with ACB sensor"), "Tooltip not displayed.");
			}

			[Test(2132, "Option to disable ACB Smart quality check", Type = TestType.Gulp)]
			public void Test_C201267 ()
			{
				AutomationElement flux = Utils.PerformBendTech (Utils.tData + "00.01.dxf", "121100");
				AutomationElement navigator = Utils.ExpandBendNavigator ();
				int x = navigator.FindFirstDescendant (cf => cf.ByName ("1")).GetClickablePoint ().X;
				int y = navigator.FindFirstDescendant (cf => cf.ByName ("ACB")).GetClickablePoint ().Y;
				Utils.MouseClick (x, y);
				AutomationElement bend = Utils.WaitForGlob (flux, 5);
				ComboBox mode = bend.FindAllChildren (cf=>cf.ByControlType (ControlType.ComboBox))[0].AsComboBox ();
				// On machine 121100 the default mode is expected to be Identify before ACB Smart
				// is selected.
				Assert.AreEqual (mode.SelectedItem.Name, "Identify");
				mode.Select ("ACB Smart");
				// "ACB Quality" is clicked only when no Warning is present, so the first dump
				// starts from the warning state whatever the initial toggle. The click after that
				// dump switches the state for the second comparison.
				if (bend.FindFirstDescendant (cf => cf.ByName ("Warning")) == null)
					bend.FindFirstChild (cf => cf.ByName ("ACB Quality")).Click ();
                Utils.DumpAutomationElement(bend);
                Assert.AreTextFilesEqual(Utils.tData + "acb.txt", tempPath + "temp.txt");
				bend.FindFirstChild (cf => cf.ByName ("ACB Quality")).Click ();
                Utils.DumpAutomationElement(bend);
                Assert.AreTextFilesEqual(Utils.tData + "acb1.txt", tempPath + "temp.txt");
			}

			// C214119: ACB laser cover to B23 and B28 machine have been added
			[Test(2150, "ACB laser cover to B23 and B28 machine have been added", Type = TestType.Gulp)]
			public void Test_C214119 ()
			{
                // The finally block resets Flux data even when an assertion fails, undoing the
                // machine installed through the manager dialog.
                try
                {
                    Utils.OpenFlux(false);
                    AutomationElement managerDlg = Utils.OpenFluxDlg(Utils.FluxDBDlg.Machines);
                    // Typing the machine id into the search box filters the available list before
                    // the item is looked up by its display name.
                    managerDlg.FindFirstChild(cf => cf.ByClassName("FXSearchBox")).FindFirstChild(cf => cf.ByControlType(ControlType.Edit)).AsTextBox().Text = "120077";
                    AutomationElement availableItem = managerDlg.FindFirstChild("cAvailable").FindFirstDescendant(cf => cf.ByName("TruBend 5170 (6-axes) B23"));
                    availableItem.Click();
                    AutomationElement installBTn = managerDlg.FindFirstChild("cInstall");
                    // The install button is checked only after an available item has been
                    // selected.
                    Assert.True(installBTn.IsEnabled, "installBtn.IsEnabled");
                    installBTn.Click();
                    // The "ACB-Laser" checkbox must exist after installing. Clicking it must then
                    // show the "ACB-Laser rail cover" option.
                    AutomationElement acbLaserCB = managerDlg.FindFirstChild(cf => cf.ByName("ACB-Laser"));
                    Assert.IsNotNull(acbLaserCB, "Acb-Laser checkbox not displayed");
                    acbLaserCB.Click();
                    Assert.IsNotNull(managerDlg.FindFirstChild(cf => cf.ByName("ACB-Laser rail cover")), "ACB-Laser rail cover checkbox not displayed");
                }
                finally
                {
                    Utils.ResetFluxData(false);
                }
			}

			[Test(5024, "Flux should use three ACBs when bend length is greater than 'Min. bend length to use 3 angle measures'", Type = TestType.Gulp)]
			public void Test_C84325()
			{
                try
                {
                    // ACB2SensorLength is 1000 here. The fourth edit box (index 3) in the bend 1
                    // glob must read 2, and the one in the bend 2 glob must read 3.
                    string settings = "(FluxSettings) { Bend:{ ACBSystems:[ Laser Wireless Classic ] UseACBSpeedAsDefault:True  ACB2SensorLength:1000 } }";
                    AutomationElement flux = Utils.PerformBendTech(Utils.tData + "C84325.dxf", "120057", settings);
                    AutomationElement navigator = Utils.ExpandBendNavigator();
                    int x = navigator.FindFirstDescendant(cf => cf.ByName("1")).GetClickablePoint().X;
                    int y = navigator.FindFirstDescendant(cf => cf.ByName("Punch")).GetClickablePoint().Y;
                    Utils.MouseClick(new Point(x, y));
                    AutomationElement glob = Utils.WaitForGlob(flux, 5);
                    TextBox value = glob.FindAllChildren(cf => cf.ByControlType(ControlType.Edit))[3].AsTextBox();
                    Assert.AreEqual(value.Text, "2");
                    x = navigator.FindFirstDescendant(cf => cf.ByName("2")).GetClickablePoint().X;
                    y = navigator.FindFirstDescendant(cf => cf.ByName("Punch")).GetClickablePoint().Y;
                    Utils.MouseClick(new Point(x, y));
                    glob = Utils.WaitForGlob(flux, 5);
                    value = glob.FindAllChildren(cf => cf.ByControlType(ControlType.Edit))[3].AsTextBox();
                    Assert.AreEqual(value.Text, "3");
                }
                finally
                {
                    // Removing settings.curl and reloading machine 120057 undoes the settings
                    // passed to PerformBendTech, whether the test passed or failed.
                    File.Delete(fluxDataPath + "machine/120057/settings.curl");
                    Utils.RunScript("Flux.Machine.Reload (120057);");
                }
			}

			// C84324: Flux should use two ACBs when bend length is greater than Min. bend length to use 2 angle measures
			[Test(4530, "Flux should use two ACBs when bend length is greater than 'Min. bend length to use 2 angle measures", Type = TestType.Gulp)]
			public void Test_C84324()
			{
                try
                {
                    // Flux is opened only so the settings can be set and is then closed. Bend
                    // technology runs afterwards with ACB2SensorLength set to 500.
                    Utils.OpenFlux(false);
                    Utils.SetFluxSettings("(FluxSettings){  Bend:{ ACBSystems:[ Laser Wireless Classic ] ACB2SensorLength:500 } Env:{ Language:EN  Unit:MM }}");
                    Utils.CloseFlux();
                    Utils.PerformBendTech(Utils.tData + "00.20.dxf", "120057");
                    // The bend technology dump is written to tempPath + "temp.txt", which the next
                    // assertion compares with the expected text.
                    Utils.DumpBendTech("");
                    Assert.AreTextFilesEqual(Utils.tData + "Test_C84324/test.txt", tempPath + "temp.txt");
                }
                finally
                {
                    Utils.ResetFluxData(false);
                }
			} 

			// C200277: Flux should show warning message if ACB laser is positioned below the I-axis
			[Test(4531, "C36213:Flux should show warning message if ACB laser is positioned below the I-axis", Type = TestType.Gulp)]
			public void Test_C200277()
			{
				string options = "[Data]\r\nVersion = 2\r\nName = 5130 6A B23\r\nBendGuard = 1\r\nACBClassic = 0\r\nACBWireless = 0\r\nACBLaser = 1";
				using (var temp_ = new Utils.TmpMachine ("120057", "", options)) {
					AutomationElement doc = Utils.OpenFile (Utils.tData + "ACBlaser.fx", false);
					AutomationElement navigator = Utils.ExpandBendNavigator ();
					int x = navigator.FindFirstDescendant (cf => cf.ByName ("1")).GetClickablePoint ().X;
					int y = navigator.FindFirstDescendant (cf => cf.ByName ("ACB")).GetClickablePoint ().Y;
					Utils.MouseClick (new Point (x, y));
					AutomationElement glob = Utils.WaitForGlob (doc, 5);
					Utils.MouseMove (new Point (0, 0));
					// Setting ACBPositionX to 153 and pressing Return moves the laser. The tooltip
					// then expected is the shadowed-at-measurement warning for that position.
					glob.FindFirstChild (cf => cf.ByAutomationId ("ACBPositionX")).AsTextBox ().Text = "153";
					Utils.Type (Utils.KeyShort.RETURN);
					Utils.MouseMove (new Point (x, y));
					Assert.IsNotNull (Utils.FindTooltip ("ACB laser shadowed at measurement 1, 1"), "Tooltip not displayed");
				}
			}
		}
	}
}
