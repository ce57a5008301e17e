// Stand-in for the Android framework: Android.Database and its SQLite, handed on to Microsoft.Data.Sqlite
// with Android's semantics: a query runs when it is made, its cursor starts before the first row, NULL
// reads as 0 or null, selection arguments are bound as text, Insert answers -1 on failure.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.Content;
using Microsoft.Data.Sqlite;

namespace Android.Database
{
	public interface ICursor : IDisposable
	{
		int Count { get; }
		bool IsClosed { get; }
		bool MoveToFirst();
		bool MoveToNext();
		int GetColumnIndex(string columnName);
		int GetColumnIndexOrThrow(string columnName);
		bool IsNull(int columnIndex);
		int GetInt(int columnIndex);
		long GetLong(int columnIndex);
		string GetString(int columnIndex);
		void Close();
	}
}

namespace Android.Database.Sqlite
{
	public class SQLiteDatabase : Java.Lang.Object
	{
		public interface ICursorFactory
		{
		}

		readonly SqliteConnection connection;

		internal SQLiteDatabase(string path)
		{
			connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false, ForeignKeys = false }.ToString());
			connection.Open();
		}

		public bool IsOpen => connection.State == ConnectionState.Open;

		public int Version
		{
			get { return Convert.ToInt32(Command("PRAGMA user_version;", null).ExecuteScalar()); }
			set { ExecSQL("PRAGMA user_version = " + value + ";"); }
		}

		public void Close() => connection.Close();

		protected override void Dispose(bool disposing) => connection.Dispose();

		/// <summary>A command whose ? placeholders, outside quotes, are numbered and bound to the values in order.</summary>
		SqliteCommand Command(string sql, IEnumerable<object> values)
		{
			var text = new StringBuilder();
			int number = 0;
			char quote = '\0';
			foreach (char c in sql)
			{
				text.Append(c);
				if (quote != '\0')
					quote = c == quote ? '\0' : quote;
				else if (c == '\'' || c == '"')
					quote = c;
				else if (c == '?')
					text.Append(++number);
			}
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = text.ToString();
			number = 0;
			foreach (object value in values ?? Enumerable.Empty<object>())
				command.Parameters.AddWithValue("?" + ++number, value ?? DBNull.Value);
			return command;
		}

		public void ExecSQL(string sql) => Command(sql, null).ExecuteNonQuery();

		public ICursor RawQuery(string sql, string[] selectionArgs)
		{
			using (SqliteDataReader reader = Command(sql, selectionArgs).ExecuteReader())
				return new Cursor(reader);
		}

		static string Clause(string keyword, string text) => string.IsNullOrEmpty(text) ? "" : keyword + text;

		public ICursor Query(string table, string[] columns, string selection, string[] selectionArgs, string groupBy, string having, string orderBy, string limit = null)
		{
			return RawQuery("SELECT " + (columns == null ? "*" : string.Join(", ", columns)) + " FROM " + table + Clause(" WHERE ", selection)
				+ Clause(" GROUP BY ", groupBy) + Clause(" HAVING ", having) + Clause(" ORDER BY ", orderBy) + Clause(" LIMIT ", limit), selectionArgs);
		}

		/// <summary>
		/// This stub ignores nullColumnHack, so empty values make invalid SQL and give -1, where
		/// Android inserts a row with that column set to NULL.
		/// </summary>
		public long Insert(string table, string nullColumnHack, ContentValues values)
		{
			try
			{
				var v = values.Values;
				Command("INSERT INTO " + table + " (" + string.Join(", ", v.Keys) + ") VALUES (" + string.Join(", ", v.Keys.Select(k => "?")) + ");", v.Values).ExecuteNonQuery();
				return (long)Command("SELECT last_insert_rowid();", null).ExecuteScalar();
			}
			catch (SqliteException exception)
			{
				Console.Error.WriteLine("SQLiteDatabase: error inserting into " + table + ": " + exception.Message);
				return -1;
			}
		}

		public int Update(string table, ContentValues values, string whereClause, string[] whereArgs)
		{
			var v = values.Values;
			return Command("UPDATE " + table + " SET " + string.Join(", ", v.Keys.Select(k => k + "=?")) + Clause(" WHERE ", whereClause) + ";",
				v.Values.Concat(whereArgs ?? new string[0])).ExecuteNonQuery();
		}

		public int Delete(string table, string whereClause, string[] whereArgs) => Command("DELETE FROM " + table + Clause(" WHERE ", whereClause) + ";", whereArgs).ExecuteNonQuery();

		/// <summary>The rows of a query, read in full when it runs.</summary>
		class Cursor : Java.Lang.Object, ICursor
		{
			readonly string[] names;
			readonly List<object[]> rows = new List<object[]>();
			int position = -1;

			public Cursor(SqliteDataReader reader)
			{
				names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
				while (reader.Read())
				{
					var row = new object[names.Length];
					reader.GetValues(row);
					rows.Add(row);
				}
			}

			public int Count => rows.Count;
			public bool IsClosed { get; private set; }

			public bool MoveToFirst()
			{
				position = 0;
				return Count > 0;
			}

			public bool MoveToNext() => ++position < Count;

			public int GetColumnIndex(string columnName) => Array.FindIndex(names, n => string.Equals(n, columnName, StringComparison.OrdinalIgnoreCase));

			public int GetColumnIndexOrThrow(string columnName)
			{
				int index = GetColumnIndex(columnName);
				return index >= 0 ? index : throw new ArgumentException("column '" + columnName + "' does not exist");
			}

			/// <summary>
			/// This stub throws ArgumentOutOfRangeException for a read before the first row or
			/// after the last, where Android throws CursorIndexOutOfBoundsException.
			/// </summary>
			public bool IsNull(int columnIndex) => rows[position][columnIndex] is DBNull;

			public int GetInt(int columnIndex) => (int)GetLong(columnIndex);

			public long GetLong(int columnIndex) => IsNull(columnIndex) ? 0 : Convert.ToInt64(rows[position][columnIndex], CultureInfo.InvariantCulture);

			public string GetString(int columnIndex) => IsNull(columnIndex) ? null : Convert.ToString(rows[position][columnIndex], CultureInfo.InvariantCulture);

			/// <summary>
			/// Closing only sets the flag in this stub, so rows stay readable, where Android throws
			/// StaleDataException on reads after close.
			/// </summary>
			public void Close() => IsClosed = true;

			protected override void Dispose(bool disposing) => Close();
		}
	}
}
