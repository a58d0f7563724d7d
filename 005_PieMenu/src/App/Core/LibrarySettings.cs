using System.IO;
using PieMenu.Model;

namespace App.Core
{
    // The live pie library and the one store that reads, saves and watches it.
    internal static class LibrarySettings
    {
        private static PieMenuStore store;
        private static PieLibrary library;

        // The store behind the settings; the default folder's when none was started.
        public static PieMenuStore Store
        {
            // Replace is handed to the store so a library it re-reads becomes the live one.
            get { return store ?? (store = new PieMenuStore(PieMenuStore.GetDefaultDirectory(), Replace)); }
        }

        // The library in use: the one the overlay opens and edits in place.
        public static PieLibrary Library
        {
            // The first read loads from the store; later reads return the same instance.
            get { return library ?? (library = Store.Load()); }
        }

        // Puts a store behind the settings and loads its library.
        public static void Start(PieMenuStore started)
        {
            store = started;
            // Replaces any library loaded from an earlier store.
            library = started.Load();
        }

        // Takes a library read from the file (after a change outside) as the live one.
        public static void Replace(PieLibrary changed)
        {
            library = changed;
        }

        // An independent copy of the live library, for the editor.
        public static PieLibrary Load()
        {
            // A clone, so edits leave the live library alone until Save.
            return Library.Clone();
        }

        // Writes the library and makes it the live one.
        public static void Save(PieLibrary changed)
        {
            // Written first; if the store throws, the live library is not swapped.
            Store.Save(changed);
            library = changed;
        }

        // The folder that holds the library file.
        public static string GetLinkTarget()
        {
            string folder = Store.GetDirectory();
            // Created on demand so the returned folder exists.
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
