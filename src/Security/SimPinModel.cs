/*
 * Holds PIN state for the SIM slot numbered by Sim: its status, five PIN text fields for entering,
 * enabling, disabling and changing the PIN, retries left, an active flag, a SIM-lock flag and
 * result message flags. The indexer implements IDataErrorInfo, routing each PIN field through the
 * same check in GetErrorMessage and returning null for any other property. Reset returns
 * everything except Sim to its default.
 */
using System;
using System.ComponentModel;
using Jalterex.WPF.Base;
using UI.Core.Helpers;

namespace NORBETRA.Configurator.Security
{
    public class SimPinModel : Model, IDataErrorInfo
    {
        private int _sim;

        private bool _showError;

        private bool _showSuccess;

        private string _message;

        private SimStatus _simStatus;
        
        private string _enterPin;
        
        private string _enablePin;
        
        private string _disablePin;
        
        private string _changePin1;
        
        private string _changePin2;
        
        private int _retryLeft;
        
        private bool _active;

        private bool _simLockEnabled;

        public SimPinModel(int sim)
        {
            Sim = sim;
        }

        public int Sim
        {
            get => _sim;
            set => SetProperty(ref _sim, value);
        }

        public bool ShowError
        {
            get => _showError;
            set => SetProperty(ref _showError, value);
        }

        public bool ShowSuccess
        {
            get => _showSuccess;
            set => SetProperty(ref _showSuccess, value);
        }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }
        
        public SimStatus SimStatus
        {
            get => _simStatus;
            set => SetProperty(ref _simStatus, value);
        }

        public string EnterPin
        {
            get => _enterPin;
            set => SetProperty(ref _enterPin, value);
        }

        public string EnablePin
        {
            get => _enablePin;
            set => SetProperty(ref _enablePin, value);
        }

        public string DisablePin
        {
            get => _disablePin;
            set => SetProperty(ref _disablePin, value);
        }

        public string ChangePin1
        {
            get => _changePin1;
            set => SetProperty(ref _changePin1, value);
        }

        public string ChangePin2
        {
            get => _changePin2;
            set => SetProperty(ref _changePin2, value);
        }

        public int RetryLeft
        {
            get => _retryLeft;
            set => SetProperty(ref _retryLeft, value);
        }

        public bool Active
        {
            get => _active;
            set => SetProperty(ref _active, value);
        }

        public bool SimLockEnabled
        {
            get => _simLockEnabled;
            set => SetProperty(ref _simLockEnabled, value);
        }

        /// <summary>
        /// Sim and Error are not touched; everything else is cleared, including RetryLeft set to 0,
        /// which makes any later non-empty PIN fail the retry check until RetryLeft is set again.
        /// </summary>
        public void Reset()
        {
            SimStatus = null;
            EnablePin = null;
            EnterPin = null;
            DisablePin = null;
            ChangePin1 = null;
            ChangePin2 = null;
            RetryLeft = 0;
            Active = false;
            ShowError = false;
            ShowSuccess = false;
            Message = null;
            SimLockEnabled = false;
        }


        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case nameof(EnterPin):
                        return GetErrorMessage(columnName, EnterPin);
                    case nameof(EnablePin):
                        return GetErrorMessage(columnName, EnablePin);
                    case nameof(DisablePin):
                        return GetErrorMessage(columnName, DisablePin);
                    case nameof(ChangePin1):
                        return GetErrorMessage(columnName, ChangePin1);
                    case nameof(ChangePin2):
                        return GetErrorMessage(columnName, ChangePin2);
                }

                return null;
            }
        }

        public string Error { get; private set; }
        
        /// <summary>
        /// Checks run in a fixed order and the first failure is stored in Error and returned:
        /// empty, inactive SIM, not numeric, too short, too few retries, SIM not ready.
        /// </summary>
        private string GetErrorMessage(string columnName, string columnValue)
        {
            // An empty field never shows an error, even when the SIM is inactive.
            if (string.IsNullOrEmpty(columnValue))
            {
                Error = null;

                return Error;
            }

            if (!Active)
            {
                Error = "SIM is not active";

                return Error;
            }

            // Text outside the int range, such as "12345678901", fails to parse and gets the same
            // message as letters.
            if (!int.TryParse(columnValue, out int pin))
            {
                Error = "Only numbers are allowed";

                return Error;
            }

            // The parsed number, printed and left-padded with zeros to the input length, must
            // equal the input, which rejects signs and spaces such as "+1234" or " 1234" while
            // keeping leading zeros: "0012" parses to 12, pads back to "0012" and passes.
            if (pin < 0 || string.Compare(pin.ToString().PadLeft(columnValue.Length, '0'), columnValue, StringComparison.InvariantCulture) != 0)
            {
                Error = "Only numbers are allowed";

                return Error;
            }

            // Length is checked only after the numeric checks, so "123" gets "PIN too short" but
            // "12a" gets the numbers message.
            if (columnValue.Length < 4)
            {
                Error = "PIN too short";

                return Error;
            }

            // Any RetryLeft below 2, including 0, returns this message.
            if (RetryLeft < 2)
            {
                Error = "1 attempt left";

                return Error;
            }

            // EnterPin skips this check; the other four fields need SimStatus to be Working.
            if (!string.Equals(columnName, nameof(EnterPin), StringComparison.Ordinal) && SimStatus != SimStatus.Working)
            {
                Error = "SIM not ready";

                return Error;
            }

            return null;
        }
    }
}
