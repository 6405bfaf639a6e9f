/*
 * Drives the main window's update check, its download and registration through their private event
 * handlers, invoked by reflection. A separate server process, started with a chosen newest version
 * and a package file, answers the window. Message boxes are closed by timers as they open, and
 * their texts are collected for assertions. Each test gets a new window on a fresh database file.
 * Dispose stops the server and tears down the window, its tray icon, the downloaded package and
 * the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VelveVio.DAL;
using Xunit;
using static VelveVio.Tests.TestSupport;

namespace VelveVio.Tests
{
    // Check for updates and Register in the main window (under Xvfb), against the update and registration
    // stand-in (stubs/VelveVioRegServer) started on 127.0.0.1:8733, the address of the client endpoint in App.config.
    public class UpdateTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "VelveVioUpdate" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The download target in the application folder; Dispose deletes it so the next test
        /// starts without it.
        /// </summary>
        readonly string _setup = Path.Combine(Application.StartupPath, "IxviVex.exe");
        readonly List<string> _messages = new List<string>();
        readonly VelveVio _window;
        Process _server;

        public UpdateTests()
        {
            Directory.CreateDirectory(_folder);
            // A 200,000-byte repeating pattern makes the package, so a byte-for-byte comparison
            // catches any truncated or altered download.
            File.WriteAllBytes(Path.Combine(_folder, "IxviVex.exe"), Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray());
            ResetConnection();
            BaseRepository.ConnectionString = "Data Source=" + Path.Combine(_folder, "VelveVio.sdf");
            // as Program.Main starts the window
            WindowsFormsSynchronizationContext.AutoInstall = false;
            // The main window is built with the connection string already pointing at this test's
            // file.
            SynchronizationContext.SetSynchronizationContext(null);
            _window = new VelveVio();
            _window.Show();
        }

        public void Dispose()
        {
            // The server is stopped first, so nothing answers the window while it is torn down.
            StopServer();
            UpdateNotification updater = Get<UpdateNotification>(_window, "notifyIconCon360AutoUpdater");
            if (updater != null) updater.notifyAutoUpdater.Visible = false; // as the window's closing does; it also takes the balloon down
            updater?.Dispose();
            DisposeWindow(_window);
            WindowsFormsSynchronizationContext.AutoInstall = true;
            ResetConnection();
            // File.Delete does not throw when the file is missing, so tests that download nothing
            // pass here too.
            File.Delete(_setup);
            Directory.Delete(_folder, true);
        }


        // Starts the stand-in with the newest version it offers, and waits until it listens.
        void StartServer(string newestVersion)
        {
            // Climbs four levels from the test output folder to the server project's Debug build.
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/VelveVioRegServer/bin/Debug/VelveVioRegServer.exe"));
            // Arguments are the version to offer and the package path, quoted so spaces in temp
            // paths survive.
            _server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + newestVersion + " \"" + Path.Combine(_folder, "IxviVex.exe") + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading the first output line blocks until the server prints its banner, so no test
            // request races its startup.
            Assert.StartsWith("Update and registration stand-in", _server.StandardOutput.ReadLine());
        }

        void StopServer()
        {
            if (_server == null) return;
            // Kill only while it runs, and WaitForExit so its port is free for the next test.
            // Setting null makes a second call return at once.
            if (!_server.HasExited) _server.Kill();
            _server.WaitForExit();
            _server = null;
        }


        /// <summary>
        /// Calls a private handler by name, passing the form as sender and EventArgs.Empty when no
        /// argument is given.
        /// </summary>
        static void Click(object form, string handler, EventArgs e = null) =>
            form.GetType().GetMethod(handler, Any).Invoke(form, new object[] { form, e ?? EventArgs.Empty });


        [Fact]
        public void OlderVersionIsOfferedThePackageAndInstallNowDownloadsItIntoTheApplicationFolder()
        {
            // With 8.1 offered as the newest version, the check finds an update and keeps an
            // UpdateNotification on the window.
            StartServer("8.1");
            Click(_window, "checkForUpdateButton_Click");
            UpdateNotification updater = Get<UpdateNotification>(_window, "notifyIconCon360AutoUpdater");
            Assert.NotNull(updater);

            Click(updater, "notifyAutoUpdater_BalloonTipClicked");
            Assert.True(updater.Visible);
            // The answer is queued before the click because the message box is modal and blocks
            // the call. The timer still ticks inside the box's message loop.
            AnswerMessage(_messages);
            Click(updater, "btnInstallNow_Click");
            // Single requires exactly one message, the download report naming the target path.
            Assert.Contains(_setup + " is downloaded", _messages.Single());
            Assert.Equal(File.ReadAllBytes(Path.Combine(_folder, "IxviVex.exe")), File.ReadAllBytes(_setup));

            // reopened from the tray icon it offers the update again; a Windows shutdown closes it
            Click(updater, "notifyAutoUpdater_Click");
            Assert.True(Get<Panel>(updater, "pnlConfirmation").Visible);
            // The arguments are kept so the handler's Cancel value can be read afterwards; false
            // means the shutdown is not held up.
            FormClosingEventArgs shutdown = new FormClosingEventArgs(CloseReason.WindowsShutDown, false);
            Click(updater, "Updator_FormClosing", shutdown);
            Assert.False(shutdown.Cancel);
        }

        [Fact]
        public void AutomaticCheckNeverRunBeforeOffersThePackageAndStaysOn()
        {
            StartServer("8.1");
            // The timer's handler is called directly instead of waiting for its interval.
            Click(_window, "autoUpdateTimer_Tick");
            Assert.NotNull(Get<UpdateNotification>(_window, "notifyIconCon360AutoUpdater"));
            Assert.True(Get<System.Windows.Forms.Timer>(_window, "autoUpdateTimer").Enabled);

            // without its settings rows the check counts as on and never run
            new VelveVioRepository().RunQuery("Delete From SystemConfig Where Name In ('IsCheckforUpdateAuto', 'lastTimeWhenChecked')");
            Click(_window, "autoUpdateTimer_Tick");
            Assert.True(Get<System.Windows.Forms.Timer>(_window, "autoUpdateTimer").Enabled);
        }

        [Fact]
        public void CurrentVersionIsToldItIsUpToDate()
        {
            // Offers exactly the version the application reports for itself.
            StartServer(global::VelveVio.Common.Singleton.ApplicationProductionVersion);
            AnswerMessage(_messages);
            Click(_window, "checkForUpdateButton_Click");
            Assert.Equal("You are running the latest version of this application.", _messages.Single());
            // No update was found, so the window created no UpdateNotification.
            Assert.Null(Get<UpdateNotification>(_window, "notifyIconCon360AutoUpdater"));
        }

        [Fact]
        public void WithTheServerStoppedNoUpdateIsFoundAndNothingIsDownloaded()
        {
            // No server is started here, so the check gets no answer.
            AnswerMessage(_messages);
            Click(_window, "checkForUpdateButton_Click");
            Assert.Null(Get<UpdateNotification>(_window, "notifyIconCon360AutoUpdater"));

            // an offer made before the server stopped
            UpdateNotification updater = new UpdateNotification();
            AnswerMessage(_messages);
            Click(updater, "btnInstallNow_Click");
            updater.Dispose();
            // Messages arrive in click order: the window's check first, then the install attempt.
            Assert.Equal(new[] { "You are running the latest version of this application.", "No updates found" }, _messages);
            Assert.False(File.Exists(_setup));
        }

        [Fact]
        public void RegistrationIsRefusedAndTheLicenceCheckStays()
        {
            StartServer("8.1");
            // The register dialog opens modally, so its handling is queued before the link click
            // that opens it.
            OnModal(register =>
            {
                Get<TextBox>(register, "txtLicenseKey").Text = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY";
                // The refusal message is modal too, so its answer is queued before the button
                // click that shows it.
                AnswerMessage(_messages);
                Get<Button>(register, "btnRegister").PerformClick();
                register.Close();
            });
            Click(_window, "registerNowLinkLabel_LinkClicked", new LinkLabelLinkClickedEventArgs(null));
            Assert.Contains("refused", _messages.Single());
            // After the refusal the link text is unchanged, so registration is still being asked
            // for.
            Assert.Equal("Register now", Get<LinkLabel>(_window, "registerNowLinkLabel").Text);
        }
    }
}
