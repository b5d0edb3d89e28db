using System.Runtime.InteropServices;
using System.Text;

namespace PCIEPowerService
{
    /// <summary>
    /// Calls into the board's native library.
    /// </summary>
    internal static class MxpcieLibrary
    {
        [DllImport("mxpcie.dll")]
        public static extern int GetModelInfo(StringBuilder modelName, StringBuilder serialNumber);

        /// <summary>
        /// Sets a slot's power: status 1 is on, 0 is off.
        /// </summary>
        [DllImport("mxpcie.dll")]
        public static extern int SetPCIESlotStatus(int slot, int status);
    }
}
