/*
 * Describes an axis-aligned rectangle by two corners. The constructor orders the corners into Min
 * and Max and finds the single constant axis, storing the plane and that axis index (0 X, 1 Y, 2
 * Z). For example, min (0,0,0) and max (1,1,0) give XY and 2. Corners with no equal axis, or with
 * more than one, throw: (0,0,0) and (1,0,0) throws.
 */
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using System;

namespace RALRAREX.Application.Calculations.Verteilung
{
	public class PlaneArea
	{
		public Vector Min { get; }
		public Vector Max { get; }

		public PlaneArea(Vector min, Vector max) {
			Min = Vector.Min(min, max);
			Max = Vector.Max(min, max);

			int counter = 0;

			if(min.X == max.X) {
				counter++;
				Ebene = Ebene.YZ;
				FixedDimension = 0; 
			}

			if(min.Y == max.Y) {
				counter++;
				Ebene = Ebene.XZ;
				FixedDimension = 1;
			}

			if(min.Z == max.Z) {
				counter++;
				Ebene = Ebene.XY;
				FixedDimension = 2;
			}

			if(counter != 1) {
				throw new ArgumentException(string.Format("Die Vektoren min ({0}) und max ({1}) spannen keine achsengebundene Ebene auf.", min, max));
			}
		}

		public int FixedDimension { get; }

		public Ebene Ebene { get; }
	}
}
