/*
 * Finds view-model assemblies once and creates view models by id. The constructor loads every file
 * matching the search pattern in the application base directory. GetViewModel returns the built-in
 * Error class for "Error". For any other id it instantiates the type of that name from the
 * matching assembly, or returns null when no assembly matches or creation fails.
 */
using BranelorLogger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace API.ViewModelServer
{
    internal class ViewModelProvider
    {
        private readonly List<Assembly> _allViewModels;
        private const string ViewModelsSearchPattern = "API.ViewModels.*.dll";
        private const string ViewModelFilePrefix = "API.ViewModels.";
        private const string ErrorViewModel = "Error";

        internal ViewModelProvider()
        {
            _allViewModels = GetAllViewModels();
        }

        internal ViewModelBase GetViewModel(string viewModelId)
        {
            if (viewModelId == ErrorViewModel)
                return new Error();
            return CreateInstance(viewModelId);;
        }

        /// <summary>
        /// Only the top directory is searched, and only once, so assemblies added after
        /// construction are never seen.
        /// </summary>
        private static List<Assembly> GetAllViewModels()
        {
            var viewModels = new List<Assembly>();
            var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            foreach (var fileInfo in directory.GetFiles(ViewModelsSearchPattern, SearchOption.TopDirectoryOnly))
            {
                var assembly = Assembly.LoadFrom(fileInfo.FullName);
                viewModels.Add(assembly);
            }
            return viewModels;
        }

        /// <summary>
        /// For the id "Foo", the assembly whose module is named API.ViewModels.Foo.dll is used,
        /// along with its first type named Foo in any namespace. Activator needs a public
        /// parameterless constructor. A missing type, a failed cast or a type-loading error is
        /// caught, logged and returned as null.
        /// </summary>
        private ViewModelBase CreateInstance(string viewModel)
        {
            Assembly viewModelAssembly = null;
            foreach (var assembly in _allViewModels)
            {
                if (assembly.ManifestModule.Name == ViewModelFilePrefix + viewModel + ".dll")
                {
                    viewModelAssembly = assembly;
                    break;
                }
            }
            if (viewModelAssembly == null)
                return null;
            
            try
            {
                return (ViewModelBase)Activator.CreateInstance(viewModelAssembly.GetTypes()
                    .First(t => t.Name == viewModel));
            }
            catch (Exception e)
            {
                BranelorLog.Log.Error($"ViewModelProfider::CreateInstance, Failed to create instance of " +
                        $"view model: {viewModel}. Exception: {e.Message}");
            }

            return null;
        }
    }
}
