/*
 * Launcher activity that prepares the app before the main screen is shown. On API 23 and later,
 * OnCreate asks in one request for whichever of five SMS, contacts and phone-state permissions are
 * not yet granted. Each OnResume registers the activity with GSMPanelApplication and creates or
 * upgrades the SQLite database. On API 26 and later it then sets up two notification channels in
 * two groups, and finally stops, restarts and binds GSMPanelService. The service's binder arrives
 * asynchronously through the nested connection class, and CloseSplash moves on to MainActivity.
 */
using Android.App;
using Android.OS;
using Permission = Android.Content.PM.Permission;
using Android.Content;
using Android.Content.PM;
using Android.Database.Sqlite;
using Android.Database;
using Android.Net;
using Android.Media;

namespace GSMPanel
{
	/// <summary>
	/// NoHistory keeps this activity off the back stack, so leaving it for MainActivity does not
	/// bring it back on Back.
	/// </summary>
	[Activity(Theme = "@style/Theme.Splash", Label = "GSM Panel 02", Icon = "@mipmap/logo", MainLauncher = true, NoHistory = true)]
	public class SplashScreen : Activity
	{
		/// <summary>
		/// Set by the connection callback some time after BindService returns. It stays null until
		/// then, and also stays null if the service hands back a binder of another type.
		/// </summary>
		private GSMPanelServiceBinder binder = null;
		/// <summary>
		/// Callback object passed to BindService. It keeps the activity it was made for so it can
		/// store the binder there.
		/// </summary>
		public class GSMPanelServiceConnection : Java.Lang.Object, IServiceConnection
		{
			SplashScreen activity;

			public GSMPanelServiceConnection(SplashScreen activity)
			{
				this.activity = activity;
			}

			/// <summary>
			/// The cast yields null for any other binder type, and in that case the activity's
			/// binder is left as it was.
			/// </summary>
			void IServiceConnection.OnServiceConnected(ComponentName name, IBinder service)
			{
				var serviceBinder = service as GSMPanelServiceBinder;
				if (serviceBinder != null)
				{
					activity.binder = serviceBinder;
				}
			}
			/// <summary>
			/// Leaves the stored binder untouched when the connection is lost.
			/// </summary>
			void IServiceConnection.OnServiceDisconnected(ComponentName name)
			{
			}
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// Permission
			if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
			{
				// Starts empty and grows by one slot per missing permission. For example, with
				// only SendSms and ReceiveSms denied it ends as a two-element array in that check
				// order.
				string[] permissions = {};
				if (CheckSelfPermission(global::Android.Manifest.Permission.SendSms) != Permission.Granted)
				{
					System.Array.Resize(ref permissions, permissions.Length + 1);
					permissions[permissions.Length - 1] = global::Android.Manifest.Permission.SendSms;
				}
				if (CheckSelfPermission(global::Android.Manifest.Permission.ReadSms) != Permission.Granted)
				{
					System.Array.Resize(ref permissions, permissions.Length + 1);
					permissions[permissions.Length - 1] = global::Android.Manifest.Permission.ReadSms;
				}
				if (CheckSelfPermission(global::Android.Manifest.Permission.ReadContacts) != Permission.Granted)
				{
					System.Array.Resize(ref permissions, permissions.Length + 1);
					permissions[permissions.Length - 1] = global::Android.Manifest.Permission.ReadContacts;
				}
				if (CheckSelfPermission(global::Android.Manifest.Permission.ReceiveSms) != Permission.Granted)
				{
					System.Array.Resize(ref permissions, permissions.Length + 1);
					permissions[permissions.Length - 1] = global::Android.Manifest.Permission.ReceiveSms;
				}
				if (CheckSelfPermission(global::Android.Manifest.Permission.ReadPhoneState) != Permission.Granted)
				{
					System.Array.Resize(ref permissions, permissions.Length + 1);
					permissions[permissions.Length - 1] = global::Android.Manifest.Permission.ReadPhoneState;
				}
				// Skips the request entirely when everything is already granted. The 1 is the
				// request code the permission result will carry.
				if (permissions.Length > 0)
				{
					RequestPermissions(permissions, 1);
				}
			}
		}

