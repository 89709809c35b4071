using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using System.Linq;

namespace FluxTester.FluxCut;

//
// Placement glob helper
//
// part placement glob is obtained by selecting a part in the layout, usually by left click
//
// Placement glob mostly consists of button like visible buttons, with a visible textbox that
// displays layout dimensions, instruction to edit the dimension, followed by textbox to overtype
// an edited dimension
//
// When creating a tester, just select a part in the layout by whatever means, usually left-click
//
// After creating a placement tester, click on `Layout` button, which is expanded into a Layout
// glob
//

internal class PlacementGlob
{
    /// <summary>
    /// Root of the placement glob; the Position section must be expanded before the Pm* text boxes
    /// can be found under it.
    /// </summary>
    readonly AutomationElement mGlob;

    PlacementGlob(AutomationElement glob) => mGlob = glob;

    // ---- Entry-point helper ------------------------------------------------

    /// <summary>Open glob via layout selection</summary>
    public static PlacementGlob Open(params int[] pcmts) => Open (false, pcmts);

    /// <summary>
    /// With viaTwinLineGlob the "Placement" button has already brought the glob back for the
    /// current selection, so nothing is cleared or selected again.
    /// </summary>
    public static PlacementGlob Open(bool viaTwinLineGlob, params int[] pcmts)
    {
        // Escape is sent only when the command bar is not the first child, so an existing
        // selection is cleared first.
        if (!viaTwinLineGlob && Utils.MainWin.FindChildAt (0).AutomationId != "CmdBar") Utils.Type (Utils.KeyShort.ESCAPE);
        if (!viaTwinLineGlob) SelectPlacements(pcmts);
        var glob = Utils.WaitForGlob()
            ?? throw new System.InvalidOperationException("Placement glob did not open for placement indices " + string.Join(", ", pcmts));
        // The section is expanded before returning, so callers can read Left, Bottom, Right and
        // Top right away.
        var pg = new PlacementGlob (glob);
        pg.ExpandSection ();
        return pg;
    }

    // ---- Editable properties -----------------------------------------------

    public string Angle {
        get => GlobHelper.GetTextBox(mGlob, "PmAngle");
        set => GlobHelper.SetTextBox(mGlob, "PmAngle", value);
    }

    public string Left {
        get => GlobHelper.GetTextBox(mGlob, "PmLeft");
        set => GlobHelper.SetTextBox(mGlob, "PmLeft", value);
    }

    public string Bottom {
        get => GlobHelper.GetTextBox(mGlob, "PmBottom");
        set => GlobHelper.SetTextBox(mGlob, "PmBottom", value);
    }

    public string Right {
        get => GlobHelper.GetTextBox(mGlob, "PmRight");
        set => GlobHelper.SetTextBox(mGlob, "PmRight", value);
    }

    public string Top {
        get => GlobHelper.GetTextBox(mGlob, "PmTop");
        set => GlobHelper.SetTextBox(mGlob, "PmTop", value);
    }


    // ---- Scripted helpers -------------------------------------------------

    public static string Name => "Placement glob";

    /// <summary>Click the "Delete" button — deletes the selected placements.</summary>
    public void ClickDelete () => mGlob.FindFirstDescendant (a => a.ByName ("Delete")).Click ();

    /// <summary>Click the "Rotate..." button — opens a rotation dialog.</summary>
    public void ClickRotate () => mGlob.FindFirstDescendant (a => a.ByName ("Rotate...")).Click();

    /// <summary>Click the "Edit Tooling..." button — enters tooling edit mode.</summary>
    public void ClickEditTooling () => mGlob.FindFirstDescendant (a => a.ByName ("Edit Tooling...")).Click();

    /// <summary>Exit tooling edit mode (if active).</summary>
    public void ExitEditTooling() => Utils.RunScript("Flux.Layout.Current.EditToolingMode?.Finish ();");

    /// <summary>Click the "Group" button — groups the selected placements.</summary>
    public void ClickGroup () => mGlob.FindFirstDescendant (a => a.ByName ("Group")).Click ();

    /// <summary>Click the "Layout" button — expands into LayoutGlob.</summary>
    public LayoutGlob ClickLayout()
    {
        // This click opens the Layout glob; Open is called with viaPlacementGlob so it does not
        // select the layout again by script.
        mGlob.FindFirstDescendant (a => a.ByName ("Layout")).Click ();
        return LayoutGlob.Open (viaPlacementGlob: true);
    }

    /// <summary>Click the "Toggle" button.</summary>
    public void ClickToggle () => mGlob.FindFirstDescendant (a => a.ByName ("Toggle")).Click ();

    /// <summary>Click "Similar" — selects similar placements.</summary>
    public void ClickSimilar () => mGlob.FindFirstDescendant (a => a.ByName ("Similar")).Click ();

    /// <summary>Click "Same Parts" — selects all placements of the same part.</summary>
    public void ClickSameParts () => mGlob.FindFirstDescendant (a => a.ByName ("Same Parts")).Click ();

    /// <summary>Click "Similar Parts in Row" — selects similar placements in a row.</summary>
    public void ClickSimilarInRow () => mGlob.FindFirstDescendant (a => a.ByName ("Similar Parts in Row")).Click ();

    /// <summary>Click "Similar Parts in Column" — selects similar placements in a column.</summary>
    public void ClickSimilarInColumn () => mGlob.FindFirstDescendant (a => a.ByName ("Similar Parts in Column")).Click ();

    /// <summary>Click "Twinline Tooling" — opens the Twinline Tooling inner glob.</summary>
    public TwinLineGlob ClickTwinlineTooling ()
    {
        // Open only waits for a glob, so this click must come first to make the Twinline glob
        // appear.
        mGlob.FindFirstDescendant (a => a.ByName ("Twinline Tooling")).Click ();
        return TwinLineGlob.Open ();
    }

    // ---- Scripted helpers ----------------------------------------------

    private static void SelectPlacements(params int[] placementIndices)
    {
        // Null or no indices means placement 0; for example, Open() selects the first placement.
        if (placementIndices is null || placementIndices.Length == 0) placementIndices = new [] { 0 };
        // Indices out of range resolve to null and are filtered out, so a bad index shrinks the
        // selection instead of throwing in the script; if all are bad the selection is empty and
        // the glob wait fails.
        Utils.RunScript ([
            "var lay = Flux.Layout.Current;",
            "var placements = lay.PartPlacements.ToArray();",
            $"Flux.Hub.Selection = new[] {{ {string.Join (", ", placementIndices)} }}.Select(i => placements.ElementAtOrDefault(i)).Where(p => p != null);",
            "cls"]);
    }

    /// <summary>
    /// Uses PmLeft to check whether Position is expanded; the "Position" click runs only when
    /// PmLeft is not found.
    /// </summary>
    void ExpandSection () // for Position
    {
        // if the property is missing, click the corresponding expander button to expand
        GlobHelper.ExpandIfMissing (() => mGlob.FindFirstChild("PmLeft"), () => mGlob.FindFirstChild (a => a.ByName ("Position"))?.Click ());
    }
}
