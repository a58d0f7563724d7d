// Stand-in for the Grasshopper host: plug-in loading, the component server and the application-wide instances.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper.Kernel
{
    public enum GH_LoadingInstruction { Proceed, Abort }

    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    /// <summary>Describes a plug-in library; the loader fills <see cref="Assembly"/> and <see cref="Location"/>.</summary>
    public class GH_AssemblyInfo
    {
        public Assembly Assembly { get; internal set; }
        public string Location { get; internal set; }
        public virtual string Name => Assembly?.GetName().Name;
        public virtual string Description => null;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => null;
        public virtual string AuthorContact => null;
        public virtual Bitmap Icon => null;
        public virtual string Version => Assembly?.GetName().Version?.ToString();
    }

    /// <summary>Named settings kept in a file between runs (the user's Grasshopper settings folder).</summary>
    public sealed class GH_SettingsServer
    {
        private readonly string path;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        internal GH_SettingsServer(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            foreach (var line in File.ReadAllLines(path))
            {
                int split = line.IndexOf('=');
                if (split > 0) values[Uri.UnescapeDataString(line.Substring(0, split))] = Uri.UnescapeDataString(line.Substring(split + 1));
            }
        }

        public string GetValue(string key, string @default) => values.TryGetValue(key, out var value) ? value : @default;
        public bool GetValue(string key, bool @default) => bool.TryParse(GetValue(key, null), out bool value) ? value : @default;
        public void SetValue(string key, string value) => values[key] = value;
        public void SetValue(string key, bool value) => values[key] = value.ToString();

        public void WritePersistentSettings()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, values.Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? "")));
        }
    }

    /// <summary>What kind of object a proxy makes; in this stand-in, a compiled object or one kept off the ribbon.</summary>
    public enum GH_ObjectType { CompiledObject, Hidden }

    public interface IGH_ObjectProxy
    {
        GH_ObjectType Kind { get; }
        Guid Guid { get; }
        IGH_InstanceDescription Desc { get; }
        GH_Exposure Exposure { get; }
        Bitmap Icon { get; }
        IGH_DocumentObject CreateInstance();
    }

    /// <summary>Describes a registered object type through a sample instance, and makes new instances of it.</summary>
    internal sealed class GH_ObjectProxy : IGH_ObjectProxy
    {
        private readonly IGH_DocumentObject sample;

        internal GH_ObjectProxy(IGH_DocumentObject sample) { this.sample = sample; }

        public Guid Guid => sample.ComponentGuid;
        public IGH_InstanceDescription Desc => sample;
        public GH_Exposure Exposure => sample.Exposure;
        public GH_ObjectType Kind => sample.Exposure == GH_Exposure.hidden ? GH_ObjectType.Hidden : GH_ObjectType.CompiledObject;
        public Bitmap Icon => sample.Icon_24x24;
        public IGH_DocumentObject CreateInstance() => (IGH_DocumentObject)Activator.CreateInstance(sample.GetType());
    }

    public sealed class GH_ComponentServer
    {
        private readonly List<IGH_ObjectProxy> proxies = new List<IGH_ObjectProxy>();
        private readonly List<GH_AssemblyInfo> libraries = new List<GH_AssemblyInfo>();

        internal GH_ComponentServer() => RegisterObjects(typeof(GH_ComponentServer).Assembly);

        public IList<IGH_ObjectProxy> ObjectProxies => proxies.AsReadOnly();
        public IList<GH_AssemblyInfo> Libraries => libraries.AsReadOnly();

        public IGH_ObjectProxy EmitObjectProxy(Guid id) => proxies.FirstOrDefault(proxy => proxy.Guid == id);

        public IGH_DocumentObject EmitObject(Guid id) => EmitObjectProxy(id)?.CreateInstance();

        /// <summary>
        /// Loads a plug-in the way a .gha is loaded: runs every <see cref="GH_AssemblyPriority"/>, registers every public
        /// document object type with a parameterless constructor, and records the library's <see cref="GH_AssemblyInfo"/>.
        /// </summary>
        public bool LoadAssembly(string path)
        {
            var assembly = Assembly.LoadFrom(path);
            var types = assembly.GetTypes().Where(type => !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null).ToList();
            foreach (var type in types.Where(typeof(GH_AssemblyPriority).IsAssignableFrom))
                if (((GH_AssemblyPriority)Activator.CreateInstance(type)).PriorityLoad() == GH_LoadingInstruction.Abort)
                    return false;
            RegisterObjects(assembly);
            var infoType = types.FirstOrDefault(typeof(GH_AssemblyInfo).IsAssignableFrom);
            var info = infoType == null ? new GH_AssemblyInfo() : (GH_AssemblyInfo)Activator.CreateInstance(infoType);
            info.Assembly = assembly;
            info.Location = path;
            libraries.Add(info);
            return true;
        }

        private void RegisterObjects(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            {
                if (!type.IsPublic || type.IsAbstract || type.IsGenericTypeDefinition || !typeof(IGH_DocumentObject).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
                    continue;
                var proxy = new GH_ObjectProxy((IGH_DocumentObject)Activator.CreateInstance(type));
                if (EmitObjectProxy(proxy.Guid) == null) proxies.Add(proxy);
            }
        }
    }

    /// <summary>The open documents.</summary>
    public sealed class GH_DocumentServer : IEnumerable<GH_Document>
    {
        private readonly List<GH_Document> documents = new List<GH_Document>();

        public void AddDocument(GH_Document document) { if (!documents.Contains(document)) documents.Add(document); }
        public void RemoveDocument(GH_Document document) => documents.Remove(document);
        public IEnumerator<GH_Document> GetEnumerator() => documents.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Grasshopper
{
    /// <summary>The editor's display settings that the plug-in reads.</summary>
    public static class CentralSettings
    {
        /// <summary>
        /// Both values are fixed in this stub and cannot be set. In Grasshopper they are user
        /// display settings that can be changed while the editor runs.
        /// </summary>
        public static bool CanvasObjectIcons => false;
        public static bool CanvasObsoleteTags => true;
    }

    public static class Global_Proc
    {
        /// <summary>Scales a size for the screen's resolution; this stand-in draws at 96 dpi, so it stays.</summary>
        public static int UiAdjust(int size) => size;
    }

    public static class Instances
    {
        private static GH_ComponentServer componentServer;

        public delegate void CanvasCreatedEventHandler(GH_Canvas canvas);

        public static event CanvasCreatedEventHandler CanvasCreated;

        public static GH_ComponentServer ComponentServer => componentServer ??= new GH_ComponentServer();

        public static GH_DocumentServer DocumentServer { get; } = new GH_DocumentServer();

        public static GH_CursorServer CursorServer { get; } = new GH_CursorServer();

        public static GH_SettingsServer Settings { get; } = new GH_SettingsServer(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Grasshopper", "grasshopper_kernel.settings"));

        public static GH_DocumentEditor DocumentEditor { get; set; }

        public static GH_Canvas ActiveCanvas { get; private set; }

        internal static void OnCanvasCreated(GH_Canvas canvas)
        {
            ActiveCanvas = canvas;
            CanvasCreated?.Invoke(canvas);
        }
    }
}
