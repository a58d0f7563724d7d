/*
 * Makes the X key on the canvas delete the selection when DataEditorSettings.ShowTooltips() is
 * true, and Ctrl+X delete it while rewiring each surviving recipient to the sources that fed the
 * deleted objects. Install finds the menu item matched by the string-table key and keeps its
 * shortcut, then hooks the canvas window with a NativeWindow subclass. While the setting is on,
 * that shortcut is cleared so the menu does not take the key first. RefreshShortcut has to be
 * called again after the setting changes. The key hook passes a key on only when HandleKey
 * declines it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using App.Geometry.Params;
using App.Strings;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace CanvasControls
{
    internal static class WireSafeDelete
    {
        /// <summary>
        /// Win32 message ids for a key press and for the character message that follows it.
        /// </summary>
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_CHAR    = 0x0102;

        private static ToolStripMenuItem? cutMenuItem;
        private static Keys cutShortcut;
        private static CanvasKeyHook? keyHook;

        public static void Install(GH_DocumentEditor editor, GH_Canvas canvas)
        {
            // Searches the whole menu tree, submenus included; if nothing matches, the saved
            // shortcut and RefreshShortcut have no effect.
            cutMenuItem = editor.MainMenuStrip?.Items.Find(StringTable.GetString314(), true).OfType<ToolStripMenuItem>().FirstOrDefault();
            if (cutMenuItem != null) cutShortcut = cutMenuItem.ShortcutKeys;
            // The hook is created only once, so a later Install keeps watching the first canvas.
            keyHook ??= new CanvasKeyHook(canvas);
            RefreshShortcut();
        }

        public static void RefreshShortcut()
        {
            // Clears the menu shortcut while the setting is on and restores the saved one when it
            // is off.
            if (cutMenuItem != null) cutMenuItem.ShortcutKeys = DataEditorSettings.ShowTooltips() ? Keys.None : cutShortcut;
        }

        private static bool HandleKey(GH_Canvas canvas, Keys keyData)
        {
            Keys keyCode = keyData & Keys.KeyCode;
            Keys modifiers = keyData & Keys.Modifiers;
            // Only a plain X or Ctrl+X is taken; other modifier mixes such as Shift+X go through
            // to normal handling.
            if (!DataEditorSettings.ShowTooltips() || keyCode != Keys.X || (modifiers != Keys.None && modifiers != Keys.Control)) return false;
            if (!canvas.IsDocument || !canvas.ModifiersEnabled || canvas.HasControlWithFocus || canvas.ActiveInteraction != null) return false;
            ContainerControl containerControl = canvas.FindForm();
            // Walks down to the innermost focused control so typing an X into a text box or combo
            // box is left alone.
            if (containerControl != null && IsTextInputFocused(containerControl)) return false;
            GH_Document document = canvas.Document;
            // With no document or an empty selection, the key is not consumed.
            if (document == null || document.SelectedCount == 0) return false;
            try
            {
                DeleteSelection(document, modifiers == Keys.Control);
            }
            catch (Exception ex)
            {
                // A failure while deleting is logged and the key still counts as handled, so the
                // canvas is refreshed and the keystroke is not passed on.
                App.Dialogs.Logger.LogException(ex);
            }
            GH_Tooltip.Clear();
            canvas.Refresh();
            return true;
        }

        private static bool IsTextInputFocused(ContainerControl container)
        {
            Control control = container;
            // Each nested container's ActiveControl is followed until the focused leaf control is
            // reached.
            while (control is ContainerControl { ActiveControl: not null } containerControl)
                control = containerControl.ActiveControl;
            return control is TextBoxBase or ComboBox;
        }

        private static void DeleteSelection(GH_Document document, bool reconnect)
        {
            // The removal undo event is built and recorded before anything is removed, so it is
            // based on the selection as it still stands.
            GH_UndoRecord undoRecord = document.UndoUtil.CreateRemoveObjectEvent(StringTable.GetString315(), document.SelectedObjects());
            document.UndoUtil.RecordEvent(undoRecord);

            // The selection is copied first because removing objects changes what the document
            // reports as selected.
            var selection = new HashSet<IGH_DocumentObject>(document.SelectedObjects());
            // Reconnections have to be collected before removal, while the wires through the
            // deleted objects still exist.
            var reconnections = reconnect ? CollectReconnections(selection) : [];

            document.RemoveObjects(selection.ToList(), false);

            // One wire action per distinct target is added to the same undo record before the new
            // sources are connected, so a single undo covers both the removal and the rewiring.
            var targets = reconnections.Select(pair => pair.Item1).Distinct().ToList();
            foreach (var target in targets)
                undoRecord.AddAction(new GH_WireAction(target));

            // Skips pairs that are already wired, so a source is never added twice.
            foreach (var (target, source) in reconnections)
                if (!target.Sources.Contains(source))
                    target.AddSource(source);

            document.NewSolution(false);
        }

        private static List<(IGH_Param, IGH_Param)> CollectReconnections(HashSet<IGH_DocumentObject> removed)
        {
            var reconnections = new List<(IGH_Param, IGH_Param)>();
            // For each output of a deleted object, each recipient that survives the deletion is
            // paired with the upstream sources found past the deleted chain. With A→B→C and B
            // deleted, C is given A's output as a source.
            foreach (IGH_DocumentObject removedObject in removed)
                foreach (IGH_Param output in OutputsOf(removedObject))
                    foreach (IGH_Param recipient in output.Recipients.ToList())
                        if (!removed.Contains(TopLevelOf(recipient)))
                            foreach (IGH_Param source in UpstreamSources(removedObject, output, removed, [])
                                         .Where(candidate => !ReferenceEquals(candidate, recipient) && !reconnections.Contains((recipient, candidate))))
                                reconnections.Add((recipient, source));

            return reconnections;
        }

        private static IEnumerable<IGH_Param> UpstreamSources(IGH_DocumentObject origin, IGH_Param sourceParam, HashSet<IGH_DocumentObject> blockers, HashSet<IGH_DocumentObject> visited)
        {
            // The visited set stops cycles and stops the same object from being expanded twice
            // within one search.
            if (visited.Add(origin))
            {
                IGH_Param? input = ResolveInput(origin, sourceParam);
                if (input != null)
                    foreach (IGH_Param item in input.Sources.ToList())
                    {
                        IGH_DocumentObject owner = TopLevelOf(item);
                        // A source outside the deleted set is returned as is; a source inside it
                        // is followed further upstream through its own owner, so chains of several
                        // deleted objects are bridged.
                        if (!blockers.Contains(owner))
                            yield return item;
                        else
                            foreach (IGH_Param upstream in UpstreamSources(owner, item, blockers, visited))
                                yield return upstream;
                    }
            }
        }

        private static IGH_Param? ResolveInput(IGH_DocumentObject documentObject, IGH_Param output)
        {
            // A standalone parameter stands for its own input, but only if it has sources.
            if (documentObject is IGH_Param param)
                return param.SourceCount > 0 ? param : null;
            if (documentObject is not IGH_Component component)
                return null;
            List<IGH_Param> wiredInputs = component.Params.Input.Where(p => p.SourceCount > 0).ToList();
            if (wiredInputs.Count == 0)
                return null;
            int index = component.Params.Output.IndexOf(output);
            // A component first tries the input with the same index as the output, provided it is
            // wired and has the same type. Otherwise it takes the first wired input of that type,
            // then any wired input at all.
            if (index >= 0 && index < component.Params.Input.Count)
            {
                IGH_Param input = component.Params.Input[index];
                if (input.SourceCount > 0 && input.Type == output.Type)
                    return input;
            }

            return wiredInputs.FirstOrDefault(p => p.Type == output.Type) ?? wiredInputs[0];
        }

        private static IEnumerable<IGH_Param> OutputsOf(IGH_DocumentObject documentObject)
        {
            // A standalone parameter acts as its own single output; objects that are neither
            // parameters nor components have none.
            if (documentObject is IGH_Param param)
                return [param];
            if (documentObject is not IGH_Component component)
                return [];
            return component.Params.Output;
        }

        private static IGH_DocumentObject TopLevelOf(IGH_Param param)
        {
            // Falls back to the parameter itself when it has no attributes or no top-level owner.
            return param.Attributes?.GetTopLevel?.DocObject ?? param;
        }

        /// <summary>
        /// Subclasses the canvas window handle so key messages can be seen and swallowed before the
        /// canvas processes them.
        /// </summary>
        private sealed class CanvasKeyHook : NativeWindow
        {
            private readonly GH_Canvas canvas;
            private bool suppressChar;

            public CanvasKeyHook(GH_Canvas canvas)
            {
                this.canvas = canvas;
                canvas.HandleCreated += OnHandleCreated;
                canvas.HandleDestroyed += OnHandleDestroyed;
                // If the handle already exists it is hooked now; later recreations are hooked
                // through the HandleCreated event.
                if (canvas.IsHandleCreated)
                    Attach();
            }

            private void Attach()
            {
                // A NativeWindow holds only one handle, so any previous one is released before the
                // new handle is assigned.
                if (Handle != IntPtr.Zero)
                    ReleaseHandle();
                AssignHandle(canvas.Handle);
            }

            protected override void WndProc(ref Message m)
            {
                // Drops the character message produced by a key press that was already handled, so
                // the X never reaches the canvas as typed text.
                if (m.Msg == WM_CHAR && suppressChar)
                {
                    suppressChar = false;
                    return;
                }

                if (m.Msg == WM_KEYDOWN)
                {
                    // Any new key press clears the pending suppression, so a stale flag cannot eat
                    // an unrelated character.
                    suppressChar = false;
                    bool handled = false;
                    try
                    {
                        // The key code comes from the message's WParam and the modifiers from the
                        // current keyboard state.
                        handled = HandleKey(canvas, (Keys)(m.WParam.ToInt64() & (long)Keys.KeyCode) | Control.ModifierKeys);
                    }
                    catch (Exception ex)
                    {
                        App.Dialogs.Logger.LogException(ex);
                    }

                    if (handled)
                    {
                        suppressChar = true;
                        return;
                    }
                }

                base.WndProc(ref m);
            }

            private void OnHandleCreated(object? sender, EventArgs e)
            {
                Attach();
            }

            private void OnHandleDestroyed(object? sender, EventArgs e)
            {
                ReleaseHandle();
            }
        }
    }
}
