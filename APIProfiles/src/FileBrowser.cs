/*
 * Tracks a current directory and the bare names of its subdirectories and files for a browser
 * view, and applies user commands to that listing. Callers pick an item through SelectedDirectory
 * or SelectedFile and supply target names in NewDirectory or NewFile before Delete or Rename. A
 * non-empty SelectedDirectory takes priority over SelectedFile. After a listing is reloaded,
 * BrowserUpdate is invoked so a listener can redraw, but ProcessCommand invokes it only when the
 * command returns true. File system errors inside ProcessCommand are logged and turned into false.
 */
using BranelorLogger;
using System;
using System.Collections.Generic;
using System.IO;

namespace API.Profiles
{
	internal class FileBrowser
	{
		/// <summary>
		/// Invoked after a listing is reloaded; when null, no listener is notified.
		/// </summary>
		internal Action? BrowserUpdate;

		internal string NewFile { get; set; }

		internal string NewDirectory { get; set; }

		internal string SelectedDirectory { get; set; }

		internal string SelectedFile { get; set; }

		internal string CurrentDirectoryPath { get; set; }

		internal List<string> Directories { get; set; }

		internal List<string> Files { get; set; }

		internal FileBrowser()
		{
			NewFile = string.Empty;
			NewDirectory = string.Empty;
			SelectedDirectory = string.Empty;
			SelectedFile = string.Empty;
			CurrentDirectoryPath = string.Empty;
			Directories = new List<string>();
			Files = new List<string>();
		}

		internal void Refresh()
		{
			// Reloads the stored path; GetDirectories also reassigns CurrentDirectoryPath to the
			// same value.
			GetDirectories(CurrentDirectoryPath);
			GetFiles(CurrentDirectoryPath);
			BrowserUpdate?.Invoke();
		}

		internal bool SetWorkingDirectory(string directoryPath)
		{
			// A missing directory leaves the current listing and path untouched.
			if (!Directory.Exists(directoryPath))
			{
				return false;
			}

			GetDirectories(directoryPath);
			GetFiles(directoryPath);
			BrowserUpdate?.Invoke();
			return true;
		}

		internal void GetDirectories(string currentDirectoryPath)
		{
			// The read happens before CurrentDirectoryPath changes, so a failing read leaves the
			// old path in place.
			var directories = Directory.GetDirectories(currentDirectoryPath);
			CurrentDirectoryPath = currentDirectoryPath;
			Directories.Clear();
			int index;
			foreach (var directory in directories)
			{
				// Only the text after the last separator is kept, so the lists hold bare names;
				// paths without a separator are dropped.
				index = directory.LastIndexOf(Path.DirectorySeparatorChar);
				if (index >= 0)
				{
					Directories.Add(directory[(index + 1)..]);
				}
			}
		}

		internal void GetFiles(string currentDirectoryPath)
		{
			// Unlike GetDirectories, this leaves CurrentDirectoryPath unchanged.
			Files.Clear();
			int index;
			foreach (var file in Directory.GetFiles(currentDirectoryPath))
			{
				index = file.LastIndexOf(Path.DirectorySeparatorChar);
				if (index >= 0)
				{
					Files.Add(file[(index + 1)..]);
				}
			}
		}

		internal bool ProcessCommand(Commands command)
		{
			var result = true;

			try
			{
				switch (command)
				{
					case Commands.NewFolder:
						var newFolderName = string.Empty;
						// Tries "New Folder", then "New Folder (1)" through "New Folder (9)". If
						// New Folder and New Folder (1) exist, New Folder (2) is created.
						for (var i = 0; i < 10; i++)
						{
							newFolderName = i == 0 ? "New Folder" : $"New Folder ({i})";
							if (!Directory.Exists(Path.Combine(CurrentDirectoryPath, newFolderName)))
							{
								break;
							}
						}

						// When all ten names are taken, the last candidate still exists, and this
						// early false skips BrowserUpdate.
						if (Directory.Exists(Path.Combine(CurrentDirectoryPath, newFolderName)))
						{
							return false;
						}

						Directory.CreateDirectory(Path.Combine(CurrentDirectoryPath, newFolderName));
						GetDirectories(CurrentDirectoryPath);
						// The new folder becomes both the selection and the rename target, so a
						// following Rename starts from it.
						NewDirectory = newFolderName;
						SelectedDirectory = newFolderName;
						SelectedFile = string.Empty;
						break;
					case Commands.Delete:
						if (SelectedDirectory != string.Empty)
						{
							// Deletes recursively. The selection is cleared even when nothing was
							// selected.
							Directory.Delete(Path.Combine(CurrentDirectoryPath, SelectedDirectory), true);
							GetDirectories(CurrentDirectoryPath);
						}
						else if (SelectedFile != string.Empty)
						{
							File.Delete(Path.Combine(CurrentDirectoryPath, SelectedFile));
							GetFiles(CurrentDirectoryPath);
						}

						SelectedDirectory = string.Empty;
						SelectedFile = string.Empty;
						break;
					case Commands.Rename:
						if (SelectedDirectory != string.Empty)
						{
							// A failed directory move reaches the outer catch, which returns false
							// and leaves the selection unchanged.
							Directory.Move(Path.Combine(CurrentDirectoryPath, SelectedDirectory), Path.Combine(CurrentDirectoryPath, NewDirectory));
							GetDirectories(CurrentDirectoryPath);
							SelectedDirectory = NewDirectory;
							SelectedFile = string.Empty;
						}
						else if (SelectedFile != string.Empty)
						{
							try
							{
								File.Move(Path.Combine(CurrentDirectoryPath, SelectedFile), Path.Combine(CurrentDirectoryPath, NewFile));
								GetFiles(CurrentDirectoryPath);
								SelectedDirectory = string.Empty;
								SelectedFile = NewFile;
							}
							catch (Exception)
							{
								// Resets the pending name to the current one, so NewFile again
								// matches the file on disk.
								NewFile = SelectedFile;
								result = false;
							}
						}
						break;
					case Commands.UpDirectory:
						// For example, C:\a\b becomes C:\a. A root has no parent to go up to,
						// and the command returns false.
						var parent = Path.GetDirectoryName(CurrentDirectoryPath);
						if (parent == null)
						{
							result = false;
						}
						else
						{
							CurrentDirectoryPath = parent;
							GetDirectories(CurrentDirectoryPath);
							GetFiles(CurrentDirectoryPath);
							SelectedDirectory = string.Empty;
							SelectedFile = string.Empty;
						}
						break;
					case Commands.GotoDirectory:
						// With nothing selected, the command does nothing but still returns true
						// and fires BrowserUpdate.
						if (SelectedDirectory != string.Empty)
						{
							var newDirectory = Path.Combine(CurrentDirectoryPath, SelectedDirectory);
							GetDirectories(newDirectory);
							GetFiles(newDirectory);
							CurrentDirectoryPath = newDirectory;
							SelectedDirectory = string.Empty;
							SelectedFile = string.Empty;
						}
						break;
					default:
						// Unhandled commands report false.
						result = false;
						break;
				}
			}
			catch (Exception ex)
			{
				BranelorLog.Log.Debug($"Exception: {ex.Message}");
				result = false;
			}

			if (result)
			{
				BrowserUpdate?.Invoke();
			}

			return result;
		}
	}
}
