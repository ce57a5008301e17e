/*
 * Lists the stored alarm panels from a local SQLite database and sends them arm, disarm, balance
 * and status commands as SMS texts. Each panel gets a name row and a status row built from its
 * Device and Zone records. Taps on either row open popup menus, whose item IDs carry the device,
 * the zone and the action. Sending a command writes a UserCommand Event record and rebuilds the
 * list. Create, edit and delete go through one shared dialog field, and the validation, save and
 * reload handlers all read their input from that dialog.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Telephony;
using Android.Database.Sqlite;
using Android.Database;
using System.Linq;
using Android.Views;
using Android.Runtime;
using Android.Provider;
using Android.Views.InputMethods;
using Android.Util;
using AlertDialog = Android.App.AlertDialog;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Content.PM;
using System.Timers;

namespace GSMPanel
{
    /// <summary>
    /// Activity that shows the panel list. All of its database access opens the database named by
    /// the DB_name string resource, separately for each call.
    /// </summary>
    [Activity(Label = "MIRAVIO-GSM 02", MainLauncher = false, Icon = "@mipmap/logo")]
    public class MainActivity : Activity
	{
		/// <summary>
		/// The dialog currently open (create, edit or delete confirmation). Button handlers read
		/// their input fields from it and dismiss it, so it must be assigned before those handlers
		/// can run.
		/// </summary>
		AlertDialog alert;
		/// <summary>
		/// ID of the panel last tapped. Both the name row and the menu icon set it, and the popup
		/// handlers read it when an item is chosen.
		/// </summary>
		int currentDevice;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Получение и редактирование ActionBar
			var actionBar = ActionBar;
			actionBar.SetBackgroundDrawable(GetDrawable(Resource.Drawable.TitleBar));
			actionBar.SetDisplayUseLogoEnabled(true);
			actionBar.SetDisplayShowHomeEnabled(true);
			actionBar.Title = "  " + GetString(Resource.String.title_panel);
			actionBar.SetLogo(Resource.Drawable.ic_logo);

			SetContentView(Resource.Layout.devices);
			// On first start with an empty Device table, the create dialog opens at once, so the
			// list is never left empty without a prompt.
			using (SQLiteDatabase db = Application.OpenOrCreateDatabase(GetString(Resource.String.DB_name), FileCreationMode.Private, null))
			{
				// Проверка существования устройств в БД
				using (var cursor = db.Query("Device", null, null, null, null, null, null))
				{
					if (cursor.Count == 0)
					{
						ShowCreateDeviceDialog();
					}
				}
				if (db.IsOpen) db.Close();
			}
			// The thumb starts gray to match the unchecked state; MSwitch_CheckedChange recolours
			// it on every toggle.
			var switchM = FindViewById<Switch>(Resource.Id.sm);
			switchM.ThumbDrawable.SetColorFilter(Color.Gray, PorterDuff.Mode.SrcAtop);
			switchM.CheckedChange += MSwitch_CheckedChange;
		}
		/// <summary>
		/// Tints the switch thumb, gray when off and the TitleBar colour when on, and keeps the
		/// screen awake only while the switch is on.
		/// </summary>
		void MSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			Switch mSwitch = (Switch)sender;
			var color = Color.Gray;
			if (mSwitch.Checked)
			{
				int colorValue;
				// Context.GetColor exists only from API 23 (M); older devices fall back to the
				// deprecated Resources.GetColor.
				if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.M)
					colorValue = ApplicationContext.GetColor(Resource.Drawable.TitleBar);
				else
					colorValue = (int)ApplicationContext.Resources.GetColor(Resource.Drawable.TitleBar);
				// The int is turned into hex and parsed back. An opaque colour such as 0xFF3366CC
				// is negative as an int, and "X6" still prints all eight digits, so the result is
				// "#FF3366CC", which ParseColor reads as ARGB.
				color = Color.ParseColor("#" + colorValue.ToString("X6"));
			}
			mSwitch.ThumbDrawable.SetColorFilter(color, PorterDuff.Mode.SrcAtop);
			// Ties KeepScreenOn to the switch state from the event args, so the screen stays on
			// only while the switch is checked.
			mSwitch.KeepScreenOn = e.IsChecked;
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Registers this activity with the application object on resume. OnPause and OnDestroy
			// clear that reference again, so it is only held while the activity is in the
			// foreground.
			GSMPanelApplication.SetCurrentActivity(this);
			// Rebuilds the list on every resume, so changes made in other activities show up when
			// the user comes back.
			LoadDeviceList();
		}

		protected override void OnPause()
		{
			base.OnPause();
			GSMPanelApplication.ClearReferences(this);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			GSMPanelApplication.ClearReferences(this);
		}
		/// <summary>
		/// Looks up a public field by name on the given type and returns its DescriptionAttribute
		/// text. It returns "Enum (name)" when no such field exists, and the name itself when the
		/// attribute is missing or empty.
		/// </summary>
		public static string GetDescription(System.Type typeValue, string strValue)
		{
			var fi = typeValue.GetField(strValue);
			if (fi == null)
			{
				return "Enum (" + strValue + ")";
			}
			var attributes = (System.ComponentModel.DescriptionAttribute[]) fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
			if (attributes.Any())
			{
				var result = attributes.First().Description;
				if (!string.IsNullOrEmpty(result)) return result;
			}
			return strValue;
		}

		/// <summary>
		/// Public entry that rebuilds the device list from the database.
		/// </summary>
		public void UpdateContent()
		{
			LoadDeviceList();
		}

		/// <summary>
		/// Rebuilds the whole panel list. For each Device row it adds a header row (name and menu
		/// icon), a nested table with the zone, door, battery and power icons, and a separator. Any
		/// database error is shown as a toast instead of being thrown.
		/// </summary>
		private void LoadDeviceList()
		{
			// Отключение всех всплывающих уведомлений
			NotificationManager nMgr = (NotificationManager)GetSystemService(NotificationService);
			// Cancels every notification posted by the app, so the list refresh clears alerts the
			// user is now looking at.
			nMgr.CancelAll();

			// Очищение всех элементов UI
			TableLayout tlDevices = FindViewById<TableLayout>(Resource.Id.tlDevices);
			// Clears the old rows first; without this each reload would append a second copy of
			// every panel.
			tlDevices.RemoveAllViews();
			// Stretching column 0 lets the name text fill the width and pushes the menu icon to
			// the right edge.
			tlDevices.SetColumnStretchable(0, true);

			// Отступы
			int padding = 8;

			// Опр. платформа
			float xdpi = Resources.DisplayMetrics.Xdpi / 160F;
			float ydpi = Resources.DisplayMetrics.Ydpi / 160F;

		// Загрузка приборов на страницу
		using (SQLiteDatabase db = Application.OpenOrCreateDatabase(GetString(Resource.String.DB_name), FileCreationMode.Private, null))
		{
			try
			{
				// Sql запрос для выборки из БД
				using (ICursor cursor = db.Query("Device", null, null, null, null, null, null))
				{
					// Если кол-во строк в БД больше 0
					if (cursor.Count > 0)
					{
						// Перебираем все строки из БД
						while (cursor.MoveToNext())
						{
							TableRow.LayoutParams trlHeader;
							// Объект строки шаблона
							TableRow TableHeader = new TableRow(this);
							TableHeader.Click += CommandMenu_Click;
							// The device ID is stored as a view tag under the tlDevices key.
							// CommandMenu_Click and ContextMenu_Click read it back from the tapped
							// view.
							TableHeader.SetTag(Resource.Id.tlDevices, cursor.GetInt(cursor.GetColumnIndex("ID")));
							// Позиция строки
							trlHeader = new TableRow.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
							TableHeader.LayoutParameters = trlHeader;

							// Заголовок
							TextView tvHeader = new TextView(this);
							tvHeader.Text = cursor.GetString(cursor.GetColumnIndex("Name"));
							tvHeader.SetBackgroundResource(Resource.Drawable.rndDevice);
							// The Roboto-Thin asset is loaded again for every row.
							Typeface fontRoboto = Typeface.CreateFromAsset(ApplicationContext.Assets, "fonts/Roboto-Thin.ttf");
							tvHeader.SetTypeface(fontRoboto, TypefaceStyle.Bold);
							tvHeader.SetTextColor(Color.Black);
							tvHeader.SetTextSize(ComplexUnitType.Sp, 40);
							tvHeader.SetAllCaps(false);
							trlHeader = new TableRow.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
							// Left margin is 2 × padding = 16 px.
							trlHeader.SetMargins(2*padding, 0, 0, 0);
							tvHeader.LayoutParameters = trlHeader;
							tvHeader.SetMaxLines(1);
							tvHeader.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
							TableHeader.AddView(tvHeader);

							ImageView ivMenu = new ImageView(this);
							ivMenu.SetBackgroundColor(Color.Transparent);
							ivMenu.SetImageResource(Resource.Drawable.ic_menu);
							ivMenu.SetPadding(0, 0, padding, 0);
							trlHeader = new TableRow.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
							trlHeader.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;
							ivMenu.LayoutParameters = trlHeader;
							ivMenu.Click += ContextMenu_Click;
							ivMenu.SetTag(Resource.Id.tlDevices, cursor.GetInt(cursor.GetColumnIndex("ID")));
							TableHeader.AddView(ivMenu);

							tlDevices.AddView(TableHeader);
							// The status icons sit in their own TableLayout, so their column
							// widths and stretching stay independent of the name/menu columns of
							// tlDevices.
							TableLayout tlNeighbour = new TableLayout(this);

							TableHeader = new TableRow(this);
							TableHeader.Click += CommandMenu_Click;
							TableHeader.SetTag(Resource.Id.tlDevices, cursor.GetInt(cursor.GetColumnIndex("ID")));
							trlHeader = new TableRow.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
							trlHeader.Gravity = GravityFlags.Left;
							TableHeader.LayoutParameters = trlHeader;
							TableHeader.SetPadding(0, 0, 0, 0);

							ImageView ivState = new ImageView(this);
							// Zone numbers are 1 and 2. A zone with no Zone row or a NULL State
							// shows the icon for None, which GetZoneIcon maps to the disarmed
							// image.
							Event.EventType zoneState = GetZoneState(cursor.GetInt(cursor.GetColumnIndex("ID")), 1);
							ivState.SetImageResource(GetZoneIcon(zoneState));
							trlHeader = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
							trlHeader.SetMargins(2, 0, 2, 0);
							trlHeader.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
							ivState.LayoutParameters = trlHeader;
							ivState.SetPadding(2, 2, 2, 2);
							TableHeader.AddView(ivState);

							ivState = new ImageView(this);
							zoneState = GetZoneState(cursor.GetInt(cursor.GetColumnIndex("ID")), 2);
							ivState.SetImageResource(GetZoneIcon(zoneState));
							trlHeader = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
							trlHeader.SetMargins(2, 0, 2, 0);
							trlHeader.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
							ivState.LayoutParameters = trlHeader;
							ivState.SetPadding(2, 2, 2, 2);
							TableHeader.AddView(ivState);
							// Column 2 is the empty spacer view added next (after the two zone
							// icons at 0 and 1). Stretching it pushes the door, battery and power
							// icons to the right.
							tlNeighbour.SetColumnStretchable(2, true);

							View space = new View(this);
							TableHeader.AddView(space);

							// Device State is a bit set of DeviceFailures, so each icon below
							// tests its own flag independently.
							Device.DeviceFailures alarm = GetDeviceState(cursor.GetInt(cursor.GetColumnIndex("ID")));
							ivState = new ImageView(this);
							if (alarm.HasFlag(Device.DeviceFailures.DeviceOpen))
								ivState.SetImageResource(Resource.Drawable.ic_door);
							else
								ivState.SetImageResource(Resource.Drawable.ic_door_closed);
							trlHeader = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
							trlHeader.SetMargins(2, 0, 2, 0);
							trlHeader.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;
							ivState.LayoutParameters = trlHeader;
							ivState.SetPadding(2, 2, 2, 2);
							TableHeader.AddView(ivState);

							ivState = new ImageView(this);
							// LowBattery is tested first, so when both battery flags are set the
							// low-battery icon wins over the no-battery one.
							if (alarm.HasFlag(Device.DeviceFailures.LowBattery))
								ivState.SetImageResource(Resource.Drawable.ic_battery);
							else
							if (alarm.HasFlag(Device.DeviceFailures.NoBattery))
								ivState.SetImageResource(Resource.Drawable.ic_battery_low);
							else
								ivState.SetImageResource(Resource.Drawable.ic_battery_full);
							trlHeader = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
							trlHeader.SetMargins(2, 0, 2, 0);
							trlHeader.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;
							ivState.LayoutParameters = trlHeader;
							ivState.SetPadding(2, 2, 2, 2);
							TableHeader.AddView(ivState);

							ivState = new ImageView(this);
							ivState.SetImageResource(alarm.HasFlag(Device.DeviceFailures.ExternalPowerOff) ? Resource.Drawable.ic_power_off : Resource.Drawable.ic_power_on);
							trlHeader = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
							trlHeader.SetMargins(2, 0, 2, 0);
							trlHeader.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;
							ivState.LayoutParameters = trlHeader;
							// The last icon gets a 2 × padding = 16 px right inset to keep it off
							// the screen edge.
							ivState.SetPadding(2, 2, 2*padding, 2);
							TableHeader.AddView(ivState);

							tlNeighbour.AddView(TableHeader);
							tlDevices.AddView(tlNeighbour);
							AddSeparator(tlDevices);
						}
					}
				}
			}
			catch (Exception exception) // Вывод ошибок
			{
				// Errors abort the rest of the loop, so panels after a failing row are not shown.
				string message = string.Format(
					"Failed to load patterns from the database - reason = {0}",
					exception.Message);
				Toast.MakeText(ApplicationContext, message, ToastLength.Long).Show();
			}
		}
		}

		/// <summary>
		/// Maps a zone state to its icon. Every value not listed, including Disarmed and None,
		/// falls to the disarmed image.
		/// </summary>
		private int GetZoneIcon(Event.EventType state)
		{
			switch (state)
			{ 
				case Event.EventType.Alarm:
					return Resource.Drawable.ic_zsignal;
				case Event.EventType.EmergencyCall:
					return Resource.Drawable.ic_zemergencycall;
				case Event.EventType.Fire:
					return Resource.Drawable.ic_zfire;
				case Event.EventType.Warning:
					return Resource.Drawable.ic_zwarning;
				case Event.EventType.Failure:
					return Resource.Drawable.ic_znotarmed;
				case Event.EventType.Armed:
					return Resource.Drawable.ic_zarmed;
				default:
					return Resource.Drawable.ic_zdisarmed;
			}
		}
		/// <summary>
		/// Всплывающее меню команд
		/// </summary>
		private void CommandMenu_Click(object sender, EventArgs e)
		{
			// Builds the arm/disarm popup for the tapped panel from the current state of zones 1
			// and 2. Item IDs encode device × 100 + zone × 10 + action, where action 1 is arm and
			// 2 is disarm; zone 0 means all zones.
			TableRow trl = (TableRow)sender;
			currentDevice = Convert.ToInt32(trl.GetTag(Resource.Id.tlDevices));
			// Создаем обработчик для наших дочерних View-компонентов
			var context = new ContextThemeWrapper(this, Resource.Style.RoundedEditText);
			// Инициализируем объект контекстного меню
			PopupMenu popup = new PopupMenu(context, trl);
			// Загрузка меню команд
			popup.Inflate(Resource.Menu.CommandMenu);
			byte countArmedZones = 0;
			byte countDisarmedZones = 0;
			// Only zones 1 and 2 exist. The ID encoding depends on the zone being a single digit.
			for (int i = 1; i <= 2; i++)
			{
				Event.EventType state = GetZoneState(currentDevice, i);
				switch (state)
				{
					case Event.EventType.Armed:
					case Event.EventType.Alarm:
					case Event.EventType.Fire:
					case Event.EventType.Failure:
					case Event.EventType.EmergencyCall:
						// Example: device 3, zone 2, disarm gives the ID 3*100 + 2*10 + 2 = 322.
						// The order value i × 10 places zone items after the all-zones items,
						// whose order is 0.
						popup.Menu.Add(0, currentDevice * 100 + i * 10 + 2, i * 10, "Снять с охраны зону " + i.ToString());
						countArmedZones++;
						break;
					case Event.EventType.Disarmed:
						popup.Menu.Add(0, currentDevice * 100 + i * 10 + 1, i * 10, "Взять на охрану зону " + i.ToString());
						countDisarmedZones++;
						break;
					default:
						// States not listed, such as None or Warning, give no clear answer, so
						// both the arm and the disarm items are offered and neither counter
						// changes.
						popup.Menu.Add(0, currentDevice * 100 + i * 10 + 2, i * 10, "Снять с охраны зону " + i.ToString());
						popup.Menu.Add(0, currentDevice * 100 + i * 10 + 1, i * 10, "Взять на охрану зону " + i.ToString());
						break;
				}
			}

			// Example: both zones in an unknown state leave both counters at 0, so both all-zones
			// items appear. One armed and one disarmed zone gives 1 and 1, so neither appears.
			if ((countArmedZones == 2) || (countDisarmedZones == 0))
				popup.Menu.Add(0, currentDevice * 100 + 2, 0, "Снять с охраны все зоны");
			if ((countDisarmedZones == 2) || (countArmedZones == 0))
				popup.Menu.Add(0, currentDevice * 100 + 1, 0, "Взять на охрану все зоны");
			if (popup.Menu.HasVisibleItems)
			{
				// Показать контекстное меню
				popup.Show();

				// Обработка команды контекстного меню
				popup.MenuItemClick += (s1, arg1) =>
				{
					int item = arg1.Item.ItemId;
					// Decoding reverses the encoding. For 321: 321 / 100 = device 3, (321 − 300) /
					// 10 = zone 2, 321 − 300 − 20 = 1. The remainder is cast to Event.EventType
					// and only Armed and Disarmed are acted on.
					int idDevice = item / 100;
					int zone = (item - idDevice * 100) / 10;
					Event.EventType processedEvent = (Event.EventType)(item - idDevice * 100 - zone * 10);
					switch (processedEvent)
					{
						case Event.EventType.Armed:
							// Zone 0 (an all-zones item) sends the bare command word and adds a
							// second line to the archived description; a real zone prefixes its
							// number and a space.
							SendCommand(idDevice, Device.GetZoneID(idDevice, (byte)zone, this), 0, (zone != 0? zone.ToString() + " ":"") + "ВЗЯТЬ", "Постановка на охрану" + (zone != 0 ? "" : "\r\nВсе зоны"));
							break;
						case Event.EventType.Disarmed:
							SendCommand(idDevice, Device.GetZoneID(idDevice, (byte)zone, this), 0, (zone != 0 ? zone.ToString() + " " : "") + "СНЯТЬ", "Снятие с охраны" + (zone != 0 ? "" : "\r\nВсе зоны"));
							break;
					}
				};
			}
		}
		/// <summary>
		/// Обработчики кнопок управления в меню
		/// </summary>
		private void SendCommand_Click(object sender, EventArgs e)
		{
			// Does the same decoding as the popup handler, but reads the encoded ID from a Button
			// tag. It then dismisses and forgets the shared dialog.
			Button sMenu = (Button)sender;
			int item = Convert.ToInt32(sMenu.GetTag(Resource.Id.tlDevices));
			int idDevice = item / 100;
			int zone = (item - idDevice * 100) / 10;
			Event.EventType processedEvent = (Event.EventType)(item - idDevice * 100 - zone * 10);
			switch (processedEvent)
			{
				case Event.EventType.Armed:
					SendCommand(idDevice, Device.GetZoneID(idDevice, (byte)zone, this), 0, (zone != 0 ? zone.ToString() + " " : "") + "ВЗЯТЬ", "Постановка на охрану" + (zone != 0 ? "" : "\r\nВсе зоны"));
					break;
				case Event.EventType.Disarmed:
					SendCommand(idDevice, Device.GetZoneID(idDevice, (byte)zone, this), 0, (zone != 0 ? zone.ToString() + " " : "") + "СНЯТЬ", "Снятие с охраны" + (zone != 0 ? "" : "\r\nВсе зоны"));
					break;
			}
			alert?.Dismiss();
			alert = null;
		}
		/// <summary>
		/// Всплывающее меню
		/// </summary>
		private void ContextMenu_Click(object sender, EventArgs e)
		{
			// Opens the per-device menu from the row's menu icon: delete, edit, event archive, SIM
			// balance and status. The device ID comes from the icon's tag.
			ImageView ivMenu = (ImageView)sender;
			currentDevice = Convert.ToInt32(ivMenu.GetTag(Resource.Id.tlDevices));
			// Создаем обработчик для наших дочерних View-компонентов
			var context = new ContextThemeWrapper(this, Resource.Style.RoundedEditText);
			// Инициализируем объект контекстного меню
			PopupMenu popup = new PopupMenu(context, ivMenu);
			// Загрузка меню команд
			popup.Inflate(Resource.Menu.DeviceMenu);

			// Показать контекстное меню
			popup.Show();

			// Обработка команды контекстного меню
			popup.MenuItemClick += (s1, arg1) =>
			{
				int item = arg1.Item.ItemId;
				switch (item)
				{
					// Удалить прибор
					case Resource.Id.miDeleteDevice:
						{
							// This local builder shadows the alert field; the built dialog is
							// stored in this.alert so DeleteDevice_Click can dismiss it.
							AlertDialog.Builder alert;
							alert = new AlertDialog.Builder(this);
							alert.SetTitle("Удаление прибора")
								.SetMessage("Вы действительно хотите удалить прибор? Отмена данной операции невозможна.")
								.SetCancelable(false)
								.SetPositiveButton("Да", (IDialogInterfaceOnClickListener)null)
								.SetNegativeButton("Нет", (IDialogInterfaceOnClickListener)null);
							this.alert = alert.Create();
							// The dialog must be shown before GetButton returns its buttons.
							// Attaching Click directly replaces the dialog's own auto-dismiss, so
							// each handler dismisses the dialog itself.
							this.alert.Show();
							Button btCancel = this.alert.GetButton((int)DialogButtonType.Negative);
							btCancel.Click += (object source, EventArgs args) =>
							{
								this.alert.Dismiss();
							};
							Button btDeleteDevice = this.alert.GetButton((int)DialogButtonType.Positive);
							// The device ID rides on the Yes button, because DeleteDevice_Click
							// only receives the button as sender.
							btDeleteDevice.SetTag(Resource.Id.tlDevices, currentDevice);
							btDeleteDevice.Click += DeleteDevice_Click;
						}
						break;
					// Редактирование прибора
					case Resource.Id.miEditDevice:
						{
							ShowEditDeviceDialog(currentDevice);
						}
						break;
					// Архив команд
					case Resource.Id.miEvents:
						{
							Intent evtIntent = new Intent(this, typeof(EventActivity));
							// EventActivity receives the device under the extra key "IDDevice".
							evtIntent.PutExtra("IDDevice", currentDevice);
							StartActivity(evtIntent);
						}
						break;
					// Баланс СИМ-карты
					case Resource.Id.miBalance:
						// Balance and status requests go through the short overload, with zone and
						// relay 0.
						SendCommand(currentDevice, "СЧЕТ", "Запрос баланса");
						break;
					// Состояние ПКП
					case Resource.Id.miState:
						SendCommand(currentDevice, "СОСТОЯНИЕ", "Запрос состояния");
						break;
				}
			};
		}
		/// <summary>
		/// Sends a command not tied to a zone or relay by passing 0 for both.
		/// </summary>
		private void SendCommand(int currentDevice, string command, string component)
		{
			SendCommand(currentDevice, 0, 0, command, component);
		}

		/// <summary>
		/// Texts the command to the panel's PhoneNumber1, archives it as a UserCommand event with
		/// the given description, then closes any open dialog and rebuilds the list. The order
		/// means the archive entry exists before the list is redrawn.
		/// </summary>
		private void SendCommand(int currentDevice, int IDZone, int IDRelay, string command, string component)
		{
			// Отправка команды
			SmsManager.Default.SendTextMessage(GetDevicePhone(currentDevice), null, command, null, null);
			Toast.MakeText(ApplicationContext, "Команда отправлена", ToastLength.Long).Show();

			// Сохранение события команды в архив
			Event event1 = new Event(currentDevice, IDZone, IDRelay, Event.EventType.UserCommand,0,DateTime.Now, Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Local).ToLocalTime()).TotalMilliseconds),
					component,ApplicationContext);
			event1.Save(ApplicationContext);

			// Закрытие меню если открыто
			alert?.Dismiss();
			// Обновить список приборов
			LoadDeviceList();
		}
		/// <summary>
		/// Deletes the tagged panel and its Event rows. Whatever happens, it closes the
		/// confirmation dialog and reloads the list.
		/// </summary>
		private void DeleteDevice_Click(object sender, EventArgs e)
		{
			Button btDelete = (Button)sender;
			int idDevice = Convert.ToInt32(btDelete.GetTag(Resource.Id.tlDevices));
			using (SQLiteDatabase db = Application.OpenOrCreateDatabase(GetString(Resource.String.DB_name), FileCreationMode.Private, null))
			{
			// Database errors are swallowed, so a failed delete just leaves the panel visible
			// after the reload.
			try
			{
				// Удаление прибора
				db.Delete("Device", "ID=?", new string[] { idDevice.ToString() });
				// Удаление соответствующих событий
				db.Delete("Event", "IDDevice=?", new string[] { idDevice.ToString() });
			}
			catch { }
			finally
			{
				// Закрытие Диалога
				alert?.Dismiss();
				// Обновить список приборов
				LoadDeviceList();
			}
			}
		}

		/// <summary>
		/// Returns PhoneNumber1 of the device, or an empty string when no row matches.
		/// </summary>
		private string GetDevicePhone(int IDDevice)
		{
			string result = "";
			using (SQLiteDatabase db = OpenOrCreateDatabase(GetString(Resource.String.DB_name), FileCreationMode.Private, null))
			using (var cursor = db.Query("Device", new[] { "PhoneNumber1" }, "ID=?", new string[] { IDDevice.ToString() }, null, null, null))
			{
				if (cursor.Count > 0)
				{
					cursor.MoveToFirst();
					result = cursor.GetString(cursor.GetColumnIndex("PhoneNumber1"));
				}
			}
			return result;
		}

		/// <summary>
		/// Reads the stored state of one zone (device ID plus zone Number). It returns None when
		/// the zone row is missing or State is NULL.
		/// </summary>
		private Event.EventType GetZoneState(int IDDevice, int ZoneNumber)
		{
			Event.EventType state = Event.EventType.None;
			using (SQLiteDatabase db = OpenOrCreateDatabase(GetString(Resource.String.DB_name), FileCreationMode.Private, null))
			using (var cursor = db.Query("Zone", new[] { "State" }, "IDDevice=? AND Number=?", new string[] { IDDevice.ToString(), ZoneNumber.ToString() }, null, null, null))
			{
				if (cursor.Count > 0)
				{
					cursor.MoveToFirst();
					if (!cursor.IsNull(cursor.GetColumnIndex("State")))
						state = (Event.EventType) cursor.GetInt(cursor.GetColumnIndex("State")); 
				}
			}
			return state;
		}

		/// <summary>
		/// Reads the failure bit set of a device. It returns None, meaning no flags, when the row
		/// is missing or State is NULL.
		/// </summary>
		private Device.DeviceFailures GetDeviceState(int IDDevice)
		{
			Device.DeviceFailures deviceFailures = Device.DeviceFailures.None;
			using (SQLiteDatabase db = OpenOrCreateDatabase(GetString(Resource.String.DB_name), FileCreationMode.Private, null))
			using (var cursor = db.Query("Device", new[] { "State" }, "ID=?", new string[] { IDDevice.ToString() }, null, null, null))
			{
				if (cursor.Count > 0)
				{
					cursor.MoveToFirst();
					if (!cursor.IsNull(cursor.GetColumnIndex("State")))
						deviceFailures = (Device.DeviceFailures)cursor.GetInt(cursor.GetColumnIndex("State"));
				}
			}
			return deviceFailures;
		}

		/// <summary>
		/// Appends a thin gray line under a panel. The line sits in its own one-row TableLayout so
		/// stretching column 0 there leaves the parent table's columns alone.
		/// </summary>
		private void AddSeparator(TableLayout tbl)
		{
			TableLayout tlFrame = new TableLayout(this);
			//Header Line
			TableRow TableLine = new TableRow(this);
			// Позиция строки
			TableRow.LayoutParams trlLine = new TableRow.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			trlLine.SetMargins(0, 8, 0, 0);
			trlLine.Gravity = GravityFlags.Left;
			TableLine.LayoutParameters = trlLine;
			TableLine.SetPadding(0, 0, 0, 0);

			View vwSeparator = new View(this);
			//очень важно! если не указать колонку, то линия будет рисоваться толщиной 0 пикселей
			tlFrame.SetColumnStretchable(0, true);
			//задаём параметры нашей линии
			trlLine = new TableRow.LayoutParams(1, 6);
			// The 8 px top margin sets the gap between the status icons and the line. The line
			// itself is 6 px high, and its width of 1 is widened by the stretched column.
			trlLine.SetMargins(0, 8, 0, 0);
			vwSeparator.LayoutParameters = trlLine;
			vwSeparator.SetBackgroundColor(Color.ParseColor("#70706E"));
			//Обязательно обозначить иерархию              
			TableLine.AddView(vwSeparator);
			tlFrame.AddView(TableLine);
			tbl.AddView(tlFrame);
		}
		/// <summary>
		/// Главное меню
		/// </summary>
		/// <param name="menu"></param>
		/// <returns></returns>
		public override bool OnPrepareOptionsMenu(IMenu menu)
		{
			// Inflates the settings menu only when the menu has no visible items, so repeated
			// prepare calls do not add duplicate entries.
			if (!menu.HasVisibleItems)
				MenuInflater.Inflate(Resource.Menu.SettingsMenu, menu);
			return base.OnPrepareOptionsMenu(menu);
		}
		/// <summary>
		/// Обработка нажатий пунктов меню
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Only the add-device item is handled here; every other item goes to the base class.
			int itemmenu = item.ItemId;

			if (itemmenu == Resource.Id.miAddDevice)
			{
				// Создание прибора
				ShowCreateDeviceDialog();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// Opens the shared device form titled for editing and fills it from the Device row and the
		/// panel's Zone rows. The Save button carries the device ID for EditDevice_Click.
		/// </summary>
		private void ShowEditDeviceDialog(int idDevice)
		{
			// Показываем диалог редактирования прибора
			AlertDialog.Builder alert;
			alert = new AlertDialog.Builder(this);
			alert.SetView(Resource.Layout.device_signal_configuration)
				.SetTitle("Редактирование прибора")
				.SetCancelable(false)
				.SetPositiveButton("Сохранить", (IDialogInterfaceOnClickListener)null)
				.SetNegativeButton("Отмена", (IDialogInterfaceOnClickListener)null);
			this.alert = alert.Create();
			// The dialog's views exist only after Show, so the fields are looked up and filled
			// after this call.
			this.alert.Show();
			
			// Загружаем данные в Dialog
			using (SQLiteDatabase db = Application.OpenOrCreateDatabase(GetString(Resource.String.DB_name), FileCreationMode.Private, null))
			{
			try
			{
				// A missing Device row leaves the name, phone and sound fields blank; the zone
				// fields are still filled.
				using (var cursor = db.Query("Device", null, "ID=?", new[] { idDevice.ToString() }, null, null, null))
				{
					if (cursor.Count > 0)
					{
						cursor.MoveToFirst();
						EditText etDeviceName = (EditText) this.alert.FindViewById(Resource.Id.etDeviceName);
						etDeviceName.Text = cursor.GetString(cursor.GetColumnIndexOrThrow("Name"));
						etDeviceName = (EditText)this.alert.FindViewById(Resource.Id.etPhoneNumber1);
						etDeviceName.Text = cursor.GetString(cursor.GetColumnIndexOrThrow("PhoneNumber1"));
						etDeviceName = (EditText)this.alert.FindViewById(Resource.Id.etPhoneNumber2);
						etDeviceName.Text = cursor.GetString(cursor.GetColumnIndexOrThrow("PhoneNumber2"));
						CheckBox cbSound = (CheckBox)this.alert.FindViewById(Resource.Id.cbOnlyAlarmSound);
						cbSound.Checked = Convert.ToBoolean(cursor.GetInt(cursor.GetColumnIndexOrThrow("PlayOnlyAlarmSound")));
					}
					// Zones are ordered by Number, so the first row fills description 1 and the
					// next fills description 2. Any exception stops the filling and leaves the
					// remaining fields as they are.
					using (var zoneCursor = db.Query("Zone", null, "IDDevice=?", new[] { idDevice.ToString() }, null, null, "Number"))
					{
						if (zoneCursor.Count > 0)
						{
							zoneCursor.MoveToFirst();
							EditText etDeviceName = (EditText)this.alert.FindViewById(Resource.Id.etZoneDescription1);
							etDeviceName.Text = zoneCursor.GetString(zoneCursor.GetColumnIndexOrThrow("Name"));
							zoneCursor.MoveToNext();
							etDeviceName = (EditText)this.alert.FindViewById(Resource.Id.etZoneDescription2);
							etDeviceName.Text = zoneCursor.GetString(zoneCursor.GetColumnIndexOrThrow("Name"));
						}
					}
				}
			}
			catch { }
			}
			// Button handlers are attached after the dialog has been shown, for the same reason as
			// in the delete dialog.
			Button btCancel = this.alert.GetButton((int)DialogButtonType.Negative);
			btCancel.Click += (object source, EventArgs args) =>
			{
				this.alert.Dismiss();
			};
			Button btEditDevice = this.alert.GetButton((int)DialogButtonType.Positive);
			btEditDevice.SetTag(Resource.Id.tlDevices, idDevice);
			btEditDevice.Click += EditDevice_Click;
		}

		/// <summary>
		/// Validates and saves the edit form. A blank first phone number marks the field and
		/// returns, leaving the dialog open. Otherwise it writes the changes, rebuilds the list and
		/// closes the dialog.
		/// </summary>
		void EditDevice_Click(object sender, EventArgs e)
		{
			InputMethodManager imm = (InputMethodManager)GetSystemService(Activity.InputMethodService);
			EditText etDeviceName = (EditText)alert.FindViewById(Resource.Id.etDeviceName);
			imm.HideSoftInputFromWindow(etDeviceName.WindowToken, 0);
			string deviceName = ((EditText)alert.FindViewById(Resource.Id.etDeviceName)).Text;
			string phoneNumber1 = ((EditText)alert.FindViewById(Resource.Id.etPhoneNumber1)).Text;
			// Trim makes a phone number of only spaces count as empty.
			if (phoneNumber1.Trim().Length == 0)
			{
				EditText et1 = (EditText)alert.FindViewById(Resource.Id.etPhoneNumber1);
				et1.Error = "Данное поле обязательно для заполнения";
				et1.RequestFocus();
				return;
			}
			
			string phoneNumber2 = ((EditText)alert.FindViewById(Resource.Id.etPhoneNumber2)).Text;
			string[] zoneDescription = new string[2];
			zoneDescription[0]= ((EditText)alert.FindViewById(Resource.Id.etZoneDescription1)).Text;
			zoneDescription[1] = ((EditText)alert.FindViewById(Resource.Id.etZoneDescription2)).Text;
			bool onlyAlarmSound = ((CheckBox)alert.FindViewById(Resource.Id.cbOnlyAlarmSound)).Checked;
			int idDevice = Convert.ToInt32(((Button)sender).GetTag(Resource.Id.tlDevices));
			// ShowSplash dismisses the dialog through CloseSplash before showing the progress bar.
			// The save and reload then run synchronously on the UI thread before CloseSplash hides
			// it again.
			ShowSplash();
			EditDevice(idDevice, deviceName, phoneNumber1, phoneNumber2, zoneDescription, onlyAlarmSound) ;
			LoadDeviceList();
			CloseSplash();
		}
	/// <summary>
	/// Показать диалог создания нового прибора
	/// </summary>
	private void ShowCreateDeviceDialog()
		{
			// Показываем диалог добавления нового прибора
			AlertDialog.Builder alert = new AlertDialog.Builder(this);
			// Opens the same form layout as the edit dialog, but empty and with a Create button,
			// and forces the soft keyboard up.
			alert.SetView(Resource.Layout.device_signal_configuration)
				.SetTitle("Добавление прибора")
				.SetCancelable(false)
				.SetPositiveButton("Создать", (IDialogInterfaceOnClickListener)null)
				.SetNegativeButton("Отмена", (IDialogInterfaceOnClickListener)null);
			this.alert = alert.Create();
			this.alert.Show();
			InputMethodManager imm = (InputMethodManager)GetSystemService(Activity.InputMethodService);
			// The keyboard is forced open here, so the Cancel handler hides it again explicitly.
			imm.ToggleSoftInput(ShowFlags.Forced, 0);
			Button btCancel = this.alert.GetButton((int)DialogButtonType.Negative);
			btCancel.Click += (object source, EventArgs args) =>
			{
				InputMethodManager imm2 = (InputMethodManager)GetSystemService(Activity.InputMethodService);
				EditText etDeviceName = (EditText)this.alert.FindViewById(Resource.Id.etDeviceName);
				imm2.HideSoftInputFromWindow(etDeviceName.WindowToken, 0);
				this.alert.Dismiss();
			};
			Button btCreateDevice = this.alert.GetButton((int)DialogButtonType.Positive);
			// Creation only proceeds through CreateDevice_Click, which validates before it saves.
			btCreateDevice.Click += CreateDevice_Click;
		}

		/// <summary>
		/// Closes the shared dialog through CloseSplash, then shows the progress bar. Everything
		/// before the await runs synchronously, so the caller continues once the delay starts.
		/// </summary>
		async void ShowSplash()
		{
			CloseSplash();
			ProgressBar pbLoading = (ProgressBar)FindViewById(Resource.Id.pbLoading);
			pbLoading.Visibility = ViewStates.Visible;
			await Task.Delay(1000);
		}


		/// <summary>
		/// Dismisses the shared dialog, if any, and hides the progress bar; both steps run before
		/// the await.
		/// </summary>
		async void CloseSplash()
		{
			alert?.Dismiss();
			ProgressBar pbLoading = (ProgressBar)FindViewById(Resource.Id.pbLoading);
			pbLoading.Visibility = ViewStates.Gone;
			await Task.Delay(1000);
		}
		
		/// <summary>
		/// Создание нового прибора и закрытие диалога
		/// </summary>
		private void CreateDevice_Click(object sender, EventArgs e)
		{
			// Create counterpart of EditDevice_Click. It reads the same fields, requires a
			// non-blank first phone number, then inserts the device and reloads the list.
			InputMethodManager imm = (InputMethodManager) GetSystemService(Activity.InputMethodService);
			EditText etDeviceName = (EditText) alert.FindViewById(Resource.Id.etDeviceName);
			imm.HideSoftInputFromWindow(etDeviceName.WindowToken, 0);
			string deviceName = ((EditText)alert.FindViewById(Resource.Id.etDeviceName)).Text;
			string phoneNumber1 = ((EditText)alert.FindViewById(Resource.Id.etPhoneNumber1)).Text;
			if (phoneNumber1.Trim().Length==0)
			{
				EditText et1 = (EditText)alert.FindViewById(Resource.Id.etPhoneNumber1);
				et1.Error = "Данное поле обязательно для заполнения";
				et1.RequestFocus();
				return;
			}
			string phoneNumber2 = ((EditText)alert.FindViewById(Resource.Id.etPhoneNumber2)).Text;
			string[] zoneDescription = new string[2];
			zoneDescription[0]= ((EditText)alert.FindViewById(Resource.Id.etZoneDescription1)).Text;
			zoneDescription[1] = ((EditText)alert.FindViewById(Resource.Id.etZoneDescription2)).Text;
			bool onlyAlarmSound = ((CheckBox)alert.FindViewById(Resource.Id.cbOnlyAlarmSound)).Checked;
			ShowSplash();
			CreateDevice(deviceName, phoneNumber1, phoneNumber2, zoneDescription, onlyAlarmSound);
			LoadDeviceList();
			CloseSplash();
		}

		/// <summary>
		/// Редактирование устройства в БД
		/// </summary>
		private void EditDevice(int idDevice, string deviceName, string phoneNumber1, string phoneNumber2, string[] zoneDescription, bool onlyAlarmSound)
		{
			// Updates the Device row and the names of zones 1 and 2 for an existing panel. Errors
			// are shown as a toast, and no transaction groups these updates.
			using (SQLiteDatabase db = Application.OpenOrCreateDatabase(GetString(Resource.String.DB_name), FileCreationMode.Private, null))
			{
			try
			{
				// Параметры прибора
				using (ContentValues cv = new ContentValues())
				{
					cv.Put("PhoneNumber1", phoneNumber1); 
					cv.Put("PhoneNumber2", phoneNumber2); 
					// The flag is stored as "1" or "0"; the edit dialog reads it back with GetInt
					// and Convert.ToBoolean, so any nonzero value shows as checked.
					cv.Put("PlayOnlyAlarmSound", onlyAlarmSound ? "1" : "0"); 
					cv.Put("Name", deviceName);
					db.Update("Device", cv, "ID=?", new[] { idDevice.ToString() });
					// Index i fills zone Number i + 1, so the array must hold two entries. A
					// missing Zone row means that update changes nothing.
					for (int i = 0; i <= 1; i++)
					{
						// Параметры зоны
						using (ContentValues cv2 = new ContentValues())
						{
							cv2.Put("Name", zoneDescription[i]);
							db.Update("Zone", cv2, "IDDevice=? AND Number=?", new[] { idDevice.ToString(), (i + 1).ToString() });
						};
					}
				}
			}
			catch (Exception exception) // Вывод ошибок
			{
				string message = string.Format(
					"Failed to edit device from the database - reason = {0}",
					exception.Message);
				Toast.MakeText(ApplicationContext, message, ToastLength.Long).Show();
			}
			}
		}

		/// <summary>
		/// Inserts a new Device row with Type 1 and then two Zone rows numbered 1 and 2. Errors are
		/// shown as a toast.
		/// </summary>
		private void CreateDevice(string deviceName, string phoneNumber1, string phoneNumber2, string[] zoneDescription,bool onlyAlarmSound)
		{
			using (SQLiteDatabase db = Application.OpenOrCreateDatabase(GetString(Resource.String.DB_name), FileCreationMode.Private, null))
			{
			try
			{
				// Параметры прибора
				ContentValues cv = new ContentValues();
				cv.Put("Name", deviceName);
				cv.Put("Type", 1);
				cv.Put("PhoneNumber1", phoneNumber1);
				cv.Put("PhoneNumber2", phoneNumber2);
				cv.Put("PlayOnlyAlarmSound", onlyAlarmSound?"1":"0");
				// SQLiteDatabase.Insert returns −1 on failure, so the zones are inserted only when
				// the device row was created.
				long rowid = db.Insert("Device", null, cv);
				if (rowid>0)
				{
					for (int i = 0; i <= 1; i++)
					{
						// Параметры зоны
						cv = new ContentValues();
						// The zones are linked to the device through the row ID returned by the
						// insert.
						cv.Put("IDDevice", rowid);
						cv.Put("Name", zoneDescription[i]);
						cv.Put("Number", i+1);
						cv.Put("Type", 1);
						db.Insert("Zone", null, cv);
					};
				}
			}
			catch (Exception exception) // Вывод ошибок
			{
				string message = string.Format(
					"Failed to create device from the database - reason = {0}",
					exception.Message);
				Toast.MakeText(ApplicationContext, message, ToastLength.Long).Show();
			}
			}
		}

	}
}