		protected override void OnResume()
		{
			base.OnResume();

			// Registered first on each resume; OnPause and OnDestroy undo it with ClearReferences.
			GSMPanelApplication.SetCurrentActivity(this);

			// The returned flag is ignored here. The call runs on every resume, and once the
			// stored version is non-zero it only probes and patches columns.
			CreateDBIfNotExists();

			// Channels exist only from API 26. Re-creating them with the same ids on every resume
			// updates their names, but under Android's channel rules their sound and importance
			// keep the values set at first creation.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
			{
				var notificationManager = (NotificationManager)GetSystemService(NotificationService);
				// The group id and its display name both come from string resources. The group is
				// registered before the channel that names it as its Group.
				var notificationGroup = new NotificationChannelGroup(GetString(Resource.String.group_notification_alarmes), GetString(Resource.String.group_notification_alarmes_description));

				notificationManager.CreateNotificationChannelGroup(notificationGroup);

				AudioAttributes audioAttributes = new AudioAttributes.Builder().SetContentType(AudioContentType.Sonification).SetUsage(AudioUsageKind.Notification).Build();
				// Alarm channel: maximum importance, with the Alarm raw file as its sound, played
				// under notification-usage audio attributes.
				NotificationChannel channel = new NotificationChannel(GetString(Resource.String.is_alarm_notification_channel_id), GetString(Resource.String.is_alarm_notification_channel_name), NotificationImportance.Max);
				// The android.resource URI addresses the raw file by package name and numeric
				// resource id.
				channel.SetSound(Uri.Parse("android.resource://" + this.PackageName + "/" + Resource.Raw.Alarm), audioAttributes);
				channel.Group = GetString(Resource.String.group_notification_alarmes);
				notificationManager.CreateNotificationChannel(channel);

				notificationGroup = new NotificationChannelGroup(GetString(Resource.String.group_notification_others), GetString(Resource.String.group_notification_others_description));
				notificationManager.CreateNotificationChannelGroup(notificationGroup);
				audioAttributes = new AudioAttributes.Builder().SetContentType(AudioContentType.Sonification).SetUsage(AudioUsageKind.Notification).Build();
				// The second channel, for other messages, uses default importance and the Tritone
				// raw sound, in its own group.
				channel = new NotificationChannel(GetString(Resource.String.is_others_notification_channel_id), GetString(Resource.String.is_others_notification_channel_name), NotificationImportance.Default);
				channel.SetSound(Uri.Parse("android.resource://" + this.PackageName + "/" + Resource.Raw.Tritone), audioAttributes);
				channel.Group = GetString(Resource.String.group_notification_others);
				notificationManager.CreateNotificationChannel(channel);

// SOUNDS https://developer.android.com/guide/topics/ui/notifiers/notifications#Sounds
			}

			// Runs last, after the database and the channels exist.
			RestoreService();
		}

		protected override void OnPause()
		{
			base.OnPause();
			
			// Pairs with SetCurrentActivity in OnResume.
			GSMPanelApplication.ClearReferences(this);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			GSMPanelApplication.ClearReferences(this);
		}

		public void CloseSplash()
		{
			// No Finish call follows; NoHistory removes this activity once MainActivity takes
			// over.
			StartActivity(typeof(MainActivity));
		}

		/// <summary>
		/// Static, so it outlives individual instances of this activity and lets a later
		/// RestoreService stop the service started by an earlier one.
		/// </summary>
		public static Intent serviceIntent = null;

		private void RestoreService()
		{
			// On the first resume in a process this is null and nothing is stopped. On each later
			// resume the running service is stopped before a fresh start.
			if (serviceIntent != null)
			{
				StopService(serviceIntent);
			}
			serviceIntent = new Intent(this, typeof(GSMPanelService));
			StartService(serviceIntent);
			// A new connection object is bound on every call. AutoCreate would create the service
			// if needed, though StartService above has already started it.
			BindService(serviceIntent, new GSMPanelServiceConnection(this), Bind.AutoCreate);
		}

