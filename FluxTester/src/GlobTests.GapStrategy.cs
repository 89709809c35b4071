/*
 * UI automation tests that drive the Flux application through FlaUI and the shared Utils helpers.
 * Each test opens a part or dialog, finds controls by name, automation ID, class or control type,
 * and then types keys, edits text or clicks. It checks the result through assertions on control
 * text, tooltips, crash status, or a history file that an in-app script writes to temp.txt under
 * Utils.tempPath and the test then reads back. Tests that change machine settings or write temp
 * files undo this in finally blocks. AddGapAndCompare is a helper that compares dumped bend-tech
 * output with a stored reference file.
 */
using System;
using System.Data.SqlTypes;
using System.Drawing;
using System.Dynamic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml.Linq;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.WindowsAPI;
using FlaUI.UIA3.Converters;
using Flit;
using static System.Net.Mime.MediaTypeNames;
using static System.Text.RegularExpressions.Regex;

namespace FluxTester
{
  partial class GlobTests
  {
    /// <summary>
    /// The key is typed to answer the gap dialog and also picks the reference file: 'A' compares
    /// against PunchholderGap.txt and any other key against PunchGap.txt.
    /// </summary>
    internal static void AddGapAndCompare ( char key )
    {
      // The measure is converted to a screen pixel before clicking, and the false argument makes
      // it a single click rather than a double click.
      Utils.MouseClick ( Utils.MeasurePtToPixel ( new Utils.Measure ( -170, -5, 200 ) ), false );
      var glob = Utils.WaitForGlob ();
      // "Add Gap" is only expanded into view through "Advanced" when the button is not already a
      // descendant, so an already-open section is not clicked again.
      if ( glob.FindFirstDescendant ( a => a.ByName ( "Add Gap" ) ) == null )
        glob.FindFirstChild ( a => a.ByName ( "Advanced" ) ).Click ();
      Utils.FindElement ( () => glob.FindFirstDescendant ( a => a.ByName ( "Add Gap" ) ) ).Click ();
      glob.FindFirstDescendant ( a => a.ByName ( "OK" ) ).DoubleClick ();
      Utils.Type ( key );
      Utils.DumpBendTech ();
      // The bend-tech dump is expected in temp.txt under Utils.tempPath, which is compared line by
      // line with the chosen reference.
      Assert.AreTextFilesEqual ( Utils.tData + ( key == 'A' ? "bendtooling/C200340/PunchholderGap.txt" : "bendtooling/C200340/PunchGap.txt" ), Utils.tempPath + "temp.txt" );
    }

    [Test ( 5032,
      "Flux should detect geometry errors (2 outer contours)and switch the GAP strategy automatically",
      Type = TestType.Regression )]
    public void Test_C112149 ()
    {
      // The finally block deletes machine 120057's settings.curl and reloads that machine, so the
      // Ask settings written below do not leak into later tests, even when an assertion fails.
      try
      {
        // Both 2D and 3D GAP strategies are set to Ask, so pressing 'b' opens the Adapt Geometry
        // panel, where '2' is typed to pick a strategy.
        string curlToolmap = "(FluxSettings) { Bend:{ BendGAP2D:Ask BendGAP3D:Ask } }";
        var win = Utils.OpenFile ( Utils.tData + "C13540.stp" );
        Utils.ConfigureMachine ( "120057", curlToolmap );
        Utils.Type ( "2" );
        Utils.SelectBendline ( 1 );
        var glob = Utils.WaitForGlob ( win );
        // Bend radius and K-factor are captured before bending so the test can later prove that
        // the automatic strategy switch left the glob values unchanged.
        string oldBendRadius = glob.FindFirstChild ( "BendRadius" ).AsTextBox ().Text;
        string oldKFactor = glob.FindFirstChild ( "KFactor" ).AsTextBox ().Text;
        Utils.Type ( "b" );
        // The fixed pause gives the GAP panel time to appear, because the following lookup is made
        // only once.
        Thread.Sleep ( 300 );
        Assert.IsNotNull ( win.FindFirstChild ().FindFirstChild ( a => a.ByName ( "Adapt Geometry" ) ), "GAP panel is not opened" );
        Utils.Type ( '2' );
        Thread.Sleep ( 300 );
        // The script dumps the console history to temp.txt, and WaitForFileExists runs before the
        // file is read, so the read does not race the dump.
        Utils.RunScriptWithOutput ( $"Flux.MConsole.DumpHistory (@\"{Utils.tempPath}temp.txt\"); var result = \"done\";" );
        Utils.WaitForFileExists ();
        Assert.True ( System.IO.File.ReadAllText ( $"{Utils.tempPath}temp.txt" ).Contains ( "Model regeneration failed. Geometry adaptation strategy changed to 'Don't Change Anything'" ) );
        //check on saved glob values
        Utils.Type ( '2' );
        Utils.SelectBendline ( 1 );
        glob = Utils.WaitForGlob ( win ); 
        Assert.IsNotNull ( glob.FindFirstChild ( a => a.ByName ( "Bend-line" ) ), "Bend line glob is not opened" );
        Assert.AreEqual ( glob.FindFirstChild ( "BendRadius" ).AsTextBox ().Text, oldBendRadius );
        Assert.AreEqual ( glob.FindFirstChild ( "KFactor" ).AsTextBox ().Text, oldKFactor );
      }
      finally
      {
        System.IO.File.Delete ( Utils.fluxDataPath + @"machine/120057/settings.curl" );
        Utils.RunScript ( "Flux.Machine.Reload (120057);" );
      }
    }

