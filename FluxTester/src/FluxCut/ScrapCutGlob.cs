/*
 * Covers the scrap cut glob, which is reached from a contour glob. Open clicks Create Scrap
 * Tooling on the element passed in, then waits for the next glob and throws if none is returned.
 * Properties read and write named controls through GlobHelper, and ClickContourTooling returns a
 * freshly opened ContourGlob.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;

namespace FluxTester.FluxCut;

internal class ScrapCutGlob
{
    ScrapCutGlob(AutomationElement glob) { mGlob = glob; }
    public static ScrapCutGlob Open( AutomationElement contourGlob )
    {
        // Takes the contour glob's element rather than its wrapper, because the button is clicked
        // here before the wait.
        contourGlob.FindFirstDescendant( aSel => aSel.ByName( "Create Scrap Tooling" ) ).Click();
        var lGlob = Utils.WaitForGlob() ?? throw new InvalidOperationException( "Scrap Cut glob did not open" );
        return new ScrapCutGlob( lGlob );
    }

    public static string Name => "Scrap Cut glob";
    public CutUtils.ECutCondition Condition
    {
        get => GlobHelper.ReadCC( GlobHelper.GetComboBox( mGlob, "CutCondition" ) );
        set => GlobHelper.SetComboBox( mGlob, "CutCondition", GlobHelper.ParseCC( value ) );
    }
    public string ApproachLength { get => GlobHelper.GetTextBox( mGlob, "ScrapGridAppLength" ); set => GlobHelper.SetTextBox( mGlob, "ScrapGridAppLength", value ); }
    public string GridSize { get => GlobHelper.GetTextBox( mGlob, "ScrapGridSize" ); set => GlobHelper.SetTextBox( mGlob, "ScrapGridSize", value ); }
    public ContourGlob ClickContourTooling()
    {
        mGlob.FindFirstChild( aSel => aSel.ByName( "Contour Tooling" ) ).Click();
        // ContourGlob.Open runs its section expansion again on the glob it finds.
        return ContourGlob.Open();
    }
    public void ClickAllSC() => mGlob.FindFirstChild( aSel => aSel.ByName( "All Scrap Cuts" ) ).Click();

    readonly AutomationElement mGlob;

}
