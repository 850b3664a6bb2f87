using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.IO;
using Galil;

namespace  VeltaDex.Motion
{
    /// <summary>
    /// Base for classes that drive a Galil DMC controller. Every controller command goes through
    /// SendMessage, which serializes access on moveSyncLock, so callers on different threads never
    /// interleave commands.
    /// </summary>
    public abstract class BaseDMCMotion : IDisposable
    {
        #region Member Fields
        protected DMCAPI dmcObj;
        #endregion

        #region Constructors
        /// <summary>
        /// Builds the fixed query strings once per process. Axis keys are registered in both cases
        /// so "x" and "X" select the same command; any other key makes the dictionary lookups below
        /// throw KeyNotFoundException.
        /// </summary>
        static BaseDMCMotion()
        {
            // One query string per controller thread, indices 0 to 3; ThreadIsRunning indexes this
            // array directly, so a thread number outside 0..3 throws IndexOutOfRangeException.
            for(int i = 0; i < threadRunningStrings.Length; ++i)
            {
                threadRunningStrings[i] = string.Format("MG _HX{0};", i);
            }
            motorPositionStrings.Add("X", "MG _TPX;");
            motorPositionStrings.Add("Y", "MG _TPY;");
            motorPositionStrings.Add("Z", "MG _TPZ;");
            motorPositionStrings.Add("x", "MG _TPX;");
            motorPositionStrings.Add("y", "MG _TPY;");
            motorPositionStrings.Add("z", "MG _TPZ;");

            encoderPositionStrings.Add("X", "MG _TDX;");
            encoderPositionStrings.Add("Y", "MG _TDY;");
            encoderPositionStrings.Add("Z", "MG _TDZ;");
            encoderPositionStrings.Add("x", "MG _TDX;");
            encoderPositionStrings.Add("y", "MG _TDY;");
            encoderPositionStrings.Add("z", "MG _TDZ;");

            axisErrorStrings.Add("X", "MG _TEX;");
            axisErrorStrings.Add("Y", "MG _TEY;");
            axisErrorStrings.Add("Z", "MG _TEZ;");
            axisErrorStrings.Add("x", "MG _TEX;");
            axisErrorStrings.Add("y", "MG _TEY;");
            axisErrorStrings.Add("z", "MG _TEZ;");
        }

