using System;
using System.Linq;
using System.Windows.Forms;

namespace App.Core
{
    // Key chords as text: "Ctrl+Shift+Alt+Key", modifiers first, read back the same way.
    internal static class KeyChords
    {
        /// <summary>
        /// This order is the order written by FormatChord; the names are the only modifier words
        /// TryParseChord accepts.
        /// </summary>
        private static readonly (Keys Key, string Name)[] Modifiers = { (Keys.Control, "Ctrl"), (Keys.Shift, "Shift"), (Keys.Alt, "Alt") };

        public static bool IsModifierKey(Keys key)
        {
            Keys code = key & Keys.KeyCode;
            // Menu is the Alt key.
            return code == Keys.ControlKey || code == Keys.ShiftKey || code == Keys.Menu
                || code == Keys.LControlKey || code == Keys.RControlKey || code == Keys.LShiftKey || code == Keys.RShiftKey
                || code == Keys.LMenu || code == Keys.RMenu;
        }

        // The key code, without the modifiers.
        public static Keys MaskModifiers(Keys chord) => chord & Keys.KeyCode;

        /// <summary>
        /// A bare modifier chord has no main key, so it formats as modifier names only, e.g.
        /// "Ctrl".
        /// </summary>
        public static bool HasMainKey(Keys chord) => MaskModifiers(chord) != Keys.None && !IsModifierKey(chord);

        public static string FormatChord(Keys chord)
        {
            // E.g. Control|Shift|F5 gives "Ctrl+Shift+F5".
            var parts = Modifiers.Where(m => (chord & m.Key) != 0).Select(m => m.Name).ToList();
            if (HasMainKey(chord))
            {
                parts.Add(MaskModifiers(chord).ToString());
            }
            return string.Join("+", parts);
        }

        public static bool TryParseChord(string text, out Keys chord)
        {
            chord = Keys.None;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            foreach (string part in text.Split('+').Select(p => p.Trim()))
            {
                var modifier = Modifiers.FirstOrDefault(m => string.Equals(m.Name, part, StringComparison.OrdinalIgnoreCase));
                if (modifier.Name != null)
                {
                    chord |= modifier.Key;
                }
                else if (!int.TryParse(part, out _) && Enum.TryParse(part, true, out Keys key) && (key & Keys.Modifiers) == 0 && MaskModifiers(chord) == Keys.None)
                {
                    chord |= key;
                }
                else
                {
                    chord = Keys.None;
                    return false;
                }
            }
            // Modifiers alone succeed without a main key; HasMainKey tells the two apart.
            return true;
        }
    }
}
