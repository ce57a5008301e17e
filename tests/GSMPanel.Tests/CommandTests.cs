/*
 * Drives the app through launcher commands, checking that the popup offers arm and disarm commands
 * by the zone states written straight into the database, the SMS and Event row each command
 * yields, the panel menu's balance and state requests, and the event log's order and colours.
 */
using System.Linq;
using Android.Runtime;
using Android.Widget;
using Xunit;

namespace GSMPanel.Tests
{
	public class CommandTests : AppTest
	{
		[Fact]
		public void ThePopupOffersWhatTheZoneStatesAllowAndSendsTheCommand()
		{
			Start();
			AddPanel("Дом", "+79001234567");
			AddPanel("Дача", "+79007654321");

			string screen = Run("tap Дача");
			Assert.Contains("-- menu: Снять с охраны все зоны | Взять на охрану все зоны | Снять с охраны зону 1 | Взять на охрану зону 1 | Снять с охраны зону 2 | Взять на охрану зону 2", screen);
			screen = Run("tap Взять на охрану зону 1");
			Assert.Contains("toast: Команда отправлена", screen);
			Assert.Contains("sms to +79007654321: 1 ВЗЯТЬ", screen);
			// Zone 1 of the second panel is zone row 3, after Дом's two zone rows.
			Assert.Equal(new object[] { 2L, 3L, 25L, "Постановка на охрану" }, Rows("SELECT IDDevice, IDZone, Type, Component FROM Event").Single());

			Rows("UPDATE Zone SET State=1 WHERE ID=1; UPDATE Zone SET State=2 WHERE ID=2;");
			Assert.Contains("-- menu: Снять с охраны зону 1 | Взять на охрану зону 2\n", Run("tap Дом"));

			Rows("UPDATE Zone SET State=3 WHERE ID=1; UPDATE Zone SET State=5 WHERE ID=2;");
			// back first closes the popup left open by the previous tap.
			Assert.Contains("-- menu: Снять с охраны все зоны | Снять с охраны зону 1 | Снять с охраны зону 2\n", Run("back", "tap Дом"));
			screen = Run("tap Снять с охраны все зоны");
			Assert.Contains("sms to +79001234567: СНЯТЬ", screen);
			// Event 2 is the disarm-all command, stored with zone 0.
			Assert.Equal(new object[] { 1L, 0L, "Снятие с охраны\r\nВсе зоны" }, Rows("SELECT IDDevice, IDZone, Component FROM Event WHERE ID=2").Single());

			Rows("UPDATE Zone SET State=2 WHERE IDDevice=1;");
			Assert.Contains("-- menu: Взять на охрану все зоны | Взять на охрану зону 1 | Взять на охрану зону 2\n", Run("tap Дом"));
		}

		[Fact]
		public void ThePanelMenuAsksForTheBalanceAndTheState()
		{
			Start();
			AddPanel("Дом", "+79001234567");

			Assert.Contains("sms to +79001234567: СЧЕТ", Run("tap ic_menu", "tap Баланс"));
			Assert.Contains("sms to +79001234567: СОСТОЯНИЕ", Run("tap ic_menu", "tap Состояние"));
			Assert.Equal(new[] { "1 0 25 Запрос баланса", "1 0 25 Запрос состояния" }, Rows("SELECT IDDevice, IDZone, Type, Component FROM Event ORDER BY ID").Select(r => string.Join(" ", r)));
		}

		[Fact]
		public void TheEventLogListsThePanelsEventsOldestFirst()
		{
			Start();
			AddPanel("Дом", "+79001234567", "Дверь", "Окна");
			AddPanel("Дача", "+79007654321");
			// Gives Дом an arming of zone 2 and a balance request, and gives Дача, through the
			// second ic_menu, a state request.
			Run("tap Дом", "tap Взять на охрану зону 2", "tap ic_menu", "tap Баланс", "tap ic_menu#2", "tap Состояние");
			// 10 - ID turns IDs 1, 2, 3 into timestamps 9, 8, 7, so the balance request (ID 2) is
			// the older of Дом's events and must be listed first.
			Rows("UPDATE Event SET TimeStamp = 10 - ID;");

			string screen = Run("tap ic_menu", "tap Журнал событий");

			Assert.Contains("== EventActivity: Журнал событий", screen);
			Assert.Contains("TextView textViewDate \"Дата события\" on #FFF2B16F", screen);
			// Zone 0 leaves the zone cell empty, hence the double space below.
			var rows = ((GridView)Host.Top.FindViewById(Resource.Id.gridView)).Children.Select(row => ((LinearLayout)row).Children.Cast<TextView>().ToList()).ToList();
			Assert.Equal(new[] { "Команда  Запрос баланса", "Команда Окна Постановка на охрану" }, rows.Select(r => string.Join(" ", r.Skip(1).Select(t => t.Text))));
			Assert.Equal(Resource.Drawable.metal_device, rows[0][0].Background);
			Assert.Equal(Android.Graphics.Color.White, rows[1][0].Background);
			Assert.Equal(1, ((GridView)Host.Top.FindViewById(Resource.Id.gridView)).SelectedItemPosition);

			screen = Run("back");
			Assert.Contains("== MainActivity", screen);
			// Back finished EventActivity, leaving MainActivity alone on the stack.
			Assert.IsType<MainActivity>(Assert.Single(Host.Stack));
		}
	}
}
