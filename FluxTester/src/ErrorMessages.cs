/*
 * UI-automation regression tests for the Flux application's error and warning messages, built on
 * FlaUI with UIA3 and on the Flit attributes and Assert. Most tests follow the same sequence: open
 * an input file or a dialog, trigger an action by keystroke or click, then run a script that calls
 * Flux.MConsole.DumpHistory to write the message history to temp.txt under tempPath. After that
 * comes Utils.WaitForFileExists, and only then is the file read and searched for an exact message.
 * The materials-editor tests instead read HelpText and a pixel colour from editor fields, and they
 * answer the "Materials Changed" prompt before asserting. The static path fields and the helpers
 * in Utils are shared by all tests.
 */
using System;
using Flit;
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Definitions;
using System.IO;
using System.Threading;
using FluxTester;
using System.Drawing;
using FlaUI.UIA3;
using System.Linq;
using FlaUI.Core.Input;
using FlaUI.Core.WindowsAPI;
using System.Reflection.Metadata;
using System.Diagnostics.Tracing;
using System.Xml.Linq;
using System.Windows.Forms.VisualStyles;
using System.Text.RegularExpressions;
using System.IO.Compression;
using System.Numerics;
using System.Reflection;
using System.Security.AccessControl;

namespace FluxTester
{
    /// <summary>
    /// Fixture-level Flit attribute giving the fixture number, its title and the module name under
    /// which these message tests are grouped.
    /// </summary>
    [TestFixture(8, "Fold To 3d", Module = "Error messages in status bar")]
    class ErrorMessages
    {
        /// <summary>
        /// Static initializers read these Utils values once, when the class is first initialized,
        /// so the tests see the paths as they stood at that moment. tData prefixes test input files
        /// and tempPath locates temp.txt.
        /// </summary>
        static string tData = Utils.tData;
        static string fluxPath = Utils.fluxPath;
        static string fluxDataPath = Utils.fluxDataPath;
        static string tempPath = Utils.tempPath;

        /// <summary>
        /// Per-test setup hook, left empty; tests here open Flux or a file themselves.
        /// </summary>
        [TestInitialize]
        public void Setup()
        {
        }

        /// <summary>
        /// Static hook under the fixture-initialization attribute; it calls Utils.ResetFluxData
        /// before the tests of this fixture run.
        /// </summary>
        [FixtureInitialize]
        public static void PreSetup()
        {
            Utils.ResetFluxData();
        }
		
        /// <summary>
        /// Per-test teardown hook, left empty; the tests that need cleanup do it in their own
        /// finally blocks or using scopes.
        /// </summary>
        [TestCleanUp]
        public void TearDown()
        {
        }

        /// <summary>
        /// Opens a DXF, presses "3" to fold, and checks only the last history line for the
        /// set-thickness message. The finally block closes the part whether or not the assertion
        /// passes. The test type is Ignore.
        /// </summary>
        [Test(89, "Could not fold to 3d: Set part thickness first", Type = Flit.TestType.Ignore)]
        public void Test_C122306()
        {
            try {
            var mainWin = Utils.OpenFile(Utils.tData + "810-003-01.dxf");
            // Foreground and focus come first so the "3" keystroke goes to the Flux window and not
            // to another application.
            mainWin.SetForeground(); mainWin.Focus();
            Utils.Type("3");
            Thread.Sleep(200);
            // The interpolated tempPath sits inside a C# verbatim literal (@"...") within the
            // script, so backslashes in the path need no escaping there.
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            // Last() throws InvalidOperationException if temp.txt has no lines. Only the final
            // history entry is checked, so the message must be the newest one.
            Assert.True (File.ReadAllLines (tempPath + "temp.txt").Last ().Contains ("Could not fold to 3D: Set a part thickness first - click on the thickness in the tab below"));
            }
            finally { Utils.ClosePart (); }
        }

