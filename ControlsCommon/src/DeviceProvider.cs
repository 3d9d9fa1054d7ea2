/*
 * Loads control plug-in assemblies from the application folder and creates device objects from
 * them by name. The constructor loads every top-level file matching "Controls.*.dll" once.
 * CreateInstance later picks one of those assemblies by file name. It then builds the named type
 * with the given settings as the only constructor argument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using static BranelorLogger.DisLog;

namespace Controls.Common
{
    public class DeviceProvider
    {
        private readonly List<Assembly> _allControls;
        private const string SearchPattern = @"Controls.*.dll";
        private const string FilePrefix = "Controls.";
        private const string Error = "Error";

        public DeviceProvider()
        {
            _allControls = GetAllControls();
        }

        /// <summary>
        /// Only the top directory is searched. Each file is loaded once per DeviceProvider, when
        /// the provider is constructed.
        /// </summary>
        private static List<Assembly> GetAllControls()
        {
            var steering = new List<Assembly>();
            var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            var files = directory.GetFiles(SearchPattern, SearchOption.TopDirectoryOnly);

            foreach (var file in files)
            {
                var assembly = Assembly.LoadFile(Path.Combine(directory.FullName, file.Name));
                steering.Add(assembly);
            }

            return steering;
        }

        public IDevice CreateInstance(string assemblyId, string className,DeviceSettings settings)
        {
            Assembly assembly = null;

            foreach (var steering in _allControls)
            {
                // The assembly id is wrapped into a file name, so "Pedals" selects
                // "Controls.Pedals.dll". The comparison is exact and case-sensitive.
                if (steering.ManifestModule.Name == FilePrefix + assemblyId + ".dll")
                {
                    assembly = steering;
                    break;
                }
            }

            if (assembly == null)
            {
                return null;
            }

            try
            {
                // A missing class name makes First throw, and a missing constructor taking
                // DeviceSettings or a type that is not an IDevice also throws. All of these are
                // logged below and give null.
                return (IDevice)Activator.CreateInstance(assembly.GetTypes().First(t => t.Name == className),settings);
            }
            catch (Exception ex)
            {
                Log.Error("ControlsSteeringProvider::CreateInstance, Failed to create instance of device: " + className + ". Exception: " + ex.Message);
                return null;
            }
        }
    }
}
