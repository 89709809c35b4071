using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.WindowsAPI;
using System;

namespace FluxTester.FluxCut;

//
// Layout glob helper
//
// Opens and controls the "Layout glob" that appears when the current layout is selected.
//
internal class LayoutGlob
{
    readonly AutomationElement mGlob;
    LayoutGlob(AutomationElement glob) => mGlob = glob;

    public static LayoutGlob Open(bool viaPlacementGlob = false)
    {
        // Escape is sent here only when not coming from the placement glob, before waiting for
        // the new glob.
        if (!viaPlacementGlob) Utils.Type (Utils.KeyShort.ESCAPE);
        // With viaPlacementGlob the "Layout" button has already changed the selection, so no
        // script runs.
        if (!viaPlacementGlob) SelectLayout();
        var glob = Utils.WaitForGlob()
            ?? throw new System.InvalidOperationException("Layout glob did not open");
        return new LayoutGlob(glob);
    }

    // ---- Editable properties (textboxes only; most controls are buttons) ---

    public string SheetWidth {
        get => GlobHelper.GetTextBox(mGlob, "SheetWidth");
        set => GlobHelper.SetTextBox(mGlob, "SheetWidth", value);
    }

    public string SheetHeight {
        get => GlobHelper.GetTextBox(mGlob, "SheetHeight");
        set => GlobHelper.SetTextBox(mGlob, "SheetHeight", value);
    }

    // ---- Scripted helpers (no direct glob equivalent) ---------------------
    public static string Name => "Layout glob";
    
    /// <summary>Click the "Done" button.</summary>
    public void ClickDone () => mGlob.FindFirstDescendant (a => a.ByName ("Done")).Click();

    /// <summary>Click "Insert Sheet Cut..." — opens a dialog for inserting sheet cutting lines.</summary>
    public void ClickInsertSheetCut () => mGlob.FindFirstDescendant (a => a.ByName ("Insert Sheet Cut...")).Click ();

    /// <summary>Click "Insert Laser Cut..." — opens a dialog for inserting laser cuts.</summary>
    public void ClickInsertLaserCut () => mGlob.FindFirstDescendant (a => a.ByName ("Insert Laser Cut...")).Click ();

    /// <summary>Click "Insert Laser Mark..." — opens a dialog for inserting a laser mark.</summary>
    public void ClickInsertLaserMark () => mGlob.FindFirstDescendant (a => a.ByName ("Insert Laser Mark...")).Click ();

    /// <summary>Click "Export Remainder Sheets..." — opens a dialog to export remainder sheets.</summary>
    public void ClickExportRemainderSheets () => mGlob.FindFirstDescendant (a => a.ByName ("Export Remainder Sheets...")).Click ();

    /// <summary>Click "Change Measure Points..." — opens a dialog to change measure points.</summary>
    public void ClickChangeMeasurePoints () => mGlob.FindFirstDescendant (a => a.ByName ("Change Measure Points...")).Click ();

    /// <summary>
    /// Selecting Flux.Layout.Current itself is what brings up the Layout glob.
    /// </summary>
    private static void SelectLayout() => Utils.RunScript("Flux.Hub.Selection = Flux.Layout.Current;");
}
