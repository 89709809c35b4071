namespace FluxTester.FluxCut;

//
// Entity2 glob helper
//
// Opens and controls the "Entity2 glob" that appears when a drawing entity is selected.
// Visible whenever Flux.Hub.Selection contains at least one drawing entity.
//
internal class Entity2Glob
{
    /// <summary>
    /// Holds the parent of the "Layer" element, not the glob returned by WaitForGlob, so all
    /// lookups are scoped to that container.
    /// </summary>
    readonly FlaUI.Core.AutomationElements.AutomationElement mGlob;

    Entity2Glob(FlaUI.Core.AutomationElements.AutomationElement glob) => mGlob = glob;

    public static Entity2Glob Open (int plineIndex = 0)
    {
        // Escape is sent only when the first child of the main window is not the command bar,
        // which clears any open glob before selecting.
        if (Utils.MainWin.FindChildAt (0).AutomationId != "CmdBar") Utils.Type (Utils.KeyShort.ESCAPE);
        // Only one index is passed, so Open selects exactly one entity.
        SelectEnts (plineIndex);
        var gw = Utils.WaitForGlob ()
            ?? throw new System.InvalidOperationException($"Entity2 glob did not open for pline index {plineIndex}");
        // The Layer control is searched from the glob's parent, so it may sit outside the element
        // WaitForGlob returned.
        var parent = gw.Parent
            ?? throw new System.InvalidOperationException("Entity2 glob: cannot find parent of glob element");
        // The parent of the element named "Layer" becomes the root for the Layer combo box and all
        // buttons.
        var layer = parent.FindFirstDescendant(a => a.ByName("Layer"))?.Parent
            ?? throw new System.InvalidOperationException($"Entity2 glob: Layer element not found for pline index {plineIndex}");
        return new Entity2Glob(layer);
    }

    // ---- Editable properties ---------------------------------------------
    
    public string Layer {
        get => GlobHelper.GetComboBox (mGlob, "Layer");
        set => GlobHelper.SetComboBox (mGlob, "Layer", value);
    }
    
    public static string Name => "Entity2 glob";
    
    public void ClickDelete () => mGlob.FindFirstDescendant (a => a.ByName ("Delete")).Click();

    public void ClickDrawing () => mGlob.FindFirstChild (a => a.ByName ("Drawing")).Click();

    /// <summary>Click "Prev" — selects the previous entity in the drawing.</summary>
    public void ClickPrevEntity() => mGlob.FindFirstChild(a => a.ByName("Prev")).Click();

    /// <summary>Click "Next" — selects the next entity in the drawing.</summary>
    public void ClickNextEntity() => mGlob.FindFirstChild(a => a.ByName("Next")).Click();

    /// <summary>Click "Similar Shapes" — selects similarly-shaped entities.</summary>
    public void ClickSimilarShape() => mGlob.FindFirstChild(a => a.ByName("Similar Shapes")).Click();

    /// <summary>Click the "Toggle" button.</summary>
    public void ClickToggle() => mGlob.FindFirstDescendant (a => a.ByName ("Toggle")).Click ();

    /// <summary>Click "Radius".</summary>
    public void ClickRadius() => mGlob.FindFirstDescendant ("Radius").Click();

    /// <summary>Click "Same Layer" — selects all entities on the same layer.</summary>
    public void ClickSameLayer() => mGlob.FindFirstDescendant (a => a.ByName ("Same Layer")).Click ();
   
    // ---- Scripted helpers ------------------------------------------------

    // Select one or more entities by their index in Dwg.Entities.
    internal static void SelectEnts (params int[] indices)
        => Utils.RunScript(["var ents = Flux.PartEditor.Current.Part.Dwg.Entities;",
            $"Flux.Hub.Selection = new[] {{ {string.Join (", ", indices)} }}.Select (i => ents[i]);",
            "cls"]);
}
