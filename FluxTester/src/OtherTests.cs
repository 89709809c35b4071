/*
 * Drives the application's desktop UI through FlaUI's UIA3 automation to check keyboard shortcuts
 * and assorted window behaviour, in two test fixtures nested inside OtherTests. Each test opens
 * parts through the shared Utils helpers and sends keystrokes or mouse clicks. It then finds
 * automation elements by name, class name, control type or automation id and asserts on their
 * presence, names, slider values, tab counts or screen captures compared with reference bitmaps.
 * Several tests also run scripts inside the application through Utils.RunScriptWithOutput to read
 * the current editor skin. Timing rests on fixed Thread.Sleep pauses, FlaUI Retry.Find polling and
 * hand-written retry loops, so lookups happen only after the UI has had time to react.
 */
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Definitions;
using FlaUI.Core.Input;
using FlaUI.Core.Tools;
using FlaUI.Core.WindowsAPI;
using FlaUI.UIA3;
using Flit;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;

namespace FluxTester
{
		/// <summary>
		/// Holds no members of its own apart from the two nested fixture classes KeyBoardShortcuts
		/// and MiscTests.
		/// </summary>
		public class OtherTests
		{
		

		/// <summary>
		/// Most tests here open tData + "00.01.dxf" or "03.01.dxf", often through
		/// Utils.PerformFoldTech or Utils.PerformBendTech with a code string. They press one
		/// shortcut and check the resulting element or the skin name reported by a script.
		/// </summary>
		[TestFixture (1, "Test Keyboard shortcuts", Module = "Other Tests")]
		public class KeyBoardShortcuts
		{
				/// <summary>
				/// These static copies are taken once, when the class is initialized, so later
				/// changes to the Utils fields are not seen through them.
				/// </summary>
				static string resources = Utils.resources;
				static string tempPath = Utils.tempPath;
				static string tData = Utils.tData;
				static string fluxPath = Utils.fluxPath;
				static string fluxDataPath = Utils.fluxDataPath;


				[TestInitialize]
				public void Setup ()
				{

				}

				[FixtureInitialize]
				public static void PreSetup ()
				{
						// Called from the static FixtureInitialize hook, not from the per-test
						// Setup.
						Utils.ResetFluxData ();
				}

				[TestCleanUp]
				public void TearDown ()
				{

				}

				//Test Pass
				[Test (438, "Open file dialog should be opened on pressing 'o'", Type = TestType.Automated)]
				public void Test_C77258 ()
				{
						// The automation object is disposed when this block ends, after the dialog
						// has been cancelled.
						using (var automation = new UIA3Automation ()) {
								Utils.OpenFlux ();

								//Getting the window
								var window = Utils.MainWin;

								// The shortcut is sent as a string here, while other tests pass a
								// char or a VirtualKeyShort.
								Utils.Type ("o");
								// Polls every 0.5 s for up to 5 s, so the dialog search makes
								// about ten attempts before Retry.Find gives up.
								var retrySettings = new RetrySettings ();
								retrySettings.Timeout = TimeSpan.FromSeconds (5);
								retrySettings.Interval = TimeSpan.FromSeconds (0.5);
								//Getting Open File dialog
								var dialog = Retry.Find (() => window.FindFirstChild (a => a.ByName ("Open")), retrySettings);
								// The text box is looked up before the dialog is cancelled,
								// because it cannot be found once the dialog closes. The assertion
								// after the Cancel click therefore checks the reference captured
								// here, and the dialog is already closed if that assertion fails.
								var fileNameTxtBox = dialog.FindFirstDescendant (a => a.ByName ("File name:").And (a.ByClassName ("Edit")));

								//Close Dialog
								dialog.FindFirstChild (a => a.ByName ("Cancel").And (a.ByControlType (ControlType.Button))).Click (false);

								//Assertion
								Assert.IsNotNull (fileNameTxtBox);
						}
				}

				//Test Pass
				[Test (439, "Workflow panel should opens when 'w' is pressed", Type = TestType.Manual)]
				public void Test_C77259 ()
				{
						// Utils.OpenFile returns the main window, which is the root for every
						// lookup below.
						var window = Utils.OpenFile (tData + "00.01.dxf");
						//Open Workflow panel
						Utils.Type ("w");
						// There is no retry here, so the panel has only this 300 ms pause to
						// appear before the first child of the window is read as the workflow
						// panel.
						Thread.Sleep (300);

						//Getting Workflow panel
						var workflow = window.FindFirstChild ();
						// The panel is identified only by holding a child named "Workflow". Any
						// other first child of the window fails this assertion.
						Assert.IsNotNull (workflow.FindFirstChild (a => a.ByName ("Workflow")));

						//Index of parts
						Assert.IsNotNull (workflow.FindFirstChild (a => a.ByName ("repeat")));

						//Closing panel
						workflow.FindFirstChild ("cCloseBtn").Click (false);
				}

