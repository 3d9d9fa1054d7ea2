/*
 * Finds and creates the signal source for a game from plugin assemblies placed next to the
 * executable. The constructor loads every Motion.Signal.*.dll in the base directory, apart from
 * two excluded files, and keys each assembly by its manifest module name. CreateInstance turns a
 * source key into a class name and looks first in the assembly named after that class. If that
 * assembly isn't loaded, it searches all loaded assemblies. It then builds the type with the
 * PlatformSettings as its constructor argument and returns null when no type is found or
 * construction fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Motion.Signal.Common.Plugins;
using BranelorLogger;

namespace Motion.Signal.Common
{
    public class MotionSignalProvider
    {
        private readonly Dictionary<string, Assembly> _allAssemblies;
        private const string SearchPattern = "Motion.Signal.*.dll";
        private const string FilePrefix = "Motion.Signal.";

        /// <summary>
        /// Lists source keys whose data is handled by a class of another name. Any key not listed
        /// is used as the class name itself; for example, PCars3 resolves to ProjectCars2.
        /// </summary>
        private readonly Dictionary<string, string> _keyToClass = new Dictionary<string, string>
        {
            {MotionSignalSource.DR2.ToString(), "DirtRally2"},
            {MotionSignalSource.AMS2.ToString(), "ProjectCars2"},
            {MotionSignalSource.PCars2.ToString(), "ProjectCars2"},
            {MotionSignalSource.PCars3.ToString(), "ProjectCars2"},
            {MotionSignalSource.F1_22.ToString(), "F1_2021"},
            {MotionSignalSource.KartKraft.ToString(), "KartKraftGame"},
            {MotionSignalSource.FH4.ToString(), "FH5"},
        };

        public MotionSignalProvider()
        {
            _allAssemblies = new Dictionary<string, Assembly>();
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            var files = root.GetFiles(SearchPattern, SearchOption.TopDirectoryOnly);
            foreach (var info in files)
            {
                if(info.Name == "Motion.Signal.Algorithms.dll") continue;
                if(info.Name == "Motion.Signal.SimConnectMSFS.dll") continue;
                
                // Each file is loaded into the process during construction. A file that isn't a
                // valid assembly throws here, and so does a second assembly with the same manifest
                // module name when it is added.
                var assembly = Assembly.LoadFile(info.FullName);
                _allAssemblies.Add(assembly.ManifestModule.Name, assembly);
            }

            BranelorLog.Log.Debug($"Number of assemblies: {_allAssemblies.Count}");
        }

        public IMotionSignal CreateInstance(string sourceKey, PlatformSettings settings)
        {
            // type might not match sourceKey, example:
            // AMS2, PCars2 and PCars3 when they generate, sourceKey can be one of those, but they should all map to ProjectCars2 class
            if (!_keyToClass.TryGetValue(sourceKey, out var className))
                className = sourceKey;

            BranelorLog.Log.Debug("Looking for class: " + className);
            Type type = null;
            // The exact match expects the module to be named after the class; for example,
            // className ProjectCars2 looks up Motion.Signal.ProjectCars2.dll.
            var phraseToSearch = FilePrefix + className + ".dll";
            // try to find exact match
            if (_allAssemblies.TryGetValue(phraseToSearch, out var assembly))
            {
                // Unlike the fallback's FirstOrDefault, First throws InvalidOperationException
                // when the assembly has no type with this name, and this call sits outside the try
                // below.
                type = assembly.GetTypes().First(t => t.Name == className);
            }
            else
                foreach (var pair in _allAssemblies)
                {
                    // Takes the first type whose simple name matches, in dictionary order, without
                    // regard to namespace.
                    type = (pair.Value.GetTypes()
                        ?.FirstOrDefault(t => t.Name == className));
                    if (type != null)
                        break;
                }

            if (type == null)
            {
                BranelorLog.Log.Debug("Could not find class: " + className);
                return null;
            }
            try
            {
                // The type needs a public constructor that takes a PlatformSettings. A missing
                // constructor, an exception thrown inside it or a failed cast to IMotionSignal all
                // reach the catch and yield null.
                return (IMotionSignal)Activator.CreateInstance(type, settings);
            }
            catch (Exception e)
            {
                BranelorLog.Log.Error("MotionSignalProvider::CreateInstance, Failed to create instance of: " + className + ". Exception: " + e.Message);
                return null;
            }
        }
    }
}
