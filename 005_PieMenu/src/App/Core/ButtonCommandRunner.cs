using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using Overlay;
using PieMenu.Model;

namespace App.Core
{
    // Runs a chosen pie button: places its snippet, or its components in a chain.
    internal static class ButtonCommandRunner
    {
        private const float Gap = 40f;

        // Places what the button holds at the canvas point as one undo record, selects it and
        // solves.
        public static void Execute(GH_Canvas canvas, PieButton button, PointF canvasPoint)
        {
            GH_Document document = canvas?.Document;
            if (document == null || button == null || !button.HasAction)
            {
                return;
            }

            try
            {
                // One record collects the wire actions from PlaceChain and the add actions below,
                // so a single undo removes the whole placement.
                var record = new GH_UndoRecord(PieLayout.GetLabel(button));
                List<IGH_DocumentObject> placed = button.IsSnippet
                    ? SnippetSerializer.PlaceSnippet(document, button.Snippet, canvasPoint)
                    : PlaceChain(document, button, canvasPoint, record);
                // An empty result records nothing, so no blank undo step appears.
                if (placed.Count == 0)
                {
                    return;
                }

                // Added last, so that undo takes the objects out before it touches their wires,
                // and redo puts them back with the wires they were taken out with.
                foreach (IGH_DocumentObject obj in placed)
                {
                    record.AddAction(new GH_AddObjectAction(obj));
                }

                document.UndoUtil.RecordEvent(record);
                // Every other object is deselected, leaving just the placed ones selected.
                foreach (IGH_DocumentObject obj in document.Objects)
                {
                    obj.Attributes.Selected = placed.Contains(obj);
                }

                document.NewSolution(false);
                canvas.Invalidate();
            }
            catch (Exception exception)
            {
                App.Dialogs.Logger.LogException(exception);
            }
        }

        // Adds the button's components left to right, centred on the point, each one's first
        // input fed from the first output of the one before.
        private static List<IGH_DocumentObject> PlaceChain(GH_Document document, PieButton button, PointF point, GH_UndoRecord record)
        {
            var placed = new List<IGH_DocumentObject>();
            float left = point.X;
            IGH_Param previousOutput = null;
            foreach (ComponentRef reference in button.Components)
            {
                IGH_ObjectProxy proxy = ButtonIconLoader.FindProxy(reference);
                IGH_DocumentObject obj = proxy?.CreateInstance() ?? Instances.ComponentServer.EmitObject(reference.Guid);
                if (obj == null)
                {
                    App.Dialogs.Logger.LogMessage("Component not found: " + (reference.Name ?? reference.Id));
                    continue;
                }

                obj.CreateAttributes();
                // The object is parked at a far-off pivot so layout can give its size before it is
                // moved into place.
                obj.Attributes.Pivot = new PointF(-100000f, -100000f);
                document.AddObject(obj, false, int.MaxValue);
                obj.Attributes.ExpireLayout();
                obj.Attributes.PerformLayout();
                RectangleF bounds = obj.Attributes.Bounds;
                // Lines up its left edge with the running x and its vertical centre with the
                // point.
                Move(obj, left - bounds.Left, point.Y - (bounds.Y + bounds.Height / 2f));
                // The next component starts one Gap past this one's right edge.
                left += bounds.Width + Gap;

                IGH_Param input = FirstParam(obj, true);
                // The wire action is recorded before AddSource so that undo restores the input as
                // it was before wiring.
                if (previousOutput != null && input != null && input.Attributes.HasInputGrip)
                {
                    record.AddAction(new GH_WireAction(input));
                    input.AddSource(previousOutput);
                }

                previousOutput = FirstParam(obj, false);
                placed.Add(obj);
            }

            // The chain as a whole sits centred on the point.
            float shift = (point.X - left + Gap) / 2f;
            // left ends one Gap past the last right edge. With point.X 0 and widths 100 and 60,
            // left is 240 and shift is (0 - 240 + 40) / 2 = -100, so the chain spans -100 to 100.
            foreach (IGH_DocumentObject obj in placed)
            {
                Move(obj, shift, 0f);
            }

            return placed;
        }

        private static void Move(IGH_DocumentObject obj, float dx, float dy)
        {
            obj.Attributes.Pivot = new PointF(obj.Attributes.Pivot.X + dx, obj.Attributes.Pivot.Y + dy);
            // Layout is redone after each move so that Bounds follow the new pivot.
            obj.Attributes.ExpireLayout();
            obj.Attributes.PerformLayout();
        }

        // A component's first input or output; a floating parameter is its own.
        private static IGH_Param FirstParam(IGH_DocumentObject obj, bool input)
        {
            if (obj is IGH_Component component)
            {
                List<IGH_Param> list = input ? component.Params.Input : component.Params.Output;
                return list.FirstOrDefault();
            }

            return obj as IGH_Param;
        }
    }
}
