/*
 * Performs arithmetic on dimensional values. Each operation combines the SI magnitudes, then
 * combines the ten-entry dimension exponent arrays: add and subtract require them to be equal,
 * multiply sums them, divide takes their difference, and inverse, power and root scale them. It
 * then picks a unit definition for the result. Multiply, Divide, Inverse, POW and SquareRoot
 * resolve that unit through GetQuantityTypeByDimensions, which registers a new quantity type when
 * none matches. The new type gets a default English unit found from a symbol built by
 * BuildSymbolFromDimensions. ParseUnitString splits such a symbol into UnitPart entries, each
 * holding a unit, a numerator flag and a power.
 */
using System;
using System.Collections;
using Valsara.Advantage.Enums;

namespace Valsara.Advantage
{
	/// <summary>
	/// Summary description for DimensionalMath.
	/// </summary>
	public partial class DimensionalMath
	{
		#region Private constructor

		/// <summary>
		/// The private constructor keeps code outside the class from creating instances; every
		/// member shown is static.
		/// </summary>
		private DimensionalMath()
		{
		}

		#endregion

		#region UnitPart class

		/// <summary>
		/// Used to construct unit definitions on the fly. See GetUnitDefinition for details. 
		/// </summary>
		private class UnitPart
		{
			public UnitDefinition UnitDefinition;
			/// <summary>
			/// False for units that come after the '/' in a parsed symbol.
			/// </summary>
			public bool IsInNumerator;
			/// <summary>
			/// Defaults to 1 so a unit written without ^n^ counts once; ParseUnitString overwrites
			/// it when a power follows.
			/// </summary>
			public float Power = 1;

			public UnitPart (UnitDefinition unitDefinition, bool isInNumerator)
			{
				this.UnitDefinition = unitDefinition;
				this.IsInNumerator = isInNumerator;
			}
		}

		/// <summary>
		/// Scanner states for ParseUnitString: Unit while reading a unit name, Power between a pair
		/// of carets.
		/// </summary>
		private enum UnitStringPartType
		{
			Unit = 0,
			Power = 1
		}
					
		#endregion

		#region Basic math operations

		public static DimensionalValue Add (
			DimensionalValue a, 
			DimensionalValue b)
		{
			// Addition needs identical exponent arrays; length plus time throws here before any
			// value is computed.
			if (!DimensionsMatch (a, b))
				throw new InvalidOperationException(
					"Cannot add values that have different dimensions.");

			DimensionalValue sum = new DimensionalValue();

			sum.SIValue = a.SIValue + b.SIValue;

			// The sum takes b's unit, or when b has none, copies b's exponents so the dimensions
			// still describe the result.
			if (b.UnitDefinition == null)
			{
				for (int i=0; i<10; i++)
					sum.Dimensions[i] = b.Dimensions[i];
			}
			else
			{
				sum.UnitDefinition = b.UnitDefinition;

				// Only °C and °F get a fixed per-symbol constant subtracted from the summed SI
				// value; other temperature symbols are left as summed.
				if (b.UnitDefinition.QuantityType.Name == "Temperature")
				{
					switch (b.UnitDefinition.Symbol) 
					{
						case "°C":
							sum.SIValue -= 273.15;
							break;
						case "°F":
							sum.SIValue -= 255.3722222222222;
							break;
					}
				}
			}

			// feet/inches
			if (sum.UnitDefinition.Symbol != "ft" && 
				sum.UnitDefinition.Symbol != "in")
			{			
				// Equal denominators carry over; differing ones multiply, e.g. 4 and 8 give 32. If
				// the checked product overflows, the catch falls back to b's denominator.
				if (a.fractionDenominator == b.fractionDenominator)
					sum.fractionDenominator = a.fractionDenominator;
				else
				{
					try
					{
						sum.fractionDenominator = checked(a.fractionDenominator * b.fractionDenominator);
					}
					catch
					{
						sum.fractionDenominator = b.fractionDenominator;
					}
				}
			}

			return sum;
		}

