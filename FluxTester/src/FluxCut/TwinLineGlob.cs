using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;

namespace FluxTester.FluxCut;

//
// Twinline Tooling glob helper
//
// Opens and controls the "Twinline Tooling glob".
//
// Obtained via:
//      Select any placement, click on [Twinline Tooling] button:
//          PlacementGlob -> ClickTwinlineTooling()
//
internal class TwinLineGlob
{
    readonly AutomationElement mGlob;

    TwinLineGlob(AutomationElement glob) => mGlob = glob;

    // ---- Entry-point helper ------------------------------------------------

    public static TwinLineGlob Open()
    {
        // Does no selection of its own; it relies on the Twinline Tooling button having already
        // been clicked.
        var glob = Utils.WaitForGlob()
            ?? throw new System.InvalidOperationException("Twinline Tooling glob did not open");
        return new TwinLineGlob(glob);
    }

    public static string Name => "Twinline Tooling glob";

    /// <summary>Click "One Piece" button.</summary>
    public void ClickOnePiece () => mGlob.FindFirstDescendant (a => a.ByName ("One Piece")).Click ();

    /// <summary>Click "One Free Piece" button.</summary>
    public void ClickOneFreePiece () => mGlob.FindFirstDescendant (a => a.ByName ("One Free Piece")).Click ();

    /// <summary>Click "Apply Finishing Rules" button.</summary>
    public void ClickApplyFinishingRules () => mGlob.FindFirstDescendant (a => a.ByName ("Apply Finishing Rules")).Click ();

    /// <summary>Click "Microjoint Islands" button.</summary>
    public void ClickMicrojointIslands () => mGlob.FindFirstDescendant (a => a.ByName ("Microjoint Islands")).Click ();

    /// <summary>Click "Clear Finishing" button.</summary>
    public void ClickClearFinishing () => mGlob.FindFirstDescendant (a => a.ByName ("Clear Finishing")).Click ();

    /// <summary>Click "Placement" button — navigates back to the parent PlacementGlob.</summary>
    public PlacementGlob ClickPlacement ()
    {
        // The click brings the glob back for the placement selected earlier, so Open selects none.
        mGlob.FindFirstDescendant (a => a.ByName ("Placement")).Click ();
        return PlacementGlob.Open (viaTwinLineGlob: true);
    }
}