		/// <summary>
		/// DB
		/// </summary>
		private bool CreateDBIfNotExists()
		{
			// Returns true only when the stored version was 0 and the full schema was built here;
			// an existing database returns false.
			bool create = false;
			// FileCreationMode.Private keeps the file to this app. Both the finally and the using
			// block close the handle, and IsOpen guards the explicit close.
			using (var db = Application.OpenOrCreateDatabase(GetString(Resource.String.DB_name), FileCreationMode.Private, null))
			{
				try
				{
					// SQLite's user_version is 0 for a freshly created file, which is how a new
					// database is told apart from one written by an earlier run.
					if (db.Version == 0)
					{
						db.ExecSQL("PRAGMA foreign_keys = ON;");

						//Устройство
						db.ExecSQL("CREATE TABLE IF NOT EXISTS Device " +
									  "(ID INTEGER PRIMARY KEY AUTOINCREMENT, " +
									  "Name NVARCHAR(255) NOT NULL, " +
									  "Type INTEGER NOT NULL, " +
									  "PhoneNumber1 NVARCHAR(15) NOT NULL DEFAULT ''," +
								      "PhoneNumber2 NVARCHAR(15) DEFAULT ''," +
									  "State INTEGER DEFAULT 0," +
									  "TimeState TEXT DEFAULT ''," +
									  "PlayOnlyAlarmSound INTEGER DEFAULT 0);");

						db.ExecSQL("CREATE TABLE IF NOT EXISTS DeviceType " +
									  "(ID INTEGER PRIMARY KEY, " +
									  "Name NVARCHAR(255) NOT NULL, " +
									  "Description NVARCHAR(255) NOT NULL);");
						// Seeds one row per enum member, using the member's integer value as ID so
						// table IDs match the enum. Description comes from
						// MainActivity.GetDescription for that member.
						foreach (Device.DeviceType value in System.Enum.GetValues(typeof(Device.DeviceType)))
						{
							ContentValues initialValues = new ContentValues();
							initialValues.Put("ID", (int)value);
							initialValues.Put("Name", value.ToString());
							initialValues.Put("Description", MainActivity.GetDescription(value.GetType(), value.ToString()));
							
							db.Insert("DeviceType", null, initialValues);
						}

						//Зона
						db.ExecSQL("CREATE TABLE IF NOT EXISTS Zone " +
									  "(ID INTEGER PRIMARY KEY AUTOINCREMENT, " +
									  "IDDevice INTEGER NOT NULL, " +
									  "Number INTEGER NOT NULL, " +
									  "Type INTEGER NOT NULL," +
									  "State INTEGER, " +
									  "TimeState TEXT, " +
									  "Name NVARCHAR(255), " +
									  "FOREIGN KEY(IDDevice) REFERENCES Device(ID) ON DELETE CASCADE);");

						//Реле
						db.ExecSQL("CREATE TABLE IF NOT EXISTS Relay " +
									  "(ID INTEGER PRIMARY KEY AUTOINCREMENT, " +
									  "IDDevice INTEGER NOT NULL, " +
									  "Number INTEGER NOT NULL, " +
									  "State INTEGER NOT NULL, " +
									  "TimeState TEXT, " +
									  "FOREIGN KEY(IDDevice) REFERENCES Device(ID) ON DELETE CASCADE);");

						//Оригниальное смс сообщение
						db.ExecSQL("CREATE TABLE IF NOT EXISTS OriginalMessage " +
									  "(ID INTEGER PRIMARY KEY AUTOINCREMENT, " +
									  "Text NVARCHAR(255) NOT NULL, " +
									  "Address NVARCHAR(15) NOT NULL, " +
									  "TimeStamp INTEGER NOT NULL, " +
									  "TimeState TEXT, " +
									  "OriginalID INTEGER NOT NULL);");

						//Тип события
						db.ExecSQL("CREATE TABLE IF NOT EXISTS EventType " +
									  "(ID INTEGER PRIMARY KEY, " +
									  "Name NVARCHAR(255) NOT NULL, " +
									  "Description NVARCHAR(255) NOT NULL);");
						// These rows must exist because Event.Type is a foreign key into
						// EventType.
						foreach (Event.EventType value in System.Enum.GetValues(typeof(Event.EventType)))
						{
							ContentValues initialValues = new ContentValues();
							initialValues.Put("ID", (int)value);
							initialValues.Put("Name", value.ToString());
							initialValues.Put("Description", MainActivity.GetDescription(value.GetType(), value.ToString()));

							db.Insert("EventType", null, initialValues);
						}

						//Событие
						db.ExecSQL("CREATE TABLE IF NOT EXISTS Event " +
									  "(ID INTEGER PRIMARY KEY AUTOINCREMENT, " +
									  "IDDevice INTEGER NOT NULL, " +
									  "IDRelay INTEGER DEFAULT 0, " +
									  "IDZone INTEGER DEFAULT 0, " +
									  "EventTime TEXT, " +
									  "Type INTEGER NOT NULL, " +
									  "Component NVARCHAR(255), " +
									  "TimeStamp INTEGER, " +
									  "IDMessage INTEGER, " +
									  "FOREIGN KEY(IDDevice) REFERENCES Device(ID) ON DELETE CASCADE, " +
									  "FOREIGN KEY(Type) REFERENCES EventType(ID) ON DELETE CASCADE, " +
									  "FOREIGN KEY(IDMessage) REFERENCES OriginalMessage(ID) ON DELETE CASCADE);");

						// Set before the migration calls, so the method still returns true if one
						// of them throws. The tables above already carry every column those calls
						// look for, so on a new database they add nothing.
						create = true;
					}

					//Если версия 4 (Добавлен тип оповещения при звонке)
					CheckAndCreateOnlyAlarmField(db);

					//Если версия 5 (Оригинал сообщения, проблемы с таймштампом)
					CheckAndCreateIDField(db);

					//Если версия 6 (Добавление обрыва/короткого замыкания, Включение/выключение 12 вольт)
					CheckAndCreateEvent(db);

					//Если версия 9 (Добавление поля для второго номера)
					CheckAndCreatePhoneNumbers(db);

					//Если версия 11 параметр время зоны переведен из INTEGER в TEXT
					SetDefaultValueForTimeStateField(db);

					// Reached only if every step above succeeded. An exception from a migration
					// jumps to the catch and leaves the old version, so the next resume runs the
					// whole check again. For example, with versionCode 12, later runs read Version
					// 12, skip table creation, and still run each probe.
					db.Version = Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0).VersionCode;
				}
				catch (System.Exception exception)
				{
					// Failures are only written to the console, and the activity carries on with
					// whatever schema exists.
					System.Console.WriteLine(exception.Message);
				}
				finally
				{
					if (db.IsOpen)
						db.Close();
				}
			}
			return create;
		}

