using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace System.Diagnostics
{
    /// <summary>
    /// The "Debug Console" window that DebugConsole writes into, one row a line of output.
    /// </summary>
    class DebugConsoleWrapper : Form
    {
        public StringBuilder Buffer = new StringBuilder();

        ListBox Rows = new ListBox();

        // The row that Buffer is shown in; -1 when the last row is finished.
        int CurrentRow = -1;

        public DebugConsoleWrapper()
        {
            Text = "Debug Console";
            ClientSize = new Size(600, 300);
            Rows.Dock = DockStyle.Fill;
            Rows.HorizontalScrollbar = true;
            Controls.Add(Rows);
        }

        /// <summary>
        /// Starts a new row; the text that follows is shown in it.
        /// </summary>
        public void CreateEventRow()
        {
            CurrentRow = Rows.Items.Add("");
        }

        /// <summary>
        /// Shows Buffer's text in the current row, starting one when there is none; bFinished
        /// closes the row, so the next text starts a new one.
        /// </summary>
        public void UpdateCurrentRow(bool bFinished)
        {
            if (CurrentRow < 0)
                CreateEventRow();

            Rows.Items[CurrentRow] = Buffer.ToString();
            Rows.TopIndex = CurrentRow;
            Rows.Update();

            if (bFinished)
                CurrentRow = -1;
        }
    }
}
