/*
 * Runs a ProgressBarForm on the Windows Forms message loop until it closes.
 */
using System;
using System.Windows.Forms;

namespace MessageBoxDemo
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new ProgressBarForm());
        }
    }
}
