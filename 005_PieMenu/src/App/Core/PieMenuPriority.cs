using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Overlay;
using PieMenu.Model;

namespace App.Core
{
    // The start of the pie menus: the library store, the menu item of the editor, and the
    // trigger chords on every canvas.
    public sealed class PieMenuPriority : GH_AssemblyPriority
    {
        /// <summary>
        /// The timer interval is in milliseconds, so 20 gives about 50 hover refreshes a second.
        /// </summary>
        private const int HoverInterval = 20;

        private static readonly List<GH_Canvas> Canvases = new List<GH_Canvas>();
        private static PieMenuSession session;
        private static Timer hoverTimer;
        private static PieLibrary openedLibrary;
        private static string openedJson;

        public override GH_LoadingInstruction PriorityLoad()
        {
            try
            {
                // A failing store is only logged, and the canvas hooks and menu item are still
                // installed.
                var store = new PieMenuStore(PieMenuStore.GetDefaultDirectory(), LibrarySettings.Replace);
                LibrarySettings.Start(store);
                store.StartWatching();
            }
            catch (Exception exception)
            {
                App.Dialogs.Logger.LogException(exception);
            }

            // CanvasCreated fires only for later canvases, so an existing one is hooked directly.
            // HookCanvas ignores repeats, so handlers are never added twice.
            Instances.CanvasCreated += HookCanvas;
            if (Instances.ActiveCanvas != null)
            {
                HookCanvas(Instances.ActiveCanvas);
            }

            App.Dialogs.MenuBuilder.RunWhenReady(editor => App.Dialogs.MenuBuilder.InsertMenuItem(
                editor,
                App.Dialogs.MenuBuilder.MenuPosition.SlotForty,
                new ToolStripMenuItem("Pie menus", App.Dialogs.Palette.LoadBitmap(App.Dialogs.Precision.Maximum, 16), (sender, args) => OpenEditor())),
                0);
            return GH_LoadingInstruction.Proceed;
        }

        private static void OpenEditor()
        {
            try
            {
                PieEditorForm.ShowEditor(Instances.DocumentEditor);
            }
            catch (Exception exception)
            {
                App.Dialogs.Logger.LogException(exception);
            }
        }

        private static void HookCanvas(GH_Canvas canvas)
        {
            if (canvas == null || Canvases.Contains(canvas))
            {
                return;
            }

            Canvases.Add(canvas);
            canvas.KeyDown += OnKeyDown;
            // KeyUp may never arrive once focus leaves, so HeldKeys is cleared on LostFocus.
            canvas.KeyUp += (sender, args) => ScreenUtil.HeldKeys.Remove((int)args.KeyCode);
            canvas.LostFocus += (sender, args) => ScreenUtil.HeldKeys.Clear();
        }

        // Opens the pie whose trigger was pressed; while a pie is open, its keys go to it.
        private static void OnKeyDown(object sender, KeyEventArgs args)
        {
            ScreenUtil.HeldKeys.Add((int)args.KeyCode);
            // An open pie takes the keys before trigger matching, so a trigger chord cannot open a
            // second pie.
            if (session != null && session.IsOpen())
            {
                RouteKey(args);
                return;
            }

            var canvas = sender as GH_Canvas;
            // KeyData includes modifiers, so the match is on the full chord. Keys already handled
            // elsewhere and non-document canvases are left alone.
            if (args.Handled || canvas == null || !canvas.IsDocument || !KeyChords.HasMainKey(args.KeyData))
            {
                return;
            }

            PieLibrary library = LibrarySettings.Library;
            // The library-wide switch disables every pie. For a shared chord the first enabled pie
            // in list order opens, as BuildWarnings reports.
            PieDefinition pie = library.Enabled
                ? library.Pies.FirstOrDefault(candidate => candidate.Enabled && candidate.TriggerChord == args.KeyData)
                : null;
            if (pie == null)
            {
                return;
            }

            args.Handled = true;
            args.SuppressKeyPress = true;
            Open(canvas, pie, library, args.KeyData);
        }

        private static void Open(GH_Canvas canvas, PieDefinition pie, PieLibrary library, Keys keyData)
        {
            openedLibrary = library;
            // This snapshot lets OnClosed tell whether the overlay changed anything.
            openedJson = PieMenuStore.Serialize(library);
            try
            {
                // Only the key code is passed; the modifier bits are masked off.
                session = new PieMenuSession(canvas, pie, Canvases.IndexOf(canvas), Cursor.Position, (int)(keyData & Keys.KeyCode), alwaysDrop: false, OnClosed);
                session.UpdateFromCursor();
            }
            catch (Exception exception)
            {
                // The overlay needs Win32 calls that these machines may not have.
                App.Dialogs.Logger.LogException(exception);
                // If UpdateFromCursor threw, the session was built and may be open, so it is
                // closed. Errors from that close are ignored.
                PieMenuSession failed = session;
                session = null;
                if (failed != null && failed.IsOpen())
                {
                    try { failed.Close(); } catch (Exception) { }
                }

                return;
            }

            hoverTimer = new Timer { Interval = HoverInterval };
            hoverTimer.Tick += (sender, args) =>
            {
                if (session != null && session.IsOpen())
                {
                    session.RefreshHover();
                }
            };
            hoverTimer.Start();
        }

        private static void RouteKey(KeyEventArgs args)
        {
            Keys key = args.KeyCode;
            if (key >= Keys.D1 && key <= Keys.D9)
            {
                // The digit's offset from D0 becomes the direction. Example: D3 - D0 = 3.
                session.SelectDirection((PieDirection)(key - Keys.D0));
            }
            else if (key >= Keys.NumPad1 && key <= Keys.NumPad9)
            {
                session.SelectDirection((PieDirection)(key - Keys.NumPad0));
            }
            else if (key == Keys.Enter)
            {
                session.ActivateHovered();
            }
            else if (key == Keys.Back)
            {
                session.GoBack();
            }
            else if (key == Keys.Escape)
            {
                session.Close();
            }
            else
            {
                // Other keys stay unhandled and reach the canvas.
                return;
            }

            args.Handled = true;
            args.SuppressKeyPress = true;
        }

        // Stops the hover timer and saves what the overlay changed; when the file was reloaded
        // meanwhile, the edited pie replaces its namesake in the reloaded library.
        private static void OnClosed(PieMenuSession closed)
        {
            hoverTimer?.Stop();
            hoverTimer?.Dispose();
            hoverTimer = null;
            // This clears the field only for the session that closed, so a newer session is kept.
            if (session == closed)
            {
                session = null;
            }

            PieLibrary edited = openedLibrary;
            openedLibrary = null;
            // An unchanged serialized form means nothing is saved.
            if (edited == null || PieMenuStore.Serialize(edited) == openedJson)
            {
                return;
            }

            try
            {
                PieLibrary live = LibrarySettings.Library;
                // The live library differs when the file was reloaded while the pie was open. The
                // pie is matched by name, ignoring case, and when no name matches the overlay edit
                // is lost, though the live library is still saved.
                if (live != edited)
                {
                    PieDefinition pie = closed.GetDefinition();
                    int index = live.Pies.FindIndex(candidate => string.Equals(candidate.Name, pie.Name, StringComparison.OrdinalIgnoreCase));
                    if (index >= 0)
                    {
                        live.Pies[index] = pie;
                    }
                }

                LibrarySettings.Save(live);
            }
            catch (Exception exception)
            {
                App.Dialogs.Logger.LogException(exception);
            }
        }
    }
}