				//Test Pass
				[Test (440, "Sketch mode should be switched ON when 's' is pressed", Type = TestType.SemiAutomated)]
				public void Test_C77260 ()
				{
						var window = Utils.OpenFile (tData + "00.01.dxf");
						//Switching ON sketch mode
						Utils.Type ("s");

						// The widget is matched by its full prompt text, so any change to that
						// wording breaks both lookups in this test.
						var widget = Utils.FindElement (() => window.FindFirstDescendant (a => a.ByName ("Pick: Shift=Select More, Shift+Ctrl=Select with holes/bend-lines")));
						Assert.IsNotNull (widget, "2d Widgets not displayed");

						//Test for OFF also
						Utils.Type ("s");
						// Uses explicit arguments and a final false, unlike the call above, and
						// then expects null. A second 's' must therefore remove the sketch widget.
						widget = Utils.FindElement (() => window.FindFirstDescendant (a => a.ByName ("Pick: Shift=Select More, Shift+Ctrl=Select with holes/bend-lines")), 0.2, 5, false);
						Assert.AreEqual (widget, null);
				}

				//Test Pass
				[Test (441, "Flux should switch to Circle widget when 'c' is pressed", Type = TestType.SemiAutomated)]
				public void Test_C77262 ()
				{
						//Getting inspector window
						var window = Utils.OpenFile (tData + "00.01.dxf");
						//Getting the command panel
						Utils.Type ("s");
						// The 400 ms pause after 's' gives the sketch mode time to build the
						// command panel. The later key presses are followed by no pause at all.
						Thread.Sleep (400);
						// The command panel is taken as the last child of the window's first
						// child, and its Name carries the active widget's prompt.
						var panel = window.FindFirstChild ().FindAllChildren ().Last ();

						//Default widget
						Assert.AreEqual (panel.Name, "Pick: Shift=Select More, Shift+Ctrl=Select with holes/bend-lines");
						//Circle widget
						Utils.Type ('c');
						// After 'c', the last child's name must be the circle prompt.
						panel = window.FindFirstChild ().FindAllChildren ().Last ();
						Assert.AreEqual (panel.Name, "Circle: Pick center point [Ctrl=Repeat]");

						//New Circle widget
						Utils.Type ('c');
						// A second 'c' while the circle widget is active must switch to the
						// two-point circle widget, not back to the first circle widget.
						panel = window.FindFirstChild ().FindAllChildren ().Last ();
						Assert.AreEqual (panel.Name, "2-Point Circle: Enter radius (0=diametric circle), and pick a point on Circle [Ctrl=Repeat]");

						//Rectangle widget
						Utils.Type ('r');
						panel = window.FindFirstChild ().FindAllChildren ().Last ();
						Assert.AreEqual (panel.Name, "Rectangle: Pick first corner of rectangle [Ctrl=Repeat]");

						//Default widget
						Utils.Type ('q');
						// 'q' must return from the rectangle widget to the default pick widget.
						panel = window.FindFirstChild ().FindAllChildren ().Last ();
						Assert.AreEqual (panel.Name, "Pick: Shift=Select More, Shift+Ctrl=Select with holes/bend-lines");
				}

				//Test Pass
				[Test (5, "Toggle Full screen mode by pressing F11", Type = TestType.SemiAutomated)]
				public void Test_C77264 ()
				{
						// Closing all parts first makes the freshly opened part the only one.
						Utils.CloseAllParts ();
						//Getting inspector window
						var window = Utils.OpenFile (tData + "00.01.dxf").AsWindow ();
						// The window's parent stands for the desktop when their heights are
						// compared.
						var desktop = window.Parent;
						// Records whether the window currently fills the desktop height. For
						// example, a desktop and window both 1080 high give true, and one F11
						// press must then make the heights differ.
						var maxed = desktop.ActualHeight == window.ActualHeight;
						// Focus is given to the window so the F11 key below goes to the
						// application.
						window.Focus ();
						//Toggling
						Utils.Type (VirtualKeyShort.F11);
						//Assertion
						Assert.True (maxed != (desktop.ActualHeight == window.ActualHeight), "maxed != (desktop.ActualHeight == window.ActualHeight)");
						//Reseting
						Utils.Type (VirtualKeyShort.F11);
				}

				//Test Pass
				[Test (6, "Switch between views by pressing F6", Type = TestType.SemiAutomated)]
				public void Test_C77265 ()
				{
						//Getting inspector window
						var window = Utils.PerformFoldTech (tData + "00.01.dxf", "112003");
						//Assigning Bend Tech
						Utils.Type ('b');
						// The long pauses let the bend tech and the 3D view finish before F6 is
						// pressed.
						Thread.Sleep (2000);

						//Default view
						Utils.Type ('3');
						Thread.Sleep (2000);

						//Bend-Tech view
						Utils.Type (VirtualKeyShort.F6);
						// The script assigns a variable named result, and its value comes back as
						// a string for comparison with the expected skin name.
						var skin = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Skin.ToString();");
						var sketch = window.FindFirstChild (a => a.ByClassName ("ScrollViewer")).FindFirstChild ().BoundingRectangle;
						// Each F6 press is checked twice: once through a marker element in the UI
						// and once through the skin name. The expected cycle runs Drawing, then
						// FoldCAM, then BendCAM.
						Assert.IsNotNull (window.FindFirstDescendant (a => a.ByName ("sketch")), "");
						Assert.AreEqual (skin, "Drawing");

						//Fold-Tech view
						Utils.Type (VirtualKeyShort.F6);
						skin = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Skin.ToString();");
						Assert.IsNotNull (window.FindFirstDescendant (a => a.ByName ("inventory")), "");
						Assert.AreEqual (skin, "FoldCAM");

						//Back to Bend-Tech view
						Utils.Type (VirtualKeyShort.F6);
						skin = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Skin.ToString();");
						Assert.IsNotNull (window.FindFirstDescendant (a => a.ByName ("recompute")), "");
						Assert.AreEqual (skin, "BendCAM");
				}

