using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace VeltaDex.GUIControls
{
    /// <summary>
    /// TextBox that accepts numeric keys only and takes its text into Value when validated.
    /// Minimum and maximum bound the values that descendants accept.
    /// </summary>
    public class NumericTextBox : TextBox
    {
        protected double numericValue;
        protected double minimum;
        protected double maximum;

        // Raised whenever Value is set
        public event EventHandler ValueChanged;

        public NumericTextBox()
        {
            minimum = double.MinValue;
            maximum = double.MaxValue;
            this.Text = "0";
        }

        // Event for key pressed
        protected override void OnKeyPress( KeyPressEventArgs e )
        {
            if( GUITools.IsValidNumericKey( e.KeyChar ) == false ) {
                e.Handled = true;
            }

            base.OnKeyPress( e );
        }
        // Event for control losing focus triggering validating process
        protected override void OnValidating( CancelEventArgs e )
        {
            // Text that is not a number, or a value a descendant rejects, keeps focus in the box.
            try {
                this.Value = Convert.ToDouble( this.Text );
            }
            catch {
                e.Cancel = true;
            }

            base.OnValidating( e );
        }

        protected void FireValueChangedEvent()
        {
            if( ValueChanged != null ) {
                ValueChanged( this, EventArgs.Empty );
            }
        }

        [Browsable(false)]
        public virtual double Value {
            get { return( numericValue ); }
            set {
                numericValue = value;
                GUITools.ControlSetText( this, this, numericValue.ToString() );
                FireValueChangedEvent();
            }
        }
        [Category("Data")]
        public double Minimum {
            get { return( minimum ); }
            set { minimum = value; }
        }
        [Category("Data")]
        public double Maximum {
            get { return( maximum ); }
            set { maximum = value; }
        }
    }
}
