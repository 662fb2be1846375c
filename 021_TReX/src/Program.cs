/*
 * Runs the FrmTReXPlay form with the command-line arguments, after turning on visual styles.
 */
using System;
using System.Windows.Forms;

namespace TReX
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new FrmTReXPlay(args));
        }
    }
}
