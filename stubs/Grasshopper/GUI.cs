// Stand-in for the Grasshopper host: the editor window (menus, ribbon, canvas), text boxes on the canvas and in menus.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Ribbon;
using Grasshopper.Kernel;

namespace Grasshopper.GUI
{
    /// <summary>
    /// The Grasshopper window. Its menu and canvas toolbar exist from construction, so plug-ins can add to them while they load; the ribbon and
    /// the canvas are made when the window first shows, and the canvas then shows the last document of the document server.
    /// </summary>
    public class GH_DocumentEditor : Form
    {
        private const string FileFilter = "Grasshopper documents (*.ghx)|*.ghx|All files (*.*)|*.*";
        private GH_Canvas canvas;
        private GH_Ribbon ribbon;

        public GH_DocumentEditor()
        {
            Text = "Grasshopper";
            ClientSize = new Size(1100, 720);
            var file = new ToolStripMenuItem("&File") { Name = "mnuFile" };
            file.DropDownItems.Add(new ToolStripMenuItem("&Open…", null, (s, e) => OpenFile()) { ShortcutKeys = Keys.Control | Keys.O });
            file.DropDownItems.Add(new ToolStripMenuItem("&Save", null, (s, e) => SaveFile(false)) { ShortcutKeys = Keys.Control | Keys.S });
            file.DropDownItems.Add(new ToolStripMenuItem("Save &As…", null, (s, e) => SaveFile(true)) { ShortcutKeys = Keys.Control | Keys.Shift | Keys.S });
            var edit = new ToolStripMenuItem("&Edit") { Name = "mnuEdit" };
            edit.DropDownItems.Add(new ToolStripMenuItem("&Undo", null, (s, e) => Change(doc => doc.UndoServer.Undo())) { ShortcutKeys = Keys.Control | Keys.Z });
            edit.DropDownItems.Add(new ToolStripMenuItem("&Redo", null, (s, e) => Change(doc => doc.UndoServer.Redo())) { ShortcutKeys = Keys.Control | Keys.Y });
            // Ctrl+X reaches the canvas as a key (see GH_Canvas.OnKeyDown) rather than as this item's shortcut, so that windows
            // hooked on the canvas see it first; Mono's ToolStripItemCollection.Find does not search drop-downs, so a plug-in
            // cannot find this item to take the shortcut away as it can in Grasshopper.
            edit.DropDownItems.Add(new ToolStripMenuItem("Cu&t", null, (s, e) => Change(doc => canvas.RemoveSelection("Cut"))) { ShortcutKeyDisplayString = "Ctrl+X", Name = "mnuCut" });
            MainMenuStrip = new MenuStrip();
            // The main menu holds only File and Edit here; Grasshopper's own editor also has
            // further menus, such as View, Display, Solution and Help.
            MainMenuStrip.Items.AddRange(new ToolStripItem[] { file, edit });
            Controls.Add(MainMenuStrip);
            Controls.Add(new ToolStrip { Name = "CanvasToolbar", GripStyle = ToolStripGripStyle.Hidden }); // below the ribbon; plug-ins add their buttons
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            canvas = new GH_Canvas { Dock = DockStyle.Fill };
            ribbon = new GH_Ribbon(canvas);
            Controls.Add(ribbon);
            Controls.Add(canvas);
            canvas.BringToFront();
            MainMenuStrip.SendToBack();
            ribbon.Populate(Instances.ComponentServer.ObjectProxies);
            Instances.OnCanvasCreated(canvas);
            var document = Instances.DocumentServer.LastOrDefault() ?? new GH_Document();
            ShowDocument(document);
        }

        private void ShowDocument(GH_Document document)
        {
            // This stub keeps only the shown document in the document server, so opening a file
            // drops the others; Grasshopper keeps every open document there and lets the user
            // switch between them.
            foreach (var other in Instances.DocumentServer.ToList()) Instances.DocumentServer.RemoveDocument(other);
            Instances.DocumentServer.AddDocument(document);
            canvas.Document = document;
            document.NewSolution(false);
            Text = "Grasshopper - " + (document.FilePath == null ? "unnamed" : Path.GetFileName(document.FilePath));
        }

        private void Change(Action<GH_Document> change)
        {
            if (canvas?.Document == null) return;
            change(canvas.Document);
            canvas.Invalidate();
        }

        private void OpenFile()
        {
            using var dialog = new OpenFileDialog { Filter = FileFilter };
            if (dialog.ShowDialog(this) != DialogResult.OK) return;
            var io = new GH_DocumentIO();
            if (io.Open(dialog.FileName)) ShowDocument(io.Document);
            else MessageBox.Show(this, "Could not open " + dialog.FileName, Text);
        }

        private void SaveFile(bool choosePath)
        {
            var document = canvas?.Document;
            if (document == null) return;
            string path = document.FilePath;
            if (choosePath || path == null)
            {
                using var dialog = new SaveFileDialog { Filter = FileFilter, FileName = path ?? "unnamed.ghx" };
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                path = dialog.FileName;
            }
            if (!GH_DocumentIO.Save(document, path)) MessageBox.Show(this, "Could not save " + path, Text);
            Text = "Grasshopper - " + Path.GetFileName(document.FilePath);
        }
    }

    public class GH_ColourPickerEventArgs : EventArgs
    {
        internal GH_ColourPickerEventArgs(Color colour) { Colour = colour; }
        public Color Colour { get; }
    }

    /// <summary>A plain colour picker: a grid of hues by lightness above a row of greys; a click picks the colour under it.</summary>
    public class GH_ColourPicker : Control
    {
        private const int Columns = 12, Rows = 7, Cell = 14;