        /// <summary>
        /// Adds alias "new" to Steel and then to Aluminum, so the second entry repeats an existing
        /// alias. It samples the aliases box's centre pixel and HelpText, declines to save, and
        /// asserts only after the editor is closed, so a failing check does not leave the dialog
        /// open.
        /// </summary>
        [Test(92, "Same material name used elsewhere", Type = Flit.TestType.None)]
        public void Test_C123136()
        {
            using var automation = new UIA3Automation();
            Utils.OpenFlux ();
            // Two statements share this line: fetch the main window, then open Edit, Database and
            // Materials in that order.
            var mainWin = Utils.MainWin;					mainWin.FindFirstDescendant(c=>c.ByAutomationId("menuEdit")).Click();
            mainWin.FindFirstDescendant(c=>c.ByAutomationId("menuDatabase")).Click();
            mainWin.FindFirstDescendant(c=>c.ByName("Materials")).Click();
            Thread.Sleep(300);
            // The materials editor is taken to be the main window's first child; the name check on
            // the next line stops the test if another child comes first.
            var materialsDB = mainWin.FindFirstChild();
            Assert.AreEqual(materialsDB.Name, "MatlEditor");

            // The click goes to the tree item's first child rather than the item itself, which
            // selects Steel so that cAliases shows its aliases.
            materialsDB.FindFirstDescendant(c=>c.ByClassName("TreeViewItem").And(c.ByName("Steel"))).FindFirstChild().Click();
            // Appending "\n" plus "new" adds the alias as a new line after the existing ones
            // instead of replacing them.
            materialsDB.FindFirstDescendant(c=>c.ByAutomationId("cAliases")).AsTextBox().Text += "\nnew";

            materialsDB.FindFirstDescendant(c=>c.ByClassName("TreeViewItem").And(c.ByName("Aluminum"))).FindFirstChild().Click();
            materialsDB.FindFirstDescendant(c=>c.ByAutomationId("cAliases")).AsTextBox().Text += "\nnew";
            // Keeps a reference to the aliases box so its picture and HelpText can be read after
            // focus moves.
            var helpTip = materialsDB.FindFirstDescendant(c=>c.ByAutomationId("cAliases"));
            // Clicking the display-name field moves focus out of cAliases before the box is
            // captured and its HelpText is read.
            materialsDB.FindFirstDescendant(c=>c.ByAutomationId("cDisplayName")).Click();

            var rect = helpTip.BoundingRectangle;
            // Captures the box as a bitmap and reads its centre pixel; for a 200×30 capture that
            // is pixel (100, 15). The bitmap is disposed once the colour is read.
            Bitmap bmp = helpTip.Capture();
            var color = bmp.GetPixel(bmp.Width / 2, bmp.Height / 2);
            bmp.Dispose();
            var helpText = helpTip.HelpText;

            // Clicking the editor's first child is expected to raise a "Materials Changed" prompt,
            // and its "No" button is pressed so the edits are discarded. If the prompt or its
            // parent is not found, the null-conditional chain skips the whole click without
            // throwing.
            materialsDB.FindFirstChild().Click();
            Utils.FindElement(() => materialsDB.FindFirstChild().FindFirstChild(c => c.ByName("Materials Changed")))?.Parent?.FindFirstChild(c => c.ByName("No").And(c.ByControlType(ControlType.Button))).Click();

            //check color and text
            Assert.AreEqual(color.ToArgb(), -1211097);
            Assert.AreEqual(helpText, "'new' is the name/alias for another material");
       }