		public static DimensionalValue Subtract (
			DimensionalValue a, 
			DimensionalValue b)
		{
			if (!DimensionsMatch (a, b))
				throw new InvalidOperationException(
					"Cannot subtract values that have different dimensions.");

			DimensionalValue diff = new DimensionalValue();

			diff.SIValue = a.SIValue - b.SIValue;

			// Unit selection mirrors Add: b's unit, or b's exponents when it has no unit.
			if (b.UnitDefinition == null)
			{
				for (int i=0; i<10; i++)
					diff.Dimensions[i] = b.Dimensions[i];
			}
			else
			{
				diff.UnitDefinition = b.UnitDefinition;

				// For °C and °F a fixed constant is added back, the reverse of the adjustment in
				// Add.
				if (b.UnitDefinition.QuantityType.Name == "Temperature")
				{
					switch (b.UnitDefinition.Symbol) 
					{
						case "°C":
							diff.SIValue += 273.15;
							break;
						case "°F":
							diff.SIValue += 255.3722222222222;
							break;
					}
				}
			}

			// feet/inches
			if (diff.UnitDefinition.Symbol != "ft" && 
				diff.UnitDefinition.Symbol != "in")
			{
				// Same denominator rule as Add.
				if (a.fractionDenominator == b.fractionDenominator)
					diff.fractionDenominator = a.fractionDenominator;
				else
				{
					try
					{
						diff.fractionDenominator = checked(a.fractionDenominator * b.fractionDenominator);
					}
					catch
					{
						diff.fractionDenominator = b.fractionDenominator;
					}
				}
			}

			return diff;
		}

		public static DimensionalValue Multiply (
			DimensionalValue a, 
			DimensionalValue b)
		{
			DimensionalValue product = new DimensionalValue();

			product.SIValue = a.SIValue * b.SIValue;

			// Exponents add, so length 1 times length 1 gives length 2.
			for (int i=0; i<10; i++)
				product.Dimensions[i] = a.Dimensions[i] + b.Dimensions[i];

			QuantityType qt = 
				DimensionalMath.GetQuantityTypeByDimensions(product.Dimensions);

			// Prefers a's unit when the product has a's quantity type, then b's, else the settings
			// default. For example, a dimensionless factor times metres keeps b's metre unit.
			if (qt != null)
			{
				if (qt.Name == a.UnitDefinition.QuantityType.Name)
					product.UnitDefinition = a.UnitDefinition;

				else if (qt.Name == b.UnitDefinition.QuantityType.Name)
					product.UnitDefinition = b.UnitDefinition;

				else
					product.UnitDefinition = 
						App.Settings.GetDefaultUnit(qt);
			}
			else
				product.UnitDefinition = null;

			// feet/inches
			if (product.UnitDefinition.Symbol != "ft" && 
				product.UnitDefinition.Symbol != "in")
			{
				// Same denominator rule as Add.
				if (a.fractionDenominator == b.fractionDenominator)
					product.fractionDenominator = a.fractionDenominator;
				else
				{
					try
					{
						product.fractionDenominator = 
							checked(a.fractionDenominator * b.fractionDenominator);
					}
					catch
					{
						product.fractionDenominator = b.fractionDenominator;
					}
				}
			}

			return product;
		}
		
		public static DimensionalValue Divide (
			DimensionalValue a, 
			DimensionalValue b)
		{
			DimensionalValue quotient = new DimensionalValue();

			quotient.SIValue = a.SIValue / b.SIValue;

			// DivisorSIValue receives the same quotient that SIValue holds.
			quotient.DivisorSIValue = a.SIValue / b.SIValue;
			
			// Exponents subtract, so length 1 over time 1 gives length 1, time -1.
			for (int i=0; i<10; i++)
				quotient.Dimensions[i] = a.Dimensions[i] - b.Dimensions[i];
		
			// Divisor keeps b in its current units rather than SI.
			quotient.Divisor = b.CurrentValue;

			QuantityType qt = 
				DimensionalMath.GetQuantityTypeByDimensions(quotient.Dimensions);

			if (qt != null)
			{
				// Unit choice follows the same a, then b, then default order as Multiply.
				if (qt.Name == a.UnitDefinition.QuantityType.Name)
					quotient.UnitDefinition = a.UnitDefinition;

				else if (qt.Name == b.UnitDefinition.QuantityType.Name)
					quotient.UnitDefinition = b.UnitDefinition;

				else
					quotient.UnitDefinition = 
						App.Settings.GetDefaultUnit(qt);
			}
			else
				quotient.UnitDefinition = null;

			// feet/inches
			if (quotient.UnitDefinition.Symbol != "ft" && 
				quotient.UnitDefinition.Symbol != "in")
			{
				if (a.fractionDenominator == b.fractionDenominator)
					quotient.fractionDenominator = a.fractionDenominator;
				
				// if divisor is a whole number, set denominator and leave it
				else if (b.CurrentValue == Math.Floor(b.CurrentValue))
					quotient.fractionDenominator = a.fractionDenominator;

				// otherwise, multiply and pray
				else
				{
					try
					{
						quotient.fractionDenominator = 
							checked(a.fractionDenominator * b.fractionDenominator);
					}
					catch
					{
						quotient.fractionDenominator = b.fractionDenominator;
					}
				}
			}

			return quotient;
		}

