/*
 * Ties three parts behind one public API: a tuning-profile store, a file browser and an optional
 * game detector. Start loads the active profile's parameters, hooks the browser's update callback
 * and points the browser at the profile's folder. Browser commands go through
 * FileBrowser.ProcessCommand, and each successful one mirrors the browser state into this object's
 * path and lists. Create, Open, OpenRecent and SaveAs take names from the browser's selection or
 * NewFile, hand them to the profile store, then reload Parameters and clear the selection.
 * Detection events from the timer thread are passed on to GameDetected unchanged.
 */
using System;
using System.Collections.Generic;

namespace API.Profiles
{
	public class ProfilesManager
	{
		/// <summary>
		/// Null until Start runs with detection requested; Pause, Resume and Stop use ?. so they do
		/// nothing without it.
		/// </summary>
		private GameDetect? _gameDetect;
		#region Events
		public event EventHandler<GameDetectEventArgs>? GameDetected;
		public Action? ProfileLoaded;
		#endregion

		#region Properties and fields
		private TuningProfiles _tuningProfiles { get; set; }

		private FileBrowser _browser { get; set; }

		/// <summary>
		/// Replaced by whatever dictionary each LoadParameters call returns, so callers should read
		/// it again after ProfileLoaded.
		/// </summary>
		public Dictionary<string, double> Parameters { get; set; }
		#endregion

		#region New File Directory
		/// <summary>
		/// These pass straight through to the browser, where Rename reads them as the target names
		/// and Create and SaveAs read NewFile.
		/// </summary>
		public string NewFile {
			get => _browser.NewFile;
			set => _browser.NewFile = value;
		}

		public string NewDirectory {
			get => _browser.NewDirectory;
			set => _browser.NewDirectory = value;
		}
		#endregion

		public string SelectedRecentName { get; set; }

		#region Selections
		public string SelectedFile {
			get => _browser.SelectedFile;
			set => _browser.SelectedFile = value;
		}

		public string SelectedDirectory {
			get => _browser.SelectedDirectory;
			set => _browser.SelectedDirectory = value;
		}
		#endregion

		#region Directories and Files
		/// <summary>
		/// Set only by OnBrowserUpdate, so it stays empty until the browser raises its first
		/// update.
		/// </summary>
		public string CurrentDirectoryPath { get; private set; }

		/// <summary>
		/// Not assigned in the constructor; Directories and Files stay null until the first browser
		/// update.
		/// </summary>
		public List<string> Directories { get; private set; }

		public List<string> Files { get; private set; }

		public List<string> DirectoriesFiles { get; private set; }
		#endregion

		// Free recent slots have empty names; they are not listed.
		public List<string> RecentNames => _tuningProfiles.GetRecentNames().FindAll(name => name != string.Empty);

		public ProfilesManager()
		{
			_tuningProfiles = new TuningProfiles();
			_browser = new FileBrowser();
			SelectedRecentName = string.Empty;
			CurrentDirectoryPath = string.Empty;
			DirectoriesFiles = new List<string>();
			Parameters = new Dictionary<string, double>();
		}

		/// <summary>
		/// The lists are shared by reference with the browser, while DirectoriesFiles is rebuilt as
		/// folders first, then files.
		/// </summary>
		private void OnBrowserUpdate()
		{
			CurrentDirectoryPath = _browser.CurrentDirectoryPath;
			Directories = _browser.Directories;
			Files = _browser.Files;
			DirectoriesFiles.Clear();
			DirectoriesFiles.AddRange(_browser.Directories);
			DirectoriesFiles.AddRange(_browser.Files);
		}

		public void Start(List<string> games, Dictionary<string, double> defaultParameters, bool isGameDetect)
		{
			// The browser is wired up only when the profiles start successfully; with game
			// detection requested, detection starts either way.
			if (_tuningProfiles.Start(games, defaultParameters))
			{
				LoadParameters();
				_browser.BrowserUpdate += OnBrowserUpdate;
				_browser.SetWorkingDirectory(_tuningProfiles.GetWorkingFolderPath());
			}

			if (isGameDetect)
			{
				_gameDetect = new GameDetect();
				_gameDetect.GameDetected += OnGameDetected;
				_gameDetect.Start();
			}
		}

