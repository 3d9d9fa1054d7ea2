/*
 * Manages tuning profiles stored as SQLite files, each holding per-game parameter values. Start
 * receives the game list and default parameters, then opens the most recent profile; CreateNew,
 * Open, OpenRecent and SaveAs switch to another profile file. Each successful open records the
 * profile in the recent list, then validates the schema and rebuilds it once if needed. IsLoaded
 * records the outcome, and the parameter methods read from or write to the database only while it
 * is true. SetActiveGame or LoadParameters(game) must pick a game before values can be read or
 * written.
 */
namespace API.Profiles
{
    internal class TuningProfiles
    {
        private readonly RecentProfiles _recent;
        private List<string> _games;
        /// <summary>
        /// Defines both the set of parameter columns every profile must have and the value each
        /// column receives when it is added.
        /// </summary>
        private readonly Dictionary<string, double> _defaultParameters;
        /// <summary>
        /// Reused across calls, so every LoadParameters call hands back this same dictionary
        /// instance, refilled.
        /// </summary>
        private readonly Dictionary<string, double> _activeParameters;
        private readonly string _myDocumentsSaveFolder;

        internal Database Database { get; private set; }
        internal string ActiveGame { get; private set; }
        internal bool IsLoaded {  get; private set; }

        internal TuningProfiles()
        {
            _recent = new RecentProfiles();
            Database = new Database();
            _games = new List<string>();
            _defaultParameters = new Dictionary<string, double>();
            _activeParameters = new Dictionary<string, double>();
            ActiveGame = string.Empty;

            
            _myDocumentsSaveFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify), "RenmeZa");

        }

        /// <summary>
        /// Copies the caller's lists so later changes to them do not alter the schema this instance
        /// checks against.
        /// </summary>
        internal bool Start(List<string> games, Dictionary<string, double> defaultParameters)
        {
            _games.Clear();
            
            foreach (string game in games) 
            {
                _games.Add(game);
            }
            _defaultParameters.Clear();
            foreach (var parameter in defaultParameters)
            {
                _defaultParameters.Add(parameter.Key, parameter.Value);
            }
            

            var path = _recent.GetMostRecentPath();
            // Checked before Database.Open, so it reflects whether the profile file existed
            // beforehand and decides between building a fresh schema and checking an existing one.
            var pathExists = File.Exists(path);
            IsLoaded = Database.Open(path);
            if (IsLoaded)
            {
                if (!pathExists)
                {
                    Database.CreateConfigTable(_games);
                    UpdateDatabase();
                    IsLoaded = ValidateDatabase();
                }
                else
                {
                    IsLoaded = ValidateAndUpdate();
                }
            }
            return IsLoaded;
        }
        internal void Stop()
        {
            if (IsLoaded)
            {
                Database.Close();
            }
        }

        /// <summary>
        /// Passes only if every game passes CheckGame and every default parameter passes
        /// CheckColumn, stopping at the first failure; with no games and no defaults it returns
        /// true.
        /// </summary>
        private bool ValidateDatabase()
        {
            bool ok = true;

            foreach(var game in _games)
            {
                if (!Database.CheckGame(game))
                {
                    ok = false;
                    break;
                }
            }

            if (ok)
            {
                foreach (var parameter in _defaultParameters)
                {
                    if (!Database.CheckColumn(parameter.Key))
                    {
                        ok = false;
                        break;
                    }
                }
            }

            return ok;
        }
        /// <summary>
        /// The temp table must be created before columns are copied into it, and the
        /// rename-and-drop step must run last; each default parameter becomes a column filled with
        /// its default value.
        /// </summary>
        private void UpdateDatabase()
        {
            Database.CreateTempTable(_games);
            foreach (var parameter in _defaultParameters)
            {               
                Database.CreateAndCopyColumn(parameter.Key, parameter.Value);                
            }            
            Database.RenameAndDropTable();
        }
        /// <summary>
        /// Rebuilds at most once: if the second validation still fails, the result is false and no
        /// further repair is tried.
        /// </summary>
        private bool ValidateAndUpdate()
        {
            if(!ValidateDatabase())
            {
                UpdateDatabase();
                return ValidateDatabase();
            }
            return true;
        }

        internal List<string> GetRecentNames()
        {
            return _recent.GetRecentNames();
        }

        /// <summary>
        /// For a most recent path of C:\Profiles\car.sqlite3 on Windows this returns C:\Profiles,
        /// the text before the last separator.
        /// </summary>
        internal string GetWorkingFolderPath()
        {
            var folderPath = _recent.GetMostRecentPath();
            var i = folderPath.LastIndexOf(Path.DirectorySeparatorChar);

            // A path with no separator, or one inside the default profile folder, falls back to
            // the RenmeZa folder in My Documents, creating it if absent.
            if(i == -1 || folderPath.Substring(0, i) == _recent.DirectoryPathDefaultProfile)
            {
                folderPath = _myDocumentsSaveFolder;
                if(!Directory.Exists(_myDocumentsSaveFolder))
                { Directory.CreateDirectory(_myDocumentsSaveFolder); }

                return folderPath;
            }
            else
            {
                return folderPath.Substring(0, i);
            }
        }
        internal bool CreateNew(string name, string folderPath)
        {
            // Set true first so it can act as the flag for the delete step below; only a failed
            // delete clears it before the open.
            IsLoaded = true;

            // An existing file with this name is deleted, so the new profile starts from an empty
            // database rather than inheriting old rows.
            var path = Path.Combine(folderPath, name + ".sqlite3");

            if ((File.Exists(path)))
            {
                try
                {
                    File.Delete(path);
                    IsLoaded = true; 
                }  catch(Exception ex)
                {
                    BranelorLogger.BranelorLog.Log.Debug("Exception: " + ex.Message);
                    IsLoaded = false;
                }
            }

            if (IsLoaded)
            {
                IsLoaded = Database.Open(path);

                if (IsLoaded)
                {
                    // The profile is recorded as recent before the schema is built, so it stays in
                    // the recent list even if the later validation fails.
                    _recent.ActivateProfile(name, path);
                    Database.CreateConfigTable(_games);
                    UpdateDatabase();
                    IsLoaded = ValidateDatabase();
                }
            }
            BranelorLogger.BranelorLog.Log.Debug($"Create new profile, name: {name}, path: {path}, loaded: {IsLoaded}");
            return IsLoaded;
        }

        internal bool Open(string path)
        {
            // A missing file leaves IsLoaded false without opening anything.
            IsLoaded = false;

            if (File.Exists(path)) 
            { 
                IsLoaded = Database.Open(path);
            }

            // Name parsing runs after the database is opened, so a path without a separator or
            // extension returns false even though Open may have succeeded.
            var i = path.LastIndexOf(Path.DirectorySeparatorChar);
            if (i < 0)
            {
                return false;
            }
            // For D:\p\race.sqlite3 the file name is race.sqlite3 and the recorded profile name is
            // race, cut at the last dot; the log line below prints the name with its extension.
            var name = path.Substring(i+1);
            i = name.LastIndexOf('.');
            if (i < 0)
            {
                return false;
            }
            if (IsLoaded)
            {
                _recent.ActivateProfile(name.Substring(0, i), path);

                IsLoaded = ValidateAndUpdate();
            }
            BranelorLogger.BranelorLog.Log.Debug($"Open existing profile, name: {name}, path: {path}, loaded: {IsLoaded}");
            return IsLoaded;
        }
        internal bool OpenRecent(string name)
        {
            IsLoaded = false;

            // The path comes from the recent list by name, and the file must still exist on disk
            // for the open to be tried.
            var path = _recent.GetPath(name);

            if (File.Exists(path))
            {
                IsLoaded = Database.Open(path);
            }

            if (IsLoaded)
            {                
                _recent.ActivateProfile(name, path);

                IsLoaded = ValidateAndUpdate();
            }
            BranelorLogger.BranelorLog.Log.Debug($"Open recent profile, name: {name}, path: {path}, loaded: {IsLoaded}");
            return IsLoaded;
        }

        internal bool SaveAs(string newName, string newFolderPath)
        {
            var copied = false;

            // Compared as plain strings with the current path, so the same file written with a
            // different case or form still counts as different.
            var newPath = Path.Combine(newFolderPath, newName + ".sqlite3");

            try
            {
                var curPath = _recent.GetMostRecentPath();
                // Saving onto the current file is refused, leaving the current profile loaded as
                // it was, because the copy would overwrite the open source.
                if (curPath != newPath)
                {
                    // Overwrites any existing file at the destination.
                    File.Copy(curPath, newPath, true);
                    copied = true;
                }
            }
            catch (Exception ex)
            {
                BranelorLogger.BranelorLog.Log.Debug("Exception: " + ex.Message);
            }

            // If the copy fails or is refused, IsLoaded keeps its previous value and the earlier
            // profile stays active.
            if (copied)
            {
                IsLoaded = Database.Open(newPath);

                if (IsLoaded)
                {
                    _recent.ActivateProfile(newName, newPath);
                    IsLoaded = ValidateAndUpdate();
                }
            }
            BranelorLogger.BranelorLog.Log.Debug($"Save as profilem name: {newName}, path: {newPath}, loaded: {IsLoaded}");
            // True only when the file was copied and the copy then opened and validated.
            return copied && IsLoaded;
        }

        internal bool SetActiveGame(string game)
        {
            var found = Database.CheckGame(game);
            // An unknown game clears ActiveGame to empty rather than keeping the previous one,
            // which disables UpdateParameter until a valid game is set.
            ActiveGame = found ? game : string.Empty;
            return found;
        }

        internal Dictionary<string, double> LoadParameters(string game)
        {
            SetActiveGame(game);
            return LoadParameters();
        }
        /// <summary>
        /// Fills values only for keys in the default parameter set, read from the active game's
        /// row; when nothing is loaded or the game is absent, the returned dictionary is empty.
        /// </summary>
        internal Dictionary<string, double> LoadParameters()
        {
            _activeParameters.Clear();

            if(IsLoaded && Database.CheckGame(ActiveGame))
            { 
                foreach (var parameter in _defaultParameters)
                {
                    _activeParameters.Add(parameter.Key, Database.GetColumn(parameter.Key, ActiveGame));
                }
            }
            return _activeParameters;
        }

        internal void UpdateParameter(string parameter, double value)
        {
            // Writes are silently dropped when no profile is loaded or no game is active; the
            // parameter name is not checked against the defaults here.
            if (!IsLoaded || ActiveGame == string.Empty)
            {                
                return;
            }

            Database.SetColumn(ActiveGame, parameter, value);            
        }

    }

    /// <summary>
    /// Each member has an explicit number, running from None at 0 to XPlane at 24.
    /// </summary>
    public enum Games
    {
        None = 0,
        AC = 1,
        ACC = 2,
        AMS2 = 3,
        ATS = 4,
        BeamNG = 5,
        DCS = 6,
        DR2 = 7,
        WRC = 8,
        ETS = 9,
        F1_2021 = 10,
        F1_22 = 11,
        F1_23 = 12, 
        FH4 = 13,
        FH5 = 14,
        FM8 = 15,
        iRacing = 16,
        KartKraft = 17,
        MSFS = 18,
        PCars2 = 19,        
        PCars3 = 20,
        R3E = 21,
        RF2 = 22,
        WRCG = 23,
        XPlane = 24
    }

    /// <summary>
    /// Each member has an explicit number from 0 to 8.
    /// </summary>
    public enum Commands
    {
        NewProfile = 0,
        Open = 1,
        OpenRecent = 2,
        SaveAs = 3,
        NewFolder = 4,
        Delete = 5,
        Rename = 6,
        UpDirectory = 7,
        GotoDirectory = 8
    }

}
