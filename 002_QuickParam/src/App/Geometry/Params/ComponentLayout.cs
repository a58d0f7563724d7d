/*
 * Harmony patches that hook into the host's component attributes and document. The Layout postfix
 * gives each input QuickParamLinkedAttributes and places its editing widget to the left of the
 * input. The two Render patches either swap a toggled component's capsule for a simplified drawing
 * or add the widgets after the normal drawing. The FindAttribute postfix makes clicks on a widget
 * resolve to its input. Layout must run before rendering and hit-testing, since it sets the shown
 * widget and WidgetBounds that the other patches read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CanvasControls;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using HarmonyLib;
using QuickParam;

namespace App.Geometry.Params
{
    /// <summary>
    /// Lag der lægger redigeringsfelter ved komponenternes input og tegner de forenklede komponenter; slået til når dets
    /// patches er lagt på.
    /// </summary>
    [HarmonyPatch]
    internal static class ComponentLayout
    {
        /// <summary>
        /// Set only by Cleanup, so it stays false until patching has finished, and stays false if
        /// patching failed.
        /// </summary>
        public static bool Enabled;

        /// <summary>
        /// Kaldes af Harmony efter patchene; laget er slået til, når ingen fejlede.
        /// </summary>
        private static Exception Cleanup(Exception ex)
        {
            // ex is null only when every patch in this class was applied. Returning ex unchanged
            // passes the failure back to Harmony instead of hiding it.
            Enabled = ex == null;
            return ex;
        }

        /// <summary>
        /// Giver komponentens input QuickParams egenskaber og lægger deres felter til venstre for komponenten, hver ud for
        /// sit input: tæt ind til komponenten, eller med venstrekanterne på linje.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(GH_ComponentAttributes), "Layout")]
        private static void AfterLayout(GH_ComponentAttributes __instance)
        {
            IGH_Component component = __instance.Owner;
            // Widgets appear only when both settings are on and the component is not toggled to
            // its simplified form.
            bool show = DataEditorSettings.ShowHints() && DataEditorSettings.SnapToGrid() && !ComponentToggle.IsToggled(component);
            var placed = new List<(QuickParamLinkedAttributes Attributes, ParamWidget Widget, SizeF Size)>();
            foreach (IGH_Param param in component.Params.Input)
            {
                if (!(param.Attributes is QuickParamLinkedAttributes linked))
                {
                    // When widgets are hidden, inputs that never got linked attributes are left
                    // untouched. Inputs linked earlier stay linked and simply get no widget.
                    if (!show)
                    {
                        continue;
                    }
                    // Pivot and Bounds are copied so that swapping the attributes does not move
                    // the input or change its size.
                    linked = new QuickParamLinkedAttributes(param, __instance) { Pivot = param.Attributes.Pivot };
                    linked.Bounds = param.Attributes.Bounds;
                    param.Attributes = linked;
                }
                ParamWidget widget = show ? linked.Binding.ActiveWidget : null;
                // The shown widget and its bounds are reset on every layout. A widget hidden since
                // the last layout then no longer renders or catches clicks.
                linked.Binding.SetShownWidget(widget);
                linked.SetWidgetBounds(RectangleF.Empty);
                if (widget != null)
                {
                    placed.Add((linked, widget, widget.GetSize()));
                }
            }
            // DefaultIfEmpty keeps Max from throwing when no input has a widget. widest is only
            // used for left alignment.
            float widest = placed.Select(p => p.Size.Width).DefaultIfEmpty(0f).Max();
            foreach (var (linked, widget, size) in placed)
            {
                RectangleF input = linked.Bounds;
                float right = input.Left - DataEditorSettings.Columns();
                // Example: input Left 100, Columns 10, widest 80, this widget 50 wide. right is
                // 90. With left alignment, left is 10 for every widget, so their left edges line
                // up. Otherwise left is 40, so the widget sits right against the gap.
                float left = DataEditorSettings.AlignmentSetting() == ControlAlignment.Left ? right - widest : right - size.Width;
                // Centred on the input's height: input Top 20 and Height 20 with a widget 16 high
                // gives a top of 22.
                var bounds = new RectangleF(left, input.Top + (input.Height - size.Height) / 2f, size.Width, size.Height);
                widget.SetBounds(bounds);
                linked.SetWidgetBounds(bounds);
            }
        }

        /// <summary>
        /// Tegner en forenklet komponent i stedet for dens kapsel.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(GH_ComponentAttributes), "Render")]
        private static bool BeforeRender(GH_ComponentAttributes __instance, Graphics graphics, GH_CanvasChannel channel)
        {
            // Only the Objects channel of a toggled component is replaced. Returning true lets the
            // original Render draw everything else, such as wires.
            if (channel != GH_CanvasChannel.Objects || !ComponentToggle.IsToggled(__instance.Owner))
            {
                return true;
            }
            RenderSimplified(__instance, graphics);
            // Returning false from a Harmony prefix skips the original Render, so the capsule is
            // not drawn.
            return false;
        }

        /// <summary>
        /// Tegner inputtenes felter efter komponenten.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(GH_ComponentAttributes), "Render")]
        private static void AfterRender(GH_ComponentAttributes __instance, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects)
            {
                return;
            }
            IGH_Component component = __instance.Owner;
            // The style uses the component's palette and lock state, so widget text matches the
            // capsule's text colour.
            GH_PaletteStyle style = GH_CapsuleRenderEngine.GetImpliedStyle(GH_CapsuleRenderEngine.GetImpliedPalette(component), false, component.Locked, false);
            foreach (IGH_Param param in component.Params.Input)
            {
                (param.Attributes as QuickParamLinkedAttributes)?.Binding.ShownWidget?.Render(graphics, style.Text, false);
            }
        }

        /// <summary>
        /// Et punkt på et inputs felt hører til inputtet, også uden for komponenten.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(GH_Document), nameof(GH_Document.FindAttribute))]
        private static void AfterFindAttribute(GH_Document __instance, PointF point, bool topLevelOnly, ref IGH_Attributes __result)
        {
            // An existing hit is kept. Top-level-only searches never resolve to an input's widget.
            if (__result != null || topLevelOnly)
            {
                return;
            }
            // Where several widgets contain the point, the last one in object order wins. Inputs
            // with no shown widget are never matched.
            __result = __instance.Objects.OfType<IGH_Component>()
                .SelectMany(component => component.Params.Input)
                .Select(param => param.Attributes as QuickParamLinkedAttributes)
                .LastOrDefault(linked => linked?.Binding.ShownWidget != null && linked.WidgetBounds.Contains(point));
        }

        /// <summary>
        /// Den forenklede komponent: en kant i stregbredden med kaldenavnet, og over den, hvis valgt, en gennemsigtig boks
        /// med de første værdier fra komponentens første output.
        /// </summary>
        private static void RenderSimplified(GH_ComponentAttributes attributes, Graphics graphics)
        {
            RectangleF box = attributes.Bounds;
            using (var font = new Font(FontFamily.GenericSansSerif, DataEditorSettings.FontSize(), GraphicsUnit.Pixel))
            using (var text = new SolidBrush(DataEditorSettings.BackgroundColor()))
            {
                graphics.DrawString(attributes.Owner.NickName, font, text, box, GH_TextRenderingConstants.CenterCenter);
                if (DataEditorSettings.ShowPreviewBox())
                {
                    // Takes at most four values from the first output. A component with no outputs
                    // shows an empty box.
                    IEnumerable<string> values = attributes.Owner.Params.Output.FirstOrDefault()?.VolatileData.AllData(true).Take(4).Select(goo => goo.ToString()) ?? Enumerable.Empty<string>();
                    // The box is four lines tall and sits 4 px above the component.
                    var preview = new RectangleF(box.Left, box.Top - 4f * font.Height - 4f, box.Width, 4f * font.Height);
                    // Opacity is scaled to an alpha value: 0.5 gives (int)127.5, which is 127.
                    using (var fill = new SolidBrush(Color.FromArgb((int)(255 * DataEditorSettings.Opacity()), DataEditorSettings.BackgroundColor())))
                    using (var light = new SolidBrush(DataEditorSettings.HighlightColor()))
                    {
                        graphics.FillRectangle(fill, preview);
                        graphics.DrawString(string.Join("\n", values), font, light, preview, GH_TextRenderingConstants.CenterCenter);
                    }
                }
            }
            // A line width of zero or less draws no border. A selected component is outlined in
            // the accent colour.
            if (DataEditorSettings.LineWidth() > 0)
            {
                using var pen = new Pen(attributes.Selected ? DataEditorSettings.AccentColor() : DataEditorSettings.BackgroundColor(), DataEditorSettings.LineWidth());
                graphics.DrawRectangle(pen, box.X, box.Y, box.Width, box.Height);
            }
        }
    }
}
