using System.Windows.Forms;

namespace WireFlow.Plugin
{
    // Listens on the canvas's window: once a right-button gesture has committed, the context menu that the
    // button's release would open is swallowed.
    internal sealed class Enhancer : NativeWindow
    {
        private const int WM_CONTEXTMENU = 0x007B;
        private const int WM_RBUTTONDOWN = 0x0204;

        private bool swallowContextMenu;

        // Called by a gesture right after it commits, while its right-button release is being handled.
        public void SwallowNextContextMenu()
        {
            swallowContextMenu = true;
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_RBUTTONDOWN)
            {
                // A fresh right-button press clears a stale request, so a swallow never reaches
                // past the gesture that asked for it.
                swallowContextMenu = false;
            }
            else if (m.Msg == WM_CONTEXTMENU && swallowContextMenu)
            {
                // Cleared before returning, so one request drops exactly one context menu.
                swallowContextMenu = false;
                return;
            }
            base.WndProc(ref m);
        }
    }
}
