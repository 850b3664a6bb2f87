/*
 * Defines a double-to-double conversion delegate and a virtual Convert that applies one, so
 * subclasses can intercept every conversion.
 */
using System;

namespace VeltaDex.GUIControls
{
	public abstract class UnitConversionRoundingNumericTextBox : RoundingNumericTextBox
	{
		protected delegate double Conversion(double input);
		
		
		public UnitConversionRoundingNumericTextBox()
		{
		}
		
		
		protected virtual double Convert(UnitConversionRoundingNumericTextBox.Conversion conversion, double input)
		{
			return conversion(input);
		}
	}
}
