using System;

namespace Valsara.Advantage
{
	public partial class DimensionalMath
	{
		/// <summary>
		/// Returns the unit of the given symbol. A symbol that is not defined
		/// (for example "ft^3^/s") is built from the units it names: its factor is
		/// the product of their factors raised to their powers (divided for the
		/// units after '/'), and it is created in the quantity type of its dimensions.
		/// </summary>
		public static UnitDefinition GetUnitDefinition(string symbol)
		{
			// A symbol already defined is returned as stored; only an undefined symbol is parsed
			// and created.
			if (App.UnitDefinitions.Contains(symbol))
				return App.UnitDefinitions[symbol];

			double factor = 1.0;
			float[] dimensions = new float[10];

			foreach (UnitPart part in ParseUnitString(symbol))
			{
				// Units after '/' count with negated power, so "ft^3^/s" gives ft power 3 and s
				// power -1, factor ft³ divided by s.
				float power = part.IsInNumerator ? part.Power : -part.Power;

				factor *= Math.Pow(part.UnitDefinition.Factor, power);

				for (int i=0; i<10; i++)
					dimensions[i] += part.UnitDefinition.QuantityType.Dimensions[i] * power;
			}

			QuantityType qt = GetQuantityTypeByDimensions(dimensions);

			return qt.UnitDefinitions.CreateUnitDefinition(qt, symbol, factor);
		}
	}
}
