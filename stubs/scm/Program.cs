// Stand-in for the Windows service control manager (SCM), which mono-service does not replace: it creates
// the service, starts it, then hands it the events named on the command line, in order: a PowerBroadcastStatus
// name goes to OnPowerEvent, "Shutdown" to OnShutdown. Where a handler throws, it logs that and ends.
using System;
using System.Reflection;
using System.ServiceProcess;

namespace PCIEPowerService.Scm
{
    static class Program
    {
        static int Main(string[] args)
        {
            var service = new PCIEPowerService();
            string handler = "OnStart";
            try
            {
                Call(service, handler, new object[] { new string[0] });
                foreach (var name in args)
                {
                    Console.WriteLine(name);
                    if (name == "Shutdown")
                        Call(service, handler = "OnShutdown");
                    else
                        Call(service, handler = "OnPowerEvent", Enum.Parse(typeof(PowerBroadcastStatus), name));
                }
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine("{0}: {1}", handler, ex.InnerException.Message);
                return 1;
            }
            return 0;
        }

        // The handlers are protected; the host calls them by reflection.
        static void Call(PCIEPowerService service, string handler, params object[] args)
        {
            typeof(PCIEPowerService).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
        }
    }
}
