/*
 * Builds a settings menu and two toolbar buttons for the Grasshopper document editor, each bound
 * to a getter and setter on DataEditorSettings or SkinManager. Build assembles nested submenus
 * from small helpers (checks, enum pickers, numeric steppers, colour pickers, actions), and every
 * helper pushes a closure into the shared repainters list that copies the current setting back
 * onto its control. Repaint runs all those closures and syncs the toolbar buttons; it fires when
 * the root menu opens and whenever DataEditorSettings reports a change. Controls never hold their
 * own state, so what they show is whatever the getters return at the last repaint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel;
using QuickParam;
using App.Strings;

namespace App.Geometry.Params
{
    /// <summary>
    /// Static, so the toolbar buttons and the repainter list are shared by every editor this menu
    /// is attached to.
    /// </summary>
    internal static class MenuBuilder
    {
        /// <summary>
        /// These stay null until AddToolbar finds the canvas toolbar, which is why Repaint checks
        /// them before use.
        /// </summary>
        private static ToolStripButton toolbarToggle, toolbarSkinToggle;

        /// <summary>
        /// Builds the menu tree, places it in the editor's menu, adds the toolbar buttons, then
        /// hooks Repaint to settings changes.
        /// </summary>
        public static void AttachMenu(GH_DocumentEditor editor)
        {
            var root = Build();
            // Repainting on open means every check mark, label and swatch matches the settings
            // each time the user expands the menu.
            root.DropDownOpening += (s, e) => Repaint();
            App.Dialogs.MenuBuilder.InsertMenuItem(editor, App.Dialogs.MenuBuilder.MenuPosition.SlotThirty, root);
            AddToolbar(editor);

            // Removing Repaint before adding it means a repeated AttachMenu call does not leave it
            // hooked twice.
            DataEditorSettings.RemoveChangeHandler(Repaint);
            DataEditorSettings.AddChangeHandler(Repaint);
        }

        /// <summary>
        /// Filled by every UI helper during Build; each entry reads one setting and writes it onto
        /// one control.
        /// </summary>
        private static readonly List<Action> repainters = new();

        /// <summary>
        /// Order matters little, since each closure touches only its own control, but all of them
        /// must run for the menu to be consistent.
        /// </summary>
        private static void Repaint()
        {
            foreach (var repaint in repainters) { repaint(); }
            if (toolbarToggle != null) { toolbarToggle.Checked = DataEditorSettings.IsFullyEnabled(); }
            if (toolbarSkinToggle != null) { toolbarSkinToggle.Checked = SkinManager.IsEnabled(); }
        }

        /// <summary>
        /// Returns the root item; the submenu items it creates are captured by repainter closures,
        /// so they stay in use after Build returns.
        /// </summary>
        private static ToolStripMenuItem Build()
        {
            var root = new ToolStripMenuItem(StringTable.GetString10(), Icon.Image(Resources.gear, 16));
            root.ToolTipText = StringTable.GetString155();
            var widgets = Submenu(root, StringTable.GetString156());
            widgets.Image = ToolbarIcons.GetGaugeIcon();
            widgets.ToolTipText = StringTable.GetString157();
            // The same label expression is registered for later refreshes and applied once below,
            // so the text is right before the first Repaint.
            repainters.Add(() => widgets.Text = StringTable.GetString156() + (DataEditorSettings.IsFullyEnabled() ? StringTable.GetString5() : StringTable.GetString158()));
            widgets.Text = StringTable.GetString156() + (DataEditorSettings.IsFullyEnabled() ? StringTable.GetString5() : StringTable.GetString158());

            CheckItem(widgets, StringTable.GetString159(), () => DataEditorSettings.IsFullyEnabled(), v => DataEditorSettings.SetAllEnabled(v), StringTable.GetString160());
            Sep(widgets);
            CheckItem(widgets, StringTable.GetString161(), () => DataEditorSettings.SnapToGrid(), v => DataEditorSettings.SnapToGrid(v), StringTable.GetString162());
            CheckItem(widgets, StringTable.GetString163(), () => DataEditorSettings.ShowLabels(), v => DataEditorSettings.ShowLabels(v), StringTable.GetString164());
            CheckItem(widgets, StringTable.GetString165(), () => DataEditorSettings.ShowUnits(), v => DataEditorSettings.ShowUnits(v), StringTable.GetString166());
            CheckItem(widgets, StringTable.GetString167(), () => DataEditorSettings.UseLegacyLayout(), v => DataEditorSettings.UseLegacyLayout(v), StringTable.GetString168());
            CheckItem(widgets, StringTable.GetString169(), () => DataEditorSettings.ShowFooter(), v => DataEditorSettings.ShowFooter(v), StringTable.GetString170());
            Sep(widgets);
            CheckItem(widgets, StringTable.GetString171(), () => DataEditorSettings.AutoSize(), v => DataEditorSettings.AutoSize(v), StringTable.GetString172());
            // Bounds are decimals for the digit scroller and the last argument is the decimal
            // places; a stored scale of 2.34 shows as 2.3.
            Stepper(widgets, StringTable.GetString173(), 0.1m, 10, 1, () => DataEditorSettings.ScaleFactor(), v => DataEditorSettings.ScaleFactor(v));
            Enum<ControlAlignment>(widgets, StringTable.GetString174(), () => DataEditorSettings.AlignmentSetting(), v => DataEditorSettings.AlignmentSetting(v));
            // Spacing, columns and rows use zero digits, so the scroller yields whole numbers and
            // the int cast drops nothing.
            Stepper(widgets, StringTable.GetString175(), 30, 400, 0, () => DataEditorSettings.Spacing(), v => DataEditorSettings.Spacing((int)v));
            Stepper(widgets, StringTable.GetString176(), 0, 20, 0, () => DataEditorSettings.Columns(), v => DataEditorSettings.Columns((int)v));
            Stepper(widgets, StringTable.GetString177(), 0, 20, 0, () => DataEditorSettings.Rows(), v => DataEditorSettings.Rows((int)v));
            CheckItem(widgets, StringTable.GetString178(), () => DataEditorSettings.ShowHeader(), v => DataEditorSettings.ShowHeader(v), StringTable.GetString179());
            Sep(widgets);

            Kinds(Submenu(widgets, StringTable.GetString180()));
            var col = Submenu(widgets, StringTable.GetString181());
            Colour(col, StringTable.GetString182(), () => DataEditorSettings.AccentColor(), v => DataEditorSettings.AccentColor(v));
            Colour(col, StringTable.GetString183(), () => DataEditorSettings.HighlightColor(), v => DataEditorSettings.HighlightColor(v));
            Colour(col, StringTable.GetString184(), () => DataEditorSettings.BackgroundColor(), v => DataEditorSettings.BackgroundColor(v));
            Sep(col);
            // Restores the three stored default colours; the swatches refresh on the next Repaint.
            Action(col, StringTable.GetString185(), () =>
            {
                DataEditorSettings.AccentColor(DataEditorSettings.DefaultAccent);
                DataEditorSettings.HighlightColor(DataEditorSettings.DefaultHighlight);
                DataEditorSettings.BackgroundColor(DataEditorSettings.DefaultBackground);
            });

            var win = Submenu(root, StringTable.GetString186());
            // The preview check item doubles as the parent of the two steppers below it.
            var preview = CheckItem(win, StringTable.GetString187(), () => DataEditorSettings.ShowPreviewBox(), v => DataEditorSettings.ShowPreviewBox(v), StringTable.GetString188());
            Stepper(preview, StringTable.GetString189(), 6, 24, 0, () => DataEditorSettings.FontSize(), v => DataEditorSettings.FontSize((int)v));
            Stepper(preview, StringTable.GetString190(), 0.1m, 1, 2, () => DataEditorSettings.Opacity(), v => DataEditorSettings.Opacity(v));
            Stepper(win, StringTable.GetString191(), 0, 20, 0, () => DataEditorSettings.LineWidth(), v => DataEditorSettings.LineWidth((int)v));
            CheckItem(win, StringTable.GetString192(), () => DataEditorSettings.ShowGrid(), v => DataEditorSettings.ShowGrid(v), StringTable.GetString193());

            var opts = Submenu(root, StringTable.GetString194());
            CheckItem(opts, StringTable.GetString195(), () => DataEditorSettings.ShowNumbers(), v => DataEditorSettings.ShowNumbers(v), StringTable.GetString196());
            CheckItem(opts, StringTable.GetString197(), () => DataEditorSettings.AutoFit(), v => DataEditorSettings.AutoFit(v), StringTable.GetString198());
            CheckItem(root, StringTable.GetString199(), () => DataEditorSettings.ShowTooltips(), v => DataEditorSettings.ShowTooltips(v), StringTable.GetString200());
            return root;
        }
        #region control-kind list builders

        /// <summary>
        /// Adds one toggle per control kind, some of which also host a mode submenu, separated into
        /// groups.
        /// </summary>
        private static void Kinds(ToolStripMenuItem m)
        {
            Kind(m, ControlKind.Boolean);
            Kind(m, ControlKind.Integer);
            Kind(m, ControlKind.Number);
            Kind(m, ControlKind.String);
            Kind(m, ControlKind.Colour);
            Kind(m, ControlKind.Material);
            Kind(m, ControlKind.Time);
            Sep(m);

            // Domains & Vectors
            Enum<DomainMode>(Kind(m, ControlKind.Domain), StringTable.GetString201(), () => DataEditorSettings.DomainModeSetting(), v => DataEditorSettings.DomainModeSetting(v));
            // Point and Vector share the VectorMode enum but read and write different settings.
            Enum<VectorMode>(Kind(m, ControlKind.Point), StringTable.GetString201(), () => DataEditorSettings.VectorModeSetting(), v => DataEditorSettings.VectorModeSetting(v));
            Enum<VectorMode>(Kind(m, ControlKind.Vector), StringTable.GetString201(), () => DataEditorSettings.SecondaryVectorMode(), v => DataEditorSettings.SecondaryVectorMode(v));
            Enum<ComplexMode>(Kind(m, ControlKind.Complex), StringTable.GetString201(), () => DataEditorSettings.ComplexModeSetting(), v => DataEditorSettings.ComplexModeSetting(v));
            Enum<Domain2Mode>(Kind(m, ControlKind.Domain2, StringTable.GetString202()), StringTable.GetString201(), () => DataEditorSettings.SecondaryDomainMode(), v => DataEditorSettings.SecondaryDomainMode(v));
            Sep(m);

            // Geometry
            Enum<LineMode>(Kind(m, ControlKind.Line), StringTable.GetString201(), () => DataEditorSettings.LineModeSetting(), v => DataEditorSettings.LineModeSetting(v));
            Enum<PlaneMode>(Kind(m, ControlKind.Plane), StringTable.GetString201(), () => DataEditorSettings.PlaneModeSetting(), v => DataEditorSettings.PlaneModeSetting(v));
            Enum<CircleMode>(Kind(m, ControlKind.Circle), StringTable.GetString201(), () => DataEditorSettings.CircleModeSetting(), v => DataEditorSettings.CircleModeSetting(v));
            Enum<ArcMode>(Kind(m, ControlKind.Arc), StringTable.GetString201(), () => DataEditorSettings.ArcModeSetting(), v => DataEditorSettings.ArcModeSetting(v));
            Enum<RectangleMode>(Kind(m, ControlKind.Rectangle), StringTable.GetString201(), () => DataEditorSettings.RectangleModeSetting(), v => DataEditorSettings.RectangleModeSetting(v));
            Enum<BoxMode>(Kind(m, ControlKind.Box), StringTable.GetString201(), () => DataEditorSettings.BoxModeSetting(), v => DataEditorSettings.BoxModeSetting(v));
            Sep(m);

            Enum<TextMode>(Kind(m, ControlKind.General, StringTable.GetString203()), StringTable.GetString201(), () => DataEditorSettings.TextModeSetting(), v => DataEditorSettings.TextModeSetting(v));
            Kind(m, ControlKind.Script, StringTable.GetString204());
        }

        /// <summary>
        /// Falls back to the enum member name when no label is given; the returned item lets
        /// callers nest a mode submenu under the toggle.
        /// </summary>
        private static ToolStripMenuItem Kind(ToolStripMenuItem m, ControlKind kind, string label = null)
        {
            return CheckItem(m, label ?? kind.ToString(), () => DataEditorSettings.IsKindEnabled(kind), v => DataEditorSettings.SetKindEnabled(kind, v));
        }

        /// <summary>
        /// Section runs on both the new item and its parent so clicks in either dropdown keep it
        /// open.
        /// </summary>
        private static ToolStripMenuItem Submenu(ToolStripMenuItem m, string name)
        {
            var item = new ToolStripMenuItem(name);
            Section(item);
            m.DropDownItems.Add(item);
            Section(m);
            return item;
        }

        /// <summary>
        /// The tag acts as a marker so the Closing handler is attached once per menu even when
        /// Section is called repeatedly.
        /// </summary>
        private static void Section(ToolStripMenuItem m)
        {
            if (m.Tag as string == StringTable.GetString205()) { return; }

            m.Tag = StringTable.GetString205();
            // Cancelling item-click closes lets the user change several settings without the menu
            // collapsing after each click.
            m.DropDown.Closing += (s, e) => { if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked) { e.Cancel = true; } };
        }

        private static void Sep(ToolStripMenuItem m)
        {
            m.DropDownItems.Add(new ToolStripSeparator());
        }
        #endregion

        #region UI building

        private static ToolStripMenuItem Action(ToolStripMenuItem m, string name, Action onClick)
        {
            var item = new ToolStripMenuItem(name);
            item.Click += (s, e) => onClick();
            m.DropDownItems.Add(item);
            Section(m);
            return item;
        }

        /// <summary>
        /// Clicking writes the negation of the stored value rather than of item.Checked, so the
        /// toggle follows the setting even if the check mark is stale.
        /// </summary>
        private static ToolStripMenuItem CheckItem(ToolStripMenuItem m, string name, Func<bool> get, Action<bool> set, string tooltip = null)
        {
            var item = new ToolStripMenuItem(name) { Checked = get() };
            item.ToolTipText = tooltip;
            item.Click += (s, e) => set(!get());
            repainters.Add(() => item.Checked = get());
            m.DropDownItems.Add(item);
            Section(m);
            return item;
        }

        /// <summary>
        /// Builds a submenu with one checked child per enum member; the parent label shows the
        /// current value after a separator string.
        /// </summary>
        private static void Enum<T>(ToolStripMenuItem m, string name, Func<T> get, Action<T> set) where T : struct, Enum
        {
            var item = Submenu(m, name);
            repainters.Add(() => item.Text = name + StringTable.GetString18() + Pretty(get().ToString()));

            // Each iteration captures its own v, so each child's click sets exactly the member it
            // displays.
            foreach (T v in System.Enum.GetValues(typeof(T)))
            {
                var child = new ToolStripMenuItem(Pretty(v.ToString()));
                child.Click += (s, e) => set(v);
                // Only the child whose member equals the current setting ends up checked.
                repainters.Add(() => child.Checked = get().Equals(v));
                child.Checked = get().Equals(v);
                item.DropDownItems.Add(child);
            }

            item.Text = name + StringTable.GetString18() + Pretty(get().ToString());
        }
        #endregion

        #region pretty

        /// <summary>
        /// Four exact names get fixed replacement labels; any other name gets a space before each
        /// capital that follows a non-capital.
        /// </summary>
        private static string Pretty(string name)
        {
            if (name == StringTable.GetString206()) { return StringTable.GetString210(); }
            if (name == StringTable.GetString207()) { return StringTable.GetString211(); }
            if (name == StringTable.GetString208()) { return StringTable.GetString212(); }
            if (name == StringTable.GetString209()) { return StringTable.GetString213(); }

            var buffer = new System.Text.StringBuilder();

            for (int k = 0; k < name.Length; k++)
            {
                // For example "TwoPoint" becomes "Two Point", while a run such as "XYZ" stays
                // unbroken because each capital follows another capital.
                if (k > 0 && char.IsUpper(name[k]) && !char.IsUpper(name[k - 1])) { buffer.Append(' '); }
                buffer.Append(name[k]);
            }

            return buffer.ToString();
        }
        #endregion

        #region numbers

        /// <summary>
        /// Builds a submenu holding a digit scroller; the submenu label shows the value rounded to
        /// the given digits.
        /// </summary>
        private static void Stepper(ToolStripMenuItem m, string name, decimal min, decimal max, int digits, Func<double> get, Action<double> set)
        {
            var item = Submenu(m, name);
            // The scroller's start value is clamped so a stored value outside the range cannot be
            // passed to it as is.
            var scroller = GH_DocumentObject.Menu_AppendDigitScrollerItem(item.DropDown, min, max, Clamp(get(), min, max, digits), digits);
            scroller.ValueChanged += (s, e) => set((double)e.Value);
            repainters.Add(() =>
            {
                item.Text = name + StringTable.GetString18() + Math.Round(get(), digits);
                // The scroller is written only when the clamped setting differs, so an unchanged
                // value is not assigned again.
                if (scroller.Value != Clamp(get(), min, max, digits)) { scroller.Value = Clamp(get(), min, max, digits); }
            });
            item.Text = name + StringTable.GetString18() + Math.Round(get(), digits);
        }

        /// <summary>
        /// Rounds first, then limits to the range; with min 0.1, max 10 and one digit, 15.0 gives
        /// 10 and 0.04 gives 0.1.
        /// </summary>
        private static decimal Clamp(double v, decimal min, decimal max, int digits)
        {
            return Math.Max(min, Math.Min(max, (decimal)Math.Round(v, digits)));
        }
        #endregion

        #region colours

        /// <summary>
        /// The picker is seeded with the colour at build time; later repaints refresh only the
        /// swatch image.
        /// </summary>
        private static void Colour(ToolStripMenuItem m, string name, Func<Color> get, Action<Color> set)
        {
            var item = Submenu(m, name);
            item.Image = Swatch(get());
            GH_DocumentObject.Menu_AppendColourPicker(item.DropDown, get(), (s, e) => set(e.Colour));
            repainters.Add(() => item.Image = Swatch(get()));
        }

        /// <summary>
        /// Draws a 12-pixel filled square with a gray border, inset 2 pixels in a 16-pixel icon.
        /// </summary>
        private static Bitmap Swatch(Color colour)
        {
            return ToolbarIcons.RenderIcon(16, (g, scale) =>
            {
                using (var brush = new SolidBrush(colour)) { g.FillRectangle(brush, 2, 2, 12, 12); }
                g.DrawRectangle(Pens.Gray, 2, 2, 12, 12);
            });
        }
        #endregion

        #region toolbar

        /// <summary>
        /// If no matching toolbar exists, nothing is added and both button fields stay null.
        /// </summary>
        private static void AddToolbar(GH_DocumentEditor editor)
        {
            var strip = FindCanvasToolbar(editor);
            if (strip == null) { return; }

            toolbarToggle = new ToolStripButton(ToolbarIcons.GetGaugeIcon()) { Checked = DataEditorSettings.IsFullyEnabled() };
            toolbarToggle.ToolTipText = StringTable.GetString214();
            toolbarToggle.Name = StringTable.GetString215();
            // Like the menu checks, this toggles from the stored setting; its Checked state is
            // refreshed by Repaint.
            toolbarToggle.Click += (s, e) => DataEditorSettings.SetAllEnabled(!DataEditorSettings.IsFullyEnabled());
            strip.Items.Add(new ToolStripSeparator());
            strip.Items.Add(toolbarToggle);

            toolbarSkinToggle = new ToolStripButton(ToolbarIcons.GetOverlapIcon()) { Checked = SkinManager.IsEnabled() };
            toolbarSkinToggle.Name = StringTable.GetString216();
            toolbarSkinToggle.ToolTipText = StringTable.GetString217();
            toolbarSkinToggle.Click += (s, e) => SkinManager.ToggleSkin();
            strip.Items.Add(toolbarSkinToggle);
        }

        /// <summary>
        /// Depth-first search through the control tree, returning the first ToolStrip whose name
        /// matches, or null when none does.
        /// </summary>
        private static ToolStrip FindCanvasToolbar(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                if (child is ToolStrip strip && child.Name == StringTable.GetString218()) { return strip; }

                var found = FindCanvasToolbar(child);
                if (found != null) { return found; }
            }

            return null;
        }
        #endregion
    }
}