				//Test Pass
				[Test (7, "Switch to 2d mode by pressing 2", Type = TestType.Manual)]
				public void Test_C77266 ()
				{
						// The expected outcome after '2' is an element named "sketch", polled
						// through Utils.FindElement.
						var window = Utils.PerformFoldTech (tData + "00.01.dxf", "112003");
						Utils.Type ('2');
						Assert.IsNotNull (Utils.FindElement (() => window.FindFirstDescendant (a => a.ByName ("sketch")), 0.2, 5), ""); //Validation with  2D toolbox
				}

				//Test Pass
				[Test (8, "Switch to 3d mode by pressing 3", Type = TestType.Manual)]
				public void Test_C77267 ()
				{
						Utils.PerformFoldTech (tData + "00.01.dxf", "112003");
						Utils.Type ('3');
						// An interpolated string turns the skin into text, and "Model" is expected
						// after pressing '3'.
						string mode = Utils.RunScriptWithOutput ("var result = $\"{Flux.PartEditor.Current.Skin}\";");
						Assert.AreEqual (mode, "Model");
				}

				//Test Pass
				[Test (9, "Switch between parts by CTRL + arrow key", Type = TestType.Manual)]
				public void Test_C81902 ()
				{
						// With all parts closed, only the two files opened below appear in the
						// part tabs.
						Utils.CloseAllParts ();
						//Opening two parts
						Utils.OpenFile (tData + "00.01.dxf");
						var window = Utils.OpenFile (tData + "03.01.dxf");
						// Ctrl+Tab is sent while the second part is active. The check below
						// requires a tab named after the first part.
						Utils.Type (Utils.KeyShort.TAB, Utils.KeyShort.CONTROL);
						//Part tabs
						var partTab = window.FindFirstChild (a => a.ByClassName ("ScrollViewer"));
						Assert.IsNotNull (partTab.FindFirstChild (a => a.ByName ("00.01 • DC01 • 2.5mm")), "");
				}

				//Test Pass
				[Test (10, "Switch between bends by pressing PageUp/Down", Type = TestType.Manual)]
				public void Test_C81903 ()
				{
						//Opening a tube part
						var window = Utils.PerformBendTech (tData + "03.01.dxf", "120057");
						// Utils.ExpandBendNavigator returns the navigator element, where bends are
						// picked by their number label.
						var nav = Utils.ExpandBendNavigator ();
						//Navigating to Bend 1
						nav.FindFirstDescendant (a => a.ByName ("1")).Click (false);
						// Utils.WaitForGlob is given 5 and returns the glob element, which must
						// carry a "Bend 1" child.
						var glob = Utils.WaitForGlob (window, 5);
						//Validating Bend 1
						Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Bend 1")), "");

						//PageDown opertion
						Utils.Type (Utils.KeyShort.PAGEDOWN);
						// After PageDown the glob is read again directly as the window's first
						// child, without waiting, and must now show "Bend 2".
						glob = window.FindFirstChild ();
						//Validating Bend 2
						Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Bend 2")), "");
				}

				//Test Pass
				[Test (11, "Globs should close on pressing ESC", Type = TestType.Manual)]
				public void Test_C81904 ()
				{
						//Opening a tube part and getting glob
						var window = Utils.PerformBendTech (tData + "03.01.dxf", "120057");
						var nav = Utils.ExpandBendNavigator ();
						nav.FindFirstDescendant (a => a.ByName ("1")).Click (false);
						// The glob reference taken here is reused after ESC, so the check below
						// reads the IsOffscreen state of this same element.
						var glob = Utils.WaitForGlob (window, 5);
						Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Bend 1")), "");

						//Key Down
						Utils.Type (Utils.KeyShort.ESCAPE);
						// A 300 ms pause lets the glob close before its visibility is read.
						Thread.Sleep (300);
						//Glob shold not be displayed
						Assert.True (glob.IsOffscreen, "glob.IsOffscreen");
				}

