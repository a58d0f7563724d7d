/*
 * Edits a working copy of a pie-menu library in a modal dialog, and only hands it back when the
 * user confirms. The left list chooses a pie, the canvas previews it, the group pane edits the
 * group at one direction slot, and the button pane edits that group's buttons and their component
 * lists. Selection cascades: SelectPie picks a group and calls SelectGroup, which rebuilds the
 * flat entries list and calls SelectEntry, which ends in RefreshPreview and RefreshWarnings. The
 * shared updating flag is raised while code fills controls, so change handlers routed through
 * EditPie, EditGroup and EditEntry do not write the displayed values back into the model. OnOk
 * copies the pies and enabled flag into the library and exposes a clone as Result, which
 * ShowEditor saves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Overlay;
using PieMenu.Model;

namespace App.Core
{
    /// <summary>
    /// Holds the current pie, direction and entry as the three levels of selection. Controls in
    /// pieControls, groupControls and buttonControls are enabled only while the matching level has
    /// a selection.
    /// </summary>
    internal sealed class PieEditorForm : Form
    {
        /// <summary>
        /// Result of source.Clone(), normalized in the constructor; all edits go to this object and
        /// not to the instance passed in.
        /// </summary>
        private readonly PieLibrary library;
        /// <summary>
        /// Same list object as library.Pies at construction time. Add, insert, remove and
        /// ResetToDefaults change it in place so both references stay in step until OnOk assigns a
        /// copy.
        /// </summary>
        private readonly List<PieDefinition> pies;
        private PieDefinition currentPie;
        /// <summary>
        /// Null means no group is selected; SelectedGroup looks the group up from this value on
        /// every read instead of caching it.
        /// </summary>
        private PieDirection? currentDirection;
        private ButtonEntry currentEntry;
        /// <summary>
        /// True while code is filling controls; every change handler returns early when it is set,
        /// so programmatic updates are not treated as user edits.
        /// </summary>
        private bool updating;

        private readonly CheckBox enabledCheckBox = new CheckBox { Text = ResourceStrings.Strings.EnabledCheckBox(), AutoSize = true, Margin = App.Dialogs.Layout.MakePadding(0, 0, 0, 6) };
        private readonly ListView pieList = CreateList(true);
        private readonly TextBox nameBox = new TextBox { Width = App.Dialogs.Layout.Scale(180) };
        private readonly Label chordLabel = new Label { AutoSize = false, Width = App.Dialogs.Layout.Scale(120), TextAlign = ContentAlignment.MiddleLeft, Font = LayoutMetrics.StrongFont() };
        private readonly ComboBox layoutCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = App.Dialogs.Layout.Scale(150) };
        private readonly PieMenuCanvas canvas = new PieMenuCanvas { Dock = DockStyle.Fill };
        private readonly Label groupHeading = new Label { AutoSize = true, Font = LayoutMetrics.StrongFont(), Margin = App.Dialogs.Layout.MakePadding(0, 2, 0, 6) };
        private readonly TextBox titleBox = new TextBox { Dock = DockStyle.Fill };
        private readonly ComboBox iconCombo = new ComboBox { Dock = DockStyle.Fill };
        private readonly Label glyphLabel = new Label { AutoSize = false, Width = App.Dialogs.Layout.Scale(26), TextAlign = ContentAlignment.MiddleCenter };
        private readonly ComboBox slotCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        /// <summary>
        /// Flat copy of the selected group's buttons in row order, each paired with a 1-based row
        /// number. Button-pane edits change this list and then call ApplyRows to rebuild group.Rows
        /// from it.
        /// </summary>
        private readonly List<ButtonEntry> entries = new List<ButtonEntry>();
        private readonly ListView buttonList = CreateList(false);
        private readonly TextBox labelBox = new TextBox { Dock = DockStyle.Fill };
        /// <summary>
        /// Row numbers shown here are limited to 1 through 20; SelectEntry clamps out-of-range rows
        /// before display.
        /// </summary>
        private readonly NumericUpDown rowUpDown = new NumericUpDown { Minimum = 1, Maximum = 20, Width = App.Dialogs.Layout.Scale(54) };
        private readonly ListView componentList = CreateList(false);
        /// <summary>
        /// Emptied and refilled on each RefreshComponents so image indexes match the current
        /// component list. It is not a child control, so Dispose releases it explicitly.
        /// </summary>
        private readonly ImageList componentIcons = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(App.Dialogs.Layout.Scale(20), App.Dialogs.Layout.Scale(20)) };
        private readonly Label componentHeading = new Label { AutoSize = true, ForeColor = App.Dialogs.Palette.Primary, Margin = App.Dialogs.Layout.MakePadding(0, 6, 0, 3) };
        private readonly Label warningLabel = new Label { AutoSize = false, Dock = DockStyle.Fill, ForeColor = App.Dialogs.Palette.PrimaryDark, TextAlign = ContentAlignment.MiddleLeft };

        // editable controls, toggled together with each pane
        private readonly List<Control> pieControls = new List<Control>();
        /// <summary>
        /// Enabled only while SelectedGroup is non-null; buttonControls below are enabled only
        /// while an entry is selected.
        /// </summary>
        private readonly List<Control> groupControls = new List<Control>();
        private readonly List<Control> buttonControls = new List<Control>();

        /// <summary>
        /// Builds the whole UI first, then wires events, then fills the pie list with updating
        /// raised so no handler writes to the model. It finally selects the first pie, or null when
        /// the library is empty, which disables the pie, group and button controls.
        /// </summary>
        public PieEditorForm(PieLibrary source)
        {
            ButtonIconLoader.EnsureLoaded();

            this.library = source.Clone();
            PieLibraryNormalizer.Normalize(this.library);
            // Later list edits act on this reference, so they are also visible through
            // library.Pies.
            this.pies = this.library.Pies;

            this.Text = ResourceStrings.Strings.EditorTitle();
            this.StartPosition = FormStartPosition.CenterParent;
            this.ShowInTaskbar = false;
            this.MinimizeBox = false;
            // Every size in the form is already passed through Layout.Scale, so WinForms
            // auto-scaling is turned off to avoid scaling twice.
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = App.Dialogs.Palette.Background;
            this.ForeColor = App.Dialogs.Palette.Foreground;
            this.Font = App.Dialogs.Layout.BodyFont();
            this.ClientSize = new Size(App.Dialogs.Layout.Scale(1180), App.Dialogs.Layout.Scale(860));
            this.MinimumSize = new Size(App.Dialogs.Layout.Scale(1000), App.Dialogs.Layout.Scale(720));
            // Any failure while loading or converting the bitmap leaves the form with its default
            // icon.
            try { this.Icon = Icon.FromHandle(App.Dialogs.Palette.LoadBitmap(App.Dialogs.Precision.Maximum, 32).GetHicon()); } catch (Exception) { }

            // pie list columns
            this.pieList.Columns.Add(ResourceStrings.Strings.PieColumn(), App.Dialogs.Layout.Scale(130));
            this.pieList.Columns.Add(ResourceStrings.Strings.ChordColumn(), App.Dialogs.Layout.Scale(80));

            // button table columns
            this.buttonList.Columns.Add(ResourceStrings.Strings.RowColumn(), App.Dialogs.Layout.Scale(40));
            this.buttonList.Columns.Add(ResourceStrings.Strings.LabelColumn(), App.Dialogs.Layout.Scale(150));
            this.buttonList.Columns.Add(ResourceStrings.Strings.ComponentsColumn(), App.Dialogs.Layout.Scale(260));

            // component table columns
            this.componentList.Columns.Add(ResourceStrings.Strings.ComponentColumn(), App.Dialogs.Layout.Scale(200));
            this.componentList.Columns.Add(ResourceStrings.Strings.CategoryColumn(), App.Dialogs.Layout.Scale(170));
            this.componentList.SmallImageList = this.componentIcons;

            // Item positions double as PieArrangement values: SelectPie sets SelectedIndex from
            // (int)Layout and ApplyLayout casts the index back, so this order must match the
            // enum's numeric order, starting with Auto at index 0.
            this.layoutCombo.Items.AddRange(new object[] { ResourceStrings.Strings.LayoutAuto(), ResourceStrings.Strings.LayoutOptionOne(), ResourceStrings.Strings.LayoutOptionTwo() });

            // Slots are listed in ascending numeric direction order, whatever the fill order.
            // DirectionItem.ToString supplies the text shown for each slot.
            foreach (var direction in PieDirections.FillOrder.OrderBy(d => (int)d))
            {
                this.slotCombo.Items.Add(new DirectionItem(direction));
            }
            // Each preset appears as key, separator, value. ApplyIcon keeps only the text before
            // the first space, so picking a preset stores that leading part of the line.
            foreach (KeyValuePair<string, string> preset in TranslationPairs.LabelPairs)
            {
                this.iconCombo.Items.Add(preset.Key + ResourceStrings.Strings.ListSeparator() + preset.Value);
            }

            // Falls back to the body font when CreateGlyphFont returns null.
            this.glyphLabel.Font = IconLoader.CreateGlyphFont(App.Dialogs.Layout.Scale(16f)) ?? App.Dialogs.Layout.BodyFont();

            // Two columns: a fixed scaled width for the pie list and the remaining width for the
            // pie editor.
            TableLayoutPanel root = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1, Padding = App.Dialogs.Layout.MakePadding(12, 12, 12, 6) };
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, App.Dialogs.Layout.Scale(250)));
            root.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            root.Controls.Add(this.BuildPieListPane(), 0, 0);
            root.Controls.Add(this.BuildPiePane(), 1, 0);
            // Root (Fill) is added before the footer (Bottom) because WinForms docks the
            // last-added control first. The footer therefore claims its strip and root fills what
            // is left.
            this.Controls.Add(root);
            this.Controls.Add(this.BuildFooter());

            this.WireEvents();
            // Checking the box and filling the list would otherwise raise handlers that write into
            // pies before any selection exists.
            this.updating = true;
            this.enabledCheckBox.Checked = this.library.Enabled;
            this.RefreshPieList();
            this.updating = false;
            this.SelectPie(this.pies.FirstOrDefault());
        }

        /// <summary>
        /// Stays null unless OnOk runs, so a cancelled or closed dialog yields nothing to save.
        /// </summary>
        public PieLibrary Result { get; private set; }

        /// <summary>
        /// Loads the saved library, shows the editor modally, and writes settings back only when
        /// the dialog returns OK with a Result; any other way of closing leaves the settings
        /// untouched.
        /// </summary>
        public static void ShowEditor(IWin32Window owner)
        {
            using var form = new PieEditorForm(LibrarySettings.Load());
            if (form.ShowDialog(owner) == DialogResult.OK && form.Result != null)
            {
                LibrarySettings.Save(form.Result);
            }
        }

        /// <summary>
        /// Duplicate, Move, Delete and Export are tracked in pieControls and need a selected pie.
        /// New and Import are not tracked, so this code never disables them.
        /// </summary>
        private Control BuildPieListPane()
        {
            TableLayoutPanel buttons = new TableLayoutPanel { Dock = DockStyle.Bottom, ColumnCount = 2, AutoSize = true, Margin = new Padding(0) };
            buttons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            buttons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            buttons.Controls.Add(CreateButton(ResourceStrings.Strings.NewPie(), this.AddPie), 0, 0);
            buttons.Controls.Add(Track(this.pieControls, CreateButton(ResourceStrings.Strings.DuplicatePie(), this.DuplicatePie)), 1, 0);
            buttons.Controls.Add(Track(this.pieControls, CreateButton(ResourceStrings.Strings.MoveUp(), this.MovePieUp)), 0, 1);
            buttons.Controls.Add(Track(this.pieControls, CreateButton(ResourceStrings.Strings.MoveDown(), this.MovePieDown)), 1, 1);
            buttons.Controls.Add(Track(this.pieControls, CreateButton(ResourceStrings.Strings.DeletePie(), this.DeletePie)), 0, 2);
            buttons.Controls.Add(CreateButton(ResourceStrings.Strings.ImportPies(), this.ImportPies), 0, 3);
            buttons.Controls.Add(Track(this.pieControls, CreateButton(ResourceStrings.Strings.ExportPie(), this.ExportPie)), 1, 3);

            // The list (Fill) is added before the buttons (Bottom) and the checkbox (Top) so the
            // two docked strips are laid out first and the list takes the remaining space.
            this.pieList.Dock = DockStyle.Fill;
            Panel pane = new Panel();
            pane.Dock = DockStyle.Fill;
            pane.Margin = App.Dialogs.Layout.MakePadding(0, 0, 10, 0);
            pane.Controls.Add(this.pieList);
            pane.Controls.Add(buttons);
            this.enabledCheckBox.Dock = DockStyle.Top;
            pane.Controls.Add(this.enabledCheckBox);
            return pane;
        }

        /// <summary>
        /// Header, hint, preview canvas and the two editor panes are docked into one panel.
        /// Controls are added in reverse order so that header docks topmost, hint sits below it,
        /// editors take the bottom and the canvas fills the middle.
        /// </summary>
        private Control BuildPiePane()
        {
            FlowLayoutPanel header = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = false, Margin = new Padding(0) };
            header.Controls.Add(CreateLabel(ResourceStrings.Strings.NameLabel(), 0));
            header.Controls.Add(this.nameBox);
            header.Controls.Add(CreateLabel(ResourceStrings.Strings.ChordColumn(), 18));
            header.Controls.Add(this.chordLabel);
            // Setting and clearing the chord both need a selected pie, so both buttons are tracked
            // in pieControls.
            header.Controls.Add(ButtonRow(Track(this.pieControls, CreateButton(ResourceStrings.Strings.SetChord(), this.CaptureChord)), Track(this.pieControls, CreateButton(ResourceStrings.Strings.ClearChord(), this.ClearChord))));
            header.Controls.Add(CreateLabel(ResourceStrings.Strings.LayoutLabel(), 18));
            header.Controls.Add(this.layoutCombo);
            // Name and layout fields are editable only while a pie is selected.
            this.pieControls.AddRange(new Control[] { this.nameBox, this.layoutCombo });
            Label hint = new Label { Text = ResourceStrings.Strings.PieHint(), Dock = DockStyle.Top, AutoSize = false, Height = App.Dialogs.Layout.Scale(40), ForeColor = App.Dialogs.Palette.TextMuted, Padding = App.Dialogs.Layout.MakePadding(0, 6, 0, 0) };
            TableLayoutPanel editors = new TableLayoutPanel { Dock = DockStyle.Bottom, Height = App.Dialogs.Layout.Scale(390), ColumnCount = 2, Margin = new Padding(0), Padding = App.Dialogs.Layout.MakePadding(0, 8, 0, 0) };
            editors.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, App.Dialogs.Layout.Scale(280)));
            editors.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            editors.Controls.Add(this.BuildGroupPane(), 0, 0);
            editors.Controls.Add(this.BuildButtonPane(), 1, 0);

            Panel frame = new Panel();
            frame.Dock = DockStyle.Fill;
            // One pixel of padding over the border colour draws a thin frame around the canvas.
            frame.Padding = new Padding(1);
            frame.BackColor = App.Dialogs.Palette.Border;
            frame.Controls.Add(this.canvas);
            Panel pane = new Panel();
            pane.Dock = DockStyle.Fill;
            pane.Controls.Add(frame);
            pane.Controls.Add(editors);
            pane.Controls.Add(hint);
            pane.Controls.Add(header);
            return pane;
        }

        /// <summary>
        /// Builds the fields for the selected group: title, icon with its glyph preview, slot, and
        /// the remove and copy buttons, all tracked in groupControls.
        /// </summary>
        private Control BuildGroupPane()
        {
            App.Dialogs.StyledButton remove = CreateButton(ResourceStrings.Strings.RemoveGroup(), this.RemoveGroup);
            App.Dialogs.StyledButton copy = CreateButton(ResourceStrings.Strings.CopyGroup(), this.CopyGroupToPie);
            this.groupControls.AddRange(new Control[] { this.titleBox, this.iconCombo, this.slotCombo, remove, copy });
            TableLayoutPanel iconRow = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Margin = new Padding(0), Height = App.Dialogs.Layout.Scale(26) };
            iconRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            iconRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            iconRow.Controls.Add(this.iconCombo, 0, 0);
            iconRow.Controls.Add(this.glyphLabel, 1, 0);
            TableLayoutPanel fields = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = App.Dialogs.Layout.MakePadding(8, 4, 8, 8) };
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            fields.Controls.Add(this.groupHeading, 0, 0);
            fields.SetColumnSpan(this.groupHeading, 2);
            // Row 0 holds the heading, so RowCount starts at 1 and each AddRow appends below it.
            fields.RowCount = 1;
            AddRow(fields, ResourceStrings.Strings.TitleLabel(), this.titleBox);
            AddRow(fields, ResourceStrings.Strings.IconLabel(), iconRow);
            AddRow(fields, ResourceStrings.Strings.SlotLabel(), this.slotCombo);
            // A null caption leaves column 0 of that row empty and puts the button in column 1.
            AddRow(fields, null, remove);
            AddRow(fields, null, copy);
            Label hint = new Label { Text = ResourceStrings.Strings.GroupHint(), AutoSize = true, MaximumSize = new Size(App.Dialogs.Layout.Scale(240), 0), ForeColor = App.Dialogs.Palette.TextMuted, Margin = App.Dialogs.Layout.MakePadding(0, 8, 0, 0) };
            // RowCount has already moved past the last added row, so the hint lands under the copy
            // button.
            fields.Controls.Add(hint, 0, fields.RowCount);
            fields.SetColumnSpan(hint, 2);
            GroupBox box = new GroupBox { Text = ResourceStrings.Strings.GroupBoxTitle(), Dock = DockStyle.Fill, Margin = App.Dialogs.Layout.MakePadding(0, 0, 10, 0) };
            box.Controls.Add(fields);
            return box;
        }

        /// <summary>
        /// Adding a new row needs only a selected group. Every other button-pane control acts on
        /// the current entry and is tracked in buttonControls.
        /// </summary>
        private Control BuildButtonPane()
        {
            App.Dialogs.StyledButton addRow = CreateButton(ResourceStrings.Strings.NewRow(), this.AddButtonRow);
            App.Dialogs.StyledButton addBeside = CreateButton(ResourceStrings.Strings.AddBeside(), this.AddButtonBeside);
            App.Dialogs.StyledButton up = CreateButton(ResourceStrings.Strings.MoveUp(), this.MoveEntryUp);
            App.Dialogs.StyledButton down = CreateButton(ResourceStrings.Strings.MoveDown(), this.MoveEntryDown);
            App.Dialogs.StyledButton remove = CreateButton(ResourceStrings.Strings.Remove(), this.RemoveEntry);
            App.Dialogs.StyledButton addComponents = CreateButton(ResourceStrings.Strings.AddComponents(), this.AddComponents);
            App.Dialogs.StyledButton useSelection = CreateButton(ResourceStrings.Strings.UseSelection(), this.UseCanvasSelection);
            App.Dialogs.StyledButton componentUp = CreateButton(ResourceStrings.Strings.MoveUp(), this.MoveComponentUp);
            App.Dialogs.StyledButton componentDown = CreateButton(ResourceStrings.Strings.MoveDown(), this.MoveComponentDown);
            App.Dialogs.StyledButton componentRemove = CreateButton(ResourceStrings.Strings.Remove(), this.RemoveComponent);
            new ToolTip().SetToolTip(addBeside, ResourceStrings.Strings.AddBesideTip());
            new ToolTip().SetToolTip(addComponents, ResourceStrings.Strings.AddComponentsTip());
            new ToolTip().SetToolTip(useSelection, ResourceStrings.Strings.UseSelectionTip());
            this.groupControls.AddRange(new Control[] { this.buttonList, addRow });
            this.buttonControls.AddRange(new Control[] { addBeside, up, down, remove, this.labelBox, this.rowUpDown, this.componentList, addComponents, useSelection, componentUp, componentDown, componentRemove });
            this.buttonList.Dock = DockStyle.Fill;
            TableLayoutPanel labelRow = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, AutoSize = true, Margin = new Padding(0) };
            labelRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            labelRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            labelRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            labelRow.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            labelRow.Controls.Add(CreateLabel(ResourceStrings.Strings.LabelColumn(), 0), 0, 0);
            labelRow.Controls.Add(this.labelBox, 1, 0);
            labelRow.Controls.Add(CreateLabel(ResourceStrings.Strings.RowColumn(), 10), 2, 0);
            labelRow.Controls.Add(this.rowUpDown, 3, 0);
            this.componentList.Dock = DockStyle.Fill;
            Label hint = new Label { Text = ResourceStrings.Strings.ButtonHint(), AutoSize = false, Dock = DockStyle.Fill, Height = App.Dialogs.Layout.Scale(34), ForeColor = App.Dialogs.Palette.TextMuted };
            // Seven rows; the two list views share the spare height 45 to 55, and the other rows
            // size to their content or use a fixed scaled height for the hint.
            TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 7, Padding = App.Dialogs.Layout.MakePadding(8, 4, 8, 6) };
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 45));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 55));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, App.Dialogs.Layout.Scale(38)));
            layout.Controls.Add(this.buttonList, 0, 0);
            // ButtonRow resets Dock to None on these buttons so the flow panel can size them.
            layout.Controls.Add(ButtonRow(new Control[] { addRow, addBeside, up, down, remove }), 0, 1);
            layout.Controls.Add(labelRow, 0, 2);
            layout.Controls.Add(this.componentHeading, 0, 3);
            layout.Controls.Add(this.componentList, 0, 4);
            layout.Controls.Add(ButtonRow(new Control[] { addComponents, useSelection, componentUp, componentDown, componentRemove }), 0, 5);
            layout.Controls.Add(hint, 0, 6);
            GroupBox box = new GroupBox { Text = ResourceStrings.Strings.ButtonBoxTitle(), Dock = DockStyle.Fill, Margin = new Padding(0) };
            box.Controls.Add(layout);
            return box;
        }

        /// <summary>
        /// OK has no DialogResult of its own; OnOk sets it after building Result. Cancel closes
        /// through DialogResult.Cancel and is also the Esc button.
        /// </summary>
        private Control BuildFooter()
        {
            App.Dialogs.StyledButton ok = new App.Dialogs.StyledButton(ResourceStrings.Strings.Ok(), App.Dialogs.StyledButton.ButtonVariant.Primary);
            ok.Click += this.OnOk;
            App.Dialogs.StyledButton cancel = new App.Dialogs.StyledButton(ResourceStrings.Strings.Cancel(), App.Dialogs.StyledButton.ButtonVariant.Secondary) { DialogResult = DialogResult.Cancel, Margin = new Padding(0) };
            this.CancelButton = cancel;
            App.Dialogs.StyledButton link = new App.Dialogs.StyledButton(ResourceStrings.Strings.OpenLink(), App.Dialogs.StyledButton.ButtonVariant.Ghost) { BackColor = App.Dialogs.Palette.Primary };
            link.Click += (sender, e) => OpenLink();
            new ToolTip().SetToolTip(link, ResourceStrings.Strings.OpenLinkTip());
            App.Dialogs.StyledButton reset = new App.Dialogs.StyledButton(ResourceStrings.Strings.ResetDefaults(), App.Dialogs.StyledButton.ButtonVariant.Ghost) { BackColor = App.Dialogs.Palette.Primary };
            reset.Click += this.OnReset;

            TableLayoutPanel footer = new TableLayoutPanel { Dock = DockStyle.Bottom, ColumnCount = 3, Height = App.Dialogs.Layout.Scale(54), BackColor = App.Dialogs.Palette.Primary, Padding = App.Dialogs.Layout.MakePadding(12, 10, 14, 10) };
            footer.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            footer.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            footer.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            footer.Controls.Add(FooterRow(link, reset), 0, 0);
            footer.Controls.Add(this.warningLabel, 1, 0);
            footer.Controls.Add(FooterRow(ok, cancel), 2, 0);
            return footer;
        }

        /// <summary>
        /// Every handler wired here checks updating itself or goes through EditPie, EditGroup or
        /// EditEntry, which do.
        /// </summary>
        private void WireEvents()
        {
            this.pieList.SelectedIndexChanged += this.OnPieSelected;
            this.pieList.ItemChecked += this.OnPieChecked;
            this.nameBox.TextChanged += this.OnNameChanged;
            this.layoutCombo.SelectedIndexChanged += this.OnLayoutChanged;
            this.canvas.AddSlotClickedHandler(this.OnSlotActivated);
            this.canvas.AddSlotDroppedHandler(this.OnButtonDropped);
            this.titleBox.TextChanged += this.OnTitleChanged;
            this.iconCombo.TextChanged += this.OnIconChanged;
            this.slotCombo.SelectedIndexChanged += this.OnSlotChanged;
            this.buttonList.SelectedIndexChanged += this.OnButtonSelected;
            this.labelBox.TextChanged += this.OnLabelChanged;
            this.rowUpDown.ValueChanged += this.OnRowChanged;
            this.componentList.DoubleClick += this.OnComponentDoubleClick;
        }

        /// <summary>
        /// Saves and restores the caller's updating state instead of clearing it, so it can run
        /// inside another fill. Item checks raised while adding items are then ignored by
        /// OnPieChecked.
        /// </summary>
        private void RefreshPieList()
        {
            bool wasUpdating = this.updating;
            this.updating = true;
            this.pieList.BeginUpdate();
            this.pieList.Items.Clear();
            foreach (PieDefinition pie in this.pies)
            {
                // Tag keeps the PieDefinition reference, which UpdatePieItem, SelectPie and the
                // event handlers compare by reference.
                this.pieList.Items.Add(new ListViewItem(new[] { pie.Name, DescribeChord(pie, true) }) { Tag = pie, Checked = pie.Enabled });
            }
            this.pieList.EndUpdate();
            this.updating = wasUpdating;
        }

        /// <summary>
        /// Rewrites the name and chord columns of the item tagged with this pie without rebuilding
        /// the list, so selection and scroll position stay as they are.
        /// </summary>
        private void UpdatePieItem(PieDefinition pie)
        {
            foreach (ListViewItem item in this.pieList.Items)
            {
                if (item.Tag == pie)
                {
                    item.Text = pie.Name;
                    item.SubItems[1].Text = DescribeChord(pie, true);
                }
            }
        }

        /// <summary>
        /// Shows the pie's name, layout and chord under updating, enables the pie controls only for
        /// a non-null pie, then selects the group with the lowest numeric slot value. For example,
        /// with groups at slots numbered 3 and 1, slot 1 is chosen. With no groups, the direction
        /// becomes null.
        /// </summary>
        private void SelectPie(PieDefinition pie)
        {
            this.currentPie = pie;
            this.updating = true;
            foreach (ListViewItem item in this.pieList.Items)
            {
                item.Selected = item.Tag == pie;
            }
            this.nameBox.Text = pie?.Name ?? string.Empty;
            this.layoutCombo.SelectedIndex = (int)(pie?.Layout ?? PieArrangement.Auto);
            this.chordLabel.Text = DescribeChord(pie, false);
            this.updating = false;
            foreach (Control control in this.pieControls)
            {
                control.Enabled = pie != null;
            }
            this.SelectGroup(pie?.Groups.OrderBy(group => (int)group.Slot).FirstOrDefault()?.Slot, null);
        }

        /// <summary>
        /// A new pie gets the default name, made unique by UniqueName, and is appended at the end
        /// of the list.
        /// </summary>
        private void AddPie()
        {
            PieDefinition pie = new PieDefinition { Name = this.UniqueName(ResourceStrings.Strings.NewPieName()) };
            this.pies.Add(pie);
            this.RefreshPieList();
            this.SelectPie(pie);
        }

        /// <summary>
        /// The deep copy is inserted right after the original, and its trigger is cleared so two
        /// pies never start out sharing a chord.
        /// </summary>
        private void DuplicatePie()
        {
            if (this.currentPie == null)
            {
                return;
            }
            PieDefinition copy = PieMenuStore.DeepCopy(this.currentPie);
            copy.Name = this.UniqueName(this.currentPie.Name + ResourceStrings.Strings.CopySuffix());
            copy.Trigger = null;
            this.pies.Insert(this.pies.IndexOf(this.currentPie) + 1, copy);
            this.RefreshPieList();
            this.SelectPie(copy);
        }

        /// <summary>
        /// Asks first. After removal it selects the pie now at the same index, or the last one.
        /// Deleting index 2 of three pies selects the new index 1; deleting index 0 selects the pie
        /// that was at index 1.
        /// </summary>
        private void DeletePie()
        {
            if (this.currentPie == null)
            {
                return;
            }
            if (MessageBox.Show(this, ResourceStrings.Strings.DeletePromptStart() + this.currentPie.Name + ResourceStrings.Strings.DeletePromptEnd(), this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            int index = this.pies.IndexOf(this.currentPie);
            this.pies.Remove(this.currentPie);
            this.RefreshPieList();
            this.SelectPie(this.pies.Count == 0 ? null : this.pies[Math.Min(index, this.pies.Count - 1)]);
        }

        /// <summary>
        /// Moves the current pie one place by removing and reinserting it; a move past either end
        /// is ignored. Moving from 0 with offset 1 removes at 0 and inserts at 1, swapping it with
        /// its neighbour.
        /// </summary>
        private void MovePie(int offset)
        {
            if (this.currentPie == null)
            {
                return;
            }
            int from = this.pies.IndexOf(this.currentPie);
            int to = from + offset;
            if (to < 0 || to >= this.pies.Count)
            {
                return;
            }
            PieDefinition pie = this.currentPie;
            this.pies.RemoveAt(from);
            this.pies.Insert(to, pie);
            this.RefreshPieList();
            this.SelectPie(pie);
        }

        /// <summary>
        /// Keys.None from the capture dialog is treated as no chord chosen and leaves the trigger
        /// unchanged.
        /// </summary>
        private void CaptureChord()
        {
            if (this.currentPie == null)
            {
                return;
            }
            Keys chord = KeyCaptureForm.Capture(this, ResourceStrings.Strings.ChordPromptStart() + this.currentPie.Name + ResourceStrings.Strings.ChordPromptEnd());
            if (chord != Keys.None)
            {
                this.SetChord(chord);
            }
        }

        /// <summary>
        /// Stores the formatted chord only when it includes a main key; modifiers alone or
        /// Keys.None clear the trigger to null. ClearChord relies on this.
        /// </summary>
        private void SetChord(Keys chord)
        {
            if (this.currentPie == null)
            {
                return;
            }
            this.currentPie.Trigger = KeyChords.HasMainKey(chord) ? KeyChords.FormatChord(chord) : null;
            this.chordLabel.Text = DescribeChord(this.currentPie, false);
            this.UpdatePieItem(this.currentPie);
            this.RefreshWarnings();
        }

        /// <summary>
        /// forList picks between the short placeholder used in the list column and the one used in
        /// the header label when a pie has no usable chord.
        /// </summary>
        private static string DescribeChord(PieDefinition pie, bool forList)
        {
            if (pie == null)
            {
                return string.Empty;
            }
            Keys chord = pie.TriggerChord;
            if (!KeyChords.HasMainKey(chord))
            {
                return forList ? ResourceStrings.Strings.NoChordList() : ResourceStrings.Strings.NoChordLabel();
            }
            return KeyChords.FormatChord(chord);
        }

        /// <summary>
        /// Applies a pie-level edit only when it comes from the user and a pie is selected, then
        /// redraws the preview.
        /// </summary>
        private void EditPie(Action<PieDefinition> edit)
        {
            if (this.updating || this.currentPie == null)
            {
                return;
            }
            edit(this.currentPie);
            this.RefreshPreview();
        }

        /// <summary>
        /// Compares names case-insensitively and appends separator plus counter from 2 upward. For
        /// example, if the base name and base-plus-2 both exist, the loop returns base-plus-3.
        /// </summary>
        private string UniqueName(string baseName)
        {
            string name = baseName;
            for (int counter = 2; this.pies.Any(pie => string.Equals(pie.Name, name, StringComparison.OrdinalIgnoreCase)); counter++)
            {
                name = $"{baseName}{ResourceStrings.Strings.NameCounterSeparator()}{counter}";
            }
            return name;
        }

        /// <summary>
        /// When create is set, a new group is added at the clicked direction with the default title
        /// and one row holding one empty button. That new button is then selected in place of the
        /// one passed in.
        /// </summary>
        private void OnSlotActivated(PieDirection direction, PieButton button, bool create)
        {
            if (this.currentPie == null)
            {
                return;
            }
            if (create)
            {
                PieGroup group = new PieGroup
                {
                    Slot = direction,
                    Title = ResourceStrings.Strings.NewGroupTitle(),
                    Rows = { new List<PieButton> { new PieButton() } }
                };
                this.currentPie.Groups.Add(group);
                button = group.Rows[0][0];
            }
            this.SelectGroup(direction, button);
        }

        /// <summary>
        /// PlaceButton may return no direction, in which case the current direction is kept. The
        /// button to select is the one now in the slot, else the current entry's button.
        /// </summary>
        private void OnButtonDropped(PieSlot slot)
        {
            if (this.currentPie == null)
            {
                return;
            }
            PieDirection? direction = PieLayoutEditor.PlaceButton(this.currentPie, slot);
            PieButton button = slot.Button() ?? this.currentEntry?.Button;
            this.SelectGroup(direction ?? this.currentDirection, button);
        }

        /// <summary>
        /// currentDirection is set first because SelectedGroup reads it. The fields and entries are
        /// filled under updating, and then the entry whose button is the given reference is
        /// selected, falling back to the first entry, or null when the group is empty or absent.
        /// </summary>
        private void SelectGroup(PieDirection? direction, PieButton button)
        {
            this.currentDirection = direction;
            PieGroup group = this.SelectedGroup;
            this.updating = true;
            this.groupHeading.Text = group == null ? ResourceStrings.Strings.NoGroupSelected() : ResourceStrings.Strings.GroupHeadingPrefix() + PieDirections.Describe(group.Slot);
            this.titleBox.Text = group?.Title ?? string.Empty;
            this.iconCombo.Text = group?.Icon ?? string.Empty;
            this.glyphLabel.Text = IconLoader.GetGlyph(group?.Icon) ?? string.Empty;
            // Finds the combo item for the group's slot so the displayed slot matches the model
            // without raising OnSlotChanged.
            this.slotCombo.SelectedItem = group == null ? null : this.slotCombo.Items.Cast<DirectionItem>().FirstOrDefault(item => item.Direction == group.Slot);
            this.entries.Clear();
            if (group != null)
            {
                // Row numbers are 1-based. Rows [[a,b],[c]] give entries a in row 1, b in row 1
                // and c in row 2.
                for (int row = 0; row < group.Rows.Count; row++)
                {
                    foreach (PieButton rowButton in group.Rows[row])
                    {
                        this.entries.Add(new ButtonEntry(rowButton, row + 1));
                    }
                }
            }
            this.RefreshButtonList();
            this.updating = false;
            foreach (Control control in this.groupControls)
            {
                control.Enabled = group != null;
            }
            this.SelectEntry(this.entries.FirstOrDefault(entry => ReferenceEquals(entry.Button, button)) ?? this.entries.FirstOrDefault());
        }

        /// <summary>
        /// Looks up the group at currentDirection in the current pie each time it is read, so it
        /// follows a group after MoveGroup once currentDirection is updated.
        /// </summary>
        private PieGroup SelectedGroup
        {
            get
            {
                if (this.currentDirection == null)
                {
                    return null;
                }
                return this.currentPie?.GroupAt(this.currentDirection.Value);
            }
        }

        /// <summary>
        /// Applies a group-level edit only for user changes with a group selected, then refreshes
        /// the preview.
        /// </summary>
        private void EditGroup(Action<PieGroup> edit)
        {
            PieGroup group = this.SelectedGroup;
            if (this.updating || group == null)
            {
                return;
            }
            edit(group);
            this.RefreshPreview();
        }

        /// <summary>
        /// Nothing happens when the slot is unchanged. Otherwise PieLayoutEditor moves the group,
        /// and the selection follows it to the new direction while keeping the current button.
        /// </summary>
        private void MoveGroup(PieGroup group, PieDirection direction)
        {
            if (group == null || this.currentPie == null || direction == group.Slot)
            {
                return;
            }
            PieLayoutEditor.MoveGroupToSlot(this.currentPie, group, direction);
            this.SelectGroup(direction, this.currentEntry?.Button);
        }

        /// <summary>
        /// Removes without asking, then selects the remaining group with the lowest slot value, or
        /// nothing.
        /// </summary>
        private void RemoveGroup()
        {
            PieGroup group = this.SelectedGroup;
            if (group == null || this.currentPie == null)
            {
                return;
            }
            this.currentPie.Groups.Remove(group);
            this.SelectGroup(this.currentPie.Groups.OrderBy(g => (int)g.Slot).FirstOrDefault()?.Slot, null);
        }

        /// <summary>
        /// Copies the selected group into another pie chosen by the user. The copy keeps its slot
        /// when the target has that slot free, otherwise it takes the first free direction in
        /// FillOrder. Only warnings are refreshed, because the current pie is unchanged.
        /// </summary>
        private void CopyGroupToPie()
        {
            PieGroup group = this.SelectedGroup;
            if (group == null || this.currentPie == null)
            {
                return;
            }

            List<PieDefinition> others = this.pies.Where(pie => !ReferenceEquals(pie, this.currentPie)).ToList();
            if (others.Count == 0)
            {
                MessageBox.Show(this, ResourceStrings.Strings.NoOtherPies(), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            PieDefinition target = this.PickPie(others, ResourceStrings.Strings.CopyToPrompt());
            if (target == null)
            {
                return;
            }

            // For example, if the group sits at a slot the target already uses, slot becomes null
            // here and the FillOrder search below picks the first direction with no group.
            PieDirection? slot = target.GroupAt(group.Slot) != null ? (PieDirection?)null : group.Slot;
            if (slot == null)
            {
                slot = PieDirections.FillOrder.Where(d => target.GroupAt(d) == null).Cast<PieDirection?>().FirstOrDefault();
            }
            if (slot == null)
            {
                MessageBox.Show(this, ResourceStrings.Strings.NoFreeSlotStart() + target.Name + ResourceStrings.Strings.NoFreeSlotEnd(), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // A deep copy keeps later edits to either pie from affecting the other.
            PieGroup copy = PieMenuStore.DeepCopy(group);
            copy.Slot = slot.Value;
            target.Groups.Add(copy);
            this.RefreshWarnings();
            MessageBox.Show(this, ResourceStrings.Strings.CopiedStart() + target.Name + ResourceStrings.Strings.CopiedMiddle() + PieDirections.Describe(slot.Value) + ResourceStrings.Strings.SentenceEnd(), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Rebuilds the button table from entries, saving and restoring updating so the selection
        /// events raised by clearing the table are ignored.
        /// </summary>
        private void RefreshButtonList()
        {
            bool wasUpdating = this.updating;
            this.updating = true;
            this.buttonList.BeginUpdate();
            this.buttonList.Items.Clear();
            foreach (ButtonEntry entry in this.entries)
            {
                this.buttonList.Items.Add(new ListViewItem(new[] { entry.Row.ToString(), PieLayout.GetLabel(entry.Button), DescribeComponents(entry.Button) }) { Tag = entry });
            }
            this.buttonList.EndUpdate();
            this.updating = wasUpdating;
        }

        private void UpdateButtonItem(ButtonEntry entry)
        {
            foreach (ListViewItem item in this.buttonList.Items)
            {
                if (item.Tag == entry)
                {
                    item.Text = entry.Row.ToString();
                    item.SubItems[1].Text = PieLayout.GetLabel(entry.Button);
                    item.SubItems[2].Text = DescribeComponents(entry.Button);
                }
            }
        }

        /// <summary>
        /// Loads the entry's label, row and components under updating. A row outside 1 to 20 is
        /// shown clamped, for example 25 as 20, and because updating is set the clamped value is
        /// not written back. It ends by refreshing the preview.
        /// </summary>
        private void SelectEntry(ButtonEntry entry)
        {
            this.currentEntry = entry;
            this.updating = true;
            foreach (ListViewItem item in this.buttonList.Items)
            {
                item.Selected = item.Tag == entry;
            }
            this.labelBox.Text = entry?.Button.Label ?? string.Empty;
            this.rowUpDown.Value = Math.Max(this.rowUpDown.Minimum, Math.Min(this.rowUpDown.Maximum, (decimal)(entry?.Row ?? 1)));
            this.RefreshComponents();
            this.updating = false;
            foreach (Control control in this.buttonControls)
            {
                control.Enabled = entry != null;
            }
            this.RefreshPreview();
        }

        /// <summary>
        /// Row changes need regroup, because an entry may move to another row and group.Rows must
        /// be rebuilt through ApplyRows. Other edits only rewrite the table item and preview.
        /// </summary>
        private void EditEntry(Action<ButtonEntry> edit, bool regroup = false)
        {
            if (this.updating || this.currentEntry == null)
            {
                return;
            }
            edit(this.currentEntry);
            if (regroup)
            {
                this.ApplyRows(this.currentEntry);
            }
            else
            {
                this.UpdateButtonItem(this.currentEntry);
                this.RefreshPreview();
            }
        }

        /// <summary>
        /// Beside inserts the new button after the current one in the same row. Otherwise it starts
        /// a new row after the highest row number; with rows up to 3 it gets row 4, and with no
        /// entries it gets row 1.
        /// </summary>
        private void AddButton(bool besideCurrent)
        {
            if (this.SelectedGroup == null)
            {
                return;
            }
            PieButton button = new PieButton();
            ButtonEntry entry;
            if (besideCurrent && this.currentEntry != null)
            {
                entry = new ButtonEntry(button, this.currentEntry.Row);
                this.entries.Insert(this.entries.IndexOf(this.currentEntry) + 1, entry);
            }
            else
            {
                entry = new ButtonEntry(button, this.entries.Count == 0 ? 1 : this.entries.Max(e => e.Row) + 1);
                this.entries.Add(entry);
            }
            this.ApplyRows(entry);
        }

        /// <summary>
        /// A neighbour in the same row means the entries swap places. Otherwise the entry's row
        /// number shifts by offset, never below 1. Moving the first entry of row 2 up gives row 1,
        /// and ApplyRows then places it last in row 1 because its list index follows every row-1
        /// entry.
        /// </summary>
        private void MoveEntry(int offset)
        {
            if (this.currentEntry == null)
            {
                return;
            }
            int from = this.entries.IndexOf(this.currentEntry);
            int to = from + offset;
            if (to >= 0 && to < this.entries.Count && this.entries[to].Row == this.currentEntry.Row)
            {
                this.entries.RemoveAt(from);
                this.entries.Insert(to, this.currentEntry);
            }
            else
            {
                this.currentEntry.Row = Math.Max(1, this.currentEntry.Row + offset);
            }
            this.ApplyRows(this.currentEntry);
        }

        /// <summary>
        /// After removal the entry now at the same index is selected, or the last one, or nothing
        /// when the list is empty.
        /// </summary>
        private void RemoveEntry()
        {
            if (this.currentEntry == null)
            {
                return;
            }
            int index = this.entries.IndexOf(this.currentEntry);
            this.entries.Remove(this.currentEntry);
            this.ApplyRows(this.entries.Count == 0 ? null : this.entries[Math.Min(index, this.entries.Count - 1)]);
        }

        /// <summary>
        /// Orders entries by row and then by list position, groups them by row number, and stores
        /// the rows as group.Rows. Gaps collapse: rows 1 and 3 become Rows[0] and Rows[1], and the
        /// reselect renumbers them 1 and 2. SelectGroup then rebuilds entries, so the old
        /// ButtonEntry objects are discarded and selection is matched by button reference.
        /// </summary>
        private void ApplyRows(ButtonEntry select)
        {
            PieGroup group = this.SelectedGroup;
            if (group == null)
            {
                return;
            }
            group.Rows = this.entries
                .Select((entry, index) => (entry, index))
                .OrderBy(item => item.entry.Row)
                .ThenBy(item => item.index)
                .GroupBy(item => item.entry.Row)
                .Select(rows => rows.Select(item => item.entry.Button).ToList())
                .ToList();
            this.SelectGroup(group.Slot, select?.Button);
        }

        /// <summary>
        /// The heading shows the snippet's component count when the button holds a snippet. Each
        /// component gets an icon when its proxy has one; an unresolved component gets image index
        /// -1, the missing-component category text and the highlight colour. The name falls back to
        /// the Id.
        /// </summary>
        private void RefreshComponents()
        {
            PieButton button = this.currentEntry?.Button;
            this.componentHeading.Text = button == null || !button.IsSnippet
                ? ResourceStrings.Strings.ComponentsHeading()
                : ResourceStrings.Strings.SnippetHeadingStart() + button.Components.Count + ResourceStrings.Strings.SnippetHeadingEnd();

            this.componentList.BeginUpdate();
            this.componentList.Items.Clear();
            this.componentIcons.Images.Clear();
            if (this.currentEntry != null)
            {
                foreach (ComponentRef component in this.currentEntry.Button.Components)
                {
                    IGH_ObjectProxy proxy = ButtonIconLoader.FindProxy(component);
                    int imageIndex = -1;
                    if (proxy?.Icon != null)
                    {
                        this.componentIcons.Images.Add(proxy.Icon);
                        imageIndex = this.componentIcons.Images.Count - 1;
                    }
                    string category = proxy == null ? ResourceStrings.Strings.MissingComponent() : proxy.Desc.Category + ResourceStrings.Strings.CategorySeparator() + proxy.Desc.SubCategory;
                    ListViewItem item = new ListViewItem(new[] { component.Name ?? component.Id, category }) { Tag = component, ImageIndex = imageIndex };
                    if (proxy == null)
                    {
                        item.ForeColor = App.Dialogs.Palette.PrimaryDark;
                    }
                    this.componentList.Items.Add(item);
                }
            }
            this.componentList.EndUpdate();
        }

        /// <summary>
        /// -1 means no component row is selected.
        /// </summary>
        private int SelectedComponentIndex
        {
            get
            {
                return this.componentList.SelectedIndices.Count > 0 ? this.componentList.SelectedIndices[0] : -1;
            }
        }

        /// <summary>
        /// A snippet button is turned into a plain component list only after the user agrees to
        /// drop the snippet; declining cancels the edit. After the change, the given index is
        /// selected when it is in range.
        /// </summary>
        private void EditComponents(Action<List<ComponentRef>> edit, int select)
        {
            if (this.currentEntry == null)
            {
                return;
            }
            if (this.currentEntry.Button.IsSnippet)
            {
                if (MessageBox.Show(this, ResourceStrings.Strings.DiscardSnippetPrompt(), this.Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                {
                    return;
                }
                this.currentEntry.Button.Snippet = null;
            }

            edit(this.currentEntry.Button.Components);
            this.RefreshComponents();
            if (select >= 0 && select < this.componentList.Items.Count)
            {
                this.componentList.Items[select].Selected = true;
                this.componentList.Items[select].Focused = true;
            }
            this.UpdateButtonItem(this.currentEntry);
            this.RefreshPreview();
        }

        /// <summary>
        /// Picked components go right after the selected row, or at the end when none is selected,
        /// and the last inserted one is selected. With row 1 selected and two picked, they are
        /// inserted at 2 and index 3 is selected.
        /// </summary>
        private void AddComponents()
        {
            if (this.currentEntry == null)
            {
                return;
            }
            List<ComponentRef> picked = ComponentPickerForm.Pick(this);
            if (picked.Count == 0)
            {
                return;
            }
            int index = this.SelectedComponentIndex < 0 ? this.currentEntry.Button.Components.Count : this.SelectedComponentIndex + 1;
            this.EditComponents(components => components.InsertRange(index, picked), index + picked.Count - 1);
        }

        /// <summary>
        /// Serializes the active canvas selection into a snippet and takes its component list from
        /// the same call. It asks before replacing a button that already has an action, and leaves
        /// the button unchanged when serialization throws.
        /// </summary>
        private void UseCanvasSelection()
        {
            if (this.currentEntry == null)
            {
                return;
            }
            GH_Document document = Instances.ActiveCanvas?.Document;
            List<IGH_DocumentObject> selection = document?.SelectedObjects();
            if (selection == null || selection.Count == 0)
            {
                MessageBox.Show(this, ResourceStrings.Strings.NothingSelected(), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            PieButton button = this.currentEntry.Button;
            if (button.HasAction)
            {
                if (MessageBox.Show(this, ResourceStrings.Strings.ReplacePromptStart() + PieLayout.GetLabel(button) + ResourceStrings.Strings.ReplacePromptMiddle() + selection.Count + ResourceStrings.Strings.ReplacePromptEnd(), this.Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                {
                    return;
                }
            }
            // Both fields are assigned only after SerializeSnippet returns, so a failure cannot
            // leave the snippet and the component list out of step.
            try
            {
                button.Snippet = SnippetSerializer.SerializeSnippet(document, selection, out List<ComponentRef> components);
                button.Components = components;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ResourceStrings.Strings.SnippetFailed() + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            this.RefreshComponents();
            this.UpdateButtonItem(this.currentEntry);
            this.RefreshPreview();
        }

        /// <summary>
        /// Moves the selected component one place within the bounds of the list, and the selection
        /// follows it to its new index.
        /// </summary>
        private void MoveComponent(int offset)
        {
            int from = this.SelectedComponentIndex;
            if (this.currentEntry == null || from < 0)
            {
                return;
            }
            int to = from + offset;
            if (to < 0 || to >= this.currentEntry.Button.Components.Count)
            {
                return;
            }
            this.EditComponents(components =>
            {
                ComponentRef component = components[from];
                components.RemoveAt(from);
                components.Insert(to, component);
            }, to);
        }

        /// <summary>
        /// The index selected afterwards is at most count minus 2, which is the last index after
        /// removal; removing the only component gives -1, so nothing is selected.
        /// </summary>
        private void RemoveComponent()
        {
            int index = this.SelectedComponentIndex;
            if (this.currentEntry == null || index < 0)
            {
                return;
            }
            this.EditComponents(components => components.RemoveAt(index), Math.Min(index, this.currentEntry.Button.Components.Count - 2));
        }

        /// <summary>
        /// Pushes the current pie, direction and button to the canvas, then recomputes the warnings
        /// shown in the footer.
        /// </summary>
        private void RefreshPreview()
        {
            this.canvas.SetDefinition(this.currentPie, this.currentDirection, this.currentEntry?.Button);
            this.RefreshWarnings();
        }

        /// <summary>
        /// Combines the normalizer's warnings for a temporary library built from the current pies
        /// with checks done here. Each repeat of a name, ignoring case, is reported. For enabled
        /// pies with a main key, the chord is checked against main-menu shortcuts and against X
        /// when Shift and Alt are absent and the setting read by IsWireSafeDeleteOn is on.
        /// Duplicate messages are shown once.
        /// </summary>
        private void RefreshWarnings()
        {
            List<string> warnings = PieLibraryNormalizer.BuildWarnings(new PieLibrary { Enabled = this.library.Enabled, Pies = this.pies.ToList() });
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (PieDefinition pie in this.pies)
            {
                if (!names.Add(pie.Name))
                {
                    warnings.Add(ResourceStrings.Strings.DuplicateNameStart() + pie.Name + ResourceStrings.Strings.SentenceEnd());
                }
                Keys chord = pie.TriggerChord;
                if (!pie.Enabled || !KeyChords.HasMainKey(chord))
                {
                    continue;
                }
                string menuPath = FindMenuShortcut(chord);
                if (menuPath != null)
                {
                    warnings.Add($"{KeyChords.FormatChord(chord)}{ResourceStrings.Strings.MenuClashMiddle()}{menuPath}{ResourceStrings.Strings.MenuClashPie()}{pie.Name}{ResourceStrings.Strings.MenuClashEnd()}");
                }
                if (KeyChords.MaskModifiers(chord) == Keys.X && (chord & (Keys.Shift | Keys.Alt)) == 0 && IsWireSafeDeleteOn())
                {
                    warnings.Add($"{ResourceStrings.Strings.KeyClashStart()}{KeyChords.FormatChord(chord)}{ResourceStrings.Strings.KeyClashMiddle()}{pie.Name}{ResourceStrings.Strings.KeyClashEnd()}");
                }
            }
            this.warningLabel.Text = string.Join(ResourceStrings.Strings.ListSeparator(), warnings.Distinct());
        }

        /// <summary>
        /// Returns the menu path of the first item found depth-first whose ShortcutKeys equal the
        /// chord exactly, or null when there is no editor or menu.
        /// </summary>
        private static string FindMenuShortcut(Keys chord)
        {
            MenuStrip menu = Instances.DocumentEditor?.MainMenuStrip;
            if (menu == null)
            {
                return null;
            }
            foreach (ToolStripItem item in menu.Items)
            {
                if (item is ToolStripMenuItem menuItem)
                {
                    string path = FindInMenu(menuItem, chord, CleanMenuText(menuItem.Text));
                    if (path != null)
                    {
                        return path;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only drop-down descendants are compared, never the top-level item itself; the path grows
        /// by one cleaned item text per level.
        /// </summary>
        private static string FindInMenu(ToolStripMenuItem parent, Keys chord, string prefix)
        {
            foreach (ToolStripItem item in parent.DropDownItems)
            {
                if (item is ToolStripMenuItem menuItem)
                {
                    string path = prefix + ResourceStrings.Strings.MenuPathSeparator() + CleanMenuText(menuItem.Text);
                    if (menuItem.ShortcutKeys == chord)
                    {
                        return path;
                    }
                    string nested = FindInMenu(menuItem, chord, path);
                    if (nested != null)
                    {
                        return nested;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the mnemonic marker and trims, so paths read like the visible menu text; null
        /// text is treated as empty.
        /// </summary>
        private static string CleanMenuText(string text)
        {
            return (text ?? ResourceStrings.Strings.EmptyText()).Replace(ResourceStrings.Strings.MnemonicMarker(), ResourceStrings.Strings.EmptyText()).Trim();
        }

        /// <summary>
        /// Any failure reading the setting counts as off.
        /// </summary>
        private static bool IsWireSafeDeleteOn()
        {
            try { return Instances.Settings.GetValue(ResourceStrings.Strings.CanvasSettingKey(), false); }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// After confirmation, replaces the pies in place with the default library's pies; the
        /// enabled checkbox is left as it is.
        /// </summary>
        private void ResetToDefaults()
        {
            if (MessageBox.Show(this, ResourceStrings.Strings.ResetPrompt(), this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }
            this.pies.Clear();
            this.pies.AddRange(PieLibraryLoader.LoadDefaultLibrary().Pies);
            this.RefreshPieList();
            this.SelectPie(this.pies.FirstOrDefault());
        }

        /// <summary>
        /// Exports the current pie alone in a new library, as a deep copy with its trigger cleared.
        /// Write errors are reported in a message box.
        /// </summary>
        private void ExportPie()
        {
            if (this.currentPie == null)
            {
                return;
            }
            using SaveFileDialog dialog = new SaveFileDialog
            {
                Title = ResourceStrings.Strings.ExportTitle(),
                FileName = this.currentPie.Name + ResourceStrings.Strings.FileExtension(),
                Filter = ResourceStrings.Strings.ExportFilter()
            };

            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            PieLibrary export = new PieLibrary { Pies = { PieMenuStore.DeepCopy(this.currentPie) } };
            export.Pies[0].Trigger = null;
            try { File.WriteAllText(dialog.FileName, PieMenuStore.Serialize(export)); }
            catch (Exception ex) { MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        /// <summary>
        /// Read errors and parse errors are reported and stop the import. Each imported pie gets a
        /// unique name, checked against pies already added including earlier imports, and its
        /// trigger cleared. The first imported pie is selected, or the current one stays selected
        /// if the file held none.
        /// </summary>
        private void ImportPies()
        {
            using OpenFileDialog dialog = new OpenFileDialog
            {
                Title = ResourceStrings.Strings.ImportTitle(),
                Filter = ResourceStrings.Strings.ImportFilter()
            };

            if (dialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            string json;
            PieLibrary imported;
            string error;
            try { json = File.ReadAllText(dialog.FileName); }
            catch (Exception ex) { MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error); return; }
            if (!PieMenuStore.TryDeserialize(json, out imported, out error))
            {
                MessageBox.Show(this, ResourceStrings.Strings.ImportFailed() + error, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            PieDefinition first = null;
            foreach (PieDefinition pie in imported.Pies)
            {
                pie.Name = this.UniqueName(pie.Name);
                pie.Trigger = null;
                this.pies.Add(pie);
                first ??= pie;
            }
            this.RefreshPieList();
            this.SelectPie(first ?? this.currentPie);
        }

        /// <summary>
        /// Shows a small modal combo chooser and returns the pie at the chosen index, or null on
        /// cancel. Items are added in the order of choices, so indexes match. choices must not be
        /// empty, because the first item is preselected.
        /// </summary>
        private PieDefinition PickPie(List<PieDefinition> choices, string prompt)
        {
            using Form dialog = new Form
            {
                Text = this.Text,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.CenterParent,
                AutoScaleMode = AutoScaleMode.None,
                BackColor = App.Dialogs.Palette.Background,
                Font = App.Dialogs.Layout.BodyFont(),
                ClientSize = new Size(App.Dialogs.Layout.Scale(320), App.Dialogs.Layout.Scale(130))
            };
            ComboBox combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = App.Dialogs.Layout.Scale(290), Location = new Point(App.Dialogs.Layout.Scale(15), App.Dialogs.Layout.Scale(40)) };
            foreach (PieDefinition pie in choices)
            {
                combo.Items.Add(pie.Name);
            }
            combo.SelectedIndex = 0;
            App.Dialogs.StyledButton ok = new App.Dialogs.StyledButton(ResourceStrings.Strings.PickOk(), App.Dialogs.StyledButton.ButtonVariant.Primary) { DialogResult = DialogResult.OK, Location = new Point(App.Dialogs.Layout.Scale(140), App.Dialogs.Layout.Scale(84)) };
            App.Dialogs.StyledButton cancel = new App.Dialogs.StyledButton(ResourceStrings.Strings.Cancel(), App.Dialogs.StyledButton.ButtonVariant.Secondary) { DialogResult = DialogResult.Cancel, Location = new Point(App.Dialogs.Layout.Scale(224), App.Dialogs.Layout.Scale(84)) };
            dialog.Controls.Add(new Label { Text = prompt, AutoSize = true, Location = new Point(App.Dialogs.Layout.Scale(15), App.Dialogs.Layout.Scale(14)) });
            dialog.Controls.Add(combo);
            dialog.Controls.Add(ok);
            dialog.Controls.Add(cancel);
            dialog.AcceptButton = ok;
            dialog.CancelButton = cancel;
            return dialog.ShowDialog(this) == DialogResult.OK && combo.SelectedIndex >= 0 ? choices[combo.SelectedIndex] : null;
        }

        /// <summary>
        /// Does nothing for an empty target. It first tries a shell open, then runs the configured
        /// open command with the target in quotes; a second failure is only logged.
        /// </summary>
        private static void OpenLink()
        {
            string target = LibrarySettings.GetLinkTarget();
            if (string.IsNullOrEmpty(target))
            {
                return;
            }
            try
            {
                Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
            }
            catch (Exception)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(ResourceStrings.Strings.OpenCommand(), ResourceStrings.Strings.Quote() + target + ResourceStrings.Strings.Quote()) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    App.Dialogs.Logger.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Lists component names, with Id as the fallback, or the placeholder text when there are
        /// none.
        /// </summary>
        private static string DescribeComponents(PieButton button)
        {
            if (button.Components.Count == 0)
            {
                return ResourceStrings.Strings.NoComponents();
            }
            return string.Join(ResourceStrings.Strings.ComponentSeparator(), button.Components.Select(component => component.Name ?? component.Id));
        }

        /// <summary>
        /// Returns the trimmed text up to the first space, or null for blank input. For example, "
        /// star outline " gives "star".
        /// </summary>
        private static string FirstWord(string text)
        {
            string trimmed = TrimOrNull(text);
            if (trimmed == null)
            {
                return null;
            }
            int space = trimmed.IndexOf(' ');
            return space <= 0 ? trimmed : trimmed.Substring(0, space);
        }

        private static string TrimOrNull(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        }

        /// <summary>
        /// Details view with single, full-row selection that stays visible when the list loses
        /// focus; only the pie list uses checkboxes.
        /// </summary>
        private static ListView CreateList(bool checkBoxes)
        {
            return new ListView { View = System.Windows.Forms.View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false, CheckBoxes = checkBoxes, HeaderStyle = ColumnHeaderStyle.Nonclickable, BorderStyle = BorderStyle.FixedSingle };
        }

        private static App.Dialogs.StyledButton CreateButton(string text, Action action)
        {
            var button = new App.Dialogs.StyledButton(text, App.Dialogs.StyledButton.ButtonVariant.Secondary) { AutoSize = false, Height = App.Dialogs.Layout.Scale(28), MinimumSize = Size.Empty, Margin = App.Dialogs.Layout.MakePadding(0, 0, 4, 4), Dock = DockStyle.Fill };
            // Width is the text width plus 34 scaled pixels, but at least 70 scaled pixels. Text
            // 100 pixels wide gives 134.
            button.Width = Math.Max(App.Dialogs.Layout.Scale(70), TextRenderer.MeasureText(text, button.Font).Width + App.Dialogs.Layout.Scale(34));
            button.Click += (sender, e) => action();
            return button;
        }

        /// <summary>
        /// Records the control in the given enable group and returns it, so it can be built inline.
        /// </summary>
        private static Control Track(List<Control> items, Control control)
        {
            items.Add(control);
            return control;
        }

        private static Label CreateLabel(string text, int indent = 0)
        {
            return new Label { Text = text, AutoSize = true, ForeColor = App.Dialogs.Palette.Primary, Anchor = AnchorStyles.Left, Margin = App.Dialogs.Layout.MakePadding(indent, 7, 6, 0) };
        }

        /// <summary>
        /// Appends a row at the table's current RowCount and increments it, putting the optional
        /// caption in column 0 and the control in column 1.
        /// </summary>
        private static void AddRow(TableLayoutPanel table, string caption, Control control)
        {
            int row = table.RowCount;
            table.RowCount = row + 1;
            if (caption != null)
            {
                table.Controls.Add(CreateLabel(caption, 0), 0, row);
            }
            control.Margin = App.Dialogs.Layout.MakePadding(0, 3, 0, 3);
            table.Controls.Add(control, 1, row);
        }

        /// <summary>
        /// CreateButton docks buttons Fill, which would stretch them in a flow panel, so Dock is
        /// reset to None here.
        /// </summary>
        private static Control ButtonRow(params Control[] controls)
        {
            FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = App.Dialogs.Layout.MakePadding(0, 4, 0, 0) };
            foreach (Control control in controls)
            {
                control.Dock = DockStyle.None;
                row.Controls.Add(control);
            }
            return row;
        }

        private static Control FooterRow(params Control[] controls)
        {
            FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0), BackColor = App.Dialogs.Palette.Primary };
            row.Controls.AddRange(controls);
            return row;
        }

        /// <summary>
        /// The image list is not a child control, so it is disposed here along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                componentIcons.Dispose();
            }
            base.Dispose(disposing);
        }

        private void MovePieUp()
        {
            this.MovePie(-1);
        }

        private void MovePieDown()
        {
            this.MovePie(1);
        }

        private void ClearChord()
        {
            this.SetChord(Keys.None);
        }

        private void AddButtonRow()
        {
            this.AddButton(false);
        }

        private void AddButtonBeside()
        {
            this.AddButton(true);
        }

        private void MoveEntryUp()
        {
            this.MoveEntry(-1);
        }

        private void MoveEntryDown()
        {
            this.MoveEntry(1);
        }

        private void MoveComponentUp()
        {
            this.MoveComponent(-1);
        }

        private void MoveComponentDown()
        {
            this.MoveComponent(1);
        }

        /// <summary>
        /// Gives the library a copy of the edited list and the checkbox state, and stores a clone
        /// as Result. Setting DialogResult then closes the modal dialog.
        /// </summary>
        private void OnOk(object sender, EventArgs e)
        {
            this.library.Pies = this.pies.ToList();
            this.library.Enabled = this.enabledCheckBox.Checked;
            this.Result = this.library.Clone();
            this.DialogResult = DialogResult.OK;
        }

        private void OnReset(object sender, EventArgs e)
        {
            this.ResetToDefaults();
        }

        /// <summary>
        /// Ignores fills and the moment when no item is selected, for example while the selection
        /// moves between items.
        /// </summary>
        private void OnPieSelected(object sender, EventArgs e)
        {
            if (this.updating || this.pieList.SelectedItems.Count == 0)
            {
                return;
            }
            this.SelectPie(this.pieList.SelectedItems[0].Tag as PieDefinition);
        }

        /// <summary>
        /// Writes the checkbox straight to the pie and refreshes the warnings, because the chord
        /// checks skip disabled pies.
        /// </summary>
        private void OnPieChecked(object sender, ItemCheckedEventArgs e)
        {
            if (this.updating || !(e.Item.Tag is PieDefinition pie))
            {
                return;
            }
            pie.Enabled = e.Item.Checked;
            this.RefreshWarnings();
        }

        private void OnNameChanged(object sender, EventArgs e)
        {
            this.EditPie(this.ApplyName);
        }

        /// <summary>
        /// Uniqueness is not enforced here; duplicate names only show up as warnings.
        /// </summary>
        private void ApplyName(PieDefinition pie)
        {
            pie.Name = this.nameBox.Text ?? string.Empty;
            this.UpdatePieItem(pie);
        }

        private void OnLayoutChanged(object sender, EventArgs e)
        {
            this.EditPie(this.ApplyLayout);
        }

        /// <summary>
        /// A SelectedIndex of -1, meaning nothing is selected, becomes the first arrangement value.
        /// </summary>
        private void ApplyLayout(PieDefinition pie)
        {
            pie.Layout = (PieArrangement)Math.Max(0, this.layoutCombo.SelectedIndex);
        }

        private void OnTitleChanged(object sender, EventArgs e)
        {
            this.EditGroup(this.ApplyTitle);
        }

        /// <summary>
        /// Blank or whitespace-only titles are stored as null.
        /// </summary>
        private void ApplyTitle(PieGroup group)
        {
            group.Title = TrimOrNull(this.titleBox.Text);
        }

        /// <summary>
        /// The glyph preview is updated from the typed text even when EditGroup skips the model
        /// write.
        /// </summary>
        private void OnIconChanged(object sender, EventArgs e)
        {
            this.EditGroup(this.ApplyIcon);
            this.glyphLabel.Text = IconLoader.GetGlyph(FirstWord(this.iconCombo.Text)) ?? string.Empty;
        }

        private void ApplyIcon(PieGroup group)
        {
            group.Icon = FirstWord(this.iconCombo.Text);
        }

        /// <summary>
        /// A slot choice from the user moves the whole group to that direction through MoveGroup.
        /// </summary>
        private void OnSlotChanged(object sender, EventArgs e)
        {
            if (this.updating || !(this.slotCombo.SelectedItem is DirectionItem item))
            {
                return;
            }
            this.MoveGroup(this.SelectedGroup, item.Direction);
        }

        private void OnButtonSelected(object sender, EventArgs e)
        {
            if (this.updating || this.buttonList.SelectedItems.Count == 0)
            {
                return;
            }
            this.SelectEntry(this.buttonList.SelectedItems[0].Tag as ButtonEntry);
        }

        private void OnLabelChanged(object sender, EventArgs e)
        {
            this.EditEntry(this.ApplyLabel, false);
        }

        private void ApplyLabel(ButtonEntry entry)
        {
            entry.Button.Label = this.labelBox.Text ?? string.Empty;
        }

        /// <summary>
        /// Passes regroup so ApplyRows can move the button to its new row.
        /// </summary>
        private void OnRowChanged(object sender, EventArgs e)
        {
            this.EditEntry(this.ApplyRow, true);
        }

        private void ApplyRow(ButtonEntry entry)
        {
            entry.Row = (int)this.rowUpDown.Value;
        }

        /// <summary>
        /// Double-clicking the component list opens the picker, just like the add button.
        /// </summary>
        private void OnComponentDoubleClick(object sender, EventArgs e)
        {
            this.AddComponents();
        }

        /// <summary>
        /// Pairs a button reference, which never changes, with its editable 1-based row number;
        /// ApplyRows reads the row to rebuild the group.
        /// </summary>
        private sealed class ButtonEntry
        {
            public ButtonEntry(PieButton button, int row)
            {
                this.Button = button;
                this.Row = row;
            }

            public PieButton Button { get; }

            public int Row { get; set; }
        }

        /// <summary>
        /// Wraps a direction so that the slot combo shows the PieDirections.Describe text through
        /// ToString.
        /// </summary>
        private sealed class DirectionItem
        {
            public DirectionItem(PieDirection direction)
            {
                this.Direction = direction;
            }

            public PieDirection Direction { get; }

            public override string ToString()
            {
                return PieDirections.Describe(this.Direction);
            }
        }
    }
}
