// Stand-in for the Android framework: Android.Content, with its PM and Res parts. Every context of the
// app shares the one process that Android.Runtime.Host holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.Database.Sqlite;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views.InputMethods;

namespace Android.Content
{
	public enum FileCreationMode { Private = 0 }

	public enum Bind { AutoCreate = 1 }

	public enum DialogButtonType { Positive = -1, Negative = -2 }

	public interface IDialogInterfaceOnClickListener
	{
	}

	public interface IServiceConnection
	{
		void OnServiceConnected(ComponentName name, IBinder service);
		void OnServiceDisconnected(ComponentName name);
	}

	public abstract class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification";
		public const string InputMethodService = "input_method";
		static int startId;

		public Context ApplicationContext => Application.Context;
		public Resources Resources { get; } = new Resources();
		public AssetManager Assets { get; } = new AssetManager();
		public PackageManager PackageManager { get; } = new PackageManager();
		public string PackageName => PackageManager.Manifest.Attribute("package").Value;
		public ContentResolver ContentResolver { get; } = new ContentResolver();

		public string GetString(int resId) => Resources.GetString(resId);

		public int GetColor(int id) => Resources.GetColor(id);

		/// <summary>
		/// This stub gives a new blank Drawable for any id, where Android throws
		/// Resources.NotFoundException for an id it does not know.
		/// </summary>
		public Drawable GetDrawable(int id) => new Drawable();

		public Permission CheckSelfPermission(string permission) => Host.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;

		public Java.Lang.Object GetSystemService(string name)
		{
			if (name == NotificationService)
				return Host.Notifications;
			// This stub gives null for any other service name, where Android returns the other
			// services it knows, such as the telephony one.
			return name == InputMethodService ? new InputMethodManager() : null;
		}

		/// <summary>The database file of that name in the data folder's databases/, made when missing.</summary>
		public SQLiteDatabase OpenOrCreateDatabase(string name, FileCreationMode mode, SQLiteDatabase.ICursorFactory factory)
		{
			string folder = System.IO.Path.Combine(Host.DataDir, "databases");
			Directory.CreateDirectory(folder);
			return new SQLiteDatabase(System.IO.Path.Combine(folder, name));
		}

		public void StartActivity(Type type) => StartActivity(new Intent(this, type));

		public void StartActivity(Intent intent) => Host.Post(() => Host.Launch(intent));

		public ComponentName StartService(Intent service)
		{
			int id = ++startId;
			Host.Post(() => Host.StartService(service, id));
			return new ComponentName(this, service.Component);
		}

		public bool StopService(Intent service) => Host.StopService(service);

		public bool BindService(Intent service, IServiceConnection conn, Bind flags)
		{
			Host.Post(() => Host.BindService(service, conn));
			return true;
		}

		public void SendBroadcast(Intent intent) => Host.Post(() => Host.Broadcast(intent));

		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			Host.Register(receiver, filter, this);
			return null;
		}

		public void UnregisterReceiver(BroadcastReceiver receiver) => Host.Unregister(receiver);
	}

	public class ComponentName : Java.Lang.Object
	{
		/// <summary>
		/// This stub drops both arguments, where Android's ComponentName keeps the package and
		/// class names.
		/// </summary>
		public ComponentName(Context pkg, Type cls)
		{
		}
	}

	public class Intent : Java.Lang.Object
	{
		readonly Dictionary<string, object> extras = new Dictionary<string, object>();

		public Intent(Context packageContext, Type type)
		{
			Component = type;
		}

		public Intent(string action)
		{
			Action = action;
		}

		public string Action { get; }
		internal Type Component { get; }

		public Intent PutExtra(string name, int value)
		{
			extras[name] = value;
			return this;
		}

		public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out object value) ? (int)value : defaultValue;
	}

	public class IntentFilter : Java.Lang.Object
	{
		public IntentFilter(string action)
		{
			Action = action;
		}

		internal string Action { get; }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class ContentValues : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

		public void Put(string key, object value) => Values[key] = value;
	}

	/// <summary>
	/// The phone's content providers: the SMS inbox and the contacts' phone numbers, tables of one SQLite
	/// file in the data folder.
	/// </summary>
	public class ContentResolver : Java.Lang.Object
	{
		static readonly Dictionary<string, string> tables = new Dictionary<string, string>
		{
			["content://sms/inbox"] = "inbox",
			["content://com.android.contacts/data/phones"] = "phones",
		};

		static SQLiteDatabase Open()
		{
			var db = new SQLiteDatabase(System.IO.Path.Combine(Host.DataDir, "providers.db"));
			db.ExecSQL("CREATE TABLE IF NOT EXISTS inbox (_id INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, body TEXT, date INTEGER);");
			db.ExecSQL("CREATE TABLE IF NOT EXISTS phones (_id INTEGER PRIMARY KEY AUTOINCREMENT, display_name TEXT, data1 TEXT, data4 TEXT);");
			return db;
		}

		/// <summary>
		/// This stub reads without any permission check, unlike Android, which throws
		/// SecurityException when READ_SMS or READ_CONTACTS has not been granted, and a URI other
		/// than the two in the table throws KeyNotFoundException here.
		/// </summary>
		public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			using (SQLiteDatabase db = Open())
				return db.Query(tables[uri.ToString()], projection, selection, selectionArgs, null, null, sortOrder);
		}

		public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
		{
			using (SQLiteDatabase db = Open())
				return Android.Net.Uri.Parse(url + "/" + db.Insert(tables[url.ToString()], null, values));
		}
	}
}

