/*
 * Maps each supported HostCad value to a fixed name string through an extension method, so the
 * output does not follow the enum member names; for example, HostCad.Archicad yields "ArchiCad".
 * Any other value throws ArgumentOutOfRangeException.
 */
using System;
using Eltador.Cad;

namespace Eltador
{
	public static class StableHostNames
	{
		private const string Archicad = "ArchiCad";

		private const string Revit = "Revit";

		private const string Rhino = "Rhino";

		private const string Sketchup = "SketchUp";

		private const string Vectorworks = "Vectorworks";

		public static string ToStableHostName(this HostCad hostCad)
		{
			string result;
			switch (hostCad)
			{
			case HostCad.Archicad:
				result = Archicad;
				break;
			case HostCad.Revit:
				result = Revit;
				break;
			case HostCad.Rhino:
				result = Rhino;
				break;
			case HostCad.SketchUp:
				result = Sketchup;
				break;
			case HostCad.Vectorworks:
				result = Vectorworks;
				break;
			default:
				throw new ArgumentOutOfRangeException("hostCad", hostCad, null);
			}
			return result;
		}
	}
}
