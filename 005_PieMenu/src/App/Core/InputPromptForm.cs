/*
 * Shows a fixed-size modal card with a wrapped message, one text box prefilled with initial, and
 * OK/Cancel buttons. Prompt returns the trimmed text on OK and null on cancel or close. The card
 * is an autosizing top-down flow panel, and the window is sized from its preferred size, so the
 * form fits the message.
 */
using System.Drawing;
using System.Windows.Forms;

namespace App.Core
{
  /// <summary>
  /// A focused single-line input card.
  /// </summary>
  internal sealed class InputPromptForm : Form
  {
    private readonly App.Dialogs.TextBoxPanel field = new App.Dialogs.TextBoxPanel(App.Dialogs.Layout.Scale(330));

    /// <summary>
    /// Private, so instances come only through Prompt.
    /// </summary>
    private InputPromptForm(string title, string text, string initial)
    {
      Text = title;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = MinimizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      AutoScaleMode = AutoScaleMode.None;
      BackColor = App.Dialogs.Palette.Surface;
      ForeColor = App.Dialogs.Palette.Foreground;
      Font = App.Dialogs.Layout.BodyFont();

      var ok = new App.Dialogs.StyledButton("OK", App.Dialogs.StyledButton.ButtonVariant.Primary) { DialogResult = DialogResult.OK };
      var cancel = new App.Dialogs.StyledButton("Cancel", App.Dialogs.StyledButton.ButtonVariant.Secondary) { DialogResult = DialogResult.Cancel, Margin = new Padding(0) };
      AcceptButton = ok;
      CancelButton = cancel;

      field.Input.Text = initial;

      var card = new FlowLayoutPanel
      {
        FlowDirection = FlowDirection.TopDown,
        AutoSize = true,
        WrapContents = false,
        Padding = App.Dialogs.Layout.MakePadding(18, 16, 18, 12)
      };
      // A maximum width of 330 with height 0 wraps long messages to the field's width and lets the
      // label grow downward.
      card.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(App.Dialogs.Layout.Scale(330), 0), ForeColor = App.Dialogs.Palette.TextDark, Margin = App.Dialogs.Layout.MakePadding(0, 0, 0, 8) });
      card.Controls.Add(field);

      var buttons = new FlowLayoutPanel
      {
        FlowDirection = FlowDirection.RightToLeft,
        AutoSize = true,
        WrapContents = false,
        Width = App.Dialogs.Layout.Scale(330),
        Margin = App.Dialogs.Layout.MakePadding(0, 14, 0, 0)
      };
      buttons.Controls.Add(cancel);
      buttons.Controls.Add(ok);
      card.Controls.Add(buttons);

      Controls.Add(card);
      // Must run after every control is added, because PreferredSize reflects the card's contents
      // at this point.
      ClientSize = new Size(card.PreferredSize.Width, card.PreferredSize.Height);

      // Selecting all the text on Shown means typing replaces the initial value rather than
      // appending to it.
      Shown += (s, e) =>
      {
        field.Input.Focus();
        field.Input.SelectAll();
      };
    }

    public static string Prompt(IWin32Window owner, string title, string text, string initial)
    {
      using (var form = new InputPromptForm(title, text, initial))
      {
        // The text is read before the using block disposes the form. OK on a blank field returns
        // an empty string, which is distinct from the null for cancel.
        return form.ShowDialog(owner) == DialogResult.OK ? form.field.Input.Text.Trim() : null;
      }
    }
  }
}
