using System;
using System.Drawing;

namespace Valsara.Advantage{
	/// <summary>
	/// Summary description for DimensionalValue.
	/// </summary>
	public class DimensionalValue{
		private UnitDefinition unitDefinition;
		private DimensionalValue numeratorRemainder;
		public Color ReadOnlyForeColor = Color.Black;
		private double siValue = 0;
		private float[] dimensions = new float[10];
		private bool appendAfterExp = false;
		private bool editable = true;
		private string key = "";
		private bool isOnTape = false;
		private string currentValueEditString = "";
		private string currentUnitString = "";
		private string currentValueFormattedString = "";
		private double currentValue = 0;
		private int numberOfDigits = 0;
		private double divisor=0;
		private double divisorSIValue=0;
		/// <summary>
		/// A denominator above 1000 switches the value to decimal display in the setters, the copy
		/// methods and ResetFractionDisplay.
		/// </summary>
		public int fd=App.Settings.OtherFractionDenominator;
		private bool displayAsDecimal = false;
		private bool resetFractionDisplay = true;

		/// <summary>
		/// Default Constructor
		/// </summary>
		public DimensionalValue(){
			key = App.Settings.GetUniqueKey();

			currentValueEditString = "0";
			currentValueFormattedString = "0";

			unitDefinition = App.Settings.GetDefaultUnit();
			UpdateDimensions();

			// The unit is assigned before SetUnitsForCurrentValue below, so the call only changes
			// state when the chosen unit is a different object.
			displayAsDecimal = App.Settings.GetInitDecimalDisplayForNewDV(unitDefinition.Symbol);


			if(App.Settings.ResetUnitToDefaultOnClear){
				SetUnitsForCurrentValue(App.Settings.GetDefaultUnit());
			}else if(App.lastUnit!=null){
				SetUnitsForCurrentValue(App.lastUnit);
			}else{
				SetUnitsForCurrentValue(App.Settings.GetDefaultUnit());
			}
		}

		/// <summary>
		/// Build DimensionalValue using specified si Value and Unit Definition
		/// </summary>
		public DimensionalValue(double si, UnitDefinition ud, bool edit){
			key = App.Settings.GetUniqueKey();

			currentValueEditString = "";
			currentValueFormattedString = "";

			unitDefinition = ud;
			UpdateDimensions();

			editable = edit;
			siValue = si;
			UpdateCurrentValue();
			
		}

		/// <summary>
		/// Build DimensionalValue using specified si Value and Unit Definition
		/// </summary>
		public DimensionalValue(double si, UnitDefinition ud, bool edit, int frac, bool dd){
			key = App.Settings.GetUniqueKey();

			currentValueEditString = "";
			currentValueFormattedString = "";

			unitDefinition = ud;
			UpdateDimensions();
			displayAsDecimal = dd;
			fd=frac;
			editable = edit;
			siValue = si;
			UpdateCurrentValue();
			
		}


		#region serialization methods

		/// <summary>
		/// Build a Serializable version of this dimensional value for storage purpose
		/// </summary>
		public SerializableDimensionalValue GetSerializableDimensionalValue(){
			SerializableDimensionalValue sdv = new SerializableDimensionalValue();
			// Any exception ends filling early, and the object is still returned with the fields
			// set so far.
			try{
			
				sdv.si = siValue;
				if(unitDefinition!=null){
					sdv.ud = unitDefinition.Symbol;
				}else{
					sdv.ud = "";
				}
			
				sdv.frac = fd;
				sdv.dd = displayAsDecimal;
				sdv.currentDisplay = DrawValue.CleanupDisplayText(this);
			}catch{}
			return sdv;
		}

		#endregion


		public int fractionDenominator{
			get{return fd;}
			set{fd=value;}
		}

		public override string ToString(){
			string str = "";
			if(unitDefinition==null){
				return siValue.ToString();
			}

			ResetFractionDisplay();

			switch(unitDefinition.Symbol.ToLower()){
				case "oct":
				case "bin":
				case "hex":
					if(editable){
						if(currentValueEditString==""){UpdateCurrentValueEditString();}
						str = this.currentValueEditString;
					}else{
						if(currentValueFormattedString==""){UpdateCurrentValueFormattedString();}
						str = this.currentValueFormattedString;
					}
					break;


				default:
					if(editable){
						if(displayAsDecimal){
							if(currentValueEditString==""){UpdateCurrentValueEditString();}
							str = this.currentValueEditString;
						}else{
							// d is the count of separator-delimited parts expected after the whole
							// number. ft, hr and deg use 3, s uses 1, and other units use 2. Each
							// drops by one when the matching milliseconds setting is off (hr, deg,
							// s, min).
							int d = 2;

							if(unitDefinition.Symbol.ToLower()=="ft" || unitDefinition.Symbol.ToLower()=="hr" || unitDefinition.Symbol.ToLower()=="deg"){
								d = 3;
								
								if(unitDefinition.Symbol.ToLower()=="hr"){
									if(App.Settings.DisplayMillisecondsOnTimeValues==false){
										d--;
									}
								}
								if(unitDefinition.Symbol.ToLower()=="deg"){
									if(App.Settings.DisplayMillisecondsOnDegreesValues==false){
										d--;
									}
								}

								str = MathSpecial.CompleteDecimalDelimitedString(currentValueEditString, d);
							}else if(unitDefinition.Symbol=="s"){
								d = 1;
								if(App.Settings.DisplayMillisecondsOnTimeValues==false){d--;}
								
								str = MathSpecial.CompleteDecimalDelimitedString(currentValueEditString, d);
							}else{
								d = 2;
								if(unitDefinition.Symbol.ToLower()=="min"){
									if(App.Settings.DisplayMillisecondsOnTimeValues==false){
										d--;
									}
								}
								str = MathSpecial.CompleteDecimalDelimitedString(currentValueEditString, d);
							}
						}
					}else{
						if(currentValueFormattedString==""){UpdateCurrentValueFormattedString();}
						str = this.currentValueFormattedString;
					}
					

					break;
			}
			return str;
		}