		private void CheckAndCreateEvent(SQLiteDatabase db)
		{
			try
			{
				// The RegistrationSIM row stands for its whole batch. If it is missing, it and the
				// two 12-volt types are inserted together, and if it exists, none of the three are
				// added.
				ICursor cursor = db.Query("EventType", null, "ID=?", new string[] { ((int)Event.EventType.RegistrationSIM).ToString() }, null, null, null, null);
				if (cursor.Count == 0)
				{
					ContentValues initialValues = new ContentValues();
					initialValues.Put("ID", (int)Event.EventType.RegistrationSIM);
					initialValues.Put("Name", Event.EventType.RegistrationSIM.ToString());
					initialValues.Put("Description", MainActivity.GetDescription(Event.EventType.RegistrationSIM.GetType(), Event.EventType.RegistrationSIM.ToString()));
					db.Insert("EventType", null, initialValues);

					initialValues = new ContentValues();
					initialValues.Put("ID", (int)Event.EventType.Failure12V);
					initialValues.Put("Name", Event.EventType.Failure12V.ToString());
					initialValues.Put("Description", MainActivity.GetDescription(Event.EventType.Failure12V.GetType(), Event.EventType.Failure12V.ToString()));
					db.Insert("EventType", null, initialValues);

					initialValues = new ContentValues();
					initialValues.Put("ID", (int)Event.EventType.Norm12V);
					initialValues.Put("Name", Event.EventType.Norm12V.ToString());
					initialValues.Put("Description", MainActivity.GetDescription(Event.EventType.Norm12V.GetType(), Event.EventType.Norm12V.ToString()));
					db.Insert("EventType", null, initialValues);
				}
				cursor.Close();

				// Same pattern for the second batch, keyed on UnRegistrationSIM and adding the
				// alert-line types. On a database just seeded from the whole enum both marker rows
				// exist, so nothing is inserted.
				cursor = db.Query("EventType", null, "ID=?", new string[] { ((int)Event.EventType.UnRegistrationSIM).ToString() }, null, null, null, null);
				if (cursor.Count == 0)
				{
					ContentValues initialValues = new ContentValues();
					initialValues.Put("ID", (int)Event.EventType.UnRegistrationSIM);
					initialValues.Put("Name", Event.EventType.UnRegistrationSIM.ToString());
					initialValues.Put("Description", MainActivity.GetDescription(Event.EventType.UnRegistrationSIM.GetType(), Event.EventType.UnRegistrationSIM.ToString()));
					db.Insert("EventType", null, initialValues);

					initialValues = new ContentValues();
					initialValues.Put("ID", (int)Event.EventType.FailureAlertLine);
					initialValues.Put("Name", Event.EventType.FailureAlertLine.ToString());
					initialValues.Put("Description", MainActivity.GetDescription(Event.EventType.FailureAlertLine.GetType(), Event.EventType.FailureAlertLine.ToString()));
					db.Insert("EventType", null, initialValues);

					initialValues = new ContentValues();
					initialValues.Put("ID", (int)Event.EventType.NormAlertLine);
					initialValues.Put("Name", Event.EventType.NormAlertLine.ToString());
					initialValues.Put("Description", MainActivity.GetDescription(Event.EventType.NormAlertLine.GetType(), Event.EventType.NormAlertLine.ToString()));
					db.Insert("EventType", null, initialValues);
				}
				cursor.Close();
			}
			//GSM не поддерживает данный тип
			catch (System.Exception) { }
		}

