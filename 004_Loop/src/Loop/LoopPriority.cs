/*
 * Runs when the plugin loads. It hooks canvas painting for the current canvas and any later ones,
 * routes the Escape key to a cancel handler, adds an editor menu that places the loop component,
 * and then starts licensing. Placement drops a new loop component on the active document canvas,
 * 40% of the way across and halfway down the visible area.
 */
using System.Drawing;
using System.Windows.Forms;

using App.Resources;

using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

using Rhino;

namespace Loop;

public sealed class LoopPriority : GH_AssemblyPriority {
    public override GH_LoadingInstruction PriorityLoad() {
        Instances.CanvasCreated += Licensing.LoopPainter.AttachHandlers;
        // The event covers canvases created later, while a canvas that already exists is attached
        // directly here.
        if (Instances.ActiveCanvas is not null)
            Licensing.LoopPainter.AttachHandlers(Instances.ActiveCanvas);

        RhinoApp.EscapeKeyPressed += Licensing.ComputeGuard.HandleCancel;

        App.Dialogs.MenuBuilder.RunWhenReady(static editor => {
            var item = new ToolStripMenuItem(StringTable.LoadString11(),
                App.Dialogs.Palette.LoadBitmap(App.Dialogs.Precision.VeryHigh, 16)) { ToolTipText = StringTable.LoadString118() };
            item.DropDownItems.Add(StringTable.LoadString119(), Licensing.LoopIcons.GetIcon(), static (_, _) => PlaceLoopComponent());
            App.Dialogs.MenuBuilder.InsertMenuItem(editor, App.Dialogs.MenuBuilder.MenuPosition.SlotTen, item);
        });

        Licensing.LicenseManager.Initialize();
        return GH_LoadingInstruction.Proceed;
    }

    /// <summary>
    /// For a visible region at (100, 50) with size 500 by 300, the pivot is (100 + 200, 50 + 150),
    /// which is (300, 200).
    /// </summary>
    private static void PlaceLoopComponent() {
        var canvas = Instances.ActiveCanvas;
        // Does nothing when there is no active canvas or when it shows no document.
        if (canvas is null || !canvas.IsDocument) return;

        var region = canvas.Viewport.VisibleRegion;
        var pivot = new PointF(region.X + region.Width * .4f, region.Y + region.Height * .5f);

        canvas.InstantiateNewObject(Licensing.ComponentIds.LoopComponentGuid, pivot, true);
    }
}
