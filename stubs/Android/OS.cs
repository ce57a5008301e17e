// Stand-in for the Android framework: Android.OS, Android.Manifest, Android.Resource, Android.Net,
// Android.Media, Android.Util and Android.Provider, as far as the app uses them.
using System;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
	}

	public enum BuildVersionCodes { M = 23, O = 26 }

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>
			/// Always reports API 26 here, whatever the device; on Android this gives the running
			/// system's API level.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.O;
		}
	}

	public interface IBinder
	{
	}

	public class Binder : Java.Lang.Object, IBinder
	{
	}

	public enum StartCommandFlags { }

	public enum StartCommandResult { Sticky = 1 }
}

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string SendSms = "android.permission.SEND_SMS";
			public const string ReadSms = "android.permission.READ_SMS";
			public const string ReadContacts = "android.permission.READ_CONTACTS";
			public const string ReceiveSms = "android.permission.RECEIVE_SMS";
			public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
		}
	}

	public static class Resource
	{
		public static class Id
		{
			public const int Home = 16908332;
		}
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string text;

		Uri(string text)
		{
			this.text = text;
		}

		public static Uri Parse(string uriString) => new Uri(uriString);

		public override string ToString() => text;
	}
}

namespace Android.Media
{
	public enum AudioContentType { Sonification = 4 }

	public enum AudioUsageKind { Notification = 5 }

	public class AudioAttributes : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			/// <summary>
			/// These setters ignore their arguments and Build returns an empty object, unlike
			/// Android, where the builder records them in the attributes.
			/// </summary>
			public Builder SetContentType(AudioContentType contentType) => this;

			public Builder SetUsage(AudioUsageKind usage) => this;

			public AudioAttributes Build() => new AudioAttributes();
		}
	}
}

namespace Android.Util
{
	public enum ComplexUnitType { Sp = 2 }

	public class DisplayMetrics : Java.Lang.Object
	{
		public float Xdpi { get; } = 160F;
		public float Ydpi { get; } = 160F;
	}
}

namespace Android.Provider
{
	public static class ContactsContract
	{
		public static class CommonDataKinds
		{
			public static class Phone
			{
				public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/data/phones");
			}
		}

		public static class Data
		{
			public static class InterfaceConsts
			{
				public const string DisplayName = "display_name";
			}
		}
	}
}
