/*
 * Exercises the security page against a simulated device. Each test sets SIM, keyword, certificate
 * or binding state on `_device`, shows the page through ShowPage, and drives its commands and
 * validation indexers. It then checks both the page models and the simulated device. The
 * constructor plugs the device in, connects it online and registers a main window view model; it
 * also gathers every message notification into `_messages`, and Dispose removes the page and that
 * subscription. xUnit builds a new instance for each test, so this setup and teardown wrap every
 * test. The last test builds the offline page from a configuration's keyword.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NORBETRA.Configurator.Properties;
using NORBETRA.Configurator.Security;
using NORBETRA.Configurator.SecurityOffline;
using UI.Core;
using UI.Core.Communication.Events;
using UI.Core.Communication.Events.Notification;
using UI.Core.Conventions;
using UI.Core.Device.Simulation;
using UI.Core.EventMessenger;
using UI.Core.Factory.Controls;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;
using Xunit;

namespace NORBETRA.Configurator.Tests
{
    /// <summary>
    /// The Security page on a connected simulated device, and the offline keyword page. The file
    /// dialog of the certificate upload and the folder opening need Windows and are not run here.
    /// </summary>
    public class SecurityTests : IDisposable
    {
        /// <summary>
        /// Every message notification sent through the messenger during a test lands here in send
        /// order; tests search it for notices such as "not supported", a failed ICCID bind or a
        /// finished download.
        /// </summary>
        private readonly List<MessageNotificationEventArgs> _messages = new List<MessageNotificationEventArgs>();
        private readonly SimulatedDevice _device;
        /// <summary>
        /// Assigned only by ShowPage, so it stays null in tests that never show the page; Dispose
        /// uses `?.` for that case.
        /// </summary>
        private SecurityViewModel _page;

        public SecurityTests()
        {
            _device = TestDevice.Plug();
            // Keyword support is switched on before connecting, so the keyword model can report
            // KeywordSupported once the page has polled.
            _device.KeywordSupported = true;
            // A constructor cannot await, so it blocks here; the connection has to be complete
            // before any test reads CurrentDevice.
            TestDevice.ConnectAsync().Wait();
            TestDevice.CurrentDevice.SetConfigurationTypeOnline();
            // Registers a main window view model under the MainViewModel name, so a lookup of that
            // name during the tests finds an instance.
            TestDevice.RegisterLocator((nameof(ViewModelLocator.MainViewModel), new MainWindowViewModel()));
            // `this` is the subscription key that Dispose passes to UnSubscribe.
            Messenger.Instance.Subscribe<MessageNotificationEventArgs>(this, _messages.Add);
        }

        public void Dispose()
        {
            // Calls the counterpart of the OnChangedInit that ShowPage ran, as leaving the page
            // would.
            _page?.OnChangeCleanup();
            Messenger.Instance.UnSubscribe<MessageNotificationEventArgs>(this);
        }

        /// <summary>The page as the menu shows it: created, then made the current page (first poll round done).</summary>
        private SecurityViewModel ShowPage(StatusProtocolFeatures features = StatusProtocolFeatures.None)
        {
            // Features are set before the page is created so its first poll already sees them. The
            // default None leaves every optional feature off.
            TestDevice.CurrentDevice.StatusProtocolFeatures = features;
            _page = new SecurityViewModel();
            // After this call the models hold the first poll's values, so tests can assert
            // straight away without waiting.
            _page.OnChangedInit();
            return _page;
        }

        /// <summary>
        /// Index 0 is the slot that Sim1Model shows and index 1 the slot for Sim2Model, as the
        /// toggle test confirms.
        /// </summary>
        private void InsertSim(int index, SimStatus status, string pin, bool pinEnabled)
        {
            _device.Sims[index].Status = status;
            _device.Sims[index].Pin = pin;
            _device.Sims[index].PinEnabled = pinEnabled;
        }

        [Fact]
        public void PollReadsSimsKeywordAndCertificates()
        {
            InsertSim(0, SimStatus.Working, "1234", true);
            _device.Keyword = "abcd";
            // The certificate's type comes from its file name; the page later shows that type in
            // brackets after the name.
            _device.CertificateFiles["ca.pem"] = new SimulatedFile { Type = CertificatesUtils.GetTypeFromFileName("ca.pem"), Content = new byte[] { 1 } };

            var page = ShowPage(StatusProtocolFeatures.Mqtt);

            // SIM 0 is active on a fresh device, so the page's current PIN model is the first
            // SIM's.
            Assert.Same(page.Sim1Model, page.CurrentSimPinModel);
            Assert.True(page.Sim1Model.Active);
            Assert.Equal(SimStatus.Working, page.Sim1Model.SimStatus);
            Assert.Equal(SimStatus.Absent, page.Sim2Model.SimStatus);
            Assert.True(page.Sim1Model.SimLockEnabled);
            // A fresh SIM reports three PIN attempts.
            Assert.Equal(3, page.Sim1Model.RetryLeft);
            Assert.True(page.KeywordModel.KeywordSupported);
            Assert.True(page.KeywordModel.IsSecured);
            // The display name is the file name followed by its type in brackets: "ca.pem" becomes
            // "ca.pem (CA)".
            Assert.Equal("ca.pem (CA)", page.CertificateFilesModel.CertificatesInDevice.Single().DisplayName);
        }

        [Fact]
        public async Task EnterPinUnlocksSimAndPinWithLettersIsRefused()
        {
            InsertSim(0, SimStatus.PinNeed, "1234", true);
            var page = ShowPage();

            page.Sim1Model.EnterPin = "12a4";
            // The model's string indexer returns the validation error for the named property.
            Assert.Equal("Only numbers are allowed", page.Sim1Model[nameof(SimPinModel.EnterPin)]);

            page.Sim1Model.EnterPin = "1234";
            // A null from the indexer means valid, and only then does the test expect the
            // enter-PIN command to be executable.
            Assert.Null(page.Sim1Model[nameof(SimPinModel.EnterPin)]);
            Assert.True(page.EnterPinAsyncCommand.CanExecute(null));
            await page.EnterPinAsyncCommand.ExecuteAsync(null);

            Assert.Equal(SimStatus.Working, _device.Sims[0].Status);
            Assert.Equal(SimStatus.Working, page.Sim1Model.SimStatus);
            Assert.True(page.Sim1Model.ShowSuccess);
            Assert.Equal("PIN accepted", page.Sim1Model.Message);
        }

        [Fact]
        public async Task EnableAndDisablePinProtection()
        {
            InsertSim(0, SimStatus.Working, "1234", false);
            var page = ShowPage();

            page.Sim1Model.EnablePin = "1234";
            await page.EnablePinProtectionAsyncCommand.ExecuteAsync(null);
            Assert.True(_device.Sims[0].PinEnabled);
            Assert.True(page.Sim1Model.SimLockEnabled);
            // A successful enable clears the PIN box to an empty string, not to null.
            Assert.Equal(string.Empty, page.Sim1Model.EnablePin);

            page.Sim1Model.DisablePin = "1234";
            await page.DisablePinProtectionAsyncCommand.ExecuteAsync(null);
            Assert.False(_device.Sims[0].PinEnabled);
            Assert.False(page.Sim1Model.SimLockEnabled);
        }

        [Fact]
        public async Task ChangePinWithWrongCurrentPinShowsDeviceAnswerAndSpendsAttempt()
        {
            InsertSim(0, SimStatus.Working, "1234", true);
            var page = ShowPage();

            page.Sim1Model.ChangePin1 = "9999";
            page.Sim1Model.ChangePin2 = "4321";
            // The current PIN given is 9999, but the SIM holds 1234, so the device refuses. The
            // message carries its count: 3 attempts minus 1 leaves "2 attempts left".
            await page.ChangePinAsyncCommand.ExecuteAsync(null);
            Assert.True(page.Sim1Model.ShowError);
            Assert.Equal("Wrong PIN, 2 attempts left", page.Sim1Model.Message);
            // A refused change leaves the stored PIN untouched.
            Assert.Equal("1234", _device.Sims[0].Pin);

            page.Sim1Model.ChangePin1 = "1234";
            page.Sim1Model.ChangePin2 = "4321";
            await page.ChangePinAsyncCommand.ExecuteAsync(null);
            Assert.Equal("4321", _device.Sims[0].Pin);
            Assert.True(page.Sim1Model.ShowSuccess);
        }

        [Fact]
        public async Task ToggleActiveSimMovesPageToSecondSim()
        {
            InsertSim(0, SimStatus.Working, "1234", false);
            InsertSim(1, SimStatus.PinNeed, "5678", true);
            var page = ShowPage();

            // The toggle switches the device from SIM 0 to SIM 1, and the page follows with its
            // current model.
            await page.ToggleActiveSimAsyncCommand.ExecuteAsync(null);

            Assert.Equal(1, _device.ActiveSim);
            Assert.Same(page.Sim2Model, page.CurrentSimPinModel);
            Assert.True(page.Sim2Model.Active);
            Assert.False(page.Sim1Model.Active);
            // The SIM that is no longer active reports 0 attempts left.
            Assert.Equal(0, page.Sim1Model.RetryLeft);
            Assert.True(page.Sim2Model.SimLockEnabled);
        }

        [Fact]
        public void PinBoxRulesInOrder()
        {
            // A new SimPinModel is inactive. The inactive rule is checked before the content, so
            // even a valid "1234" gets "SIM is not active".
            var sim = new SimPinModel(1) { EnablePin = "1234" };
            Assert.Equal("SIM is not active", sim[nameof(SimPinModel.EnablePin)]);

            sim.Active = true;
            sim.RetryLeft = 3;
            sim.SimStatus = SimStatus.Working;
            // A plus sign, a leading space and a minus sign fail the digits check, and so do 11
            // digits, with the same message rather than a length message.
            foreach (var notDigits in new[] { "+1234", " 1234", "-1234", "12345678901" })
            {
                sim.EnablePin = notDigits;
                Assert.Equal("Only numbers are allowed", sim[nameof(SimPinModel.EnablePin)]);
            }
            // Three digits give "PIN too short". "0012" passes, so leading zeros count as digits
            // and four digits are enough.
            sim.EnablePin = "123";
            Assert.Equal("PIN too short", sim[nameof(SimPinModel.EnablePin)]);
            sim.EnablePin = "0012";
            Assert.Null(sim[nameof(SimPinModel.EnablePin)]);

            // With the SIM waiting for its PIN, the enable box reports "SIM not ready" while the
            // enter box stays valid.
            sim.SimStatus = SimStatus.PinNeed;
            Assert.Equal("SIM not ready", sim[nameof(SimPinModel.EnablePin)]);
            sim.EnterPin = "0012";
            Assert.Null(sim[nameof(SimPinModel.EnterPin)]);

            // With one attempt left, even a valid PIN shows a warning in the enter box.
            sim.RetryLeft = 1;
            Assert.Equal("1 attempt left", sim[nameof(SimPinModel.EnterPin)]);
        }

        [Fact]
        public async Task SetKeywordAndMismatchedRepeatIsRefused()
        {
            var page = ShowPage();
            var keyword = page.KeywordModel;

            // The mismatch is reported on the repeat field only; the first field stays valid, yet
            // the command is disabled.
            keyword.SetKeywordText = "abcd12";
            keyword.SetKeywordTextRepeat = "abcd13";
            Assert.Null(keyword[nameof(KeywordModel.SetKeywordText)]);
            Assert.Equal("Entered keywords do not match", keyword[nameof(KeywordModel.SetKeywordTextRepeat)]);
            Assert.False(page.SetKeywordAsyncCommand.CanExecute(null));

            keyword.SetKeywordTextRepeat = "abcd12";
            Assert.Null(keyword[nameof(KeywordModel.SetKeywordTextRepeat)]);
            Assert.True(page.SetKeywordAsyncCommand.CanExecute(null));
            await page.SetKeywordAsyncCommand.ExecuteAsync(null);

            // Success updates both the simulated device and the app's current device model.
            Assert.Equal("abcd12", _device.Keyword);
            Assert.Equal("abcd12", TestDevice.CurrentDevice.Keyword);
            Assert.True(keyword.ShowSuccess);
            Assert.Equal("Keyword set", keyword.Message);
            Assert.True(keyword.IsSecured);
            // The entry box is cleared after success.
            Assert.Equal(string.Empty, keyword.SetKeywordText);
        }

        [Fact]
        public async Task ChangeKeywordNeedsBothEntriesAndRightOldKeyword()
        {
            _device.Keyword = "abcd";
            var page = ShowPage();
            var keyword = page.KeywordModel;

            // With only the old keyword typed, the missing new one is reported on the old
            // keyword's field.
            keyword.ChangeOldKeyword = "abcd";
            Assert.Equal("New keyword is missing", keyword[nameof(KeywordModel.ChangeOldKeyword)]);
            keyword.ChangeNewKeyword = "efgh5";
            Assert.Null(keyword[nameof(KeywordModel.ChangeNewKeyword)]);
            Assert.Null(keyword[nameof(KeywordModel.ChangeOldKeyword)]);
            Assert.True(page.ChangeKeywordAsyncCommand.CanExecute(null));
            await page.ChangeKeywordAsyncCommand.ExecuteAsync(null);
            Assert.Equal("efgh5", _device.Keyword);
            Assert.Equal("efgh5", TestDevice.CurrentDevice.Keyword);
            Assert.Equal("Keyword changed", keyword.Message);

            // The keyword is now "efgh5", so "abcd" is the wrong old keyword. The device keeps
            // "efgh5" and the model shows the failure.
            keyword.ChangeOldKeyword = "abcd";
            keyword.ChangeNewKeyword = "ijkl";
            await page.ChangeKeywordAsyncCommand.ExecuteAsync(null);
            Assert.Equal("efgh5", _device.Keyword);
            Assert.True(keyword.ShowError);
            Assert.Equal("Failed to change keyword", keyword.Message);

            // New keyword first, each field validated as it changes (as WPF does): the old keyword
            // clears the new one's "Old keyword is missing".
            keyword.PropertyChanged += (s, e) => _ = keyword[e.PropertyName];
            keyword.ChangeNewKeyword = "mnop";
            Assert.False(page.ChangeKeywordAsyncCommand.CanExecute(null));
            keyword.ChangeOldKeyword = "efgh5";
            Assert.True(page.ChangeKeywordAsyncCommand.CanExecute(null));
        }

        [Fact]
        public async Task RemoveKeywordOnlyWithRightKeyword()
        {
            _device.Keyword = "abcd";
            // The keyword is entered on the executor first, and the result must succeed before the
            // page is shown.
            Assert.True((await TestDevice.Executor.EnterKeyword("abcd", CancellationToken.None)).Value.ResultSuccess);
            // The current device model is given the same keyword so it matches the simulated
            // device.
            TestDevice.CurrentDevice.Keyword = "abcd";
            var page = ShowPage();

            // A wrong keyword leaves the device keyword as it was.
            page.KeywordModel.RemoveKeyword = "wxyz";
            await page.RemoveKeywordAsyncCommand.ExecuteAsync(null);
            Assert.Equal("abcd", _device.Keyword);
            Assert.Equal("Failed to remove keyword", page.KeywordModel.Message);

            page.KeywordModel.RemoveKeyword = "abcd";
            await page.RemoveKeywordAsyncCommand.ExecuteAsync(null);
            // Removal sets the keyword to null on both the simulated and the current device.
            Assert.Null(_device.Keyword);
            Assert.Null(TestDevice.CurrentDevice.Keyword);
            Assert.Equal("Keyword removed", page.KeywordModel.Message);
            Assert.False(page.KeywordModel.IsSecured);
        }

        [Fact]
        public void KeywordEntryRules()
        {
            // CheckInput returns a result with IsSuccess or an Error message. Keywords must be 4
            // to 10 characters long, using only the Latin letters a–z and A–Z and digits.
            var keyword = new KeywordModel();
            Assert.True(keyword.CheckInput("abCD12").IsSuccess);
            Assert.Equal("Keyword must have at least 4 characters", keyword.CheckInput("abc").Error);
            Assert.Equal("Keyword must have at most 10 characters", keyword.CheckInput("abcdefghijk").Error);
            Assert.Equal("Only Latin letters and digits are allowed", keyword.CheckInput("ab cd").Error);
            // A non-Latin letter such as "ä" fails like a space does.
            Assert.Equal("Only Latin letters and digits are allowed", keyword.CheckInput("abcdä").Error);

            // The property indexer reports the same error as CheckInput, and SetKeywordValid turns
            // false.
            keyword.SetKeywordText = "ab cd";
            Assert.Equal("Only Latin letters and digits are allowed", keyword[nameof(KeywordModel.SetKeywordText)]);
            Assert.False(keyword.SetKeywordValid);
        }

        [Fact]
        public async Task SimUnlockResetsSpecIdOnlyWhenDeviceSupportsIt()
        {
            // The simulated device starts at spec ID 2 with the unlock code that the last attempt
            // will match.
            _device.SpecId = 2;
            _device.SimUnlockCode = "777888";
            var resets = new List<ResetSpecIdEventArgs>();
            // Every ResetSpecIdEventArgs sent through the messenger is collected here. The finally
            // block unsubscribes even if an assertion fails, so later tests are not affected.
            Messenger.Instance.Subscribe<ResetSpecIdEventArgs>(this, resets.Add);
            try
            {
                var page = ShowPage();
                page.SimUnlockCode = "777888";
                // Without the ResetSpecId feature the unlock changes nothing on the device, and a
                // "not supported" notice is sent.
                await page.UnlockSimCardCommand.ExecuteAsync(null);
                Assert.Equal(2, _device.SpecId);
                Assert.Contains(_messages, m => m.Message == LocalizableStrings.Notification_Not_Supported());

                // The feature is set on the current device after the page was shown, and the next
                // unlock already uses it.
                TestDevice.CurrentDevice.StatusProtocolFeatures = StatusProtocolFeatures.ResetSpecId;
                page.SimUnlockCode = "000000";
                // A wrong code sends no reset event.
                await page.UnlockSimCardCommand.ExecuteAsync(null);
                Assert.Empty(resets);

                page.SimUnlockCode = "777888";
                // The right code sends exactly one reset event and moves the device's spec ID from
                // 2 to 1.
                await page.UnlockSimCardCommand.ExecuteAsync(null);
                Assert.Single(resets);
                Assert.Equal(1, _device.SpecId);
            }
            finally
            {
                Messenger.Instance.UnSubscribe<ResetSpecIdEventArgs>(this);
            }
        }

        [Fact]
        public async Task IccidBindAndUnbind()
        {
            _device.IccidActivationCode = "123456";
            var page = ShowPage(StatusProtocolFeatures.IccidBindingSupported);

            // A code containing letters keeps the bind command disabled.
            page.IccidActivationCode = "12ab";
            Assert.False(page.BindIccidAsyncCommand.CanExecute(null));

            page.IccidActivationCode = "654321";
            // A wrong code produces the failure message, clears the code to null and marks it
            // invalid.
            await page.BindIccidAsyncCommand.ExecuteAsync(null);
            Assert.Contains(_messages, m => m.Message == LocalizableStrings.Messages_Failed_To_Bind_Device_With_Iccid());
            Assert.Null(page.IccidActivationCode);
            Assert.False(page.IsIccidActivationCodeValid);

            page.IccidActivationCode = "123456";
            Assert.True(page.BindIccidAsyncCommand.CanExecute(null));
            await page.BindIccidAsyncCommand.ExecuteAsync(null);
            // The simulated device and the app's device model use different values for the same
            // bound state: Bind on the device, Enabled in the app.
            Assert.Equal(IccidBindStatus.Bind, _device.IccidBindStatus);
            Assert.Equal(IccidBindStatus.Enabled, TestDevice.CurrentDevice.IccidBindStatus);

            page.IccidActivationCode = "123456";
            // Unbinding gives NotInitialized on the device and Disabled in the app.
            await page.UnbindIccidAsyncCommand.ExecuteAsync(null);
            Assert.Equal(IccidBindStatus.NotInitialized, _device.IccidBindStatus);
            Assert.Equal(IccidBindStatus.Disabled, TestDevice.CurrentDevice.IccidBindStatus);
        }

        [Fact]
        public async Task DownloadCheckedCertificatesAsZipThenDeleteThem()
        {
            // The "N" format gives a GUID as 32 hex digits without hyphens, so each run gets its
            // own folder.
            string saveDir = Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N"));
            // Downloads go to the folder in this setting; the finally block resets it to empty and
            // deletes the folder.
            Settings.Default.DownloadedCertificatesSaveDir = saveDir;
            _device.CertificateFiles["ca.pem"] = new SimulatedFile { Type = CertificatesUtils.GetTypeFromFileName("ca.pem"), Content = new byte[] { 1, 2 } };
            _device.CertificateFiles["client.key"] = new SimulatedFile { Type = CertificatesUtils.GetTypeFromFileName("client.key"), Content = new byte[] { 3 } };
            try
            {
                var page = ShowPage(StatusProtocolFeatures.Mqtt);
                // With no file checked, the download command is disabled.
                Assert.False(page.DownloadCertificateFilesAsyncCommand.CanExecute(null));
                page.CertificateFilesModel.CertificatesInDevice.Single(f => f.ActualName == "ca.pem").IsChecked = true;

                await page.DownloadCertificateFilesAsyncCommand.ExecuteAsync(null);
                // The download leaves exactly one zip and no subfolders, and the zip holds only
                // the checked file.
                string zipPath = Assert.Single(Directory.GetFiles(saveDir, "*.zip"));
                Assert.Empty(Directory.GetDirectories(saveDir));
                using (var zip = ZipFile.OpenRead(zipPath))
                    Assert.Equal("ca.pem", zip.Entries.Single().FullName);
                Assert.Contains(_messages, m => m.Message == "Selected files were successfully downloaded.");

                // Delete acts on the same checked selection, so only "client.key" remains on the
                // device and on the page.
                await page.DeleteCertificateFilesAsyncCommand.ExecuteAsync(null);
                Assert.Equal(new[] { "client.key" }, _device.CertificateFiles.Keys);
                Assert.Equal("client.key", page.CertificateFilesModel.CertificatesInDevice.Single().ActualName);
            }
            finally
            {
                Settings.Default.DownloadedCertificatesSaveDir = string.Empty;
                // The folder may not exist if the test failed before downloading; Delete with
                // `true` removes it with its contents.
                if (Directory.Exists(saveDir))
                    Directory.Delete(saveDir, true);
            }
        }

        [Fact]
        public void OfflinePageShowsKeywordOfConfiguration()
        {
            TestDevice.SelectBaseConfiguration();
            // Provide returns a result whose Value is the selected base configuration.
            var configuration = TestDevice.Provider.Provide().Value;

            var page = new OfflineSecurityViewModel();
            Assert.True(page.CreateControls(configuration.Keyword).IsSuccess);

            // The offline page builds exactly one masked text box, tied to the keyword's parameter
            // ID.
            var control = Assert.IsType<TextBoxMaskedControl>(page.Model.Controls.Single());
            Assert.Equal(configuration.Keyword.ParameterId, control.ParameterId);
        }
    }
}
