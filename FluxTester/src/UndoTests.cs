/*
 * UI automation tests for undo and redo in the Flux application, driven through FlaUI elements and
 * helpers on Utils. The fixture first resets data and runs a script that sets
 * Flux.Experimental.Undo, so every test here needs that initialization to run first. Two tests run
 * a bend operation, then read the Undo and Redo item names in the Edit menu after undoing by
 * script, by Ctrl+Z and redoing by Ctrl+Y. The third opens a saved file, clicks a point, presses
 * Delete in the element that appears, types B and Ctrl+Z, then asserts that Flux has not crashed.
 */
using Flit;
using FlaUI.Core.AutomationElements;
using FluxTester;
using FlaUI.Core.Conditions;
using FlaUI.Core.WindowsAPI;
using static FluxTester.Utils;

namespace FluxTester
{
    [TestFixture (23, "Test undo/redo")]
    class UndoTests
    {
        /// <summary>
        /// Copies of the Utils path values, taken when the fixture instance is created.
        /// </summary>
        internal string fluxDataPath = Utils. fluxDataPath;
        internal string tData = Utils.tData;
        internal string resources =Utils. resources;
        internal string tempPath =Utils. tempPath;


        [FixtureInitialize]
        public void Init ()
        {            
            Utils.ResetFluxData(false);  
            // The script sets result to "done" and the call is given 5000 as its limit.
            Utils.RunScriptWithOutput("Flux.Experimental.Undo=true; var result = \"done\";", 5000);
        }

        [FixtureCleanUp]
        public void CleanUp ()
        {
            
        }

        [Test (266, "Undo/Redo options should be displayed with the corresponding action in Edit menu", Type = TestType.Regression)]
        public  void Test_C187401 ()       {
            Utils.PerformBendTech(tData + "00.01.dxf",  "120057"  );           
            //open Edit menu and check undo option
            AutomationElement eMenu = Utils.MainWin.FindFirstDescendant(q => q.ByAutomationId("menuEdit"));
            // The menu is opened before its items are searched, so the Undo child can be found.
            eMenu.Click(false);
            AutomationElement eOpt= Utils.FindElement(() => eMenu.FindFirstChild("menuUndo"));
            Assert.AreEqual(eOpt.Name , "Undo Switch to Bending");

            //close Edit menu, undo bending
            Utils.Type(Utils.KeyShort.ESCAPE);
            // Undo runs through the script interface here, not through the menu, and the menu is
            // then reopened to read the Redo item.
            Utils.RunScriptWithOutput("Flux.Undo.DoUndo(); var result =\"done\";", 5000);
            eMenu.Click(false);

            //Open Edit menu and verfy redo option
            var eOption = Utils.FindElement(() => eMenu.FindFirstChild("menuRedo"));
            Assert.AreEqual(eOption.Name, "Redo Switch to Bending");
        }

        [Test(267, "Undo/Redo should be performed by 'CTRL + Z/Y'", Type = TestType.Regression)]
        public void Test_C187402()
        {
            Utils.PerformBendTech(tData + "00.01.dxf", "120057");            

            //open Edit menu and verify undo option
            AutomationElement eMenu = Utils.MainWin.FindFirstDescendant(q => q.ByAutomationId("menuEdit"));
            eMenu.Click(false);
            AutomationElement eOpt = Utils.FindElement(() => eMenu.FindFirstChild("menuUndo"));
            Assert.AreEqual(eOpt.Name, "Undo Switch to Bending");


            //undo by 'CTRL+Z'
            Utils.Type(Utils.KeyShort.ESCAPE);
            // Escape closes the open menu first so that Ctrl+Z reaches the main window instead of
            // the menu.
            Utils.Type("z", Utils.KeyShort.CONTROL);
            eMenu.Click(false);
            var eOption = Utils.FindElement(() => eMenu.FindFirstChild("menuRedo"));
            Assert.AreEqual(eOption.Name, "Redo Switch to Bending");


            //redo by 'CTRL+Y'
            Utils.Type(Utils.KeyShort.ESCAPE);
            Utils.Type("y", Utils.KeyShort.CONTROL);
            eMenu.Click(false);
            eOption = Utils.FindElement(() => eMenu.FindFirstChild("menuRedo"));
            // After the redo, the item's label has no action name after it, so only "Redo" is
            // left; Trim removes any surrounding whitespace before the comparison.
            Assert.AreEqual(eOption.Name.Trim(), "Redo");
        }

        [Test(4514, "C39994: Flux should do undo tooling after deleting helper bend", Type = TestType.Bug)]
        public void Test_C200470()
        {
            Utils.OpenFile(Utils.tData + "C200470.fx", false);
            Utils.Type("2", null);
            //1)	Draw a segment on the work area
            Utils.MouseClick(Utils.MeasurePtToPixel(new Measure(400, 250)), false, false);
            // The element returned here is searched for the button named "Delete".
            var task = Utils.WaitForGlob(null); 
            //2)	Select [Helper bend] option on the flexible onscreen task
            task. FindFirstDescendant(q =>q.ByName("Delete")).Click(false); 
 
            //3)	Close [Flexible onscreen task]
            Utils.Type("B", null);
            //4)Press CTRL+Z
            Utils.Type("z", Utils.KeyShort.CONTROL);

            // Passes only when the crash check returns false after Ctrl+Z.
            Assert.False(Utils.FluxCrashed(true), "Utils.FluxCrashed ()");
        }
    }
}