				//Test Fail - Rechecking [Failed. Reason: Part switch not work when in Tech view]
				[Test (12, "Switch to next part by CTRL + TAB", Type = TestType.SemiAutomated)]
				public void Test_C122184 ()
				{
						//Opening 2 parts - Tech views
						Utils.CloseAllParts ();
						// Both parts are opened in tech views. The bend tech part is opened last
						// and is the active one when Ctrl+Tab is sent.
						Utils.PerformFoldTech (tData + "00.01.dxf", "112003");
						var window = Utils.PerformBendTech (tData + "03.01.dxf", "120057");
						Utils.Type (Utils.KeyShort.TAB, Utils.KeyShort.CONTROL);
						Thread.Sleep (100);

						//Part tabs
						var partTab = window.FindFirstChild (a => a.ByClassName ("ScrollViewer"));
						// Expects a tab whose name includes the tooling suffix that the fold tech
						// step adds to the first part.
						Assert.IsNotNull (partTab.FindFirstChild (a => a.ByName ("00.01 • DC01 • 2.5mm • TBC-7030 B34")), "");
				}

				//Test Pass
				[Test (13, "CTRL + right arrow should NOT switch to next part when in tech view", Type = TestType.SemiAutomated)]
				public void Test_C122183 ()
				{
						//Opening a part in tech view
						Utils.CloseAllParts ();
						Utils.PerformFoldTech (tData + "00.01.dxf", "112003");
						var window = Utils.PerformBendTech (tData + "03.01.dxf", "120057");
						// Here the same modifier is sent with the right arrow instead of Tab. The
						// assertion below requires that the first part's tab is not present.
						Utils.Type (Utils.KeyShort.RIGHT, Utils.KeyShort.CONTROL);

						//Part tabs
						var partTab = window.FindFirstChild (a => a.ByClassName ("ScrollViewer"));
						Assert.AreEqual (partTab.FindFirstChild (a => a.ByName ("00.01 • DC01 • 2.5mm • TBC-7030 B34")), null);
				}

				//Test Pass
				[Test (14, "Arrow (left/right) key should go to the (prev/next) simulation stage when simulation slider is visible", Type = TestType.Manual)]
				public void Test_C148486 ()
				{
						//Opening Tube part
						var tech = Utils.PerformFoldTech (tData + "00.01.dxf", "112003");
						// Opens a fold tech part and then a bend tech part, so the slider checked
						// below belongs to the bend tech part's navigator.
						var window = Utils.PerformBendTech (tData + "03.01.dxf", "120057");
						var nav = Utils.ExpandBendNavigator ();
						//Defualt simulation
						Assert.AreEqual (nav.FindFirstChild (a => a.ByControlType (ControlType.Slider)).AsSlider ().Value, 0d);

						//Next stage
						Utils.Type (Utils.KeyShort.RIGHT, Utils.KeyShort.CONTROL);
						var partTab = window.FindFirstChild (a => a.ByClassName ("ScrollViewer"));
						// Any non-zero value counts as a move to a later stage after Ctrl+Right.
						Assert.False (nav.FindFirstChild (a => a.ByControlType (ControlType.Slider)).AsSlider ().Value == 0, "nav.FindFirstChild (a => a.ByControlType (FlaUI.Core.Definitions.ControlType.Slider)).AsSlider ().Value == 0.0");
						//Previous stage
						Utils.Type (Utils.KeyShort.LEFT);
						// A plain Left press must bring the slider back to exactly 0.
						Assert.AreEqual (nav.FindFirstChild (a => a.ByControlType (ControlType.Slider)).AsSlider ().Value, 0d);
				}

				//Test Pass
				[Test (15, "Close parts by CTRL + w", Type = TestType.Manual)]
				public void Test_C122185 ()
				{
						//Opening 2 parts - Tech views
						Utils.CloseAllParts ();
						Utils.PerformFoldTech (tData + "00.01.dxf", "112003");
						var window = Utils.PerformBendTech (tData + "03.01.dxf", "120057");
						//Part tabs
						var partTab = window.FindFirstChild (a => a.ByClassName ("ScrollViewer"));
						// With two parts open the tab strip holds four children. After one part
						// closes it holds two, so each part accounts for two children here.
						Assert.AreEqual (partTab.FindAllChildren ().Count (), 4);

						//CTRL + w operation
						Utils.Type ('w', Utils.KeyShort.CONTROL);
						// The pause lets the close prompt appear, and that prompt is then read as
						// the window's first child.
						Thread.Sleep (400);
						var dialog = window.FindFirstChild ();
						Assert.IsNotNull (dialog.FindFirstChild ().Name, "?");
						//Discaring modifications
						dialog.FindFirstChild (a => a.ByName ("No")).Click (false);
						Thread.Sleep (400);
						Assert.AreEqual (partTab.FindAllChildren ().Count (), 2);
						// The remaining tab is the first part, so Ctrl+W closed the active, last
						// opened part.
						Assert.IsNotNull (partTab.FindFirstChild (a => a.ByName ("00.01 • DC01 • 2.5mm • TBC-7030 B34")), "");
				}

