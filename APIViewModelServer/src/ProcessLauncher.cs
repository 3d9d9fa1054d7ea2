using System.Diagnostics;
using System.IO;
using BranelorLogger;

namespace API.ViewModelServer
{
    /// <summary>
    /// Class to spawn off an application. Used by the embedded spawning option
    /// </summary>
    public class ProcessLauncher
    {
        /// <summary>
        /// Fully qualified path to the application to start
        /// </summary>
        private readonly string _path;

        /// <summary>
        /// Information used to initialize the application
        /// </summary>
        private readonly ProcessStartInfo _startInfo;

        /// <summary>
        /// The name of the embedded application
        /// </summary>
        private readonly string _processName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessLauncher"/> class. 
        /// Sets properties for launching an application that is launched by this scenario controller
        /// </summary>
        /// <param name="processName">The name of the embedded application</param>
        /// <param name="debugPath">The fully qualified path to the embedded application</param>
        public ProcessLauncher(string processName, string debugPath)
        {
            _processName = processName;
            //  This gets the directory that this executable file is located in, which is bin/x64/Debug, probably.
            string processPath = Path.GetDirectoryName(AppContext.BaseDirectory);

            if (!processPath.Contains("bin\\x64"))
            {
                //  We are launching from a location other than VisualStudio.  Strip the last 15 characters of the directory.
                string basePath = processPath.Substring(0, processPath.Length - 15);
                _path = basePath + _processName;
            }
            else
            {
                //  We are launching directly from VisualStudio.  All .exes are in individual directories.
                _path = debugPath;
            }

            //  A build of this repository puts each UI in a folder of its name beside this program.
            if (!File.Exists(Path.Combine(_path, _processName + (OperatingSystem.IsWindows() ? ".exe" : string.Empty))))
            {
                _path = Path.Combine(processPath, _processName);
            }

            if (!File.Exists(Path.Combine(_path, _processName + (OperatingSystem.IsWindows() ? ".exe" : string.Empty))))
            {
                _path = string.Empty;
            }

            //  Build the lauch command
            _startInfo = new ProcessStartInfo
            {
                FileName = Path.Combine(_path, _processName + (OperatingSystem.IsWindows() ? ".exe" : string.Empty)),
                WorkingDirectory = _path,
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Normal
            };
        }

        /// <summary>
        /// Starts the application with the specified window style.
        /// </summary>
        /// <param name="windowStyle">One of the <c>ProcessWindowStyle</c> values.</param>
        /// <param name="isKill">flag that determines whether we kill the launched application if 2 or more the same names are launched.
        /// This comes handy if the previously running process becomes stuck or doesn't respond for some reason.
        /// </param>
        public void Start(ProcessWindowStyle windowStyle, bool isKill = false)
        {
            if (_path == string.Empty)
            {
                return;
            }
            _startInfo.WindowStyle = windowStyle;

            //  Kill any previously running instances of this process
            var processes = Process.GetProcessesByName(_processName);
            if (processes.Length != 0)
            {
                if (isKill)
                {
                    //  Wait 1/4 second before checking again
                    System.Threading.Thread.Sleep(250);

                    //  Check again for any processes with that name
                    processes = Process.GetProcessesByName(_processName);
                    if (processes.Length != 0)
                    {
                        try
                        {
                            foreach (Process p in processes)
                            {
                                p.Kill();
                            }
                        }
                        catch (System.Exception ex)
                        {
                            BranelorLog.Log.Debug($"Could not kill {_processName}. Exception: " + ex.Message);
                        }
                    }
                }
                else
                {
                    return;
                }
            }

            //  Start the new process
            Process.Start(_startInfo);
        }

        /// <summary>
        /// Kill the associated application.
        /// </summary>
        public void Stop()
        {
            var processes = Process.GetProcessesByName(_processName);
            if (processes.Length != 0)
            {
                foreach (Process p in processes)
                {
                    p.Kill();
                }
            }
        }
    }
}