        /// <summary>
        /// Adds a new material, confirms the "?" dialog with Yes, and expects the entry Material1
        /// at the end of the cMatl list. Setting its display name to "Steel" must change the
        /// field's HelpText from empty to the duplicate-name message.
        /// </summary>
        [Test(93, "Same material display name used elsewhere", Type = Flit.TestType.RegressionNightly)]
        public void Test_C123190()
        {
            using var automation = new UIA3Automation();
            Utils.OpenFlux ();
            var mainWin = Utils.MainWin;					mainWin.FindFirstDescendant(c=>c.ByAutomationId("menuEdit")).Click();
            mainWin.FindFirstDescendant(c=>c.ByAutomationId("menuDatabase")).Click();
            mainWin.FindFirstDescendant(c=>c.ByName("Materials")).Click();
            Thread.Sleep(300);
            var materialsDB = mainWin.FindFirstChild();
            Assert.AreEqual(materialsDB.Name, "MatlEditor");
            // FindFirstChild with a string argument looks the element up by its automation id,
            // here the add button "cAdd".
            materialsDB.FindFirstChild("cAdd").Click();
			var dialog = materialsDB.FindFirstChild();
            Assert.AreEqual(dialog.FindFirstChild().Name, "?");
			
            dialog.FindFirstChild(c=>c.ByName("Yes")).Click();
            Thread.Sleep(300);
			
			// The new material is taken as the last child of cMatl's first child, so it must
			// appear at the end of the list.
			var matDescription = materialsDB.FindFirstChild("cMatl").FindFirstChild().FindAllChildren().ToList().Last ();
            Assert.AreEqual(matDescription.Name, "Material1");
            Assert.AreEqual(materialsDB.FindFirstDescendant(c => c.ByAutomationId("cDisplayName")).HelpText, "");
            materialsDB.FindFirstDescendant(c => c.ByAutomationId("cDisplayName")).AsTextBox().Text = "Steel";
            Thread.Sleep(100);
            // The field is looked up again after the 100 ms pause so HelpText is read from the
            // element as it is now.
            matDescription = materialsDB.FindFirstDescendant(c => c.ByAutomationId("cDisplayName"));
            Assert.AreEqual(matDescription.HelpText, "Another material with this name/alias already exists");
            
            materialsDB.FindFirstChild().Click();
            Utils.FindElement(() => materialsDB.FindFirstChild().FindFirstChild(c => c.ByName("Materials Changed")))?.Parent?.FindFirstChild(c => c.ByName("No").And(c.ByControlType(ControlType.Button))).Click();
        }

        /// <summary>
        /// The same flow as the display-name test, but on the cName field. Here HelpText is read
        /// right after the text is set, and the 100 ms pause comes only before the editor is
        /// closed.
        /// </summary>
        [Test(94, "Same material name used elsewhere", Type = Flit.TestType.RegressionNightly)]
        public void Test_C123191()
        {
            using var automation = new UIA3Automation();
            Utils.OpenFlux ();
            var mainWin = Utils.MainWin;					mainWin.FindFirstDescendant(c=>c.ByAutomationId("menuEdit")).Click();
            mainWin.FindFirstDescendant(c=>c.ByAutomationId("menuDatabase")).Click();
            mainWin.FindFirstDescendant(c=>c.ByName("Materials")).Click();
            Thread.Sleep(300);
            var materialsDB = mainWin.FindFirstChild();
            Assert.AreEqual(materialsDB.Name, "MatlEditor");
            materialsDB.FindFirstChild("cAdd").Click();
			var dialog = materialsDB.FindFirstChild();
            Assert.AreEqual(dialog.FindFirstChild().Name, "?");

            dialog.FindFirstChild(c=>c.ByName("Yes")).Click();
            Thread.Sleep(300);
			
			var matDescription = materialsDB.FindFirstChild("cMatl").FindFirstChild().FindAllChildren().ToList().Last ();
            Assert.AreEqual(matDescription.Name, "Material1");
            Assert.AreEqual(materialsDB.FindFirstDescendant(c => c.ByAutomationId("cName")).HelpText, "");
            materialsDB.FindFirstDescendant(c => c.ByAutomationId("cName")).AsTextBox().Text = "Steel";
            matDescription = materialsDB.FindFirstDescendant(c => c.ByAutomationId("cName"));
            Assert.AreEqual(matDescription.HelpText, "Another material with this name/alias already exists");

            Thread.Sleep(100);
            materialsDB.FindFirstChild().Click();
            Utils.FindElement(() => materialsDB.FindFirstChild().FindFirstChild(c => c.ByName("Materials Changed")))?.Parent?.FindFirstChild(c => c.ByName("No").And(c.ByControlType(ControlType.Button))).Click();
       }

