/*
 * Starts the WPF application by reading appsettings.json, storing the database connection string
 * in AppState, building an SshTunnelService from the Ssh section, and showing a login window. When
 * login succeeds, the login window is replaced by a main window built for the returned employee.
 * ShowLogin repeats that same wiring so a login window can be shown again later. In parallel, a
 * Velopack update check runs without blocking startup. If the user agrees, it downloads the update
 * with a progress window and restarts the app. The tunnel is kept in a field so OnExit can dispose
 * it.
 */
using MySql.Data.MySqlClient;
using RENVENIA.Services;
using RENVENIA.ViewModels;
using RENVENIA.Views;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MsgBox = System.Windows.MessageBox;
using Microsoft.Extensions.Configuration;
using RENVENIA.Data;
using Velopack;
using System.Windows.Threading;
using RENVENIA.Views.Pages;
namespace RENVENIA
{
    public partial class App : Application
    {
        private RENVENIA.Services.SshTunnelService? _tunnel;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Registered once for every ComboBox: while the drop-down is closed, the preview wheel
            // event is marked handled, so scrolling over a closed box does not change its
            // selection.
            EventManager.RegisterClassHandler(typeof(System.Windows.Controls.ComboBox),
                ComboBox.PreviewMouseWheelEvent,
                new MouseWheelEventHandler((s, args) =>
                {
                    if (s is System.Windows.Controls.ComboBox cb && !cb.IsDropDownOpen)
                        args.Handled = true;
                }));

            // AddJsonFile is not marked optional here, so a missing appsettings.json throws and
            // startup stops.
            var config = new ConfigurationBuilder()
                .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
                .AddJsonFile("appsettings.json")
                .Build();

            // The task is discarded rather than awaited, so login appears at once;
            // CheckForUpdatesAsync swallows its own check failures.
            _ = CheckForUpdatesAsync(config["UpdateUrl"]);

            // The null-forgiving operator only silences the compiler; a missing key still leaves
            // null in AppState.
            AppState.ConnectionString = config.GetConnectionString("RENVENIA")!;

            var ssh = config.GetSection("Ssh");
            // int.Parse and uint.Parse throw if Port or LocalPort is missing or not numeric; 3306
            // is the standard MySQL port.
            _tunnel = new RENVENIA.Services.SshTunnelService(
                ssh["Host"]!, int.Parse(ssh["Port"]!), ssh["User"]!, ssh["Password"]!, ssh["HostKey"]!,
                uint.Parse(ssh["LocalPort"]!), 3306);

            var loginVm = new LoginViewModel(
                new AuthService(new MySqlEmployeeRepository(AppState.ConnectionString)));

            var loginWin = new LoginWindow { DataContext = loginVm };

            // The handler captures loginWin so it can close that exact window before showing the
            // main one.
            loginVm.LoginSucceeded += emp =>
            {
                var mainVm = new MainViewModel(emp, AppState.ConnectionString);
                var mainWin = new MainWindow { DataContext = mainVm };
                loginWin.Close();
                mainWin.Show();
            };

            loginWin.Show();
        }
        /// <summary>
        /// Reuses AppState.ConnectionString, so it relies on OnStartup having already set it.
        /// </summary>
        public void ShowLogin()
        {
            var loginVm = new LoginViewModel(
                new AuthService(new MySqlEmployeeRepository(AppState.ConnectionString)));
            var loginWin = new LoginWindow { DataContext = loginVm };
            loginVm.LoginSucceeded += emp =>
            {
                var mainVm = new MainViewModel(emp, AppState.ConnectionString);
                var mainWin = new MainWindow { DataContext = mainVm };
                loginWin.Close();
                mainWin.Show();
            };
            loginWin.Show();
        }

        /// <summary>
        /// Returns quietly when no URL is configured, when the check throws, or when no newer
        /// release exists.
        /// </summary>
        private async Task CheckForUpdatesAsync(string? updateUrl)
        {
            if (string.IsNullOrWhiteSpace(updateUrl)) return;
            UpdateManager mgr;
            UpdateInfo? newVersion;
            try
            {
                mgr = new UpdateManager(updateUrl);
                newVersion = await mgr.CheckForUpdatesAsync();
            }
            catch
            {
                return;
            }
            if (newVersion == null) return;

            var result = System.Windows.MessageBox.Show(
                $"Доступна версия {newVersion.TargetFullRelease.Version}.\nОбновить сейчас? Приложение перезапустится.",
                "Обновление GALDEDOR BELTANIA",
                System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Information);

            // Any answer but Yes, including closing the box, skips the update.
            if (result != System.Windows.MessageBoxResult.Yes) return;

            UpdateProgressWindow? progressWin = null;
            try
            {
                progressWin = new UpdateProgressWindow();
                progressWin.Show();

                // Each percent reported by the download goes to SetProgress, which marshals it to
                // the window's UI thread.
                await mgr.DownloadUpdatesAsync(newVersion, progress => { progressWin.SetProgress(progress); });

                progressWin.Close();
                // Velopack's ApplyUpdatesAndRestart exits this process, so nothing after it is
                // expected to run.
                mgr.ApplyUpdatesAndRestart(newVersion);
            }
            catch (Exception ex)
            {
                // progressWin is still null if creating the window threw.
                progressWin?.Close();
                System.Windows.MessageBox.Show($"Ошибка при обновлении:\n{ex.Message}",
                    "Обновление", System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Null-conditional because startup may have failed before the tunnel was created.
            _tunnel?.Dispose();
            base.OnExit(e);
        }
    }
}
