/*
 * Stores the plugin's settings as strings in Grasshopper's settings under a shared prefix, with a
 * getter and setter overload pair per setting. Get reads the stored text and parses it as an enum,
 * as an ARGB integer for Color, or through Convert.ChangeType. It falls back to the given default
 * when the key is absent or parsing throws. Set formats the value invariantly, writes and persists
 * it, raises a version counter and runs every registered handler. Readers can therefore poll
 * SettingsVersion or subscribe with AddChangeHandler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper;
using QuickParam;

namespace App.Geometry.Params
{
    /// <summary>
    /// QuickParams indstillinger, gemt i Grasshoppers indstillinger. Hver ændring tæller versionen op (så felterne
    /// bygges igen) og kalder de tilmeldte handlinger.
    /// </summary>
    internal static class DataEditorSettings
    {
        /// <summary>
        /// Keys become e.g. "QuickParam.ShowHints", and kind flags become
        /// "QuickParam.Kind.&lt;name&gt;".
        /// </summary>
        private const string Prefix = "QuickParam.";

        /// <summary>
        /// These are returned when a colour key is missing or unparsable.
        /// </summary>
        public static readonly Color DefaultAccent = Color.FromArgb(217, 119, 87);
        public static readonly Color DefaultHighlight = Color.FromArgb(250, 249, 245);
        public static readonly Color DefaultBackground = Color.FromArgb(61, 61, 58);

        /// <summary>
        /// A handler added twice runs twice per change; Remove drops only its first occurrence.
        /// </summary>
        private static readonly List<Action> changeHandlers = new List<Action>();
        /// <summary>
        /// Counts Set calls in this process only; it starts at 0 and is not persisted.
        /// </summary>
        private static int version;

        public static int SettingsVersion() => version;

        public static void AddChangeHandler(Action handler) => changeHandlers.Add(handler);

        public static void RemoveChangeHandler(Action handler) => changeHandlers.Remove(handler);

        private static T Get<T>(string name, T fallback)
        {
            // The null cast selects the string overload, so a missing key reads as null and yields
            // the fallback.
            string text = Instances.Settings.GetValue(Prefix + name, (string)null);
            if (text == null)
            {
                return fallback;
            }
            try
            {
                // Set writes enums through Convert.ToString, which gives the name that Enum.Parse
                // reads back.
                if (typeof(T).IsEnum) return (T)Enum.Parse(typeof(T), text);
                // Colours are stored as signed ARGB integers; e.g. DefaultAccent (255,217,119,87)
                // is 0xFFD97757, stored as -2525353.
                if (typeof(T) == typeof(Color)) return (T)(object)Color.FromArgb(int.Parse(text, CultureInfo.InvariantCulture));
                // The invariant culture makes doubles use '.' whatever the user's locale; bools
                // round-trip as "True"/"False".
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // Unparsable stored text is ignored rather than overwritten, so it stays in the
                // settings until the next Set.
                return fallback;
            }
        }

        private static void Set<T>(string name, T value)
        {
            // Color is tested first so it is written as the ARGB integer that Get's Color branch
            // expects; Color.ToString would not parse back.
            string text = value is Color colour ? colour.ToArgb().ToString(CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            Instances.Settings.SetValue(Prefix + name, text);
            // Every Set persists at once, so a batch of changes writes once per call.
            Instances.Settings.WritePersistentSettings();
            // The version is raised before the handlers run, so a handler that reads
            // SettingsVersion sees the new value.
            version++;
            // Iterating a snapshot lets a handler add or remove handlers without breaking
            // enumeration; an exception from a handler leaves Set and skips the remaining
            // handlers.
            foreach (Action handler in changeHandlers.ToList()) handler();
        }

        /// <summary>
        /// nameof makes each storage key equal the method name, so renaming a method silently
        /// orphans its stored value.
        /// </summary>
        public static bool ShowHints() => Get(nameof(ShowHints), true);
        public static void ShowHints(bool value) => Set(nameof(ShowHints), value);
        public static bool SnapToGrid() => Get(nameof(SnapToGrid), true);
        public static void SnapToGrid(bool value) => Set(nameof(SnapToGrid), value);
        public static bool ShowLabels() => Get(nameof(ShowLabels), true);
        public static void ShowLabels(bool value) => Set(nameof(ShowLabels), value);
        public static bool ShowUnits() => Get(nameof(ShowUnits), true);
        public static void ShowUnits(bool value) => Set(nameof(ShowUnits), value);
        public static bool UseLegacyLayout() => Get(nameof(UseLegacyLayout), false);
        public static void UseLegacyLayout(bool value) => Set(nameof(UseLegacyLayout), value);
        public static bool ShowFooter() => Get(nameof(ShowFooter), true);
        public static void ShowFooter(bool value) => Set(nameof(ShowFooter), value);
        public static bool AutoSize() => Get(nameof(AutoSize), true);
        public static void AutoSize(bool value) => Set(nameof(AutoSize), value);
        public static bool ShowHeader() => Get(nameof(ShowHeader), true);
        public static void ShowHeader(bool value) => Set(nameof(ShowHeader), value);
        public static bool ShowGrid() => Get(nameof(ShowGrid), true);
        public static void ShowGrid(bool value) => Set(nameof(ShowGrid), value);
        public static bool ShowNumbers() => Get(nameof(ShowNumbers), true);
        public static void ShowNumbers(bool value) => Set(nameof(ShowNumbers), value);
        public static bool AutoFit() => Get(nameof(AutoFit), false);
        public static void AutoFit(bool value) => Set(nameof(AutoFit), value);
        public static bool ShowTooltips() => Get(nameof(ShowTooltips), true);
        public static void ShowTooltips(bool value) => Set(nameof(ShowTooltips), value);
        public static bool ShowPreviewBox() => Get(nameof(ShowPreviewBox), false);
        public static void ShowPreviewBox(bool value) => Set(nameof(ShowPreviewBox), value);
        public static bool Skin() => Get(nameof(Skin), false);
        public static void Skin(bool value) => Set(nameof(Skin), value);

        /// <summary>
        /// Numeric values are returned as stored, with no range checks.
        /// </summary>
        public static double ScaleFactor() => Get(nameof(ScaleFactor), 1.0);
        public static void ScaleFactor(double value) => Set(nameof(ScaleFactor), value);
        public static int Spacing() => Get(nameof(Spacing), 150);
        public static void Spacing(int value) => Set(nameof(Spacing), value);
        public static int Rows() => Get(nameof(Rows), 4);
        public static void Rows(int value) => Set(nameof(Rows), value);
        public static int Columns() => Get(nameof(Columns), 4);
        public static void Columns(int value) => Set(nameof(Columns), value);
        public static int FontSize() => Get(nameof(FontSize), 8);
        public static void FontSize(int value) => Set(nameof(FontSize), value);
        public static double Opacity() => Get(nameof(Opacity), 0.8);
        public static void Opacity(double value) => Set(nameof(Opacity), value);
        public static int LineWidth() => Get(nameof(LineWidth), 1);
        public static void LineWidth(int value) => Set(nameof(LineWidth), value);

        public static Color AccentColor() => Get(nameof(AccentColor), DefaultAccent);
        public static void AccentColor(Color value) => Set(nameof(AccentColor), value);
        public static Color HighlightColor() => Get(nameof(HighlightColor), DefaultHighlight);
        public static void HighlightColor(Color value) => Set(nameof(HighlightColor), value);
        public static Color BackgroundColor() => Get(nameof(BackgroundColor), DefaultBackground);
        public static void BackgroundColor(Color value) => Set(nameof(BackgroundColor), value);

        /// <summary>
        /// The fallback is the enum's zero value.
        /// </summary>
        public static ControlAlignment AlignmentSetting() => Get(nameof(AlignmentSetting), default(ControlAlignment));
        public static void AlignmentSetting(ControlAlignment value) => Set(nameof(AlignmentSetting), value);
        public static DomainMode DomainModeSetting() => Get(nameof(DomainModeSetting), default(DomainMode));
        public static void DomainModeSetting(DomainMode value) => Set(nameof(DomainModeSetting), value);
        public static VectorMode VectorModeSetting() => Get(nameof(VectorModeSetting), default(VectorMode));
        public static void VectorModeSetting(VectorMode value) => Set(nameof(VectorModeSetting), value);
        public static VectorMode SecondaryVectorMode() => Get(nameof(SecondaryVectorMode), default(VectorMode));
        public static void SecondaryVectorMode(VectorMode value) => Set(nameof(SecondaryVectorMode), value);
        public static ComplexMode ComplexModeSetting() => Get(nameof(ComplexModeSetting), default(ComplexMode));
        public static void ComplexModeSetting(ComplexMode value) => Set(nameof(ComplexModeSetting), value);
        public static Domain2Mode SecondaryDomainMode() => Get(nameof(SecondaryDomainMode), default(Domain2Mode));
        public static void SecondaryDomainMode(Domain2Mode value) => Set(nameof(SecondaryDomainMode), value);
        public static LineMode LineModeSetting() => Get(nameof(LineModeSetting), default(LineMode));
        public static void LineModeSetting(LineMode value) => Set(nameof(LineModeSetting), value);
        public static PlaneMode PlaneModeSetting() => Get(nameof(PlaneModeSetting), default(PlaneMode));
        public static void PlaneModeSetting(PlaneMode value) => Set(nameof(PlaneModeSetting), value);
        public static CircleMode CircleModeSetting() => Get(nameof(CircleModeSetting), default(CircleMode));
        public static void CircleModeSetting(CircleMode value) => Set(nameof(CircleModeSetting), value);
        public static ArcMode ArcModeSetting() => Get(nameof(ArcModeSetting), default(ArcMode));
        public static void ArcModeSetting(ArcMode value) => Set(nameof(ArcModeSetting), value);
        public static RectangleMode RectangleModeSetting() => Get(nameof(RectangleModeSetting), default(RectangleMode));
        public static void RectangleModeSetting(RectangleMode value) => Set(nameof(RectangleModeSetting), value);
        public static BoxMode BoxModeSetting() => Get(nameof(BoxModeSetting), default(BoxMode));
        public static void BoxModeSetting(BoxMode value) => Set(nameof(BoxModeSetting), value);
        public static TextMode TextModeSetting() => Get(nameof(TextModeSetting), default(TextMode));
        public static void TextModeSetting(TextMode value) => Set(nameof(TextModeSetting), value);

        /// <summary>
        /// The key embeds the enum member's name, so renaming a ControlKind member resets its flag
        /// to true.
        /// </summary>
        public static bool IsKindEnabled(ControlKind kind) => Get("Kind." + kind, true);
        public static void SetKindEnabled(ControlKind kind, bool value) => Set("Kind." + kind, value);

        /// <summary>On, with every kind of field on.</summary>
        public static bool IsFullyEnabled() => ShowHints() && Enum.GetValues(typeof(ControlKind)).Cast<ControlKind>().All(IsKindEnabled);

        /// <summary>
        /// Each kind and then hints are set one at a time, so handlers run and settings persist
        /// once per kind plus once more; SetAllEnabled(true) makes IsFullyEnabled true.
        /// </summary>
        public static void SetAllEnabled(bool value)
        {
            foreach (ControlKind kind in Enum.GetValues(typeof(ControlKind))) SetKindEnabled(kind, value);
            ShowHints(value);
        }
    }
}
