// Stand-in for the Android framework: Android.Views. Layouts and menus are inflated from the XML of the
// app's Resources/, their ids mapped to its Resource class by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;

namespace Android.Views
{
	[Flags]
	public enum GravityFlags { CenterVertical = 16, Left = 3, Right = 5 }

	public enum ViewStates { Visible = 0, Gone = 8 }

	public class ContextThemeWrapper : Context
	{
		public ContextThemeWrapper(Context context, int themeResId)
		{
		}
	}

	public class View : Java.Lang.Object
	{
		readonly Dictionary<int, object> tags = new Dictionary<int, object>();

		public View(Context context)
		{
		}

		public int Id { get; set; }
		public ViewGroup Parent { get; internal set; }
		public ViewStates Visibility { get; set; }
		public bool KeepScreenOn { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		/// <summary>A colour, or the resource id of a drawable.</summary>
		public object Background { get; private set; }
		public IBinder WindowToken => null;
		public event EventHandler Click;
		/// <summary>What a click does when the app set no Click handler.</summary>
		internal Action DefaultClick { get; set; }
		public virtual bool Clickable => Click != null || DefaultClick != null;

		public virtual bool PerformClick()
		{
			if (Click != null)
				Click(this, EventArgs.Empty);
			else
				DefaultClick?.Invoke();
			return Clickable;
		}

		public void SetTag(int key, object tag) => tags[key] = tag;

		public object GetTag(int key) => tags.GetValueOrDefault(key);

		public void SetPadding(int left, int top, int right, int bottom)
		{
		}

		public void SetBackgroundColor(Color color) => Background = color;

		public void SetBackgroundResource(int resid) => Background = resid;

		public bool RequestFocus() => true;

		public virtual View FindViewById(int id) => Id == id ? this : null;

		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
	}

	public class ViewGroup : View
	{
		public readonly List<View> Children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
			}
		}

		/// <summary>
		/// A child that already has a parent is simply moved here, where Android throws
		/// IllegalStateException; RemoveAllViews below likewise leaves each removed child's Parent
		/// set, where Android clears it.
		/// </summary>
		public void AddView(View child)
		{
			child.Parent = this;
			Children.Add(child);
		}

		public void RemoveAllViews() => Children.Clear();

		public override View FindViewById(int id) => base.FindViewById(id) ?? Children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
	}

	public interface IMenuItem
	{
		int ItemId { get; }
	}

	public interface IMenu
	{
		bool HasVisibleItems { get; }
		IMenuItem Add(int groupId, int itemId, int order, string title);
	}

	public class MenuItem : Java.Lang.Object, IMenuItem
	{
		public int ItemId { get; internal set; }
		public string Title { get; internal set; }
		internal int Order;
	}

	/// <summary>A menu's items in their order; picking one hands it to the menu's owner.</summary>
	public class Menu : Java.Lang.Object, IMenu
	{
		readonly Action<IMenuItem> picked;

		public Menu(Action<IMenuItem> picked)
		{
			this.picked = picked;
		}

		public readonly List<MenuItem> Items = new List<MenuItem>();

		public bool HasVisibleItems => Items.Count > 0;

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItem { ItemId = itemId, Order = order, Title = title };
			Items.Insert(Items.Count(i => i.Order <= order), item);
			return item;
		}

		/// <summary>Closes the menu and acts on the item, as a tap on it does.</summary>
		public bool PerformIdentifierAction(int id, int flags)
		{
			// An id not in the menu throws here, where Android's PerformIdentifierAction returns
			// false; the flags are ignored and the top activity's menu is closed whichever menu
			// this is.
			IMenuItem item = Items.First(i => i.ItemId == id);
			Runtime.Host.Top.ShownMenu = null;
			picked(item);
			return true;
		}
	}

	public class MenuInflater : Java.Lang.Object
	{
		readonly Context context;

		public MenuInflater(Context context)
		{
			this.context = context;
		}

		public void Inflate(int menuRes, IMenu menu)
		{
			// Every item gets group 0 and order 0, so orderInCategory and the other item
			// attributes are ignored, unlike Android's MenuInflater.
			foreach (XElement item in Resources.Xml(menuRes).Root.Elements("item"))
				menu.Add(0, LayoutInflater.IdOf(context, item), 0, LayoutInflater.Text(item, "title"));
		}
	}

	public class LayoutInflater : Java.Lang.Object
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
		readonly Context context;

		public LayoutInflater(Context context)
		{
			this.context = context;
		}

		internal static int IdOf(Context context, XElement element)
		{
			string id = (string)element.Attribute(android + "id");
			return id == null ? 0 : context.Resources.GetIdentifier(id.Substring(id.IndexOf('/') + 1), "id", null);
		}

		internal static string Text(XElement element, string attribute)
		{
			string text = (string)element.Attribute(android + attribute);
			return text != null && text.StartsWith("@string/") ? Resources.Value("string", text.Substring(8)) : text;
		}

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			View view = Create(Resources.Xml(resource).Root);
			// A null root with attachToRoot set throws here, whereas Android then skips attaching;
			// with a root attached, Android returns the root rather than the inflated view.
			if (attachToRoot)
				root.AddView(view);
			return view;
		}

		/// <summary>The view of an element: the widget of the tag's name, with its id, text, visibility and children.</summary>
		View Create(XElement element)
		{
			Type type = typeof(View).Assembly.GetTypes().First(t => t.Name == element.Name.LocalName && typeof(View).IsAssignableFrom(t));
			var view = (View)Activator.CreateInstance(type, context);
			view.Id = IdOf(context, element);
			if (view is Widget.TextView textView)
				textView.Text = Text(element, "text");
			if ((string)element.Attribute(android + "visibility") == "gone")
				view.Visibility = ViewStates.Gone;
			foreach (XElement child in element.Elements())
				((ViewGroup)view).AddView(Create(child));
			return view;
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum ShowFlags { Forced = 2 }

	/// <summary>The soft keyboard, which does nothing here.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		public bool HideSoftInputFromWindow(IBinder windowToken, int flags) => false;

		public void ToggleSoftInput(ShowFlags showFlags, int hideFlags)
		{
		}
	}
}
