// Stand-in for the Xceed WPF Toolkit class Core.Input.InputValidationErrorEventArgs: carries the
// exception that tells why typed text was not taken as a value.
using System;

namespace Xceed.Wpf.Toolkit.Core.Input
{
    /// <summary>Data of the DoubleUpDown.InputValidationError event.</summary>
    public class InputValidationErrorEventArgs : EventArgs
    {
        public InputValidationErrorEventArgs(Exception exError) { Exception = exError; }

        /// <summary>Why the text was refused; its Message names "Minimum" or "Maximum" for a value out of range.</summary>
        public Exception Exception { get; private set; }
    }
}