		/// <summary>
		/// ValueChanged Event Handler
		/// </summary>
		public event EventHandler ValueChanged;

		protected virtual void OnChange(EventArgs e){
			if (ValueChanged != null) {
				ValueChanged(this, e);
			}
		}

		/// <summary>
		/// A key for storage in hashtables
		/// </summary>
		public string Key{
			set{key = value;}
			get{return key;}
		}

		public string UnitSymbol{
			get{
				if(displayAsDecimal){
					return unitDefinition.Symbol;
				}else{
					switch(unitDefinition.Symbol.ToLower()){
						case "deg":
							return "D.M.S";
						case "hr":
							return "H:M:S";
						case "min":
							return "M:S";
						case "s":
							return "S";
						default:
							return unitDefinition.Symbol;
					}

				}
			}
		}

		/// <summary>
		/// The number of decimal separators in the editable value; This
		/// is necessary for editing.
		/// </summary>
		public int EditPosition{
			get{
				int ep = 0;
				if(currentValueEditString!="" && editable==true){
					int pos=0;
					// The search starts at index 1, so a separator in the first position is not
					// counted. For example, "1.2.3" gives 2.
					do{
						pos = currentValueEditString.IndexOf(App.NumberDecimalSeparator,pos+1);
						if(pos>0){ep++;}
					}while(pos>0);
				}
				return ep;
			}
		}

		/// <summary>
		/// Returns the calculated string for the units to show on the graphics.
		/// </summary>
		public string CurrentUnitString{
			get{
				return currentUnitString;
			}
		}

		/// <summary>
		/// If this dimensional unit is editable, this property returns
		/// the string, with all figures that are input by the user, 
		/// including trailing zeroes.
		/// </summary>
		public string CurrentValueString{
			get{return currentValueEditString;}
		}

		/// <summary>
		/// Always returns the formated string to display for this 
		/// value. See CurrentValueString for editable values, as it
		/// preserves trailing zeroes.
		/// </summary>
		public string CurrentValueFormattedString{
			get{
				return currentValueFormattedString;
			}
		}

		public double CurrentValue{
			get{return currentValue;}
		}

		public DimensionalValue Remainder{
			get{return numeratorRemainder;}
			set{numeratorRemainder=value;}
		}

		/// <summary>
		/// fractional part of a divisor (number denominator),
		/// some calculatores need to store this.
		/// </summary>
		public double Divisor{
			get{return divisor;}
			set{divisor=value;}
		}

		/// <summary>
		/// fractional part of a divisor (number denominator),
		/// some calculatores need to store this.
		/// </summary>
		public double DivisorSIValue{
			get{return divisorSIValue;}
			set{divisorSIValue=value;}
		}

		/// <summary>
		/// Gets or sets whether or not this value is editable.
		/// A value may not be editable if it is in tape or not
		/// the currently selected entry.
		/// </summary>
		public bool Editable{
			get{return editable;}
			set{
				editable = value;
				if(editable==false){
					UpdateCurrentValueFormattedString();
				}else{
					UpdateCurrentValueEditString();
				}
				ResetFractionDisplay();
				OnChange(new EventArgs());
			}
		}

		/// <summary>
		/// Gets or sets whether or not this value should be
		/// displayed as a decimal, or as formated for its unit
		/// type.
		/// </summary>
		public bool DisplayAsDecimal{
			get{return displayAsDecimal;}
			set{
				// The final Editable=false runs after the flag changes, so the formatted string is
				// rebuilt in the new display mode. The value always ends up non-editable.
				if(this.editable){Editable=false;}
				displayAsDecimal=value;
				Editable=false;
			}
		}

		/// <summary>
		/// Gets or sets whether or not this value is on tape;
		/// do not change this value unless you know what you
		/// are doing.
		/// </summary>
		public bool IsOnTape{
			get{return isOnTape;}
			set{isOnTape=value;}
		}

		/// <summary>
		/// Gets or sets the SI value of this dimensional value.
		/// </summary>
		public double SIValue{
			get{
				return siValue;
			}
			set{
				siValue = value;
				UpdateCurrentValue();
				OnChange(new EventArgs());
			}
		}

		/// <summary>
		/// An array of ten floats representing the dimensions
		/// of this dimensional value. This is mostly a suppport
		/// method.
		/// </summary>
		public float[] Dimensions{
			get{return dimensions;}
			set{
				dimensions = value;
			}
		}

