/*
 * Drives the app through its panel list and add, edit and delete dialogs, checking the screen text
 * returned by Start and Run against the rows the Rows helper reads back from the database. Each
 * test starts the app, seeds panels with AddPanel, then issues commands such as "type", "tap" and
 * "menu". The expected screen, the database rows and the switch state show what each action must
 * change and what it must leave alone.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Android.Graphics;
using Android.Runtime;
using Android.Widget;
using Xunit;

namespace GSMPanel.Tests
{
	public class PanelTests : AppTest
	{
		/// <summary>
		/// Collects the word after each "ImageView " in screen order and joins them with spaces, so
		/// a screen holding "ImageView ic_menu" and later "ImageView ic_door" gives "ic_menu
		/// ic_door".
		/// </summary>
		static string Images(string screen) => string.Join(" ", Regex.Matches(screen, @"ImageView (\w+)").Select(m => m.Groups[1].Value));

		[Fact]
		public void TheListShowsEachPanelsZoneAndStateIcons()
		{
			Start();
			AddPanel("Дом", "+79001234567");
			AddPanel("Дача", "+79007654321");
			// Stored states are written directly so that the icons depend only on stored values;
			// zones 1 and 2 belong to the first panel and zone 3 to the second.
			Rows("UPDATE Device SET State=7 WHERE ID=1; UPDATE Device SET State=12 WHERE ID=2;"
				+ "UPDATE Zone SET State=3 WHERE ID=1; UPDATE Zone SET State=5 WHERE ID=2; UPDATE Zone SET State=1 WHERE ID=3;");

			// Restarting makes the list read the states written above; each row then shows six
			// images, the menu button first.
			string screen = Start();

			Assert.Matches("TextView \"Дом\"(.|\n)*TextView \"Дача\"", screen);
			Assert.Equal("ic_menu ic_zsignal ic_zfire ic_door ic_battery_low ic_power_off "
				+ "ic_menu ic_zarmed ic_zdisarmed ic_door_closed ic_battery ic_power_on", Images(screen));
		}

		[Fact]
		public void AddingAPanelNeedsPhone1AndStoresItWithTwoZones()
		{
			Start();
			// Only the name is filled, so creating is refused: phone 1 shows the required-field
			// error, the dialog stays open and no device row is written.
			string screen = Run("type etDeviceName Дом", "tap Создать");
			Assert.Contains("EditText etPhoneNumber1 \"\" error: Данное поле обязательно для заполнения", screen);
			Assert.Contains("-- dialog: Добавление прибора", screen);
			Assert.Empty(Rows("SELECT * FROM Device"));

			screen = Run("type etPhoneNumber1 +79001234567", "type etPhoneNumber2 +79001234568", "type etZoneDescription1 Дверь",
				"type etZoneDescription2 Окна", "tap cbOnlyAlarmSound", "tap Создать");

			Assert.DoesNotContain("dialog", screen);
			Assert.Contains("TextView \"Дом\"", screen);
			// SQLite integers come back as long; the last column is 1 because cbOnlyAlarmSound was
			// tapped.
			Assert.Equal(new object[] { 1L, "Дом", 1L, "+79001234567", "+79001234568", 1L }, Rows("SELECT ID, Name, Type, PhoneNumber1, PhoneNumber2, PlayOnlyAlarmSound FROM Device").Single());
			Assert.Equal(new[] { "1 1 Дверь", "1 2 Окна" }, Rows("SELECT IDDevice, Number, Name FROM Zone ORDER BY Number").Select(r => string.Join(" ", r)));

			// Cancelling the add dialog opened from the menu must close it without adding a second
			// device.
			screen = Run("menu", "tap Добавить прибор", "tap Отмена");
			Assert.DoesNotContain("dialog", screen);
			Assert.Single(Rows("SELECT * FROM Device"));
		}

		[Fact]
		public void EditingAPanelFillsTheDialogAndSavesIt()
		{
			Start();
			AddPanel("Дом", "+79001234567", "Дверь", "Окна");

			// A bare "ic_menu" targets the first row; a later row is addressed as "ic_menu#2".
			string screen = Run("tap ic_menu", "tap Редактировать");
			Assert.Contains("-- dialog: Редактирование прибора", screen);
			Assert.Contains("EditText etDeviceName \"Дом\"", screen);
			Assert.Contains("EditText etPhoneNumber1 \"+79001234567\"", screen);
			Assert.Contains("EditText etZoneDescription2 \"Окна\"", screen);
			// "[ ]" is an unchecked box, since AddPanel left the sound flag off.
			Assert.Contains("CheckBox cbOnlyAlarmSound \"Звук только при тревоге\" [ ]", screen);

			// Typing nothing clears phone 1, so saving must fail with the same required-field
			// error.
			screen = Run("type etPhoneNumber1 ", "tap Сохранить");
			Assert.Contains("error: Данное поле обязательно для заполнения", screen);

			screen = Run("type etDeviceName Склад", "type etPhoneNumber1 +79005550000", "type etZoneDescription1 Ворота", "tap cbOnlyAlarmSound", "tap Сохранить");

			Assert.DoesNotContain("dialog", screen);
			Assert.Contains("TextView \"Склад\"", screen);
			Assert.Equal(new object[] { "Склад", "+79005550000", 1L }, Rows("SELECT Name, PhoneNumber1, PlayOnlyAlarmSound FROM Device").Single());
			// Only zone 1 was retyped, so zone 2 keeps its earlier name.
			Assert.Equal(new object[] { "Ворота", "Окна" }, Rows("SELECT Name FROM Zone ORDER BY Number").Select(r => r[0]));
		}

		[Fact]
		public void DeletingAPanelNeedsConfirmingAndTakesItsEvents()
		{
			Start();
			AddPanel("Дом", "+79001234567");
			AddPanel("Дача", "+79007654321");
			// Asking each panel for its balance gives both devices events, so the delete below can
			// be seen taking only its own.
			Run("tap ic_menu", "tap Баланс", "tap ic_menu#2", "tap Баланс");

			string screen = Run("tap ic_menu", "tap Удалить");
			Assert.Contains("Вы действительно хотите удалить прибор?", screen);
			// Answering no must keep the panel in the list.
			screen = Run("tap Нет");
			Assert.Contains("TextView \"Дом\"", screen);

			screen = Run("tap ic_menu", "tap Удалить", "tap Да");

			Assert.DoesNotContain("dialog", screen);
			Assert.DoesNotContain("Дом", screen);
			Assert.Contains("TextView \"Дача\"", screen);
			Assert.Equal(new object[] { 2L }, Rows("SELECT ID FROM Device").Select(r => r[0]));
			Assert.Equal(new object[] { 2L }, Rows("SELECT IDDevice FROM Event").Select(r => r[0]));
		}

		[Fact]
		public void TheSwitchKeepsTheScreenOnWhileChecked()
		{
			Start();
			AddPanel("Дом", "+79001234567");
			// The switch is fetched before tapping so that its KeepScreenOn flag and thumb colour
			// filter can be read after each tap.
			var sm = Host.Top.FindViewById<Switch>(Resource.Id.sm);

			Run("tap sm");
			Assert.True(sm.KeepScreenOn);
			// Checked gives the dark blue thumb; unchecked below gives gray.
			Assert.Equal(Color.ParseColor("#2F4F6F"), sm.ThumbDrawable.ColorFilter);

			Run("tap sm");
			Assert.False(sm.KeepScreenOn);
			Assert.Equal(Color.Gray, sm.ThumbDrawable.ColorFilter);
		}
	}
}