       /// <summary>
       /// A DXF with two outer contours is folded with "3". ReadAllText with Contains accepts the
       /// message anywhere in the history, unlike the last-line checks elsewhere in this class.
       /// </summary>
       [Test(2071, "Need one outer contour error should be displayed when imported 2D model has two outer contours", Type = TestType.Regression)]
       public void Test_C77212()
       {
            Utils.OpenFile (Utils.tData + "C9917.dxf");			Utils.Type ("3");
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Could not fold to 3D: Need One Outer Contour"));
       }
	   
    /// <summary>
    /// Folds a GEO file with "3" and expects the invalid bend-line message anywhere in the dumped
    /// history.
    /// </summary>
    [Test(2072, "Invalid bend-line found error should be displayed when invalid bendline is found in 2d part", Type = TestType.Regression)]
    public void Test_C77213()
    {
            Utils.OpenFile (Utils.tData + "C77213.geo");
            Utils.Type ("3");
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Could not fold to 3D: Invalid bend-line found"));
     }
       
	   /// <summary>
	   /// Folds a DXF with "3"; the expected text is the overlap message, not the "Invalid model
	   /// topology" wording in the test title.
	   /// </summary>
	   [Test(2073, "Invalid model topology error", Type = TestType.Regression)]
       public void Test_C77217()
       {
            Utils.OpenFile (Utils.tData + "C77217.dxf");
            Utils.Type ("3");
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Overlaps found (and highlighted) between parts of the model"));
       }
	   
        /// <summary>
        /// Presses 'f' and then Escape, and expects the fold-tech "Part Too Thin" message. Contains
        /// is case-sensitive, so the capitals must match the message exactly.
        /// </summary>
        [Test(2074, "'Cannot create fold tech: Part too thin' should be displayed when part thickness is less than 0.36 mm", Type = TestType.Regression)]
        public void Test_C84366()
        {
            Utils.OpenFile (Utils.tData + "C84366.fx");
            Utils.Type ('f');
            Utils.Type (Utils.KeyShort.ESCAPE);
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Cannot create Fold-Tech: Part Too Thin"));
       }
	   
        /// <summary>
        /// Same keystrokes as the thin-part test; here the expected text is "Part too thick" in
        /// lower case.
        /// </summary>
        [Test(2075, "'Cannot create fold tech: Part too thick' should be displayed when part thickness is > 4", Type = TestType.Regression)]
        public void Test_C84367()
        {
            Utils.OpenFile (Utils.tData + "C84367.fx");
            Utils.Type ('f');
            Utils.Type (Utils.KeyShort.ESCAPE);
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Cannot create Fold-Tech: Part too thick"));
       }
	   
        /// <summary>
        /// Folds with "3" and expects the no-bend-lines message.
        /// </summary>
        [Test(2076, "Could not fold to 3D (Error: No bend lines in drawing)", Type = TestType.Regression)]
        public void Test_C65106()
        {
            Utils.OpenFile (Utils.tData + "C65106.fx");
            Utils.Type ("3");
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Could not fold to 3D: No bend lines in drawing"));
       }
	   
        /// <summary>
        /// Folds a file named for a collinear bend and expects the invalid bend-line message.
        /// </summary>
        [Test(2077, "Could not fold to 3D (Error: Invalid bend-line found)", Type = TestType.Regression)]
        public void Test_C65109()
        {
            Utils.OpenFile (Utils.tData + "Collinear bend - 01.dxf");
            Utils.Type ("3");
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Could not fold to 3D: Invalid bend-line found"));
       }
	   
        /// <summary>
        /// Folds a DXF and expects the invalid-topology message.
        /// </summary>
        [Test(2078, "Could not fold to 3D: Invalid model topology", Type = TestType.Regression)]
        public void Test_C121840()
        {
            Utils.OpenFile (Utils.tData + "piece conique.dxf");
            Utils.Type ("3");
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Could not fold to 3D: Invalid model topology"));
       }
	   
        /// <summary>
        /// 'f' then Escape; the history must contain the fold-tech "Part too small" message.
        /// </summary>
        [Test(2079, "Flux should report 'Part too small' error when the part is too small to be gripped by the rear pliers (less than 145mm)", Type = TestType.Regression)]
        public void Test_C84312()
        {
            Utils.OpenFile (Utils.tData + "32_316-100-05.fx");
            Utils.Type ('f');			Utils.Type (Utils.KeyShort.ESCAPE);
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Cannot create Fold-Tech: Part too small"));
       }
	   