		/// <summary>
		/// Updates the dimensions of this value based on its
		/// current unit definition
		/// </summary>
		private void UpdateDimensions(){

			if(unitDefinition==null){
				for(int i=0;i<10;i++){
					dimensions[i] = 0f;
				}
				return;
			}
			for(int i=0;i<10;i++){
				dimensions[i] = unitDefinition.QuantityType.Dimensions[i];
			}
		}

		/// <summary>
		/// This dimensional values unit
		/// </summary>
		public UnitDefinition UnitDefinition{
			get{return unitDefinition;}
			set{
				unitDefinition = value;
				
				UpdateDimensions();

				

				if(unitDefinition!=null){
					// A denominator above 1000 always forces decimal display. This test reads fd
					// before UpdateFractionDenominator below replaces it.
					if(fd>1000){
						displayAsDecimal = true;
					}else{
						displayAsDecimal = App.Settings.GetInitDecimalDisplayForNewDV(unitDefinition.Symbol);
					}
				}

				
				// The unit string reads displayAsDecimal ("DMS" for deg), so it must run after the
				// flag is set. UpdateCurrentValue needs the new denominator, so it runs last.
				UpdateCurrentUnitsString();
				UpdateFractionDenominator();
				UpdateCurrentValue();
				OnChange(new EventArgs());
			}
		}

		/// <summary>
		/// Make a copy of the dimensional value, including its value.
		/// </summary>
		public DimensionalValue Copy(){
			return Copy(true);
		}
		/// <summary>
		/// Make a copy of the dimensional value with its unit definition
		/// and fractional denominator; the value is copied only if copyValue is set.
		/// </summary>
		public DimensionalValue Copy(bool copyValue){
			DimensionalValue newV = new DimensionalValue();
			newV.UnitDefinition = unitDefinition;
			newV.DisplayAsDecimal = displayAsDecimal;
			// fd is copied after the UnitDefinition setter, which resets the denominator from
			// settings.
			newV.fd=fd;
			if(newV.fd>1000){newV.DisplayAsDecimal = true;}
			// Editable and SIValue are set last so the edit string is built with the copied unit,
			// mode and denominator.
			newV.Editable = true;
			if(copyValue){
				newV.SIValue = siValue;
			}
			return newV;
		}

		/// <summary>
		/// Copies values from the source dimensional value into this dimensional value
		/// </summary>
		public void CopyValues(DimensionalValue sourceDV){
			// Fields are assigned directly and no ValueChanged event is raised. Editable is set
			// false first so UpdateCurrentValue builds the formatted string.
			this.editable = false;
			this.siValue = sourceDV.SIValue;
			this.divisor = sourceDV.Divisor;
			this.numeratorRemainder = sourceDV.Remainder;
			if(this.unitDefinition!=sourceDV.unitDefinition){
				this.unitDefinition = sourceDV.unitDefinition;
				UpdateDimensions();
				UpdateCurrentUnitsString();
			}
			this.displayAsDecimal = sourceDV.DisplayAsDecimal;
			this.fd = sourceDV.fd;
			if(fd>1000){
				this.displayAsDecimal = true;
			}
			UpdateCurrentValue();
		}

		/// <summary>
		/// Copy values from a SerializableDimensionalValue into this dimensional value.
		/// </summary>
		public void CopyValues(SerializableDimensionalValue sdv){
			this.editable = false;
			this.siValue = sdv.si;
			// An empty symbol keeps the current unit. Otherwise the symbol is looked up in
			// App.UnitDefinitions.
			if(sdv.ud!=""){
				unitDefinition = App.UnitDefinitions[sdv.ud];
				UpdateDimensions();
				UpdateCurrentUnitsString();
			}
			this.displayAsDecimal = sdv.dd;
			this.fd = sdv.frac;
			if(fd>1000){
				this.displayAsDecimal = true;
			}
			UpdateCurrentValue();
		}

		/// <summary>
		///  Resets the display for fractional inches when its a result
		/// </summary>
		private void ResetFractionDisplay(){
			// This is a one-shot switch. The flag is only ever set false in this class, so a
			// non-editable, non-decimal value whose denominator is above 1000 is moved to decimal
			// display the first time it is checked, and never again.
			if(resetFractionDisplay==true){
				if(fd>1000){
					if(displayAsDecimal==false && !editable){
						resetFractionDisplay = false;
						this.displayAsDecimal=true;
						UpdateCurrentValueFormattedString();
					}
				}
			}		
		}


