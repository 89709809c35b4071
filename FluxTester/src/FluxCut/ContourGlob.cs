/*
 * Gives tests a handle on the contour glob's UI Automation element, so they can press its buttons
 * and read or write its fields by name. Open waits for a glob through Utils.WaitForGlob, wraps it,
 * and runs ExpandIfMissing for the Microjoints and Scrap headers before returning it. Most buttons
 * are looked up by exact name among all descendants. Part and Tooling are looked up among direct
 * children only, and they hand off to PartGlob.Open and LaserCutGlob.Open, which wait for the next
 * glob. Field properties go through GlobHelper on every access and cache nothing.
 */
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using static FluxTester.FluxCut.GlobHelper;

namespace FluxTester.FluxCut;

internal class ContourGlob
{
    /// <summary>
    /// Private, so instances come only from Open, which has already turned a missing glob into an
    /// exception.
    /// </summary>
    ContourGlob(AutomationElement glob) { mGlob = glob; }
    public static ContourGlob Open()
    {
        // WaitForGlob can return null; that case becomes an InvalidOperationException, so callers
        // never hold a wrapper around nothing.
        var lGlob = Utils.WaitForGlob() ?? throw new InvalidOperationException( "Contour glob did not open" );
        var lib = new ContourGlob( lGlob );
        // Runs before the wrapper is returned, so the probes for Add and Create Scrap Tooling are
        // handled before any click method is used.
        lib.ExpandSections();
        return lib;

    }
    public static string Name => "Contour glob";
    /// <summary>
    /// Searches all descendants for an exact name. If no control matches, the search yields null
    /// and Click throws.
    /// </summary>
    public void ClickDelete() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Delete" ) ).Click();
    public void ClickCopyTooling() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Copy Tooling" ) ).Click();
    public void ClickSplitTooling() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Split Tooling" ) ).Click();
    public void ClickSplitToolingDone() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Done" ) ).Click();
    public void ClickMJAdd() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Add" ) ).Click();
    public void ClickMJReduce() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Reduce" ) ).Click();
    public void ClickMJRemoveAll() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Remove All" ) ).Click();
    /// <summary>
    /// ScrapCutGlob.Open clicks Create Scrap Tooling on this element itself and then waits for the
    /// scrap glob.
    /// </summary>
    public ScrapCutGlob ClickCreateScrapTooling() => ScrapCutGlob.Open( mGlob );
    public bool IsDeleteScrapToolingEnabled() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Delete Scrap Tooling" ) ).IsEnabled;
    public void ClickDeleteScrapTooling() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Delete Scrap Tooling" ) ).Click();
    public PartGlob ClickPart()
    {
        // Only direct children are searched for Part, unlike the button lookups above.
        mGlob.FindFirstChild( aSel => aSel.ByName( "Part" ) ).Click();
        return PartGlob.Open();

    }
    public LaserCutGlob ClickTooling()
    {
        mGlob.FindFirstChild( aSel => aSel.ByName( "Tooling" ) ).Click();
        // No step indices are passed, so LaserCutGlob.Open falls back to selecting cut step 0
        // through its script.
        return LaserCutGlob.Open();
    }
    public void ClickSelectAll() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Select All" ) ).Click();
    public void ClickAllInner() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "All inner" ) ).Click();
    public void ClickSimilarShapes() => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Similar Shapes" ) ).Click();

    public bool UsePieStrategy { get => GlobHelper.GetCheckBox( mGlob, "UsePieStrategy" ); set => GlobHelper.SetCheckBox( mGlob, "UsePieStrategy", value ); }
    public string WaitAtCenter { get => GlobHelper.GetTextBox( mGlob, "PieWaitTime" ); set => GlobHelper.SetTextBox( mGlob, "PieWaitTime", value ); }
    public string SplitToolingCornerOffset { get => GlobHelper.GetTextBox( mGlob, "CornerOffset" ); set => GlobHelper.SetTextBox( mGlob, "CornerOffset", value ); }
    /// <summary>
    /// This is the same WirejointOnOff control that LaserCutGlob.MJOnOff reads and writes.
    /// </summary>
    public bool SplitToolingMicrojoint { get => GlobHelper.GetCheckBox( mGlob, "WirejointOnOff" ); set => GlobHelper.SetCheckBox( mGlob, "WirejointOnOff", value ); }

    readonly AutomationElement mGlob;

    void ExpandSections()
    {
        // Each call pairs a probe for a control with a click on a header child. The ?. means a
        // missing header gives no click instead of a null-reference throw.
        ExpandIfMissing(
            () => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Add" ) ),
            () => mGlob.FindFirstChild( aSel => aSel.ByName( "Microjoints" ) )?.Click()
        );

        ExpandIfMissing(
            () => mGlob.FindFirstDescendant( aSel => aSel.ByName( "Create Scrap Tooling" ) ),
            () => mGlob.FindFirstChild( aSel => aSel.ByName( "Scrap" ) )?.Click()
        );
    }
}
