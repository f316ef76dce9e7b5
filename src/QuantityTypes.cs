/*
 * Builds and holds the program's table of quantity types (angle, area, currency, length, number,
 * temperature, time, volume), each with a dimension-exponent array and a set of unit definitions
 * whose factors are relative to the unit given factor 1.0. Types are kept in insertion order in a
 * doubly linked list and indexed by name through a hashtable, so they can be looked up by name, by
 * position, or enumerated in the order they were added. LoadUnitsData creates the types. Its
 * currency step, LoadCurrencies, reaches the Currency type through App.QuantityTypes rather than
 * this instance, so it relies on that shared collection already holding the Currency type. Every
 * structural change bumps a counter that enumerators check, so changing the collection
 * mid-enumeration throws.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Valsara.Advantage
{
	/// <summary>
	/// Provides methods for storing and parsing QuantityType objects and the units they contain.
	/// </summary>
	public class QuantityTypesCollection : ICollection
	{
		private int count = 0;
		private int modificationCount = 0;
		/// <summary>
		/// Maps each key to its list Node, giving direct lookup while the linked list preserves
		/// order; both must be updated together in Add, Remove and Clear.
		/// </summary>
		private Hashtable hashTable = new Hashtable();

		/// <summary>
		/// One entry of the doubly linked list, carrying its own key so a node found by position
		/// still knows its name.
		/// </summary>
		private class Node
		{
			public Node(string key, QuantityType value, Node previousNode, Node nextNode)
			{
				Key = key;
				QuantityType = value;
				NextNode = nextNode;
				PreviousNode = previousNode;
			}

			public QuantityType QuantityType;
			public string Key;
			public Node NextNode;
			public Node PreviousNode;
		}

		/// <summary>
		/// Head and tail of the list; both are null exactly when count is 0.
		/// </summary>
		private Node topNode;
		private Node bottomNode;

		/// <summary>
		/// Creates each built-in quantity type in turn with CreateQuantityType and registers its
		/// units; a second call throws in Add because the type names already exist.
		/// </summary>
		public void LoadUnitsData()
		{
			#region Angle

			string type_name = "Angle";
			QuantityType qt;
			UnitDefinitionsCollection unit_definitions;

			// Exponent per dimension, indexed by Enums.Dimensions; Area sets Length to 2 and
			// Volume sets it to 3, so m^2^ and m^3^ follow from m.
			float[] dims = new float[10];
			dims[(int)Enums.Dimensions.PlaneAngle] = 1;

			qt = CreateQuantityType(type_name, dims);
			unit_definitions = qt.UnitDefinitions;

			// Radian is the factor-1.0 unit, so a degree is pi/180 ≈ 0.01745 rad.
			unit_definitions.CreateUnitDefinition(qt, "deg", (1.0 / 180d) * Math.PI, false, true);
			unit_definitions.CreateUnitDefinition(qt, "rad", 1.0, true, false);
			#endregion

			#region Area

			type_name = "Area";
			dims = new float[10];
			dims[(int)Enums.Dimensions.Length] = 2;
			qt = CreateQuantityType(type_name, dims);
			unit_definitions = qt.UnitDefinitions;
			unit_definitions.CreateUnitDefinition(qt, "cm^2^", Math.Pow(10.0,-4.0));
			unit_definitions.CreateUnitDefinition(qt, "ft^2^", 0.3048 * 0.3048, false, true);
			unit_definitions.CreateUnitDefinition(qt, "in^2^", 0.0254 * 0.0254);
			// Factors square the length factors, e.g. km^2^ is 1000 * 1000 = 1,000,000 m^2^.
			unit_definitions.CreateUnitDefinition(qt, "km^2^", 1000 * 1000);
			unit_definitions.CreateUnitDefinition(qt, "m^2^", 1.0, true, false);
			unit_definitions.CreateUnitDefinition(qt, "mi^2^", (1609.344 * 1609.344));
			unit_definitions.CreateUnitDefinition(qt, "yd^2^", (0.9144 * 0.9144));

			#endregion

			#region Currencies

			type_name = "Currency";
			dims = new float[10];
			dims[(int)Enums.Dimensions.Currency] = 1;
			qt = CreateQuantityType(type_name, dims);
			unit_definitions = qt.UnitDefinitions;
			unit_definitions.CreateUnitDefinition(qt, App.FormatCurrencySymbolWithCode("USD"), 1, true, true);	//Place holder until we read in values from the Rates file.

			// Runs after the placeholder unit exists, so the Count == 1 check in LoadCurrencies
			// can find and replace it.
			this.LoadCurrencies();

			#endregion

			#region Length

			type_name = "Length";
			dims = new float[10];
			dims[(int)Enums.Dimensions.Length] = 1;
			qt = CreateQuantityType(type_name, dims);
			unit_definitions = qt.UnitDefinitions;
			unit_definitions.CreateUnitDefinition(qt, "cm", 0.01);
			unit_definitions.CreateUnitDefinition(qt, "ft", 0.3048, false, true);
			unit_definitions.CreateUnitDefinition(qt, "in", 0.0254);
			unit_definitions.CreateUnitDefinition(qt, "km", 1000.0);
			unit_definitions.CreateUnitDefinition(qt, "m", 1.0, true, false);
			unit_definitions.CreateUnitDefinition(qt, "mile", 1609.344);
			unit_definitions.CreateUnitDefinition(qt, "mm", 0.001);
			unit_definitions.CreateUnitDefinition(qt, "yd", 0.9144);
			#endregion

			#region Number

			type_name = "Number";
			dims = new float[10];
			// All exponents stay zero, making Number dimensionless; % is 0.01 of a DEC unit.
			qt = CreateQuantityType(type_name, dims);
			unit_definitions = qt.UnitDefinitions;
			unit_definitions.CreateUnitDefinition(qt, "DEC", 1.0, true, true);
			unit_definitions.CreateUnitDefinition(qt, "%", 0.01);
			#endregion

			#region Temperature

			type_name = "Temperature";
			dims = new float[10];
			dims[(int)Enums.Dimensions.Temperature] = 1;
			qt = CreateQuantityType(type_name, dims);
			unit_definitions = qt.UnitDefinitions;
			// Only a scale factor is given, so °C and K share 1.0 while °F and °R share 5/9.
			unit_definitions.CreateUnitDefinition(qt, "°C", 1.0);
			unit_definitions.CreateUnitDefinition(qt, "°F", 5.0 / 9.0);
			unit_definitions.CreateUnitDefinition(qt, "K", 1.0, true, false);
			unit_definitions.CreateUnitDefinition(qt, "°R", 5.0 / 9.0, false, true);
			#endregion

			#region Time

			type_name = "Time";
			dims = new float[10];
			dims[(int)Enums.Dimensions.Time] = 1;
			qt = CreateQuantityType(type_name, dims);
			unit_definitions = qt.UnitDefinitions;
			unit_definitions.CreateUnitDefinition(qt, "day", 24 * 60 * 60);
			unit_definitions.CreateUnitDefinition(qt, "hr", 60 * 60);
			unit_definitions.CreateUnitDefinition(qt, "min", 60);
			unit_definitions.CreateUnitDefinition(qt, "s", 1, true, true);
			// A year is taken as 365 days: 365 * 24 * 60 * 60 = 31,536,000 s, which fits in an
			// int.
			unit_definitions.CreateUnitDefinition(qt, "yr", (365 * 24 * 60 * 60));
			#endregion

			#region Volume

			type_name = "Volume";
			dims = new float[10];
			dims[(int)Enums.Dimensions.Length] = 3;
			qt = CreateQuantityType(type_name, dims);
			unit_definitions = qt.UnitDefinitions;
			// Tbls and tsp below are one half and one sixth of the fl oz factor.
			unit_definitions.CreateUnitDefinition(qt, "cup", 0.0002365882365);
			unit_definitions.CreateUnitDefinition(qt, "fl oz", 29.5735295625E-6);
			unit_definitions.CreateUnitDefinition(qt, "ft^3^", (0.3048 * 0.3048 * 0.3048), false, true);
			unit_definitions.CreateUnitDefinition(qt, "gal US", (0.003785411784));
			unit_definitions.CreateUnitDefinition(qt, "in^3^", (0.0254 * 0.0254 * 0.0254));
			unit_definitions.CreateUnitDefinition(qt, "liter", (0.001));
			unit_definitions.CreateUnitDefinition(qt, "m^3^", 1.0, true, false);
			unit_definitions.CreateUnitDefinition(qt, "ml", (1.0 / 1000000.0));
			unit_definitions.CreateUnitDefinition(qt, "peck", 0.008809768);
			unit_definitions.CreateUnitDefinition(qt, "pint", 473.176473E-6);
			unit_definitions.CreateUnitDefinition(qt, "quart", 946.352946E-6);
			unit_definitions.CreateUnitDefinition(qt, "Tbls", 29.5735295625E-6 / 2);	// Use 1.479E-5) for US cooking value
			unit_definitions.CreateUnitDefinition(qt, "tsp", 29.5735295625E-6 / 6);	// Use 4.929E-6 for US cooking value
			unit_definitions.CreateUnitDefinition(qt, "yd^3^", (0.9144 * 0.9144 * 0.9144));

			#endregion
		}

		/// <summary>
		/// Finds or obtains the Rates file, then sets each currency's factor as the reciprocal of
		/// its rate and makes the default currency the Currency type's default unit.
		/// </summary>
		public void LoadCurrencies()
		{
			QuantityType qt = App.QuantityTypes["Currency"];
			UnitDefinitionsCollection unit_definitions = qt.UnitDefinitions;
			string RatesFile = App.ApplicationSettingsPath + @"\Rates";
			if (!File.Exists(RatesFile))
			{
				// Falls back to a Rates file beside the executing assembly's first module and
				// copies it into the settings folder; if that also fails the user may trigger a
				// web download.
				string exchange_rates_filename = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + @"\Rates";
				if (File.Exists(exchange_rates_filename))
					File.Copy(exchange_rates_filename, RatesFile);
				if (!File.Exists(RatesFile))
					if (MessageBox.Show("Currency exchange rate data file was not found.\r\n\r\nTo download rates from the web, make sure that your computer is connected to the Internet then press 'Yes'.", "Exchange Rate Data Not Found",
						MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
						App.GetExchangeRatesFromWeb();
			}
			if (File.Exists(RatesFile))
			{
				//Remove the pesky initial currency unit def if necessary
				if (unit_definitions.Count == 1)
				{
					// The placeholder must also leave the global unit table, or the reloaded
					// currency with the same label would be found there and only have its factor
					// changed.
					if (App.UnitDefinitions.Contains(unit_definitions[0].Symbol))
						App.UnitDefinitions.Remove(unit_definitions[0].Symbol);
					unit_definitions.Clear();
				}
				StreamReader sr = new StreamReader(RatesFile);
				string file_data = sr.ReadToEnd();
				sr.Close();
				// Records are separated by ';' and fields by ','; field 1 is the currency code and
				// field 2 its rate.
				string[] lines = file_data.Split(';');
				char[] delimiters = new char[] { ',' };
				string[] fields;
				string defaultCurrencyLabel = App.FormatCurrencySymbolWithCode(App.Settings.DefaultCurrencyCode);
				// Starts at 1, so the text before the first ';' is never read as a rate.
				for (int i = 1; i < lines.Length; i++)
				{
					fields = lines[i].Split(delimiters);
					string label = App.FormatCurrencySymbolWithCode(fields[1]);
					bool isComma = (App.NumberDecimalSeparator != ".");
					if (isComma)
						fields[2] = fields[2].Replace(".", App.NumberDecimalSeparator);

					//if the unit is already defined, change the ratio, otherwise create it
					if (App.UnitDefinitions.Contains(label))
						App.UnitDefinitions[label].Factor = 1 / Convert.ToDouble(fields[2]);
					else
						unit_definitions.CreateUnitDefinition(qt, label, 1 / Convert.ToDouble(fields[2]));

					//if the default currency is already defined, change it so the relative relationships work correctly
					if (label == defaultCurrencyLabel)
					{
						this.ResetDefaultCurrency(App.UnitDefinitions[label]);
					}
				}
			}
		}

		/// <summary>
		/// Uses the same unit for both defaults of the Currency type.
		/// </summary>
		public void ResetDefaultCurrency(UnitDefinition ud)
		{
			App.QuantityTypes["Currency"].DefaultEnglishUnitDefinition = ud;
			App.QuantityTypes["Currency"].DefaultSIUnitDefinition = ud;
		}

		/// <summary>
		/// The type's Name becomes its key, so a duplicate name makes Add throw.
		/// </summary>
		public QuantityType CreateQuantityType(string name, float[] dimensions)
		{
			QuantityType qt = new QuantityType(name, dimensions);
			this.Add(qt, qt.Name);
			return qt;
		}

		/// <summary>
		/// The key comes from whatever Name the dimensions-only constructor assigns.
		/// </summary>
		public QuantityType CreateQuantityType(float[] dimensions)
		{
			QuantityType qt = new QuantityType(dimensions);
			this.Add(qt, qt.Name);
			return qt;
		}

		public int Count
		{
			get {return count;}
		}

		public bool IsSynchronized
		{
			get	{return false;}
		}

		public object SyncRoot
		{
			get	{return this;}
		}

		public bool IsFixedSize
		{
			get	{return false;}
		}

		public bool IsReadOnly
		{
			get	{return false;}
		}

		public QuantityType this[string Key]
		{
			get	
			{
				// "Frequency" is an alias for the stored key "Frequency, activity". A key not in
				// the table yields a null node, so reading QuantityType throws.
				if (Key == "Frequency")
					Key = "Frequency, activity";
				return ((Node)hashTable[Key]).QuantityType;
			}
			set	
			{
				((Node)hashTable[Key]).QuantityType = value;
			}
		}

		public QuantityType this[int index]
		{
			get	
			{
				return FindNode(index).QuantityType;
			}
			set	
			{
				FindNode(index).QuantityType = value;
			}
		}

		/// <summary>
		/// Walks from whichever end is nearer: with count 10, index 3 takes 3 steps from topNode
		/// and index 7 takes 2 steps back from bottomNode.
		/// </summary>
		private Node FindNode(int index)
		{
			Node resultNode;

			if( (index < 0) || (count <= index) )
				throw new IndexOutOfRangeException("Attempted to access index " + index + ", while the total count is " + count + ".");

			if(index < count/2)
			{
				resultNode = topNode;

				for(int i=0; i<index; i++)
					resultNode = resultNode.NextNode;
			}
			else
			{
				resultNode = bottomNode;

				for(int i=count-1; i>index; i--)
					resultNode = resultNode.PreviousNode;
			}

			return resultNode;
		}

		/// <summary>
		/// Appends at the tail, rejecting null and duplicate keys before anything changes so list
		/// and hashtable stay in step.
		/// </summary>
		public void Add(QuantityType value, string key)
		{
			if(key == null)
				throw new ArgumentNullException("key", "Key cannot be null.");

			if(this.Contains(key) == true)
				throw new ArgumentException("List already contains the specified key.", "key");

			Node newNode;

			if(count == 0)
			{
				newNode = new Node(key, value, null, null);
				topNode = newNode;
			}
			else
			{
				newNode = new Node(key, value, bottomNode, null);
				bottomNode.NextNode = newNode;
				newNode.PreviousNode = bottomNode;
			}

			hashTable.Add(key, newNode);

			bottomNode = newNode;
			count++;
			modificationCount++;
		}

		/// <summary>
		/// Fails before writing if the slots from index onward can't hold count items; items are
		/// copied in list order through the enumerator.
		/// </summary>
		public void CopyTo(Array array, int index)
		{
			if(array == null)
				throw new ArgumentNullException("array");
			else if(array.Rank != 1)
				throw new ArgumentException("Cannot copy to multidimensional array.", "array");
			else if((array.Length-index) < count)
				throw new ArgumentException("Array is not large enough to hold all items in the list (starting at index).", "array");

			foreach(QuantityType qt in this)
				array.SetValue(qt, index++);
		}

		/// <summary>
		/// Dropping both ends releases the whole chain; the counter bump makes live enumerators
		/// throw on their next MoveNext.
		/// </summary>
		public void Clear()
		{
			modificationCount++;

			topNode = null;
			bottomNode = null;
			count = 0;

			hashTable.Clear();
		}

		/// <summary>
		/// Unlinks the node by pointing its neighbours at each other, moving topNode or bottomNode
		/// when the removed node was an end.
		/// </summary>
		public void Remove(string key)
		{
			if(key == null)
				throw new ArgumentNullException("key", "Key cannot be null.");

			if(this.Contains(key) == false)
				throw new ArgumentException("List does not contain the specified key.", "key");

			Node node = (Node)hashTable[key];
			hashTable.Remove(key);

			count--;

			if(count == 0)
			{
				topNode = null;
				bottomNode = null;
			}
			else
			{
				if(node.PreviousNode == null) 
					topNode = node.NextNode;
				else
					node.PreviousNode.NextNode = node.NextNode;

				if(node.NextNode == null)
					bottomNode = node.PreviousNode;
				else
					node.NextNode.PreviousNode = node.PreviousNode;
			}

			modificationCount++;
		}

		public bool Contains(string key)
		{
			return hashTable.Contains(key);
		}

		/// <summary>
		/// Counter compared by enumerators to detect changes made after they were created.
		/// </summary>
		public int Modifications
		{
			get { return modificationCount; }
		}

		/// <summary>
		/// Each call returns a fresh enumerator positioned before the first item.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return new QuantityTypesEnumerator(this);
		}

		/// <summary>
		/// An IEnumerator for the quantity types collection.
		/// </summary>
		private class QuantityTypesEnumerator : IEnumerator
		{
			private QuantityTypesCollection list;
			/// <summary>
			/// Snapshot of Modifications taken at creation; Reset does not refresh it.
			/// </summary>
			private int validModificationCount;
			private Node currentNode;

			public QuantityTypesEnumerator(QuantityTypesCollection list)
			{
				this.list = list;
				validModificationCount = list.Modifications;
				currentNode = null;
			}

			object IEnumerator.Current
			{
				// currentNode is null before the first MoveNext, so reading Current then throws.
				get	{return currentNode.QuantityType;}
			}

			void IEnumerator.Reset()
			{
				currentNode = null;
			}

			bool IEnumerator.MoveNext()
			{
				bool returnValue = false;

				// Checked on every step, including after Reset, so any Add, Remove or Clear since
				// creation ends the enumeration with an exception.
				if(validModificationCount != list.Modifications)
					throw new System.SystemException("A concurrent modification occured to the collection while accessing it through it's enumerator.");

				// A null currentNode means "before the start". Past the last node it stays on that
				// node, so further calls keep returning false.
				if(currentNode == null)
				{
					currentNode = list.topNode;
					returnValue = (currentNode != null);
				}
				else if(currentNode.NextNode != null)
				{
					currentNode = currentNode.NextNode;
					returnValue = true;
				}

				return returnValue;
			}
		}
	}
}