		/// <summary>
		/// Updates the value of this quantity based on its current unit
		/// definition. This method recalculates the currentValue and
		/// formatted value.
		/// </summary>
		private void UpdateCurrentValue(){

			// NaN is turned into 0 before any conversion, so an invalid result displays as zero.
			if(Double.IsNaN(siValue)==true){siValue=0;}
			if(siValue.ToString()=="NaN"){siValue=0;}

			if(unitDefinition==null){
				currentValue = siValue;
			}else if(unitDefinition.QuantityType.Name=="Temperature"){
				// SI temperatures are kelvin. 300 K gives 26.85 °C, 540 °R and (300*9/5)-459.67 =
				// 80.33 °F.
				switch(unitDefinition.Symbol){
					case "°C":
						currentValue = siValue - 273.15;
						break;
					case "°R":
						currentValue = siValue * 9 / 5;
						break;
					case "°F":
						currentValue = (siValue * 9 / 5) - 459.67;
						// Rounding error near zero would otherwise show as a tiny exponent value
						// instead of 0.
						if(Math.Abs(currentValue)<.0000000000001){currentValue=0;}
						break;
					default:
						currentValue = siValue;
						break;
				}
			}else{
				// Infinity is replaced by a finite extreme so the formatting code always receives
				// a number. With a negative factor the current value is clamped instead, and SI is
				// derived from it.
				if(Double.IsPositiveInfinity(siValue)){
					if(this.unitDefinition.Factor<0){
						this.currentValue = Double.MaxValue;
						this.siValue = this.currentValue * this.unitDefinition.Factor;
					}else{
						this.siValue = Double.MaxValue;
						this.currentValue = this.siValue / this.unitDefinition.Factor;
					}
				
				}else if(Double.IsNegativeInfinity(siValue)){
					if(this.unitDefinition.Factor<0){
						this.currentValue = Double.MinValue;
						this.siValue = this.currentValue * this.unitDefinition.Factor;
					}else{
						this.siValue = Double.MinValue;
						this.currentValue = this.siValue / this.unitDefinition.Factor;
					}
				}else{
					this.currentValue = this.siValue / this.unitDefinition.Factor;
				}
			}

			if(this.editable){
				UpdateCurrentValueEditString();
			}else{
				UpdateCurrentValueFormattedString();
			}
			
			ResetFractionDisplay();
		}

		/// <summary>
		/// Updates the string to represent this dimensional values current value in
		/// "formatted" form, i.e. for fractional inches, convert a decimal value into
		/// a fractional value. Example: .25 displayed as '1/4'.
		/// </summary>
		public void UpdateCurrentValueFormattedString(){
			
			string unit = "";
			string qt = "";
			if(unitDefinition!=null){
				unit = unitDefinition.Symbol;
				qt = unitDefinition.QuantityType.Name;
			}

			string str = MathSpecial.ConvertDoubleToDisplayString(currentValue,unit,qt,this.displayAsDecimal,false,ref fd);

			// A nonzero divisor means this value is a quotient shown as a fraction. The fraction
			// string is rounded, so it is parsed back to find how much the display dropped. That
			// difference, times the divisor, is the remainder carried into a separate value.
			if(this.divisor!=0 && !this.displayAsDecimal){
				// We have to round DOWN, which means we have an incomging remainder 

				double dtemp = MathSpecial.ConvertDisplayStringToDouble(str,unit,false,ref fd,this.editable);

				if(dtemp!=this.currentValue){
					double remainder = (this.currentValue - dtemp) * this.divisor;
					
					double mod = 0;

					// The tolerance is half of one fraction step, in current units. With fd=16 it
					// is 1/32 = 0.03125. For feet the step is an inch fraction, so it is
					// 1/(16*2*12) = 1/384.
					switch(unit){
						case "ft":
							mod = (double)1/(fd*2*12);
							break;
						default:
							mod = (double)1/(fd*2);
							break;
					}

					if(Math.Abs(remainder)>mod){
						// Copy(false) starts with divisor 0, so formatting the remainder never
						// builds a remainder of its own.
						numeratorRemainder = this.Copy(false);
						numeratorRemainder.fd = numeratorRemainder.fd * 2;
						if(numeratorRemainder.fd<this.GetDefaultFractionDenominator()){
							numeratorRemainder.fd = this.GetDefaultFractionDenominator();
						}
						numeratorRemainder.SetValueForCurrentUnits(remainder,true);
						numeratorRemainder.DisplayAsDecimal = false;
						numeratorRemainder.Editable = false;
					}
				}
				
			}

			// remove X0 only for display, not edit
			if(str.Length - 2 > 0){
				if(!editable){
					if(str.Substring(str.Length-2,2)=="X0"){
						str = str.Substring(0,str.Length-2);
					}
				}
			}

			this.currentValueFormattedString = str;
			ResetFractionDisplay();
		}