				//Test Failed
				[Test (17, "Pressing '2' should not unfold a part in an assembly/multi body part ", Type = TestType.Manual)]
				public void Test_C84505 ()
				{
						Utils.DeleteTempFile ();
						Utils.CloseAllParts ();
						//Opening an assembly
						var window = Utils.OpenFile (tData + "assem1.sldasm");
						// '2' is pressed on an assembly, and the application's response is read
						// from its history dump below.
						Utils.Type ('2');
						Thread.Sleep (300);

						//temp file to get Flux history data
						Utils.RunScript ("Flux.MConsole.DumpHistory (@\"" + tempPath + "temp.txt\")");
						// The history file is read only after Utils.WaitForFileExists returns.
						Utils.WaitForFileExists ();
						// Only the last history line is checked. The refusal message must
						// therefore be the most recent entry after pressing '2'.
						Assert.True (File.ReadAllLines (tempPath + "temp.txt").Last ().Contains ("This is an assembly; use X to explode it before unfolding"), "File.ReadAllLines (tempPath + \"temp.txt\").Last ().Contains (\"This is an assembly; use X to explode it before unfolding\")");
				}

				//Test Pass
				[Test (90, "Flux should allow to set material with mouse input", Type = TestType.Interactive)]
				public void Test_C122353 ()
				{
						using (var automation = new UIA3Automation ()) {
								Utils.CloseAllParts ();
								Utils.OpenFlux ();
								//Flux main window
								var window = Utils.MainWin;
								//Open a 3D part
								window.FindFirstDescendant (a => a.ByName ("open")).Click (false);
								Thread.Sleep (1000);
								// The open dialog is taken as the window's first child after a
								// one-second pause, and the file path is typed into its Edit
								// field.
								var openWindow = window.FindFirstChild ();
								openWindow.FindFirstDescendant (a => a.ByName ("File name:").And (a.ByControlType (ControlType.Edit))).AsTextBox ().Text = tData + "box.stp";
								openWindow.FindFirstChild (a => a.ByName ("Open")).Click (false);
								Thread.Sleep (3000);

								//Getting iPart panel
								var partTab = window.FindFirstChild (a => a.ByClassName ("ScrollViewer"));
								// The second child of the tab strip is treated as the part node
								// whose material is changed.
								var partNode = partTab.FindAllChildren () [1];
								//Save node's initial clickable point
								var point = new System.Drawing.Point (partNode.GetClickablePoint ().X, partNode.GetClickablePoint ().Y);
								partNode.Click (false);
								// The popup that opens after clicking the node is polled every 0.1
								// s for up to 2 s.
								var menu = Retry.Find (() => window.FindFirstChild (a => a.ByClassName ("Popup").And (a.ByControlType (ControlType.Window))), new RetrySettings {
										Timeout = TimeSpan.FromSeconds (2),
										Interval = TimeSpan.FromSeconds (0.1)
								});
								var rect = menu.BoundingRectangle;
								// Clicks the centre of the popup. For example, a popup at X 100
								// and width 200 is clicked at X 200.
								Utils.MouseClick (rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
								Thread.Sleep (500);
								partNode = partTab.FindAllChildren () [1];
								// The node is read again after the click, and its name must no
								// longer contain "NONE".
								Assert.False (partNode.Name.Contains ("NONE"), "part.Name.Contains (\"NONE\")");

								//Validation with FlluxAPI
								Utils.Type ('3');
								//Mode using Flux-API
								string mode = Utils.RunScriptWithOutput ("var result = Flux.PartEditor.Current.Skin.ToString();");
								Assert.AreEqual ("Model", mode);
						}
				}

				//Test Pass
				[Test (109, "Simulation should display the situation when clicking on an error/warning", Type = TestType.SemiAutomated)]
				public void Test_C123199 ()
				{
						//First: Relief Leg
						var window = Utils.OpenFile (tData + @"bendtooling/test_c123199/c123199.fxdiag");
						// Sets the left view with fixed angles so the bitmap comparisons below see
						// the same camera each time.
						var nav = Utils.ExpandBendNavigator ();
						Utils.ChangeSceneView (Utils.View.Left, -60, 45);
						var ReliefX = nav.FindFirstDescendant (a => a.ByName ("R1")).GetClickablePoint ().X;
						var GripperY = nav.FindFirstDescendant (a => a.ByName ("Gripper")).GetClickablePoint ().Y;
						// Clicks where the "R1" column meets the "Gripper" row of the navigator,
						// which selects that relief warning.
						Utils.MouseClick (ReliefX, GripperY);
						Thread.Sleep (300);
						// The simulation slider must jump to the stage of the clicked warning,
						// 2.25.
						Assert.AreEqual (nav.FindFirstDescendant (a => a.ByClassName ("Slider")).AsSlider ().Value, 2.25);
						Utils.RenderSceneToFile ();
						// The scene is rendered to tempPath + "test.png" and compared with the
						// stored image, with 99 passed as the threshold.
						Assert.AreBitmapsEqual (tData + @"bendtooling/test_c123199/res1.png", tempPath + "test.png", 99);

						//Second: Pinch error
						window = Utils.OpenFile (tData + @"bendtooling/test_c123199/c123199.fxdiag");
						nav = Utils.ExpandBendNavigator ();
						Utils.ChangeSceneView (Utils.View.Left, -60, 45);
						// GripperY from the first half is reused. Because the same file and view
						// are restored, the Gripper row is expected at the same screen height.
						var PinchX = nav.FindFirstDescendant (a => a.ByName ("P")).GetClickablePoint ().X;
						Utils.MouseClick (PinchX, GripperY);
						Thread.Sleep (300);
						// The cast to int drops the fraction, so any value from 8 up to just below
						// 9 passes.
						Assert.AreEqual ((int)nav.FindFirstDescendant (a => a.ByClassName ("Slider")).AsSlider ().Value, 8);
						Utils.RenderSceneToFile ();
						Assert.AreBitmapsEqual (tData + @"bendtooling/test_c123199/res2.png", tempPath + "test.png", 99);
				}
		}
		//End of KeyBorad shortcuts Fixture

