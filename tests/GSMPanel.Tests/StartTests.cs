/*
 * Checks what starting the app does to its database: building it fresh at version 11 with seeded
 * device and event types, or upgrading a version 3 file in place. The fresh start must also
 * register the "alarm" and "event" notification channels and open the add-panel dialog. The
 * upgrade test writes an old schema at the Database path before starting and then checks migrated
 * columns and rows.
 */
using System.IO;
using System.Linq;
using Android.Runtime;
using Xunit;

namespace GSMPanel.Tests
{
	public class StartTests : AppTest
	{
		[Fact]
		public void FirstStartBuildsTheDatabaseAndOpensTheAddPanelDialog()
		{
			string screen = Start();

			// Only the main activity is on the stack; the add-panel dialog opens over it.
			Assert.IsType<MainActivity>(Assert.Single(Host.Stack));
			Assert.Contains("-- dialog: Добавление прибора", screen);
			Assert.Contains("EditText etPhoneNumber1", screen);
			Assert.Contains("[Создать] [Отмена]", screen);
			// The schema version and the seeded counts (6 device types, 27 event types) show the
			// database was built from scratch.
			Assert.Equal(11L, Value("PRAGMA user_version"));
			Assert.Equal(6L, Value("SELECT COUNT(*) FROM DeviceType"));
			Assert.Equal("Версет - GSM 02", Value("SELECT Description FROM DeviceType WHERE ID=1"));
			Assert.Equal(27L, Value("SELECT COUNT(*) FROM EventType"));
			Assert.Equal(new[] { "alarm", "event" }, Host.Notifications.Channels.Keys.OrderBy(k => k));
			Assert.Equal("alarmes", Host.Notifications.Channels["alarm"].Group);
		}

		[Fact]
		public void StartUpgradesAVersion3Database()
		{
			// The folder must exist so the old database can be written before the app opens it.
			Directory.CreateDirectory(Path.GetDirectoryName(Database));
			// A version 3 layout: Device has one PhoneNumber column and no sound flag,
			// OriginalMessage has no OriginalID, and EventType holds one row.
			Rows("CREATE TABLE Device (ID INTEGER PRIMARY KEY AUTOINCREMENT, Name NVARCHAR(255) NOT NULL, Type INTEGER NOT NULL, PhoneNumber NVARCHAR(15), State INTEGER DEFAULT 0, TimeState TEXT DEFAULT '');"
				+ "CREATE TABLE Zone (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDDevice INTEGER NOT NULL, Number INTEGER NOT NULL, Type INTEGER NOT NULL, State INTEGER, TimeState TEXT, Name NVARCHAR(255));"
				+ "CREATE TABLE Relay (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDDevice INTEGER NOT NULL, Number INTEGER NOT NULL, State INTEGER NOT NULL, TimeState TEXT);"
				+ "CREATE TABLE OriginalMessage (ID INTEGER PRIMARY KEY AUTOINCREMENT, Text NVARCHAR(255) NOT NULL, Address NVARCHAR(15) NOT NULL, TimeStamp INTEGER NOT NULL, TimeState TEXT);"
				+ "CREATE TABLE EventType (ID INTEGER PRIMARY KEY, Name NVARCHAR(255) NOT NULL, Description NVARCHAR(255) NOT NULL);"
				+ "CREATE TABLE Event (ID INTEGER PRIMARY KEY AUTOINCREMENT, IDDevice INTEGER NOT NULL, IDRelay INTEGER DEFAULT 0, IDZone INTEGER DEFAULT 0, EventTime TEXT, Type INTEGER NOT NULL, Component NVARCHAR(255), TimeStamp INTEGER, IDMessage INTEGER);"
				+ "INSERT INTO EventType (ID, Name, Description) VALUES (1, 'Armed', 'Взята на охрану');"
				+ "INSERT INTO Device (Name, Type, PhoneNumber) VALUES ('Склад', 1, '+79001234567');"
				+ "INSERT INTO OriginalMessage (Text, Address, TimeStamp) VALUES ('Взята', '+79001234567', 1);"
				+ "PRAGMA user_version = 3;");

			string screen = Start();

			Assert.Contains("TextView \"Склад\"", screen);
			Assert.DoesNotContain("dialog", screen);
			Assert.Equal(11L, Value("PRAGMA user_version"));
			// The old single number lands in PhoneNumber1, while PhoneNumber2 and
			// PlayOnlyAlarmSound get "" and 0.
			Assert.Equal(new object[] { "+79001234567", "", 0L }, Rows("SELECT PhoneNumber1, PhoneNumber2, PlayOnlyAlarmSound FROM Device").Single());
			Assert.Equal(0L, Value("SELECT OriginalID FROM OriginalMessage"));
			// Type 1 is kept and only types 19 to 24 are added, not the full fresh set of 27.
			Assert.Equal(new object[] { 1L, 19L, 20L, 21L, 22L, 23L, 24L }, Rows("SELECT ID FROM EventType ORDER BY ID").Select(r => r[0]));
		}
	}
}