		/// <summary>
		/// Updates the string to represent this dimensional value in its
		/// editable form, i.e. for fractional inches, upper precision is used 
		/// rather than denominators of 16.
		/// </summary>
		private void UpdateCurrentValueEditString(){
			string unit = "";
			string qt = "";
			if(unitDefinition != null){
				unit = unitDefinition.Symbol;
				qt = unitDefinition.QuantityType.Name;
			}

			string str = MathSpecial.ConvertDoubleToDisplayString(currentValue,unit,qt,this.displayAsDecimal,true,ref fd);
	
			switch(unitDefinition.Symbol.ToLower()){
				case "bin":
				case "oct":
				case "hex":
					str = str; break;
				default:
					if(this.displayAsDecimal){
						if(str.IndexOf("X")>0){
							str = str;
						}else{
							// show a plain 0 for zero values
							if(Convert.ToDouble(str)==0){
								str = "0"; break;
							}
						}
					}else{
						// In unit format the parts between separators are trimmed from the right
						// while they are zero. For feet, "5.0.0" becomes "5.0" and then "5". A
						// last part equal to the default denominator is also dropped.
						string[] arr = str.Split(App.NumberDecimalSeparator.ToCharArray());
						string last = arr[arr.Length-1];
						if(last=="0" || last=="000" || last==this.GetDefaultFractionDenominator().ToString()){
							str = str.Substring(0,str.Length-(last.Length+1));

							if(arr.Length>2){
								last = arr[arr.Length-2];
								if(last=="0" || last=="000"){
									str = str.Substring(0,str.Length-(last.Length+1));

									if(str.Length>2 && arr.Length>3){
										last = arr[arr.Length-3];
										if(last=="0"){
											str = str.Substring(0,str.Length-(last.Length+1));
										}
									}
								
								}
							}
						}
						if(str==""){
							str = "0";
						}
					}
					break;
			}
			
			// remove trailing zeros after the decimal
			if(displayAsDecimal){
				str = RemoveZerosAfterDecimal(str);
			}

			numberOfDigits = str.Length;
			// A trailing X is an exponent with no digits yet. It is dropped for display, but
			// numberOfDigits was already counted with it.
			if(str.Substring(str.Length-1,1)=="X"){
				str = str.Substring(0,str.Length-1);
				
				//--- trim trailing zeros
				if(str.IndexOf(App.NumberDecimalSeparator)>0){
					while(!(str.Substring(str.Length-1,1)!="0")){
						str = str.Substring(0,str.Length - 1); 
					}
				}
			}else{
				// Each collapse of "00X" to "0X" removes one digit from the count.
				while(str.IndexOf("00X")>0){
					str = str.Replace("00X","0X");numberOfDigits--;
				}
			}
			
			

			currentValueEditString = str;						


			// appendAfterExp tells AppendDigit that further input belongs to the exponent. E is a
			// hex digit, so hex never sets it.
			if(unitDefinition.Symbol.ToLower()!="hex"){
				if(str.IndexOf("E")>0 || str.IndexOf("X")>0){
					numberOfDigits--;
					appendAfterExp = true;
				}else{
					appendAfterExp = false;
				}
			}else{
				appendAfterExp = false;
			}

			// numberOfDigits counts digits only, so separators and signs are subtracted. A sign at
			// index 0 is not subtracted, because the loop only looks at positions above 0.
			int pos = str.IndexOf(App.NumberDecimalSeparator);
			while(pos>0){
				numberOfDigits--;
				pos = str.IndexOf(App.NumberDecimalSeparator,pos+1);
			}

			pos = str.IndexOf(App.NegativeSign);
			while(pos>0){
				numberOfDigits--;
				pos = str.IndexOf(App.NegativeSign,pos+1);
			}

			ResetFractionDisplay();
		}

		/// <summary>
		/// Takes a string and removes trailing zeros after the decimal
		/// </summary>
		private string RemoveZerosAfterDecimal(string source){
			string s = source;
			if(s.IndexOf(App.NumberDecimalSeparator)>0){
				// For example, "12.500" becomes "12.5" and "3.000" becomes "3". At most one
				// separator is removed, and the string never drops below one character. Strings
				// with no separator past index 0 are returned unchanged.
				while(s.Substring(s.Length-1,1)=="0" || s.Substring(s.Length-1,1) == App.NumberDecimalSeparator){
					bool breakVal = (s.Substring(s.Length-1,1)==App.NumberDecimalSeparator);
					s = s.Substring(0,s.Length-1);
					//for whole numbers
					if(breakVal==true || s.Length==1 ){
						break;
					}
				}
			}
			return s;
		}

		/// <summary>
		/// Updates the string that represents the display string for the
		/// units in this dimensional value.
		/// </summary>
		private void UpdateCurrentUnitsString(){
			if(unitDefinition==null){
				currentUnitString = BuildBaseUnitsFromDimensions();
			}else if(unitDefinition.Symbol=="deg" && this.displayAsDecimal==false){
				currentUnitString = "DMS";
			}else{
				currentUnitString = unitDefinition.Symbol;
			}
			// A dimensionless value shows no unit label.
			if(currentUnitString=="DEC"){currentUnitString="";}

		}

		/// <summary>
		/// This is a support method used when the current unit definition is null.
		/// </summary>
		private string BuildBaseUnitsFromDimensions(){
			double numerator = 0;
			double denominator = 0;
			string num = "";
			string denom = "";
			// Only the first nine dimensions are turned into symbols. The tenth is ignored here.
			for(int i=0;i<9;i++){
				if(dimensions[i]>0){
					numerator++;
					if(num.Length>0){num = num + " ";}
					num = num + Enums.Names.GetBaseUnitSymbol((Enums.Dimensions)i,Enums.UnitSymbolType.Base);
					if(dimensions[i]==1){
						num = num + "";
					}else{
						num = num + "^" + dimensions[i].ToString() + "^ ";
					}
				}
				if(dimensions[i]<0){
					denominator++;
					if(denom.Length>0){denom = denom + " ";}
					denom = denom + Enums.Names.GetBaseUnitSymbol((Enums.Dimensions)i,Enums.UnitSymbolType.Base);
					if(dimensions[i]==-1){
						denom = denom + "";
					}else{
						denom = denom + "^" + dimensions[i].ToString() + "^";
					}
				}
			}
			// For example, +1 in one dimension and -2 in another gives "a/b^-2^". Several factors
			// are wrapped in parentheses. "DEC" means dimensionless and is shown as empty.
			if(numerator==0 && denominator==0){
				return "DEC";
			}
			string ret = "";
			if(numerator==0){
				ret = "1";
			}else if(numerator>1){
				ret = "(" + num + ")";
			}else{
				ret = num;
			}
			if(denominator==0){
				return ret;
			}
			ret = ret + "/";
			if(denominator>1){
				ret = ret + "(" + denom + ")";
			}else{
				ret = ret + denom;
			}
			return ret;
		}

