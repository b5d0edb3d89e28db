/*
 * Hands a new PCIEPowerService to the Windows service host, which drives it.
 */
using System.ServiceProcess;

namespace PCIEPowerService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new PCIEPowerService());
        }
    }
}
