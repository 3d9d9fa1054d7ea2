/*
 * Runs a single-instance host whose hosted worker starts a view-model manager and keeps the host
 * alive until either side asks to stop. A named mutex picks the instance: a later launch starts a
 * UI process and kills itself instead of hosting. The worker and manager stop each other: the
 * manager's Stopping event starts a stop on its own thread, while a host stop reaches StopAsync,
 * which stops the manager only if that thread was never created.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using API.ViewModelServer;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace RenmeZa
{
    public class Program
    {
        private static Mutex _mutex;

        public static void Main(string[] args)
        {
            // With initiallyOwned true the first process holds the mutex; mutexCreated comes back
            // false when another process already created this name.
            _mutex = new Mutex(true, "RenmeZa-C97095E0-062D-4EF8-8D16-3F51C15F4714", out bool mutexCreated);
            var currentProcess = Process.GetCurrentProcess();

            if (!mutexCreated)
            {
                var uiProcess = new ProcessLauncher("DortanexUI", @"D:\Sandbox\DortanexBRANELOR\NewSource\UserInterface\DortanexUI\bin\x64\Debug\net7.0-windows10.0.19041.0");
                uiProcess.Start(ProcessWindowStyle.Normal, false);
                // Kill ends the process at once, so this instance never builds a host.
                currentProcess.Kill();
            }
            else
            {
                currentProcess.Exited += OnExited;
                CreateHostBuilder(args).Build().Run();
            }
        }

        private static void OnExited(object sender, EventArgs e)
        {
            _mutex?.Close();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureServices((hostContext, services) =>
                {
                    services.AddHostedService<Worker>();
                });
    }

    public class Worker : BackgroundService
    {
        /// <summary>
        /// Static, so every Worker instance shares whichever manager was constructed last.
        /// </summary>
        private static ViewModelManager _viewModelManager;

        private Thread _stopThread;
        private CancellationToken _token;
        private IHostApplicationLifetime HostApplicationLifetime;

        public Worker(IHostApplicationLifetime hostApplicationLifetime)
        {
            HostApplicationLifetime = hostApplicationLifetime;

            _viewModelManager = new ViewModelManager();
            _viewModelManager.Stopping += OnStopping;
            _viewModelManager.Start("DK2");
        }

        private void OnStopping()
        {
            // Stop runs on a separate thread rather than inside the manager's event handler.
            _stopThread = new Thread(Stop);
            _stopThread.Start();
        }

        private void Stop()
        {
            _viewModelManager.Stop();
            _viewModelManager.Stopping -= OnStopping;
            StopAsync(_token);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _token = stoppingToken;

            try
            {
                // Waits until the stopping token is cancelled, which throws TaskCanceledException
                // and lands in the catch below.
                await Task.Delay(Timeout.Infinite, stoppingToken);
            }
            catch (TaskCanceledException)
            {
                HostApplicationLifetime.StopApplication();
            }
        }

        public override Task StopAsync(CancellationToken cancellationToken)
        {
            // A host stop (Ctrl+C) stops the manager here; a stop the manager asked for has
            // already stopped it on _stopThread.
            if (_stopThread == null)
                _viewModelManager.Stop();
            return base.StopAsync(cancellationToken);
        }
    }
}
