/*
 * Drives the laser cut glob. Open returns the main window to its command bar with Escape when
 * needed and types 'l' in drawing view. It then selects cut steps by running a script that sets
 * the hub selection, waits for the glob and runs section expansion. Each property reads or writes
 * one named control through GlobHelper at call time, and combo text is parsed into CutUtils enums.
 * Buttons are found by exact name, some among all descendants and some among direct children only.
 * ClickContour hands off to ContourGlob.Open.
 */
using System.Diagnostics;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FluxTester.FluxCut;
namespace FluxTester.FluxCut;

internal class LaserCutGlob
{
    /// <summary>
    /// Private; Open is the only way in, and it runs after the selection script and the wait.
    /// </summary>
    LaserCutGlob(AutomationElement glob) { mGlob = glob; }
    public static LaserCutGlob Open( params int [] plineIndices  )
    {
        // A call with no arguments, or with an explicit null array, selects index 0, the first
        // step of the sequence.
        if (plineIndices is null || plineIndices.Length == 0)
        {
            plineIndices = [0];
        }

        // Compares the AutomationId of the main window's first child. Anything other than CmdBar
        // gets one Escape key. The ! assumes the window has at least one child.
        if (Utils.MainWin.FindChildAt(0)!.AutomationId != "CmdBar")
        {
            Utils.Type( Utils.KeyShort.ESCAPE );
        }

        // Only in the Drawing part view is 'l' typed before the steps are selected.
        if(Utils.IsPartView(Utils.EPartView.Drawing))
        {
            Utils.Type( 'l' );
        }


        // Selection runs before WaitForGlob is called.
        SelectCutSteps( plineIndices );

        // The message lists the requested indices; for example, [2, 5] gives "...for step indices
        // 2, 5".
        var lGlob = Utils.WaitForGlob() ?? throw new InvalidOperationException( "Laser Cut glob did not open for step indices " + string.Join( ", ", plineIndices ) );
        var lib = new LaserCutGlob( lGlob );
        lib.ExpandSections();
        return lib;
    }

    public static string Name => "Laser Cut glob";
    /// <summary>
    /// Searches all descendants for an exact name; Click on the null result throws when the button
    /// is absent.
    /// </summary>
    public void ClickReverse() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Reverse" ) ).Click();
    public void ClickDelete() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Delete" ) ).Click();
    public void ClickChangeChamfer() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Change Chamfer..." ) ).Click();
    
    /// <summary>
    /// Uses DoubleClick, not Click, on this control.
    /// </summary>
    public void ClickSWContour() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Switch Contour Size..." ) ).DoubleClick();
    public void ClickSWContourDone() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Done" ) ).Click();
    
    public ContourGlob ClickContour()
    {
        // Searches direct children only. ContourGlob.Open then waits for a new glob and runs its
        // own section expansion.
        mGlob.FindFirstChild( aSel => aSel.ByName( "Contour" ) ).Click();
        return ContourGlob.Open();

    }

    /// <summary>
    /// These three look only among direct children, unlike ClickReverse and ClickDelete.
    /// </summary>
    public void ClickSimilar() => mGlob.FindFirstChild( aSel => aSel.ByName( "Similar" ) ).Click();

    public void ClickAllInner() => mGlob.FindFirstChild( aSel => aSel.ByName( "All inner" ) ).Click();

    public void ClickAllLaserCuts() => mGlob.FindFirstChild( aSel => aSel.ByName( "All Laser Cuts" ) ).Click();
    

