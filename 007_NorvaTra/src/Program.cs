/*
 * Runs NorvaTraApplication on the arguments; its result becomes the process exit code.
 */
using System;

namespace NorvaTra
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            return new NorvaTraApplication().Run(args);
        }
    }
}
