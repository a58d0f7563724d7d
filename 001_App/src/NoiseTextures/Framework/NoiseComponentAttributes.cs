using Grasshopper.Kernel.Attributes;

namespace NoiseTextures.Framework
{
    /// <summary>
    /// Атрибуты компонентов шума на холсте.
    /// </summary>
    public class NoiseComponentAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Adds no behaviour beyond the base component attributes.
        /// </summary>
        public NoiseComponentAttributes(NoiseComponent owner) : base(owner) { }
    }
}
