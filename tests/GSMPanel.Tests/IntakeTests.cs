/*
 * Checks the SMS intake end to end: a text from a known panel's number is stored, turned into an
 * event and a zone state, raised as a notification and redrawn on screen, while a text from an
 * unknown number leaves no notification and no stored message.
 */
using System.Linq;
using Xunit;

namespace GSMPanel.Tests
{
	public class IntakeTests : AppTest
	{
		[Fact]
		public void APanelsSmsBecomesEventsStatesNotificationsAndAFreshScreen()
		{
			Start();
			AddPanel("Дом", "+79001234567", "Дверь", "Окна");

			string screen = Run("sms +79001234567 Тревога зоны 2");
			Assert.Contains("notification (alarm): Дом: Тревога", screen);
			Assert.Contains("ImageView ic_zdisarmed\n          ImageView ic_zsignal", screen);
			Assert.Equal(new object[] { 1L, "Тревога зоны 2", "+79001234567", 1L }, Rows("SELECT ID, Text, Address, OriginalID FROM OriginalMessage").Single());
			// The event and zone 2's stored state share type 3, and the event points back to
			// message 1.
			Assert.Equal(new object[] { 1L, 2L, 3L, 1L }, Rows("SELECT IDDevice, IDZone, Type, IDMessage FROM Event").Single());
			Assert.Equal(3L, Value("SELECT State FROM Zone WHERE ID=2"));

			screen = Run("sms +79001234567 Прибор открыт");
			Assert.Contains("notification (event): Дом: Корпус открыт", screen);
			Assert.Contains("ImageView ic_door\n", screen);

			screen = Run("sms +79005550000 Тревога зоны 1");
			Assert.DoesNotContain("notification", screen);
			Assert.Equal(2L, Value("SELECT COUNT(*) FROM OriginalMessage"));

			// After a restart both events must still be there, read back from storage.
			Start();
			Assert.Equal(2L, Value("SELECT COUNT(*) FROM Event"));

			// With only alarm sound wanted, a non-alarm text gives no notification, while an alarm
			// text still does.
			Rows("UPDATE Device SET PlayOnlyAlarmSound=1");
			Assert.DoesNotContain("notification", Run("sms +79001234567 Прибор закрыт"));
			// One text yields two events; the open event log lists both and shows no
			// DateTime.MinValue date.
			screen = Run("tap ic_menu", "tap Журнал событий", "sms +79001234567 Пожар зоны 1 замените батарею");
			Assert.Contains("notification (alarm): Дом: Пожар", screen);
			Assert.DoesNotContain("notification (event)", screen);
			Assert.Contains("TextView textViewName \"Пожар\"", screen);
			Assert.Contains("TextView textViewName \"Батарея разряжена\"", screen);
			Assert.DoesNotContain("01.01.0001", screen);
		}
	}
}
