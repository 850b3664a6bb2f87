/*
 * Wraps reads and writes of Windows Forms control properties so any thread can call them. Each
 * method checks the parent control's InvokeRequired and runs the real work on that control's
 * thread through Invoke. Setters pass a delegate that calls the same method again; on the UI
 * thread InvokeRequired is false, so the second call does the assignment. Getters return their
 * value through a delegate that yields an object. The rest converts key presses to characters
 * through User32 and checks typed keys and partial text against the current culture's number
 * symbols.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Drawing;

// Static class of methods for use when manipulating GUI components
namespace VeltaDex.GUIControls
{
    public static class GUITools
    {
        /// <summary>
        /// ToAscii turns a virtual key and scan code, given a 256-byte keyboard state, into
        /// characters in lpChar. It returns how many it wrote: 0 for none, 1 for one, 2 when a
        /// stored dead key could not combine.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int ToAscii(int uVirtKey, int uScanCode, byte[] lpbKeyState, byte[] lpChar, int uFlags);
        /// <summary>
        /// Fills the 256-byte buffer with the key and toggle states of the calling thread's
        /// keyboard input.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int GetKeyboardState(byte[] pbKeyState);
        /// <summary>
        /// Takes a snapshot of the current thread's keyboard state so Shift and Caps Lock affect
        /// the result, then translates with flags 0. Only a result of exactly one character is
        /// returned; both 0 and 2 give '\0', so callers must treat '\0' as "no single character".
        /// </summary>
        public static char GetAsciiCharacter(int uVirtKey, int uScanCode)
        {
            // One byte per virtual key code, the size GetKeyboardState requires.
            byte[] KeyboardStateArray = new byte[256];
            // Room for the two characters ToAscii may write.
            byte[] AsciiCharacters = new byte[2];

            GetKeyboardState( KeyboardStateArray );

            if( ToAscii( uVirtKey, uScanCode, KeyboardStateArray, AsciiCharacters, 0 ) == 1 ) {
                return((char) AsciiCharacters[0]);
            }
            else {
                return '\0';
            }
        }

        // Lets one to set parameters of controls that are contained within the parent control to the calling thread
        public static void ControlSetProperty( Control parentControl, Control control, MethodInvoker action )
        {
            // The control argument is not read here; the action itself must touch the target
            // control.
            if( parentControl.InvokeRequired ) {
                parentControl.Invoke( action );
            }
            else {
                action();
            }
        }
        public static void ControlSetVisible( Control parentControl, Control control, bool visible )
        {
            // Invoke blocks until the re-entrant call finishes on the parent's thread, so the
            // change is done when this method returns.
            MethodInvoker action = delegate { ControlSetVisible(parentControl, control, visible); };

            if( parentControl.InvokeRequired ) {
                parentControl.Invoke( action );
            }
            else {
                // Only parentControl's thread is checked, so the target control must live on that
                // same thread.
                control.Visible = visible;
            }
        }
        public static void ControlRefresh( Control parentControl, Control control )
        {
            MethodInvoker action = delegate { ControlRefresh(parentControl, control); };

            if( parentControl.InvokeRequired ) {
                parentControl.Invoke( action );
            }
            else {
                control.Refresh();
            }
        }
        public static void ControlSetEnabled( Control parentControl, Control control, bool enabled )
        {
            MethodInvoker action = delegate { ControlSetEnabled(parentControl, control, enabled); };

            if( parentControl.InvokeRequired ) {
                parentControl.Invoke( action );
            }
            else {
                control.Enabled = enabled;
            }
        }
        public static void ControlSetBackColor( Control parentControl, Control control, Color color )
        {
            MethodInvoker action = delegate { ControlSetBackColor(parentControl, control, color); };

            if( parentControl.InvokeRequired ) {
                parentControl.Invoke( action );
            }
            else {
                control.BackColor = color;
            }
        }
        public static void ControlSetText( Control parentControl, Control control, string text )
        {
            MethodInvoker action = delegate { ControlSetText(parentControl, control, text );};

            if( parentControl.InvokeRequired ) {
                parentControl.Invoke( action );
            }
            else {
                control.Text = text;
            }
        }
        public static string ControlGetText( Control parentControl, Control control )
        {
            // Unlike the setters, this always goes through Invoke, even on the UI thread; Invoke
            // hands back the delegate's return value as object.
            ObjectReturnDelegate objectReturnDelegate = () => { return control.Text; };
            object textObject = parentControl.Invoke( objectReturnDelegate );
            return textObject.ToString();
        }

        /// <summary>
        /// Returns object so a single delegate type can carry any property value back through
        /// Invoke. Value types come back boxed, which is why callers use Convert.
        /// </summary>
        private delegate object ObjectReturnDelegate();
            
        public static object ComboBoxGetSelectedItem( Control parentControl, ComboBox comboBox )
        {
            // Null comes back unchanged when no item is selected.
            ObjectReturnDelegate objectReturnDelegate = () => { return comboBox.SelectedItem; };
            object selectedItem = parentControl.Invoke( objectReturnDelegate );
            return selectedItem;
        }
        public static int ComboBoxGetSelectedIndex(Control parentControl, ComboBox comboBox)
        {
            ObjectReturnDelegate objectReturnDelegate = delegate { return comboBox.SelectedIndex; };
            // Unboxes the boxed SelectedIndex, which is -1 when nothing is selected.
            return Convert.ToInt32(parentControl.Invoke(objectReturnDelegate));
        }
        public static void ComboBoxSetSelectedIndex(Control parentControl, ComboBox comboBox, int index)
        {
            MethodInvoker action = delegate { comboBox.SelectedIndex = index; };
            // Always marshalled. The assignment raises the combo box's selection events on the UI
            // thread before Invoke returns.
            parentControl.Invoke(action);
        }
        public static void CheckBoxSetChecked( Control parentControl, CheckBox checkBox, bool isChecked )
        {
            MethodInvoker action = delegate { CheckBoxSetChecked(parentControl, checkBox, isChecked); };

            if( parentControl.InvokeRequired ) {
                parentControl.Invoke( action );
            }
            else {
                checkBox.Checked = isChecked;
            }
        }
        public static bool CheckBoxGetChecked( Control parentControl, CheckBox checkBox )
        {
            // Skips Invoke when already on the parent's thread and reads the property directly.
            ObjectReturnDelegate objectReturnDelegate = () => { return checkBox.Checked; };

            if( parentControl.InvokeRequired ) {
                object checkedObject = parentControl.Invoke( objectReturnDelegate );
                return Convert.ToBoolean( checkedObject );
            }
            else {
                return checkBox.Checked;
            }
        }
        /// <summary>
        /// This overload takes a RadioButton. Because the captured variable is typed RadioButton,
        /// the re-entrant delegate resolves back to this overload.
        /// </summary>
        public static void CheckBoxSetChecked(Control parentControl, RadioButton checkBox, bool isChecked)
        {
            MethodInvoker action = delegate { CheckBoxSetChecked(parentControl, checkBox, isChecked); };

            if (parentControl.InvokeRequired)
            {
                parentControl.Invoke(action);
            }
            else
            {
                checkBox.Checked = isChecked;
            }
        }
        public static bool CheckBoxGetChecked(Control parentControl, RadioButton checkBox)
        {
            ObjectReturnDelegate objectReturnDelegate = () => { return checkBox.Checked; };

            if (parentControl.InvokeRequired)
            {
                object checkedObject = parentControl.Invoke(objectReturnDelegate);
                return Convert.ToBoolean(checkedObject);
            }
            else
            {
                return checkBox.Checked;
            }
        }
        public static void ProgressBarSetMaximum( Control parentControl, ProgressBar progressBar, int max )
        {
            MethodInvoker action = delegate { ProgressBarSetMaximum(parentControl, progressBar, max); };

            if( parentControl.InvokeRequired ) {
                parentControl.Invoke( action );
            }
            else {
                // Raising Maximum before setting a larger Value keeps Value within range.
                progressBar.Maximum = max;
            }
        }
        public static void ProgressBarSetValue( Control parentControl, ProgressBar progressBar, int value )
        {
            MethodInvoker action = delegate { ProgressBarSetValue(parentControl, progressBar, value); };

            if( parentControl.InvokeRequired ) {
                parentControl.Invoke( action );
            }
            else {
                // Value must lie between Minimum and Maximum, or the ProgressBar setter throws.
                progressBar.Value = value;
            }
        }
        // Tell progress bar to take a step (all steps set to same quantity)
        public static void ProgressBarPerformStep( Control parentControl, ProgressBar progressBar )
        {
            MethodInvoker action = delegate { ProgressBarPerformStep(parentControl, progressBar); };

            if( parentControl.InvokeRequired ) {
                parentControl.Invoke( action );
            }
            else {
                // Steps only when a whole step still fits. For example, with Value 95, Step 10 and
                // Maximum 100, 105 exceeds 100, so the bar stays at 95 instead of filling.
                if( ( progressBar.Value + progressBar.Step ) <= progressBar.Maximum ) {
                    progressBar.PerformStep();
                }
            }
        }
        public static void ProgressBarSetStep( Control parentControl, ProgressBar progressBar, int step )
        {
            MethodInvoker action = delegate { ProgressBarSetStep( parentControl , progressBar, step); };

            if( parentControl.InvokeRequired ) {
                parentControl.Invoke( action );
            }
            else {
                // Later ProgressBarPerformStep calls advance by this amount.
                progressBar.Step = step;
            }
        }
        public static void RichTextBoxSetSelectionColor( Control parentControl, RichTextBox textBox, Color color )
        {
            MethodInvoker action = delegate { RichTextBoxSetSelectionColor(parentControl, textBox, color); };
            
            if( parentControl.InvokeRequired ) {
                parentControl.Invoke( action );
            }
            else {
                // Colours the current selection, or text typed next at the caret if nothing is
                // selected.
                textBox.SelectionColor = color;
            }
        }
        // Event handler for keyboard "key pressed" event which determines if key pressed is a valid, real number numeric key
        public static bool IsValidNumericKey( char KeyPressed )
        {
            // The separator and signs depend on the user's culture. For example, the decimal
            // separator is "." under en-US and "," under de-DE.
            NumberFormatInfo numberFormat = CultureInfo.CurrentCulture.NumberFormat;

            string keyString = KeyPressed.ToString();

            // Control characters such as Backspace pass so editing keys still work. Only single
            // keys are checked, so a sign or separator is accepted at any position;
            // IsValidPartialNumericString checks the whole text.
            if( char.IsDigit( KeyPressed ) ||
                keyString == numberFormat.NumberDecimalSeparator ||
                keyString == numberFormat.PositiveSign ||
                keyString == numberFormat.NegativeSign ||
                char.IsControl( KeyPressed ) ) {

                return( true );
            }
            else {
                return( false );
            }
        }
        /// <summary>
        /// Same as IsValidNumericKey except the negative sign is rejected, so only the positive
        /// sign, digits, separator and control keys pass.
        /// </summary>
        public static bool IsValidPositiveNumericKey(char KeyPressed)
        {
            NumberFormatInfo numberFormat = CultureInfo.CurrentCulture.NumberFormat;

            string keyString = KeyPressed.ToString();

            if (char.IsDigit(KeyPressed) ||
                keyString == numberFormat.PositiveSign ||
                keyString == numberFormat.NumberDecimalSeparator ||
                char.IsControl(KeyPressed))
            {

                return (true);
            }
            else
            {
                return (false);
            }
        }
        // Event handler for keyboard "key pressed" event which determines if key pressed is a valid, integer numeric key
        public static bool IsValidIntegerKey( char KeyPressed )
        {
            NumberFormatInfo numberFormat = CultureInfo.CurrentCulture.NumberFormat;

            string keyString = KeyPressed.ToString();

            // No decimal separator is accepted, which keeps entry to whole numbers.
            if( char.IsDigit( KeyPressed ) ||
                keyString == numberFormat.PositiveSign ||
                keyString == numberFormat.NegativeSign ||
                char.IsControl( KeyPressed ) ) {

                return( true );
            }
            else {
                return( false );
            }
        }
        // Event handler for keyboard "key pressed" event which determines if key pressed is a valid, positive integer numeric key
        public static bool IsValidPositiveIntegerKey( char KeyPressed )
        {
            // Ignores the culture entirely, so signs and separators are rejected. char.IsDigit
            // also accepts non-Latin Unicode decimal digits.
            if( char.IsDigit( KeyPressed ) ||
                char.IsControl( KeyPressed ) ) {
                return true;
            }
            else {
                return false;
            }
        }
        // Event handler for keyboard "key pressed" event which determines if a string partially representing a numeric is real or not
        public static bool IsValidPartialNumericString( string numericString )
        {
            // Checks only the placement of the negative sign and the number of decimal separators.
            // Other characters are not examined, so text such as "1a" returns true.
            NumberFormatInfo numberFormat = CultureInfo.CurrentCulture.NumberFormat;

            // Null, empty or blank text is treated as invalid and returns false.
            if( numericString != null && numericString.Trim().Length > 0 ) {

                string tempNumericString = numericString.Trim();

                // A single leading minus is allowed and removed, so "-12.5" is checked as "12.5".
                if( tempNumericString[ 0 ].ToString() == numberFormat.NegativeSign ) { // Remove sign at front, if present
                    tempNumericString = tempNumericString.Substring( 1 );
                }

                // Any minus left after the strip is out of place. For example, "-1-2" becomes
                // "1-2" and fails, and "--3" also fails.
                if( tempNumericString.Contains( numberFormat.NegativeSign ) ) {
                    return( false );
                }

                string[] tempNumericSubstrings;

                if( tempNumericString.Contains( numberFormat.NumberDecimalSeparator ) ) {
                    // Splitting on the separator counts the decimal parts. "1.2" gives two parts
                    // and passes; "1.2.3" gives three and fails.
                    tempNumericSubstrings = tempNumericString.Split( numberFormat.NumberDecimalSeparator.ToCharArray() );

                    if( tempNumericSubstrings.Length > 2 ) {
                        return( false );
                    }
                    else {
                        // A lone separator such as "." splits into two empty parts and passes, so
                        // an unfinished entry is still accepted while typing.
                        return( true );
                    }
                }
                else {
                    return( true );
                }
            }
            else {
                return( false );
            }
        }
    }
}
