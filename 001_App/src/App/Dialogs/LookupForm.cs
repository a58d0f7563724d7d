/*
 * Builds a fixed-size license dialog whose status block, key entry row and action buttons follow
 * LicenseManager state. The constructor stacks a banner, the page and a bottom button strip in a
 * top-down root panel, wires the click handlers and calls RefreshStatus once. The activate, trial,
 * validate and release buttons each go through RunAsync, which disables those four, awaits the
 * LicenseManager call, shows any failure in the error label and finally calls RefreshStatus.
 * RefreshStatus reloads the state, picks the border colour, detail text and visible buttons, then
 * FitToContent resizes the window to the new layout.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Localization;
using static App.Dialogs.StyledButton;

namespace App.Dialogs;

/// <summary>
/// The license window: shows the current license status and lets the user enter, check or release a key.
/// Hidden from the taskbar and centered over its parent.
/// </summary>
internal sealed class LookupForm : Form {

	/// <summary>
	/// One scaled column width shared by the status panel and the labels' maximum widths; the
	/// banner and button strip use it plus 44 scaled, so every block lines up.
	/// </summary>
	private static readonly int ContentWidth = global::App.Dialogs.Layout.Scale(460);

	private readonly RoundedPanel statusPanel = new() { Width = ContentWidth, Margin = global::App.Dialogs.Layout.MakePadding(0, 0, 0, 18) };
	/// <summary>
	/// Width is the content width less 34 scaled and height 0, so these AutoSize labels wrap inside
	/// the rounded panel rather than growing sideways.
	/// </summary>
	private readonly Label statusTitle = new() { AutoSize = true, MaximumSize = new Size(ContentWidth - global::App.Dialogs.Layout.Scale(34), 0), Font = global::App.Dialogs.Layout.BodyFont(), // The status headline
		ForeColor = Palette.Foreground, BackColor = Palette.Background };

	private readonly Label statusDetail = new() { AutoSize = true, MaximumSize = new Size(ContentWidth - global::App.Dialogs.Layout.Scale(34), 0), ForeColor = Palette.TextMuted, BackColor = Palette.Background, Margin = global::App.Dialogs.Layout.MakePadding(0, 3, 0, 0) };

	private readonly Label errorLabel = new() { AutoSize = true, MaximumSize = new Size(ContentWidth, 0), ForeColor = Palette.PrimaryDark, Margin = global::App.Dialogs.Layout.MakePadding(0, 8, 0, 0) }; // Failure message, hidden until an action goes wrong

	/// <summary>
	/// The inner TextBox is reached through KeyInput; the 10-unit right margin spaces it from the
	/// activate button in the same row.
	/// </summary>
	private readonly TextBoxPanel keyBox = new(global::App.Dialogs.Layout.Scale(340)) { Margin = global::App.Dialogs.Layout.MakePadding(0, 0, 10, 0) };

	private TextBox KeyInput() => keyBox.Input;
	private readonly FlowLayoutPanel rootPanel = new() { FlowDirection = FlowDirection.TopDown, AutoSize = true, WrapContents = false, Margin = new(0), Padding = new(0) };
	private readonly StyledButton activateButton = new(StringTable.GetString87(), ButtonVariant.Primary);
	private readonly StyledButton trialButton = new(StringTable.GetString88(), ButtonVariant.Secondary);
	private readonly StyledButton validateButton = new(StringTable.GetString89(), ButtonVariant.Secondary);
	private readonly StyledButton releaseButton = new(StringTable.GetString90(), ButtonVariant.Secondary);
	private readonly StyledButton helpButton = new(StringTable.GetString91(), ButtonVariant.Ghost);
	private readonly StyledButton supportButton = new(StringTable.GetString92(), ButtonVariant.Ghost);
	/// <summary>
	/// With DialogResult Cancel and its role as the form's CancelButton, a click or Escape closes
	/// the dialog with no handler.
	/// </summary>
	private readonly StyledButton closeButton = new(StringTable.GetString93(), ButtonVariant.Secondary) { DialogResult = DialogResult.Cancel, Margin = new(0) };

	public LookupForm() {

		Text = StringTable.GetString94();
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = MinimizeBox = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		// WinForms does not rescale this form; sizes, paddings and widths are instead passed
		// through Layout.Scale.
		AutoScaleMode = AutoScaleMode.None;
		BackColor = Palette.Surface;
		ForeColor = Palette.Foreground;
		Font = global::App.Dialogs.Layout.SmallFont();
		CancelButton = closeButton;
		// Enter triggers activation with whatever key is typed.
		AcceptButton = activateButton;

		// A failure to build the icon is swallowed, leaving the default icon so the dialog still
		// opens.
		try { Icon = Icon.FromHandle(Palette.LoadBitmap(Precision.LowMedium, 32).GetHicon()); }
		catch (Exception) { }

		FlowLayoutPanel statusText = new() { FlowDirection = FlowDirection.TopDown, AutoSize = true, WrapContents = false, BackColor = Palette.Background, Margin = new(0) };

		statusText.Controls.Add(statusTitle);
		statusText.Controls.Add(statusDetail);
		statusPanel.Controls.Add(statusText);
		// The rounded panel's height tracks the inner text panel's preferred height plus its
		// vertical padding on every layout pass; RefreshStatus forces such a pass after changing
		// the text.
		statusPanel.Layout += (_, _) => statusPanel.Height = statusText.PreferredSize.Height + statusPanel.Padding.Vertical;
		// The text panel is placed by hand at the panel's top-left padding offset.
		statusText.Location = new(statusPanel.Padding.Left, statusPanel.Padding.Top);

		FlowLayoutPanel page = new() { FlowDirection = FlowDirection.TopDown, AutoSize = true, WrapContents = false, Padding = global::App.Dialogs.Layout.MakePadding(22, 18, 22, 16), BackColor = Palette.Surface };

		page.Controls.Add(statusPanel);
		page.Controls.Add(new Label { Text = StringTable.GetString95(), AutoSize = true, Font = global::App.Dialogs.Layout.CaptionFont(), ForeColor = Palette.TextMuted, Margin = global::App.Dialogs.Layout.MakePadding(0, 0, 0, 6) });
		// Typed or pasted letters become upper case, so ActivateAsync receives upper-case text.
		KeyInput().CharacterCasing = CharacterCasing.Upper;
		KeyInput().Font = global::App.Dialogs.Layout.SubtitleFont();
		page.Controls.Add(Row(keyBox, activateButton));
		errorLabel.Visible = false;
		page.Controls.Add(errorLabel);
		// RefreshStatus toggles these three buttons; hidden controls take no room in the flow row,
		// so FitToContent can shrink the window.
		page.Controls.Add(Row(global::App.Dialogs.Layout.MakePadding(0, 14, 0, 0), trialButton, validateButton, releaseButton));
		page.Controls.Add(new Label { Text = StringTable.GetString96() + MachineId.MachineName() + StringTable.GetString97(), AutoSize = true, MaximumSize = new Size(ContentWidth, 0), ForeColor = Palette.TextMuted, Margin = global::App.Dialogs.Layout.MakePadding(0, 16, 0, 0) });

		// The page area on top, the dialog buttons on their own strip below it
		int fullWidth = ContentWidth + global::App.Dialogs.Layout.Scale(44);
		// The strip's minimum width equals the page width: content width plus the page's 22 + 22
		// side padding, hence 44 scaled.
		TableLayoutPanel buttonStrip = new() { ColumnCount = 2, RowCount = 1, AutoSize = true, MinimumSize = new Size(fullWidth, 0), BackColor = Palette.Background, Padding = global::App.Dialogs.Layout.MakePadding(16, 10, 22, 10) };

		// The first column takes all spare width, pushing the close button in the auto-sized
		// second column to the right edge.
		buttonStrip.ColumnStyles.Add(new(SizeType.Percent, 100));
		buttonStrip.ColumnStyles.Add(new(SizeType.AutoSize));
		buttonStrip.Controls.Add(Row(helpButton, supportButton), 0, 0);
		buttonStrip.Controls.Add(closeButton, 1, 0);
		helpButton.BackColor = supportButton.BackColor = Palette.Background;
		// The pen is disposed at the end of each paint.
		buttonStrip.Paint += (_, e) => { using Pen pen = new(Palette.Border); e.Graphics.DrawLine(pen, 0, 0, buttonStrip.Width, 0); }; // The line between the page area and the strip below it
		// Dock None keeps the fixed full width inside the flow panel.
		ListItemRow banner = new(Precision.LowMedium, StringTable.GetString98()) { Width = fullWidth, Margin = new(0), Dock = DockStyle.None };

		rootPanel.Controls.Add(banner);
		rootPanel.Controls.Add(page);
		rootPanel.Controls.Add(buttonStrip);
		buttonStrip.Margin = new(0);
		page.Margin = new(0);
		Controls.Add(rootPanel);

		activateButton.Click += OnActivateClick;
		trialButton.Click += OnTrialClick;
		validateButton.Click += OnValidateClick;
		releaseButton.Click += OnReleaseClick;
		// Help and support open LicenseManager addresses through OpenUrl.
		helpButton.Click += (_, _) => OpenUrl(LicenseManager.ActivationUrl);
		supportButton.Click += (_, _) => OpenUrl(LicenseManager.ValidationUrl);

		RefreshStatus();
	}

	/// <summary>
	/// Same as the overload below with a zero margin.
	/// </summary>
	private static FlowLayoutPanel Row(params Control[] controls) => Row(new(0), controls);

	/// <summary>A horizontally stacked group of controls.</summary>
	private static FlowLayoutPanel Row(Padding margin, params Control[] controls) {
		FlowLayoutPanel row = new() { FlowDirection = FlowDirection.LeftToRight, AutoSize = true, WrapContents = false, Margin = margin, BackColor = Color.Transparent };

		row.Controls.AddRange(controls);
		return row;
	}

	/// <summary>Refreshes the status block to match the current license state. Must be called on the UI thread.</summary>
	private void RefreshStatus() {

		// The cache is reset first so the status read here follows the action RunAsync just
		// awaited.
		LicenseManager.ResetCache();
		LicenseState state = LicenseManager.CurrentStatus;

		statusTitle.Text = state.Message;
		bool hasKey = !string.IsNullOrEmpty(state.StoredKey);
		// Secondary gets Success, PrimaryAlt gets Info and every other status falls back to
		// Primary.
		statusPanel.BorderColor = state.Status == Channel.Secondary ? Palette.Success : state.Status == Channel.PrimaryAlt ? Palette.Info : Palette.Primary;
		// The same two statuses get their own detail strings; otherwise the presence of a stored
		// key picks between the remaining two, e.g. status Primary with no stored key gives
		// GetString99.
		statusDetail.Text = state.Status == Channel.Secondary ? StringTable.GetString102() : state.Status == Channel.PrimaryAlt ? StringTable.GetString101() : hasKey ? StringTable.GetString100() : StringTable.GetString99();

		// With no stored key the box keeps whatever it already holds.
		if (!KeyInput().Focused && hasKey) KeyInput().Text = state.StoredKey; // Never clobber text the user is busy typing

		// Trial shows only with no stored key and status Primary or Quaternary, e.g. Quaternary
		// with a key hides it; release also needs a non-null License.
		trialButton.Visible = (!hasKey) && (state.Status == Channel.Primary || state.Status == Channel.Quaternary);
		validateButton.Visible = hasKey;
		releaseButton.Visible = hasKey && state.License != null;

		statusPanel.PerformLayout(); // The status block's height is set by a layout event, so force it again now that the text may have changed
		FitToContent();
	}

	/// <summary>Re-fits the window around whichever buttons and status text it currently has.</summary>
	private void FitToContent() {
		rootPanel.PerformLayout();
		// Size.Empty asks for the unconstrained preferred size, and setting ClientSize lets the
		// border be added around it.
		ClientSize = rootPanel.GetPreferredSize(Size.Empty);
	}

	/// <summary>Runs <paramref name="action"/>, and shows any error in place. Must be called on the UI thread.</summary>
	private async Task RunAsync(Func<Task<LeaseResponse>> action) {
		// Close, help and support stay enabled while the action runs.
		Button[] buttons = [activateButton, trialButton, validateButton, releaseButton];
		foreach (var button in buttons) button.Enabled = false;
		UseWaitCursor = true;
		// Any earlier error is hidden before the new call.
		errorLabel.Text = StringTable.GetString5();
		errorLabel.Visible = false;
		try {
			LeaseResponse response = await action();

			if (!response.Ok) {
				// A null message falls back to a fixed string; when Machines has entries, each
				// contributes its name and formatted last-seen date, joined onto the message.
				string message = response.Message ?? StringTable.GetString159();
				if (response.Machines is { Length: > 0 }) message += StringTable.GetString160() + string.Join(StringTable.GetString131(), response.Machines.Select(machine => machine.Name + StringTable.GetString158() + LicenseManager.FormatDate(machine.LastSeen) + StringTable.GetString132()));
				errorLabel.Text = message;
				errorLabel.Visible = true;
				// The newly visible label adds height, so the window is re-fitted.
				FitToContent();
			}
		}
		catch (Exception ex) { errorLabel.Text = ex.Message; errorLabel.Visible = true; }
		finally {
			foreach (var button in buttons) button.Enabled = true;
			UseWaitCursor = false;
			// Runs after success, failure or exception, so buttons are always re-enabled and
			// visibility is recomputed from the new state.
			RefreshStatus();
		}
	}

	/// <summary>Opens the given page in the default browser.</summary>
	private static void OpenUrl(string url) {
		// Shell execution opens the address with the system's default handler; a failure shows a
		// message box instead of escaping the click handler.
		try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
		catch (Exception ex) { MessageBox.Show(ex.Message, StringTable.GetString7()); }
	}

	/// <summary>
	/// The key text is read when the click happens; errors from the call are caught inside
	/// RunAsync.
	/// </summary>
	private async void OnActivateClick(object sender, EventArgs e) => await RunAsync(() => LicenseManager.ActivateAsync(KeyInput().Text));

	/// <summary>
	/// The trial button runs RefreshAsync.
	/// </summary>
	private async void OnTrialClick(object sender, EventArgs e) => await RunAsync(LicenseManager.RefreshAsync);

	private async void OnValidateClick(object sender, EventArgs e) => await RunAsync(LicenseManager.ValidateAsync);

	/// <summary>Asks first, then releases the license.</summary>
	private async void OnReleaseClick(object sender, EventArgs e) {
		// Cancel or closing the confirmation box returns without calling LicenseManager.
		if (MessageBox.Show(this, StringTable.GetString157(), Text, buttons: MessageBoxButtons.OKCancel, icon: MessageBoxIcon.Question) != DialogResult.OK) return;
		await RunAsync(LicenseManager.ReleaseAsync);
	}
}