		[TestFixture (13, "Misc Tests")]
		public class MiscTests
		{

				/// <summary>
				/// Like the other fixture, these are copied once from Utils when the class is
				/// initialized.
				/// </summary>
				static string tData = Utils.tData;
				static string tempPath = Utils.tempPath;
				static string fluxPath = Utils.fluxPath;
				static string fluxDataPath = Utils.fluxDataPath;
				static string resources = Utils.resources;

				[TestInitialize]
				public void Setup ()
				{

				}

				[FixtureInitialize]
				public static void PreSetup ()
				{
						Utils.ResetFluxData ();
				}

				/// <summary>
				/// Every test in this fixture ends by closing all parts, so each one starts without
				/// the previous test's documents.
				/// </summary>
				[TestCleanUp]
				public void TearDown () => Utils.CloseAllParts ();

				//Test Pass
				[Test (117, "Scroll arrows should be displayed to scroll b/w part tabs when opening multiple parts", Type = TestType.None)]
				public void Test_C123209 ()
				{
						using (var automation = new UIA3Automation ()) {

								//Getting Flux Main window
								Utils.OpenFlux ();
								var window = Utils.MainWin;

								//Opening First part
								window.FindFirstDescendant (a => a.ByName ("open")).Click (false);
								Thread.Sleep (900);
								var openWindow = window.FindFirstChild ();
								// Checks that the first child is the "Open" dialog before text is
								// typed into it.
								Assert.AreEqual (openWindow.Name, "Open");
								openWindow.FindFirstDescendant (a => a.ByName ("File name:").And (a.ByControlType (ControlType.Edit))).AsTextBox ().Text = tData + "00.01.dxf";
								openWindow.FindFirstChild (a => a.ByName ("Open")).Click (false);
								Thread.Sleep (1000);

								//Exiting fullscreen mode if opened
								if (window.ActualHeight == window.Parent.ActualHeight)
										Utils.Type (VirtualKeyShort.F11);

								//Opening second part
								window.FindFirstDescendant (a => a.ByName ("open")).Click (false);
								Thread.Sleep (900);
								openWindow = window.FindFirstChild ();
								Assert.AreEqual (openWindow.Name, "Open");
								// Several quoted names in one file name field open all of those
								// files at once, which gives enough tabs for the scroll arrows to
								// appear.
								openWindow.FindFirstDescendant (a => a.ByName ("File name:").And (a.ByControlType (ControlType.Edit))).AsTextBox ().Text = @"""574623_BL.dxf"" ""00.04.dxf"" ""00.07.dxf"" ""00.14.dxf"" ""00.20.dxf"" ""00.24.geo"" ""00.38.dxf"" ""01.01.sldprt"" ""01.06.geo"" ""03.01.dxf"" ""03.02.dxf"" ""03.04.dxf"" ""06.02.dxf"" ""06.04.dxf"" ""08.22.dxf"" ""08.24.dxf"" ""11.03.stp"" ""17_27600427.geo"" ""21.12.sldprt"" ""810-003-01.dxf"" ""38299-REV-OR_test.SLDPRT""";
								openWindow.FindFirstChild (a => a.ByName ("Open")).Click (false);

								//'X parts opened' notification
								int count = 0;
								// Waits for the notification. First throws when no element
								// matches, the catch sleeps one second, and up to ten tries give
								// roughly ten seconds. After the tenth miss the loop just ends and
								// the test goes on.
								bool throwexcep = true;
								while (throwexcep && count < 10) {
										try {
												window.FindAllDescendants ().First (a => a.Name.Contains ("parts opened"));
												throwexcep = false;
										} catch (Exception e) {
												Thread.Sleep (1000);
												count++;
										}
								}

								//Validation
								var partTab = window.FindFirstChild (a => a.ByControlType (ControlType.Pane));
								// The arrow areas are derived from geometry, not found as
								// elements. The left arrow lies between the first TextBlock's
								// right edge and the tab pane's left edge. The right arrow starts
								// at the pane's right edge with the same width.
								var partTabRect = partTab.BoundingRectangle;
								var rightArrow = window.FindAllChildren (a => a.ByClassName ("TextBlock")) [0];
								var rightArrowRect = rightArrow.BoundingRectangle;
								//Calculation for left arrow
								int leftArrowX = rightArrowRect.X + rightArrowRect.Width;
								int leftArrowY = rightArrowRect.Y;
								int PartTabXRightLimit = partTabRect.X + partTabRect.Width;
								int arrowHeight = partTabRect.Height;
								// For example, a TextBlock at X 10 with width 30 gives leftArrowX
								// 40. A pane at X 60 then gives arrowWidth 20, and a pane width of
								// 500 puts the right area at X 560.
								int arrowWidth = partTabRect.X - leftArrowX;

								//Captuing
								Utils.CaptureAutomationElement (new Rectangle (leftArrowX, leftArrowY, arrowWidth, arrowHeight));
								// 84 is passed as the comparison threshold for both arrow images.
								Assert.AreBitmapsEqual (tData + @"test_C123209/pt-leftarrow.png", tempPath + "test.png", 84);

								// The right arrow is captured to a separate file so the left
								// capture is not overwritten.
								Utils.CaptureAutomationElement (new Rectangle (PartTabXRightLimit, leftArrowY, arrowWidth, arrowHeight), tempPath + "test.1.png");
								Assert.AreBitmapsEqual (tData + @"test_C123209/pt-rightarrow.png", tempPath + "test.1.png", 84);

								// Click points are the centres of the two computed arrow
								// rectangles.
								Point leftCoordinate = new Point (leftArrowX + arrowWidth / 2, leftArrowY + arrowHeight / 2);
								Point rightCoordinate = new Point (PartTabXRightLimit + arrowWidth / 2, leftArrowY + arrowHeight / 2);

								//Scrolling right from left arrow
								string currentPart = partTab.FindAllChildren ().Last ().Name;
								Utils.MouseMove (leftCoordinate);
								Mouse.Down (MouseButton.Left);
								// The button is held for 40 ms, and the one-second pause lets the
								// tab strip finish scrolling before it is read.
								Thread.Sleep (40);
								Mouse.Up (MouseButton.Left);
								Thread.Sleep (1000);
								Assert.True (currentPart != partTab.FindAllChildren ().Last ().Name, "currentPart != pane.FindAllChildren ().Last ().Name");

								//Scrolling left from right arrow
								Utils.MouseMove (rightCoordinate);
								Mouse.Down (MouseButton.Left);
								Thread.Sleep (40);
								Mouse.Up (MouseButton.Left);
								Thread.Sleep (1000);
								// Clicking the other arrow must bring the same last tab back, so
								// the two arrows undo each other.
								Assert.True (currentPart == partTab.FindAllChildren ().Last ().Name, "currentPart == pane.FindAllChildren ().Last ().Name");
						}
				}