		public void Stop()
		{
			// Unhooking the browser first means later browser commands no longer change the
			// mirrored path and lists.
			_browser.BrowserUpdate -= OnBrowserUpdate;
			_gameDetect?.Stop();
		}

		public bool CreateNewDirectory()
		{
			// ProcessCommand returns false on failure and then raises no update, so the mirrored
			// lists keep their old contents.
			return _browser.ProcessCommand(Commands.NewFolder);
		}

		public bool Delete()
		{
			return _browser.ProcessCommand(Commands.Delete);
		}

		public bool Rename()
		{
			return _browser.ProcessCommand(Commands.Rename);
		}

		public bool UpDirectory()
		{
			return _browser.ProcessCommand(Commands.UpDirectory);
		}

		public bool GotoDirectory()
		{
			return _browser.ProcessCommand(Commands.GotoDirectory);
		}

		public bool Create()
		{
			// A name must contain a dot. The part after the last dot is removed, so "Car.sqlite3"
			// is passed on as "Car".
			if (_browser.NewFile == string.Empty ||
				!_browser.NewFile.Contains('.'))
			{
				return false;
			}

			var index = _browser.NewFile.LastIndexOf('.');
			if (index < 0)
			{
				return false;
			}

			var fileName = _browser.NewFile[..index];
			// The file is created in the browser's current folder; on success the listing is
			// refreshed so the new file shows up.
			var result = _tuningProfiles.CreateNew(fileName, CurrentDirectoryPath);
			if (result)
			{
				LoadParameters();
				_browser.Refresh();
				_browser.SelectedDirectory = string.Empty;
				_browser.SelectedFile = string.Empty;
			}

			return result;
		}

		public bool Open()
		{
			// With no file selected, Path.Combine returns just the folder path.
			var filePath = Path.Combine(CurrentDirectoryPath, _browser.SelectedFile);
			var result = _tuningProfiles.Open(filePath);
			if (result)
			{
				LoadParameters();
				_browser.SelectedDirectory = string.Empty;
				_browser.SelectedFile = string.Empty;
			}

			return result;
		}

		public bool OpenRecent()
		{
			var result = _tuningProfiles.OpenRecent(SelectedRecentName);
			if (result)
			{
				LoadParameters();
				// A recent profile may live in a different folder, so the browser is moved to the
				// profile's folder.
				_browser.SetWorkingDirectory(_tuningProfiles.GetWorkingFolderPath());
				_browser.SelectedDirectory = string.Empty;
				_browser.SelectedFile = string.Empty;
			}

			return result;
		}

		public bool SaveAs()
		{
			// Only a missing dot is rejected; for example "Car.v2.sqlite3" is saved as "Car.v2".
			var index = _browser.NewFile.LastIndexOf('.');
			if (index < 0)
			{
				return false;
			}

			var fileName = _browser.NewFile[..index];
			var result = _tuningProfiles.SaveAs(fileName, CurrentDirectoryPath);
			if (result)
			{
				_browser.Refresh();
				_browser.SelectedDirectory = string.Empty;
				_browser.SelectedFile = string.Empty;
			}

			return result;
		}

		/// <summary>
		/// Same as the overload below, except the game name is passed through to the profile store.
		/// </summary>
		public void LoadParameters(string activeGame)
		{
			Parameters = _tuningProfiles.LoadParameters(activeGame);
			// ProfileLoaded is raised only when at least one parameter was loaded.
			if (Parameters.Count > 0)
			{
				ProfileLoaded?.Invoke();
			}
		}

		public void LoadParameters()
		{
			Parameters = _tuningProfiles.LoadParameters();
			if (Parameters.Count > 0)
			{
				ProfileLoaded?.Invoke();
			}
		}
		
		public void UpdateParameter(string parameter, double value)
		{
			// The value goes only to the profile store; Parameters is not changed by this call.
			_tuningProfiles.UpdateParameter(parameter, value);
		}

		#region Game Detect
		public void GameDetectPause()
		{
			// Pause stops the timer but keeps its handler, so Resume restarts ticks without
			// subscribing again.
			_gameDetect?.Pause();
		}

		public void GameDetectResume()
		{
			_gameDetect?.Resume();
		}

		private void OnGameDetected(object? sender, GameDetectEventArgs e)
		{
			// Runs on the timer thread with this manager as sender and the detector's reused args
			// instance.
			GameDetected?.Invoke(this, e);
		}
		#endregion
	}
}