    /// <summary>
    /// Enum.Parse needs the combo text to spell an EPierce member exactly, case included, and any
    /// other text throws ArgumentException. The setter writes the member name from ToString.
    /// </summary>
    public CutUtils.EPierce PierceType { get => Enum.Parse<CutUtils.EPierce>( GlobHelper.GetComboBox( mGlob, "PierceType" ) ); set => GlobHelper.SetComboBox( mGlob, "PierceType", value.ToString() ); }
    /// <summary>
    /// The setter maps the value through ParseCC rather than ToString, and the getter maps the
    /// displayed text back through ParseCC.
    /// </summary>
    public CutUtils.ECutCondition CutCondition { get => GlobHelper.ReadCC( GlobHelper.GetComboBox( mGlob, "CutCondition" ) ); set => GlobHelper.SetComboBox( mGlob, "CutCondition", GlobHelper.ParseCC(value) ); }
    /// <summary>
    /// Text boxes are exposed as strings, so number formatting is up to the caller.
    /// </summary>
    public string AppLen { get => GlobHelper.GetTextBox( mGlob, "AppLength" ); set => GlobHelper.SetTextBox( mGlob, "AppLength", value ); }
    public string AppRadius { get => GlobHelper.GetTextBox( mGlob, "AppRadius" ); set => GlobHelper.SetTextBox( mGlob, "AppRadius", value ); }
    public string AppAngle { get => GlobHelper.GetTextBox( mGlob, "AppAngle" ); set => GlobHelper.SetTextBox( mGlob, "AppAngle", value ); }
    public bool Dimple { get => GlobHelper.GetCheckBox( mGlob, "Dimple" ); set => GlobHelper.SetCheckBox( mGlob, "Dimple", value ); }
    public bool EscOnOff { get => GlobHelper.GetCheckBox( mGlob, "EscapeOnOff" ); set => GlobHelper.SetCheckBox( mGlob, "EscapeOnOff", value ); }
    public string EscLen { get => GlobHelper.GetTextBox( mGlob, "EscLength" ); set => GlobHelper.SetTextBox( mGlob, "EscLength", value ); }
    public string EscRadius { get => GlobHelper.GetTextBox( mGlob, "EscRadius" ); set => GlobHelper.SetTextBox( mGlob, "EscRadius", value ); }
    public string EscAngle { get => GlobHelper.GetTextBox( mGlob, "EscAngle" ); set => GlobHelper.SetTextBox( mGlob, "EscAngle", value ); }
    /// <summary>
    /// This is the same WirejointOnOff control as ContourGlob.SplitToolingMicrojoint.
    /// </summary>
    public bool MJOnOff { get => GlobHelper.GetCheckBox( mGlob, "WirejointOnOff" ); set => GlobHelper.SetCheckBox( mGlob, "WirejointOnOff", value ); }
    public CutUtils.EMicrojointType MJType { get => Enum.Parse<CutUtils.EMicrojointType>( GlobHelper.GetComboBox( mGlob, "MicrojointType" ) ); set => GlobHelper.SetComboBox( mGlob, "MicrojointType", value.ToString() ); }
    public string MJWidth { get => GlobHelper.GetTextBox( mGlob, "WirejointWidth" ); set => GlobHelper.SetTextBox( mGlob, "WirejointWidth", value ); }
    public string NJStability { get => GlobHelper.GetTextBox( mGlob, "NanojointStability" ); set => GlobHelper.SetTextBox( mGlob, "NanojointStability", value ); }
    public CutUtils.EAcceleration Acceleration { get => Enum.Parse<CutUtils.EAcceleration>( GlobHelper.GetComboBox( mGlob, "Acceleration" ) ); set => GlobHelper.SetComboBox( mGlob, "Acceleration", value.ToString() ); }
    public CutUtils.EDynamics Dynamics { get => Enum.Parse<CutUtils.EDynamics>( GlobHelper.GetComboBox( mGlob, "Dynamics" ) ); set => GlobHelper.SetComboBox( mGlob, "Dynamics", value.ToString() ); }
    public CutUtils.EBeamOffset BeamOffset { get => Enum.Parse<CutUtils.EBeamOffset>( GlobHelper.GetComboBox( mGlob, "BeamOffset" ) ); set => GlobHelper.SetComboBox( mGlob, "BeamOffset", value.ToString() ); }
    /// <summary>
    /// Like CutCondition, this is read through ReadCC and written through ParseCC.
    /// </summary>
    public CutUtils.ECutCondition AltCutCondition { get => GlobHelper.ReadCC( GlobHelper.GetComboBox( mGlob, "AltCutCondition" ) ); set => GlobHelper.SetComboBox( mGlob, "AltCutCondition", GlobHelper.ParseCC(value) ); }
    public string CornerOffset { get => GlobHelper.GetTextBox( mGlob, "CornerOffset" ); set => GlobHelper.SetTextBox( mGlob, "CornerOffset", value ); }
    public string ChamferAngle { get => GlobHelper.GetTextBox( mGlob, "ChamferAngle" ); set => GlobHelper.SetTextBox( mGlob, "ChamferAngle", value ); }
    public string TopChamferAngle { get => GlobHelper.GetTextBox( mGlob, "ChamferAngleTop" ); set => GlobHelper.SetTextBox( mGlob, "ChamferAngleTop", value ); }
    public string TopChamferDepth { get => GlobHelper.GetTextBox( mGlob, "ChamferDepthTop" ); set => GlobHelper.SetTextBox( mGlob, "ChamferDepthTop", value ); }
    public string BottomChamferAngle { get => GlobHelper.GetTextBox( mGlob, "ChamferAngleBottom" ); set => GlobHelper.SetTextBox( mGlob, "ChamferAngleBottom", value ); }
    public string BottomChamferDepth { get => GlobHelper.GetTextBox( mGlob, "ChamferDepthBottom" ); set => GlobHelper.SetTextBox( mGlob, "ChamferDepthBottom", value ); }
    public bool ForceVerticalCut { get => GlobHelper.GetCheckBox( mGlob, "BevelForceVCut" ); set => GlobHelper.SetCheckBox( mGlob, "BevelForceVCut", value ); }
    public bool KeepAppAlongBevelLaserPath { get => GlobHelper.GetCheckBox( mGlob, "KeepAppAlongBevelLaserPath" ); set => GlobHelper.SetCheckBox( mGlob, "KeepAppAlongBevelLaserPath", value ); }
    public bool KeepEscAlongBevelLaserPath { get => GlobHelper.GetCheckBox( mGlob, "KeepEscAlongBevelLaserPath" ); set => GlobHelper.SetCheckBox( mGlob, "KeepEscAlongBevelLaserPath", value ); }
    public bool FlipBeamOffset { get => GlobHelper.GetCheckBox( mGlob, "FlipBeamOffset" ); set => GlobHelper.SetCheckBox( mGlob, "FlipBeamOffset", value ); }
    public bool ContinuousChamferTransition { get => GlobHelper.GetCheckBox( mGlob, "ContinuousChamferTransition" ); set => GlobHelper.SetCheckBox( mGlob, "ContinuousChamferTransition", value ); }
    



