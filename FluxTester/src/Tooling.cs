/*
 * UI-automation tests drive a laser-cutting CAM application through FlaUI. Each test opens a part
 * file, changes tooling or settings with keystrokes and clicks on automation elements, and then
 * checks the result against expected text under the test-data folder. The checks run through a few
 * shared helpers: CheckLaserCutProfile dumps the tool-path polylines by script, CheckNC and
 * CutUtils.ValidateNC compare generated NC output, and CheckCutCondition and CheckPierceCondition
 * read a condition name back by script. LaserCutGlobForPart and OpenLaserCAMSettings first bring
 * the UI into a known state, and most helpers search the element tree they return. Order matters
 * throughout: a glob or settings panel must be open before its children are searched, and Escape
 * closes it before the next check reads the part. The constructor installs machines before the
 * tests run, and Dispose removes temp text files and the standard machine.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Definitions;
using FlaUI.Core.Conditions;
using FlaUI.Core.WindowsAPI;
using FlaUI.Core.Input;
using System.Drawing;
using System.Collections.Frozen;
using System.Collections.Generic;
using System;
using System.IO;
using System.Threading;
using Flit;
using FluxTester;
using System.Linq;
using System.Globalization;
using FluxTester.FluxCut;

namespace FluxTester{
/// <summary>
///  Tests for selecting the type cutting and pierce
/// </summary>
[TestFixture(1502, "Laser Tooling Tests", Module = "FluxCut")]
class Tooling {

    /// <summary>
    /// The three file-name constants are also case labels in the switch in LaserCutGlobForPart,
    /// which maps each one to a fixed model-space click point on that part. If a constant points at
    /// a different file, those coordinates must still land on the new geometry.
    /// </summary>
    const string fxFile = "123.fx";

    /// <summary>
    /// EditScrapTooling always finds its glob through this file's click point, so callers must have
    /// this part open before using it.
    /// </summary>
    const string fxFileWithInnerContour = "InnerContour.fx";
    /// <summary>
    /// In LaserCutGlobForPart this file maps to click point (0.5, 0, 0), so its small circle must
    /// pass through that point.
    /// </summary>
    const string fxFileWithsmallcircle = "smallcircle.fx";

    /// <summary>
    /// Passed as the test type to CutUtils.ValidateNC by the newer NC tests. The split-tooling
    /// tests pass the same enum value written out in full.
    /// </summary>
    readonly CutUtils.ECutTestType type = CutUtils.ECutTestType.FTooling;

    /// <summary>
    /// Runs before the tests and installs two machines. Dispose uninstalls only the standard one.
    /// </summary>
    public Tooling()
    {
        Utils.ConfigureMachine (CutUtils.StdCutMachineID, "", "");
        Utils.ConfigureMachine ("130167", "", ""); // Second machine setup for tests
    }

    public void Dispose ()
    {
        // Removes every temp-folder file whose path contains ".txt", which includes the temp.txt
        // written by CheckNC and the history dump. This is a substring test, so a name such as
        // "x.txt.bak" is removed as well.
        foreach (string file in Directory.GetFiles (Utils.tempPath)) {
            if (file.Contains (".txt")) File.Delete (file);
        }
        Utils.UninstallMachine (CutUtils.StdCutMachineID);
    }

	/// <summary>
	/// Changing the tooling direction of the laser cut tool path
	/// </summary>
	[Test (1519, "Changing the tooling direction of the part")]
	public void C150616()
	{
        Utils.OpenFile (Utils.tData + fxFile);

        // The pause gives the opened document time to load before the keystroke reaches it.
        Thread.Sleep (500);
        Utils.Type ("l"); // Create laser cut tool path

        // The baseline profile is taken before reversing. LaserCutGlobForPart then types 'l' again
        // and clicks the part to open its glob.
        CheckLaserCutProfile ("C150616", "test_normalProfile");
        AutomationElement laserCutGlob = LaserCutGlobForPart(fxFile);
        // A descendant search is used because the Reverse button is not a direct child of the
        // glob.
        laserCutGlob.FindFirstDescendant(c => c.ByName("Reverse")).Click();

        CheckLaserCutProfile("C150616", "test_reversedProfile");
	}

    /// <summary>
    /// Changing the cutting condition
    /// </summary>
    [Test (1520, "Changing the cutting condition")]
    public void C122143 ()
    {
        Utils.OpenFile (Utils.tData + fxFile);

        // On each pass the type is chosen in the glob's second combo box and then read back from
        // step 0. CheckCutCondition turns spaces into hyphens, so "Dot mark" is expected as
        // "Dot-mark".
        foreach (string type in new[] { "Small", "Medium", "Large", "Mark", "Vaporize", "Dot mark" }) {
            // No glob is passed, so each pass reopens the glob through
            // LaserCutGlobForPart(fxFile).
            ChangeCutTypeTo (type);
            CheckCutCondition (type, 0);
        }
    }

    /// <summary>
    /// Changing the pierce condition
    /// </summary>
    [Test (1521, "Changing the pierce condition")]
    public void C122144 ()
    {
        Utils.OpenFile (Utils.tData + fxFile);

        // CheckPierceCondition maps these names before comparing: "Mark" is expected as "MarkPt"
        // and "None" as an empty string.
        foreach (string type in new[] { "Normal", "Gentle", "Mark", "None" }) {
            ChangePierceTypeTo (type);
            CheckPierceCondition (type, 0);
        }
    }

    /// <summary>
    /// Changing the approach parameters
    /// </summary>
    [Test (1522, "Changing the approach parameters")]
    public void C122145 ()
    {
        Utils.OpenFile (Utils.tData + fxFile);

        AutomationElement laserCutGlob = LaserCutGlobForPart(fxFile);

        // The variable holds the AppAngle box. It is set to 90 here for the dimple case and reused
        // as the angle input inside the loop.
        TextBox lenBox = laserCutGlob.FindFirstChild ("AppAngle").AsTextBox ();
        lenBox.Text = "90";

        // Both conditions must match, so an element with automation id Dimple but a class other
        // than CheckBox is not taken.
        CheckBox dimpleChkBox = laserCutGlob.FindFirstChild (e => e.ByAutomationId("Dimple").And (e.ByClassName ("CheckBox"))).AsCheckBox ();
        dimpleChkBox.ToggleState = ToggleState.On;

        CheckLaserCutProfile ("C122145", "test_DimpleApproach");
        // Dimple is switched off before the loop, so the four cases differ only in length, radius
        // and angle.
        dimpleChkBox.ToggleState = ToggleState.Off;

        // Each step adds 3 to length and radius and 60 to the angle. This gives (0,0,0), (3,3,60),
        // (6,6,120) and (9,9,180), which are compared with test_ApproachCase0 to
        // test_ApproachCase3.
        for (int lenLst = 0, radLst = 0, angleLst = 0, i = 0; i < 4; i++) {
            laserCutGlob.FindFirstChild ("AppLength").AsTextBox ().Text = lenLst.ToString ();
            laserCutGlob.FindFirstChild ("AppRadius").AsTextBox ().Text = radLst.ToString ();
            lenBox.Text = angleLst.ToString ();
            // Tab moves focus off the last edited box before the profile is read.
            Utils.Type (Utils.KeyShort.TAB);

            CheckLaserCutProfile ("C122145", "test_ApproachCase" + i.ToString ());

            lenLst += 3;
            radLst += 3;
            angleLst += 60;
        }
    }

    /// <summary>
    /// Changing the withdrawal parameters
    /// </summary>
    [Test (1523, "Changing the withdrawal parameters")]
    public void C122162 ()
    {
        Utils.OpenFile (Utils.tData + fxFile);

        AutomationElement laserCutGlob = LaserCutGlobForPart(fxFile);

        // The approach angle is set to 90 here; the loop below edits only the withdrawal boxes.
        TextBox lenBox = laserCutGlob.FindFirstChild ("AppAngle").AsTextBox ();
        lenBox.Text = "90";

        int lenLst = 0, radLst = 0, angleLst = 0;
        for (int i = 0; i < 4; i++) {
            
            // EscapeOnOff is clicked only on the first pass, so later passes keep whatever state
            // that one click produced.
            if (i == 0) laserCutGlob.FindFirstChild ("EscapeOnOff").Click();

            laserCutGlob.FindFirstChild ("EscLength").AsTextBox ().Text = lenLst.ToString ();
            laserCutGlob.FindFirstChild ("EscRadius").AsTextBox ().Text = radLst.ToString ();
            laserCutGlob.FindFirstChild ("EscAngle").AsTextBox ().Text = angleLst.ToString ();

            // The withdrawal values follow the same sequence as the approach test: (0,0,0),
            // (3,3,60), (6,6,120), (9,9,180) for cases 0 to 3.
            CheckLaserCutProfile ("C122162", "test_EscapeCase" + i.ToString ());

            lenLst += 3;
            radLst += 3;
            angleLst += 60;
        }
    }
    

    /// <summary>
    /// Adding microjoint should remove scrap tooling
    /// </summary>
    [Test (1525, "Adding microjoint removed scrap tooling")]
    public void C150731()
    {
        Utils.OpenFile (Utils.tData + fxFileWithInnerContour);

        // Scrap tooling is created first, so the microjoint added below is checked against a part
        // that already has scrap cuts.
        EditScrapTooling (true);
        CheckLaserCutProfile ("C150731", "test_WithScrap");

        AutomationElement laserCutGlob = LaserCutGlobForPart(fxFileWithInnerContour);
        // The Contour header opens the contour section. Add is then searched among all descendants
        // because it sits inside that section.
        laserCutGlob.FindFirstChild (c => c.ByName ("Contour")).Click ();
        laserCutGlob.FindFirstDescendant (c => c.ByName ("Add")).Click ();

        CheckLaserCutProfile("C150731", "test_WithMicroJoint");
    }

    /// <summary>
    /// Adding and deleting scrap tooling
    /// </summary>
    [Test (1526, "Adding and deleting scrap tooling")]
    public void C123179()
    {
        Utils.OpenFile (Utils.tData + fxFileWithInnerContour);

        EditScrapTooling (true);

        CheckLaserCutProfile ("C123179", "test_CreateSrap");

        // This 'l' comes before the delete. EditScrapTooling also types 'l' itself through
        // LaserCutGlobForPart.
        Utils.Type ('l');

        EditScrapTooling (false);

        CheckLaserCutProfile ("C123179", "test_DeleteScrap");
    }

    /// <summary>
    /// Adding microjoints
    /// </summary>
    [Test (1527, "Adding microjoints")]
    public void C150730()
    {
        Utils.OpenFile (Utils.tData + fxFile);

        AutomationElement laserCutGlob = LaserCutGlobForPart(fxFile);
        laserCutGlob.FindFirstChild (c => c.ByName ("Contour")).Click ();
        // The pause lets the contour section appear before its buttons are searched.
        Thread.Sleep (500);

        // If Add cannot be found, the Microjoints section is taken as collapsed and its header is
        // clicked to open it.
        if (laserCutGlob.FindFirstDescendant (c => c.ByName ("Add")) == null)
            laserCutGlob.FindFirstChild (c => c.ByName ("Microjoints")).Click ();

        // Remove All sets a known starting point of zero microjoints for the first profile.
        laserCutGlob.FindFirstDescendant (c => c.ByName ("Remove All")).Click ();
        CheckLaserCutProfile("C150730", "test_WithNoMJ");

        // Five clicks on Add, so the expected file holds the profile with five microjoints.
        for (int i = 0; i < 5; i++)
            laserCutGlob.FindFirstDescendant (c => c.ByName ("Add")).Click ();
        // Escape closes the glob before the profile script reads the part.
        Utils.Type (Utils.KeyShort.ESCAPE);

        CheckLaserCutProfile("C150730", "test_With5MJ");
    }

    /// <summary>
    /// Opening and closing the laser cut edit dialog
    /// </summary>
    [Test (3511, "Open and Closing laser cut edit dialog")]
    public void C122142()
    {
        Utils.OpenFile (Utils.tData + fxFile);

        Utils.Type ('l');

        // Clicking model point (153.946, 91.549) on the tooled part should open the Laser Cut
        // glob.
        Utils.MouseClick (Utils.MeasurePtToPixel (new (153.946, 91.549, 0)));
        Assert.IsNotNull (Utils.MainWin.FindFirstDescendant (e => e.ByName ("Laser Cut")), "Laser cut glob did not open");

        Utils.Type (Utils.KeyShort.ESCAPE);
        // After Escape, no element named Laser Cut may remain anywhere under the main window.
        Assert.True (Utils.MainWin.FindFirstDescendant (e => e.ByName ("Laser Cut")) == null, "Utils.MainWin.FindFirstDescendant (e => e.ByName (\"Laser Cut\")) is null");
    }

	/// <summary>
	/// Changing the tooling direction of the laser cut tool path for open polylines
	/// </summary>
	[Test (2524, "Cut/Mark open polyline backwards ", Type = TestType.NewTest)]
    public void Test_C168079()
	{
        Utils.OpenFile (Utils.tData + "OpenPolyline.fx");
        Utils.Type ('l');

        // The forward-direction profile is captured before the setting changes.
        CheckLaserCutProfile ("C168079", "test_FWdirection");

        // The checkbox is clicked once, which changes the stored direction. Escape then closes the
        // settings panel before the profile is read again.
        OpenLaserCAMSettings().FindFirstChild (c => c.ByName ("Cut/Mark open polylines backwards")).Click ();
        Utils.Type (Utils.KeyShort.ESCAPE);

        CheckLaserCutProfile("C168079", "test_BWdirection");
	}

    /// <summary>
    /// Process for open polylines
    /// </summary>
    [Test (2525, "Process for open polylines", Type = TestType.NewTest)]
    public void Test_C200388()
	{
        // The two arrays are paired by index: None expects an empty name, Mark expects "Mark", and
        // both Cut and Based on layer expect "Large".
        string[] openProcessTypes = new[] { "None", "Mark", "Cut", "Based on layer" };
        string[] expectedCutCond = new[] { "", "Mark", "Large", "Large" };

        Utils.OpenFile (Utils.tData + "OpenPolyline.fx");
        Utils.Type ('l');
        // The settings panel stays open for all four passes, so each choice is read while the
        // panel is still shown.
        AutomationElement laserCutSettings = OpenLaserCAMSettings();

        for (int i = 0; i < 4; i++) {   
            laserCutSettings.FindFirstChild ("OpenPlineProcess").AsComboBox().Select (openProcessTypes[i]);
            // The condition is read from step index 1, not step 0.
            CheckCutCondition (expectedCutCond[i], 1);
        }

        // The panel was left open by the loop, so it is closed with its own close button.
        Utils.MainWin.FindFirstChild ("SheafEditor").FindFirstChild ("cCloseBtn").Click ();
    }

    /// <summary>
    /// Allow approach that is more than 0.5 distance to opposite side
    /// </summary>
    [Test (2526, "Allow approach that is more than 0.5 distance to opposite side", Type = TestType.NewTest)]
    public void Test_C200390()
    {
        Utils.OpenFile (Utils.tData + "InnerContours3.fx");
        // This is the baseline profile before the approach length or the setting change.
        CheckLaserCutProfile ("C200390", "test_Before0.5Approach");

        Utils.Type (Utils.KeyShort.ESCAPE);
        // This file has no entry in the switch, so the glob is opened by clicking the default-case
        // point (50.15, 46.54). The approach length there is set to 25.
        LaserCutGlobForPart(x: 50.15, y: 46.54).FindFirstChild ("AppLength").AsTextBox ().Text = "25";

        // The option is enabled after the long approach is entered, and the second profile shows
        // the effect.
        OpenLaserCAMSettings().FindFirstChild (c =>  c.ByName ("Allow approach that is more than 0.5 distance to opposite side")).Click ();
        Utils.Type (Utils.KeyShort.ESCAPE);

        CheckLaserCutProfile ("C200390", "test_After0.5Approach");
    }
    
    /// <summary>
    ///  Corner processing - Cool at corner where rounding/looping is not possible
    /// </summary>
    [Test (2527, "Corner processing - Cool at corner where rounding/looping is not possible", Type = TestType.NewTest)]
    public static void Test_C200394()
	{
        Utils.OpenFile (Utils.tData + "InnerContours3.fx");

        // There are two passes. Pass 0 leaves the cool option as it is, and pass 1 clicks it once.
        // Both set the second text box to 5 and are compared with test_cool1 and test_cool2.
        for (int i = 0 ; i < 2; i++) {
            AutomationElement settingsScroll = OpenLaserCAMSettings();

            if (i == 1) settingsScroll.FindFirstChild (c => c.ByName ("Cool at corners where rounding/looping is not possible")).Click ();
            // Index 1 picks the second text box in the settings panel in tree order. Adding or
            // reordering boxes in that panel shifts which field is edited.
            settingsScroll.FindAllChildren (c => c.ByClassName ("TextBox"))[1].AsTextBox ().Text = "5";
            Utils.Type (Utils.KeyShort.ESCAPE);
            Utils.Type ('k');
            // The one-second pause gives the 'k' view time to open before its settings are reset
            // and edited.
            Thread.Sleep (1000);

            LTT.GeneralSettings.ResetLTTSettings ();

            // This walks to the third child of the editor and selects None in its second combo
            // box. Both positions are fixed indexes into the current layout.
            Utils.FindElement (() => Utils.MainWin.FindFirstChild ("SheafEditor"))
            .FindChildAt (2)
            .FindAllChildren (a => a.ByClassName ("ComboBox"))[1]
            .AsComboBox ()
            .Select("None");
            Utils.Type (Utils.KeyShort.ESCAPE);
            Thread.Sleep (200);
            Utils.Type (Utils.KeyShort.ESCAPE);

            // Every element is retooled before the NC is built, so the NC reflects the settings
            // changed above.
            Nesting.Recompute (Nesting.RecomputeOption.RetoolAllElements);

            CheckNC ("C200394", "test_cool" + (i + 1));
        }
    }
    
    /// <summary>
    /// Scrap cutting - Approach length for separating cut
    /// </summary>
    [Test (2528, "Scrap cutting - Approach length for separating cut", Type = TestType.NewTest)]
    public void Test_C200395()
	{
        Utils.OpenFile (Utils.tData + fxFileWithInnerContour);

        AutomationElement settingsScroll = OpenLaserCAMSettings();
        // Text box 5 of the settings panel is set to 25 before scrap tooling is created, so the
        // separating cut uses the new value.
        settingsScroll.FindAllChildren (c => c.ByClassName ("TextBox"))[5].AsTextBox ().Text = "25";
        Utils.Type (Utils.KeyShort.ESCAPE);

        EditScrapTooling (true);

        CheckLaserCutProfile ("C200395", "test_ScrapAppLength");
    }
    
    /// <summary>
    /// Scrap cutting - Scrap grid width
    /// </summary>
    [Test (2529, "Scrap cutting - Scrap grid width", Type = TestType.NewTest)]
    public void Test_C200398()
	{
        Utils.OpenFile (Utils.tData + fxFileWithInnerContour);

        AutomationElement settingsScroll = OpenLaserCAMSettings();
        // This is the same pattern as the approach-length test, with text box 4 set to 25 instead
        // of box 5.
        settingsScroll.FindAllChildren (c => c.ByClassName ("TextBox"))[4].AsTextBox ().Text = "25";
        Utils.Type (Utils.KeyShort.ESCAPE);

        EditScrapTooling (true);

        CheckLaserCutProfile ("C200398", "test_ScrapGrid");
    }

    /// <summary>
    /// Flux should recognize countersink curves automatically and assign outer contour to 'forming footprint' layer when laser tech is created
    /// </summary>
    [Test (2539, "Flux should recognize countersink curves automatically and assign outer contour to 'forming footprint' layer when laser tech is created", Type = TestType.NewTest)]
    public void Test_C145702()
    {
        Utils.OpenFile (Utils.tData + "countersink.geo");

        Point p1 = Utils.MeasurePtToPixel (new (31.102, 7.319, 0));
        Utils.MouseClick (p1);
        // Before laser tooling exists, the clicked entity's glob must have no Layer control.
        Assert.True (Utils.MainWin.FindFirstChild ("Glob").FindFirstChild (c => c.ByName ("Layer")) == null, "Utils.MainWin.FindFirstChild (\"Glob\").FindFirstChild (c => c.ByName (\"Layer\")) is null");
        Utils.Type('l');
        OpenLaserCAMSettings ().FindFirstChild (c => c.ByName ("Mark forming footprint")).Click ();
        Utils.Type (Utils.KeyShort.ESCAPE);

        Utils.Type ('r');
        Utils.Type ('a');

        Utils.MouseClick (p1);
        // Step 0 is expected to carry the Mark condition after the footprint setting is enabled.
        CheckCutCondition ("Mark");
        Utils.Type ('2');
        Utils.MouseClick (Utils.MeasurePtToPixel (new (31.091, 7.323, 0)));
        // After the click at (31.091, 7.323) the glob's Layer combo box must show Footprint as its
        // selected item.
        Assert.AreEqual (Utils.WaitForGlob().FindFirstChild ("Layer")
            .AsComboBox().SelectedItem.Name, "Footprint");
    }

    /// <summary>
    /// Adding microjoints
    /// </summary>
    [Test (3512, "Creating and deleting Microjoints")]
    public void C122167()
    {
        Utils.OpenFile (Utils.tData + fxFile);

        Utils.Type ('l');

        AutomationElement laserCutGlob = LaserCutGlobForPart (fxFile);
        laserCutGlob.FindFirstChild (c => c.ByName ("Contour")).Click ();
        // This is the same expand-if-missing check as in the microjoint test: the Microjoints
        // header is clicked only when Add is not found.
        if (laserCutGlob.FindFirstDescendant (c => c.ByName ("Add")) == null)
            laserCutGlob.FindFirstChild (c => c.ByName ("Microjoints")).Click ();
        laserCutGlob.FindFirstDescendant (c => c.ByName ("Add")).Click ();

        // This is the NC with one added microjoint.
        CheckNC ("C122167", "addedmicrojointnc");

        // The file is opened again so the Reduce case starts from the unedited part.
        Utils.OpenFile (Utils.tData + fxFile);

        Utils.Type ('l');

        AutomationElement laserCutGlob2 = LaserCutGlobForPart (fxFile);
        laserCutGlob2.FindFirstChild (c => c.ByName ("Contour")).Click ();
        laserCutGlob2.FindFirstDescendant (c => c.ByName ("Reduce")).Click ();

        CheckNC ("C122167", "removedmicrojointnc");
    }

    /// <summary>
    /// Setting to control when point entities should be tooled or ignored
    /// </summary>
    [Test(3513, "Setting to control when point entities should be tooled or ignored")]
    public void C145687()
    {
        // Each pass reopens the file, so each NC shows only one option. The option text is also
        // the expected file name.
        string[] processes = new[] { "None", "Points on polylines", "All" };

        for (int i = 0; i < 3; i++) {
            Utils.OpenFile (Utils.tData + "pointsTobeIgnored1.fx");

            Utils.Type ('l');

            Utils.MainWin.FindFirstDescendant (a => a.ByName ("settings")).Click ();
            Utils.MainWin.FindFirstDescendant (a => a.ByName ("A  Cut Settings")).Click ();

            ComboBox combo = Utils.MainWin.FindFirstDescendant ("PointEntitiesToSkip").AsComboBox ();
            // Select returns the matching item, which is then clicked to confirm the choice.
            combo.Select (processes[i]).Click ();

            Utils.Type (Utils.KeyShort.ESCAPE);

            Nesting.Recompute (Nesting.RecomputeOption.RetoolAllElements);
            CheckNC ("C145687", processes[i]);
        }
    }

    /// <summary>
    /// Point operation in laser cut glob
    /// </summary>
    [Test (3514, "Laser cut glob - 'To point operation'")]
    public void C145682()
    {
        Utils.OpenFile (Utils.tData + "samplepart.fx");
        Utils.Type ('k');
        // The text boxes come from the first page of the laser page view's tab control, in tree
        // order. Indexes 3 and 5 below rely on that order.
        AutomationElement[] textbox = Utils.MainWin.FindFirstDescendant (e => e.ByClassName ("LaserPageView"))
            .FindFirstChild (e => e.ByClassName ("TabControl")).FindFirstChild ().FindAllChildren (a => a.ByClassName ("TextBox"));

        // Setting the values of DUSPlMin and DUSPlMax to 2 or more 
        textbox[3].AsTextBox ().Text = "2";
        textbox[5].AsTextBox ().Text = "2";
        
        Utils.Type (Utils.KeyShort.ESCAPE);

        // The settings above are edited first, and the small-circle part is opened afterwards.
        Utils.OpenFile (Utils.tData + fxFileWithsmallcircle);

        
        Utils.Type ('l');
        Utils.ZoomScene (0, 0, 0, 0.5);
        // The glob opens by clicking model point (0.5, 0, 0), which is this file's entry in the
        // switch.
        AutomationElement laserCutGlob = LaserCutGlobForPart (fxFileWithsmallcircle);
        AutomationElement toPointOp = laserCutGlob.FindFirstDescendant (a => a.ByName ("To Point Operation"));

        Assert.IsNotNull (toPointOp, "To Point Operation button not found");
        toPointOp.Click ();
        // After switching to a point operation, the glob must show a Point Cut element.
        Assert.IsNotNull (laserCutGlob.FindFirstDescendant (a => a.ByName ("Point Cut")), "Point Cut glob not found");

        // Switching back to a path operation must bring the Laser Cut element back.
        laserCutGlob.FindFirstDescendant (a => a.ByName ("To Path Operation")).Click ();
        Assert.IsNotNull (laserCutGlob.FindFirstDescendant (a => a.ByName ("Laser Cut")), "Laser Cut glob not found");
    }

    /// <summary>
    /// Flux should display 'mark forming footprint' setting in Laser CAM -> Cutting section
    /// </summary>
    [Test (3515, "Flux should display 'mark forming footprint' setting in Laser CAM -> Cutting section")]
    public void C145706()
    {
        Utils.OpenFile (Utils.tData + "F001.fx");
        // A short pause follows each keystroke so the UI can react before the next key.
        Thread.Sleep (500);
        Utils.Type ("w");
        Thread.Sleep (500);
        Utils.Type ("s");
        Thread.Sleep (500);
        Utils.Type ("2");
        Thread.Sleep (500);
        Utils.Type ("l");
        Thread.Sleep (500);


        Utils.Type (Utils.KeyShort.ESCAPE);
        Thread.Sleep (500);
        AutomationElement mainWin = Utils.MainWin;
        // Settings are opened from the main window after Escape has closed whatever the keystrokes
        // left open.
        Utils.MainWin.FindFirstDescendant (a => a.ByName ("settings")).Click ();
        mainWin.FindFirstDescendant (a => a.ByName ("A  Cut Settings")).Click ();

        mainWin.FindFirstDescendant (a => a.ByName ("Laser CAM").And (a.ByClassName ("TextBlock"))).Click ();

        // The setting must exist under the Laser CAM page before it is clicked.
        Assert.IsNotNull (mainWin.FindFirstDescendant (a => a.ByName ("Mark forming footprint")), "Mark forming footprint setting not found");
        mainWin.FindFirstDescendant (a => a.ByName ("Mark forming footprint")).Click ();
        Utils.Type (Utils.KeyShort.ESCAPE);

        Utils.Type ('r');
        Utils.Type ('a');
        CheckLaserCutProfile ("C145706", "test_MarkFormingFootprint");
    }

    /// <summary>
    /// Pie strategy - Scrap smaller circles should generate pie cut for diameter < 5mm
    /// </summary>
    [Test (3522, "Pie strategy for cutting circular slugs")]
    public void C145732()
    {
        Utils.OpenFile (Utils.tData + "pieStrategy.fx");
        // PieStrategy sets up the Laser CAM pie options before the profile is compared.
        PieStrategy ();
        CheckLaserCutProfile ("C145732", "test_PieStrategy");
    }

    /// <summary>
    /// Pie strategy - Creating scrap tooling for a hole with pie cut
    /// </summary>
    [Test (3523, "Flux should delete the pie cut when scrap tooling is created for a hole with pie cut")]
    public void C145734()
    {
        Utils.OpenFile (Utils.tData + "pieStrategySample.fx");
        PieStrategy ();
        CheckLaserCutProfile ("C145734", "test_PieStrategy");
        // The named argument selects this file's switch entry, click point (55.511, 73.135).
        AutomationElement laserCutGlob = LaserCutGlobForPart (partFileName: "pieStrategySample.fx");
        laserCutGlob.FindFirstChild (c => c.ByName ("Contour")).Click ();

        AutomationElement glob = Utils.WaitForGlob ();
        const string option = "Create Scrap Tooling";
        // If the create option is not visible, the Scrap header is clicked to open that section
        // first.
        if (glob.FindFirstDescendant (c => c.ByName (option)) == null)
            glob.FindFirstChild (c => c.ByName ("Scrap")).Click ();

        glob.FindFirstDescendant (c => c.ByName (option)).Click ();
        
        // The second profile is taken after scrap tooling is created on the hole that had the pie
        // cut.
        CheckLaserCutProfile ("C145734", "test_PieStrategyScrapCut");
    }

    /// <summary>
    /// Scrap splitting - with microjoint
    /// </summary>
    [Test (3540, "Split tooling with microjoints", Type = TestType.NewTest, Skip = true, SkipReason = "NC Variation in a parameter at the 2nd decimal place")]
    public void Test_C200953()
    {
        // Each split position starts from a freshly opened part, so earlier splits do not change
        // later cases.
        OpenSplitToolingWithMicrojoint ();

        SplitTooling (0.5);
        CutUtils.ValidateNC (CutUtils.ECutTestType.FTooling, "splittoolingwithmicrojoint_start", "Test_C200953", false);

        OpenSplitToolingWithMicrojoint();
        // The end lie is the closed polyline's Count. If it were 8, the five positions would be
        // 0.5, 7.95, 4, 0.01 and 7.99.
        SplitTooling (GetClosedPlineEndLie() - 0.05);
        CutUtils.ValidateNC (CutUtils.ECutTestType.FTooling, "splittoolingwithmicrojoints_end", "Test_C200953", false);

        OpenSplitToolingWithMicrojoint();
        SplitTooling (GetClosedPlineEndLie() / 2);
        CutUtils.ValidateNC (CutUtils.ECutTestType.FTooling, "splittoolingwithmicrojoints_middle", "Test_C200953", false);

        OpenSplitToolingWithMicrojoint();
        SplitTooling (0.01);
        CutUtils.ValidateNC (CutUtils.ECutTestType.FTooling, "splittoolingwithmicrojoints_closetostart", "Test_C200953", false);

        OpenSplitToolingWithMicrojoint();
        SplitTooling(GetClosedPlineEndLie() - 0.01);
        CutUtils.ValidateNC (CutUtils.ECutTestType.FTooling, "splittoolingwithmicrojoints_closetoend", "Test_C200953", false);
    }

    /// <summary>
    /// Adding machine from the database
    /// </summary>
    [Test (3542, "Adding machine from the database", Type = TestType.NewTest)]
    public void Test_C201016()
    {
        string machineID = "130166";
        CutUtils.OpenCutFile (fxFile);

        AutomationElement main = Utils.MainWin;
        Utils.Type ('w');
        Thread.Sleep (500);
        Utils.Type ('2');
        Thread.Sleep (500);
        Utils.Type (Utils.KeyShort.ESCAPE);

        Utils.Type("d");
        Utils.Type ("b");

        // FindElement is given a function that it calls to look up the database dialog by name.
        AutomationElement machineDB = Utils.FindElement (() => Utils.MainWin.FindFirstChild (a => a.ByName ("MachineDBDlg")));
        TextBox searchBox = machineDB.FindFirstChild (a => a.ByClassName ("FXSearchBox")).FindFirstChild (a => a.ByClassName ("TextBox")).AsTextBox ();
        searchBox.Text = machineID;
        AutomationElement frame = machineDB.FindFirstChild ("cInstalledFrame");

        // An installed entry with this id is searched only inside the installed frame.
        AutomationElement machineAlreadyInstalled = frame
            .FindFirstChild (a => a.ByName (machineID));
        if (machineAlreadyInstalled != null) { // Remove machine from installed list to reset to ready to install stage
            machineAlreadyInstalled.Click ();

            machineDB.FindFirstChild ("cRemove").Click ();
            // Removing the machine must bring up a Remove Machine confirmation. Clicking Yes must
            // then take the entry out of the installed frame.
            Assert.IsNotNull (machineDB.FindFirstDescendant (a => a.ByName ("Remove Machine")).Parent, "Confirmation dialog doesn't appear");

            machineDB.FindFirstChild ().FindFirstChild (a => a.ByName ("Yes")).Click ();
            Assert.True (frame.FindFirstChild (a => a.ByName (machineID)) == null, "installedFrame.FindFirstChild (a => a.ByName (machineID)) == null");
        }

        // The machine is found by its display name anywhere under the dialog.
        AutomationElement machine = machineDB.FindFirstDescendant (a => a.ByName ("TruLaser 1030 Basic Edition (L99 A0206) TruFiber-3kW"));
        Assert.IsNotNull (machine, "Machine not found");
        machine.Click ();

        AutomationElement installBtn = machineDB.FindFirstChild ("cInstall");
        // The install button must be enabled once a machine not yet installed is selected.
        Assert.True (installBtn.IsEnabled, "installBtn.IsEnabled");
        installBtn.Click ();

        // Collects the text of every text block in the installed frame. The id must appear among
        // them after the install.
        var hasAdded = frame.FindAllChildren (a => a.ByClassName ("TextBlock")).Select (e => e.Name);
        Assert.True(hasAdded.Contains(machineID), "Machine not installed");

        Utils.Type (Utils.KeyShort.ESCAPE);

        Utils.Type ('w');
        Thread.Sleep (500);
        var nodes = main.FindFirstChild ("WorkflowPanel").FindAllChildren (a => a.ByClassName ("Image"));

        // Index 4 picks the fifth image node in the workflow panel. The list that opens is then
        // searched for the new machine's entry.
        nodes[4].Click ();
        main.FindFirstChild ().FindFirstChild (a => a.ByClassName ("ScrollViewer")).FindFirstChild (a => a.ByName ("130166. L99_1030-3kW")).Click ();
        // The workflow panel must then show a Laser Tech node naming the installed machine.
        Assert.IsNotNull (main.FindFirstChild ("WorkflowPanel").FindFirstChild (a => a.ByName ("Laser Tech\nL99_1030-3kW")), "Wrong machine has been selected");

        CutUtils.ValidateNC (CutUtils.ECutTestType.FTooling, "newmachine", "Test_C201016", false);
        Utils.ResetFluxData (false);
        Utils.ForceCloseFlux ();
    }
    
    /// <summary>
    /// Cloning the laser page
    /// </summary>
    [Test (3543, "Cloning the laser page", Type = TestType.NewTest)]
    public void Test_C201018()
    {
        const string clonedLTTName = "CLONEDLTT";
        CutUtils.OpenCutFile (fxFile);

        AutomationElement main = Utils.MainWin;
        // CloneLaserPage returns text that must contain the cloned name.
        Assert.True (CutUtils.CloneLaserPage (clonedLTTName).Contains(clonedLTTName), "Laser page not cloned");

        AutomationElement docsPanel = main.FindFirstChild ("DocsPanel");
        var a = docsPanel.FindAllChildren (a => a.ByClassName ("TextBlock"));
        // The click lands 100 pixels right of the last text block in the docs panel, not on the
        // block itself.
        Point point = a[a.Length - 1].GetClickablePoint ();
        Utils.MouseClick (new Point (point.X + 100, point.Y));
        Thread.Sleep (1000);

        // First throws if no entry in the scroll viewer has a name containing the cloned name.
        var toClick = main.FindFirstChild().FindFirstChild (a => a.ByClassName ("ScrollViewer")).FindAllChildren ().First (a => a.Name.Contains (clonedLTTName));
        toClick.Click ();
        Thread.Sleep (1000);

        CutUtils.ValidateNC (CutUtils.ECutTestType.FTooling, "clonedLTT", "Test_C201018", false);

        Utils.ResetFluxData (false);
        Utils.ForceCloseFlux ();
    }

    /// <summary>
    /// Adding alias to existing material
    /// </summary>
    [Test (3544, "Adding alias to existing material", Type = TestType.NewTest)]
    public void Test_C201019()
    {
        string aliasName = "ALIASMaterial";
        CutUtils.OpenCutFile (fxFile);

        AutomationElement main = Utils.MainWin;
        Utils.Type ('w');
        Thread.Sleep (500);
        Utils.Type ('2');
        Thread.Sleep (500);
        Utils.Type (Utils.KeyShort.ESCAPE);

        Utils.Type ("d");
        Utils.Type ("a");
        AutomationElement matlEditor = Utils.FindElement (() => main.FindFirstChild (a => a.ByName ("MatlEditor")));
        TextBox aliases = matlEditor.FindFirstChild (a => a.ByClassName ("ScrollViewer")).FindFirstChild ("cAliases").AsTextBox ();
        // The alias is added on a new line after the existing aliases.
        aliases.Text += "\n" + aliasName;

        matlEditor.FindFirstChild ("cClose").Click ();
        // Closing the editor asks for confirmation, and Yes is clicked.
        matlEditor.FindFirstDescendant (a => a.ByName ("Yes")).Click ();

        var docsPanel = main.FindFirstChild ("DocsPanel");
        var a = docsPanel.FindAllChildren (a => a.ByClassName ("TextBlock"));
        a[a.Length - 1].Click ();

        var listBox = main.FindFirstDescendant (a => a.ByClassName ("ListBox")).FindAllChildren ();
        var names = listBox.Select (e => e.Name);
        Assert.True (names.Contains (aliasName), "Alias not added");
        // IndexOf runs on the same projection of names, so the index matches the position in the
        // list box.
        int index = Array.IndexOf (names.ToArray (), aliasName);
        listBox[index].Click ();

        Utils.MainWin.FindFirstDescendant (e => e.ByName("workflow")).Click ();

        var flux100Nodes = Utils.FindElement (() => Utils.MainWin.FindFirstChild ("WorkflowPanel")).FindAllChildren ();
        var laserTechNode = flux100Nodes.First (a => a.Name.StartsWith ("Laser Tech"));

        var point = laserTechNode.GetClickablePoint ();
        // The Laser Tech node is ctrl-clicked, then Left and Return are typed while that node is
        // selected.
        Utils.MouseClick (point, Utils.KeyShort.CTRL);
        Utils.Type (Utils.KeyShort.LEFT);
        Utils.Type (Utils.KeyShort.RETURN);

        Thread.Sleep (500);
        Utils.Type ('l');
        Utils.Type ('n');

        CutUtils.ValidateNC (CutUtils.ECutTestType.FTooling, "alias", "Test_C201019", false);
    }

    [Test (1000, "Adding corner treatment", Type = TestType.Manual)]
    public void Test_C202419()
    {
        // Each corner process gets its own pass on a freshly opened file, and its NC is compared
        // with test_<process>.
        var processes = new [] { "Looping", "Dwell", "Rounding", "Stop", "Cool", "Slowdown", "Do Nothing" };
        foreach (var process in processes) {
            
            Utils.OpenFile (Utils.tData + fxFile);
            Utils.Type ('l');
            // Clicking model point (74.825, 112.314) opens the glob for that spot on the part. All
            // on this contour and Auto compute are then clicked in that glob.
            Utils.MouseClick (Utils.MeasurePtToPixel (new (74.825, 112.314, 0)));
            AutomationElement glob = Utils.WaitForGlob ();
            glob.FindFirstDescendant (a => a.ByName ("All on this contour")).Click ();
            glob.FindFirstChild (a => a.ByName ("Auto compute")).Click ();

            var combo = glob.FindFirstChild (a => a.ByClassName ("ComboBox")).AsComboBox ();
            // The combo box must offer this process by its text before it is selected.
            Assert.True (combo.Items.Any (e => e.Text == process), "comboBox.Items.Any (e => e.Text == process)");
            combo.Select (process);
            combo.Collapse ();

            // Only the Looping pass runs a quick nest before the NC is built.
            if (process == "Looping") Nesting.DoNewQuickNest ();
            
            Utils.Type (Utils.KeyShort.ESCAPE);

            CheckNC ("C202419", "test_" + process);
        }
    }

    [Test (2555, "Mark bend lines", Type = TestType.NewTest)]
    public void Test_C214095()
    {
        Utils.OpenFile (Utils.tData + "BendlineMark.fx");

        var processes = new [] { "None", "Partial", "Full" };
        foreach (var process in processes) {
            // Each pass reopens the Laser CAM settings and selects the process in the fourth combo
            // box. Escape then closes the panel.
            SelectBendLineProcess (process);

            Utils.Type (Utils.KeyShort.ESCAPE);

            // Expected files are named test_None1, test_Partial1 and test_Full1.
            CheckLaserCutProfile ("C214095", "test_" + process + "1");
        }

        Utils.ClosePart ();
        // The second file is used to check the console message, not a profile.
        Utils.OpenFile (Utils.tData + "InvalidBend.fx");

        foreach (var process in processes) {
            SelectBendLineProcess (process);

            Utils.Type (Utils.KeyShort.ESCAPE);

            // The console history is dumped into temp.txt in the temp folder. Dispose deletes that
            // file later.
            Utils.RunScriptWithOutput ("Flux.MConsole.DumpHistory (@\"" + Utils.tempPath + "temp.txt\"); var result = \"done\";");
            Utils.WaitForFileExists (); // Wait for script to run and write to temp txt

            var consoleHistory = File.ReadAllText (Utils.tempPath + "temp.txt");
            // The check is a plain substring search for the exact message text.
            var hasInvalidBendlineData = consoleHistory.Contains ("Invalid bend data. Bend lines could not be marked.");
            
            // The message must appear for Partial and Full and must be absent for None.
            Assert.True (process != "None" ? hasInvalidBendlineData : !hasInvalidBendlineData, "process != \"None\" ? hasInvalidBendlineData : !hasInvalidBendlineData");
        }

        Utils.ClosePart ();
    }

    /// <summary>
    /// Scrap splitting - without microjoint
    /// </summary>
    [Test (3550, "Split tooling without microjoints", Type = TestType.NewTest, Skip = true, SkipReason = "NC Variation in a parameter at the 2nd decimal place")]
    public void Test_C240207()
    {
        OpenSplitToolingWithoutMicrojoint ();

        SplitTooling (0.5);
        CutUtils.ValidateNC (CutUtils.ECutTestType.FTooling, "splittoolingwithoutmicrojoint_start", "Test_C240207", false);

        OpenSplitToolingWithoutMicrojoint ();
        // This uses GetEndLie, which runs the same Count query as GetClosedPlineEndLie.
        SplitTooling (GetEndLie() - 0.05);
        CutUtils.ValidateNC (CutUtils.ECutTestType.FTooling, "splittoolingwithoutmicrojoints_end", "Test_C240207", false);

        OpenSplitToolingWithoutMicrojoint ();
        SplitTooling (GetEndLie() / 2);
        CutUtils.ValidateNC (CutUtils.ECutTestType.FTooling, "splittoolingwithoutmicrojoints_middle", "Test_C240207", false);

        OpenSplitToolingWithoutMicrojoint ();
        SplitTooling (0.01);
        CutUtils.ValidateNC (CutUtils.ECutTestType.FTooling, "splittoolingwithoutmicrojoints_closetostart", "Test_C240207", false);

        OpenSplitToolingWithoutMicrojoint ();
        SplitTooling (GetEndLie() - 0.01);
        CutUtils.ValidateNC (CutUtils.ECutTestType.FTooling, "splittoolingwithoutmicrojoints_closetoend", "Test_C240207", false);
    }

    /// <summary>
    /// Add trim concavites on part
    /// </summary>
    [Test (1037, "Add trim concavites on part", Type = TestType.NewTest)]
    public void Test_C258185()
    {
        CutUtils.OpenCutFile ("ROSE4A.fx");
        Utils.Type ('l');
        // One click turns the trim option on, and Escape closes the panel before the NC check.
        OpenLaserCAMSettings ().FindFirstChild (a => a.ByName ("Trim part cavities")).Click ();
        Utils.Type (Utils.KeyShort.ESCAPE);

        CutUtils.ValidateNC (type, "test");
    }

     /// <summary>
    /// Use approach radius from LTT
    /// </summary>
    [Test (1038, "Use approach radius from LTT", Type = TestType.NewTest)]
    public void Test_C257565()
    {
        CutUtils.OpenCutFile ("ROSE4A.fx");
        Utils.Type ('l');

        // Glob index 1 is opened and its approach radius is read before the setting changes.
        LaserCutGlob laserCutGlob = LaserCutGlob.Open (1);
        var radius = laserCutGlob.AppRadius;

        Utils.Type (Utils.KeyShort.ESCAPE);

        AutomationElement settings = OpenLaserCAMSettings ();
        settings.FindFirstChild (a => a.ByName ("Use approach radius from LTT")).Click ();
        // The first child with automation id None is taken as the radius field.
        settings.FindFirstChild (a => a.ByAutomationId("None")).AsTextBox().Text = "6";
         Utils.Type (Utils.KeyShort.ESCAPE);

        laserCutGlob = LaserCutGlob.Open (1);
        var newRadius = laserCutGlob.AppRadius;
        Utils.Type (Utils.KeyShort.ESCAPE);

        // The radius read back must be exactly "6", and it must differ from the value read before
        // the change.
        Assert.AreEqual (newRadius, "6", "Approach radius from LTT should be 6");
        Assert.True (newRadius != radius, "Radius should be different");
    }

    /// <summary>
    /// Check if microjoint is removed when adding scrap tooling
    /// </summary>
    [Test (1039, "Check if microjoint is removed when adding scrap tooling", Type = TestType.NewTest)]
    public void Test_C259527()
    {
        CutUtils.OpenCutFile (fxFileWithInnerContour);

        Utils.Type ('l');

        // Microjoints are switched on before scrap tooling is created on glob 0.
        LaserCutGlob laserCutGlob = LaserCutGlob.Open (0);
        laserCutGlob.MJOnOff = true;
        
        ContourGlob contour = laserCutGlob.ClickContour ();
        contour.ClickCreateScrapTooling ();
        
        Utils.Type (Utils.KeyShort.ESCAPE);

        // After Escape the glob is opened again, and its microjoint switch must read off.
        LaserCutGlob laserCutGlob2 = LaserCutGlob.Open (0);
        Assert.True (!laserCutGlob2.MJOnOff, "Delete Scrap Tooling should be disabled when microjoint is enabled");
    }
        
    /// <summary>
    /// Negative angle not allowed for withdrawal
    /// </summary>
    [Test (1040, "Negative angle should not be allowed for withdrawal", Type = TestType.NewTest)]
    public void Test_C259501()
    {
        CutUtils.OpenCutFile("withdrawalLength.geo");

        Utils.Type ('l');

        Utils.MainWin.FindFirstDescendant (a => a.ByName ("laser")).Click ();

        Utils.MainWin.FindFirstDescendant (a => a.ByClassName ("LaserPageView")).FindFirstChild (a => a.ByClassName ("TabControl")).FindFirstDescendant (a => a.ByName ("Settings...")).Click ();
        var settingsPanel = Utils.MainWin.FindFirstDescendant (a => a.ByClassName ("ScrollViewer"));
        // The text boxes are matched by automation id None, in tree order. Indexes 5, 6 and 7
        // receive 10, 0 and -90.
        var textBoxes = settingsPanel.FindAllChildren (a => a.ByAutomationId("None"));

        textBoxes[5].AsTextBox().Text = "10";
        textBoxes[6].AsTextBox().Text = "0";
        textBoxes[7].AsTextBox().Text = "-90";
        Utils.Type (Utils.KeyShort.ESCAPE);
        // Two Escapes close the settings panel and then the laser page.
        Utils.Type (Utils.KeyShort.ESCAPE);

        Utils.Type ('r');
        Utils.Type ('a');

        LaserCutGlob laserCutGlob = LaserCutGlob.Open (1);
        Thread.Sleep (500);
        // Withdrawal is switched on before its angle is read.
        laserCutGlob.EscOnOff = true;
        var angle = laserCutGlob.EscAngle;

        Utils.Type (Utils.KeyShort.ESCAPE);
        // The angle read back must be "0", not the -90 that was entered.
        Assert.AreEqual (angle, "0", "Withdrawal angle from LTT should be 0");
        Assert.True (angle != "-90", "Withdrawal angle should be different");
    }

    /// <summary>
    /// Dynamic in cutting
    /// </summary>
    [Test (1041, "Dynamics in cutting", Type = TestType.NewTest)]
    public void Test_C202350()
    {
        var dynamics = new List<string> { "Normal", "High", "Reduced" };

        CutUtils.OpenCutFile (fxFile);
        // Each pass sets one dynamics value and checks the NC named test_<value>. The file is not
        // reopened, so each pass overwrites the previous choice.
        for (int i = 0; i < 3; i++) {
            Utils.Type ('l');
            string dynamic = dynamics[i];
            AutomationElement settings = OpenLaserCAMSettings();

            settings.FindFirstChild ("Dynamics").AsComboBox().Select (dynamic);
            Utils.Type (Utils.KeyShort.ESCAPE);

            CutUtils.ValidateNC (type, "test_" + dynamic);
        }
    }
    
    /// <summary>
    /// Vaporize in cutting
    /// </summary>
    [Test (1042, "Vaporize in cutting", Type = TestType.NewTest)]
    public void Test_C259476()
    {
        var options = new [] { "None", "Pierce", "Pierce & approach", "Full laser path" };

        CutUtils.OpenCutFile (fxFile);
        
        for (int i = 0; i < 4; i++) {
            Utils.Type ('l');
            var opt = options[i];
            AutomationElement settings = OpenLaserCAMSettings();

            // The thumb is dragged 400 pixels down to bring the Vaporize combo box into view.
            // point1 and point2 are copies of the thumb position because Point is a struct.
            var scrollbarThumb = settings.FindFirstChild ("VerticalScrollBar").FindFirstChild("Thumb").GetClickablePoint();
            var point1 = scrollbarThumb;
            var point2 = scrollbarThumb;
            point2.Y = scrollbarThumb.Y + 400;
            
            Utils.DragAndDrop(point1, point2);
            settings.FindFirstChild ("Vaporize").AsComboBox().Select (opt);
            Utils.Type (Utils.KeyShort.ESCAPE);

            CutUtils.ValidateNC (type, "test_" + opt);
        }
    }

    /// <summary>
    /// Process for beam offset
    /// </summary>
    [Test (1043, "Process for Beam offset", Type = TestType.NewTest)]
    public void Test_C259503()
    {
        var processType = new [] { "By controller", "By software", "None" };

        CutUtils.OpenCutFile (fxFile);
        
        // The loop count comes from the array length, so adding an option adds a pass and needs a
        // matching expected NC.
        for (int i = 0; i < processType.Length; i++) {
            Utils.Type ('l');
            string opt = processType[i];
            AutomationElement settings = OpenLaserCAMSettings();

            settings.FindFirstChild ("BeamOffset").AsComboBox().Select (opt);
            Utils.Type (Utils.KeyShort.ESCAPE);

            CutUtils.ValidateNC (type, "test_" + opt);
        }
    }

    /// <summary>
    /// Nanojoint stability check
    /// </summary>
    [Test (1044, "Nanojoint stability", Type = TestType.NewTest)]
    public void Test_C202359()
    {
        // The stability values are strings. The expected NC names are test_Nano_0, test_Nano_-1
        // and test_Nano_1.
        var options = new [] { "0", "-1", "1" };

        CutUtils.OpenCutFile ("Nanojoint.fx");

        foreach (string option in options) {
            Utils.Type ('l');
            LaserCutGlob laserCutGlob = LaserCutGlob.Open (0);
            laserCutGlob.MJOnOff = true;
            // Microjoints are switched on and set to the nano type before the stability value is
            // entered.
            laserCutGlob.MJType = CutUtils.EMicrojointType.Nano;
            laserCutGlob.NJStability = option;
            Utils.Type (Utils.KeyShort.ESCAPE);
        
        CutUtils.ValidateNC (type, "test_Nano_" + option);
        }
    }

    /// <summary>
    /// Changing acceleration
    /// </summary>
    [Test (1046, "Set different acceleration for a part", Type = TestType.NewTest)]
    public void Test_C260234()
    {
        var accelerations = new [] {CutUtils.EAcceleration.Normal, CutUtils.EAcceleration.Reduced, CutUtils.EAcceleration.High};

        CutUtils.OpenCutFile (fxFile);
        
        foreach (var acceleration in accelerations) {
            Utils.Type ('l');
            LaserCutGlob laserCutGlob = LaserCutGlob.Open (0);
            // The enum value's name goes into the expected file name, for example test_Normal.
            laserCutGlob.Acceleration = acceleration;
            Utils.Type (Utils.KeyShort.ESCAPE);

            CutUtils.ValidateNC (type, $"test_{acceleration}");
        }
    }

    /// <summary>
    /// Pie cut needs to be restored when scrap tooling is deleted for the hole
    /// </summary>
    [Test (1059, "Pie cut needs to be restored when scrap tooling is deleted for the hole", Type = TestType.NewTest)]
    public void Test_C145735()
    {
        const string file = "Piestrategy.fx";

        CutUtils.OpenCutFile (file);
        LaserCutGlob laserCutGlob = LaserCutGlob.Open (0);
        ContourGlob contour = laserCutGlob.ClickContour ();
        // Scrap tooling is created first, and the glob is then reopened to find the delete option.
        contour.ClickCreateScrapTooling ();
        
        laserCutGlob = LaserCutGlob.Open (0);
        contour = laserCutGlob.ClickContour ();
        // Delete must be enabled before it is clicked. The profile afterwards should show the
        // restored pie cut.
        Assert.True (contour.IsDeleteScrapToolingEnabled (), "Delete Scrap Tooling should be enabled after creating scrap tooling.");
        contour.ClickDeleteScrapTooling ();

        Utils.Type (Utils.KeyShort.ESCAPE);

        CheckLaserCutProfile ("C145735", "test_PieStrategyRestored");
        // All parts are closed so the next test starts with no open document.
        Utils.CloseAllParts ();
    }

    #region Util functions

    /// <summary>
    /// Picks an option in one of the glob's combo boxes: index 0 when pierce is true, index 1
    /// otherwise. It opens the fxFile glob unless a glob is passed in. The assertion fails first if
    /// the option text is not offered. Return is typed after collapsing the list.
    /// </summary>
    static internal void ChangeCutTypeTo (string type, bool pierce = false, AutomationElement laserCutGlob = null)
    {
        AutomationElement lGlob = laserCutGlob ?? LaserCutGlobForPart(fxFile);
        ComboBox comboBox = lGlob.FindAllChildren (c => c.ByClassName ("ComboBox"))[pierce ? 0 : 1].AsComboBox();

        Assert.True (comboBox.Items.Any (e => e.Text == type), "comboBox.Items.Any (e => e.Text == type)");

        comboBox.Select(type);
        comboBox.Collapse ();
        Utils.Type (Utils.KeyShort.RETURN);
    }

    /// <summary>
    /// Forwards with pierce true and no glob, so it always works on the glob opened for fxFile.
    /// </summary>
    void ChangePierceTypeTo (string type) => ChangeCutTypeTo (type, true);

    /// <summary>
    /// Waits through FindElement for a docs-panel entry named file. The element found is not
    /// returned.
    /// </summary>
    static internal void IsThisFileOpen (string file) => Utils.FindElement (() => Utils.MainWin.FindFirstChild ("DocsPanel").FindFirstChild (c => c.ByName (file)));

    /// <summary>
    /// Method to edit scrap dialog
    /// </summary>
    /// <param name="createScrapTooling">True for create scrap tooling, false for delete scrap tooling</param>
    static internal void EditScrapTooling (bool createScrapTooling)
    {
        AutomationElement laserCutGlob = LaserCutGlobForPart (fxFileWithInnerContour);
        laserCutGlob.FindFirstChild (c => c.ByName ("Contour")).Click ();

        AutomationElement glob = Utils.WaitForGlob ();
        string option = createScrapTooling ? "Create Scrap Tooling" : "Delete Scrap Tooling";
        if (glob.FindFirstDescendant(c => c.ByName (option)) == null)
            glob.FindFirstChild (c => c.ByName ("Scrap")).Click ();

        glob.FindFirstDescendant (c => c.ByName (option)).Click ();
    }

    /// <summary>
    /// Check if the current NC file matches the expected one
    /// </summary>
    /// <param name="folder">The test folder name</param>
    /// <param name="filename">The file name of the expected text file in the test folder</param>
    static internal void CheckNC (string folder, string filename = "test")
    {
        // The NC is generated into temp.txt. For example, CheckNC("C122167", "addedmicrojointnc")
        // compares it with Test_C122167/addedmicrojointnc.txt under the test-data folder.
        Utils.NCFileCreation ("", false);
        Assert.AreTextFilesEqual (Utils.tData + $"Test_{folder}/{filename}.txt", Utils.tempPath + "temp.txt");
    }

    static internal void CheckLuxScreen (string folder, string filename = "test")
    {
        // The scene is rendered to test.png in the temp folder and compared bitmap to bitmap with
        // Test_<folder>/<filename>.png.
        string imgPath = Utils.tempPath + "test.png";
        Utils.RenderSceneToFile (imgPath);
        Assert.AreBitmapsEqual (Utils.tData + $"Test_{folder}/{filename}.png", imgPath);
    }

    /// <returns>Returns a Laser cut glob automation element.</returns>
    static public AutomationElement LaserCutGlobForPart (string partFileName = "", double x = 0, double y = 0, bool bevel = false, bool openPoly = false)
    {
        // If the first child of the main window is not the command bar, Escape is typed once to
        // close what is open before 'l' is typed.
        if (Utils.MainWin.FindChildAt (0).AutomationId != "CmdBar") Utils.Type (Utils.KeyShort.ESCAPE);

        Utils.Type ('l'); // Create laser cut tool path

        // Known file names map to fixed click points. Any other name, including the default empty
        // string, uses the caller's x and y.
        Utils.Measure pt = partFileName switch {
            fxFile => new (153.946, 18.168, 0),
            fxFileWithInnerContour => new (138.946, 33.193, 0),
            fxFileWithsmallcircle => new (0.5, 0, 0),
            "pieStrategySample.fx" => new (55.511, 73.135, 0),
            _ => new (x, y, 0)
        };

        Utils.MouseClick (Utils.MeasurePtToPixel (pt));
        AutomationElement laserCutGlob = Utils.WaitForGlob ();
        Assert.IsNotNull (laserCutGlob, "Laser Cut glob did not open");

        // Each section is opened only when its marker control is missing. The returned glob then
        // shows the Approach, Withdrawal, Microjoint and Advanced controls that callers search as
        // direct children.
        if (laserCutGlob.FindFirstChild (e => e.ByName ("Dimple")) == null)
            laserCutGlob.FindFirstChild (e => e.ByText ("Approach")).Click ();

        if (laserCutGlob.FindFirstChild ("EscapeOnOff") == null)
            laserCutGlob.FindFirstChild (e => e.ByText ("Withdrawal")).Click ();

        if (laserCutGlob.FindFirstChild ("WirejointOnOff") == null)
            laserCutGlob.FindFirstChild (e => e.ByText ("Microjoint")).Click ();

        if (laserCutGlob.FindFirstChild (e => e.ByName ("Acceleration")) == null)
            laserCutGlob.FindFirstChild (e => e.ByText ("Advanced")).Click ();

        // The bevel marker depends on openPoly: FlipBeamOffset for open polylines, BevelForceVCut
        // otherwise. Chamfer is clicked only when that marker is missing.
        if (bevel) {
            string forceVCutAutomationElement = openPoly ? "FlipBeamOffset" : "BevelForceVCut";
            if (laserCutGlob.FindFirstDescendant (forceVCutAutomationElement) == null)
                laserCutGlob.FindFirstDescendant (a => a.ByName("Chamfer")).Click ();
        }
        
        return laserCutGlob;
    }

    static internal AutomationElement OpenLaserCAMSettings()
    {
        // Any open glob and the workflow panel are closed, and Escape is typed, before 't' and 'a'
        // open the settings editor.
        Utils.CloseGlob (Utils.MainWin.FindFirstChild ("Glob"));
        Utils.CloseGlob (Utils.MainWin.FindFirstChild ("WorkflowPanel"));
        Thread.Sleep (500);
        Utils.Type (Utils.KeyShort.ESCAPE);

        AutomationElement main = Utils.MainWin;

        Utils.Type ('t');
        Utils.Type ('a');

        AutomationElement sheafEditor = Utils.FindElement (() => main.FindFirstChild ("SheafEditor"));
        // If the editor is not a direct child named SheafEditor, the parent of its close button is
        // used instead.
        if (sheafEditor == null) sheafEditor = main.FindFirstDescendant ("cCloseBtn").Parent;

        sheafEditor.FindFirstDescendant (a => a.ByName ("Laser CAM").And(a.ByClassName("TextBlock"))).Click ();
        // The scroll viewer is returned, not the editor. Callers search its children and often
        // pick controls by position.
        var settingsScroll = sheafEditor.FindFirstDescendant (a => a.ByClassName ("ScrollViewer"));
        return settingsScroll;
    }

    public static void CheckCutCondition (string expectedCutCond, int plineIndex = 0)
    {
        // The script casts the step at plineIndex and returns its condition name. Like the other
        // scripts here, it ends by assigning a string to result.
        List<string> script = [
            "var part = Flux.Part.Current;",
            $"var lpc = (Flux.LaserPathCut)((Flux.LaserStep)part.CutTech.AllSteps.ElementAtOrDefault({plineIndex}));",
            "var result = lpc.CC.Name.ToString();"
        ];

        string result = Utils.RunScriptWithOutput (script);
        // Spaces in the expected name become hyphens before comparing, so "Dot mark" must come
        // back as "Dot-mark". An empty expected name stays empty.
        Assert.True (result == expectedCutCond.Replace(" ", "-"), "Cutting condition did not match.");
    }

    public static void CheckPierceCondition (string expectedPierceCond, int plineIndex = 0)
    {
        List<string> script = [
            "var part = Flux.Part.Current;",
            $"var lpc = (Flux.LaserPathCut)((Flux.LaserStep)part.CutTech.AllSteps.ElementAtOrDefault({plineIndex}));",
            "var result = ((Flux.TraceCut)lpc).PierceCondition.Name.ToString();"
        ];

        // "Mark" becomes "MarkPt" and "None" becomes an empty string. Spaces are then removed
        // rather than replaced.
        expectedPierceCond = expectedPierceCond == "Mark" ? "MarkPt" : expectedPierceCond == "None" ? "" : expectedPierceCond;
        string result = Utils.RunScriptWithOutput (script);
        Assert.True (result == expectedPierceCond.Replace (" ", ""), "Pierce condition did not match.");
    }

    /// <summary>
    /// Retrieve all the polyline data of the tool path and check if it matches the expected one
    /// </summary>
    /// <param name="folder">The test folder name</param>
    /// <param name="filename">The file name of the expected text file in the test folder</param>
    public static void CheckLaserCutProfile (string folder, string filename = "test")
    {
        // The skin is switched before the polylines are read.
        Utils.RunScript ("Flux.PartEditor.Current.Skin = CutCAM");
        // The first collected polyline is skipped, and every other one is written on its own line.
        // The escaped \\n becomes '\n' inside the script text.
        List<string> script = [
            "StringBuilder plineData  = new ();",
            "foreach (var cut in Flux.Part.Current.CutTech.CollectPlines().Skip(1)) {" +
            "   plineData.Append(cut.Pline.ToString() + '\\n');}",
            "var result = plineData.ToString();"
        ];

        Assert.AreTextEqual (Utils.tData + $"Test_{folder}/{filename}.txt", Utils.RunScriptWithOutput (script));
    }
    
    internal static void PieStrategy ()
    {
        // This opens the settings through 't' and 'a' without closing other panels first, unlike
        // OpenLaserCAMSettings.
        Utils.Type ('l');
        Utils.Type ('t');
        Utils.Type ('a');
        AutomationElement sheafEditor = Utils.MainWin.FindFirstChild ("SheafEditor");
        if (sheafEditor == null) sheafEditor = Utils.MainWin.FindFirstDescendant ("cCloseBtn").Parent;

        sheafEditor.FindFirstDescendant (a => a.ByName ("Laser CAM").And (a.ByClassName ("TextBlock"))).Click ();
        var settingsScroll = sheafEditor.FindFirstChild (a => a.ByClassName ("ScrollViewer"));
        // The text boxes are collected before the panel is scrolled. Indexes 6, 7 and 8 receive 5,
        // 20 and 180 after the pie option is clicked.
        var textboxes = settingsScroll.FindAllChildren (a => a.ByClassName ("TextBox"));
        var scrollbarThumb = settingsScroll.FindFirstChild ("VerticalScrollBar").FindFirstChild ("Thumb").GetClickablePoint ();
        
        var point1 = scrollbarThumb;
        var point2 = scrollbarThumb;
        // The thumb is dragged 200 pixels down to bring the pie options into view.
        point2.Y = scrollbarThumb.Y + 200;
        Utils.DragAndDrop (point1, point2);
        
        settingsScroll.FindFirstChild (a => a.ByName ("Use pie strategy when scrapping smaller circles")).Click ();
        textboxes[6].AsTextBox ().Text = "5";
        textboxes[7].AsTextBox ().Text = "20";
        textboxes[8].AsTextBox ().Text = "180";
        Utils.Type (Utils.KeyShort.ESCAPE);
    }

    internal static void ActivateLaserMarking ()
    {
        Utils.Type ('l');
        Utils.Type ('t');
        Utils.Type ('a');

        AutomationElement sheafEditor = Utils.MainWin.FindFirstChild ("SheafEditor");
        if (sheafEditor == null) sheafEditor = Utils.MainWin.FindFirstDescendant ("cCloseBtn").Parent;

        sheafEditor.FindFirstDescendant (a => a.ByName ("Laser CAM").And (a.ByClassName ("TextBlock"))).Click ();

        AutomationElement settingsScroll = sheafEditor.FindFirstChild (a => a.ByClassName ("ScrollViewer"));
        var scrollbarThumb = settingsScroll.FindFirstChild ("VerticalScrollBar").FindFirstChild ("Thumb").GetClickablePoint ();

        var point1 = scrollbarThumb;
        var point2 = scrollbarThumb;
        point2.Y = scrollbarThumb.Y + 400;
        Utils.DragAndDrop (point1, point2);

        AutomationElement markingRulesTable = settingsScroll.FindFirstChild (a => a.ByClassName ("MarkingRulesTable"));
        // The second checkbox in the marking rules table is used. IsChecked is nullable, so both
        // an unchecked and an undetermined box get clicked.
        var enabledCheckbox = markingRulesTable.FindAllDescendants (a => a.ByClassName ("CheckBox"))[1].AsCheckBox ();
        if (enabledCheckbox.IsChecked != true) {
            enabledCheckbox.Click ();
        }
    }

    /// <summary>
    /// A script finds the first closed polyline and the point at the given lie, then returns it as
    /// "x,y". The point is converted to pixels, the mouse is moved there, and after a short pause
    /// it clicks.
    /// </summary>
    internal static void SplitTooling(double lie)
    {
        List<string> getPoint = [
            "var pline = Flux.PartEditor.Current.Part.Dwg.E2PlinesStd.First (e => e.Pline.IsClosed).Pline;",
            "var pt = pline.GetPointAt (" + lie.ToString("F6", CultureInfo.InvariantCulture) + ");",
            "var result = $\"{pt.X},{pt.Y}\";"
            ];

        string pt = Utils.RunScriptWithOutput(getPoint);
        var xy = pt.Split(',');
        // TryParse leaves 0 when a part does not parse, so a bad reply moves the click to model x
        // or y of 0.
        double.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x);
        double.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y);

        var pixelPt = Utils.MeasurePtToPixel(new (x, y, 0));

        Utils.MouseMove(pixelPt);
        Thread.Sleep(200);
        Utils.MouseClick(pixelPt);
    }

    /// <summary>
    /// Get the end lie of the closed polyline
    /// </summary>
    /// <returns>end lie</returns>
    private double GetEndLie ()
    {
        // Reads the first closed polyline's Count as the end lie. double.Parse throws if the
        // script does not return a number.
        List<string> getPlineEndLie = [
        "var pline = Flux.PartEditor.Current.Part.Dwg.E2PlinesStd.First (e => e.Pline.IsClosed).Pline;",
        "var result = pline.Count.ToString ();"
        ];

        string endLie = Utils.RunScriptWithOutput (getPlineEndLie);
        return double.Parse(endLie, CultureInfo.InvariantCulture);
    }

    static internal void OpenSplitToolingWithMicrojoint ()
    {
        CutUtils.OpenCutFile (fxFile);
        Utils.Type ('l');

        // Glob 0 is opened, its contour section is used to start split tooling, and the microjoint
        // option is set to true.
        LaserCutGlob laserCutGlob = LaserCutGlob.Open (0);

        ContourGlob contour = laserCutGlob.ClickContour ();
        contour.ClickSplitTooling ();
        contour.SplitToolingMicrojoint = true;
    }

    /// <summary>
    /// Same query as GetEndLie, but static so other test classes can call it.
    /// </summary>
    static internal double GetClosedPlineEndLie ()
    {
        List<string> getPlineEndLie = [
        "var pline = Flux.PartEditor.Current.Part.Dwg.E2PlinesStd.First (e => e.Pline.IsClosed).Pline;",
        "var result = pline.Count.ToString ();"
        ];

        string endLie = Utils.RunScriptWithOutput (getPlineEndLie);
        return double.Parse (endLie, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Selects the process in the fourth combo box of the Laser CAM settings and returns the
    /// selected item. The panel stays open, so callers type Escape.
    /// </summary>
    static internal AutomationElement SelectBendLineProcess (string process) => OpenLaserCAMSettings().FindAllChildren (c => c.ByClassName ("ComboBox"))[3].AsComboBox().Select (process);

    static internal void OpenSplitToolingWithoutMicrojoint ()
    {
        CutUtils.OpenCutFile (fxFile);
        Utils.Type ('l');

        LaserCutGlob laserCutGlob = LaserCutGlob.Open (0);

        ContourGlob contour = laserCutGlob.ClickContour ();
        contour.ClickSplitTooling ();
        // Same steps as the microjoint variant, with the split-tooling microjoint option set to
        // false.
        contour.SplitToolingMicrojoint = false;
    }
    #endregion
}
}
