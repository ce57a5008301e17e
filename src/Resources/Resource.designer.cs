// The resource ids of Resources/: made from the R.java that aapt generates from that folder, with the
// file names in their own case, as the Xamarin build writes this class.
namespace GSMPanel
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int TitleBar = 0x7f020012;
			public const int ic_battery = 0x7f020000;
			public const int ic_battery_full = 0x7f020001;
			public const int ic_battery_low = 0x7f020002;
			public const int ic_door = 0x7f020003;
			public const int ic_door_closed = 0x7f020004;
			public const int ic_logo = 0x7f020005;
			public const int ic_menu = 0x7f020006;
			public const int ic_power_off = 0x7f020007;
			public const int ic_power_on = 0x7f020008;
			public const int ic_zarmed = 0x7f020009;
			public const int ic_zdisarmed = 0x7f02000a;
			public const int ic_zemergencycall = 0x7f02000b;
			public const int ic_zfire = 0x7f02000c;
			public const int ic_znotarmed = 0x7f02000d;
			public const int ic_zsignal = 0x7f02000e;
			public const int ic_zwarning = 0x7f02000f;
			public const int metal_device = 0x7f020010;
			public const int rndDevice = 0x7f020011;
		}
		public partial class Id
		{
			public const int cbOnlyAlarmSound = 0x7f090005;
			public const int etDeviceName = 0x7f090000;
			public const int etPhoneNumber1 = 0x7f090001;
			public const int etPhoneNumber2 = 0x7f090002;
			public const int etZoneDescription1 = 0x7f090003;
			public const int etZoneDescription2 = 0x7f090004;
			public const int gridView = 0x7f09000e;
			public const int gridViewHeader = 0x7f09000d;
			public const int miAddDevice = 0x7f090014;
			public const int miBalance = 0x7f090012;
			public const int miDeleteDevice = 0x7f090010;
			public const int miEditDevice = 0x7f09000f;
			public const int miEvents = 0x7f090011;
			public const int miState = 0x7f090013;
			public const int pbLoading = 0x7f090007;
			public const int sm = 0x7f090006;
			public const int textViewComponent = 0x7f09000c;
			public const int textViewDate = 0x7f090009;
			public const int textViewName = 0x7f09000a;
			public const int textViewZone = 0x7f09000b;
			public const int tlDevices = 0x7f090008;
		}
		public partial class Layout
		{
			public const int device_signal_configuration = 0x7f040000;
			public const int devices = 0x7f040001;
			public const int EventItemView = 0x7f040002;
			public const int EventView = 0x7f040003;
		}
		public partial class Menu
		{
			public const int CommandMenu = 0x7f080000;
			public const int DeviceMenu = 0x7f080001;
			public const int SettingsMenu = 0x7f080002;
		}
		public partial class Mipmap
		{
			public const int logo = 0x7f030000;
		}
		public partial class Raw
		{
			public const int Alarm = 0x7f050000;
			public const int Tritone = 0x7f050001;
		}
		public partial class String
		{
			public const int DB_name = 0x7f060000;
			public const int group_notification_alarmes = 0x7f060002;
			public const int group_notification_alarmes_description = 0x7f060003;
			public const int group_notification_others = 0x7f060006;
			public const int group_notification_others_description = 0x7f060007;
			public const int is_alarm_notification_channel_id = 0x7f060004;
			public const int is_alarm_notification_channel_name = 0x7f060005;
			public const int is_others_notification_channel_id = 0x7f060008;
			public const int is_others_notification_channel_name = 0x7f060009;
			public const int title_panel = 0x7f060001;
		}
		public partial class Style
		{
			public const int RoundedEditText = 0x7f070000;
			public const int Theme_Splash = 0x7f070001;
		}
	}
}
