/*
 * Creates a new canvas object from a template and wires it into a parameter as that parameter's
 * source, to the left of the parameter's owner. PlaceComponent emits the object and lets the
 * template configure it. It then picks the output to wire, adds the object to the document,
 * measures it and moves it into place. Finally it connects the wire and records one undo record
 * covering both the new object and the wire.
 */
using System;
using System.Drawing;
using App.Strings;
using CanvasControls;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo.Actions;

namespace App.Geometry.Params;

internal static class ComponentPlacer
{
    /// <summary>
    /// Horizontal distance in canvas units between the placed object's right edge and the left edge
    /// of the parameter's top-level object.
    /// </summary>
    private const float Gap = 40f;

    public static void PlaceComponent(ParamWidget widget)
    {
        PlaceComponent(widget.Param, widget.Template);
    }

    public static void PlaceComponent(IGH_Param param, ComponentTemplate template)
    {
        GH_Document document = param.OnPingDocument();
        if (template == null || document == null)
        {
            return;
        }

        try
        {
            IGH_DocumentObject placed = Grasshopper.Instances.ComponentServer.EmitObject(template.ComponentGuid);
            if (placed == null)
            {
                return;
            }

            placed.CreateAttributes();
            template.ApplyAction(placed, param);
            // A component feeds through its first output, and a bare parameter feeds through
            // itself; with neither, the object is abandoned before it is added to the document.
            IGH_Param output = placed is IGH_Component component ? (component.Params.Output.Count <= 0 ? null : component.Params.Output[0]) : placed as IGH_Param;
            if (output == null)
            {
                return;
            }

            // Created before AddSource so it holds the parameter's wiring from before the new
            // connection.
            GH_WireAction wireAction = new GH_WireAction(param);
            // Laid out at a temporary far-off pivot first so its bounds can be measured before the
            // final offset is known.
            placed.Attributes.Pivot = new PointF(-100000f, -100000f);
            document.AddObject(placed, false, int.MaxValue);
            placed.Attributes.ExpireLayout();
            placed.Attributes.PerformLayout();
            IGH_Attributes attributes = param.Attributes;
            IGH_Attributes topLevel = attributes.GetTopLevel;
            RectangleF bounds = placed.Attributes.Bounds;
            // Example: owner left edge 500 and placed right edge -99,850 give offsetX 100,310, so
            // the right edge lands at 460.
            float offsetX = topLevel.Bounds.Left - Gap - bounds.Right;
            float offsetY = attributes.Bounds.Y + attributes.Bounds.Height / 2f - (bounds.Y + bounds.Height / 2f);
            placed.Attributes.Pivot = new PointF(placed.Attributes.Pivot.X + offsetX, placed.Attributes.Pivot.Y + offsetY);
            placed.Attributes.ExpireLayout();
            placed.Attributes.PerformLayout();
            Grasshopper.Kernel.Undo.GH_UndoRecord undoRecord = new Grasshopper.Kernel.Undo.GH_UndoRecord(StringTable.GetString288() + placed.Name);
            undoRecord.AddAction(new GH_AddObjectAction(placed));
            undoRecord.AddAction(wireAction);
            param.AddSource(output);
            document.UndoUtil.RecordEvent(undoRecord);
            param.ExpireSolution(recompute: false);
            document.NewSolution(expireAllObjects: false);
        }
        catch (Exception ex)
        {
            App.Dialogs.Logger.LogException(ex);
        }
    }
}