        /// <summary>
        /// Same expected text as the two-contour DXF test, from a .fx input file.
        /// </summary>
        [Test(2080, "Could not fold to 3D (Error: Drawing does not have exactly one outer contour)", Type = TestType.Regression)]
        public void Test_C65111()
        {
            Utils.OpenFile (Utils.tData + "C65111.fx");
            Utils.Type ("3");
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Could not fold to 3D: Need One Outer Contour"));
       }
	   
        /// <summary>
        /// Pressing "2" on a part with formed regions must log the warning that editing the flat
        /// removes them.
        /// </summary>
        [Test(4503, "Flux should display warning message when editing 2d part with formed region", Type = TestType.Regression)]
        public void Test_C200496()
        {
            Utils.OpenFile (Utils.tData + "F001.fx");			Utils.Type ("2");
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Editing the 2D flat will remove the model's formed regions"));
       }
	   
        /// <summary>
        /// A negative check: only the last history line must not contain the invalid bend-line
        /// message. An earlier occurrence would still pass, and an empty file makes Last() throw.
        /// </summary>
        [Test(4504, "Flux should fold the attached 2D part", Type = TestType.Regression)]
        public void Test_C188333()
        {
            Utils.OpenFile (Utils.tData + "SCA_9186604_2024-08-2.geo");
            Utils.Type ("3");
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            string lastLine = File.ReadLines (tempPath + "temp.txt").Last ();
            Assert.False (lastLine.Contains ("Could not fold to 3D: Invalid bend-line found"));
       }
	   
        /// <summary>
        /// The TmpMachine lives in a using block, so it is disposed when the block ends, even if an
        /// assertion fails. The expected text holds a "\n" at the join of the two literals, so the
        /// message must break its line at that point.
        /// </summary>
        [Test(4511, "C40538: Flux displays error message as 'Cannot generate NC code' for tandem machine", Type = TestType.Regression)]
        public void Test_C200674()
        {
            using (new Utils.TmpMachine ("220057", "", ""))
            {
                var mainWin = Utils.PerformBendTech (Utils.tData + "00.01.dxf", "220057", "");
                mainWin.FindFirstDescendant(c => c.ByName("nc-code")).Click();
                Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
                Utils.WaitForFileExists();
                Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("One or more setups have tools mounted on only one \n" + "half of the tandem machine. Cannot generate NC code."));
            }
        }
		
        /// <summary>
        /// Same last-line negative check as the other fold test, on a different GEO file.
        /// </summary>
        [Test(4512, "C41965: Flux should fold the attached 2D part to 3D", Type = TestType.RegressionNightly)]
        public void Test_C200676()
        {
            Utils.OpenFile (Utils.tData + "C200676.geo");
            Utils.Type ("3");
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            string lastLine = File.ReadLines (tempPath + "temp.txt").Last ();
            Assert.False (lastLine.Contains ("Could not fold to 3D: Invalid bend-line found"));
       }
	   
        /// <summary>
        /// Opens Flux before creating the TmpMachine, then opens the file, clicks nc-code and
        /// presses Return. The test passes as long as the code-generation error text is absent.
        /// </summary>
        [Test(4515, "C40825: Flux should generate Nc code when pre-bend and folding bend are in different setups", Type = TestType.RegressionNightly)]
        public void Test_C200385()
        {
            Utils.OpenFlux ();
            using (new Utils.TmpMachine ("120097", "", ""))
            {
                var mainWin = Utils.OpenFile (Utils.tData + "C200385.fx");
                mainWin.FindFirstDescendant(c=>c.ByName("nc-code")).Click();
                Utils.Type (Utils.KeyShort.RETURN);
                Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
                Utils.WaitForFileExists();
                Assert.False (File.ReadAllText (tempPath + "temp.txt").Contains ("Code generation error.Sequence contains no matching element"));
            }
        }