				//Test Pass
				[Test (118, "Scroll arrows should be displayed to scroll b/w part tabs when exploding assembly", Type = TestType.None)]
				public void Test_C123210 ()
				{
						// Takes Utils.MainWin directly without calling Utils.OpenFlux first.
						using (var automation = new UIA3Automation ()) {

								//Getting Flux Main window
								var window = Utils.MainWin;

								//Opening An assembly
								window.FindFirstDescendant (a => a.ByName ("open")).Click (false);
								Thread.Sleep (900);

								var openWindow = window.FindFirstChild ();
								Assert.AreEqual (openWindow.Name, "Open");
								openWindow.FindFirstDescendant (a => a.ByName ("File name:").And (a.ByControlType (ControlType.Edit))).AsTextBox ().Text = tData + "test_C123210\\c25475.sldasm";
								// DocsPanel and the assembly's node are each polled every 0.5 s
								// for up to 10 s after the open.
								openWindow.FindFirstChild (a => a.ByName ("Open")).Click (false);

								//Document pane
								var partTab = Retry.Find (() => window.FindFirstChild ("DocsPanel"), new RetrySettings {
										Interval = TimeSpan.FromSeconds (0.5),
										Timeout = TimeSpan.FromSeconds (10),
								});
								//part node
								var partNode = Retry.Find (() => partTab.FindFirstChild (a => a.ByName ("c25475 • 1.0038")), new RetrySettings {
										Interval = TimeSpan.FromSeconds (0.5),
										Timeout = TimeSpan.FromSeconds (10)
								});

								//Exiting fullscreen mode if opened
								if (window.ActualHeight == window.Parent.ActualHeight)
										Utils.Type (VirtualKeyShort.F11);

								//Exploding part
								Utils.Type ("x");
								//'Assembly exploded' notification
								int count = 0;
								// Same bounded wait as in the previous test, here for the
								// "Assembly exploded" notification, ending after ten one-second
								// misses without failing.
								bool throwexcep = true;
								while (throwexcep && count < 10) {
										try {
												window.FindAllDescendants ().First (a => a.Name.Contains ("Assembly exploded"));
												throwexcep = false;
										} catch (Exception e) {
												Thread.Sleep (1000);
												count++;
										}
								}
								// Uses the same arrow geometry as the previous test.
								var partTab1 = window.FindFirstChild (a => a.ByControlType (ControlType.Pane));
								var partTabRect = partTab1.BoundingRectangle;
								var rightArrow = window.FindAllChildren (a => a.ByClassName ("TextBlock")) [0];
								var rightArrowRect = rightArrow.BoundingRectangle;
								//Calculation for left arrow
								int leftArrowX = rightArrowRect.X + rightArrowRect.Width;
								int leftArrowY = rightArrowRect.Y;
								int PartTabXRightLimit = partTabRect.X + partTabRect.Width;
								int arrowHeight = partTabRect.Height;
								int arrowWidth = partTabRect.X - leftArrowX;

								//Captuing
								Utils.CaptureAutomationElement (new Rectangle (leftArrowX, leftArrowY, arrowWidth, arrowHeight));
								// Compares against the reference images in the test_C123209
								// folder, so both tests expect the same arrow look.
								Assert.AreBitmapsEqual (tData + @"test_C123209/pt-leftarrow.png", tempPath + "test.png", 84);

								Utils.CaptureAutomationElement (new Rectangle (PartTabXRightLimit, leftArrowY, arrowWidth, arrowHeight), tempPath + "test.1.png");
								Assert.AreBitmapsEqual (tData + @"test_C123209/pt-rightarrow.png", tempPath + "test.1.png", 84);
						}
				}

