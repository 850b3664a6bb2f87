// Stand-in for the Galil DMC motion controller and its driver (Galil.DMCAPI): neither is on these
// machines. It simulates one controller in memory: variables (name=value; MG name;), axes X, Y, Z
// and W (DP and PA define and command a position, BG moves there at once; MG _TP, _TD, _TE),
// program threads 0..3 (XQ #label,n starts a label of the downloaded program, HX n halts; MG _HXn),
// digital outputs wired back to the inputs of the same number (SB n, CB n; MG @IN[n]), BP and RS.
// Replies end with the ':' prompt; a failing command ends them with ":?code text." instead.
// Only controller 1 opens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Galil
{
    public class DMCAPI
    {
        private const string AXES = "XYZW";

        private bool open;
        private string[] program = new string[0];
        private string[] burnedProgram = new string[0];
        private Dictionary<string, double> variables = new Dictionary<string, double>();
        private double[] position = new double[AXES.Length];
        private double[] dual = new double[AXES.Length];
        private double[] target = new double[AXES.Length];
        private bool[] threads = new bool[4];
        private bool[] outputs = new bool[16];

        public void apiOpen(int controller, IntPtr window)
        {
            if (controller != 1)
                throw new DMCException("No controller " + controller);
            open = true;
        }

        public void apiClose()
        {
            open = false;
        }

        /// <summary>
        /// Resets the controller: everything but the burned program is cleared.
        /// </summary>
        public void apiReset()
        {
            CheckOpen();
            program = burnedProgram;
            variables.Clear();
            position = new double[AXES.Length];
            dual = new double[AXES.Length];
            target = new double[AXES.Length];
            threads = new bool[threads.Length];
            outputs = new bool[outputs.Length];
        }

        public void apiDownloadAppProgramFromFile(string file, string label)
        {
            CheckOpen();
            if (!File.Exists(file))
                throw new DMCException("Program file not found: " + file);
            program = File.ReadAllLines(file);
        }

        /// <summary>
        /// Moves finish as soon as BG starts them, so only the axes are checked.
        /// </summary>
        public void apiWaitForMotionComplete(string axes, bool dispatchMessages)
        {
            CheckOpen();
            foreach (char axis in axes.ToUpperInvariant())
            {
                if (AXES.IndexOf(axis) < 0)
                    throw new DMCException("No axis " + axis);
            }
        }

        /// <summary>
        /// Runs the ';'-separated commands in order and returns their output.
        /// </summary>
        public string sCommand(string command)
        {
            CheckOpen();
            StringBuilder reply = new StringBuilder();
            foreach (string part in command.Split(';'))
            {
                string cmd = part.Trim();
                if (cmd.Length == 0)
                    continue;
                string error = Execute(cmd, reply);
                if (error != null)
                    return reply.Append(":?").Append(error).ToString();
            }
            return reply.Append(':').ToString();
        }

        private void CheckOpen()
        {
            if (!open)
                throw new DMCException("The controller is not open.");
        }

        /// <summary>
        /// Runs one command, appending its output; returns the error text, or null on success.
        /// </summary>
        private string Execute(string cmd, StringBuilder reply)
        {
            const string unrecognized = "1 Unrecognized command.";
            int equals = cmd.IndexOf('=');
            if (equals > 0)
            {
                string name = cmd.Substring(0, equals).Trim();
                double value;
                if (!double.TryParse(cmd.Substring(equals + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    return unrecognized;
                int axis = name.Length == 3 ? AXES.IndexOf(name[2]) : -1;
                if (axis >= 0 && name.StartsWith("DP"))
                    position[axis] = target[axis] = value;
                else if (axis >= 0 && name.StartsWith("PA"))
                    target[axis] = value;
                else if (IsName(name))
                    variables[name] = value;
                else
                    return unrecognized;
                return null;
            }
            if (cmd.Length < 2)
                return unrecognized;
            string op = cmd.Substring(0, 2);
            string arg = cmd.Substring(2).Trim();
            int number;
            switch (op)
            {
                // Unlike a real Galil controller's MG, which also prints quoted text and
                // expressions, this stub evaluates one operand only, and anything else gets an
                // error code.
                case "MG":
                    double result;
                    string error = Evaluate(arg, out result);
                    if (error != null)
                        return error;
                    reply.Append(' ').Append(result.ToString("0.####", CultureInfo.InvariantCulture)).Append("\r\n");
                    return null;
                case "BG":
                    foreach (char c in arg)
                    {
                        int axis = AXES.IndexOf(c);
                        if (axis < 0)
                            return unrecognized;
                        dual[axis] += target[axis] - position[axis];
                        position[axis] = target[axis];
                    }
                    return null;
                case "XQ":
                    string[] xq = arg.Split(',');
                    number = 0;
                    if (xq.Length > 2 || (xq.Length == 2 && !ParseIndex(xq[1], threads.Length, out number)))
                        return unrecognized;
                    if (!HasLabel(xq[0].Trim()))
                        return "20 Label not found.";
                    // A real controller runs the downloaded program from the label in that thread.
                    // This stub only marks the thread busy and runs no program line, and the mark
                    // stays until HX or a reset.
                    threads[number] = true;
                    return null;
                case "HX":
                    if (arg.Length == 0)
                        threads = new bool[threads.Length];
                    else if (ParseIndex(arg, threads.Length, out number))
                        threads[number] = false;
                    else
                        return unrecognized;
                    return null;
                case "SB":
                case "CB":
                    if (!ParseIndex(arg, outputs.Length, out number))
                        return unrecognized;
                    outputs[number] = op == "SB";
                    return null;
                case "BP":
                    burnedProgram = program;
                    return null;
                case "RS":
                    apiReset();
                    return null;
            }
            return unrecognized;
        }

        private string Evaluate(string operand, out double result)
        {
            result = 0;
            int index;
            if (operand.StartsWith("@IN[") && operand.EndsWith("]"))
            {
                if (!ParseIndex(operand.Substring(4, operand.Length - 5), outputs.Length, out index))
                    return "1 Unrecognized command.";
                result = outputs[index] ? 1 : 0;
                return null;
            }
            if (operand.StartsWith("_HX"))
            {
                if (!ParseIndex(operand.Substring(3), threads.Length, out index))
                    return "1 Unrecognized command.";
                result = threads[index] ? 1 : 0;
                return null;
            }
            int axis = operand.Length == 4 && operand[0] == '_' ? AXES.IndexOf(operand[3]) : -1;
            if (axis >= 0)
            {
                switch (operand.Substring(1, 2))
                {
                    case "TP":
                        result = position[axis];
                        return null;
                    case "TD":
                        result = dual[axis];
                        return null;
                    case "TE":
                        result = target[axis] - position[axis];
                        return null;
                }
            }
            if (variables.TryGetValue(operand, out result))
                return null;
            return IsName(operand) ? "9 Variable error." : "1 Unrecognized command.";
        }

        private bool HasLabel(string label)
        {
            if (label.Length < 2 || label[0] != '#')
                return false;
            foreach (string line in program)
            {
                string trimmed = line.Trim();
                if (trimmed.StartsWith(label) && (trimmed.Length == label.Length || !char.IsLetterOrDigit(trimmed[label.Length])))
                    return true;
            }
            return false;
        }

        private static bool IsName(string name)
        {
            if (name.Length == 0 || name.Length > 8 || !char.IsLetter(name[0]))
                return false;
            foreach (char c in name)
            {
                if (!char.IsLetterOrDigit(c))
                    return false;
            }
            return true;
        }

        private static bool ParseIndex(string text, int count, out int index)
        {
            return int.TryParse(text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out index) && index < count;
        }
    }
}