        public BaseDMCMotion()
        {
            dmcObj = new DMCAPI();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Guards all controller traffic. InitController, DownloadAndBurnFirmware,
        /// WaitForMotionComplete and SendMessage take it; ResetController and Dispose do not.
        /// </summary>
        private object moveSyncLock = new object();

        /// <summary>
        /// Cleans up the controller object by closing the connection if the object exists.
        /// </summary>
        public void Dispose()
        {
            // DMCException from closing is swallowed so Dispose can be called during teardown
            // without throwing.
            try
            {
                if (dmcObj != null)
                {
                    dmcObj.apiClose();
                }
            }
            catch (DMCException)
            {
            }
        }

        /// <summary>
        /// Creates a connection to the motion controller.
        /// </summary>
        /// <param name="controllerIndex">The index of the controller to use.  Default is 1.</param>
        protected virtual void InitController(int controllerIndex)
        {
            lock (moveSyncLock)
            {
                if (dmcObj != null)
                {
                    // The open is tried twice; a failure on the second attempt throws
                    // DMCMotionException, so the caller knows the connection was not made.
                    try
                    {
                        dmcObj.apiOpen(controllerIndex, (IntPtr)0);
                    }
                    catch 
                    {
                        try { dmcObj.apiOpen(controllerIndex, (IntPtr)0); }
                        catch (Exception e) { throw new DMCMotionException(string.Format("Motion controller {0} could not be opened: {1}", controllerIndex, e.Message)); }
                    }
                }
            }
        }

        /// <summary>
        /// Sends a USB reset command to the motion controller.
        /// </summary>
        public void ResetController()
        {
            if (dmcObj != null)
            {
                dmcObj.apiReset();
            }
        }

        /// <summary>
        /// Downloads firmware to the controller and burns it into flash memory.
        /// </summary>
        /// <param name="firmwareFile">The firmware file to use to update the controller.</param>
        /// <returns>True if the download and burn were successful, otherwise false.</returns>
        public virtual bool DownloadAndBurnFirmware(string firmwareFile)
        {
            // A missing file returns false before any command reaches the controller.
            if (!File.Exists(firmwareFile)) { return false; }
            try
            {
                // The burn command is sent only after the download call returns without throwing;
                // any exception from either step becomes a false return.
                lock (moveSyncLock)
                {
                    dmcObj.apiDownloadAppProgramFromFile(firmwareFile, "");
                    dmcObj.sCommand("BP;");
                }
            }
            catch 
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Waits for the specified axis to finish moving.
        /// </summary>
        /// <param name="axis">The axis to wait on.</param>
        protected void WaitForMotionComplete(string axis)
        {
            lock (moveSyncLock)
            {
                if (dmcObj == null) { return; }
                // This holds moveSyncLock for the whole wait, so every other SendMessage caller
                // blocks until the axis stops.
                dmcObj.apiWaitForMotionComplete(axis, true);
            }
        }

        /// <summary>
        /// Polls about every 5 ms until the given controller thread reports idle. Throws
        /// DMCMotionException once the elapsed time exceeds the timeout; a zero timeout throws on
        /// the first busy poll.
        /// </summary>
        protected void WaitForThreadAvailable(int threadNum, TimeSpan timeout)
        {
            Stopwatch availableStopwatch = new Stopwatch();
            availableStopwatch.Start();
            while(ThreadIsRunning(threadNum))
            {
                if(availableStopwatch.Elapsed > timeout)
                {
                    throw new DMCMotionException(string.Format("Motion controller thread {0} was busy for longer than {1} seconds.", threadNum, timeout.TotalSeconds));
                }
                Thread.Sleep(5);
            }
            availableStopwatch.Stop();
        }

        /// <summary>
        /// Asks the controller whether the given thread is running. Any nonzero reply counts as
        /// running; an unparseable reply throws ArgumentException.
        /// </summary>
        protected bool ThreadIsRunning(int threadNum)
        {
            string returnVal = SendMessage(threadRunningStrings[threadNum]);
            double retVal = ParseStringDouble(returnVal);
            if (double.IsNaN(retVal)) { throw new ArgumentException(string.Format("Motion controller returned an invalid value for '{0}'.", threadRunningStrings[threadNum])); }

            if (Convert.ToInt64(retVal) == (long)0) { return false; }

            return true;
        }

        /// <summary>
        /// Sends a string command to the motion controller.
        /// </summary>
        /// <param name="message">The string command to send.  This must be a valid Galil
        /// command including the terminating semicolon (';').</param>
        /// <returns>The return string from the controller, if any.</returns>
        protected string SendMessage(string message)
        {
            lock (moveSyncLock)
            {
                int retries = 0;

                // A terminating semicolon is appended when missing, so callers may omit it.
                if (!message.EndsWith(";"))
                {
                    message += ";";
                }
                string retValue = null;
                // Up to 10 attempts with 25 ms pauses, about 250 ms of sleeping in the worst case.
                // Only exceptions trigger a retry. After 10 failures the method returns null, and
                // the parsers below then fail on that null.
                while (retries < 10 && retValue == null)
                {
                    try
                    {
                        retValue = dmcObj.sCommand(message);
                    }
                    catch
                    {
                        retValue = null;
                        retries++;
                        Thread.Sleep(25);
                    }
                }
                return retValue;
            }
        }

        /// <summary>
        /// Sends a command to set the value of the specified variable.
        /// </summary>
        /// <param name="varName">The name of the variable for which to set the value.</param>
        /// <param name="value">The new value of the variable.</param>
        protected void SetVariable(string varName, double value)
        {
            // The value is formatted with the invariant culture, so '.' is always the decimal point.
            this.SendMessage(string.Format(CultureInfo.InvariantCulture, "{0}={1};", varName, value));
        }

        /// <summary>
        /// Queries the value of the specified variable and converts it to a double precision floating point number.
        /// </summary>
        /// <param name="varName">The name of the variable.</param>
        /// <param name="retries">The number of times to retry the command if the controller returns a problem.</param>
        /// <returns>The value of the variable.</returns>
        /// <exception cref="ArgumentException">The controller returned an invalid value, usually due to a miscommunication.</exception>
        protected double QueryVariable(string varName, int retries)
        {
            string retString = null;
            string commandString = string.Format("MG {0};", varName);
            for (int i = 0; i < retries; i++)
            {
                // Stops at the first reply that is not the ":\r" prompt, so retries count only
                // empty or failed replies. A retries value of 0 sends nothing and always throws
                // below.
                if (retString != null && !retString.StartsWith(":\r")) { break; }
                retString = SendMessage(commandString);                    
            }
            // A null, empty or bare-prompt reply after all retries is reported as an invalid value
            // rather than being parsed.
            if (retString == null || retString.Length <= 0 || retString.StartsWith(":\r")) { throw new ArgumentException(string.Format("Motion controller returned an invalid value for '{0}'.", varName)); }

            double retValue = ParseStringDouble(retString);
            if (double.IsNaN(retValue)) { throw new ArgumentException(string.Format("Motion controller returned an invalid value for '{0}'.", varName)); }
            return retValue;
        }

        /// <summary>
        /// Queries the value of the specified variable and converts it to a double precision floating point number.
        /// </summary>
        /// <param name="varName">The name of the variable.</param>
        /// <returns>The value of the variable.</returns>
        /// <exception cref="ArgumentException">The controller returned an invalid value, usually due to a miscommunication.</exception>
        protected double QueryVariable(string varName)
        {
            return QueryVariable(varName, 10);
        }

        /// <summary>
        /// Queries the value of the specified variable and converts it to a 64-bit signed integer.
        /// </summary>
        /// <param name="varName">The name of the variable.</param>
        /// <param name="retries">The number of times to retry the command if the controller returns a problem.</param>
        /// <returns>The value of the variable.</returns>
        /// <exception cref="ArgumentException">The controller returned an invalid value, usually due to a miscommunication.</exception>
        protected long QueryLongVariable(string varName, int retries)
        {
            string retString = null;
            string commandString = string.Format("MG {0};", varName);
            for (int i = 0; i < retries; i++)
            {
                if (retString != null && !retString.StartsWith(":\r")) { break; }
                retString = SendMessage(commandString);
            }
            if (retString == null || retString.Length <= 0 || retString.StartsWith(":\r")) { throw new ArgumentException(string.Format("Motion controller returned an invalid value for '{0}'.", varName)); }

            double retDouble = ParseStringDouble(retString);
            if (double.IsNaN(retDouble)) { throw new ArgumentException(string.Format("Motion controller returned an invalid value for '{0}'.", varName)); }
            long retValue = Convert.ToInt64(retDouble);
            return retValue;
        }

        /// <summary>
        /// Queries the value of the specified variable and converts it to a 64-bit signed integer.
        /// </summary>
        /// <param name="varName">The name of the variable.</param>
        /// <returns>The value of the variable.</returns>
        /// <exception cref="ArgumentException">The controller returned an invalid value, usually due to a miscommunication.</exception>
        protected long QueryLongVariable(string varName)
        {
            return QueryLongVariable(varName, 10);
        }

        protected int QueryDigitalIO(int input)
        {
            // No validation is done here. An unparseable reply returns int.MinValue from
            // ParseStringInt instead of throwing.
            string retString = SendMessage(string.Format("MG @IN[{0}];", input));
            int retValue = ParseStringInt(retString);
            return retValue;
        }

        /// <summary>
        /// Gets the current position of the specified motor axis.
        /// </summary>
        /// <param name="motorAxis">The motor axis for which to retrieve the position.</param>
        /// <returns>The position from the controller.</returns>
        protected long GetMotorPosition(string motorAxis)
        {
            string retString = SendMessage(motorPositionStrings[motorAxis]);
            double retValue = ParseStringDouble(retString);
            if (double.IsNaN(retValue)) { throw new ArgumentException(string.Format("Motion controller returned an invalid value for '{0}'.", motorPositionStrings[motorAxis])); }
            // Convert.ToInt64 rounds to the nearest integer, with halves going to even, so 2.5
            // becomes 2 and 3.5 becomes 4.
            long retLongVal = Convert.ToInt64(retValue);
            return retLongVal;
        }

        /// <summary>
        /// Gets the current position of the specified encoder axis.
        /// </summary>
        /// <param name="encoderAxis">The encoder axis for which to retrieve the position.</param>
        /// <returns>The position from the controller.</returns>
        protected long GetEncoderPosition(string encoderAxis)
        {
            string retString = SendMessage(encoderPositionStrings[encoderAxis]);
            double retValue = ParseStringDouble(retString);
            if (double.IsNaN(retValue)) { throw new ArgumentException(string.Format("Motion controller returned an invalid value for '{0}'.", encoderPositionStrings[encoderAxis])); }
            long retLongVal = Convert.ToInt64(retValue);
            return retLongVal;
        }

        /// <summary>
        /// Gets the current axis following error of the specified axis.
        /// </summary>
        /// <param name="errorAxis">The axis for which to retrieve the error value.</param>
        /// <returns>The error value from the controller.</returns>
        protected long GetAxisError(string errorAxis)
        {
            string retString = SendMessage(axisErrorStrings[errorAxis]);
            double retValue = ParseStringDouble(retString);
            if (double.IsNaN(retValue)) { throw new ArgumentException(string.Format("Motion controller returned an invalid value for '{0}'.", axisErrorStrings[errorAxis])); }
            long retLongVal = Convert.ToInt64(retValue);
            return retLongVal;
        }

        /// <summary>
        /// Determines whether a variable exists on the controller or not.
        /// </summary>
        /// <param name="varName">The case-sensitive name of the variable.</param>
        /// <returns>True if the variable exists, otherwise false.</returns>
        protected bool VariableExists(string varName)
        {
            string retString = null;
            string commandString = string.Format("MG {0};", varName);
            // The null check runs after the command string is formatted, which is harmless because
            // string.Format accepts a null argument.
            if(varName == null) { throw new ArgumentNullException("Variable name cannot be null."); }
            retString = SendMessage(commandString);
            // A missing variable is recognized only by this exact error text in the reply. A null
            // reply, meaning every retry failed, is also reported as not existing.
            if (retString == null || retString.Contains(variableErrorString)) { return false; }
            return true;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Strips the controller's CR, LF and ':' framing, then parses with the en-US culture so
        /// '.' is always the decimal point. Returns NaN on failure, for example ":\r\n" trims to an
        /// empty string, which becomes NaN.
        /// </summary>
        private static double ParseStringDouble(string varString)
        {
            string trimmed = varString.Trim(parseTrimChars);
            double retVal;
            if(!double.TryParse(trimmed, System.Globalization.NumberStyles.Float, enUSCulture, out retVal))
            {
                retVal = double.NaN;
            }
            return retVal;
        }

        /// <summary>
        /// long.MinValue marks a failed parse, so a genuine long.MinValue reply cannot be told
        /// apart from a failure.
        /// </summary>
        private static long ParseStringLong(string varString)
        {
            string trimmed = varString.Trim(parseTrimChars);
            long retVal;
            if(!long.TryParse(trimmed, System.Globalization.NumberStyles.Integer, enUSCulture, out retVal))
            {
                retVal = long.MinValue;
            }
            return retVal;
        }

        private static int ParseStringInt(string varString)
        {
            long retVal = ParseStringLong(varString);
            int retInt;
            if (retVal == long.MinValue)
            {
                retInt = int.MinValue;
            }
            else
            {
                // Throws OverflowException when the reply lies outside the int range.
                retInt = Convert.ToInt32(retVal);
            }
            return retInt;
        }
        #endregion

        private static readonly string[] threadRunningStrings = new string[4];
        private static readonly Dictionary<string, string> motorPositionStrings = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> encoderPositionStrings = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> axisErrorStrings = new Dictionary<string, string>();
        private static readonly string variableErrorString = ":?9 Variable error.";
        private static char[] parseTrimChars = new char[] { '\r', '\n', ':' };
        private static CultureInfo enUSCulture = CultureInfo.CreateSpecificCulture("en-US");
    }
}
