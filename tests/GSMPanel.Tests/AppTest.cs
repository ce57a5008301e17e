using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Launcher;
using Microsoft.Data.Sqlite;
using Xunit;

// The app runs in one stand-in process at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GSMPanel.Tests
{
	/// <summary>A phone on a fresh data folder, driven through the launcher's commands.</summary>
	public abstract class AppTest : IDisposable
	{
		protected readonly string Data = Directory.CreateTempSubdirectory("gsm-").FullName;
		protected Phone Phone;

		protected string Database => Path.Combine(Data, "databases", "GSMPanel.db");

		protected string Start()
		{
			Phone = new Phone(Data);
			return Phone.Screen();
		}

		/// <summary>Runs the commands and answers the last screen.</summary>
		protected string Run(params string[] commands)
		{
			string screen = null;
			foreach (string command in commands)
				screen = Phone.Run(command);
			return screen;
		}

		/// <summary>Adds a panel through the dialog that the first start opens, or the options menu.</summary>
		protected string AddPanel(string name, string phone1, string zone1 = "Зона 1", string zone2 = "Зона 2")
		{
			if (Android.Runtime.Host.Top.Dialogs.Count == 0)
				Run("menu", "tap Добавить прибор");
			return Run("type etDeviceName " + name, "type etPhoneNumber1 " + phone1, "type etZoneDescription1 " + zone1, "type etZoneDescription2 " + zone2, "tap Создать");
		}

		protected List<object[]> Rows(string sql)
		{
			using var connection = new SqliteConnection("Data Source=" + Database + ";Pooling=False");
			connection.Open();
			using var command = connection.CreateCommand();
			command.CommandText = sql;
			using var reader = command.ExecuteReader();
			var rows = new List<object[]>();
			while (reader.Read())
			{
				var row = new object[reader.FieldCount];
				reader.GetValues(row);
				rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
			}
			return rows;
		}

		protected object Value(string sql) => Rows(sql).Single().Single();

		public void Dispose() => Directory.Delete(Data, true);
	}
}