namespace Android.Content.PM
{
	public enum Permission { Granted = 0, Denied = -1 }

	public class PackageInfo : Java.Lang.Object
	{
		public int VersionCode { get; internal set; }
	}

	/// <summary>Answers from the app's AndroidManifest.xml.</summary>
	public class PackageManager : Java.Lang.Object
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

		internal XElement Manifest => XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root;

		public PackageInfo GetPackageInfo(string packageName, int flags)
		{
			return new PackageInfo { VersionCode = (int)Manifest.Attribute(android + "versionCode") };
		}
	}
}

namespace Android.Content.Res
{
	/// <summary>
	/// The app's resources: ids are the fields of its Resource class, files are in Resources/ beside
	/// the app, and values/ holds the strings and colours.
	/// </summary>
	public class Resources : Java.Lang.Object
	{
		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

		static IEnumerable<FieldInfo> Fields(string type) => Host.App.GetTypes().Single(t => t.Name == "Resource" && !t.IsNested)
			.GetNestedTypes().Where(t => type == null || t.Name.ToLowerInvariant() == type).SelectMany(t => t.GetFields());

		public int GetIdentifier(string name, string defType, string defPackage) => (int)(Fields(defType).FirstOrDefault(f => f.Name == name)?.GetValue(null) ?? 0);

		/// <summary>
		/// This stub throws InvalidOperationException for an unknown id, where Android throws
		/// Resources.NotFoundException.
		/// </summary>
		public string GetResourceEntryName(int resid) => Fields(null).First(f => (int)f.GetValue(null) == resid).Name;

		public string GetResourceTypeName(int resid) => Fields(null).First(f => (int)f.GetValue(null) == resid).DeclaringType.Name.ToLowerInvariant();

		internal static XDocument Xml(int id)
		{
			var resources = new Resources();
			return XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", resources.GetResourceTypeName(id), resources.GetResourceEntryName(id) + ".xml"));
		}

		static readonly Lazy<List<XElement>> values = new Lazy<List<XElement>>(() => Directory.GetFiles(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "values"), "*.xml")
			.SelectMany(f => XDocument.Load(f).Root.Elements()).ToList());

		/// <summary>A value of values/, following @type/name references.</summary>
		internal static string Value(string type, string name)
		{
			string value = values.Value.First(e => e.Name.LocalName == type && (string)e.Attribute("name") == name).Value;
			return value.StartsWith("@") ? Value(value.Substring(1).Split('/')[0], value.Split('/')[1]) : value;
		}

		public string GetString(int id) => Value("string", GetResourceEntryName(id));

		public int GetColor(int id) => Color.ParseColor(Value(GetResourceTypeName(id), GetResourceEntryName(id))).ToArgb();
	}

	/// <summary>The app's Assets/ folder.</summary>
	public class AssetManager : Java.Lang.Object
	{
		internal string PathOf(string fileName) => System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", fileName);
	}
}