    /// <summary>
    /// Set once in the constructor; every property and click searches under this element at the
    /// time of the call.
    /// </summary>
    readonly AutomationElement mGlob;
    /// <summary>
    /// The guard covers only null, so an empty array passes through as it is. For indices [1, 3],
    /// the fourth script line becomes "Flux.Hub.Selection = new[] { 1, 3 }.Select (...)", because
    /// the doubled braces in the interpolated string yield single literal braces.
    /// </summary>
    static void SelectCutSteps(params int[] indices)
    {
        if (indices is null)
        {
            indices = [0];
        }
        // Each index is a position in seq, the array copy of the current part's cut sequence, and
        // seq[i].Step is wrapped in a new CutStepInstance with the part's CutTech.
        List<string> script =
        [
            "var part = Flux.Part.Current;",
            "var tech = part.CutTech;",
            "var seq = tech.Sequence.ToArray ();",
            $"Flux.Hub.Selection = new[] {{ {string.Join( ", ", indices )} }}.Select (i => new Flux.CutStepInstance (seq[i].Step, tech, null));",
            "cls"
        ];
        // The whole list, ending with the cls line, is handed to Utils.RunScript as one script.
        Utils.RunScript( script );
    }

    void ExpandSections()
    {
        // Each pair gives a probe for a control and a click on a section header, and ?. skips the
        // click when the header is missing. Approach, Withdrawal, Microjoint and Advanced are
        // matched by text, while Contour and Chamfer are matched by name.
        GlobHelper.ExpandIfMissing(
            () => mGlob.FindFirstChild( aSel => aSel.ByName( "Dimple" ) ),
            () => mGlob.FindFirstChild( aSel => aSel.ByText( "Approach" ) )?.Click()
        );

        // The string overload of FindFirstChild matches by AutomationId. The ! only silences the
        // nullable warning; the lookup can still return null.
        GlobHelper.ExpandIfMissing(
            () => mGlob.FindFirstChild( "EscapeOnOff" )!,
            () => mGlob.FindFirstChild( aSel => aSel.ByText( "Withdrawal" ) )?.Click()
        );

        GlobHelper.ExpandIfMissing(
            () => mGlob.FindFirstChild( "WirejointOnOff" )!,
            () => mGlob.FindFirstChild( aSel => aSel.ByText( "Microjoint" ) )?.Click()
        );

        GlobHelper.ExpandIfMissing(
            () => mGlob.FindFirstChild( aSel => aSel.ByName( "Acceleration" ) ),
            () => mGlob.FindFirstChild( aSel => aSel.ByText( "Advanced" ) )?.Click()
        );

        // The presence of the Similar child is the probe for the Contour section.
        GlobHelper.ExpandIfMissing(
            () => mGlob.FindFirstChild( aSel => aSel.ByName( "Similar" ) ),
            () => mGlob.FindFirstChild( aSel => aSel.ByName( "Contour" ) )?.Click()
        );

        // Either FlipBeamOffset or BevelForceVCut anywhere under the glob counts as found. The
        // second is searched only when the first is null.
        GlobHelper.ExpandIfMissing(
            () => mGlob.FindFirstDescendant( "FlipBeamOffset" ) ?? mGlob.FindFirstDescendant( "BevelForceVCut" ),
            () => mGlob.FindFirstChild( aSel => aSel.ByName( "Chamfer" ) )?.Click()
        );
    }
}
