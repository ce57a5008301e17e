// Stand-in for the Android framework: the process that hosts the app. It holds the main looper, the
// activity stack, the running services and registered receivers, and the phone's data folder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Telephony;

namespace Android.Runtime
{
	public static class Host
	{
		static readonly Queue<Action> looper = new Queue<Action>();
		public static readonly List<Activity> Stack = new List<Activity>();
		static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
		static readonly Dictionary<Service, IBinder> binders = new Dictionary<Service, IBinder>();
		static readonly List<(BroadcastReceiver receiver, IntentFilter filter, Context context)> receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();
		public static readonly List<string> Toasts = new List<string>();
		internal static readonly HashSet<string> Granted = new HashSet<string>();
		public static string DataDir { get; private set; }
		public static Assembly App { get; private set; }
		public static NotificationManager Notifications { get; private set; }
		public static Activity Top => Stack.LastOrDefault();

		/// <summary>Starts the app's process afresh on the data folder, with nothing running.</summary>
		public static void Boot(Assembly app, string dataDir)
		{
			App = app;
			DataDir = System.IO.Path.GetFullPath(dataDir);
			System.IO.Directory.CreateDirectory(DataDir);
			looper.Clear(); Stack.Clear(); services.Clear(); binders.Clear(); receivers.Clear(); Toasts.Clear(); Granted.Clear();
			Notifications = new NotificationManager();
			SmsManager.Default = new SmsManager();
			Application.Context = new Application();
		}

		internal static void Post(Action action) => looper.Enqueue(action);

		/// <summary>Runs what the callbacks queued, until the queue is empty.</summary>
		public static void Loop()
		{
			while (looper.Count > 0)
				looper.Dequeue()();
		}

		internal static void Launch(Intent intent)
		{
			Activity previous = Top;
			previous?.PerformPause();
			Activity activity = (Activity)Activator.CreateInstance(intent.Component);
			activity.Intent = intent;
			Stack.Add(activity);
			activity.PerformCreate();
			activity.PerformResume();
			if (previous != null && previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
			{
				Stack.Remove(previous);
				previous.PerformDestroy();
			}
		}

		internal static void Finish(Activity activity)
		{
			if (!Stack.Contains(activity))
				return;
			bool top = activity == Top;
			if (top)
				activity.PerformPause();
			Stack.Remove(activity);
			if (top)
				Top?.PerformResume();
			activity.PerformDestroy();
		}

		static Service Running(Type type)
		{
			if (!services.TryGetValue(type, out Service service))
			{
				service = services[type] = (Service)Activator.CreateInstance(type);
				service.OnCreate();
			}
			return service;
		}

		/// <summary>
		/// Creates the service and runs OnStartCommand at once, inside the caller's call and with
		/// flags 0, while Android posts the start to the main thread to run after the caller
		/// returns.
		/// </summary>
		internal static void StartService(Intent intent, int startId) => Running(intent.Component).OnStartCommand(intent, 0, startId);

		/// <summary>
		/// Stops and destroys the service even while connections are bound to it, whereas Android
		/// keeps a bound service alive until its clients unbind.
		/// </summary>
		internal static bool StopService(Intent intent)
		{
			if (!services.Remove(intent.Component, out Service service))
				return false;
			binders.Remove(service);
			service.OnDestroy();
			return true;
		}

		internal static void BindService(Intent intent, IServiceConnection connection)
		{
			Service service = Running(intent.Component);
			if (!binders.TryGetValue(service, out IBinder binder))
				binder = binders[service] = service.OnBind(intent);
			connection.OnServiceConnected(new ComponentName(Application.Context, intent.Component), binder);
		}

		internal static void Register(BroadcastReceiver receiver, IntentFilter filter, Context context) => receivers.Add((receiver, filter, context));

		internal static void Unregister(BroadcastReceiver receiver) => receivers.RemoveAll(r => r.receiver == receiver);

		/// <summary>
		/// Receivers are matched on the filter's action alone, where Android also checks categories
		/// and data.
		/// </summary>
		internal static void Broadcast(Intent intent)
		{
			foreach (var r in receivers.Where(r => r.filter.Action == intent.Action).ToList())
				r.receiver.OnReceive(r.context, intent);
		}
	}
}
