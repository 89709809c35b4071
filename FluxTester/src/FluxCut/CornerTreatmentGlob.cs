/*
 * Drives the corner treatment glob of the application under test through UI automation. A static
 * opener first makes a corner the current selection by running a script that picks a step by index
 * and a corner by its node number, then waits for the glob and wraps the element it returns. The
 * instance properties read and write the glob's checkbox, combo boxes and text boxes by control
 * name through GlobHelper, translating between enum values and combo display texts. The click
 * helpers press buttons found among the glob's direct children.
 */
namespace FluxTester.FluxCut;

//
// Corner Treatment glob helper
//
// Opens and controls the "Corner Treatment glob" that appears when a corner node
// of a PlineCut is selected (via CornerInstance).
//

internal class CornerTreatmentGlob
{
    /// <summary>
    /// The automation element returned by Utils.WaitForGlob in an opener; all properties and clicks
    /// look up their controls under it.
    /// </summary>
    readonly FlaUI.Core.AutomationElements.AutomationElement mGlob;
    CornerTreatmentGlob(FlaUI.Core.AutomationElements.AutomationElement glob) => mGlob = glob;

    /// <summary>
    /// Sends Escape unless the main window's first child is the command bar, types 'l', then
    /// selects the corner by script; if no glob appears it throws with the step and node numbers,
    /// e.g. "step 0, node 0" for the defaults.
    /// </summary>
    public static CornerTreatmentGlob Open(int plineIndex = 0, int cornerNode = 0)
    {
        // make sure Escape is clicked first, otherwise it might be shortly visible but immediately dismissed
        if (Utils.MainWin.FindChildAt (0).AutomationId != "CmdBar") Utils.Type (Utils.KeyShort.ESCAPE);
        Utils.Type('l');
        SelectCorner(plineIndex, cornerNode);
        var glob = Utils.WaitForGlob()
            ?? throw new System.InvalidOperationException($"Corner Treatment glob did not open for step {plineIndex}, node {cornerNode}");
        return new CornerTreatmentGlob(glob);
    }

    /// <summary>
    /// Same as Open but without the Escape and the 'l' keystroke, so only the scripted selection
    /// brings up the glob.
    /// </summary>
    public static CornerTreatmentGlob OpenFromLayoutsPage(int plineIndex = 0, int cornerNode = 0)
    {
        SelectCorner (plineIndex, cornerNode);
        var glob = Utils.WaitForGlob ()
            ?? throw new System.InvalidOperationException($"Corner Treatment glob did not open for step {plineIndex}, node {cornerNode}");
        return new CornerTreatmentGlob(glob);
    }

    // ---- Editable properties --------------------------------------------

    public bool AutoCompute {
        get => GlobHelper.GetCheckBox(mGlob, "Auto compute");
        set => GlobHelper.SetCheckBox(mGlob, "Auto compute", value);
    }

    public CutUtils.ECornerTreatment CornerTreatment {
        // The display text "Do Nothing" is mapped back to its enum value; any other combo text
        // must match an enum member name exactly.
        get => GlobHelper.GetComboBox(mGlob, "CornerTreatment") switch
        {
            "Do Nothing" => CutUtils.ECornerTreatment.DoNothing,
            var s => System.Enum.Parse<CutUtils.ECornerTreatment> (s),
        };
        // DoNothing is written as "Do Nothing" and every other value as its enum name, which
        // matches what the getter parses back.
        set => GlobHelper.SetComboBox(mGlob, "CornerTreatment", value == CutUtils.ECornerTreatment.DoNothing ? "Do Nothing" : value.ToString ());
    }

    /// <summary>
    /// A combo text outside the five display strings falls back to Enum.Parse, which throws if it
    /// is not a member name either.
    /// </summary>
    public CutUtils.EBevelCornerTreatment BevelCornerTreatment {
        // The setter writes display texts like "Sharp corner", which are mapped back to their
        // enum values here.
        get => GlobHelper.GetComboBox(mGlob, "BevelCornerTreatment") switch
        {
            "Sharp corner"              => CutUtils.EBevelCornerTreatment.SharpCorner,
            "Conical rounding"          => CutUtils.EBevelCornerTreatment.ConicalRounding,
            "Sharp corner with looping" => CutUtils.EBevelCornerTreatment.Looping,
            "Rounded corner"            => CutUtils.EBevelCornerTreatment.CylindricalRounding,
            "Conical corner"            => CutUtils.EBevelCornerTreatment.ConicalPoint,
            var s => System.Enum.Parse<CutUtils.EBevelCornerTreatment> (s),
        };
        // A value outside the five mapped members is written as an empty string.
        set => GlobHelper.SetComboBox(mGlob, "BevelCornerTreatment", value switch 
        {
            CutUtils.EBevelCornerTreatment.SharpCorner          => "Sharp corner",
            CutUtils.EBevelCornerTreatment.ConicalRounding      => "Conical rounding",
            CutUtils.EBevelCornerTreatment.Looping              => "Sharp corner with looping",
            CutUtils.EBevelCornerTreatment.CylindricalRounding  => "Rounded corner",
            CutUtils.EBevelCornerTreatment.ConicalPoint         => "Conical corner",
            _ => "",
        });
    }

    /// <summary>
    /// Radius and dwell are passed as raw text, so the caller chooses the number format and nothing
    /// is parsed here.
    /// </summary>
    public string CornerRadius {
        get => GlobHelper.GetTextBox(mGlob, "CornerRadius");
        set => GlobHelper.SetTextBox(mGlob, "CornerRadius", value);
    }

    public string CornerDwell {
        get => GlobHelper.GetTextBox(mGlob, "CornerDwell");
        set => GlobHelper.SetTextBox(mGlob, "CornerDwell", value);
    }

    // ---- Scripted helpers ----------------------------------------------

    private static void SelectCorner(int plineIndex, int cornerNode) => Utils.RunScript([
            "var part = Flux.Part.Current;",
            $"var step = part.CutTech.AllSteps.ElementAtOrDefault({plineIndex});",
            "var lpc = (Flux.PlineCut)(Flux.LaserStep)step;",
            $"var cd = lpc.Corners.FirstOrDefault(c => c.Node == {cornerNode});",
            "Flux.Hub.Selection = new Flux.CornerInstance(cd, lpc, part.CutTech);",
        ]);

    public static string Name => "Corner treatment glob";

    /// <summary>
    /// These three buttons are looked up by name among the glob's direct children only, not among
    /// deeper descendants.
    /// </summary>
    public void ClickSelectSimilar() => mGlob.FindFirstChild(a => a.ByName("Similar on this contour")).Click ();

    public void ClickSelectAll() => mGlob.FindFirstChild(a => a.ByName("All on this contour")).Click ();

    public void ClickSelectSimilarPart() => mGlob.FindFirstChild(a => a.ByName("Similar on all contours")).Click ();

}
