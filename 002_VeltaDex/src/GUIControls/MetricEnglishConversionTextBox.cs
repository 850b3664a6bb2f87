/*
 * Keeps a rounded numeric text box's value in one of three length units and lets callers switch
 * that unit or exchange values given in another unit. Setting Units goes through ConvertUnits,
 * which picks the From method for the current unit; that method converts maximum, minimum and raw
 * value, and the results replace the stored ones together. SetFromUnits converts an incoming
 * number into the current unit before storing it, and GetInUnits converts the stored rounded value
 * out. Every conversion passes one of six delegate fields to the inherited Convert.
 */
using System;
using System.ComponentModel;
using VeltaDex.Global;

namespace VeltaDex.GUIControls
{
	public class MetricEnglishConversionTextBox : UnitConversionRoundingNumericTextBox
	{
		/// <summary>
		/// Inches is explicitly 0, so default(ConversionUnits) is Inches, matching the
		/// constructor's starting unit.
		/// </summary>
		public enum ConversionUnits
		{
			Inches = 0,
			Centimeters,
			Millimeters
		}
		
		
		/// <summary>
		/// Unit in which minimum, maximum, the raw value and the shown text are expressed; only
		/// ConvertUnits changes it after construction.
		/// </summary>
		protected ConversionUnits units;
		