		/// <summary>
		/// Resets the value of this dimensional value to 0.
		/// </summary>
		public void ResetValue(bool thisIsAClearAction){
			editable = true;
			appendAfterExp = false;
			currentValueEditString = "0";
			numberOfDigits = 0;
			ClearRemainder();
			currentValue = 0;
			siValue = 0;
			// The denominator comes from FractionDenominator here, not from
			// OtherFractionDenominator as in the field initializer.
			this.fd = App.Settings.FractionDenominator;
			
			if(App.Settings.ResetUnitToDefaultOnClear){
				if(thisIsAClearAction==true){
					// The unit returns to the Number/DEC unit only for an explicit clear, and only
					// when the setting asks for it.
					SetUnitsForCurrentValue(App.QuantityTypes["Number"].UnitDefinitions["DEC"]);
				}
			}
			if(unitDefinition!=null && unitDefinition.QuantityType.Name=="Temperature"){
				switch(unitDefinition.Symbol){
					case "°F":
						// Zero in °F or °C is not zero kelvin. 255.3722 K gives 0 °F, and 273.15 K
						// gives 0 °C. Setting it through SIValue recomputes the strings and raises
						// ValueChanged.
						this.SIValue = 255.3722222222222;
						break;
					case "°C":
						this.SIValue = 273.15;
						break;
					default:break;
				}
			}
		}

		/// <summary>
		/// Sets units for this value.
		/// </summary>
		public void SetUnitsForCurrentValue(UnitDefinition newUD){
			// The comparison is by reference. Passing the unit already held returns at once, and
			// no strings or denominator are refreshed.
			if(unitDefinition!=newUD){
				unitDefinition = newUD;
				
				UpdateDimensions();

				displayAsDecimal = App.Settings.GetInitDecimalDisplayForNewDV(newUD.Symbol);

				if(newUD!=null){
					if(newUD.QuantityType.Name=="Temperature"){
						switch(newUD.Symbol){
							// The current number is kept and SI is recomputed from it, so the
							// figure on screen stays the same and its unit changes. For example, 5
							// with a factor of 0.3048 gives an SI value of 1.524.
							case "°C":
								siValue = currentValue + 273.15;
								break;
							case "°R":
								siValue = currentValue * 5 / 9;
								break;
							case "°F":
								siValue = (currentValue + 459.67) * 5 / 9;
								if(siValue<.0000000000001){siValue=0;}
								break;
							default:
								siValue = currentValue;
								break;
						}
					}else{
						siValue = currentValue * newUD.Factor;
					}
				}

				UpdateCurrentUnitsString();
				UpdateFractionDenominator();

				if(this.editable==false){
					UpdateCurrentValueFormattedString();
				}else{
					UpdateCurrentValueEditString();
				}
			}
		}

		public int GetDefaultFractionDenominator(){
			if(unitDefinition!=null){
				switch(unitDefinition.Symbol.ToLower()){
					case "ft":
					case "in":
						return App.Settings.FractionDenominator;
				}
				return App.Settings.OtherFractionDenominator;
			}

			return App.Settings.OtherFractionDenominator;

		}
			
		/// <summary>
		/// Updates the fraction denominator of this dimensional value based
		/// on its current dimensions and type.
		/// </summary>
		public void UpdateFractionDenominator(){
			if(unitDefinition!=null){
				switch(unitDefinition.Symbol.ToLower()){
					case "ft":
					case "in":
						fd=App.Settings.FractionDenominator;
						return;
				}
				fd=App.Settings.OtherFractionDenominator;
				return;
			}
			fd=App.Settings.OtherFractionDenominator;
		}


		/// <summary>
		/// Setting the value of this value for the current units 
		/// type.
		/// </summary>		
		public void SetValueForCurrentUnits(double val,bool reset){

			// The carried remainder must be read before ResetValue runs, because ResetValue calls
			// ClearRemainder and sets it to null. It is only added when the value is shown as a
			// fraction.
			if(numeratorRemainder!=null ){
				if(displayAsDecimal==false){
					val = val + numeratorRemainder.CurrentValue;
				}
			}

			if(reset){ResetValue(false);}

			if(unitDefinition==null){
				siValue = val;
			}else if(unitDefinition.QuantityType.Name=="Temperature"){
				switch(unitDefinition.Symbol){
					case "°C":
						siValue = val + 273.15;
						break;
					case "°R":
						siValue = val * 5 / 9;
						break;
					case "°F":
						siValue = (val + 459.67) * 5 / 9;
						if(Math.Abs(siValue)<.0000000000001){siValue=0;}
						break;
					default:
						siValue = val;
						break;
				}
			}else{
				// currentValue is stored as given, and SI is derived from it with the same
				// conversions used in reverse by UpdateCurrentValue.
				siValue = val * unitDefinition.Factor;
			}

			this.currentValue = val;
			if(reset){
				UpdateCurrentValueEditString();
				UpdateCurrentValueFormattedString();
			}
			OnChange(new EventArgs());
		}