    [Test ( 5033,
      "Flux should allow manual input of prebend angle upto the target angle.",
      Type = TestType.Regularity )]
    public void Test_C84521 ()
    {
      var win = Utils.PerformBendTech ( Utils.tData + "00.01.dxf" );
      var tree = Utils.ExpandBendNavigator ();
      tree.FindFirstDescendant ( ( a ) => a.ByName ( "1" ) ).DoubleClick ();
      var rightWin = Utils.WaitForGlob ();
      // The control-type filter picks the checkbox itself rather than any other element named
      // "Pre-bending".
      rightWin.FindFirstChild ( a => a.ByName ( "Pre-bending" ).And ( a.ByControlType ( FlaUI.Core.Definitions.ControlType.CheckBox ) ) ).AsCheckBox ().Click ();
      Utils.MouseMove ( rightWin.FindFirstChild ( "PrebendAngle" ).GetClickablePoint () );
      // The tooltip gives the accepted prebend range of 91 to 179.
      Assert.IsNotNull ( Utils.FindTooltip ( "91  ►  179" ), "Tool tip is not displayed" );
      // 179 is the upper bound and 123 lies inside the range; each one, committed with Return,
      // must read back unchanged.
      string[] val = new string[] { "179", "123" };

      for ( int i = 0; i < val.Length; i++ )
      {
        rightWin.FindFirstChild ( "PrebendAngle" ).AsTextBox ().Text = val[ i ];
        Utils.Type ( Utils.KeyShort.RETURN );
        Assert.AreEqual ( rightWin.FindFirstChild ( "PrebendAngle" ).AsTextBox ().Text, val[ i ] );
      }
      // 181 is above the range, and the expected text 179 shows that an out-of-range entry is
      // clamped to the maximum rather than kept or rejected.
      rightWin.FindFirstChild ( "PrebendAngle" ).AsTextBox ().Text = "181";
      Utils.Type ( Utils.KeyShort.RETURN );
      Assert.AreEqual ( rightWin.FindFirstChild ( "PrebendAngle" ).AsTextBox ().Text, "179" );
    }

    [Test ( 2161,
      "Third-party components dialog is updated",
      Type = TestType.Integration )]
    public void Test_C200587 ()
    {
      Utils.OpenFlux ();
      var win = Utils.MainWin;
      var mainMenu = win.FindFirstChild ( "mMainMenu" );
      Assert.IsNotNull ( mainMenu, "MainMenu not displayed" );
      FlaUI.Core.AutomationElements.MenuItem menuHelp = mainMenu.FindFirstChild ( "menuHelp" ).AsMenuItem ();
      // Help menu items are matched by the automation ID menuAbout, not by visible text.
      var menuAbout = menuHelp.Items.First ( a => a.AutomationId == "menuAbout" );
      menuAbout.Click ();
      var hyperLink = win.FindFirstDescendant ( a => a.ByClassName ( "Hyperlink" ) );
      hyperLink.Click ();
      var el = win.FindFirstDescendant ( a => a.ByControlType ( FlaUI.Core.Definitions.ControlType.Edit ) );
      // The edit control's text is read through the UI Automation Value pattern and cast to
      // string.
      string text = ( string ) el.Patterns.Value.Pattern.Value;
      Assert.True ( text.Contains ( "Version: See \"About\" dialog for version details" ) );
      // One Escape is sent for each of the two layers opened, the hyperlink's window and the About
      // dialog.
      for ( int i = 0; i < 2; i++ )
        Utils.Type ( Utils.KeyShort.ESCAPE );
    }

