/*
 * Enables visual styles, then runs the AccessControl window as the application's main form.
 */
using System;
using System.Windows.Forms;

namespace AccessControl
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new AccessControl());
        }
    }
}
