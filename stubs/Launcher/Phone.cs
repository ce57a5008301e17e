// The launcher's phone: it starts the app's MainLauncher activity, as a phone does, takes the user's
// taps and typing and the SMS and contacts that come from outside, and prints the screen. It holds no
// logic of the app's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Telephony;
using Android.Views;
using Android.Widget;

namespace Launcher
{
	public class Phone
	{
		int toasts, sent, posted;

		public Phone(string dataDir)
		{
			Host.Boot(Assembly.Load("GSMPanel"), dataDir);
			Application.Context.StartActivity(Host.App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
			Host.Loop();
		}

		static string Name(int id) => Application.Context.Resources.GetResourceEntryName(id);

		static int Id(string name) => Application.Context.Resources.GetIdentifier(name, "id", null);

		/// <summary>Runs one command and answers the screen after it.</summary>
		public string Run(string line)
		{
			string[] words = line.Trim().Split(' ', 2);
			string rest = words.Length > 1 ? words[1] : "";
			Activity top = Host.Top;
			switch (words[0])
			{
				case "tap":
					Tap(top, rest);
					break;
				case "type":
					string[] field = rest.Split(' ', 2);
					View form = top.Dialogs.LastOrDefault()?.ContentView ?? top.ContentView;
					((EditText)form.FindViewById(Id(field[0]))).Text = field.Length > 1 ? field[1] : "";
					break;
				case "menu":
					top.OpenOptionsMenu();
					break;
				// Back closes a shown menu or a cancelable dialog as Android does, but with
				// home-as-up shown it goes through OnOptionsItemSelected with the Home id; Android
				// instead calls the activity's OnBackPressed, which by default finishes it.
				case "back":
					if (top.ShownMenu != null)
						top.ShownMenu = null;
					else if (top.Dialogs.Count > 0)
					{
						if (top.Dialogs.Last().Cancelable)
							top.Dialogs.Last().Dismiss();
					}
					else if (top.ActionBar.DisplayHomeAsUp)
						top.OnOptionsItemSelected(new Menu(null).Add(0, Android.Resource.Id.Home, 0, ""));
					else
						top.Finish();
					break;
				// The message is written to the SMS inbox, then announced by an SMS_RECEIVED
				// broadcast with no extras, whereas on Android that broadcast carries the message
				// itself as PDU extras.
				case "sms":
					string[] sms = rest.Split(' ', 2);
					Deliver("content://sms/inbox", ("address", sms[0]), ("body", sms[1]), ("date", DateTimeOffset.Now.ToUnixTimeMilliseconds()));
					Application.Context.SendBroadcast(new Intent("android.provider.Telephony.SMS_RECEIVED"));
					break;
				case "contact":
					int space = rest.LastIndexOf(' ');
					Deliver("content://com.android.contacts/data/phones", ("display_name", rest.Substring(0, space)), ("data1", rest.Substring(space + 1)), ("data4", rest.Substring(space + 1)));
					break;
				case "show":
					break;
				default:
					throw new ArgumentException("unknown command " + words[0]);
			}
			Host.Loop();
			return Screen();
		}

		static void Deliver(string uri, params (string key, object value)[] values)
		{
			var row = new ContentValues();
			foreach (var value in values)
				row.Put(value.key, value.value);
			Application.Context.ContentResolver.Insert(Android.Net.Uri.Parse(uri), row);
		}

		/// <summary>Taps the N-th menu item, dialog button or view whose text, id name or image name is the target.</summary>
		static void Tap(Activity top, string target)
		{
			string[] parts = target.Split('#');
			int n = parts.Length > 1 ? int.Parse(parts[1]) : 1;
			var found = new List<Action>();
			if (top.ShownMenu != null)
			{
				foreach (MenuItem item in top.ShownMenu.Items.Where(i => i.Title == parts[0]))
					found.Add(() => top.ShownMenu.PerformIdentifierAction(item.ItemId, 0));
			}
			else
			{
				AlertDialog dialog = top.Dialogs.LastOrDefault();
				IEnumerable<View> views = dialog != null ? Views(dialog.ContentView).Concat(dialog.Buttons) : Views(top.ContentView);
				foreach (View view in views.Where(v => Names(v).Contains(parts[0])))
				{
					View clicked = view;
					while (clicked != null && !clicked.Clickable)
						clicked = clicked.Parent;
					if (clicked != null)
						found.Add(() => clicked.PerformClick());
				}
			}
			if (found.Count < n)
				throw new ArgumentException("nothing to tap named " + target);
			found[n - 1]();
		}

		static IEnumerable<View> Views(View view)
		{
			if (view == null || view.Visibility == ViewStates.Gone)
				return Enumerable.Empty<View>();
			return new[] { view }.Concat((view as ViewGroup)?.Children.SelectMany(Views) ?? Enumerable.Empty<View>());
		}

		static IEnumerable<string> Names(View view)
		{
			if (view.Id != 0)
				yield return Name(view.Id);
			if (view is TextView text && text.Text != "")
				yield return text.Text;
			if (view is ImageView image && image.ImageResource != 0)
				yield return Name(image.ImageResource);
		}

		/// <summary>The screen: the activity's title and views, its dialog or menu, and what happened since the last screen.</summary>
		public string Screen()
		{
			var screen = new StringBuilder();
			Activity top = Host.Top;
			if (top == null)
				screen.AppendLine("(no app on screen)");
			else
			{
				screen.AppendLine("== " + top.GetType().Name + ": " + top.ActionBar.Title);
				Print(top.ContentView, 1, screen);
				foreach (AlertDialog dialog in top.Dialogs)
				{
					screen.AppendLine("-- dialog: " + dialog.Title);
					if (dialog.Message != null)
						screen.AppendLine("  " + dialog.Message);
					Print(dialog.ContentView, 1, screen);
					screen.AppendLine("  " + string.Join(" ", dialog.Buttons.Select(b => "[" + b.Text + "]")));
				}
				if (top.ShownMenu != null)
					screen.AppendLine("-- menu: " + string.Join(" | ", top.ShownMenu.Items.Select(i => i.Title)));
			}
			foreach (string toast in Host.Toasts.Skip(toasts))
				screen.AppendLine("toast: " + toast);
			foreach (var sms in SmsManager.Default.Sent.Skip(sent))
				screen.AppendLine("sms to " + sms.address + ": " + sms.text);
			foreach (Notification notification in Host.Notifications.Posted.Skip(posted))
				screen.AppendLine("notification (" + notification.ChannelId + "): " + notification.Title + ": " + notification.Text);
			toasts = Host.Toasts.Count;
			sent = SmsManager.Default.Sent.Count;
			posted = Host.Notifications.Posted.Count;
			return screen.ToString();
		}

		static void Print(View view, int depth, StringBuilder screen)
		{
			if (view == null || view.Visibility == ViewStates.Gone)
				return;
			var line = new List<string> { view.GetType().Name };
			if (view.Id != 0)
				line.Add(Name(view.Id));
			if (view is TextView text && (text.Text != "" || view is EditText))
				line.Add("\"" + text.Text.Replace("\r", "").Replace("\n", "\\n") + "\"");
			if (view is TextView colored && colored.TextColor != null)
				line.Add("color " + colored.TextColor);
			if (view is EditText edit && edit.Error != null)
				line.Add("error: " + edit.Error);
			if (view is CompoundButton check)
				line.Add(check.Checked ? "[x]" : "[ ]");
			if (view is Switch thumb && thumb.ThumbDrawable.ColorFilter != null)
				line.Add("thumb " + thumb.ThumbDrawable.ColorFilter);
			if (view.KeepScreenOn)
				line.Add("keeps the screen on");
			if (view is ImageView image && image.ImageResource != 0)
				line.Add(Name(image.ImageResource));
			if (view.Background != null)
				line.Add("on " + (view.Background is int drawable ? Name(drawable) : view.Background));
			screen.Append(' ', depth * 2).AppendJoin(" ", line).AppendLine();
			foreach (View child in (view as ViewGroup)?.Children ?? new List<View>())
				Print(child, depth + 1, screen);
		}
	}
}