				//Test Pass
				[Test (153, "Workflow panel should NOT be disabled after failing to import an fxdiag part", Type = TestType.None)]
				public void Test_C143356 ()
				{
						// The script sets DeveloperMC to false before any part is opened.
						Utils.RunScript ("Flux.FX.DeveloperMC = false;");
						// The first part is put into bend tech with code "121100", and its window
						// is used for the rest of the test.
						var window = Utils.PerformBendTech (Utils.tData + "00.01.dxf", "121100");
						/// Open second part
						window.FindFirstDescendant (a => a.ByName ("open")).Click (false);
						Thread.Sleep (600);
						// The open dialog is read again as the window's first child for each step,
						// and a diagnostic file is typed in while a part is already open.
						window.FindFirstChild ().FindFirstDescendant (a => a.ByName ("File name:").And (a.ByControlType (ControlType.Edit))).AsTextBox ().Text = Utils.tData + "bendtooling\\test_c123199\\c123199.fxdiag";
						window.FindFirstChild ().FindFirstChild (a => a.ByName ("Open")).Click (false);
						Thread.Sleep (1000);
						//Message should be displayed when opening multiple parts diagnostic mode
						var diaMsg = window.FindAllDescendants ().First (a => a.Name.Contains ("Cannot open multiple parts in diagnostic mode"));
						Assert.IsNotNull (diaMsg, "");
						//Open a tube part
						Utils.PerformBendTech (Utils.tData + "00.01.dxf", "120057");
						Assert.IsNotNull (window.FindFirstDescendant (a => a.ByName ("workflow")), "Workflow icon not displayed");
						// Now open workflow panel
						Utils.Type ("w");
						// The panel is found through Utils.FindElement, and ESC closes it so it
						// does not stay open for later tests.
						Assert.IsNotNull (Utils.FindElement (() => window.FindFirstChild ().FindFirstChild (a => a.ByName ("Workflow"))), "Workflow panel not opened");
						// Closing panel
						Utils.Type (Utils.KeyShort.ESCAPE);
				}

				//Test Pass
				[Test (5004, "Settings panel should be opened when settings icon is clicked", Type = TestType.Automated)]
				public void Test_C84215 ()
				{
						Utils.OpenFlux ();
						var window = Utils.MainWin;
						window.FindFirstDescendant (a => a.ByName ("settings")).Click (false);
						// The settings panel is identified by the automation id "SheafEditor"
						// among the window's direct children.
						Assert.IsNotNull (window.FindFirstChild (a => a.ByAutomationId ("SheafEditor")), "settings panel is not displayed");
				}

				//Test Pass
				[Test (5035, "Flux should identify assembly files correctly ", Type = TestType.Automated)]
				public void Test_C112150 ()
				{
						Utils.CloseAllParts ();
						// Opens a STEP file that must be recognised as an assembly, so the
						// workflow panel offers the explode option.
						var window = Utils.OpenFile (tData + "c14368.step");
						/// Now open workflow panel
						Utils.Type ("w");
						Thread.Sleep (300);
						/// We should see the exploded panel
						Assert.IsNotNull (window.FindFirstChild ("WorkflowPanel").FindFirstChild (a => a.ByName ("Explode\nAssembly")), "Explode option is not displayed");
						/// Execute with explode
						Utils.Type ("x");
						/// Every part in the document pane should be one of the exploded parts

						var DocChild = new string[] { "0100013", "0100071", "0100014", "0100115", "1022028 • DC01 • 1mm" };
						// After 'x', every TextBlock child of DocsPanel is read as an exploded
						// part name.
						var DocPaneElements = window.FindFirstChild ("DocsPanel").FindAllChildren (a => a.ByClassName ("TextBlock"));
						// Every name found must be in DocChild, or the test fails. An empty panel
						// passes, because the loop then makes no check.
						foreach (var item in DocPaneElements) {
								var name = item.Name;
								if (!DocChild.Contains (name))
										Assert.Fail ("Assembly part missing");
						}
				}

		}

	}
}