    [Test ( 2162,
      "Flux crashes when pre-bend angle gets changed",
      Type = TestType.Integration )]
    public void Test_C200554 ()
    {
      var win = Utils.PerformBendTech ( Utils.tData + "C200554.geo" );
      var win2 = Utils.ExpandBendNavigator ();
      win2.FindFirstDescendant ( ( a ) => a.ByName ( "1" ) ).DoubleClick ();
      var rightWin = Utils.WaitForGlob ();
      Assert.IsNotNull ( rightWin.FindFirstChild ( a => a.ByName ( "Bend 1" ) ), "Bend 1 glob not opened" );
      var prebend = rightWin.FindFirstChild ( a => a.ByAutomationId ( "PrebendAngle" ) ).AsTextBox ();
      prebend.Text = "60";
      // Clicking the glob's first child moves focus out of the textbox after the new prebend value
      // of 60 is entered.
      rightWin.FindFirstChild ().Click ();
      Utils.Type ( "w" );
      // The script selects the first mount of the first operation's setup, the step that must not
      // crash after the prebend change.
      Utils.RunScript ( "Flux.Hub.SetSelection (Flux.PartEditor.Current.Part.BendTech.Ops[0].Setup.Mounts[0], Flux.EModifiers.None)" );
      Assert.False ( Utils.FluxCrashed ( true ), "FluxCrashed ()" );
      rightWin.FindFirstChild ().Click ();
      Utils.Type ( Utils.KeyShort.ESCAPE );
    }

    [Test ( 2169,
      "BendAid type is stored as NIL in options.ini",
      Type = TestType.Integration )]
    public void Test_C257576 ()
    {
      // FlushTempPath in finally removes the saved .fx file and temp.txt whether or not the test
      // passes.
      try
      {
        var win = Utils.PerformBendTech ( Utils.tData + "00.01.dxf", machineID: "120087" );
        var dlg = Utils.OpenFluxDlg ( Utils.FluxDBDlg.Machines );
        var machine = dlg.FindFirstChild ( "cInstalledFrame" ).FindFirstChild ( a => a.ByName ( "120087" ) );
        Assert.IsNotNull ( machine, "" );
        machine.Click ();
        var toolMap = dlg.FindFirstChild ( a => a.ByName ( "Tool Map" ) );
        Assert.IsNotNull ( toolMap, $"toolmap settings not opened" );
        toolMap.Click ();
        var editor = dlg.FindFirstChild ( a => a.ByName ( "ToolMapEditor" ) );
        var textbox = editor.FindAllChildren ( a => a.ByControlType ( FlaUI.Core.Definitions.ControlType.Edit ) )[ 0 ].AsTextBox ();
        // The tool map is entered one mapping per line, and the first line maps BD09 to the
        // differently cased Bd09.
        textbox.Text = "BD09=Bd09\nBD33=BD33\nGN01=GN01\nGN02=GN02";
        var okBtn = editor.FindFirstChild ( a => a.ByName ( "OK" ) );
        okBtn.Click ();

        dlg.FindFirstChild ().Click ();
        Utils.Type ( 's', Utils.KeyShort.CONTROL );
        var saveWin = Utils.FindElement ( () => win.FindFirstChild ( a => a.ByName ( "Save As" ) ) );
        saveWin.FindFirstDescendant ( a => a.ByName( "All locations")).Click ();

        // The temp path is typed into the Save As dialog and Return is pressed twice before Save
        // is clicked.
        Utils.Type ( Utils.tempPath );
        for ( int i = 0; i < 2; i++ )
          Utils.Type ( Utils.KeyShort.RETURN );
        saveWin.FindFirstChild ( a => a.ByName ( "Save" ) ).Click ();
       
        Utils.Type ( 'o', Utils.KeyShort.CONTROL );
        var openWin = Utils.FindElement ( () => win.FindFirstChild ( a => a.ByName ( "Open" ) ) );
        var filename = Utils.FindElement ( () => openWin.FindFirstDescendant ( a => a.ByControlType ( FlaUI.Core.Definitions.ControlType.Edit ).And (a.ByName("File name:")) ) );
        filename.Click ();
        // The file saved above as 00.01.fx is reopened from the temp path, and the pause lets the
        // typed name settle before Return.
        Utils.Type ( Utils.tempPath + "00.01.fx" );
        Thread.Sleep ( 1000 );
        Utils.Type ( Utils.KeyShort.RETURN );
        Utils.RunScriptWithOutput ( $"Flux.MConsole.DumpHistory (@\"{Utils.tempPath}temp.txt\"); var result = \"done\";" );
        Utils.WaitForFileExists ();
        // Only the last history line is checked, so the message must not be the entry logged by
        // reopening the saved file.
        var lastLine = System.IO.File.ReadLines ( $"{Utils.tempPath}temp.txt" ).Last ();
        Assert.False ( lastLine.Contains ( "Bending aid <None> not found; no bending aids used" ) );
      }
      finally { Utils.FlushTempPath (); }
    }

