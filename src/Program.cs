/*
 * Runs Velopack's startup handling first, then creates the WPF App and starts its message loop.
 */
using System;
using Velopack;

namespace RENVENIA;

public class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // https://docs.velopack.io/integrating/overview
        VelopackApp.Build().Run();

        var app = new App();
        app.InitializeComponent();
        app.Run();
    }
}
