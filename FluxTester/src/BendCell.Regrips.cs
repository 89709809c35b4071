/*
 * UI-automation tests of the bend cell's regrip, gripper, gauge, waypoint and robot-strategy
 * features, each run against a bend tech produced from a DXF or FX file or loaded from a
 * diagnostic file. Every test expands the bend navigator and then locates targets in it by name.
 * Cell points are formed from a bend column's X and a row's Y, and are clicked or hovered. Results
 * are checked through properties edited in the glob opened by waiting on the window, through
 * tooltips found by text, or by comparing a dump of the bend tech with an expected text file.
 */
using System;
using System.Linq;

using FlaUI.Core.AutomationElements;
using FlaUI.Core.Definitions;
using FlaUI.UIA3;

using Flit;

namespace FluxTester
{
  partial class BendCell
  {
    [Test(2133, "Collisions between Regrip stations should be detected and reported", Type = TestType.Functional)]
    public void Test_C122255 ()
    {
      // The window returned here is passed to every WaitForGlob call in this test, so each glob
      // lookup waits on that window.
      var w = Utils.PerformBendTech (Utils.tData + "00.01.dxf", "121100", "");
      var nav = Utils.ExpandBendNavigator ();
      // The point of bend 1 is kept because its X is not reused; only bend 2's X is later paired
      // with the Cell row.
      var rgn1=nav.FindFirstDescendant (a => a.ByName ("1")).GetClickablePoint ();
      Utils.MouseClick (rgn1, true);
      var glob = Utils.WaitForGlob (w, 5);
      glob.FindFirstChild (a => a.ByName ("• RG-Stations")).Click ();
      // The text boxes are taken in child order; the second one gets 300 for bend 1, while bend 2
      // gets 500 and 300 in its first two.
      AutomationElement[] points = glob.FindAllChildren (a => a.ByClassName ("TextBox"));
      points [1].AsTextBox ().Text = "300";
      
      var rgn2=nav.FindFirstDescendant (a => a.ByName ("2")).GetClickablePoint ();
      Utils.MouseClick (rgn2);
      glob = Utils.WaitForGlob (w, 5);
      points = glob.FindAllChildren (a => a.ByClassName ("TextBox"));
      points [0].AsTextBox ().Text = "500"; points [1].AsTextBox ().Text = "300";
      // The glob's first child is clicked after the bend 2 values are typed and before the pointer
      // moves to the navigator.
      glob.FindFirstChild ().Click ();
      // Only the Y of the Cell row is kept; combined with bend 2's X it puts the pointer on bend
      // 2's cell in that row, where the collision tooltip is expected.
      var bend = nav.FindFirstDescendant (a => a.ByName ("Cell")).GetClickablePoint ().Y;
      Utils.MouseMove (new System.Drawing.Point (rgn2.X, bend));
      Assert.IsNotNull (Utils.FindTooltip ("Regrip stations collide with each other"), "Tool tip not displayed.");
    }
    