        /// <summary>
        /// Opens the file through the 'o' key and the Open dialog instead of Utils.OpenFile. The
        /// fixed one-second sleeps give the dialog and the load time to finish before typing and
        /// folding.
        /// </summary>
        [Test(5005, "Could not fold to 3D (Error: Assign a material first)", Type = TestType.Regression)]
        public void Test_C121814()
        {
            Utils.OpenFlux ();
            var mainWin = Utils.MainWin;
            Utils.Type ('o');
            Thread.Sleep (1000);
            // The Open dialog is taken as the main window's first child, and its "File name:" edit
            // box is filled directly.
            var file = mainWin.FindFirstChild().FindFirstDescendant (c => c.ByName("File name:").And(c.ByControlType(ControlType.Edit))).AsTextBox ();
            file.Text = tData + "00.35.dxf";
            mainWin.FindFirstChild().FindFirstChild(c=>c.ByName("Open")).Click();
            Thread.Sleep (1000);
            Utils.Type ('3');
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Could not fold to 3D: Assign a material first - click on the material name in tab below"));
        }

        /// <summary>
        /// Clicks the L node in the bend navigator, waits for the glob, and asserts it is the
        /// Loading glob. It then switches on "Use pusher" and expects the F17003 warning in the
        /// history.
        /// </summary>
        [Test(2140, "Flux shows warning message when the part is not suitable for the pusher", Type = TestType.Regression)]
        public void Test_C214188()
        {
            var mainWin = Utils.OpenFile (tData + "pusher.fxdiag");
            var modelTree = Utils.ExpandBendNavigator ();
            // Clicks by screen point from GetClickablePoint, so the node must be visible for the
            // click to reach it.
            Point lDatumPoint = modelTree.FindFirstDescendant(x => x.ByName("L")).GetClickablePoint ();
            Utils.MouseClick (lDatumPoint);
            var glob = Utils.WaitForGlob (mainWin);
            Assert.IsNotNull (glob.FindFirstChild(c => c.ByName("Loading")), "Loading glob not opened");
			
			// If no "Slack" child is present, "Gauging" is clicked first, which is expected to
			// reveal the section holding the pusher checkbox.
			if (glob.FindFirstChild(c => c.ByName("Slack")) == null) glob.FindFirstChild(c => c.ByName("Gauging")).Click ();
            var checkBox = glob.FindFirstChild(c => c.ByName("Use pusher"));
            Assert.IsNotNull (checkBox, "Use pusher not found");
            checkBox.Click ();
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("F17003 • Pusher may not be suitable for this side"));
        }

        /// <summary>
        /// Opens three unsupported files one after another in the same Flux session, with a history
        /// dump after each one.
        /// </summary>
        [Test(2143, "Flux should display unknown file warning when importing unsupported file types", Type = TestType.Regression)]
        public void Test_C122064()
        {
            Utils.OpenFlux ();
            OpenFileAndCheckHistory ("BendTooling\\Test_C163332\\119_6.arv", "119_6.arv");
            OpenFileAndCheckHistory ("BendTooling\\C122064.pdf", "C122064.pdf");
            OpenFileAndCheckHistory ("Test_C12860.zip", "Test_C12860.zip");

            // Local static helper. Each call requires the file name and the type text to appear
            // somewhere in the whole dump, not necessarily on the same line, and type defaults to
            // "unknown file type".
            static void OpenFileAndCheckHistory (string path, string file, string type = "unknown file type")
            {
                // Ctrl+O opens the dialog; the file name box is clicked before the path and Return
                // are typed into it.
                Utils.Type ('o', Utils.KeyShort.CONTROL);
                var dialog = Utils.FindElement (() => Utils.MainWin.FindFirstChild (c => c.ByName ("Open")));
                dialog.FindFirstDescendant (c => c.ByControlType (ControlType.Edit).And (c.ByName ("File name:"))).Click ();
                Utils.Type (Utils.tData + path);
                Utils.Type (Utils.KeyShort.RETURN);
                Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
                Utils.WaitForFileExists();
                var text = File.ReadAllText (tempPath + "temp.txt");
                Assert.True (text.Contains (file) && text.Contains (type));
            }
        }

        /// <summary>
        /// Opens a PRT file and expects the F1033 3D-reader exception text in the history. No
        /// keystroke follows the open.
        /// </summary>
        [Test(2148, "Flux should not crash on importing damaged 3d part file", Type = TestType.Regression)]
        public void Test_C214190()
        {
            Utils.OpenFile (Utils.tData + "C214190.PRT");
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("F1033 • 3D-Reader returned exception: -10005"));
        }

        /// <summary>
        /// Changes a robot strategy value and expects five waypoint-reset warnings in the history.
        /// </summary>
        [Test(2151, "Warning message should be displayed when changes to the extraction parameters resets any waypoint changes made by the user", Type = TestType.RegressionNightly)]
        public void Test_C214183()
        {
            Utils.OpenFile (tData + "C214183.fxdiag");
            var modelTree = Utils.ExpandBendNavigator ();
            Point robotToolDatumPoint = modelTree.FindFirstDescendant(x => x.ByName("10")).GetClickablePoint ();
            Point robotDatumPoint = modelTree.FindFirstDescendant(x => x.ByName("Robot")).GetClickablePoint ();
            // Clicks at the X of the "10" node and the Y of the "Robot" row, the cell where that
            // column and row meet in the navigator.
            Utils.MouseClick (robotToolDatumPoint.X, robotDatumPoint.Y);
            modelTree.FindFirstDescendant(x => x.ByName("R2")).Click();
            var glob = Utils.WaitForGlob ();
            Assert.IsNotNull (glob.FindFirstChild(c => c.ByName("Strategy #10")), "R2 Robot strategy glob not opened");
            var opening = glob.FindFirstChild(c => c.ByName("Opening"));
			// If no "Opening" child exists, "Advanced" is clicked first; the text box edited below
			// must then be present.
			if (opening == null) glob.FindFirstChild(c => c.ByName("Advanced")).Click();
            var textBoxes = glob.FindAllChildren (c => c.ByClassName ("TextBox"));
            // Only the last TextBox child of the glob is set to 27; earlier boxes are left
            // unchanged.
            textBoxes.Last ().AsTextBox ().Text = "27";
            glob.FindFirstChild().Click();

            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            string file = File.ReadAllText (tempPath + "temp.txt");
            // Every message must be present; the loop stops at the first one that is missing.
            string[] messages = {
                "The changes made to the Slide Down waypoint were reset",
                "The changes made to the Pitch Flat waypoint were reset",
                "The changes made to the Swivel waypoint were reset",
                "The changes made to the Lower waypoint were reset",
                "The changes made to the Pitch Flat+1 waypoint were reset"
            };

            foreach (var m in messages)
                Assert.True (file.Contains (m));
        }

        /// <summary>
        /// 'f' then Escape on a .fx file; the history must carry the disjoint-model fold-tech
        /// message.
        /// </summary>
        [Test(5026, "Fold tooling is not possible for the Disjoint model", Type = TestType.Feature)]
        public void Test_C214255()
        {
            Utils.OpenFile (tData + "C214255.fx");
            Utils.Type ('f');
            Utils.Type (Utils.KeyShort.ESCAPE);
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Cannot create Fold-Tech: Model is disjoint - has multiple pieces"));
        }

        /// <summary>
        /// Runs fold-tech on each of the two GEO files in turn with machine "112003". After each
        /// one it dumps the history and checks for the blank-flipped note. A failing assertion ends
        /// the loop early.
        /// </summary>
        [Test(5027, "Blank flipped information should be displayed", Type = TestType.Feature)]
        public void Test_C214245 ()
        {
            string[] a = new string[] { "flip 1.geo", "flip 2.geo" };
            for (int i = 0; i < a.Length; i++)
            {
                Utils.PerformFoldTech (tData + a [i], "112003");
                Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
                Utils.WaitForFileExists();
                Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Blank flipped for processing"));
            }
        }
		
        /// <summary>
        /// Bend-tech with machine "120057" must report that the user-defined sequence was used. The
        /// path joins tData and a subfolder with a forward slash.
        /// </summary>
        [Test(5028, "'User defined sequence' - Flux should apply the sequence defined in the 2d part if possible.", Type = TestType.Feature)]
        public void Test_C122157()
        {
            Utils.PerformBendTech (tData + "bendtooling/11520.fx", "120057");
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("User-defined sequence used"));
        }

        /// <summary>
        /// Opens an IGES file through the Open dialog, presses '2', and expects one of two
        /// assign-material messages. A two-second sleep follows the open, longer than the
        /// one-second wait after the DXF open.
        /// </summary>
        [Test(4538, "Flux should NOT unfold 3d parts when material is NONE", Type = TestType.Regression)]
        public void Test_C121819()
        {
            Utils.OpenFlux ();
            var mainWin = Utils.MainWin;
            Utils.Type ('o');			Thread.Sleep (1000);
            var file = mainWin.FindFirstChild().FindFirstDescendant (c => c.ByControlType(ControlType.Edit).And(c.ByName("File name:"))).AsTextBox ();
            file.Text = tData + "Demo-15.igs";
            mainWin.FindFirstChild().FindFirstChild(c=>c.ByName("Open")).Click();
            Thread.Sleep (2000);
            Utils.Type ('2');
            // Runs after the '2' keystroke and before the dump request, as in the stitch-threshold
            // tests.
            Utils.DeleteTempFile ();
            Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists();
            var file64 = File.ReadAllText (tempPath + "temp.txt");
            // Either wording passes. Contains is an exact substring match, so spacing such as
            // "-click" against "- click" must match one of these two strings exactly.
            string[] messages = { "Could not unfold model: Assign a material first - click on the material name in tab below", "Could not convert to sheet metal: Assign a material first -click on the material name in tab below" };
            Assert.True (messages.Any (m => file64.Contains (m)));
        }

        /// <summary>
        /// Closes Flux, writes settings with StitchThreshold 0, folds the DXF and expects the
        /// need-one-outer-contour error. The finally block writes "(FluxSettings){ }" even when the
        /// test fails.
        /// </summary>
        [Test(4539, "Flux should display 'Need one outer contour' error when stitch tolerance is set to 0", Type = TestType.Regression)]
        public void Test_C118716()
        {
            Utils.CloseFlux ();
            try {
                // The settings text sets the IO StitchThreshold, language EN and unit MM, with
                // CRLF line endings between entries.
                Utils.SetFluxSettings ("(FluxSettings){ \r\n" + "IO:{ StitchThreshold:0 }\r\n" + "  Env:{ Language:EN  Unit:MM }\r\n" + "}\r\n");
                Utils.OpenFile (tData + "C14588.dxf");
                Utils.Type ("3");
                Utils.DeleteTempFile ();
                Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
                Utils.WaitForFileExists();
                Assert.True (File.ReadAllText (tempPath + "temp.txt").Contains ("Could not fold to 3D: Need One Outer Contour"));
            }
            finally { Utils.SetFluxSettings ("(FluxSettings){ }"); }
        }

        /// <summary>
        /// Companion to the zero-threshold test, using the same DXF with StitchThreshold 0.0001.
        /// Here the outer-contour error must be absent from the history, and the finally block
        /// again writes "(FluxSettings){ }".
        /// </summary>
        [Test(4540, "Flux should fold a part to 3d correctly when stitch tolerance is set to 0.0001 mm", Type = TestType.Regression)]
        public void Test_C118715()
        {
            Utils.CloseFlux ();
            try {
                Utils.SetFluxSettings ("(FluxSettings){ \r\n" + "IO:{ StitchThreshold:0.0001 }\r\n" + "  Env:{ Language:EN  Unit:MM }\r\n" + "}\r\n");
                Utils.OpenFile (tData + "C14588.dxf");
                Utils.Type ("3");
                Utils.DeleteTempFile ();
                Utils.RunScriptWithOutput($"Flux.MConsole.DumpHistory (@\"{tempPath}temp.txt\"); var result = \"done\";");
                Utils.WaitForFileExists();
                Assert.False (File.ReadAllText (tempPath + "temp.txt").Contains ("Could not fold to 3D: Need One Outer Contour"));
            }
            finally { Utils.SetFluxSettings ("(FluxSettings){ }"); }
        }
    }
}
