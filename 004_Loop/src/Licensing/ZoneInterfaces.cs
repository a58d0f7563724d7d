/*
 * Declares the interfaces that zone components and their parameter holders implement, plus enums
 * whose members carry fixed integer values.
 */
using System;
using System.Collections.Generic;

using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Licensing {
	/// <summary>
	/// Interface for state data containers used by Loop components.
	/// </summary>
	internal interface IZoneComponent
	{
		GH_Component GetComponent();

		List<Loop.Zone.StateItem> Items { get; }

		IZoneComponent GetPartner();

		int         GetFirstItemInputIndex();
		int         GetFirstItemOutputIndex();

		bool SuppressParamEvents { get; set; }
	}
	internal interface IZoneParams
	{
		List<ParamRow> GetParamRows();
		/// <summary>
		/// Each tuple pairs a parameter with a flag that is true when the parameter is an input
		/// rather than an output.
		/// </summary>
		IEnumerable<(IGH_Param p, bool IsInput)> GetLinkParams();
	}

	/// <summary>
	/// Members carry explicit values from zero through seven, so each one maps to a fixed integer.
	/// </summary>
	internal enum SelectionMode
	{
		None = 0,
		Single = 1,
		Double = 2,
		Triple = 3,
		Quad = 4,
		Quint = 5,
		Sext = 6,
		Septem = 7
	}

	internal enum DataFormat
	{
		Alpha = 0,
		Beta = 1,
		Gamma = 2,
		Delta = 3,
		Epsilon = 4,
		Zeta = 5,
		Eta = 6,
	}


}

namespace Loop.Zone
{
	/// Possible item types.
	public enum ItemKind { Generic = 0, Number, Integer, Boolean, Text, Point, Vector, Plane, Curve, Surface, Brep, Mesh, Geometry, Colour }
}
