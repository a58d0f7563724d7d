using System;
using System.Drawing;
using System.Windows.Forms;
using CanvasControls;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace App.Geometry.Params
{
    /// <summary>
    /// Grundelement i komponentens egen tegning.
    /// </summary>
    internal abstract class Element
    {
        /// <summary>
        /// Pladsen som layouten har givet elementet.
        /// </summary>
        private RectangleF bounds;

        /// <summary>
        /// Om elementet står sammen med andre i en række.
        /// </summary>
        private bool isGrouped;

        /// <summary>
        /// Hjørnerne der tegnes afrundede.
        /// </summary>
        private CanvasStyle.CornerFlags corners = CanvasStyle.CornerFlags.All;

        /// <summary>
        /// Ønsket bredde og højde i canvaskoordinater.
        /// </summary>
        public abstract SizeF MeasureSize();

        /// <summary>
        /// Tegner elementet.
        /// </summary>
        public abstract void Draw(PaintArgs context);

        /// <summary>
        /// Pladsen elementet er blevet placeret i.
        /// </summary>
        public RectangleF Bounds
        {
            get => bounds;
            private set => bounds = value;
        }

        /// <summary>
        /// Hjørnerne der tegnes afrundede.
        /// </summary>
        public CanvasStyle.CornerFlags Corners
        {
            get => corners;
            set => corners = value;
        }

        /// <summary>
        /// Om elementet står sammen med andre i en række.
        /// </summary>
        public virtual bool IsGrouped
        {
            get => isGrouped;
            set => isGrouped = value;
        }

        /// <summary>
        /// Placerer elementet på en ny flade.
        /// </summary>
        public virtual void Arrange(RectangleF bounds)
        {
            Bounds = bounds;
        }

        /// <summary>
        /// Finder elementet under musen.
        /// </summary>
        public virtual Element HitTest(PointF point) =>
            Bounds.Contains(point) ? this : null;

        /// <summary>
        /// Nulstiller elementet til standardværdien; sand hvis det kunne.
        /// </summary>
        public virtual bool ResetToDefault() => false;

        /// <summary>
        /// Skriver bindingens standardværdi tilbage som én ændring.
        /// </summary>
        protected static bool ApplyDefault<T>(Binding<T> binding)
        {
            // The value is read through the owner before the change is opened.
            T defaultValue = binding.Owner.Read(binding.Getter);

            // Begin and end bracket the single setter call, so the write counts as one change.
            // This path always reports success.
            binding.Owner.BeginChange();
            binding.Setter(defaultValue);
            binding.Owner.EndChange();

            return true;
        }

        /// <summary>
        /// Valgfrit håndteringspunkt for elementer med museinput.
        /// </summary>
        public virtual bool HandleMouseDown(GH_Canvas canvas, GH_CanvasMouseEvent e) => false;

        /// <summary>
        /// Valgfrit håndteringspunkt for elementer med museinput.
        /// </summary>
        public virtual void HandleMouseMove(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
        }

        /// <summary>
        /// Valgfrit håndteringspunkt for elementer med museinput.
        /// </summary>
        public virtual void HandleMouseUp(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
        }

        /// <summary>
        /// Begrænser bredden til mindst minimum og højst den indstillede bredde.
        /// </summary>
        protected static float ClampWidth(float workingWidth) =>
            Math.Max(
                MinimumSliderWidth,
                Math.Min(Math.Max(MinimumSliderWidth, (float)DataEditorSettings.Spacing()), workingWidth)
            );

        /// <summary>
        /// Text never wraps. Text that does not fit ends in an ellipsis and stays centred
        /// vertically in its box.
        /// </summary>
        private static StringFormat Format(StringAlignment alignment) =>
            new StringFormat(StringFormatFlags.NoWrap)
            {
                Alignment = alignment,
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisCharacter,
            };

        /// <summary>
        /// Venstrestillet, lodret centreret linje.
        /// </summary>
        protected static readonly StringFormat LeftFormat = Format(StringAlignment.Near);

        /// <summary>
        /// Centreret linje.
        /// </summary>
        protected static readonly StringFormat CenterFormat = Format(StringAlignment.Center);

        /// <summary>
        /// Højrestillet, lodret centreret linje.
        /// </summary>
        protected static readonly StringFormat RightFormat = Format(StringAlignment.Far);

        /// <summary>
        /// Viser Grasshoppers tekstboks over elementet og sender den accepterede tekst til tilbagekaldet.
        /// </summary>
        protected static void ShowTextEditor(
            GH_Canvas canvas,
            RectangleF bounds,
            string currentValue,
            Action<string> assign
        )
        {
            // The editor box is at least 80 wide and 16 high, so it stays usable over small
            // elements.
            RectangleF normalized = bounds;

            // Width grows to the right only, because X is kept.
            if (normalized.Width < 80f)
            {
                normalized = new RectangleF(normalized.X, normalized.Y, 80, normalized.Height);
            }

            // Height grows around the centre. A box 10 high moves up 3 and becomes 16.
            if (normalized.Height < 16f)
            {
                normalized = new RectangleF(
                    normalized.X,
                    normalized.Y - (16f - normalized.Height) / 2f,
                    normalized.Width,
                    16f
                );
            }

            // Bounds are in canvas coordinates, and the matrix passed below maps them to the
            // control. A null current value is shown as empty text.
            new TextBoxInput(assign)
            {
                Bounds = GH_Convert.ToRectangle(normalized),
            }.ShowTextInputBox(
                canvas,
                currentValue ?? string.Empty,
                true,
                true,
                canvas.Viewport.XFormMatrix(GH_Viewport.GH_DisplayMatrix.CanvasToControl)
            );
        }

        /// <summary>
        /// Viser en dropdown på canvasset og omslutter den med ejerens ændring.
        /// </summary>
        protected static void ShowDropDown(
            GH_Canvas canvas,
            GH_CanvasMouseEvent e,
            ToolStripDropDown menu,
            CanvasWidgetBase owner
        )
        {
            // The change opened here stays open for as long as the menu is shown. It is closed
            // from the Closed event, whichever item was picked, or if none was.
            owner.BeginChange();

            menu.Closed += (sender, args) => owner.EndChange();

            menu.Show(canvas, e.ControlLocation);
        }

        /// <summary>
        /// This is the lower bound for ClampWidth. With spacing 100, a width of 300 becomes 100 and
        /// a width of 10 becomes 24. With spacing below 24, the result is always 24.
        /// </summary>
        private const float MinimumSliderWidth = 24f;

        /// <summary>
        /// Tekstboks der sender den accepterede tekst videre.
        /// </summary>
        private sealed class TextBoxInput : GH_TextBoxInputBase
        {
            private readonly Action<string> accepted;

            public TextBoxInput(Action<string> accepted)
            {
                this.accepted = accepted;
            }

            protected override void HandleTextInputAccepted(string text)
            {
                accepted(text);
            }
        }
    }
}
