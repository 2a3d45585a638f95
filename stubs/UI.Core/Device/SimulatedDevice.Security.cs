// Stand-in for the device itself: its two SIM cards and stored certificate files.
using System.Collections.Generic;
using UI.Core.Communication;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Device.Simulation
{
    public partial class SimulatedDevice
    {
        /// <summary>SIM 1 and SIM 2.</summary>
        public SimulatedSim[] Sims { get; } = { new SimulatedSim(), new SimulatedSim() };

        /// <summary>Index of the SIM in use: 0 for SIM 1, 1 for SIM 2.</summary>
        public int ActiveSim { get; set; }

        /// <summary>Certificate files stored on the device by path.</summary>
        public Dictionary<string, SimulatedFile> CertificateFiles { get; } = new Dictionary<string, SimulatedFile>();

        /// <summary>Code that lifts the device's SIM lock; a right code puts the device back on the base spec.</summary>
        public string SimUnlockCode { get; set; } = string.Empty;

        public SimulatedSim CurrentSim => Sims[ActiveSim];

        /// <summary>Runs a PIN operation on the SIM in use as the SIM would; the answer says whether it took it and why not.</summary>
        public SimOperationInfo RunSimPinOperation(SimPinOperationCode operation, string pin, string newPin)
        {
            if (operation == SimPinOperationCode.ToggleActiveSim)
            {
                ActiveSim = 1 - ActiveSim;
                return new SimOperationInfo(true, $"SIM {ActiveSim + 1} is active");
            }
            SimulatedSim sim = CurrentSim;
            if (sim.Status == SimStatus.Absent)
                return new SimOperationInfo(false, "SIM is absent");
            if (sim.Status == SimStatus.PukNeed)
                return new SimOperationInfo(false, "SIM is blocked");
            if (operation == SimPinOperationCode.EnterPin ? sim.Status != SimStatus.PinNeed : sim.Status != SimStatus.Working)
                return new SimOperationInfo(false, operation == SimPinOperationCode.EnterPin ? "PIN is not needed" : "SIM not ready");
            if (pin != sim.Pin)
            {
                sim.RetryLeft--;
                if (sim.RetryLeft <= 0)
                {
                    sim.RetryLeft = 0;
                    sim.Status = SimStatus.PukNeed;
                }
                return new SimOperationInfo(false, $"Wrong PIN, {sim.RetryLeft} attempts left");
            }
            sim.RetryLeft = SimulatedSim.PinAttempts;
            switch (operation)
            {
                case SimPinOperationCode.EnterPin:
                    sim.Status = SimStatus.Working;
                    return new SimOperationInfo(true, "PIN accepted");
                case SimPinOperationCode.EnablePinProtection:
                    sim.PinEnabled = true;
                    return new SimOperationInfo(true, "PIN protection enabled");
                case SimPinOperationCode.DisablePinProtection:
                    sim.PinEnabled = false;
                    return new SimOperationInfo(true, "PIN protection disabled");
                default:
                    sim.Pin = newPin;
                    return new SimOperationInfo(true, "PIN changed");
            }
        }

        /// <summary>Puts the SIM part of the device-info answer: both SIM states, the SIM in use (0 or 1) and its PIN state.</summary>
        public void FillSimInfo(DeviceInfo info)
        {
            info.Sim1Status = Sims[0].Status.Code;
            info.Sim2Status = Sims[1].Status.Code;
            info.ActiveSim = ActiveSim;
            info.ActiveSimLockEnabled = CurrentSim.PinEnabled;
            info.ActiveSimRetryLeft = CurrentSim.RetryLeft;
        }
    }

    /// <summary>A SIM card: absent until a test or the setting puts one in.</summary>
    public class SimulatedSim
    {
        public const int PinAttempts = 3;

        public SimStatus Status { get; set; } = SimStatus.Absent;

        public string Pin { get; set; } = string.Empty;

        /// <summary>Whether the SIM asks for its PIN.</summary>
        public bool PinEnabled { get; set; }

        public int RetryLeft { get; set; } = PinAttempts;
    }

    /// <summary>A file on the device with its type.</summary>
    public class SimulatedFile
    {
        public FileManagementRequestParameterDownloadValue Type { get; set; }

        public byte[] Content { get; set; }
    }
}
