using System;
using System.Text;

namespace System.Diagnostics
{
    /// <summary>
    /// Trace listener that sends Debug or Trace output to a console window; only one instance
    /// exists, through Instance.
    /// </summary>
    sealed class DebugConsole : TraceListener
    {
        // Create a singleton instance
        public static readonly DebugConsole Instance = new DebugConsole();

        DebugConsoleWrapper DebugForm = new DebugConsoleWrapper();

        // If UseCrWl=true, the console will 'conform' to the trace functions,
        // i.e. never append to the next 'row' if the last character in the buffer
        // was a line break.
        bool UseCrWl = true;

        DebugConsole()
        {
        }

        public void Show()
        {
            DebugForm.Show();
        }

        public void Hide()
        {
            DebugForm.Hide();
        }

        /// <summary>
        /// Adds this listener to either the Debug or the Trace listener list, not both, and sets
        /// how WriteLine starts rows.
        /// </summary>
        public void Init(bool UseDebugOutput, bool UseCrForWriteLine)
        {
            if (UseDebugOutput)
                Debug.Listeners.Add(this);
            else
                Trace.Listeners.Add(this);

            UseCrWl = UseCrForWriteLine;
        }

        /// <summary>
        /// Write adds to the current row and never starts a new one.
        /// </summary>
        public override void Write(string message)
        {
            DebugForm.Buffer.Append(message);
            DebugForm.UpdateCurrentRow(false);
        }

        public override void WriteLine(string message)
        {
            // With UseCrWl set, each WriteLine starts its own row instead of finishing text left
            // by earlier Write calls.
            if (UseCrWl)
            {
                DebugForm.CreateEventRow();
                DebugForm.Buffer = new StringBuilder();
            }

            DebugForm.Buffer.Append(message);
            DebugForm.UpdateCurrentRow(true);
            // The buffer is emptied after each line so the next Write starts on a clean row.
            DebugForm.Buffer = new StringBuilder();
        }
    }
}
