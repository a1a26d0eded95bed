using System;
using System.Windows;
using RpImageShrink;
using Softone;

namespace ShrinkHost
{
    //Does S1's part: loads the library and hosts ShrinkControl in a window.
    public static class Program
    {
        //Arguments: the connection string of the S1 company database on SQL Server, and the company id.
        [STAThread]
        public static void Main(string[] args)
        {
            // Both arguments are required; a company id that is not a number makes int.Parse
            // throw.
            S1Init init = new S1Init { XSupport = new XSupport(args[0], int.Parse(args[1])) };
            // Initialize sets Globals.X, so it runs before ShrinkControl is built.
            init.Initialize();

            new Application().Run(new Window { Title = "RpImageShrink", Content = new ShrinkControl() });
        }
    }
}
