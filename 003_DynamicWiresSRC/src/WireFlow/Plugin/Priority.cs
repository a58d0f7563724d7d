/*
 * Sets up plugin loading: once the first Grasshopper canvas is created, it gives the canvas window
 * handle to the shared Enhancer and routes document mouse-downs to custom interactions. Menu items
 * are added once the editor is ready.
 */
using App.Data;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;

namespace WireFlow.Plugin
{
    public class Priority : GH_AssemblyPriority
    {
        // 初始化增强器
        internal static Enhancer ContextMenuSwallower = new Enhancer();

        public override GH_LoadingInstruction PriorityLoad()
        {
            // 在画布创建时注册交互
            Grasshopper.Instances.CanvasCreated += OnCanvasCreated;

            MenuInstaller.RunWhenEditorReady(Settings.AddMenuItems, 0);

            return GH_LoadingInstruction.Proceed;
        }

        private void OnCanvasCreated(Grasshopper.GUI.Canvas.GH_Canvas canvas)
        {
            // 解绑事件后绑定窗口句柄
            Grasshopper.Instances.CanvasCreated -= OnCanvasCreated;
            canvas.HandleCreated += (s, _) => ContextMenuSwallower.AssignHandle(canvas.Handle);
            // HandleCreated only fires for later handle creations, so a handle that already exists
            // is assigned here directly.
            if (canvas.IsHandleCreated) ContextMenuSwallower.AssignHandle(canvas.Handle);

            canvas.MouseDown += (sender, e) =>
            {
                if (!(sender is GH_Canvas cv) || !cv.IsDocument) return;
                var ev = new GH_CanvasMouseEvent(cv.Viewport, e);

                IGH_MouseInteraction interaction =
                    Settings.IsMergeEnabled() ? MergeInteraction.TryActivate(cv, ev) : null;
                // A later mode is tried only when every earlier one is disabled or returned null,
                // so merge takes precedence over knife, and knife over relay.
                if (interaction == null && Settings.IsKnifeEnabled())
                    interaction = KnifeInteraction.TryActivate(cv, ev);
                if (interaction == null && Settings.IsRelayEnabled())
                    interaction = RelayInteraction.TryActivate(cv, ev);

                // If no mode claimed the click, the canvas keeps its default handling.
                if (interaction != null) cv.ActiveInteraction = interaction;
            };
        }
    }
}