		// special function to get around the automatic x divided by
		// 0.0254 becomes 39.????? in x Y
		public static DimensionalValue MOD (
			DimensionalValue a, 
			DimensionalValue b)
		{
			// The remainder keeps a's unit and is computed on the current-unit values, not SI.
			// SetValueForCurrentUnits then stores it, e.g. 7 in % 2 in gives 1 in.
			DimensionalValue remainder = new DimensionalValue();
			remainder.UnitDefinition = a.UnitDefinition;

			// feet/inches
			if (remainder.UnitDefinition.Symbol != "ft" && 
				remainder.UnitDefinition.Symbol != "in")
			{
				// Same denominator rule as Add.
				if (a.fractionDenominator == b.fractionDenominator)
					remainder.fractionDenominator = a.fractionDenominator;
				else
				{
					try
					{
						remainder.fractionDenominator = 
							checked(a.fractionDenominator * b.fractionDenominator);
					}
					catch
					{
						remainder.fractionDenominator = b.fractionDenominator;
					}
				}
			}

			remainder.SetValueForCurrentUnits(
					a.CurrentValue % b.CurrentValue, false);

			return remainder;
		}

		#endregion

		#region Exponent, caret and roots

		public static DimensionalValue Inverse (DimensionalValue a)
		{
			DimensionalValue inverse = new DimensionalValue();

			inverse.SIValue = 1.0 / a.SIValue;

			// Negating the exponents turns time 1 into time -1; the unit is the settings default
			// for that quantity type.
			for (int i=0; i<10; i++)
				inverse.Dimensions[i] = a.Dimensions[i] * -1.0F;

			inverse.UnitDefinition = App.Settings.GetDefaultUnit(
				GetQuantityTypeByDimensions (inverse.Dimensions));

			inverse.fractionDenominator = a.fractionDenominator;

			return inverse;
		}

		public static DimensionalValue POW (
			DimensionalValue y, 
			DimensionalValue x)
		{
			DimensionalValue result = new DimensionalValue();

			// x is used as a plain number in its current units and its dimensions are ignored.
			// Squaring a length doubles each exponent, giving length 2.
			result.SIValue = Math.Pow(y.SIValue, x.CurrentValue);

			for (int i=0; i<10; i++)
				result.Dimensions[i] = y.Dimensions[i] * (float)x.CurrentValue;

			result.UnitDefinition = App.Settings.GetDefaultUnit(
				GetQuantityTypeByDimensions(result.Dimensions));

			// Same denominator rule as Add, with y's denominator as the overflow fallback.
			if (x.fractionDenominator == y.fractionDenominator)
				result.fractionDenominator = x.fractionDenominator;
			else
			{
				try
				{
					result.fractionDenominator = 
						checked(x.fractionDenominator * y.fractionDenominator);
				}
				catch
				{
					result.fractionDenominator = y.fractionDenominator;
				}
			}

			return result;
		}

		public static DimensionalValue SquareRoot (DimensionalValue a)
		{
			DimensionalValue root = new DimensionalValue();

			root.SIValue = Math.Sqrt (a.SIValue);

			// Halving the exponents turns length 2 into length 1; odd exponents become fractional
			// powers such as 0.5.
			for (int i=0; i<10; i++)
				root.Dimensions[i] = a.Dimensions[i] / 2.0F;

			root.UnitDefinition = App.Settings.GetDefaultUnit(
				GetQuantityTypeByDimensions (root.Dimensions));

			root.fractionDenominator = a.fractionDenominator;

			return root;
		}

		#endregion

		#region Utility methods

		public static bool DimensionsMatch (DimensionalValue a, DimensionalValue b)
		{
			// Exact float comparison of all ten exponents; the first mismatch returns false.
			for (int i=0; i<10; i++)
			{
				if (a.Dimensions[i] != b.Dimensions[i])
					return false;
			}

			return true;
		}

		public static QuantityType GetQuantityTypeByDimensions (float[] dimensions)
		{
			bool isProperQuantityType;

			// Linear search in collection order; the first quantity type whose ten exponents all
			// equal the input is returned.
			foreach (QuantityType qt in App.QuantityTypes)
			{
				isProperQuantityType = true;

				for (int i=0; i<10; i++)
				{
					if (dimensions[i] != qt.Dimensions[i])
					{
						isProperQuantityType = false;
						break;
					}
				}

				if (isProperQuantityType)
					return qt;
			}

			// With no match, a new quantity type is created from the array and given a default
			// English unit looked up from a symbol built for these same dimensions.
			QuantityType newQT = 
				App.QuantityTypes.CreateQuantityType(dimensions);

			UnitDefinition defaultEnglish = 
				GetUnitDefinition(BuildSymbolFromDimensions(dimensions, UnitSymbolType.English));

			newQT.DefaultEnglishUnitDefinition = defaultEnglish;

			return newQT;
		}

