/*
 * Checks Event.Parse, which turns a panel's SMS text into events with a type, zone and component;
 * Event.Save, which sets and clears bits of Device.State and moves Zone.State; and the log's
 * colours for SMS delivered through the launcher. Every test starts on a fresh phone with one
 * panel whose zones are Дверь and Окна.
 */
using System;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Runtime;
using Android.Widget;
using Xunit;

namespace GSMPanel.Tests
{
	/// <summary>Event.Parse and Event.Save as the service calls them, on a panel added through its dialog.</summary>
	public class EventRuleTests : AppTest
	{
		public EventRuleTests()
		{
			Start();
			AddPanel("Дом", "+79001234567", "Дверь", "Окна");
		}

		/// <summary>
		/// Each event prints as type, zone and component, trimmed so that an empty component leaves
		/// just the type and zone.
		/// </summary>
		static string Parse(string message) => string.Join(" | ", Event.Parse(message, "+79001234567", 7, DateTime.Now, 1, Application.Context)
			.Select(e => e.TypeEvent + " " + e.IDZone + " " + e.Component).Select(s => s.Trim()));

		[Fact]
		public void ParseReadsZonesComponentsAndLists()
		{
			// The contact lets the number in the later disarm resolve to a name, while an unknown
			// number leaves the name empty.
			Run("contact Иван Петров +79005550000");

			Assert.Equal("Armed 1 Ключём №5 | Armed 2 Ключём №5", Parse("Взята на охрану зоны 1,2 ключ 5"));
			Assert.Equal("Disarmed 1 Брелком №3", Parse("Снята с охраны брелком 3"));
			Assert.Equal("EmergencyCall 2 Брелком №4", Parse("Тревога зоны 2 брелока 4"));
			Assert.Equal("Disarmed 1 С телефона Иван Петров (+79005550000)", Parse("Снята с охраны номером +79005550000"));
			Assert.Equal("Disarmed 1 С телефона  (+79001112233)", Parse("Снята с охраны номером +79001112233"));
			Assert.Equal("Armed 1 | Alarm 2", Parse("Статус: зона1;на охране;зона2;тревога"));
			Assert.Equal("MainPowerOff 0 | BackUpPowerFailure 0 | Norm12V 0 | FailureAlertLine 0 | CaseOpen 0", Parse("Питание: ип нет; акб разряжен; 12в норма; ло неисправность; корпус открыт"));
			// Debt reads as a negative balance: задолженность 150 gives -150.
			Assert.Equal("Balance 0 Баланс -150", Parse("Баланс: задолженность 150 р"));
			Assert.Equal("Balance 0 Баланс 42", Parse("Баланс: 42 р"));
			Assert.Equal("Alarm 2 | BackUpPowerFailure 0", Parse("Тревога зоны 2 рб"));
			Assert.Equal("", Parse("Добрый день, как дела"));
			Assert.Equal("", Parse("Тревога зоны x"));
		}

		[Fact]
		public void SaveSetsAndClearsTheStateBits()
		{
			long Save(Event.EventType type, int zone = 0) => new Event(1, zone, 0, type, 0, DateTime.Now, 1, "", Application.Context).Save(Application.Context);
			long State() => (long)Value("SELECT State FROM Device");
			var faults = new[] { Event.EventType.CaseOpen, Event.EventType.MainPowerOff, Event.EventType.BackUpPowerOff, Event.EventType.BackUpPowerFailure, Event.EventType.UnRegistrationSIM, Event.EventType.FailureAlertLine, Event.EventType.Failure12V };
			var norms = new[] { Event.EventType.CaseClosed, Event.EventType.MainPowerNorm, Event.EventType.BackUpPowerNorm, Event.EventType.RegistrationSIM, Event.EventType.NormAlertLine, Event.EventType.Norm12V };

			foreach (var fault in faults)
				Save(fault);
			// Seven faults give 127, which is 2^7 - 1, so each fault owns its own bit.
			Assert.Equal(127L, State());
			Save(Event.EventType.Balance);
			Assert.Equal(127L, State());
			// BackUpPowerNorm takes 124 to 112, clearing two bits at once, so six norms clear all
			// seven fault bits.
			var left = new[] { 126L, 124L, 112L, 96L, 64L, 0L };
			for (int i = 0; i < norms.Length; i++)
			{
				Save(norms[i]);
				Assert.Equal(left[i], State());
			}

			Save(Event.EventType.Fire, 2);
			Save(Event.EventType.UserCommand, 2);
			Assert.Equal(5L, Value("SELECT State FROM Zone WHERE ID=2"));
			// 16 events: 7 faults, the balance, 6 norms and the 2 zone events.
			Assert.Equal(16L, Value("SELECT COUNT(*) FROM Event"));
		}

		[Fact]
		public void TheLogShowsAlarmsBlueAndFiresRed()
		{
			Run("sms +79001234567 Тревога зоны 1", "sms +79001234567 Пожар зоны 2", "sms +79001234567 Взята на охрану");
			// TimeStamp = ID makes the log order follow arrival: alarm, fire, arming.
			Rows("UPDATE Event SET TimeStamp = ID");
			Run("tap ic_menu", "tap Журнал событий");

			var rows = ((GridView)Host.Top.FindViewById(Resource.Id.gridView)).Children.Cast<LinearLayout>().ToList();
			Assert.Equal(new[] { Color.Blue, Color.Red, Color.Black }, rows.Select(r => ((TextView)r.Children[1]).TextColor.Value));
			// Every cell of a row takes its first cell's colour.
			Assert.All(rows, r => Assert.All(r.Children.Cast<TextView>(), t => Assert.Equal(((TextView)r.Children[0]).TextColor, t.TextColor)));
		}
	}
}
