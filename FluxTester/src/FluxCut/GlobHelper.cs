/*
 * Extension helpers read and set controls inside a FlaUI element by automation id, throwing an
 * exception that names the missing control and the element searched, and convert cutting
 * conditions to and from their display text. Check box helpers also fall back to searching every
 * descendant by name when no direct child has that id.
 */
using FlaUI.Core.AutomationElements;
using System;


namespace FluxTester.FluxCut;

internal static class GlobHelper {
    /// <summary>
    /// DotMark maps to "Dot mark"; every other value uses its enum name, e.g. Large gives "Large".
    /// </summary>
    public static string ParseCC(this CutUtils.ECutCondition value) => value switch {
        CutUtils.ECutCondition.DotMark => "Dot mark",
        _ => value.ToString()
    };

    /// <summary>
    /// Turns a cutting condition's display text back into its value, the inverse of ParseCC.
    /// </summary>
    public static CutUtils.ECutCondition ReadCC(string text) => Enum.GetValues<CutUtils.ECutCondition>().First(v => ParseCC(v) == text);

    public static void SetTextBox(this AutomationElement glob, string automationId, string value) {
        var tb = glob.FindFirstChild(automationId) ?? throw new InvalidOperationException($"TextBox '{automationId}' not found in {glob.Name}");
        tb.AsTextBox().Text = value;
    }

    public static void SetComboBox(this AutomationElement glob, string automationId, string value) {
        var cb = glob.FindFirstChild(automationId) ?? throw new InvalidOperationException($"ComboBox '{automationId}' not found in {glob.Name}");
        cb.AsComboBox().Select(value);
    }

    public static void SetCheckBox(this AutomationElement glob, string automationId, bool enable) {
        // Looks for a direct child by automation id first, then for any descendant whose name
        // equals the same string.
        var cb = glob.FindFirstChild(automationId) ?? glob.FindFirstDescendant(cf => cf.ByName(automationId)) ?? throw new ArgumentNullException($"Checkbox '{automationId}' not found in {glob.Name}");
        cb.AsCheckBox().IsChecked = enable;
    }

    public static bool GetCheckBox(this AutomationElement glob, string automationId) {
        var cb = glob.FindFirstChild(automationId) ?? glob.FindFirstDescendant(cf => cf.ByName(automationId)) ?? throw new ArgumentNullException($"Checkbox '{automationId}' not found in {glob.Name}");
        // A check box reporting no state (null) reads as false.
        return cb.AsCheckBox().IsChecked ?? false;
    }

    public static string GetComboBox(this AutomationElement glob, string automationId) {
        var cb = glob.FindFirstChild(automationId) ?? throw new InvalidOperationException($"ComboBox '{automationId}' not found in {glob.Name}");
        // Returns the text of the currently selected item.
        return cb.AsComboBox().SelectedItem.Text;
    }

    public static string GetTextBox(this AutomationElement glob, string automationId) {
        var tb = glob.FindFirstChild(automationId) ?? throw new InvalidOperationException($"TextBox '{automationId}' not found in {glob.Name}");
        return tb.AsTextBox().Text;
    }

    /// <summary>
    /// Calls check once; expand runs only when that result is null, and the state is not checked
    /// again afterward.
    /// </summary>
    public static void ExpandIfMissing(Func<object?> check, Action expand) {
        if (check() is null) expand();
    }
}
