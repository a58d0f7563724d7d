/*
 * Waits for one key chord in a modal dialog. It uses ProcessCmdKey, which sees keystrokes before
 * the focused control does. Esc alone cancels. Presses of only a modifier update the preview and
 * keep waiting. Any other key stores the full keyData, modifier flags included, and closes with
 * OK. Capture returns that chord, or Keys.None when the dialog is cancelled or closed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace App.Core
{
  /// <summary>
  /// Records a single key chord ("type your shortcut"). Esc cancels; a bare modifier keeps waiting.
  /// </summary>
  internal sealed class KeyCaptureForm : Form
  {
    /// <summary>
    /// Centered text that first shows held modifiers, such as "Ctrl+…", and then the finished
    /// chord.
    /// </summary>
    private readonly Label preview;
    /// <summary>
    /// Stays Keys.None unless a non-modifier key arrives, which is what PressedKeys reports after a
    /// cancel.
    /// </summary>
    private Keys captured = Keys.None;

    public KeyCaptureForm(string title)
    {
      preview = new Label
      {
        AutoSize = false,
        TextAlign = ContentAlignment.MiddleCenter,
        Font = LayoutMetrics.Mono(),
        ForeColor = App.Dialogs.Palette.Foreground
      };

      Text = "Keyboard shortcut";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = MinimizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      AutoScaleMode = AutoScaleMode.None;
      BackColor = App.Dialogs.Palette.Surface;
      ForeColor = App.Dialogs.Palette.Foreground;
      Font = App.Dialogs.Layout.BodyFont();
      ClientSize = new Size(App.Dialogs.Layout.Scale(380), App.Dialogs.Layout.Scale(170));

      var prompt = new Label
      {
        Text = title + ": press the shortcut to toggle this pie.",
        AutoSize = false,
        Dock = DockStyle.Top,
        Height = App.Dialogs.Layout.Scale(58),
        Padding = App.Dialogs.Layout.MakePadding(16, 14, 16, 0),
        ForeColor = App.Dialogs.Palette.TextDark
      };

      preview.Dock = DockStyle.Fill;
      preview.Text = "…";

      var cancelButton = new App.Dialogs.StyledButton("Cancel", App.Dialogs.StyledButton.ButtonVariant.Secondary) { DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right };

      var footer = new FlowLayoutPanel
      {
        Dock = DockStyle.Bottom,
        FlowDirection = FlowDirection.RightToLeft,
        Height = App.Dialogs.Layout.Scale(46),
        Padding = App.Dialogs.Layout.MakePadding(10, 8, 10, 8),
        BackColor = App.Dialogs.Palette.Border
      };
      footer.Controls.Add(cancelButton);

      // The Fill preview is added first, so prompt (top) and footer (bottom) are docked before it
      // takes the middle.
      Controls.Add(preview);
      Controls.Add(prompt);
      Controls.Add(footer);

      CancelButton = cancelButton;
    }

    /// <summary>
    /// The chord that was pressed, or Keys.None if the dialog was cancelled.
    /// </summary>
    public Keys PressedKeys => captured;

    /// <summary>
    /// Returning true in every branch consumes the key here, so it is not passed on to the Cancel
    /// button or normal dialog key handling.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
      // Strips the modifier flags, leaving just the pressed key for the checks below.
      var key = keyData & Keys.KeyCode;

      // Esc cancels without recording.
      if (key == Keys.Escape && (keyData & Keys.Modifiers) == 0)
      {
        DialogResult = DialogResult.Cancel;
        return true;
      }

      // Wait for the actual key, not bare modifiers.
      if (KeyChords.IsModifierKey(key))
      {
        // For example, holding Ctrl and Shift shows "Ctrl+Shift+…" until a real key follows.
        preview.Text = Format(keyData & Keys.Modifiers) + "…";
        return true;
      }

      // Any non-modifier key lands here, including Esc pressed with a modifier, such as Ctrl+Esc.
      captured = keyData; // includes Keys.Control / Shift / Alt flags
      preview.Text = KeyChords.FormatChord(keyData);
      // Setting DialogResult on a modal form closes it, ending ShowDialog in Capture.
      DialogResult = DialogResult.OK;
      return true;
    }

    /// <summary>
    /// Always builds the prefix in Ctrl, Shift, Alt order, each followed by a plus sign.
    /// </summary>
    private static string Format(Keys modifiers)
    {
      return ((modifiers & Keys.Control) != 0 ? "Ctrl+" : string.Empty)
           + ((modifiers & Keys.Shift) != 0 ? "Shift+" : string.Empty)
           + ((modifiers & Keys.Alt) != 0 ? "Alt+" : string.Empty);
    }

    /// <summary>
    /// Asks for a key chord. Returns Keys.None when cancelled.
    /// </summary>
    public static Keys Capture(IWin32Window owner, string title)
    {
      using (var form = new KeyCaptureForm(title))
      {
        return form.ShowDialog(owner) == DialogResult.OK ? form.PressedKeys : Keys.None;
      }
    }
  }
}
