/*
 * Extension helpers map each FluxDBDlg value to a dialog identifier and a display label, with an
 * empty string for any unlisted value, and add a case-insensitive string comparison.
 */
using System;
using static FluxTester.Utils;

internal static class Extensions
{
    public static string DlgName(this FluxDBDlg dlg) =>
        dlg switch {
            FluxDBDlg.Materials => "MatlEditor",
            FluxDBDlg.Machines => "MachineDBDlg",
            FluxDBDlg.BendTools => "BToolsDlg",
            FluxDBDlg.BendDeductions => "UserBendDBDlg",
            FluxDBDlg.BendGrippers => "BGrippersDlg",
            FluxDBDlg.FormsAndComponents => "FormsDlg",
            _ => ""
        };
    /// <summary>
    /// Materials and Machines reuse the enum member's own name as their label.
    /// </summary>
    public static string Name(this FluxDBDlg dlg) =>
        dlg switch {
            FluxDBDlg.Materials or FluxDBDlg.Machines => $"{dlg}",
            FluxDBDlg.BendTools => "Bend Tools",
            FluxDBDlg.BendDeductions => "Bend Deductions",
            FluxDBDlg.BendGrippers => "Bend Grippers",
            FluxDBDlg.FormsAndComponents => "Forms & Components",
            _ => ""
        };

    /// <summary>
    /// Ordinal, case-ignoring comparison; a null left side returns false even when b is also null.
    /// </summary>
    public static bool EqualsIC(this string? a, string? b) => a != null && a.Equals(b, StringComparison.OrdinalIgnoreCase);

    public enum EFlavor
    {
        Dev, Flux, Valdano
    }
}
