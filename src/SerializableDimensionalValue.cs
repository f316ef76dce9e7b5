using System;

namespace Valsara.Advantage
{
	/// <summary>
	/// Summary description for SerializableDimensionalValue.
	/// </summary>
	[Serializable]
	public class SerializableDimensionalValue
	{
		/// <summary>
		/// Renaming or retyping any field here changes the serialized form.
		/// </summary>
		public double si;
		public string ud;
		public int frac;
		public bool dd;
		public string currentDisplay;
	}
}
