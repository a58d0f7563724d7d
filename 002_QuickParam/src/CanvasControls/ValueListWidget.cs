/*
 * Shows an integer binding as one label from a fixed, sorted set of choices and changes it through
 * a drop-down menu. The key-to-label list decides both the width, which is sized to the longest
 * label, and the menu, which is built in ascending key order with the current key checked. Each
 * menu item gets its own small handler holding its key, and all of them share one context that
 * carries the widget and canvas. Selecting an item writes that key and repaints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App.Geometry.Params;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace CanvasControls
{
    internal sealed class ValueListWidget : Element
    {
        private readonly Binding<int> _binding;
        /// <summary>
        /// Keys are the bound values and the values are the labels. A SortedList keeps the keys in
        /// ascending order, and that order is the order of the menu.
        /// </summary>
        private readonly SortedList<int, string> _items;

        public ValueListWidget(
          Binding<int> binding,
          SortedList<int, string> items)
        {
            this._binding = binding;
            this._items = items;
        }

        private string DisplayText()
        {
            int value = this._binding.Getter();
            // A value missing from the list shows as its plain number; for example, a value of 7
            // shows "7" when 7 is not a key.
            return !this._items.TryGetValue(value, out string text) ? value.ToString() : text;
        }

        public override SizeF MeasureSize()
        {
            float width = 0.0f;
            foreach (string text in this._items.Values)
                width = Math.Max(width, CanvasStyle.MeasureTextWidth(text));
            // The width is the widest label plus 4 px of left padding, 10 px for the arrow and 2
            // px spare. An empty list starts from 16 before ClampWidth.
            return new SizeF(Element.ClampWidth(width + 4f + 10f + 2f), 14f);
        }

        public override void Draw(
          PaintArgs args)
        {
            CanvasStyle.FillRoundedRect(args.Graphics, this.Bounds, CanvasStyle.AccentColor, args.Alpha, this.Corners);
            // The text stops 10 px short of the right edge, which leaves room for the drop-down
            // arrow.
            RectangleF textRect = RectangleF.FromLTRB(this.Bounds.X + 4f, this.Bounds.Y, this.Bounds.Right - 10f, this.Bounds.Bottom);
            CanvasStyle.DrawLabel(args.Graphics, this.DisplayText(), textRect, args.IsEmpty ? CanvasStyle.TextShadow : CanvasStyle.TextColor, args.Alpha, Element.LeftFormat, null);
            CanvasStyle.DrawDropdownArrow(args.Graphics, this.Bounds, args.Alpha);
        }

        public override bool ResetToDefault()
        {
            return Element.ApplyDefault(this._binding);
        }

        public override bool HandleMouseDown(
          GH_Canvas canvas,
          GH_CanvasMouseEvent e)
        {
            return e.Button == MouseButtons.Left;
        }

        public override void HandleMouseUp(
          GH_Canvas canvas,
          GH_CanvasMouseEvent e)
        {
            ValueListWidget.ValueListMenuContext context = new ValueListWidget.ValueListMenuContext();
            context.Owner = this;
            context.Canvas = canvas;
            ToolStripDropDownMenu menu = new ToolStripDropDownMenu();
            int current = this._binding.Getter();
            foreach (KeyValuePair<int, string> item in this._items)
            {
                ValueListWidget.ValueListItemHandler handler = new ValueListWidget.ValueListItemHandler();
                handler.menuContext = context;
                handler.itemValue = item.Key;
                // An item is checked when its key matches the value read at the moment the menu
                // opened.
                GH_DocumentObject.Menu_AppendItem(menu, item.Value, handler.OnItemSelected, true, item.Key == current);
            }
            Element.ShowDropDown(canvas, e, menu, this._binding.Owner);
        }

        private sealed class ValueListMenuContext
        {
            public ValueListWidget Owner;
            public GH_Canvas Canvas;
        }

        /// <summary>
        /// One handler is created per item and holds that item's key, so each menu entry writes its
        /// own value through the shared context.
        /// </summary>
        private sealed class ValueListItemHandler
        {
            public int itemValue;
            public ValueListWidget.ValueListMenuContext menuContext;

            internal void OnItemSelected(object sender, EventArgs e)
            {
                this.menuContext.Owner._binding.Setter(this.itemValue);
                this.menuContext.Canvas.Invalidate();
            }
        }
    }
}
