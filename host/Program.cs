// The start: does Rhino's and Grasshopper's part and no more. Creates the editor window, loads the plug-in the way
// Grasshopper loads a .gha, opens the document named on the command line and runs the window; with --headless it only
// solves that document and prints what its panels show.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino;

internal static class Program
{
    private const string PluginFile = "Alravio.dll";

    [STAThread]
    private static int Main(string[] args)
    {
        RhinoApp.IsRunningHeadless = args.Contains("--headless");
        string path = args.FirstOrDefault(arg => !arg.StartsWith("--"));
        if (RhinoApp.IsRunningHeadless && path == null)
        {
            Console.Error.WriteLine("usage: host [document] | host --headless <document>");
            return 2;
        }

        if (!RhinoApp.IsRunningHeadless)
        {
            Application.EnableVisualStyles();
            Instances.DocumentEditor = new GH_DocumentEditor();
        }
        Instances.ComponentServer.LoadAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PluginFile));
        if (path != null)
        {
            var io = new GH_DocumentIO();
            if (!io.Open(path))
            {
                Console.Error.WriteLine("Could not open " + path);
                return 1;
            }
            Instances.DocumentServer.AddDocument(io.Document);
        }
        if (!RhinoApp.IsRunningHeadless)
        {
            Application.Idle += (s, e) => RhinoApp.RaiseIdle();
            Application.Run(Instances.DocumentEditor);
            return 0;
        }

        var document = Instances.DocumentServer.Single();
        document.NewSolution(false);
        RhinoApp.RaiseIdle();
        Report(document);
        return 0;
    }

    /// <summary>Prints each Panel's content, one line per item, and the runtime messages of every object.</summary>
    private static void Report(GH_Document document)
    {
        foreach (var panel in document.Objects.OfType<GH_Panel>())
            foreach (var item in panel.VolatileData.AllData(false))
                Console.WriteLine(panel.NickName + ": " + (item?.ToString() ?? "<null>"));
        foreach (var obj in document.Objects.OfType<IGH_ActiveObject>())
        {
            var inputs = obj is IGH_Component component ? component.Params.Input.Cast<IGH_ActiveObject>() : Enumerable.Empty<IGH_ActiveObject>();
            foreach (var source in inputs.Prepend(obj))
                foreach (var level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                    foreach (var message in source.RuntimeMessages(level))
                        Console.WriteLine("[" + level + "] " + obj.NickName + (source == obj ? "" : "." + source.NickName) + ": " + message);
        }
    }
}
