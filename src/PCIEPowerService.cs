/*
 * Runs as a Windows service that switches PCIe slots on at start and after resume, and off at
 * system shutdown. OnStart reads the model name and serial number from MxpcieLibrary, loads that
 * model's JSON profile and takes the slot count from the serial's entry, falling back to the
 * "SERIAL0" entry when the serial has none. PowerOnPCIE and PowerDownPCIE act on slots 0 to
 * _slotCount minus 1, so they do nothing until OnStart has set the count.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PCIEPowerService
{
    public partial class PCIEPowerService : ServiceBase
    {
        private struct ModelInfo
        {
            public string modelName;
            public string serialNumber;
        }

        private ModelInfo _model;
        private dynamic _jsonReader;
        /// <summary>
        /// Stays zero until OnStart reads the profile, so a power event before then switches no
        /// slots.
        /// </summary>
        private int _slotCount = 0;

        public PCIEPowerService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // To ensure the service working fine with wow64x86,
            // The directory should be set the same as the exe directory.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            GetModelInfo();
            var dataJson = ReadJson();
            _jsonReader = JToken.Parse(dataJson);

            // A JObject yields null for a missing key, which lets the check below switch to the
            // default serial entry.
            JToken getserial = _jsonReader[_model.modelName][_model.serialNumber];

            if (getserial == null)
                _model.serialNumber = "SERIAL0";

            // Converts the dynamic JSON value to int; a value of 4 gives slots 0 to 3.
            _slotCount = _jsonReader[_model.modelName][_model.serialNumber]["NUM_OF_PCIE_PORTS"];

            // Ensure PCIE initial after reset
            Thread.Sleep(3000);

            PowerOnPCIE();
        }

        protected override void OnStop()
        {
            base.OnStop();
        }


        protected override void OnShutdown()
        {
            // Slots are switched off before the service asks to stop itself; a failed stop request
            // is only printed.
            PowerDownPCIE();

            using (ServiceController s = new ServiceController(this.ServiceName))
            {
                try
                {
                    s.Stop();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            base.OnShutdown();
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            // Either resume status turns the slots back on; all other power events only reach the
            // base class.
            if (powerStatus.HasFlag(PowerBroadcastStatus.ResumeSuspend) ||
                powerStatus.HasFlag(PowerBroadcastStatus.ResumeAutomatic))
            {
                PowerOnPCIE();
            }

            return base.OnPowerEvent(powerStatus);
        }


        protected void PowerOnPCIE()
        {
            for (int i = 0; i < _slotCount; ++i)
                MxpcieLibrary.SetPCIESlotStatus(i, 1);
        }

        protected void PowerDownPCIE()
        {
            for (int i = 0; i < _slotCount; ++i)
                MxpcieLibrary.SetPCIESlotStatus(i, 0);
        }

        private void GetModelInfo()
        {
            // MxpcieLibrary fills these two builders, which are then copied into _model.
            StringBuilder modelname = new StringBuilder();
            StringBuilder serialnum = new StringBuilder();

            _model.modelName = "";
            _model.serialNumber = "";

            try
            {
                // Wait rethrows any failure wrapped in an AggregateException, which the catch
                // below prints and rethrows.
                Task.Run(() => { MxpcieLibrary.GetModelInfo(modelname, serialnum); }).Wait();

                _model.modelName = modelname.ToString();
                _model.serialNumber = serialnum.ToString();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        private string ReadJson()
        {
            // This path is relative, so it depends on OnStart having set the current directory
            // first; model name M gives .\MxpcieProfile\MxpcieProfile[M].json.
            var jsonfilename = string.Format(@".\MxpcieProfile\MxpcieProfile[{0}].json", _model.modelName);

            try
            {
                using (StreamReader sr = new StreamReader(jsonfilename))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }
    }
}
