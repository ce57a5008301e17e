using System;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Database.Sqlite;
using Android.OS;

namespace GSMPanel
{
	/// <summary>
	/// Reads the panels' SMS from the inbox into events: on each start, and on each SMS_RECEIVED
	/// broadcast while it runs.
	/// </summary>
	[Service]
	public class GSMPanelService : Service
	{
		private SmsReceiver receiver;

		/// <summary>
		/// Reads the inbox again when an SMS arrives.
		/// </summary>
		public class SmsReceiver : BroadcastReceiver
		{
			GSMPanelService service;

			public SmsReceiver(GSMPanelService service)
			{
				this.service = service;
			}

			public override void OnReceive(Context context, Intent intent)
			{
				service.ReadInbox();
			}
		}

		public override void OnCreate()
		{
			base.OnCreate();
			receiver = new SmsReceiver(this);
			RegisterReceiver(receiver, new IntentFilter("android.provider.Telephony.SMS_RECEIVED"));
		}

		/// <summary>
		/// Reads what came while the app was closed, then leaves the splash, when it is on top.
		/// </summary>
		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			ReadInbox();
			SplashScreen splash = GSMPanelApplication.GetCurrentActivity() as SplashScreen;
			if (splash != null)
				splash.CloseSplash();
			return StartCommandResult.Sticky;
		}

		public override IBinder OnBind(Intent intent)
		{
			return new GSMPanelServiceBinder(this);
		}

		public override void OnDestroy()
		{
			UnregisterReceiver(receiver);
			base.OnDestroy();
		}

		/// <summary>
		/// Stores each SMS from a panel's number that is not yet an OriginalMessage, oldest first,
		/// parses it into events, saves and notifies them, then refreshes the screen on top.
		/// </summary>
		private void ReadInbox()
		{
			bool read = false;
			using (SQLiteDatabase db = OpenOrCreateDatabase(GetString(Resource.String.DB_name), FileCreationMode.Private, null))
			using (ICursor devices = db.Query("Device", new string[] { "PhoneNumber1", "PhoneNumber2" }, null, null, null, null, null))
			{
				while (devices.MoveToNext())
				{
					foreach (string address in new string[] { devices.GetString(0), devices.GetString(1) })
					{
						if (string.IsNullOrEmpty(address))
							continue;
						using (ICursor sms = ContentResolver.Query(Android.Net.Uri.Parse("content://sms/inbox"), new string[] { "_id", "body", "date" }, "address=?", new string[] { address }, "date"))
						{
							while (sms.MoveToNext())
							{
								using (ICursor stored = db.Query("OriginalMessage", new string[] { "ID" }, "OriginalID=?", new string[] { sms.GetLong(0).ToString() }, null, null, null))
								{
									if (stored.Count > 0)
										continue;
								}
								DateTime time = DateTimeOffset.FromUnixTimeMilliseconds(sms.GetLong(2)).LocalDateTime;
								ContentValues cv = new ContentValues();
								cv.Put("Text", sms.GetString(1));
								cv.Put("Address", address);
								cv.Put("TimeStamp", sms.GetLong(2));
								cv.Put("TimeState", time.ToString("dd.MM.yyyy HH:mm:ss"));
								cv.Put("OriginalID", sms.GetLong(0));
								long idMessage = db.Insert("OriginalMessage", null, cv);
								foreach (Event evt in Event.Parse(sms.GetString(1), address, idMessage, time, sms.GetLong(2), this))
								{
									Notify(evt, evt.Save(this));
								}
								read = true;
							}
						}
					}
				}
			}
			if (read)
			{
				Activity current = GSMPanelApplication.GetCurrentActivity();
				if (current is MainActivity)
					((MainActivity)current).UpdateContent();
				if (current is EventActivity)
					((EventActivity)current).UpdateContent();
			}
		}

		/// <summary>
		/// Alarms and fires go to the alarm channel; other events to the others channel, unless the
		/// panel plays only the alarm sound.
		/// </summary>
		private void Notify(Event evt, long id)
		{
			bool alarm = evt.IsAlarm || evt.IsFire;
			if (!alarm && evt.PlayOnlyAlarmSound)
				return;
			Notification notification = new Notification.Builder(this, GetString(alarm ? Resource.String.is_alarm_notification_channel_id : Resource.String.is_others_notification_channel_id))
				.SetContentTitle(evt.DeviceName)
				.SetContentText((MainActivity.GetDescription(typeof(Event.EventType), evt.TypeEvent.ToString()) + " " + evt.Component).Trim())
				.SetSmallIcon(Resource.Mipmap.logo)
				.Build();
			((NotificationManager)GetSystemService(NotificationService)).Notify((int)id, notification);
		}
	}

	/// <summary>
	/// Hands the running service to those that bind it.
	/// </summary>
	public class GSMPanelServiceBinder : Binder
	{
		public GSMPanelServiceBinder(GSMPanelService service)
		{
			Service = service;
		}

		public GSMPanelService Service { get; private set; }
	}
}
