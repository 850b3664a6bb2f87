using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;

namespace VeltaDex.GUIControls
{
    // TextBox class descended from NumericTextBox that is strictly for reading and writing integers
    public class IntegerTextBox : NumericTextBox
    {
        /// <summary>
        /// Holds the last text that parsed as an Int32, and 0 after a failed validation.
        /// </summary>
        protected Int32 integerValue;

        // Event for key pressed
        protected override void OnKeyPress( KeyPressEventArgs e )
        {
            // Setting Handled to true stops rejected characters from reaching the text. The base
            // class still sees the event afterwards.
            if( GUITools.IsValidIntegerKey( e.KeyChar ) == true ) {
                e.Handled = false;
            }
            else {
                e.Handled = true;
            }
            
            base.OnKeyPress( e );
        }
        // Event for control losing focus triggering validating process
        protected override void OnValidating( CancelEventArgs e )
        {
            // Convert.ToInt32 throws on a bare sign, on text out of Int32 range, and on text that
            // is not a number. Empty text parses to 0.
            try {
                int currentInteger = Convert.ToInt32( this.Text );
                e.Cancel = false;
                integerValue = currentInteger;
            }
            catch {
                // Cancelling keeps focus in the box, and the text is reset to "0" so the next
                // validation passes.
                e.Cancel = true;
                GUITools.ControlSetText( this, this, "0" );
                integerValue = 0;
            }

            base.OnValidating( e );
        }
        // Event for control validated
        protected override void OnValidated( EventArgs e )
        {
            try {
                Int32 currentInteger = Convert.ToInt32( this.Text );

                // This rewrites the text in canonical form. For example, "+007" becomes "7".
                GUITools.ControlSetText( this, this, currentInteger.ToString() );
                integerValue = currentInteger;
            }
            catch {
                GUITools.ControlSetText( this, this, "0" );
                integerValue = 0;
            }

            base.OnValidated( e );
        }
        // Event for text changing
        protected override void OnTextChanged( EventArgs e )
        {
            // Text that does not parse while the user is typing, such as "-", leaves the previous
            // value in place.
            try {
                Int32 currentInteger = Convert.ToInt32( this.Text );

                integerValue = currentInteger;
            }
            catch {
            }

            base.OnTextChanged( e );
        }
        // Property that hold last valid integer set, or relates properly to the control's text property
        public int Value {
            get { return( integerValue ); }
            // Setting Text raises OnTextChanged, which parses the same number back into
            // integerValue.
            set { integerValue = value; this.Text = integerValue.ToString(); }
        }
    }
}