		/// <summary>
		/// Clears the remainder (fractional) part of the value.
		/// This is usually a result of a standard deviation and
		/// using a fractional display type.
		/// </summary>
		public void ClearRemainder(){
			divisor=0;
			divisorSIValue=0;
			numeratorRemainder=null;		
		}

		/// <summary>
		/// Appends a character to the editable part of this value.
		/// </summary>
		public void AppendDigit(string digit){
			if(this.editable){
				// Cleared first, because SetValueForCurrentUnits below would otherwise add an old
				// remainder to the newly typed number.
				ClearRemainder();
				string str = this.currentValueEditString;

				System.Text.StringBuilder s = new System.Text.StringBuilder(str);
				int pos = str.IndexOf("X");

				if(digit==App.NumberDecimalSeparator){digit = "DECIMAL";}
				if(digit==App.NegativeSign){digit = "NEGATIVE";}

				switch(digit){
					case "NEGATIVE":{
						digit = App.NegativeSign;
						//--- negative
					
						if(this.appendAfterExp==false){
							// Before an exponent the leading sign is toggled. After an exponent
							// the sign right after X is toggled, and appended if the exponent is
							// still empty.
							char c = s[0];
							if(c.ToString()==App.NegativeSign){
								s.Remove(0,1);
							}else{
								s.Insert(0,App.NegativeSign);
							}
						}else{
							if(s.Length>pos + 1){
								char c = s[pos+1];
								if(c.ToString()==App.NegativeSign){
									s.Remove(pos+1,1);
								}else{
									s.Insert(pos+1,App.NegativeSign);
								}
							}else{
								s.Append(App.NegativeSign);
							}
						}
						break;
					}
					case "X":{
						//exit if already appended
						if(appendAfterExp){
							break;
						}
				
						switch(unitDefinition.Symbol.ToLower()){
							case "bin": case "oct": case "hex": break;
							default:
								if(this.displayAsDecimal){
									// Starting an exponent on an empty or zero mantissa gives
									// "1X", so the number never becomes zero times a power.
									// Exponents are only offered in decimal display and for
									// non-radix units.
									if(numberOfDigits == 0){
										if(s.Length>0){
											s.Remove(0,1);
										}
										s.Append("1");
										numberOfDigits++;
									}else if(s.Length == 1){
										char c = s[0];
										if(c.ToString()=="0"){
											s[0] = Convert.ToChar("1");
											numberOfDigits=1;
										}
									}
									appendAfterExp = true;
									s.Append("X");
									numberOfDigits++;
								}
								break;
						}
						break;
					}
				
					//--- decimal
					case "DECIMAL":{
					
						digit = App.NumberDecimalSeparator;
						
						if(this.appendAfterExp == false){


							//--- count how many decimals we can display
							int decimalsOk = 0;
							// decimalsOk is the most separators this unit allows in its current
							// display mode. A new separator is added only while fewer are present,
							// counted as parts minus one.
							switch(unitDefinition.Symbol.ToLower()){
								case "bin": case "oct": case "hex": break;
								case "s":
									decimalsOk = decimalsOk + 1;
									if(this.displayAsDecimal==false){
										if(App.Settings.DisplayMillisecondsOnTimeValues==false){
											decimalsOk--;
										}
									}
									break;
								case "hr": case "deg": case "ft":
									decimalsOk = decimalsOk + 1;
									if(this.displayAsDecimal==false){
										decimalsOk = decimalsOk + 2;
										if(unitDefinition.Symbol.ToLower()=="hr"){
										
											if(App.Settings.DisplayMillisecondsOnTimeValues==false){
												decimalsOk--;
											}
										}
										if(unitDefinition.Symbol.ToLower()=="deg"){
											if(App.Settings.DisplayMillisecondsOnDegreesValues==false){
												decimalsOk--;
											}
										}
									
									}
									break;
								default:
									decimalsOk = decimalsOk + 1;
									if(this.displayAsDecimal==false){
										decimalsOk = decimalsOk + 1;
										if(unitDefinition.Symbol.ToLower()=="min"){
											if(App.Settings.DisplayMillisecondsOnTimeValues==false){
												decimalsOk--;
											}
										}
									}
									break;
							}
							if(decimalsOk>str.Split(App.NumberDecimalSeparator.ToCharArray()).Length-1){
								if(this.numberOfDigits>0){
									char c = s[s.Length-1];
									if(c.ToString()==App.NumberDecimalSeparator){// 0. didn't get a zero in there!
										s.Append("0");
										numberOfDigits++;
									}
									s.Append(App.NumberDecimalSeparator);
								}else{

									if(s.Length==0){s.Append("0");}

									numberOfDigits++;
									s.Append(App.NumberDecimalSeparator);
								}
							}
						}else{
							//we appended an x, check to see if there's a decimal after the x anywhere
							string s2 = str.Substring(pos+1);
							if(s2.Length>0){
								if(s2.IndexOf(App.NumberDecimalSeparator)<0){
									s.Append(App.NumberDecimalSeparator);
								}
							}else{
								s.Append("0");numberOfDigits++;
								s.Append(App.NumberDecimalSeparator);
							}
						}
						break;
					}
					case "0":
						//--- 0 allowed only if not first character or 
						//--- if character before is not a zero and there is a decimal point
					
						if(this.numberOfDigits>=12){
							break;
						}
						if(this.appendAfterExp==false){
							if(s.Length==0){
								s.Append(digit);
								this.numberOfDigits = 1;
							}else{
						
								// A zero is always accepted after a separator. Before one, it is
								// refused when the number already starts with 0, so "00" never
								// forms.
								if(str.IndexOf(App.NumberDecimalSeparator)>0){
									s.Append(digit);
									numberOfDigits++;
								}else{
									char c = s[0];
									if(c.ToString()!="0"){
										s.Append(digit);
										numberOfDigits++;
									}
								}
							}
						}else{
							string s2 = str.Substring(pos+1);
							// In the exponent a zero is appended only when digits exist and the
							// first one is not 0.
							if(s2.Length>0){
								if(s2.Substring(0,1) != "0"){
									s.Append("0");
									numberOfDigits++;
								}
							}
						}
						break;
					case "1":
						if(this.numberOfDigits>=12){
							break;
						}
						//--- weeds out 0123 patterns
						if(s.Length==1){
							char c = s[0];
							if(c.ToString()=="0"){
								s.Remove(0,1);
								numberOfDigits = 0;
							}
						}
						s.Append(digit);
						numberOfDigits++;
						break;
					case "2":
					case "3":
					case "4":
					case "5":
					case "6":
					case "7":
						// 2 to 7 are refused for the BIN unit. 8 and 9 are also refused for octal,
						// and the letters A to F are accepted only for hex.
						if(this.numberOfDigits>=12 || this.unitDefinition.Symbol=="BIN"){break;}
						//--- weeds out 0123 patterns
						if(s.Length==1){
							char c = s[0];
							if(c.ToString()=="0"){
								s.Remove(0,1);
								numberOfDigits = 0;
							}
						}
						s.Append(digit);
						numberOfDigits++;
						break;
					case "8":
					case "9":
						if(this.numberOfDigits>=12 || 
							this.unitDefinition.Symbol.ToLower()=="bin" || 
							this.unitDefinition.Symbol.ToLower()=="oct"){break;}
						//--- weeds out 0123 patterns
						if(s.Length==1){
							char c = s[0];
							if(c.ToString()=="0"){
								s.Remove(0,1);
								numberOfDigits = 0;
							}
						}
						s.Append(digit);
						numberOfDigits++;
						break;
					case "A":
					case "B":
					case "C":
					case "D":
					case "E":
					case "F":
						//--- letters allowed only with hex
						if(this.numberOfDigits>=12){
							break;
						}
						if(unitDefinition.Symbol.ToLower()=="hex"){
							//--- weeds out 0123 patterns
							if(s.Length==1){
								char c = s[0];
								if(c.ToString()=="0"){
									s.Remove(0,1);
									numberOfDigits = 0;
								}
							}
							s.Append(digit);
							numberOfDigits++;
						}
						break;
					default:
						break;
				}
				currentValueEditString = s.ToString();
				// Passing false for reset keeps the edit string exactly as typed, trailing zeros
				// and separators included, instead of rebuilding it from the parsed number.
				SetValueForCurrentUnits(MathSpecial.ConvertDisplayStringToDouble(this.currentValueEditString,this.unitDefinition.Symbol,this.displayAsDecimal,ref this.fd, this.editable),false);
			}
		}
		
		/// <summary>
		/// Removes a digit from the editable part of this value.
		/// </summary>
		public void RemoveDigit(){
			
			if(this.editable){
				ClearRemainder();
				string str = this.currentValueEditString;

				System.Text.StringBuilder s = new System.Text.StringBuilder(str);
				int pos = str.IndexOf("X");

				string rightChar = s[s.Length-1].ToString();
				// Only real digits lower the digit count. Removing X ends exponent entry.
				if(rightChar!=App.NumberDecimalSeparator && rightChar!=App.NegativeSign){
					if(rightChar=="X"){
						appendAfterExp=false;
					}else{
						this.numberOfDigits--;
					}
				}

				s.Remove(s.Length-1,1);
				currentValueEditString = s.ToString();
				// Removing the last character leaves "0", never an empty edit string.
				if(currentValueEditString==""){
					currentValueEditString = "0";
				}
				
				SetValueForCurrentUnits(MathSpecial.ConvertDisplayStringToDouble(currentValueEditString,unitDefinition.Symbol,displayAsDecimal,ref fd, editable),false);
				
			}
		}
	}
}
