// Stand-in for the Grasshopper host: the editor window and the canvas (plain until the window is written).
using System.Windows.Forms;

namespace Grasshopper.GUI
{
    public class GH_DocumentEditor : Form
    {
    }
}

namespace Grasshopper.GUI.Canvas
{
    public class GH_Canvas : Control
    {
    }
}
