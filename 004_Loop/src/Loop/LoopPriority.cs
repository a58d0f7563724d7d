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
        if (Instances.ActiveCanvas is not null)
            Licensing.LoopPainter.AttachHandlers(Instances.ActiveCanvas);

        RhinoApp.EscapeKeyPressed += Licensing.ComputeGuard.HandleCancel;

        App.Dialogs.MenuBuilder.RunWhenReady(static b => {
            var d = new ToolStripMenuItem(StringTable.LoadString11(),
                App.Dialogs.Palette.LoadBitmap(App.Dialogs.Precision.VeryHigh, 16)) { ToolTipText = StringTable.LoadString118() };
            var c = d;
            c.DropDownItems.Add(StringTable.LoadString119(), Licensing.LoopIcons.GetIcon(), static (_, _) => PlaceLoopComponent());
            App.Dialogs.MenuBuilder.InsertMenuItem(b, App.Dialogs.MenuBuilder.MenuPosition.SlotTen, c);
        }, 0);

        Licensing.LicenseManager.Initialize();
        return GH_LoadingInstruction.Proceed;
    }

    private static void PlaceLoopComponent() {
        var b = Instances.ActiveCanvas;
        if (b is null || !b.IsDocument) return;

        var c = b.Viewport.VisibleRegion;
        var d = new PointF(c.X + c.Width * .4f, c.Y + c.Height * .5f);

        b.InstantiateNewObject(Licensing.ComponentIds.LoopComponentGuid, d, true);
    }
}
