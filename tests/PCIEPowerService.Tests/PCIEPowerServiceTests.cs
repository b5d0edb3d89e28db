/*
 * Drives PCIEPowerService through its protected handlers by reflection, sets it up only through
 * environment variables, and checks the slot power lines it writes to a temp log file. Each test
 * calls Start and, when it checks later events, drains the startup lines first. It then fires one
 * handler and compares the drained lines with the sequence Slots builds. The environment variables
 * are process-wide, so each Start overwrites what the previous test set.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using Xunit;

namespace PCIEPowerService.Tests
{
    // Calls the service's handlers as the host does, with the device stand-in and the shipped BOARD1 profile.
    public class PCIEPowerServiceTests
    {
        /// <summary>
        /// A fresh empty temp file for each test, since xUnit builds a new class instance per test.
        /// </summary>
        private readonly string _log = Path.GetTempFileName();

        private PCIEPowerService Start(string serial, string model = "BOARD1")
        {
            Environment.SetEnvironmentVariable("MXPCIE_MODEL", model);
            Environment.SetEnvironmentVariable("MXPCIE_SERIAL", serial);
            Environment.SetEnvironmentVariable("MXPCIE_LOG", _log);
            var service = new PCIEPowerService();
            Call(service, "OnStart", new object[] { new string[0] });
            return service;
        }

        private static void Call(PCIEPowerService service, string handler, params object[] args)
        {
            typeof(PCIEPowerService).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
        }

        // The slot changes since the last call.
        private string[] TakeLog()
        {
            var lines = File.ReadAllLines(_log);
            // Truncating the file means the next call returns only lines written after this one.
            File.WriteAllText(_log, "");
            return lines;
        }

        private static string[] Slots(int count, string power)
        {
            // For example, Slots(2, "off") gives "slot 0 power off" then "slot 1 power off", in
            // slot order.
            return Enumerable.Range(0, count).Select(i => string.Format("slot {0} power {1}", i, power)).ToArray();
        }

        [Theory]
        [InlineData("SN1001", 4)]
        [InlineData("SN9999", 2)] // no entry of its own: SERIAL0's count
        public void StartPowersOnTheSerialsSlots(string serial, int count)
        {
            Start(serial);
            Assert.Equal(Slots(count, "on"), TakeLog());
        }

        [Fact]
        public void StartWithoutAModelPowersNoSlotOn()
        {
            // A null value removes MXPCIE_MODEL, and Record.Exception absorbs whatever OnStart
            // throws, so only the empty log is checked.
            Record.Exception(() => Start("SN1001", null));
            Assert.Empty(TakeLog());
        }

        [Fact]
        public void ResumePowersSlotsOnAgainAndOtherPowerEventsDoNot()
        {
            var service = Start("SN1001");
            TakeLog();
            foreach (var status in new[] { PowerBroadcastStatus.ResumeSuspend, PowerBroadcastStatus.ResumeAutomatic })
            {
                Call(service, "OnPowerEvent", status);
                Assert.Equal(Slots(4, "on"), TakeLog());
            }
            Call(service, "OnPowerEvent", PowerBroadcastStatus.Suspend);
            Assert.Empty(TakeLog());
        }

        [Fact]
        public void ShutdownPowersEachSlotOffOnce()
        {
            var service = Start("SN1001");
            TakeLog();
            Call(service, "OnShutdown");
            Assert.Equal(Slots(4, "off"), TakeLog());
        }
    }
}