        public GH_ColourPicker(Color colour) { Colour = colour; Size = new Size(Columns * Cell, Rows * Cell); DoubleBuffered = true; }

        public Color Colour { get; private set; }
        public event Action<GH_ColourPicker, GH_ColourPickerEventArgs> ColourPicked;

        private static Color At(int column, int row)
        {
            if (row == Rows - 1) { int grey = 255 * column / (Columns - 1); return Color.FromArgb(grey, grey, grey); }
            double hue = column * 360.0 / Columns, light = 0.2 + 0.6 * row / (Rows - 2), chroma = (1 - Math.Abs(2 * light - 1)), x = chroma * (1 - Math.Abs(hue / 60 % 2 - 1));
            double[] rgb = hue < 60 ? new[] { chroma, x, 0 } : hue < 120 ? new[] { x, chroma, 0 } : hue < 180 ? new[] { 0, chroma, x } : hue < 240 ? new[] { 0, x, chroma } : hue < 300 ? new[] { x, 0, chroma } : new[] { chroma, 0, x };
            double m = light - chroma / 2;
            return Color.FromArgb((int)Math.Round((rgb[0] + m) * 255), (int)Math.Round((rgb[1] + m) * 255), (int)Math.Round((rgb[2] + m) * 255));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            for (int column = 0; column < Columns; column++)
                for (int row = 0; row < Rows; row++)
                    using (var brush = new SolidBrush(At(column, row))) e.Graphics.FillRectangle(brush, column * Cell, row * Cell, Cell, Cell);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            Colour = At(Math.Min(Columns - 1, e.X / Cell), Math.Min(Rows - 1, e.Y / Cell));
            ColourPicked?.Invoke(this, new GH_ColourPickerEventArgs(Colour));
        }
    }

    public class GH_DigitScrollerEventArgs : EventArgs
    {
        internal GH_DigitScrollerEventArgs(decimal value) { Value = value; }
        public decimal Value { get; }
    }

    /// <summary>A number box with up and down arrows.</summary>
    public class GH_DigitScroller : NumericUpDown
    {
        public new event EventHandler<GH_DigitScrollerEventArgs> ValueChanged;

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            ValueChanged?.Invoke(this, new GH_DigitScrollerEventArgs(Value));
        }
    }

    /// <summary>This stand-in shows no tooltip window of its own: there is nothing to clear.</summary>
    public static class GH_Tooltip
    {
        public static void Clear() { }
    }

    /// <summary>Named canvas cursors; this stand-in gives every name the sideways arrows of a slider.</summary>
    public sealed class GH_CursorServer
    {
        public void AttachCursor(Control control, string name) => control.Cursor = Cursors.SizeWE;
        public void ResetCursor(Control control) => control.Cursor = Cursors.Default;
    }

    /// <summary>A text box inside an object menu.</summary>
    public class GH_MenuTextBox : ToolStripTextBox
    {
        public delegate void KeyDownEventHandler(GH_MenuTextBox sender, KeyEventArgs e);
        public delegate void TextChangedEventHandler(GH_MenuTextBox sender, string text);

        /// <summary>Enter reaches the key handler (Mono's menus would take it to close themselves).</summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData != Keys.Enter) return base.ProcessDialogKey(keyData);
            OnKeyDown(new KeyEventArgs(keyData));
            return true;
        }

        /// <summary>Closes the menu this box is in and every menu above it.</summary>
        public void CloseEntireMenuStructure()
        {
            ToolStrip strip = Owner;
            while (strip is ToolStripDropDown dropDown && dropDown.OwnerItem?.Owner != null) strip = dropDown.OwnerItem.Owner;
            (strip as ToolStripDropDown)?.Close();
        }
    }
}

namespace Grasshopper.GUI.Base
{
    /// <summary>
    /// Edits a value in a text box laid over the canvas on <see cref="Bounds"/>. Enter accepts (in a box taller than one line
    /// Enter starts a new line and leaving the box accepts), Escape cancels.
    /// </summary>
    public abstract class GH_TextBoxInputBase
    {
        private TextBox box;

        public RectangleF Bounds { get; set; }

        protected virtual void HandleTextInputAccepted(string text) { }

        public void ShowTextInputBox(Control parent, string content, bool selectContent, bool limitToBoundary, Matrix transform)
        {
            var corners = new[] { Bounds.Location, new PointF(Bounds.Right, Bounds.Bottom) };
            transform.TransformPoints(corners);
            box = new TextBox { Text = content, Multiline = Bounds.Height > 30, AcceptsReturn = Bounds.Height > 30 };
            box.Bounds = Rectangle.Round(RectangleF.FromLTRB(corners[0].X, corners[0].Y, corners[1].X, corners[1].Y));
            box.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Escape) Close(false);
                else if (e.KeyCode == Keys.Enter && !box.Multiline) { e.SuppressKeyPress = true; Close(true); }
            };
            box.Leave += (s, e) => Close(true);
            parent.Controls.Add(box);
            box.Focus();
            if (selectContent) box.SelectAll();
            else box.Select(content.Length, 0);
        }

        private void Close(bool accept)
        {
            if (box == null) return;
            var closing = box;
            box = null;
            string text = closing.Text;
            var parent = closing.Parent;
            parent.Controls.Remove(closing);
            closing.Dispose();
            parent.Focus();
            if (accept) HandleTextInputAccepted(text);
            parent.Invalidate();
        }
    }
}
