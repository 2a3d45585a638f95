/*
 * Backs a view of one or more TST100 locks, each built from three consecutive configuration
 * parameters. The commands all take a lock number and find the lock by that number. The async ones
 * set the lock's current action, send a lock command through the shared executor, update flags on
 * the lock, show a notification, and reset the action in a finally block. The synchronous ones
 * only toggle lock state such as password-change mode or Connected. UpdateLockStatuses applies
 * status and battery values delivered from outside to the matching locks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configuration.Generator.Shared.XmlModels;
using NORBETRA.Configurator.DeviceInternalStatuses.ResponseMappers.Results;
using Jalterex.WPF.Base;
using Jalterex.Wpf.Localization;
using UI.Core;
using UI.Core.Communication.Events.Notification;
using UI.Core.Communication.Models;
using UI.Core.EventMessenger;
using UI.Core.Factory;
using UI.Core.Factory.DynamicProperties;
using UI.Core.Helpers.Enums;

namespace NORBETRA.Configurator.DeviceInternalStatuses.TabControl.Tst100Lock
{
    public class Tst100LockViewModel : ViewModel
    {
        #region Private Fields

        private ObservableCollection<TstLock> _locks;
        /// <summary>
        /// Shared by every async command to send lock commands.
        /// </summary>
        private readonly ICommunication _commandExecutor = ResourceLocator.Find<CommandExecutor>(nameof(CommandExecutor), false);

        #endregion

        /// <summary>
        /// The locks are built before any command exists, so every command can look up a lock by
        /// number.
        /// </summary>
        public Tst100LockViewModel(TstLockConfiguration tstLockConfiguration)
        {
            _locks = CreateLockCollection(tstLockConfiguration);

            ConnectCommand = new AsyncCommand<int>(OnConnect);
            UpdateStatusCommand = new AsyncCommand<int>(OnUpdateStatus);
            UnlockCommand = new AsyncCommand<int>(OnUnlock);
            PasswordChangeCommand = new RelayCommand<int>(OnPasswordChange);
            ExitPasswordChangeCommand = new RelayCommand<int>(OnExitPasswordChange);
            GoToConfigurationCommand = new RelayCommand<int>(OnGoToConfiguration);
            SetNewPasswordCommand = new AsyncCommand<int>(OnSetNewPassword);
        }

        #region Commands

        public ObservableCollection<TstLock> Locks { get => _locks; set => SetProperty(ref _locks, value); }

        public AsyncCommand<int> ConnectCommand { get; }
        public AsyncCommand<int> UpdateStatusCommand { get; }
        public AsyncCommand<int> UnlockCommand { get; }
        public RelayCommand<int> PasswordChangeCommand { get; }
        public RelayCommand<int> ExitPasswordChangeCommand { get; }
        public RelayCommand<int> GoToConfigurationCommand { get; }
        public AsyncCommand<int> SetNewPasswordCommand { get; }

        #endregion

        /// <summary>
        /// Locks.First throws when no lock has this number, and that happens before the action is
        /// set or the try block is entered. Connected follows the command result, and both outcomes
        /// raise a notification.
        /// </summary>
        private async Task OnConnect(int lockNumber, CancellationToken cancellationToken)
        {
            var tstLock = Locks.First(x => x.Number == lockNumber);
            tstLock.TstCurrentAction = TstCurrentAction.Connecting;

            try
            {
                var result = await _commandExecutor.ExecuteLockCommand(tstLock, AdvancedCommand.CommandId.Lock1Connect, cancellationToken);
                tstLock.Connected = result.IsSuccess;

                Messenger.Instance.Send(result.IsFailure
                    ? MessageNotificationEventArgs.Failure(result.Error)
                    : MessageNotificationEventArgs.Success($"Successfully connected to lock no {tstLock.HumanReadableNumber}."));
            }
            finally
            {
                // In a finally block, so a thrown exception or cancellation also clears the action
                // state.
                tstLock.TstCurrentAction = TstCurrentAction.None;
            }
        }

        /// <summary>
        /// Only a failure produces a notification, with translated text and the error appended.
        /// This method changes no lock fields apart from the current action.
        /// </summary>
        private async Task OnUpdateStatus(int lockNumber, CancellationToken cancellationToken)
        {
            var tstLock = Locks.First(x => x.Number == lockNumber);
            tstLock.TstCurrentAction = TstCurrentAction.Updating;

            try
            {
                var result = await _commandExecutor.ExecuteLockCommand(tstLock, AdvancedCommand.CommandId.Lock1GetStatus, cancellationToken);
                if (result.IsFailure)
                {
                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure(
                        $"{LanguageDictionary.Current.Translate("notification.update_status_fail", null, "Failed to update status")}: {result.Error}"));
                }
            }
            finally
            {
                tstLock.TstCurrentAction = TstCurrentAction.None;
            }
        }

        /// <summary>
        /// Unlocked is set false again on failure, so a failed retry clears an earlier success.
        /// </summary>
        private async Task OnUnlock(int lockNumber, CancellationToken cancellationToken)
        {
            var tstLock = Locks.First(x => x.Number == lockNumber);
            tstLock.TstCurrentAction = TstCurrentAction.Unlocking;

            try
            {
                var result = await _commandExecutor.ExecuteLockCommand(tstLock, AdvancedCommand.CommandId.Lock1Unlock, cancellationToken);
                tstLock.Unlocked = result.IsSuccess;
                if (result.IsFailure)
                {
                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure(result.Error));
                }
            }
            finally
            {
                tstLock.TstCurrentAction = TstCurrentAction.None;
            }
        }

        /// <summary>
        /// The password model is reset before the form is shown, so earlier input is not reused.
        /// </summary>
        private void OnPasswordChange(int lockNumber)
        {
            var tstLock = Locks.First(x => x.Number == lockNumber);

            tstLock.PasswordModel.Reset();
            tstLock.PasswordChangeIsActive = true;
        }

        private void OnExitPasswordChange(int lockNumber)
        {
            Locks.First(x => x.Number == lockNumber).PasswordChangeIsActive = false;
        }

        /// <summary>
        /// Only clears Connected; no command is sent to the lock.
        /// </summary>
        private void OnGoToConfiguration(int lockNumber)
        {
            Locks.First(x => x.Number == lockNumber).Connected = false;
        }

        private async Task OnSetNewPassword(int lockNumber, CancellationToken cancellationToken)
        {
            var tstLock = Locks.First(x => x.Number == lockNumber);
            tstLock.TstCurrentAction = TstCurrentAction.SettingPassword;

            try
            {
                // Invalid input sends no command. Returning inside the try still runs the finally
                // block, so the action is reset.
                var result = tstLock.PasswordModel.IsValid();
                if (result.IsFailure)
                {
                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure(result.Error));
                    return;
                }

                var commandResult = await _commandExecutor.ExecuteLockCommand(tstLock, AdvancedCommand.CommandId.Lock1SetPassword, cancellationToken);
                if (commandResult.IsFailure)
                {
                    Messenger.Instance.Send(MessageNotificationEventArgs.Failure(
                        $"{LanguageDictionary.Current.Translate("notification.update_password_fail", null, "Failed to set new password")}: {commandResult.Error}"));
                    return;
                }

                // Password mode is closed before the delay, so the form disappears before the
                // success notice arrives.
                tstLock.PasswordChangeIsActive = false;

                await TaskEx.Delay(500, cancellationToken);
                Messenger.Instance.Send(MessageNotificationEventArgs.Success(LanguageDictionary.Current.Translate("notification.password_changed", null, "Successfully changed password")));
            }
            finally
            {
                tstLock.TstCurrentAction = TstCurrentAction.None;
            }
        }

        /// <summary>
        /// Each lock takes three consecutive parameter ids: type, number and battery. With
        /// ParameterStartId 100 and LockCount 2, lock 0 uses 100, 101 and 102, and lock 1 uses 103,
        /// 104 and 105.
        /// </summary>
        private ObservableCollection<TstLock> CreateLockCollection(TstLockConfiguration configuration)
        {
            var locks = new ObservableCollection<TstLock>();

            var startId = configuration.ParameterStartId;
            for (var i = 0; i < configuration.LockCount; i++)
            {
                var typeDataFromConfig = new UiControl
                {
                    ParameterId = startId,
                    ParameterType = "byte",
                    Default = "0"
                };
                var typeData = PropertyVault.Default.GenerateProperty(typeDataFromConfig);
                // The type choices are keyed with the type parameter id, so this call must come
                // before startId is incremented.
                var typeItems = GenerateLockTypesCollection(startId, configuration.CollectionConfiguration);
                startId++;

                var numData = PropertyVault.Default.GenerateProperty(new UiControl
                {
                    ParameterId = startId,
                    ParameterType = "string",
                    Default = string.Empty
                });
                startId++;

                var batteryData = PropertyVault.Default.GenerateProperty(new UiControl
                {
                    ParameterId = startId,
                    ParameterType = "byte",
                    Default = "0"
                });
                startId++;

                // The lock number is the zero-based loop index, which is the value the command
                // handlers and UpdateLockStatuses match on.
                locks.Add(new TstLock(i, typeData, typeItems, numData, batteryData));
            }

            return locks;
        }

        /// <summary>
        /// Builds one selectable item per configured collection item. Every item carries the same
        /// key, the type property id as an invariant-culture string, together with the collection
        /// name.
        /// </summary>
        private static IEnumerable<SelectableDynamicPropertyBase<int>> GenerateLockTypesCollection(int typePropertyId, CollectionConfiguration collectionConfiguration)
        {
            var commandTypeItems = new List<SelectableDynamicPropertyBase<int>>();
            foreach (var collectionItem in collectionConfiguration.CollectionItems)
            {
                commandTypeItems.Add(new SelectableDynamicPropertyBase<int>(collectionItem.Text)
                {
                    Key = typePropertyId.ToString(CultureInfo.InvariantCulture),
                    CollectionName = collectionConfiguration.Name,
                    Value = collectionItem.Value
                });
            }

            return commandTypeItems;
        }

        /// <summary>
        /// Entries whose lock number matches no lock are skipped, not treated as errors.
        /// </summary>
        public void UpdateLockStatuses(IEnumerable<LockInternalStatuses> lockInternalStatuses)
        {
            foreach (var lockInternalStatus in lockInternalStatuses)
            {
                var number = lockInternalStatus.LockNumber;
                var tstLock = Locks.FirstOrDefault(x => x.Number == number);
                if (tstLock is null)
                    continue;

                // The raw status value is cast straight to TstStatus, so a value with no named
                // member is kept as an unnamed enum value.
                tstLock.LockStatus = (TstStatus)lockInternalStatus.LockStatusValue;
                tstLock.BatteryStatus = lockInternalStatus.BatteryLevelStatusValue;
            }
        }
    }
}
