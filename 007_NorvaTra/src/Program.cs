using System;

namespace NorvaTra
{
    static class Program
    {
        [STAThread]
        static int Main()
        {
            return new NorvaTraApplication().Run();
        }
    }
}
