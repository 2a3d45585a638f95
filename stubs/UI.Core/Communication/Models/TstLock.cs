// Stand-in for UI.Core's lock panel model: one lock the device talks to (its type, number and battery parameters),
// the action running on it, its last reported state and the password change form; plus the lock command ids.
using System.Collections.Generic;
using Jalterex.Functional;
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Communication.Models
{
    public enum TstCurrentAction
    {
        None,
        Connecting,
        Updating,
        Unlocking,
        SettingPassword
    }

    /// <summary>State a lock reports.</summary>
    public enum TstStatus
    {
        Unknown,
        Locked,
        Unlocked
    }

    public static class AdvancedCommand
    {
        public enum CommandId
        {
            Lock1Connect,
            Lock1GetStatus,
            Lock1Unlock,
            Lock1SetPassword
        }
    }

    public class TstLock : NotifyingObject
    {
        private TstCurrentAction _tstCurrentAction;
        private bool _connected;
        private bool _unlocked;
        private bool _passwordChangeIsActive;
        private TstStatus _lockStatus;
        private int _batteryStatus;

        public TstLock(int number, DynamicPropertyBase type, IEnumerable<SelectableDynamicPropertyBase<int>> typeItems, DynamicPropertyBase lockNumber, DynamicPropertyBase battery)
        {
            Number = number;
            Type = type;
            TypeItems = typeItems;
            LockNumber = lockNumber;
            Battery = battery;
        }

        /// <summary>Place of the lock in the panel, from 0.</summary>
        public int Number { get; }

        public int HumanReadableNumber => Number + 1;

        public DynamicPropertyBase Type { get; }

        public IEnumerable<SelectableDynamicPropertyBase<int>> TypeItems { get; }

        /// <summary>The lock's own number parameter, which the device addresses the lock by.</summary>
        public DynamicPropertyBase LockNumber { get; }

        public DynamicPropertyBase Battery { get; }

        public string LockId => LockNumber.GetValue()?.ToString();

        public TstLockPasswordModel PasswordModel { get; } = new TstLockPasswordModel();

        public TstCurrentAction TstCurrentAction { get => _tstCurrentAction; set => Set(ref _tstCurrentAction, value); }

        public bool Connected { get => _connected; set => Set(ref _connected, value); }

        public bool Unlocked { get => _unlocked; set => Set(ref _unlocked, value); }

        public bool PasswordChangeIsActive { get => _passwordChangeIsActive; set => Set(ref _passwordChangeIsActive, value); }

        public TstStatus LockStatus { get => _lockStatus; set => Set(ref _lockStatus, value); }

        public int BatteryStatus { get => _batteryStatus; set => Set(ref _batteryStatus, value); }
    }

    /// <summary>The lock's password change form: the current password and the new one typed twice.</summary>
    public class TstLockPasswordModel : NotifyingObject
    {
        private string _currentPassword;
        private string _newPassword;
        private string _repeatPassword;

        public string CurrentPassword { get => _currentPassword; set => Set(ref _currentPassword, value); }

        public string NewPassword { get => _newPassword; set => Set(ref _newPassword, value); }

        public string RepeatPassword { get => _repeatPassword; set => Set(ref _repeatPassword, value); }

        public Result IsValid()
        {
            if (string.IsNullOrEmpty(NewPassword))
                return Result.Fail("New password is empty");
            return NewPassword == RepeatPassword ? Result.Ok() : Result.Fail("Passwords do not match");
        }

        public void Reset()
        {
            CurrentPassword = null;
            NewPassword = null;
            RepeatPassword = null;
        }
    }
}