		/// <summary>
		/// Builds the unit symbol from dimensions.
		/// </summary>
		/// <param name="dims">An array of floats repesenting dimension powers</param>
		/// <param name="unitSymbolType">Metric of English symbols?</param>
		/// <returns>A string of the built symbol, which we'll parse with regular tools</returns>
		public static string BuildSymbolFromDimensions(float[] dims, UnitSymbolType unitSymbolType)
		{
            int upperCount = 0;
			int numLowerTerms = 0;
			string upper = "";
			string lower = "";
			// Positive exponents go to the numerator and negative ones to the denominator. Each
			// base symbol is followed by ^n^ unless its magnitude is 1; this caret pairing is what
			// ParseUnitString reads back.
			for (int i = 0; i < 10; i++)
			{
                if (dims[i] > 0)
                {
                    
					upperCount++;
					if (upper.Length > 0)
                        upper += " ";
					upper += Names.GetBaseUnitSymbol((Dimensions)i, unitSymbolType);
					if (dims[i] != 1)
						upper += "^" + dims[i].ToString() + "^";
                }
				if (dims[i] < 0)
				{
					numLowerTerms++;
					if (lower.Length > 0)
						lower += " ";
					lower += Names.GetBaseUnitSymbol((Dimensions)i, unitSymbolType);
					if (dims[i] != -1)
						lower += "^" + System.Convert.ToString(-dims[i]) + "^";
				}
                
			}

            // All-zero exponents produce the dimensionless symbol DEC.
            if (upperCount == 0 && numLowerTerms == 0)
			    return "DEC";
            
            string text;
		    // With base symbols A and B and exponents 1 and -2, the result is A/B^2^. The
		    // numerator is parenthesised only when it has two or more terms and a denominator
		    // exists, and an empty numerator becomes 1.
		    if(upperCount == 0)
                text = "1";
		    else if (upperCount > 1 && numLowerTerms > 0)
                text = "(" + upper + ")";
		    else
                text = upper;

    
		    if (numLowerTerms == 0)
                return text;

		    text += "/";
		    
		    // The denominator is parenthesised only when it has more than one term.
		    if (numLowerTerms > 1)
                text += "(" + lower + ")";
		    else
                text += lower;
    
		    return text;
		}

		/// <summary>
		/// Parses a given unit symbol into a list of 
		/// UnitStringPartType elements. 
		/// The resulting list is used in 
		/// UnitDefinition.GetUnitDefinition()
		/// to construct the correct dimensions definitin for a unit
		/// that's missing from the system's database, but which
		/// appears to be capable of being constructed via this
		/// function.
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private static ArrayList ParseUnitString (string s)
		{
			string c;
			UnitStringPartType state = UnitStringPartType.Unit;
			
			string currentValue = "";
			
			ArrayList parts = new ArrayList();
			
			bool isNumerator = true;

			// Scans one character at a time, building currentValue until a separator. For A/B^2^,
			// A is added as numerator at '/', B is added as denominator at the first caret, and
			// the second caret sets B's power to 2.
			for (int i=0; i<s.Length; i++)
			{
				c = s.Substring (i, 1);

				switch (c)
				{
					case "^":
						// The first caret of a pair closes a unit name and adds it; the second
						// parses the text between them as the power of the last part.
						if (state == UnitStringPartType.Unit)
						{
							state = UnitStringPartType.Power;
							parts.Add (new UnitPart(
								App.UnitDefinitions[currentValue], isNumerator));
							currentValue = "";
						}
						else
						{
							state = UnitStringPartType.Unit;

							((UnitPart)parts[parts.Count-1]).Power = 
								System.Convert.ToSingle(currentValue);

							currentValue = "";
						}
						break;

					case " ":
						if (currentValue.Length > 0)
						{
							parts.Add (new UnitPart(
								App.UnitDefinitions[currentValue], isNumerator));
							currentValue = "";
						}
						break;

					case "/":
						if (currentValue.Length > 0)
						{
							// A bare 1 before '/' stands for an empty numerator, so it is not
							// looked up as a unit.
							if (currentValue != "1")
								parts.Add (new UnitPart(
									App.UnitDefinitions[currentValue], isNumerator));
							
							currentValue = "";
						}

						// Everything after the first slash counts as denominator, and parentheses
						// are skipped, so grouping cannot nest.
						isNumerator = false;

						break;

					case "(":
					case ")":
						break;

					default:
						currentValue += c;
						break;
				}
			}

			// Adds a unit name left at the end of the string with no trailing separator.
			if (currentValue.Length > 0)
			{
				parts.Add (new UnitPart(
					App.UnitDefinitions[currentValue], isNumerator));
			}

			return parts;
		}

		#endregion
	}
}