    [Test ( 2170,
      "Flux performs bend tooling with ACB laser",
      Type = TestType.Integration )]
    public void Test_C257577 ()
    {
      Utils.OpenFlux ();
      var dlg = Utils.OpenFluxDlg ( Utils.FluxDBDlg.Machines );
      // The search box filters the available machines to 120067 before the named TruBend entry is
      // looked up.
      dlg.FindFirstChild ( a => a.ByClassName ( "FXSearchBox" ) ).FindFirstChild ( a => a.ByControlType ( FlaUI.Core.Definitions.ControlType.Edit ) ).AsTextBox ().Text = "120067";
      var machine = dlg.FindFirstChild ( "cAvailable" ).FindFirstDescendant ( a => a.ByName ( "TruBend 5130 (X, 6-axes) B23" ) );
      machine.Click ();
      var installBtn = dlg.FindFirstChild ( "cInstall" );
      // The install button must be enabled once the available machine is selected; then the
      // ACB-Laser option is chosen.
      Assert.True ( installBtn.IsEnabled, "installBtn.IsEnabled" );
      installBtn.Click ();
      dlg.FindFirstChild ( a => a.ByName ( "ACB-Laser" ) ).Click ();
      dlg.FindFirstChild ().Click ();
      Utils.OpenFile ( Utils.tData + "00.01.dxf" );
      Utils.Type ( 'b' );
      Assert.False ( Utils.FluxCrashed ( true ), "FluxCrashed ()" );
    }

    [Test ( 4532,
      "C29497: Flux should report punch and die collision during overbend when coining tools are used to perform airbending",
      Type = TestType.Regression )]
    public void Test_C146499 ()
    {
      Utils.PerformBendTech ( Utils.tData + "00.01.dxf" );
      var tree = Utils.ExpandBendNavigator ();
      // x comes from the column of bend "1" and y from the Punch row, so the click lands on the
      // punch cell for bend 1.
      int x = tree.FindFirstDescendant ( ( a ) => a.ByName ( "1" ) ).GetClickablePoint ().X;
      int y = tree.FindFirstDescendant ( ( a ) => a.ByName ( "Punch" ) ).GetClickablePoint ().Y;
      Utils.MouseClick ( x, y );
      var glob = Utils.WaitForGlob ();
      glob.FindFirstDescendant ( a => a.ByName ( "Change Tool" ) ).Click ();
      var changeTolbtn = Utils.FindElement ( () => Utils.MainWin.FindFirstChild ( a => a.ByName ( "BReplaceToolDlg" ) ) );
      // The tool search is filtered to "OW211, R1", and the short pause lets the list update
      // before its first item is located.
      changeTolbtn.FindFirstChild ( a => a.ByClassName ( "FXSearchBox" ) ).FindFirstChild ( a => a.ByControlType ( FlaUI.Core.Definitions.ControlType.Edit ) ).AsTextBox ().Text = "OW211, R1";
      Thread.Sleep ( 100 );
      var pt = changeTolbtn.FindFirstChild ( a => a.ByClassName ( "ScrollViewer" ) ).FindFirstChild ().GetClickablePoint ();
      // The click goes 50 pixels below the first list child's clickable point, whereas the die
      // pick below goes 50 pixels above.
      pt.Offset ( 0, 50 );
      Utils.MouseClick ( pt, doubleClick: false );
      Thread.Sleep ( 500 );
      Utils.MouseClick ( new Point ( x, tree.FindFirstDescendant ( ( a ) => a.ByName ( "Die" ) ).GetClickablePoint ().Y ) );
      Utils.WaitForGlob ().FindFirstDescendant ( a => a.ByName ( "Change Tool" ) ).Click ();
      var changeTolbtn2 = Utils.FindElement ( () => Utils.MainWin.FindFirstChild ( a => a.ByName ( "BReplaceToolDlg" ) ) );
      changeTolbtn2.FindFirstChild ( a => a.ByClassName ( "FXSearchBox" ) ).FindFirstChild ( a => a.ByControlType ( FlaUI.Core.Definitions.ControlType.Edit ) ).AsTextBox ().Text = "EV044";
      Thread.Sleep ( 100 );
      var pt2 = changeTolbtn2.FindFirstChild ( a => a.ByClassName ( "ScrollViewer" ) ).FindFirstChild ().GetClickablePoint ();
      pt2.Offset ( 0, -50 );
      Utils.MouseClick ( pt2, doubleClick: false );
      // The pointer is moved to bend 1's x at screen y 0, and the "Coining" collision tooltip is
      // expected there and again at bend 2's x.
      Utils.MouseMove ( new Point ( x, 0 ) );
      Assert.IsNotNull ( Utils.FindTooltip ( "Coining" ), "Collision tooltip not displayed" );
      Utils.MouseMove ( new Point ( tree.FindFirstDescendant ( ( a ) => a.ByName ( "2" ) ).GetClickablePoint ().X, 0 ) );
      Assert.IsNotNull ( Utils.FindTooltip ( "Coining" ), "Collision tooltip not displayed" );
    }

  }

}
