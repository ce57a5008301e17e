// Stand-in for the Android framework: Android.App. Activities and services run on the main looper of
// Android.Runtime.Host; dialogs and notifications are kept for the launcher to show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
		public string Icon { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
	}

	public class Application : Context
	{
		public static Context Context { get; internal set; }
	}

	public abstract class Service : Context
	{
		public virtual void OnCreate()
		{
		}

		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

		public abstract IBinder OnBind(Intent intent);

		public virtual void OnDestroy()
		{
		}
	}

	public class Activity : ContextThemeWrapper
	{
		ActionBar actionBar;

		public Activity() : base(null, 0)
		{
		}

		public Intent Intent { get; internal set; }
		public Application Application => (Application)Application.Context;
		public View ContentView { get; private set; }
		public readonly List<AlertDialog> Dialogs = new List<AlertDialog>();
		/// <summary>The popup or options menu on screen, if any.</summary>
		public Menu ShownMenu { get; set; }
		Menu optionsMenu;
		public ActionBar ActionBar => actionBar ??= new ActionBar { Title = GetType().GetCustomAttribute<ActivityAttribute>()?.Label };
		public LayoutInflater LayoutInflater => new LayoutInflater(this);
		public MenuInflater MenuInflater => new MenuInflater(this);

		/// <summary>
		/// This stub always passes null saved state, where Android passes the Bundle it saved when
		/// it recreates an activity it had destroyed.
		/// </summary>
		internal void PerformCreate() => OnCreate(null);
		internal void PerformResume() => OnResume();
		internal void PerformPause() => OnPause();
		internal void PerformDestroy() => OnDestroy();

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		/// <summary>Shows the options menu, as the phone's menu key does.</summary>
		public void OpenOptionsMenu()
		{
			// This stub calls no OnCreateOptionsMenu before OnPrepareOptionsMenu, unlike Android,
			// which calls it once when the options menu is first built.
			optionsMenu ??= new Menu(item => OnOptionsItemSelected(item));
			if (OnPrepareOptionsMenu(optionsMenu) && optionsMenu.HasVisibleItems)
				ShownMenu = optionsMenu;
		}

		/// <summary>
		/// This stub grants every permission asked for at once and sends no result back, unlike
		/// Android, which asks the user and answers through OnRequestPermissionsResult.
		/// </summary>
		public void RequestPermissions(string[] permissions, int requestCode) => Host.Granted.UnionWith(permissions);

		public void SetContentView(int layoutResID) => ContentView = LayoutInflater.Inflate(layoutResID, null, false);

		public View FindViewById(int id) => ContentView?.FindViewById(id);

		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

		public void Finish() => Host.Post(() => Host.Finish(this));
	}

	public class ActionBar : Java.Lang.Object
	{
		public string Title { get; set; }
		public bool DisplayHomeAsUp { get; private set; }

		/// <summary>
		/// This stub drops these display settings, and nothing can read them back, where on Android
		/// they change how the action bar looks.
		/// </summary>
		public void SetBackgroundDrawable(Drawable d)
		{
		}

		public void SetLogo(int resId)
		{
		}

		public void SetDisplayUseLogoEnabled(bool useLogo)
		{
		}

		public void SetDisplayShowHomeEnabled(bool showHome)
		{
		}

		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUp = showHomeAsUp;
	}

	public class AlertDialog : Java.Lang.Object
	{
		readonly Activity owner;
		readonly int layout;
		readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();

		AlertDialog(Context context, int layout)
		{
			owner = (Activity)context;
			this.layout = layout;
		}

		public string Title { get; private set; }
		public string Message { get; private set; }
		public bool Cancelable { get; private set; } = true;
		public View ContentView { get; private set; }
		public IEnumerable<Button> Buttons => buttons.OrderBy(b => b.Key).Reverse().Select(b => b.Value);

		/// <summary>Builds the dialog's views on its first showing, as Android does.</summary>
		public void Show()
		{
			if (layout != 0 && ContentView == null)
				ContentView = owner.LayoutInflater.Inflate(layout, null, false);
			foreach (Button button in buttons.Values)
				button.DefaultClick = Dismiss;
			if (!owner.Dialogs.Contains(this))
				owner.Dialogs.Add(this);
		}

		public void Dismiss() => owner.Dialogs.Remove(this);

		public View FindViewById(int id) => ContentView?.FindViewById(id);

		public Button GetButton(int whichButton) => buttons.GetValueOrDefault(whichButton);

		public class Builder : Java.Lang.Object
		{
			readonly Context context;
			int layout;
			string title, message;
			bool cancelable = true;
			readonly Dictionary<int, string> buttons = new Dictionary<int, string>();

			public Builder(Context context)
			{
				this.context = context;
			}

			public Builder SetView(int layoutResId)
			{
				layout = layoutResId;
				return this;
			}

			public Builder SetTitle(string title)
			{
				this.title = title;
				return this;
			}

			public Builder SetMessage(string message)
			{
				this.message = message;
				return this;
			}

			public Builder SetCancelable(bool cancelable)
			{
				this.cancelable = cancelable;
				return this;
			}

			/// <summary>
			/// This stub ignores this listener, like the negative one, so a click only dismisses
			/// the dialog, where Android calls the listener on a click.
			/// </summary>
			public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener)
			{
				buttons[(int)DialogButtonType.Positive] = text;
				return this;
			}

			public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener)
			{
				buttons[(int)DialogButtonType.Negative] = text;
				return this;
			}

			public AlertDialog Create()
			{
				var dialog = new AlertDialog(context, layout) { Title = title, Message = message, Cancelable = cancelable };
				foreach (var button in buttons)
					dialog.buttons[button.Key] = new Button(context) { Text = button.Value };
				return dialog;
			}
		}
	}

	public enum NotificationImportance { Default = 3, Max = 5 }

	public class NotificationChannelGroup : Java.Lang.Object
	{
		public NotificationChannelGroup(string id, string name)
		{
		}
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			Id = id;
			Importance = importance;
		}

		public string Id { get; }
		public NotificationImportance Importance { get; }
		public string Group { get; set; }
		public Android.Net.Uri Sound { get; private set; }

		public void SetSound(Android.Net.Uri sound, AudioAttributes audioAttributes) => Sound = sound;
	}

	public class Notification : Java.Lang.Object
	{
		public string ChannelId { get; private set; }
		public string Title { get; private set; }
		public string Text { get; private set; }

		public class Builder : Java.Lang.Object
		{
			readonly Notification notification = new Notification();

			public Builder(Context context, string channelId)
			{
				notification.ChannelId = channelId;
			}

			public Builder SetContentTitle(string title)
			{
				notification.Title = title;
				return this;
			}

			public Builder SetContentText(string text)
			{
				notification.Text = text;
				return this;
			}

			/// <summary>
			/// This stub drops the icon, where Android needs a small icon and rejects, when
			/// posting, a notification built without one.
			/// </summary>
			public Builder SetSmallIcon(int icon) => this;

			public Notification Build() => notification;
		}
	}

	/// <summary>Keeps the channels, the notifications on show and every one posted.</summary>
	public class NotificationManager : Java.Lang.Object
	{
		public readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();
		public readonly Dictionary<int, Notification> Active = new Dictionary<int, Notification>();
		public readonly List<Notification> Posted = new List<Notification>();

		public void CreateNotificationChannelGroup(NotificationChannelGroup group)
		{
		}

		public void CreateNotificationChannel(NotificationChannel channel) => Channels.TryAdd(channel.Id, channel);

		/// <summary>Drops, as Android 8 does, a notification for a channel that was never made.</summary>
		public void Notify(int id, Notification notification)
		{
			if (!Channels.ContainsKey(notification.ChannelId))
				return;
			Active[id] = notification;
			Posted.Add(notification);
		}

		public void CancelAll() => Active.Clear();
	}
}
