using System;
using System.ComponentModel;

namespace VeltaDex.GUIControls
{
	/// <summary>
	/// Keeps the entered value and a rounded copy apart; Value reads the rounded copy, while writes
	/// go through RawValue so range checks and rounding always apply.
	/// </summary>
	public class RoundingNumericTextBox : NumericTextBox
	{
		protected int decimalPlaces;
		protected double roundedValue;

		
		public RoundingNumericTextBox()
		{
		}
		
		
		[Browsable(false)]
		public override double Value
		{
			get { return this.roundedValue; }
			set { this.RawValue = value; }
		}
		
		#region Properties
		[Category("Data")]
		[Description("The value of the RoundingNumericTextBox before rounding.")]
		public virtual double RawValue
		{
			get { return this.numericValue; }
			set
			{
				// Values outside minimum..maximum throw and leave both stored values, the text and
				// listeners untouched.
				if(value >= this.minimum && value <= this.maximum)
				{
					this.numericValue = value;
					
					// If DecimalPlaces is -1, that means rounding is disabled, so we set
					// roundedValue to value with no rounding.
					if(this.decimalPlaces > -1)
					{
						// If DecimalPlaces is nonnegative, we round the value.
						this.roundedValue = Math.Round(this.numericValue, this.decimalPlaces);
						
						// But if the rounding pushes the value outside the acceptable range,
						// we round the raw value toward the range instead.
						if(this.roundedValue > this.maximum)
						{
							// Example: maximum 2.345, two places: 2.345 rounds to 2.35, which is
							// above maximum, so the raw value is rounded down to 2.34.
							double power = Math.Pow(10, this.decimalPlaces);
							this.roundedValue = Math.Floor(this.numericValue * power) / power;
						}
						else if(this.roundedValue < this.minimum)
						{
							double power = Math.Pow(10, this.decimalPlaces);
							this.roundedValue = Math.Ceiling(this.numericValue * power) / power;
						}
					}
					else
					{
						this.roundedValue = value;
					}
					
					// The text shows the rounded value, not the raw one, so the box displays what
					// Value returns.
					GUITools.ControlSetText(this, this, this.roundedValue.ToString());
					this.FireValueChangedEvent();
				}
				else if(value < this.minimum)
				{
					throw new ArgumentOutOfRangeException("Attempted to set RawValue below minimum.");
				}
				else if(value > this.maximum)
				{
					throw new ArgumentOutOfRangeException("Attempted to set RawValue above maximum.");
				}
			}
		}
		
		[Category("Data")]
		[Description("Indicates the number of decimal places to display.  Setting this to -1 will disable rounding.")]
		public virtual int DecimalPlaces
		{
			get { return this.decimalPlaces; }
			set
			{
				// Any negative input is stored as -1, the single value that turns rounding off.
				if(value < 0)
				{
					this.decimalPlaces = -1;
				}
				else if(value > 15)
				{
					// Capped at 15 because Math.Round rejects more than 15 digits for doubles.
					this.decimalPlaces = 15;
				}
				else
				{
					this.decimalPlaces = value;
				}
			}
		}
		#endregion
	}
}
