// Stand-in for the Android framework: Android.Widget, the widgets that the app builds, inflates or binds.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class TextView : View
	{
		public TextView(Context context) : base(context)
		{
		}

		string text = "";

		public string Text
		{
			get { return text; }
			set { text = value ?? ""; }
		}
		public Color? TextColor { get; private set; }
		public GravityFlags Gravity { get; set; }

		public void SetTextColor(Color color) => TextColor = color;

		public void SetTypeface(Typeface tf, TypefaceStyle style)
		{
		}

		public void SetTextSize(ComplexUnitType unit, float size)
		{
		}

		/// <summary>
		/// This and the other styling setters here do nothing, so Text keeps its case even with all
		/// caps on.
		/// </summary>
		public void SetAllCaps(bool allCaps)
		{
		}

		public void SetMaxLines(int maxLines)
		{
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}

		public string Error { get; set; }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
		}
	}

	public class CompoundButton : Button
	{
		bool isChecked;

		public CompoundButton(Context context) : base(context)
		{
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public bool IsChecked { get; set; }
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public bool Checked
		{
			get { return isChecked; }
			set
			{
				if (isChecked == value)
					return;
				isChecked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs { IsChecked = value });
			}
		}

		public override bool Clickable => true;

		public override bool PerformClick()
		{
			Checked = !Checked;
			return base.PerformClick();
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context)
		{
		}
	}

	public class Switch : CompoundButton
	{
		public Switch(Context context) : base(context)
		{
		}

		public Drawable ThumbDrawable { get; } = new Drawable();
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context)
		{
		}

		public int ImageResource { get; private set; }

		public void SetImageResource(int resId) => ImageResource = resId;
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context)
		{
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}
	}

	public class TableLayout : ViewGroup
	{
		public TableLayout(Context context) : base(context)
		{
		}

		public void SetColumnStretchable(int columnIndex, bool isStretchable)
		{
		}
	}

	public class TableRow : ViewGroup
	{
		public TableRow(Context context) : base(context)
		{
		}

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int w, int h) : base(w, h)
			{
			}

			public GravityFlags Gravity { get; set; }

			public void SetMargins(int left, int top, int right, int bottom)
			{
			}
		}
	}

	public abstract class BaseAdapter : Java.Lang.Object
	{
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
	}

	/// <summary>Asks its adapter for a view of each item when the adapter is set.</summary>
	public class GridView : ViewGroup
	{
		BaseAdapter adapter;

		public GridView(Context context) : base(context)
		{
		}

		public int SelectedItemPosition { get; private set; } = -1;

		public BaseAdapter Adapter
		{
			get { return adapter; }
			// Builds a view for every position at once, always without a convertView, and a null
			// adapter throws; Android's GridView accepts null, makes views only for visible items
			// and recycles them.
			set
			{
				adapter = value;
				RemoveAllViews();
				for (int position = 0; position < adapter.Count; position++)
					AddView(adapter.GetView(position, null, this));
			}
		}

		public void SetSelection(int position) => SelectedItemPosition = position;
	}

	public class PopupMenu : Java.Lang.Object
	{
		readonly Context context;

		public PopupMenu(Context context, View anchor)
		{
			this.context = context;
			Menu = new Menu(item => MenuItemClick?.Invoke(this, new MenuItemClickEventArgs { Item = item }));
		}

		public class MenuItemClickEventArgs : EventArgs
		{
			public IMenuItem Item { get; set; }
		}

		public IMenu Menu { get; }
		public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

		public void Inflate(int menuRes) => new MenuInflater(context).Inflate(menuRes, Menu);

		public void Show() => Host.Top.ShownMenu = (Menu)Menu;
	}

	public enum ToastLength { Long = 1 }

	/// <summary>Its text is kept for the launcher to show.</summary>
	public class Toast : Java.Lang.Object
	{
		string text;

		/// <summary>
		/// The context and the duration are ignored.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

		public void Show() => Host.Toasts.Add(text);
	}
}
