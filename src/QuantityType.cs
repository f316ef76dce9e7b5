/*
 * Describes a physical quantity type: a name, a ten-element array of dimension exponents, its unit
 * definitions, and default SI and English units. The named constructor creates built-in types. The
 * dimensions-only constructor creates a custom type named after its exponents and registers one
 * base unit, whose symbol DimensionalMath builds from those dimensions.
 */
namespace Valsara.Advantage 
{
    public class QuantityType
    {
        #region "Data Members"

        public UnitDefinitionsCollection UnitDefinitions;

        public UnitDefinition DefaultSIUnitDefinition;
        public UnitDefinition DefaultEnglishUnitDefinition;

        /// <summary>
        /// Holds the assigned name for this quantity type.
        /// </summary>
        public string Name = "";

        public float[] Dimensions = new float[10];

        public bool IsBuiltIn = true;

        #endregion

        public QuantityType(string name, float[] dimensions)
        {
            UnitDefinitions = new UnitDefinitionsCollection();
            Name = name;
            Dimensions = dimensions;
        }

        public QuantityType(float[] dimensions)
        {
            UnitDefinitions = new UnitDefinitionsCollection();

            Dimensions = dimensions;
            // The name is the ten exponents joined by commas, for example "1,0,-2,0,0,0,0,0,0,0",
            // so the dimensions array must hold at least ten entries.
            for (int i = 0; i < 10; i++)
            {
                if (i < 9)
                {
                    Name = Name + dimensions[i].ToString() + ",";
                }
                else
                {
                    Name += dimensions[i].ToString();
                }
            }
            IsBuiltIn = false;
            UnitDefinitions.CreateUnitDefinition(this, DimensionalMath.BuildSymbolFromDimensions(Dimensions, Enums.UnitSymbolType.Base), 1, true, false);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
