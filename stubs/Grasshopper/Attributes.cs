// Stand-in for the Grasshopper host: object attributes (position and size on the canvas, parent links).
using System.Drawing;

namespace Grasshopper.Kernel
{
    public interface IGH_Attributes
    {
        PointF Pivot { get; set; }
        IGH_DocumentObject DocObject { get; }
        IGH_Attributes Parent { get; set; }
        IGH_Attributes GetTopLevel { get; }
        void ExpireLayout();
    }
}

namespace Grasshopper.Kernel.Attributes
{
    public abstract class GH_Attributes<T> : IGH_Attributes where T : IGH_DocumentObject
    {
        protected GH_Attributes(T owner) { Owner = owner; }

        public T Owner { get; }
        public IGH_DocumentObject DocObject => Owner;
        public virtual PointF Pivot { get; set; }
        public IGH_Attributes Parent { get; set; }
        public IGH_Attributes GetTopLevel => Parent == null ? this : Parent.GetTopLevel;

        public virtual void ExpireLayout() { }
    }

    public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        public GH_ComponentAttributes(IGH_Component owner) : base(owner) { }
    }

    public class GH_FloatingParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_FloatingParamAttributes(IGH_Param owner) : base(owner) { }
    }

    public class GH_LinkedParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_LinkedParamAttributes(IGH_Param owner, IGH_Attributes parent) : base(owner) { Parent = parent; }
    }
}
