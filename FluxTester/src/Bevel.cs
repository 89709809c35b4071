/*
 * UI-automation tests that drive the cutting application's bevel (chamfer) tooling through panel
 * wrappers and simulated keyboard and mouse input. Each test loads a .fx cut file and opens one or
 * more LaserCutGlob panels by an integer argument. It then sets chamfer angles and depths as
 * strings, sometimes splits a contour by clicking a model point converted to screen pixels, and
 * closes the panel with Escape. Most tests end by passing TYPE and their own method name to
 * ValidateNC; the others assert on cut-step counts, a panel value or the generated NC text. The
 * constructor configures the test machine, and Dispose removes it and the temp file.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Definitions;
using FluxTester.FluxCut;
using System;
using System.Linq;
using System.Windows.Automation;
using System.Windows.Forms;
using static FluxTester.FluxCut.CutUtils;
using static FluxTester.Utils;
using static Flit.Assert;


namespace FluxTester
{
    using FlaUI.Core.AutomationElements;
    using Flit;
    using System.IO;

    /// <summary>
    /// Fixture number 1000 in module FluxCut; the test numbers below run from 1001 to 1045.
    /// Disposal undoes the machine setup done in the constructor.
    /// </summary>
    [TestFixture(1000, "Bevel cut Tests", Module = "FluxCut")]
    internal class Bevel : IDisposable
    {
        /// <summary>
        /// Used by both the constructor and Dispose, so the machine that is configured is the same
        /// one that is uninstalled.
        /// </summary>
        private const string testMachineID = "130221";
        /// <summary>
        /// Passed as the first argument to every ValidateNC call in this fixture.
        /// </summary>
        private const ECutTestType TYPE = ECutTestType.FBevel;

        /// <summary>
        /// Configures the test machine, with the two remaining arguments as empty strings.
        /// </summary>
        public Bevel() => ConfigureMachine(testMachineID, "", "");

        /// <summary>
        /// Reverses the constructor's work: uninstalls the same machine ID, then deletes the temp
        /// file.
        /// </summary>
        public void Dispose()
        {
            UninstallMachine(testMachineID);
            DeleteTempFile();
        }

        [Test(1001, "Adding V-bevel")]
        public void Test_C158195()
        {
            // ClickContour moves from the cut panel to its contour panel, ClickSplitTooling arms a
            // split, and the click at model point (150.018, 0) picks where the split happens.
            OpenCutFile("BevelNew.fx");
            LaserCutGlob cut = LaserCutGlob.Open(2);
             ContourGlob contour = cut.ClickContour();

            contour.ClickSplitTooling();
            MouseClick(MeasurePtToPixel(new Measure(150.018, 0)));
            ESC();

            // The panel is opened again after Escape closed it, and that tooling is deleted before
            // the chamfer is set on the one opened with 1.
            cut = LaserCutGlob.Open(2);
            cut.ClickDelete();

            LaserCutGlob bevel = LaserCutGlob.Open(1);
            bevel.ChamferAngle = "45";
            ESC ();

            ValidateNC (TYPE, testName: nameof (Test_C158195));
        }

        [Test(1002, "Adding Y-bevel")]
        public void Test_C158194()
        {
            OpenCutFile("YBevel.fx");
            LaserCutGlob cut = LaserCutGlob.Open(2);
            // AppRadius is zeroed before the contour is split, and microjoint is switched on for
            // the split below.
            cut.AppRadius = "0";

            ContourGlob contour = cut.ClickContour();
            contour.ClickSplitTooling();
            contour.SplitToolingMicrojoint = true;
            MouseClick(MeasurePtToPixel(new Measure(170, 0)));
            ESC();

            LaserCutGlob bevel = LaserCutGlob.Open(1);
            bevel.ChamferAngle = "45";
            ESC();

            ValidateNC(TYPE, testName: nameof (Test_C158194));
        }

        [Test(1003, "Adding DV-bevel")]
        public void Test_C158196()
        {
            OpenCutFile ("DV.fx");

            LaserCutGlob bevel = LaserCutGlob.Open(1);
            // Top and bottom chamfers share the same angle and depth (45 and 7.5). The DY test
            // below uses the same file but gives them unequal depths, 5 and 10.
            bevel.TopChamferAngle = "45";
            bevel.TopChamferDepth = "7.5";
            bevel.BottomChamferAngle = "45";
            bevel.BottomChamferDepth = "7.5";

            ESC();

            ValidateNC (TYPE, testName: nameof (Test_C158196));
        }

        [Test(1004, "Adding DY-bevel")]
        public void Test_C158197()
        {
            OpenCutFile("DV.fx");
            LaserCutGlob bevel = LaserCutGlob.Open (1);
            bevel.TopChamferAngle = "45";
            bevel.TopChamferDepth = "5";
            bevel.BottomChamferAngle = "45";
            bevel.BottomChamferDepth = "10";
            ESC();

            ValidateNC (TYPE, testName: nameof (Test_C158197));
        }

        [Test(1005, "V bevel on split contour")]
        public void Test_C200595()
        {
            OpenCutFile("DV.fx");
            LaserCutGlob cut = LaserCutGlob.Open(1);
            // The split at x = 300 is made after zeroing AppRadius on the first panel. The chamfer
            // is then applied to the panel opened with 2, which also gets AppRadius zeroed.
            cut.AppRadius = "0";
            ContourGlob contour = cut.ClickContour();

            contour.ClickSplitTooling();
            MouseClick(MeasurePtToPixel(new Measure(300, 0)));
            ESC();

            LaserCutGlob bevel = LaserCutGlob.Open (2);    
            bevel.TopChamferAngle = "45";
            bevel.TopChamferDepth  = "15";
            bevel.AppRadius = "0";
            ESC();

            ValidateNC (TYPE, testName: nameof (Test_C200595));
        }

        [Test(1008, "Change chamfer option")]
        public void Test_C201015()
        {
            OpenCutFile("DV.fx");
            LaserCutGlob cut = LaserCutGlob.Open(1);
            cut.TopChamferAngle = "45";
            cut.TopChamferDepth = "15";
            ESC();

            cut = LaserCutGlob.Open(1);
            // Two picks, each preceded by the angle to use there: 0 at the origin, then 45 at (0,
            // 300). The panel object from before the picks is reused for both.
            cut.ClickChangeChamfer();
            cut.ChamferAngle = "0";
            MouseClick(MeasurePtToPixel(new Measure(0, 0)));

            cut.ChamferAngle = "45";
            MouseClick(MeasurePtToPixel(new Measure(0, 300)));
            ESC();

            ValidateNC(TYPE, testName : nameof(Test_C201015));
        }

        [Test(1009, "Approach along the laser path")]
        public void Test_C214762()
        {
            OpenCutFile("C45399.fx");
            // Only one property is set, on a panel that is opened inline, and no Escape is sent
            // before the NC is validated. The escape-path test below follows the same pattern.
            LaserCutGlob.Open(1).KeepAppAlongBevelLaserPath = true;
            ValidateNC (TYPE, testName: nameof (Test_C214762));
        }

        [Test(1010, "Escape along the laser path")]
        public void Test_C214763()
        {
            OpenCutFile("C45399.fx");
            LaserCutGlob.Open(1).KeepEscAlongBevelLaserPath = true;
            ValidateNC (TYPE, testName: nameof (Test_C214763));
        }

        [Test(1011, "V and DV bevel")]
        public void Test_C201028()
        {
            OpenCutFile("DV.fx");
            // The combination tests put one chamfer setup on the panel opened with 0 and another
            // on the one opened with 1. Only one Escape follows, after both panels have been set.
            LaserCutGlob cut = LaserCutGlob.Open(0);
            cut.TopChamferAngle = "45";
            cut.TopChamferDepth = "15";

            LaserCutGlob bevel = LaserCutGlob.Open(1);
            bevel.TopChamferAngle = "45";
            bevel.TopChamferDepth = "5";
            bevel.BottomChamferAngle = "45";
            bevel.BottomChamferDepth = "5";
            ESC();

            ValidateNC(TYPE, testName: nameof (Test_C201028));
        }

        [Test(1012, "Use corner offset option")]
        public void Test_C201048()
        {
            OpenCutFile("DV.fx");
            
            LaserCutGlob cut = LaserCutGlob.Open(1);
            cut.TopChamferAngle = "45";
            cut.TopChamferDepth = "15";

            ESC();

            LaserCutGlob bevel = LaserCutGlob.Open(1);

            bevel.ClickChangeChamfer();

            // Zero angle and a CornerOffset of 30 are set before the pick. The pick uses the
            // three-value Measure form at (-0.41, 102, 0).
            bevel.ChamferAngle = "0";
            bevel.CornerOffset = "30";
            MouseClick(MeasurePtToPixel(new Measure(-0.41, 102, 0)));
            ESC();

            ValidateNC(TYPE, testName: nameof (Test_C201048));
        }

        [Test(1013, "V and DY bevel")]
        public void Test_C201027()
        {
            OpenCutFile("DV.fx");
            LaserCutGlob cut = LaserCutGlob.Open(0);
            cut.TopChamferAngle = "45";
            cut.TopChamferDepth = "15";

            LaserCutGlob bevel = LaserCutGlob.Open(1);
            bevel.TopChamferAngle = "45";
            bevel.TopChamferDepth = "5";
            bevel.BottomChamferAngle = "45";
            bevel.BottomChamferDepth = "10";
            ESC();

            ValidateNC(TYPE, testName: nameof (Test_C201027));
        }

        [Test(1014, "Y and DY bevel")]
        public void Test_C201029()
        {
           OpenCutFile("DV.fx");
            LaserCutGlob cut = LaserCutGlob.Open(0);
            cut.TopChamferAngle = "45";
            cut.TopChamferDepth = "7.5";

            LaserCutGlob bevel = LaserCutGlob.Open(1);
            bevel.TopChamferAngle = "45";
            bevel.TopChamferDepth = "5";
            bevel.BottomChamferAngle = "45";
            bevel.BottomChamferDepth = "10";
            ESC();
            ValidateNC(TYPE, testName: nameof (Test_C201029));
        }

        [Test(1015, "Y and DV bevel")]
        public void Test_C201030()
        {
           OpenCutFile("DV.fx");
            LaserCutGlob cut = LaserCutGlob.Open(0);
            cut.TopChamferAngle = "45";
            cut.TopChamferDepth = "7.5";

            LaserCutGlob bevel = LaserCutGlob.Open(1);
            bevel.TopChamferAngle = "45";
            bevel.TopChamferDepth = "7.5";
            bevel.BottomChamferAngle = "45";
            bevel.BottomChamferDepth = "7.5";
            ESC();

            ValidateNC(TYPE, testName:nameof (Test_C201030));
        }

        [Test(1016, "DY and DV bevel")]
        public void Test_C201031()
        {
            OpenCutFile("DV.fx");
            LaserCutGlob cut = LaserCutGlob.Open(0);
            cut.TopChamferAngle = "45";
            cut.TopChamferDepth = "5";
            cut.BottomChamferAngle = "45";
            cut.BottomChamferDepth = "10";


            LaserCutGlob bevel = LaserCutGlob.Open(1);
            bevel.TopChamferAngle = "45";
            bevel.TopChamferDepth = "7.5";
            bevel.BottomChamferAngle = "45";
            bevel.BottomChamferDepth = "7.5";
            ESC();

            ValidateNC(TYPE, testName: nameof (Test_C201031));
        }

        [Test(1017, "DY and DY bevel")]
        public void Test_C201032()
        {
            OpenCutFile("DV.fx");
            LaserCutGlob cut = LaserCutGlob.Open(0);
            cut.TopChamferAngle = "45";
            cut.TopChamferDepth = "5";
            cut.BottomChamferAngle = "45";
            cut.BottomChamferDepth = "10";

            LaserCutGlob bevel = LaserCutGlob.Open(1);
            bevel.TopChamferAngle = "45";
            bevel.TopChamferDepth = "5";
            bevel.BottomChamferAngle = "45";
            bevel.BottomChamferDepth = "10";
            ESC();

            ValidateNC(TYPE, testName: nameof (Test_C201032));
        }

        [Test(1018, "DV and DV bevel")]
        public void Test_C201033()
        {
            OpenCutFile("DV.fx");
            LaserCutGlob cut = LaserCutGlob.Open(0);
            cut.TopChamferAngle = "45";
            cut.TopChamferDepth = "7.5";
            cut.BottomChamferAngle = "45";
            cut.BottomChamferDepth = "7.5";

            LaserCutGlob bevel = LaserCutGlob.Open(1);
            bevel.TopChamferAngle = "45";
            bevel.TopChamferDepth = "7.5";
            bevel.BottomChamferAngle = "45";
            bevel.BottomChamferDepth = "7.5";
            ESC();

            ValidateNC(TYPE, testName: nameof (Test_C201033));
        }

        [Test(1019, "Y and V bevel")]
        public void Test_C201035()
        {
            OpenCutFile("DV.fx");
            LaserCutGlob cut = LaserCutGlob.Open(0);
            cut.TopChamferAngle = "45";
            cut.TopChamferDepth = "7.5";

            LaserCutGlob bevel = LaserCutGlob.Open(1);
            bevel.TopChamferAngle = "45";
            bevel.TopChamferDepth = "15";
            ESC();
           
            ValidateNC(TYPE, testName: nameof (Test_C201035));
        }


        [Test(1020, "+ve angle shows the bevel on right side")]
        public void Test_C201051()
        {
            OpenCutFile("YBevel.fx");
            LaserCutGlob tooling = LaserCutGlob.Open(1);
            // This test and the next differ only in the sign of ChamferAngle, 45 versus -45.
            tooling.ChamferAngle = "45";
            ESC();
           
            ValidateNC(TYPE, testName: nameof (Test_C201051));
        }

        [Test(1021, "-ve angle shows the bevel on right side")]
        public void Test_C201052()
        {
            OpenCutFile("YBevel.fx");
            LaserCutGlob tooling = LaserCutGlob.Open(1);
            tooling.ChamferAngle = "-45";
            ESC();

            ValidateNC(TYPE, testName: nameof (Test_C201052));
        }

        [Test(1022, "Flip beam offset option")]
        public void Test_C201050()
        {
            // This file is opened through OpenFile with the tData prefix rather than OpenCutFile.
            OpenFile(tData + "YBevel.fx");
            LaserCutGlob cut = LaserCutGlob.Open(1);
            cut.ChamferAngle = "-45";
            // With FlipBeamOffset set, Escape is sent twice: once directly through Type and once
            // through ESC().
            cut.FlipBeamOffset = true;
            
            Type(KeyShort.ESCAPE);
            ESC();
            ValidateNC(TYPE, testName: nameof (Test_C201050));
        }

        [Test(1023, "Adding microjoint option")]
        public void Test_C158199()
        {
            OpenCutFile("DV.fx");
            LaserCutGlob cut = LaserCutGlob.Open(0);
            cut.TopChamferAngle = "45";
            cut.TopChamferDepth = "5";
            ContourGlob contour = cut.ClickContour();

            contour.ClickSplitTooling();
            // MJOnOff is set on the cut panel after the split was armed from the contour panel,
            // and before the split point is clicked.
            cut.MJOnOff = true;

            MouseClick(MeasurePtToPixel(new Measure(140, 75.41, 0)));
            ESC();

            // NC is generated with false, and the text is then read from temp.txt under tempPath.
            // The test passes when that text contains G821 anywhere, with no comparison through
            // ValidateNC.
            GenerateNC(false);

            string temp = File.ReadAllText(tempPath + "temp.txt");
            True(temp.Contains("G821"), "NC output should contain G821 command (microjoint)");
        }

        [Test(1024, "Enabling work range for bevel")]
        public void Test_C201038()
        {
            OpenCutFile("DV.fx");
            LaserCutGlob cut = LaserCutGlob.Open(0);
            cut.TopChamferAngle = "45";
            cut.TopChamferDepth = "7.5";
            cut.BottomChamferAngle = "45";
            cut.BottomChamferDepth = "7.5";
            ESC();

            // Typing "n" opens the layout panel, which is then given a 4000 by 2000 sheet.
            Type("n");
            LayoutGlob layout = LayoutGlob.Open(false);
            layout.SheetWidth = "4000";
            layout.SheetHeight = "2000";
            ESC();

            // Opens settings, types 'a', and then picks Cut View inside the SheafEditor child. The
            // working-area option is clicked rather than set, so it flips whatever state it had
            // before.
            MainWin.FindFirstDescendant(a => a.ByName("settings")).Click();
            Type('a');
            AutomationElement settings = MainWin.FindFirstChild (a => a.ByAutomationId ("SheafEditor"));
            settings.FindFirstDescendant(a => a.ByName("Cut View")).Click();
            MainWin.FindFirstDescendant(a => a.ByName("Show machine working area")).Click();
            ESC();

            ValidateNC(TYPE, testName: nameof (Test_C201038));
        }

        /// <summary>
        /// Skipped via the attribute. The steps mirror Test_C201015, but the second pick uses a 30
        /// degree angle and ContinuousChamferTransition.
        /// </summary>
        [Test(1025, "Continuous transition option", Skip = true, SkipReason = "Inconsistent NC file is being produced.")]
        public void Test_C201049()
        {
            OpenCutFile("DV.fx");
            LaserCutGlob cut = LaserCutGlob.Open(1);
            cut.TopChamferAngle = "45";
            cut.TopChamferDepth = "15";
            ESC();

            cut = LaserCutGlob.Open(1);
            cut.ClickChangeChamfer();
            cut.ChamferAngle = "0";
            MouseClick(MeasurePtToPixel(new Measure(0, 0)));

            cut.ChamferAngle = "30";
            cut.ContinuousChamferTransition = true;

            MouseClick(MeasurePtToPixel(new Measure(0, 200)));
            ESC();

            ValidateNC(TYPE, testName: nameof (Test_C201049));
        }

        [Test(1032, "Adding corner treatment for bevel", Skip = true, SkipReason = "Inconsistent NC is produced (Machining time differs)")]
        public void Test_C162329()
        {
            // The loop reopens DV.fx on each pass, so every treatment starts from the same file
            // state instead of building on the previous pass.
            string[] treatments = { "Sharp corner", "Conical rounding", "Sharp corner with looping", "Rounded corner", "Conical corner" };
            for (int i = 0; i < treatments.Length; i++)
            {
                string treatment = treatments[i];
                OpenCutFile("DV.fx");
                LaserCutGlob cut = LaserCutGlob.Open(1);
                cut.TopChamferAngle = "45";
                cut.TopChamferDepth = "15";

                // Clicking a contour point brings up a panel, and WaitForGlob returns it. The next
                // two clicks choose All on this contour and Auto compute before the combo box is
                // touched.
                MouseClick(MeasurePtToPixel(new Measure(.027, 299.881, 0)));
                AutomationElement contour = WaitForGlob();
                contour.FindFirstDescendant(a => a.ByName ("All on this contour")).Click();
                contour.FindFirstChild(a => a.ByName("Auto compute")).Click();
                FlaUI.Core.AutomationElements.ComboBox comboBox = contour.FindFirstChild(a => a.ByAutomationId("CornerTreatment")).AsComboBox();
                // The presence check runs before Select, so a treatment missing from the list
                // fails the test with a message naming the check.
                True(comboBox.Items.Any(e => e.Text == treatment), "comboBox.Items.Any (e => e.Text == treatment)");
                comboBox.Select(treatment);
                comboBox.Collapse();
                ESC();

                // The treatment name is passed to ValidateNC as an extra argument alongside the
                // shared test name.
                ValidateNC(TYPE, treatment, testName: nameof (Test_C162329));
            }
        }

        [Test(1035, "Option to insert bevel")]
        public void Test_C240171()
        {
            OpenCutFile("DV.fx");
            LaserCutGlob cut = LaserCutGlob.Open(1);
            // The step count is taken before any edit. The final check expects exactly one more,
            // for example 6 before and 7 after the insert.
            int totalSteps = GetTotalCutSteps();
            cut.TopChamferAngle = "45";
            cut.TopChamferDepth = "15";

            ContourGlob contourGlob = cut.ClickContour();
            PartGlob part = contourGlob.ClickPart();
            PartInsertCutGlob insertCut = part.InsertLaserCut();
            insertCut.ChamferAngle = "45";

            // The first click is at (31, 235), then a single click and a double click both land at
            // (231, 235). ClickDone then commits the inserted cut before Escape.
            MouseClick(MeasurePtToPixel(new Measure(31, 235)));
            MouseClick(MeasurePtToPixel(new Measure(231, 235)));
            MouseClick(MeasurePtToPixel(new Measure(231, 235)), doubleClick : true);

            insertCut.ClickDone();
            ESC();

            AreEqual (totalSteps + 1, GetTotalCutSteps());
        }

        [Test(1036, "Verify cut condition persists after reverse and switch contour")]
        public void Test_C240172()
        {
            OpenCutFile("bevelopen.fx");
            // All elements are retooled before the panel is opened with 0.
            Recompute(RecomputeOption.RetoolAllElements);

            LaserCutGlob cut = LaserCutGlob.Open(0);
            cut.ChamferAngle = "45";
            cut.CutCondition = ECutCondition.Medium;
            // The condition is read back after being set to Medium. It is read again after
            // ClickReverse from the same panel object, without reopening it.
            var cutCondBefore = cut.CutCondition;
            cut.ClickReverse();

            var cutCondAfter = cut.CutCondition;
            AreEqual(cutCondBefore, cutCondAfter, "Cut condition should remain the same after reversing tooling");
        }

        [Test(1045, "Marking should not be placed on contour")]
        public void Test_C260236()
        {
            OpenCutFile("bevelopen.fx");
            LaserCutGlob cut = LaserCutGlob.Open(0);
            // The count is taken before laser marking is activated, and the check expects exactly
            // one more step after Escape.
            int totalSteps = GetTotalCutSteps();
            Tooling.ActivateLaserMarking();  
            ESC();
            AreEqual(totalSteps + 1, GetTotalCutSteps());
        }

        /// <summary>
        /// Sends a single Escape key press, used to close the open panel.
        /// </summary>
        private static void ESC() => Type(KeyShort.ESCAPE);
    }

}