    [Test(5008, "Robot strategy glob should be opened when robot strategy option is selected in bend glob", Type = TestType.Smoke)]
    public void Test_C145271 ()
    {
      var w = Utils.PerformBendTech (tData + "00.01.dxf", "121100", "");
      var nav = Utils.ExpandBendNavigator ();
      // Double-clicking the bend 1 header opens its bend glob, which lists the option entries
      // checked below.
      nav.FindFirstDescendant (a => a.ByName ("1")).DoubleClick ();
      var glob = Utils.WaitForGlob (w, 5);
      Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("• Robot Strategy")), "Robot Strategy option is not displayed");
      glob.FindFirstChild (a => a.ByName ("• Robot Strategy")).Click ();
      // Clicking the option replaces the glob, so the glob is fetched again before searching for
      // Strategy #1.
      glob = Utils.WaitForGlob (w, 5);
      Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Strategy #1")), "'Strategy #1' glob is not opened");
      var cmbRobotStrategy = glob.FindFirstChild (a => a.ByClassName ("ComboBox")).AsComboBox ();
      // The first ComboBox in the strategy glob must show Standard as its selected item.
      Assert.AreEqual (cmbRobotStrategy.SelectedItem.Name, "Standard");
    }
    
    [Test(5025, "Waypoints editor glob", Type = TestType.Functional)]
    public void Test_C145124 ()
    {
      var w = Utils.PerformBendTech (tData + "00.01.dxf", "121100", "");
      var nav = Utils.ExpandBendNavigator ();

      nav.FindFirstDescendant (a => a.ByName ("1")).DoubleClick ();
      var glob = Utils.WaitForGlob (w, 5);
      Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("• Waypoints")), "Waypoints option is not displayed");
      glob.FindFirstChild (a => a.ByName ("• Waypoints")).Click ();
      // No new glob is waited for here; after a fixed 250 ms pause the same glob element is
      // searched for the editor heading.
      System.Threading.Thread.Sleep (250);
      Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Waypoints • 1")), "Waypoint editor glob is not displayed");
      // Once the editor is open, a single click on another navigator header (P, then R1, then D1)
      // is expected to retarget it, giving a heading of the form Waypoints • name.
      nav.FindFirstDescendant (a => a.ByName ("P")).Click ();
      glob = Utils.WaitForGlob (w, 5);
      Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Waypoints • P")), "Waypoint editor glob is not displayed");
      nav.FindFirstDescendant (a => a.ByName ("R1")).Click ();
      glob = Utils.WaitForGlob (w, 5);
      Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Waypoints • R1")), "Waypoint editor glob is not displayed");
      nav.FindFirstDescendant (a => a.ByName ("D1")).Click ();
      glob = Utils.WaitForGlob (w, 5);
      Assert.IsNotNull (glob.FindFirstChild (a => a.ByName ("Waypoints • D1")), "Waypoint editor glob is not displayed");
    }
    
    [Test(5023, "Flux should allow to switch b/w smallpart and normal BGs", Type = TestType.Functional)]
    public void Test_C150580()
    {
      var w=Utils.PerformBendTech (tData + "00.01.dxf", "121100", "");
      var nav=Utils.ExpandBendNavigator();
      // The X of bend 1's header and the Y of the Gauges row together give the Gauges cell of bend
      // 1; for example, header at (420, 90) and row at (60, 310) give a click at (420, 310).
      int X = nav.FindFirstDescendant (a => a.ByName ("1")).GetClickablePoint ().X;
      int Y = nav.FindFirstDescendant (a => a.ByName ("Gauges")).GetClickablePoint ().Y;

      Utils.MouseClick (new System.Drawing.Point (X,Y));
      var gauge=Utils.WaitForGlob (w, 5);
      Assert.IsNotNull (gauge.FindFirstChild (a => a.ByName ("Gauges")),"Gauge glob is not opened");
      // The third ComboBox (index 2) of the gauge glob holds the gauge selection; an index below
      // three would throw.
      var comboFiles=gauge.FindAllChildren(a=>a.ByControlType(ControlType.ComboBox)) [2].AsComboBox();
      comboFiles.Select("Small-Part B23");
      // The window's first child is clicked and the Gauges glob is opened again, so the check
      // reads the value from a freshly opened glob.
      w.FindFirstChild().Click();
      nav.FindFirstDescendant (a => a.ByName ("Gauges")).Click();
      gauge=Utils.WaitForGlob (w,5);
      comboFiles=gauge.FindAllChildren(a=>a.ByControlType(ControlType.ComboBox)) [2].AsComboBox();
      Assert.AreEqual (comboFiles.SelectedItem.Name, "Small-Part B23");
    }
    
    [Test(4526, "C35119: Testing of crash between MultiGripperS and Model", Type = TestType.Functional)]
    public void Test_C150714()
    {
      Utils.PerformBendTech (tData + "C35119.fx", "121100", "");
      var nav=Utils.ExpandBendNavigator();
      // The X positions of columns R3 and 6 are each paired with the Gripper row's Y, so the
      // collision tooltip is checked at two separate cells.
      int X = nav.FindFirstDescendant (a => a.ByName ("R3")).GetClickablePoint ().X;
      int X1 = nav.FindFirstDescendant (a => a.ByName ("6")).GetClickablePoint ().X;
      int Y = nav.FindFirstDescendant (a => a.ByName ("Gripper")).GetClickablePoint ().Y;
      Utils.MouseMove (new System.Drawing.Point (X, Y));
      Assert.IsNotNull (Utils.FindTooltip ("Gripper collides with part"), "Tool tip not displayed");
      Utils.MouseMove (new System.Drawing.Point (X1, Y));
      Assert.IsNotNull (Utils.FindTooltip ("Gripper collides with part"), "Tool tip not displayed");
    }
    
    [Test(4527, "C29049: Turning off a leaky suction cup (over a hole) should remove the 'No material under suction cup' error", Type = TestType.Functional)]
    public void Test_C144930()
    {
      Utils.OpenFile (tData + "TT020.fxdiag");
      var nav=Utils.ExpandBendNavigator();
      int X = nav.FindFirstDescendant (a => a.ByName ("P")).GetClickablePoint ().X;
      int Y = nav.FindFirstDescendant (a => a.ByName ("Gripper")).GetClickablePoint ().Y;
      // The click lands on the Gripper cell of column P and opens that gripper's glob.
      Utils.MouseClick (X, Y);
      var win = Utils.WaitForGlob ();
      var txtX = win.FindFirstChild (a => a.ByAutomationId ("PositionXY")).AsTextBox ();
      txtX.Click ();
      // After the text box is focused, the value is entered and the Return key is sent to apply
      // it; moving the gripper to 150 is expected to put a cup where the error appears.
      txtX.Text = "150";
      Utils.Type (Utils.KeyShort.RETURN);
      Utils.MouseMove (new System.Drawing.Point (X, Y));
      Assert.IsNotNull (Utils.FindTooltip ("No material under suction cup"), "Tool tip not displayed");
      win.FindFirstDescendant (a => a.ByName ("Suction")).Click ();
      var win1 = Utils.WaitForGlob ();
      // Select with an integer picks by position, so index 6 is the seventh cup in the list; that
      // cup is then switched Off.
      win1.FindFirstDescendant (a => a.ByAutomationId ("CupNo")).AsComboBox ().Select (6);
      win1.FindFirstDescendant (a => a.ByAutomationId ("CupState")).AsComboBox ().Select ("Off").Click ();
      Utils.MouseMove (new System.Drawing.Point (X, Y));
      // Hovering the same cell again must now find no tooltip with that text, so FindTooltip must
      // return null.
      Assert.True (Utils.FindTooltip ("No material under suction cup") is null);
    }
    
    [Test(4528, "C29049: Turning off a leaky suction cup (over a hole) should remove the 'suction cup close to a hole' warning", Type = TestType.Functional)]
    public void Test_C144931()
    {
      Utils.OpenFile (tData + "TT020.fxdiag");
      var nav=Utils.ExpandBendNavigator();
      int X = nav.FindFirstDescendant (a => a.ByName ("P")).GetClickablePoint ().X;
      int Y = nav.FindFirstDescendant (a => a.ByName ("Gripper")).GetClickablePoint ().Y;
      Utils.MouseClick (X, Y);
      var win = Utils.WaitForGlob ();
      var txtX = win.FindFirstChild (a => a.ByAutomationId ("PositionXY")).AsTextBox ();
      txtX.Click ();
      // Same steps as the previous test, but 145 is expected to give the close-to-hole warning
      // instead of the no-material error.
      txtX.Text = "145";
      Utils.Type (Utils.KeyShort.RETURN);
      Utils.MouseMove (new System.Drawing.Point (X, Y));
      Assert.IsNotNull (Utils.FindTooltip ("Suction cup close to hole"), "Tool tip not displayed");
      win.FindFirstDescendant (a => a.ByName ("Suction")).Click ();
      var win1 = Utils.WaitForGlob ();
      win1.FindFirstDescendant (a => a.ByAutomationId ("CupNo")).AsComboBox ().Select (6);
      win1.FindFirstDescendant (a => a.ByAutomationId ("CupState")).AsComboBox ().Select ("Off").Click ();
      Utils.MouseMove (new System.Drawing.Point (X, Y));
      Assert.True (Utils.FindTooltip ("Suction cup close to hole") is null);
    }

    [Test(2156, "The regrip during bend is now supported by the 'Grip Other Side' option", Type = TestType.Regression)]
    public void Test_C201395()
    {
      Utils.OpenFile(Utils.tData + "C201395.fxdiag");
      var nav = Utils.ExpandBendNavigator();
      int x = nav.FindFirstDescendant(a => a.ByName("5R")).GetClickablePoint().X;
      int y = nav.FindFirstDescendant(a => a.ByName("Gripper")).GetClickablePoint().Y;
      Utils.MouseClick(x, y);
      var win = Utils.WaitForGlob();
      // Advanced is clicked only when Set Grip Plane is not found, so that its contents are
      // present before the Grip Other Side search.
      if (win.FindFirstDescendant(a => a.ByName("Set Grip Plane")) == null)
        win.FindFirstChild(a => a.ByName("Advanced")).Click();
      Assert.IsNotNull(win.FindFirstDescendant(a => a.ByName("Grip Other Side")), "Grip Other Side button not found");
    }

    [Test(2158, "Two regrips can be added between bends", Type = TestType.Functional)]
    public void Test_C201394()
    {
      Utils.PerformBendTech(Utils.tData + "00.16.dxf", "121100", "");
      var nav = Utils.ExpandBendNavigator();

      nav.FindFirstDescendant (a => a.ByName ("1")).DoubleClick ();
      var win = Utils.WaitForGlob();
      Assert.IsNotNull(win.FindFirstChild(a => a.ByName("Bend 1")), "Bend 1 glob not opened");
      var btnRegrip = win.FindFirstDescendant(a => a.ByName("Add Regrip"));
      btnRegrip.Click();
      // The popup menu is read as the children of the first Window child of the main window, which
      // Add Regrip is expected to open.
      var popMenu = Utils.MainWin.FindFirstChild(a => a.ByControlType(ControlType.Window)).FindAllChildren().ToList();
      // First throws when no item matches, so a missing option stops the test here before
      // IsNotNull is reached.
      Assert.IsNotNull(popMenu.First(a => a.Name.Contains("During (Parallel)")), "During option not displayed");
      popMenu.First(a => a.Name.Contains("After (Post-Bend)")).Click();

      nav.FindFirstDescendant(a => a.ByName("2")).DoubleClick();
      win = Utils.WaitForGlob();
      Assert.IsNotNull(win.FindFirstChild(a => a.ByName("Bend 2")), "Bend 2 glob not opened");
      btnRegrip = win.FindFirstDescendant(a => a.ByName("Add Regrip"));
      btnRegrip.Click();
      popMenu = Utils.MainWin.FindFirstChild(a => a.ByControlType(ControlType.Window)).FindAllChildren().ToList();
      Assert.IsNotNull(popMenu.First(a => a.Name.Contains("Before (Station)")), "Before option not displayed");
      // Bend 1 receives an After regrip and bend 2 a Before regrip; the dump below must show both.
      popMenu.First(a => a.Name.Contains("Before (Station")).Click();

      // The dump is compared with the expected file through temp.txt under tempPath, so the whole
      // resulting bend tech must match line by line.
      Utils.DumpBendTech();
      Assert.AreTextFilesEqual(tData + "C201394.txt", tempPath + "temp.txt");
    }
    
    [Test(2159, "Reorder sequence by moving bend 3 to bend 1 while preserving cell component visibility", Type = TestType.Regression)]
    public void Test_C214191()
    {
      Utils.OpenFile(Utils.tData + "C214191.fxdiag");
      var nav = Utils.ExpandBendNavigator();
      var RGrp3 = nav.FindFirstDescendant (a => a.ByName ("3")).BoundingRectangle.Location; //BendLoc3
      var RGrp1=nav.FindFirstDescendant(a => a.ByName("1")).BoundingRectangle.Location; //BendLoc1
      // Point is a value type, so Offset shifts only this local copy: a bend 1 corner at (400,
      // 120) gives a drop point of (350, 120), just left of bend 1.
      RGrp1.Offset(-50,0);
      // Dragging bend 3's top-left corner to that point moves bend 3 to the front of the sequence;
      // the dump then records the new order and visibility.
      Utils.DragAndDrop(RGrp3, RGrp1);
      Utils.DumpBendTech();
      Assert.AreTextFilesEqual(tData + "C214191.txt", tempPath+"temp.txt");
     
    }
    
    [Test(2164, "Undetected collision between jaw gripper and ground track", Type = TestType.Functional)]
    public void Test_C168150()
    {
      Utils.OpenFile(Utils.tData + "C168150.fxdiag");
      var nav=Utils.ExpandBendNavigator();
      int X = nav.FindFirstDescendant (a => a.ByName ("D1")).GetClickablePoint ().X;
      int Y = nav.FindFirstDescendant (a => a.ByName ("Gripper")).GetClickablePoint ().Y;
      // Hovering the Gripper cell of column D1 must show the rail collision tooltip.
      Utils.MouseMove (new System.Drawing.Point (X,Y));
      Assert.IsNotNull (Utils.FindTooltip ("Gripper collides with robot rail"), "Tool tip not displayed");
    }
  }
}
