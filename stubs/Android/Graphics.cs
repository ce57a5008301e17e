// Stand-in for the Android framework: Android.Graphics and Android.Telephony, as far as the app uses them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
	public struct Color : IEquatable<Color>
	{
		readonly int argb;

		public Color(int argb)
		{
			this.argb = argb;
		}

		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color Blue => new Color(unchecked((int)0xFF0000FF));
		public static Color Gray => new Color(unchecked((int)0xFF808080));
		public static Color Red => new Color(unchecked((int)0xFFFF0000));
		public static Color Transparent => new Color(0);
		public static Color White => new Color(unchecked((int)0xFFFFFFFF));

		/// <summary>#RRGGBB, or #AARRGGBB.</summary>
		public static Color ParseColor(string colorString)
		{
			// This stub reads only the hex forms, where Android's parseColor also takes names such
			// as red and throws IllegalArgumentException on a string it cannot parse.
			int value = int.Parse(colorString.Substring(1), NumberStyles.HexNumber);
			return new Color(colorString.Length == 7 ? unchecked((int)0xFF000000) | value : value);
		}

		public int ToArgb() => argb;

		public bool Equals(Color other) => argb == other.argb;

		public override string ToString() => "#" + argb.ToString("X8");
	}

	public class PorterDuff : Java.Lang.Object
	{
		public enum Mode { SrcAtop = 9 }
	}

	public enum TypefaceStyle { Bold = 1 }

	public class Typeface : Java.Lang.Object
	{
		/// <summary>Fails, as on a phone, when the asset is missing.</summary>
		public static Typeface CreateFromAsset(AssetManager mgr, string path)
		{
			if (!File.Exists(mgr.PathOf(path)))
				throw new FileNotFoundException("Font asset not found " + path);
			return new Typeface();
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public Color? ColorFilter { get; private set; }

		public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;
	}
}

namespace Android.Telephony
{
	/// <summary>Keeps what was sent, for the launcher to show.</summary>
	public class SmsManager : Java.Lang.Object
	{
		public static SmsManager Default { get; internal set; }

		public readonly List<(string address, string text)> Sent = new List<(string, string)>();

		public void SendTextMessage(string destinationAddress, string scAddress, string text, object sentIntent, object deliveryIntent) => Sent.Add((destinationAddress, text));
	}
}