		/// <summary>
		/// One delegate per ordered pair of units, each taking a value in the first unit and
		/// returning it in the second; being protected fields, a subclass can replace them.
		/// </summary>
		protected UnitConversionRoundingNumericTextBox.Conversion inchesToCentimeters;
		protected UnitConversionRoundingNumericTextBox.Conversion inchesToMillimeters;
		protected UnitConversionRoundingNumericTextBox.Conversion centimetersToInches;
		protected UnitConversionRoundingNumericTextBox.Conversion centimetersToMillimeters;
		protected UnitConversionRoundingNumericTextBox.Conversion millimetersToInches;
		protected UnitConversionRoundingNumericTextBox.Conversion millimetersToCentimeters;
		
		
		public MetricEnglishConversionTextBox()
		{
			this.units = ConversionUnits.Inches;
			
			this.inchesToCentimeters = delegate(double input) { return MathUtils.InchesToCentimeters(input); };
			this.inchesToMillimeters = delegate(double input) { return MathUtils.InchesToMillimeters(input); };
			this.centimetersToInches = delegate(double input) { return MathUtils.CentimetersToInches(input); };
			// The metric pairs scale by 10 inline, e.g. 2.5 cm becomes 25 mm and back to 2.5 cm;
			// the inch pairs defer to MathUtils.
			this.centimetersToMillimeters = delegate(double input) { return input * 10.0; };
			this.millimetersToInches = delegate(double input) { return MathUtils.MillimetersToInches(input); };
			this.millimetersToCentimeters = delegate(double input) { return input / 10.0; };
		}
		
		
		/// <summary>
		/// Re-expresses bounds and raw value in targetUnits; the current unit does nothing. The raw
		/// value, not the rounded Value, is converted, so the new unit's rounding is applied once
		/// to the unrounded number.
		/// </summary>
		protected void ConvertUnits(ConversionUnits targetUnits)
		{
			if(targetUnits != this.units)
			{
				double convertedMax = 0.0;
				double convertedMin = 0.0;
				double convertedRawValue = 0.0;
				
				switch(this.units)
				{
					case ConversionUnits.Inches:
						this.FromInches(targetUnits, ref convertedMax, ref convertedMin, ref convertedRawValue);
						break;
					
					case ConversionUnits.Centimeters:
						this.FromCentimeters(targetUnits, ref convertedMax, ref convertedMin, ref convertedRawValue);
						break;
					
					case ConversionUnits.Millimeters:
						this.FromMillimeters(targetUnits, ref convertedMax, ref convertedMin, ref convertedRawValue);
						break;
				}
				
				// Bounds are replaced before RawValue because its setter throws
				// ArgumentOutOfRangeException outside minimum and maximum. Example: range 0 to 10
				// cm with raw value 5 cm switched to millimeters gives 0 to 100 and 50; assigning
				// 50 while maximum was still 10 would throw.
				this.units = targetUnits;
				this.minimum = convertedMin;
				this.maximum = convertedMax;
				this.RawValue = convertedRawValue;
			}
		}
		
		
		/// <summary>
		/// Writes the inch-to-target results into the ref outputs; the Inches case leaves them
		/// untouched, which ConvertUnits never reaches since it only passes a different unit.
		/// </summary>
		protected virtual void FromInches(ConversionUnits conversion, ref double convertedMax,
										  ref double convertedMin, ref double convertedRawValue)
		{
			switch(conversion)
			{
				case ConversionUnits.Inches:
					return;
				
				case ConversionUnits.Centimeters:
					convertedMax = this.Convert(this.inchesToCentimeters, this.maximum);
					convertedMin = this.Convert(this.inchesToCentimeters, this.minimum);
					convertedRawValue = this.Convert(this.inchesToCentimeters, this.RawValue);
					break;
				
				case ConversionUnits.Millimeters:
					convertedMax = this.Convert(this.inchesToMillimeters, this.maximum);
					convertedMin = this.Convert(this.inchesToMillimeters, this.minimum);
					convertedRawValue = this.Convert(this.inchesToMillimeters, this.RawValue);
					break;
			}
		}
		
		
		protected virtual void FromCentimeters(ConversionUnits conversion, ref double convertedMax,
											   ref double convertedMin, ref double convertedRawValue)
		{
			switch(conversion)
			{
				case ConversionUnits.Inches:
					convertedMax = this.Convert(this.centimetersToInches, this.maximum);
					convertedMin = this.Convert(this.centimetersToInches, this.minimum);
					convertedRawValue = this.Convert(this.centimetersToInches, this.RawValue);
					break;
				
				case ConversionUnits.Centimeters:
					return;
				
				case ConversionUnits.Millimeters:
					convertedMax = this.Convert(this.centimetersToMillimeters, this.maximum);
					convertedMin = this.Convert(this.centimetersToMillimeters, this.minimum);
					convertedRawValue = this.Convert(this.centimetersToMillimeters, this.RawValue);
					break;
			}
		}
		
		
		protected virtual void FromMillimeters(ConversionUnits conversion, ref double convertedMax,
											   ref double convertedMin, ref double convertedRawValue)
		{
			switch(conversion)
			{
				case ConversionUnits.Inches:
					convertedMax = this.Convert(this.millimetersToInches, this.maximum);
					convertedMin = this.Convert(this.millimetersToInches, this.minimum);
					convertedRawValue = this.Convert(this.millimetersToInches, this.RawValue);
					break;
				
				case ConversionUnits.Centimeters:
					convertedMax = this.Convert(this.millimetersToCentimeters, this.maximum);
					convertedMin = this.Convert(this.millimetersToCentimeters, this.minimum);
					convertedRawValue = this.Convert(this.millimetersToCentimeters, this.RawValue);
					break;
				
				case ConversionUnits.Millimeters:
					return;
			}
		}
		
		
		/// <summary>
		/// Converts input from inputUnits into the current unit and stores it; assigning Value
		/// passes through RawValue, which range-checks and rounds it and throws when out of range.
		/// </summary>
		public virtual void SetFromUnits(ConversionUnits inputUnits, double input)
		{
			double convertedInput = 0.0;
			if(this.units == inputUnits)
			{
				convertedInput = input;
			}
			else
			{
				switch(inputUnits)
				{
					case ConversionUnits.Inches:
						if(this.units == ConversionUnits.Centimeters)
						{
							convertedInput = this.Convert(this.inchesToCentimeters, input);
						}
						else if(this.units == ConversionUnits.Millimeters)
						{
							convertedInput = this.Convert(this.inchesToMillimeters, input);
						}
						break;
					
					case ConversionUnits.Centimeters:
						if(this.units == ConversionUnits.Inches)
						{
							convertedInput = this.Convert(this.centimetersToInches, input);
						}
						else if(this.units == ConversionUnits.Millimeters)
						{
							convertedInput = this.Convert(this.centimetersToMillimeters, input);
						}
						break;
					
					case ConversionUnits.Millimeters:
						if(this.units == ConversionUnits.Inches)
						{
							convertedInput = this.Convert(this.millimetersToInches, input);
						}
						else if(this.units == ConversionUnits.Centimeters)
						{
							convertedInput = this.Convert(this.millimetersToCentimeters, input);
						}
						break;
				}
			}
			
			this.Value = convertedInput;
		}
		
		
		/// <summary>
		/// Returns the rounded Value expressed in outputUnits without re-rounding, e.g. a rounded
		/// 2.5 cm read as millimeters gives 25.
		/// </summary>
		public virtual double GetInUnits(ConversionUnits outputUnits)
		{
			if(this.units == outputUnits)
			{
				return this.Value;
			}
			else
			{
				switch(outputUnits)
				{
					case ConversionUnits.Inches:
						if(this.units == ConversionUnits.Centimeters)
						{
							return this.Convert(this.centimetersToInches, this.Value);
						}
						else if(this.units == ConversionUnits.Millimeters)
						{
							return this.Convert(this.millimetersToInches, this.Value);
						}
						break;
					
					case ConversionUnits.Centimeters:
						if(this.units == ConversionUnits.Inches)
						{
							return this.Convert(this.inchesToCentimeters, this.Value);
						}
						else if(this.units == ConversionUnits.Millimeters)
						{
							return this.Convert(this.millimetersToCentimeters, this.Value);
						}
						
						break;
					
					case ConversionUnits.Millimeters:
						if(this.units == ConversionUnits.Inches)
						{
							return this.Convert(this.inchesToMillimeters, this.Value);
						}
						else if(this.units == ConversionUnits.Centimeters)
						{
							return this.Convert(this.centimetersToMillimeters, this.Value);
						}
						
						break;
				}
				
				// Reached only when outputUnits or the current unit is not one of the three named
				// members, such as an integer cast to the enum.
				return 0.0;
			}
		} 
		
		
		#region Properties
		[Category("Data")]
		public MetricEnglishConversionTextBox.ConversionUnits Units
		{
			get { return this.units; }
			// A different unit rescales the stored bounds and value rather than reinterpreting the
			// existing numbers in the new unit.
			set
			{
				if(value != this.units)
				{
					this.ConvertUnits(value);
				}
			}
		}
		#endregion
	}
}
