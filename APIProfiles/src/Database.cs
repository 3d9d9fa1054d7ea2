/*
 * Wraps one SQLite connection and a Config table that holds one row per game, keyed by a unique
 * Game column, plus one numeric column per setting. Each query method first checks IsConnected
 * and, when closed, returns false or 0.0 or does nothing. Game names and values are bound as
 * parameters, while column names are pasted into the SQL text with their quote characters doubled.
 * A column set can be rebuilt through TempTable in three steps: CreateTempTable, then
 * CreateAndCopyColumn for each column, which reads from Config, and RenameAndDropTable last,
 * because it drops Config.
 */
using BranelorLogger;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace API.Profiles
{
	internal class Database
	{
		private readonly SqliteConnection _connection;

		internal bool IsConnected { get; private set; }

		internal Database()
		{
			IsConnected = false;
			_connection = new SqliteConnection();
		}

		internal bool Open(string filePath)
		{
			// Reopening closes the current connection first, so one instance holds at most one
			// open file.
			if (IsConnected)
			{
				Close();
			}

			_connection.ConnectionString = $"Data Source={filePath}";
			try
			{
				BranelorLog.Log.Debug($"Opening database: {filePath}");
				_connection.Open();
				IsConnected = true;
			}
			catch (Exception ex)
			{
				// A failed open is only logged, and IsConnected stays false and is returned.
				BranelorLog.Log.Debug($"Exception: {ex.Message}");
			}

			return IsConnected;
		}

		internal void Close()
		{
			try
			{
				BranelorLog.Log.Debug($"Closing database: {_connection?.DataSource}");
				_connection?.Close();
				_connection?.Dispose();
				// Drops pooled connections, which would otherwise keep the database file open
				// after Close.
				SqliteConnection.ClearAllPools();
			}
			catch (Exception ex)
			{
				BranelorLog.Log.Debug($"Exception: {ex.Message}");
			}

			IsConnected = false;
		}

		internal bool CheckGame(string game)
		{
			if (!IsConnected)
			{
				return false;
			}

			var result = false;

			var command = _connection.CreateCommand();
			command.CommandText =
			@"
					SELECT Game
					FROM Config
					WHERE Game = $game
			";
			command.Parameters.AddWithValue("$game", game);
			using var reader = command.ExecuteReader();

			if (reader.Read())
			{
				result = true;
			}

			reader.Close();
			return result;
		}

		internal bool CheckColumn(string column)
		{
			if (!IsConnected)
			{
				return false;
			}

			var result = false;

			var command = _connection.CreateCommand();
			command.CommandText =
			@"
				SELECT COUNT(*) AS CNTREC
				FROM pragma_table_info('Config')
				WHERE name=$column
			";
			command.Parameters.AddWithValue("$column", column);
			using var reader = command.ExecuteReader();

			if (reader.Read())
			{
				if (reader.GetInt32(0) == 1)
				{
					result = true;
				}
			}

			reader.Close();
			return result;
		}

		internal double GetColumn(string column, string game)
		{
			if (!IsConnected)
			{
				return 0.0;
			}

			var result = 0.0;

			var command = _connection.CreateCommand();
			// Doubling quotes keeps the name a single identifier: a"b becomes "a""b".
			command.CommandText = $"SELECT Game, \"{column?.Replace("\"", "\"\"")}\" FROM Config WHERE Game = $game";
			command.Parameters.AddWithValue("$game", game ?? string.Empty);
			using var reader = command.ExecuteReader();

			// Game is UNIQUE in the tables made here, so at most one row comes back; with none,
			// 0.0 is returned.
			while (reader.Read())
			{
				result = reader.GetDouble(1);
			}

			reader.Close();
			return result;
		}

		internal void SetColumn(string game, string column, double value)
		{
			if (!IsConnected)
			{
				return;
			}

			var command = _connection.CreateCommand();
			// A game with no row is not inserted; the update simply matches nothing.
			command.CommandText = $"UPDATE Config SET '{column?.Replace("'", "''")}' = $value WHERE Game = $game";
			command.Parameters.AddWithValue("$value", value);
			command.Parameters.AddWithValue("$game", game ?? string.Empty);
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Create table "Config" with one column "Game" that has all unique items.
		/// Insert list of games into the newly created column as unique items.
		/// </summary>
		/// <param name="games">List of games.</param>
		internal void CreateConfigTable(List<string> games)
		{
			if (!IsConnected)
			{
				return;
			}

			var command = _connection.CreateCommand();
			command.CommandText = $@"CREATE TABLE IF NOT EXISTS Config('Game' UNIQUE);
";
			// All statements go out in one command, and each game gets its own parameter: $game0,
			// $game1 and so on. INSERT OR IGNORE skips games already present, so repeat calls keep
			// existing rows and their settings; null names are stored as empty strings.
			var index = 0;
			foreach (var game in games)
			{
				command.CommandText += $@"INSERT OR IGNORE INTO Config('Game') VALUES($game{index});
";
				command.Parameters.AddWithValue($"$game{index}", game ?? string.Empty);
				index++;
			}

			command.ExecuteNonQuery();
		}

		internal void CreateTempTable(List<string> games)
		{
			if (!IsConnected)
			{
				return;
			}

			var command = _connection.CreateCommand();
			command.CommandText = $@"CREATE TABLE IF NOT EXISTS TempTable('Game' UNIQUE);
";
			var index = 0;
			foreach (var game in games)
			{
				command.CommandText += $@"INSERT OR IGNORE INTO TempTable('Game') VALUES($game{index});
";
				command.Parameters.AddWithValue($"$game{index}", game ?? string.Empty);
				index++;
			}

			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Create given column with given default value in table "TempTable". Then copy existing values from 
		/// "Config" without being duplicate of column name.
		/// </summary>
		/// <param name="column">Column name.</param>
		/// <param name="defaultValue">Default value for new column.</param>
		internal void CreateAndCopyColumn(string column, double defaultValue)
		{
			if (!IsConnected)
			{
				return;
			}

			var name = column?.Replace("\"", "\"\"");
			var literal = column?.Replace("'", "''");
			var command = _connection.CreateCommand();
			// Invariant culture keeps the default in SQL form, so 0.5 stays 0.5 rather than 0,5.
			command.CommandText =
				$"ALTER TABLE TempTable ADD COLUMN \"{name}\" default '{defaultValue.ToString(CultureInfo.InvariantCulture)}';";
			// Values are copied only from a column Config has; the bundled SQLite does not read a
			// missing "column" as a string.
			if (CheckColumn(column)) command.CommandText +=
				$"INSERT INTO TempTable(Game, \"{name}\") SELECT Game, \"{name}\" FROM Config " +
				$"WHERE true AND \"{name}\" != '{literal}' ON CONFLICT (Game) DO UPDATE SET \"{name}\"=excluded.\"{name}\";";
			// The upsert fills the new column for games already in TempTable and inserts games
			// found only in Config. WHERE true lets SQLite parse ON CONFLICT after a SELECT. The
			// != test skips NULL values and values equal to the column name's text, so those rows
			// keep the default.
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Drop table "Config" and update name of "TempTable" to "Config".
		/// </summary>
		internal void RenameAndDropTable()
		{
			if (!IsConnected)
			{
				return;
			}

			// Config is dropped before the rename frees its name, so TempTable must already hold
			// the copied columns.
			var command = _connection.CreateCommand();
			command.CommandText = $@"DROP TABLE Config;
ALTER TABLE TempTable RENAME TO Config;";
			command.ExecuteNonQuery();
		}
	}
}
