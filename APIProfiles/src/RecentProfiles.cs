/*
 * Keeps a short most-recent list of profiles, each an Entry with a name and a database path, in a
 * dictionary keyed Slot1, Slot2 and so on, with Slot1 newest. The list is saved as JSON under the
 * local application data folder. Empty slots hold an Entry with an empty name and path and are
 * kept after the used ones. The constructor loads the file, prunes entries whose file is gone and
 * falls back to five default slots, and ActivateProfile moves a profile to Slot1 and saves. The
 * slot methods assume the keys run from Slot1 to the count without gaps.
 */
using BranelorLogger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace API.Profiles
{
	internal class RecentProfiles
	{
		private readonly RecentSerializer _serializer;

		internal string DirectoryPathDefaultProfile => _serializer.DirectoryPathDefaultProfile;

		private readonly Dictionary<string, Entry> _recentProfiles;

		//older versions saved profiles in this path.
		private const string BackwardsCompDefaultProfileLocation = @"AppData\Local\RenmeZa\UserInterface";

		internal RecentProfiles()
		{
			_serializer = new RecentSerializer();

			// A missing file yields the defaults, and unreadable JSON yields an empty dictionary,
			// which the count check below replaces with the defaults.
			_recentProfiles = _serializer.Deserialize();

			if (_recentProfiles == null)
			{
				_recentProfiles = new Dictionary<string, Entry>();
			}

			DeleteInvalidItems();

			if (_recentProfiles.Count == 0)
			{
				_recentProfiles = _serializer.GenerateDefault();
			}

			// The file is written here only when absent; otherwise saving waits for
			// ActivateProfile.
			if (!File.Exists(_serializer.FilePathItems))
			{
				_serializer.Serialize(_recentProfiles);
			}
		}

		private bool IsItemValid(Entry entry)
		{
			// Empty slots count as valid, and so does the Default entry at its expected path, even
			// before its file exists.
			if (entry.Name == string.Empty || File.Exists(entry.Path))
			{
				return true;
			}

			if (entry.Name == "Default" && entry.Path == _serializer.FilePathDefaultProfile)
			{
				return true;
			}

			return false;
		}

		private void DeleteInvalidItems()
		{
			// Reverse copies the values first, so DeleteProfile can reassign slots while this loop
			// runs.
			foreach (var entry in _recentProfiles.Values.Reverse())
			{
				if (!IsItemValid(entry))
				{
					DeleteProfile(entry.Name);
				}
			}
		}

		private bool IsItemValidWithDelete(Entry entry)
		{
			// Same test as IsItemValid, but this method removes a failing entry itself.
			if (entry.Name == string.Empty || File.Exists(entry.Path))
			{
				return true;
			}

			if (entry.Name == "Default" && entry.Path == _serializer.FilePathDefaultProfile)
			{
				return true;
			}

			DeleteProfile(entry.Name);
			return false;
		}

		internal string GetMostRecentPath()
		{
			var mostRecent = string.Empty;
			_ = _recentProfiles.TryGetValue(SlotKey(1), out var entry);
			if (entry != null)
			{
				mostRecent = entry.Path;
			}

			return mostRecent;
		}

		private static string SlotKey(int number)
		{
			return $"Slot{number}";
		}

		internal List<string> GetRecentNames()
		{
			DeleteInvalidItems();
			var names = new List<string>();
			// Empty slots give empty names. The list follows the dictionary's enumeration order,
			// which ActivateProfile treats as slot order.
			foreach (var entry in _recentProfiles.Values)
			{
				names.Add(entry.Name);
			}

			return names;
		}

		internal string GetPath(string name)
		{
			var path = string.Empty;
			foreach (var item in _recentProfiles)
			{
				// There is no break, so the last entry with this name wins; the result is an empty
				// string when none match.
				if (item.Value.Name == name)
				{
					path = item.Value.Path;
				}
			}

			return path;
		}

		internal void ActivateProfile(string name, string path)
		{
			var names = GetRecentNames();
			if (names.Contains(name))
			{
				// With slots C, A, B and C activated, only Slot1's path is updated. With A, B, C
				// and C activated, DeleteProfile and AddNewProfile turn the list into C, A, B,
				// with the empty slots still last.
				if (names.First() == name)
				{
					_recentProfiles.First().Value.Path = path;
				}
				else
				{
					DeleteProfile(name);
					AddNewProfile(name, path);
				}
			}
			else
			{
				AddNewProfile(name, path);
			}

			_serializer.Serialize(_recentProfiles);
		}

		private void AddNewProfile(string name, string path)
		{
			// The last slot's Entry object is reused for the new profile, so when every slot is in
			// use the oldest profile is overwritten: A, B, C, D, E plus F gives F, A, B, C, D.
			var previousLast = _recentProfiles[SlotKey(_recentProfiles.Count)];
			previousLast.Name = name;
			previousLast.Path = path;
			for (var i = _recentProfiles.Count; i > 1; i--)
			{
				_recentProfiles[SlotKey(i)] = _recentProfiles[SlotKey(i - 1)];
			}

			_recentProfiles[SlotKey(1)] = previousLast;
		}

		private void DeleteProfile(string name)
		{
			var found = false;
			// The named slot is emptied, later slots shift up by one, and the emptied Entry object
			// moves to the last slot, which keeps the slot count fixed.
			var removedEntry = _recentProfiles[SlotKey(1)];
			var removedSlot = 0;
			for (var i = 1; i <= _recentProfiles.Count; i++)
			{
				if (!found && _recentProfiles[SlotKey(i)].Name == name)
				{
					found = true;
					removedEntry = _recentProfiles[SlotKey(i)];
					removedSlot = i;
					_recentProfiles[SlotKey(i)].Name = string.Empty;
					_recentProfiles[SlotKey(i)].Path = string.Empty;
				}

				if (found && i < _recentProfiles.Count)
				{
					_recentProfiles[SlotKey(i)] = _recentProfiles[SlotKey(i + 1)];
				}
			}

			if (removedSlot != _recentProfiles.Count)
			{
				_recentProfiles[SlotKey(_recentProfiles.Count)] = removedEntry;
			}
		}
	}

	/// <summary>
	/// Plain data for one slot; System.Text.Json reads and writes its public properties.
	/// </summary>
	public class Entry
	{
		public string Name { get; set; }

		public string Path { get; set; }

		public Entry()
		{
			Name = string.Empty;
			Path = string.Empty;
		}
	}

	public class RecentItems
	{
		public Dictionary<string, Entry> Profiles { get; set; }

		/// <summary>
		/// When reading, System.Text.Json binds this constructor's profiles parameter to the
		/// Profiles property.
		/// </summary>
		public RecentItems(Dictionary<string, Entry> profiles)
		{
			Profiles = profiles;
		}
	}

	internal class RecentSerializer
	{
		private const string RecentItemsFileName = "profileData.json";

		private const string RenmeZaFolder = "RenmeZa";

		private const string UserInterfaceFolder = "UserInterface";

		private const string DefaultProfile = "Default.sqlite3";

		internal string FilePathItems { get; private set; }

		internal string FilePathDefaultProfile { get; private set; }

		internal string DirectoryPathDefaultProfile { get; private set; }

		internal RecentSerializer()
		{
			// The folders are created up front so later Serialize calls can write the file.
			// DoNotVerify returns the path without checking that it exists.
			var myAppdata = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), RenmeZaFolder);
			if (!Directory.Exists(myAppdata))
			{
				Directory.CreateDirectory(myAppdata);
			}

			var userInterfaceFolder = Path.Combine(myAppdata, UserInterfaceFolder);
			if (!Directory.Exists(userInterfaceFolder))
			{
				Directory.CreateDirectory(userInterfaceFolder);
			}

			FilePathItems = Path.Combine(userInterfaceFolder, RecentItemsFileName);
			DirectoryPathDefaultProfile = userInterfaceFolder;
			FilePathDefaultProfile = Path.Combine(userInterfaceFolder, DefaultProfile);
		}

		internal void Clear()
		{
			if (File.Exists(FilePathItems))
			{
				File.Delete(FilePathItems);
			}
		}

		internal void Serialize(Dictionary<string, Entry> entries)
		{
			// Overwrites the whole file with one JSON line.
			var streamWriter = new StreamWriter(FilePathItems, false);
			var jsonString = System.Text.Json.JsonSerializer.Serialize(new RecentItems(entries));
			streamWriter.WriteLine(jsonString);
			streamWriter.Close();
		}

		internal Dictionary<string, Entry> Deserialize()
		{
			if (!File.Exists(FilePathItems))
			{
				return GenerateDefault();
			}

			var streamReader = new StreamReader(FilePathItems);
			var recentItems = new Dictionary<string, Entry>();
			
			try
			{
				var json = streamReader.ReadToEnd();
				var items = System.Text.Json.JsonSerializer.Deserialize<RecentItems>(json);
				if (items != null)
				{
					recentItems = items.Profiles;
				}
			}
			catch
			{
				BranelorLog.Log.Error("Error deserializing recent items.");
			}

			streamReader.Close();
			return recentItems;
		}

		internal Dictionary<string, Entry> GenerateDefault()
		{
			// Creates new Entry objects on each call, because the slot methods change entries in
			// place.
			var recentItems = new Dictionary<string, Entry>
			{
				["Slot1"] = new Entry {Name = "Default", Path = FilePathDefaultProfile},
				["Slot2"] = new Entry(),
				["Slot3"] = new Entry(),
				["Slot4"] = new Entry(),
				["Slot5"] = new Entry(),
			};

			return recentItems;
		}
	}
}
