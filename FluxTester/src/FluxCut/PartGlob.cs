/*
 * Covers the part glob and the glob it opens for inserting a laser cut. PartGlob.Open and
 * PartInsertCutGlob.Open each wait through Utils.WaitForGlob and throw InvalidOperationException
 * when no glob is returned. InsertLaserCut clicks its button and returns the wrapped insert-cut
 * glob. InsertLaserMark instead returns the raw element from the wait, which can be null.
 * PartInsertCutGlob's properties read and write named controls through GlobHelper on each access.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;

namespace FluxTester.FluxCut;
internal class PartGlob
{
    PartGlob( AutomationElement glob ) { mGlob = glob; }
    public static PartGlob Open()
    {
        var lGlob = Utils.WaitForGlob() ?? throw new InvalidOperationException( "Part glob did not open" );
        return new PartGlob( lGlob );

    }

    /// <summary>
    /// This is an instance property here, unlike the static Name on the other glob classes.
    /// </summary>
    public string Name => "Part glob";

    public PartInsertCutGlob InsertLaserCut()
    {
        mGlob.FindFirstDescendant( aSel => aSel.ByName( "Insert Laser Cut..." ) ).Click();
        // The click comes first, so the wait picks up the glob that appears after it.
        return PartInsertCutGlob.Open();
    }
    /// <summary>
    /// There is no wrapper and no throw: a null from WaitForGlob goes straight to the caller.
    /// </summary>
    public AutomationElement? InsertLaserMark()
    {
        mGlob.FindFirstDescendant( aSel => aSel.ByName( "Insert Laser Mark..." ) ).Click();
        return Utils.WaitForGlob();
    }

    readonly AutomationElement mGlob;
}

internal class PartInsertCutGlob
{
    PartInsertCutGlob(AutomationElement glob) { mGlob = glob; }
    public static PartInsertCutGlob Open()
    {
        var lGlob = Utils.WaitForGlob() ?? throw new InvalidOperationException( "Part Insert Cut glob did not open" );
        return new PartInsertCutGlob( lGlob );

    }
    public CutUtils.EPierce PierceType
    {
        // The combo text must match an EPierce member name exactly, or Enum.Parse throws.
        get => Enum.Parse<CutUtils.EPierce>( GlobHelper.GetComboBox( mGlob, "PierceType" ) );
        set => GlobHelper.SetComboBox( mGlob, "PierceType", value.ToString() );
    }

    public CutUtils.ECutCondition CutCondition
    {
        get => GlobHelper.ReadCC( GlobHelper.GetComboBox( mGlob, "CutCondition" ) );
        // CutCondition setter goes through ParseCC and the getter maps the shown text back
        // through it.
        set => GlobHelper.SetComboBox( mGlob, "CutCondition", GlobHelper.ParseCC(value) );
    }

    public bool UseAbsoluteDistance { get => GlobHelper.GetCheckBox( mGlob, "UseAbsDistMode" ); set => GlobHelper.SetCheckBox( mGlob, "UseAbsDistMode", value ); }
    public string DistFromContour { get => GlobHelper.GetTextBox( mGlob, "DistFromContour" ); set => GlobHelper.SetTextBox( mGlob, "DistFromContour", value ); }
    public string ChamferAngle { get => GlobHelper.GetTextBox( mGlob, "ChamferAngle" ); set => GlobHelper.SetTextBox( mGlob, "ChamferAngle", value ); }
    public bool FlipBeamOffset { get => GlobHelper.GetCheckBox( mGlob, "FlipBeamOffset" ); set => GlobHelper.SetCheckBox( mGlob, "FlipBeamOffset", value ); }
    /// <summary>
    /// Searches all descendants for an exact name and throws if no Done control is found.
    /// </summary>
    public void ClickDone() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Done" ) ).Click();
    public void ClickInsertLaserMark() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Insert Laser Mark..." ) ).Click();

    public static string Name => "Part Insert Cut glob";

    readonly AutomationElement mGlob;


}
