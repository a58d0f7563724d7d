/*
 * Runs once when the host loads the assembly. It applies every Harmony patch in the assembly and
 * hooks every canvas, both the one already open and any created later. It attaches the menu once
 * the editor is ready and subscribes two handlers to settings changes.
 */
using App.Geometry.Params;
using CanvasControls;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using HarmonyLib;

namespace QuickParam
{
    /// <summary>
    /// QuickParams start: lægger patches på, kobler hvert canvas til, bygger menuen og tænder Ctrl+højreklik.
    /// </summary>
    public sealed class QuickParamPriority : GH_AssemblyPriority
    {
        /// <summary>
        /// Set last, so it is true only once every earlier step in PriorityLoad has run without
        /// throwing.
        /// </summary>
        internal static bool Active;

        public override GH_LoadingInstruction PriorityLoad()
        {
            new Harmony("alravio.quickparam").PatchAll(typeof(QuickParamPriority).Assembly);
            Instances.CanvasCreated += HookCanvas;
            // A canvas that exists before the subscription would never raise CanvasCreated, so it
            // is hooked directly here.
            if (Instances.ActiveCanvas != null)
            {
                HookCanvas(Instances.ActiveCanvas);
            }
            App.Dialogs.MenuBuilder.RunWhenReady(MenuBuilder.AttachMenu);
            DataEditorSettings.AddChangeHandler(DocumentHooks.RefreshAllDocuments);
            DataEditorSettings.AddChangeHandler(WireSafeDelete.RefreshShortcut);
            Active = true;
            return GH_LoadingInstruction.Proceed;
        }

        private static void HookCanvas(GH_Canvas canvas)
        {
            DocumentHooks.HookCanvas(canvas);
            QuickParamMouse.AttachMouseHandler(canvas);
            // Installation waits until the editor exists, and a separate installation is queued
            // for each canvas.
            App.Dialogs.MenuBuilder.RunWhenReady(editor => WireSafeDelete.Install(editor, canvas));
        }
    }
}
