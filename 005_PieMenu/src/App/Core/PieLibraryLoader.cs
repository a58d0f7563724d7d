using System.IO;
using System.Text;
using PieMenu.Model;

namespace App.Core
{
    // The built-in pies, shipped in the assembly as default-pies.json.
    internal static class PieLibraryLoader
    {
        /// <summary>
        /// This must equal the embedded file's manifest name exactly, or GetManifestResourceStream
        /// returns null.
        /// </summary>
        public const string ResourceName = "PieMenu.default-pies.json";

        // A fresh copy of the built-in library; an empty one when the resource cannot be read.
        public static PieLibrary LoadDefaultLibrary()
        {
            string json;
            using (Stream stream = typeof(PieLibraryLoader).Assembly.GetManifestResourceStream(ResourceName))
            {
                if (stream == null)
                {
                    App.Dialogs.Logger.LogMessage("The built-in pies are missing: " + ResourceName);
                    // Both failures log and return an empty library, so callers always get a
                    // usable, non-null library.
                    return new PieLibrary();
                }

                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    // The text is read inside both usings, and parsing starts only after the
                    // stream is released.
                    json = reader.ReadToEnd();
                }
            }

            PieLibrary library;
            string error;
            if (!PieMenuStore.TryDeserialize(json, out library, out error))
            {
                App.Dialogs.Logger.LogMessage("The built-in pies are invalid: " + error);
                return new PieLibrary();
            }

            return library;
        }
    }
}