		private void CheckAndCreateIDField(SQLiteDatabase db)
		{
			try
			{
				// Naming a column that does not exist makes the query fail when it is compiled.
				// Reaching Close therefore means the column is already there.
				ICursor cursor = db.Query("OriginalMessage", new string[]{ "OriginalID" }, null, null, null, null, null);
				cursor.Close();
			}
			catch
			{
				// SQLite requires a non-null default when ADD COLUMN declares NOT NULL, so
				// existing rows get 0. An exception here is not caught locally and aborts the
				// remaining steps of CreateDBIfNotExists, including the version write.
				db.ExecSQL("ALTER TABLE OriginalMessage ADD COLUMN OriginalID INTEGER NOT NULL DEFAULT 0;");
			}
		}

		private static void SetDefaultValueForTimeStateField(SQLiteDatabase db)
		{
			try
			{
				// Any error from this statement is discarded, so it never blocks the version write
				// that follows.
				db.ExecSQL("ALTER TABLE Device ALTER COLUMN TimeState TEXT DEFAULT '';");
			}
			catch
			{}
		}

		private static void CheckAndCreatePhoneNumbers(SQLiteDatabase db)
		{
			try
			{
				// Probes both columns in one query; if either is missing, the catch adds both.
				ICursor cursor = db.Query("Device", new string[] { "PhoneNumber1", "PhoneNumber2" }, null, null, null, null, null);
				cursor.Close();
			}
			catch
			{
				db.ExecSQL("ALTER TABLE Device ADD COLUMN PhoneNumber1 NVARCHAR(15) NOT NULL DEFAULT '';");
				db.ExecSQL("ALTER TABLE Device ADD COLUMN PhoneNumber2 NVARCHAR(15) DEFAULT '';");
				// Copies the single number held in the older PhoneNumber column into PhoneNumber1
				// for existing rows.
				db.ExecSQL("UPDATE Device SET PhoneNumber1=PhoneNumber;");
			}
		}

		private static void CheckAndCreateOnlyAlarmField(SQLiteDatabase db)
		{
			try
			{
				ICursor cursor = db.Query("Device", new string[]{ "PlayOnlyAlarmSound" }, null, null, null, null, null);
				cursor.Close();
			}
			catch
			{
				// Existing devices get 0 for the new flag.
				db.ExecSQL("ALTER TABLE Device ADD COLUMN PlayOnlyAlarmSound INTEGER DEFAULT 0;");
			}
		}
	}
}
