/*
 * Turns a device's text message into one or more Event objects and stores them. Parse finds the
 * sending device by phone number in the app's SQLite database, lowercases the text and takes its
 * event type from the first keyword branch that matches. Helpers then pull out the zone numbers
 * and the key, fob or phone that acted, and each extra zone or status pair becomes its own copy of
 * the event. Save inserts an event row, then updates either the zone's state or the device's
 * failure bits. Every lookup opens the database named by the DB_name string resource.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Database;
using Android.Database.Sqlite;

namespace GSMPanel
{
    public class Event
    {
        /// <summary>
        /// Members after None take consecutive values from 1 in declaration order. Save writes that
        /// number into the Event.Type and Zone.State columns, so inserting or reordering members
        /// changes the meaning of rows already stored.
        /// </summary>
        public enum EventType
        {
            [Description("Неизвестное событие")]
            None = 0,
            [Description("Взята на охрану")]
            Armed,
            [Description("Снята с охраны")]
            Disarmed,
            [Description("Тревога")]
            Alarm,
            [Description("Нарушение в охранной зоне")]
            Trespassing,
            [Description("Пожар")]
            Fire,
            [Description("Внимание в пожарной зоне")]
            Warning,
            [Description("Неисправность")]
            Failure,
            [Description("Реле включено")]
            RelayOn,
            [Description("Реле выключено")]
            RelayOff,
            [Description("Корпус открыт")]
            CaseOpen,
            [Description("Корпус закрыт")]
            CaseClosed,
            [Description("Внешнее питание в норме")]
            MainPowerNorm,
            [Description("Внешнее питание выключено")]
            MainPowerOff,
            [Description("Батарея в норме")]
            BackUpPowerNorm,
            [Description("Батарея отсутствует")]
            BackUpPowerOff,
            [Description("Батарея разряжена")]
            BackUpPowerFailure,
            [Description("Старт прибора")]
            StartDevice,
            [Description("Вызов наряда")]
            EmergencyCall,
            [Description("Неисправность +12В")]
            Failure12V,
            [Description("Норма +12В")]
            Norm12V,
            [Description("Регистрация SIM")]
            RegistrationSIM,
            [Description("Нет регистрация SIM")]
            UnRegistrationSIM,
            [Description("Неисправность линии оповещения")]
            FailureAlertLine,
            [Description("Линия оповещения в норме")]
            NormAlertLine,
            [Description("Команда")]
            UserCommand,
            [Description("Баланс")]
            Balance
        }

        public int IDEvent { get; set; }
        public int IDDevice { get; set; }
        /// <summary>
        /// Zone row ID, or 0 when the event has no zone; Save uses 0 to decide that the event
        /// updates the device's failure bits instead of a zone state.
        /// </summary>
        public int IDZone { get; set; }
        public int IDRelay { get; set; }
        public string Component { get; set; }
        public long IDMessage { get; set; }
        public EventType TypeEvent { get; set; }
        /// <summary>
        /// Save stores this as text in dd.MM.yyyy HH:mm:ss form, both in the event row and as the
        /// zone or device TimeState.
        /// </summary>
        public DateTime EventTime { get; set; }
        /// <summary>
        /// Stored as given in the TimeStamp column; Parse copies it unchanged onto every event it
        /// builds from one message.
        /// </summary>
        public long TimeStamp { get; set; }

        /// <summary>
        /// True for Alarm and for EmergencyCall, so a key-fob alarm or a 'сработала' message counts
        /// as an alarm too.
        /// </summary>
        public bool IsAlarm
        {
            get
            {
                if ((TypeEvent != EventType.Alarm) && (TypeEvent != EventType.EmergencyCall))
                    return false;
                return true;
            }
        }

        public bool IsFire
        {
            get
            {
                if (TypeEvent != EventType.Fire)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Only code in this class sets it: Parse reads it from the device row, the full
        /// constructor sets it to true, and the empty constructor leaves it false.
        /// </summary>
        public bool PlayOnlyAlarmSound { get; private set; }
        public string DeviceName { get; set; }

        /// <summary>
        /// Builds one event directly, without parsing. It looks up only the device name in the
        /// database and sets PlayOnlyAlarmSound to true whatever the device row holds.
        /// </summary>
        public Event(int IDDevice, int IDZone, int IDRelay, EventType typeEvent, long idMessage, DateTime eventTime, long timeStamp, string component, Context context )
        {
            IDMessage = idMessage;
            this.IDDevice = IDDevice;
            PlayOnlyAlarmSound = true;
            DeviceName = GetDeviceName(IDDevice, context);
            EventTime = eventTime;
            TimeStamp = timeStamp;
            TypeEvent = typeEvent;
            Component = component;
            this.IDZone = IDZone;
            this.IDRelay = IDRelay;
        }

        /// <summary>
        /// Leaves every field at its default (type None, IDs 0, strings null); Parse fills such
        /// instances field by field.
        /// </summary>
        public Event()
        {
        }

        //Парсер события
        public static Event[] Parse(string message, string address, long idMessage, DateTime eventTime, long timeStamp, Context context )
        {
            // result collects the events to return; nextResult holds the extra events for further
            // zones or a battery notice, which are appended after the main event at the end.
            Event[] result = new Event[0];
            Event[] nextResult = new Event[0];

            // Any exception inside, such as a zone number that is not a byte, is swallowed. Parse
            // then returns result as it stands at that moment, which can be partial or empty.
            try
            {
                // res is the template: the fields set below are shared by every event built from
                // this message.
                Event res = new Event(); //промежуточный результат
                res.IDMessage = idMessage;
                // 0 when no device has this address as PhoneNumber1 or PhoneNumber2; parsing goes
                // on with that ID.
                res.IDDevice = GetDeviceID(address, context);
                res.PlayOnlyAlarmSound = IsPlayOnlyAlarm(res.IDDevice, context);
                res.DeviceName = GetDeviceName(res.IDDevice, context);
                res.EventTime = eventTime;
                res.TimeStamp = timeStamp;

                // Every keyword below is lowercase, so matching ignores the case of the incoming
                // text.
                message = message.ToLower();

                // Branches are tried in order and only the first match applies, so the order
                // decides the type of a text holding several keywords. The arm, disarm, alarm,
                // warning and fire branches skip texts naming зона1 or зона2, leaving them to
                // later branches, among them the per-zone status branch.
                if ((message.Contains("взят") || message.Contains("поставлен")) && !message.Contains("зона1") && !message.Contains("зона2"))
                {
                    res.TypeEvent = Event.EventType.Armed;
                    // The component is taken before the zones are split out, because
                    // SubstractZones copies res.Component onto each extra zone event.
                    res.Component = SubstractComponent(message);
                    nextResult = SubstractZones(message, res, context);
                }
                else if (message.Contains("снят") && !message.Contains("зона1") && !message.Contains("зона2"))
                {
                    res.TypeEvent = Event.EventType.Disarmed;
                    res.Component = SubstractComponent( message );
                    nextResult = SubstractZones(message, res, context);
                }
                else if (message.Contains("тревога") && !message.Contains("зона1") && !message.Contains("зона2"))
                {
                    res.TypeEvent = Event.EventType.Alarm;
                    // A fob alarm becomes an emergency call and records which fob raised it; a
                    // plain alarm keeps no component.
                    if (message.Contains("брелока"))
                    {
                        res.TypeEvent = Event.EventType.EmergencyCall;
                        res.Component = SubstractComponent(message);
                    }
                    nextResult = SubstractZones(message, res, context);
                }
                else if (message.Contains("внимание") && !message.Contains("зона1") && !message.Contains("зона2"))
                {
                    res.TypeEvent = Event.EventType.Warning;
                    nextResult = SubstractZones(message, res, context);
                }
                else if (message.Contains("сработала"))
                {
                    // 'сработала' also yields EmergencyCall, but with no component.
                    res.TypeEvent = Event.EventType.EmergencyCall;
                    nextResult = SubstractZones(message, res, context);
                }
                else if (message.Contains("нарушение"))
                {
                    res.TypeEvent = Event.EventType.Trespassing;
                    nextResult = SubstractZones(message, res, context);
                }
                else if (message.Contains("неисправность в зоне"))
                {
                    // Only the exact phrase 'неисправность в зоне' gives a zone failure; other
                    // failure texts go on to the +12, alert-line or summary branches.
                    res.TypeEvent = Event.EventType.Failure;
                    nextResult = SubstractZones(message, res, context);
                }
                else if (message.Contains("пожар") && !message.Contains("зона1") && !message.Contains("зона2"))
                {
                    res.TypeEvent = Event.EventType.Fire;
                    nextResult = SubstractZones(message, res, context);
                }
                else if (message.Contains("реле включено"))
                {
                    res.TypeEvent = Event.EventType.RelayOn;
                    // Relay events always resolve relay number 1 of the sending device; the zone
                    // stays 0.
                    res.IDRelay = GetRelayID(1, context, res.IDDevice);
                }
                else if (message.Contains("реле выключено"))
                {
                    res.TypeEvent = Event.EventType.RelayOff;
                    res.IDRelay = GetRelayID(1, context, res.IDDevice);
                }
                else if ( message.Contains("прибор открыт") )
                {
                    res.TypeEvent = Event.EventType.CaseOpen;
                }
                else if (message.Contains("прибор закрыт"))
                {
                    res.TypeEvent = Event.EventType.CaseClosed;
                }
                else if (message.Contains("внешний ип включен"))
                {
                    res.TypeEvent = Event.EventType.MainPowerNorm;
                }
                else if (message.Contains("внешний ип выключен"))
                {
                    res.TypeEvent = Event.EventType.MainPowerOff;
                }
                else if (message.Contains("аккумулятор в норме"))
                {
                    res.TypeEvent = Event.EventType.BackUpPowerNorm;
                }
                else if (message.Contains("аккумулятор отсутствует") || message.Contains("аккумулятора нет"))
                {
                    // Both wordings of a missing battery map to BackUpPowerOff.
                    res.TypeEvent = Event.EventType.BackUpPowerOff;
                }
                else if (message.Contains("аккумулятор разряжен"))
                {
                    res.TypeEvent = Event.EventType.BackUpPowerFailure;
                }
                else if (message.Contains("прибор включен") || message.Contains("1)"))
                {
                    // A bare '1)' anywhere in the text also counts as a device start, so no later
                    // branch sees a text containing it.
                    res.TypeEvent = Event.EventType.StartDevice;
                }
                else if (message.Contains("разряд бат"))
                {
                    // 'разряд бат' is a second wording of a low battery, checked after the other
                    // battery phrases.
                    res.TypeEvent = Event.EventType.BackUpPowerFailure;
                }
                else if (message.Contains("+12"))
                {
                    // If a +12 text has neither failure nor norm wording, the type stays None and
                    // Parse returns an empty array.
                    if (message.Contains("неисправность"))
                    {
                        res.TypeEvent = Event.EventType.Failure12V;
                    }
                    else if (message.Contains("в норме"))
                    {
                        res.TypeEvent = Event.EventType.Norm12V;
                    }
                }
                else if (message.Contains("регистрация"))
                {
                    // 'нет регистрации' does not contain 'регистрация' because the endings differ,
                    // so that text is not caught here and reaches the next branch.
                    res.TypeEvent = Event.EventType.RegistrationSIM;
                    res.Component = SubstractComponent(message);
                }
                else if (message.Contains("нет регистрации"))
                {
                    res.TypeEvent = Event.EventType.UnRegistrationSIM;
                    // The component comes from the 'sim' keyword; for example 'нет регистрации
                    // sim1' gives 'SIM1'.
                    res.Component = SubstractComponent(message);
                }
                else if (message.Contains("неисправность линии оповещения"))
                {
                    res.TypeEvent = Event.EventType.FailureAlertLine;
                }
                else if (message.Contains("линия оповещения в норме"))
                {
                    res.TypeEvent = Event.EventType.NormAlertLine;
                }
                else if (message.Contains(";") && message.Contains("акб") && message.Contains("12в"))
                {
                    // Status summary: the first eight characters are skipped and the rest is split
                    // on semicolons and spaces into key and value words. For example 'ип норма;
                    // 12в неисправность; ло норма; корпус закрыт; акб разряжен' yields ten tokens
                    // and five events: MainPowerNorm, Failure12V, NormAlertLine, CaseClosed and
                    // BackUpPowerFailure.
                    string[] list = message.Substring(8).Trim().Split(new char[] { ';',' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // Fewer than six tokens, that is fewer than three pairs, produce no events.
                    if (list.Length > 5)
                    {
                        // Tokens are read in pairs, with the key at an even index and its value
                        // after it; unknown keys are skipped. A known key in last place with no
                        // value makes list[i + 1] throw, and the outer catch returns the copies
                        // made before it.
                        for (int i = 0; i < list.Length; i+=2)
                        {
                            switch (list[i])
                            {
                                // Each recognised key appends a copy of the template carrying its
                                // device, name and times. res itself keeps type None, so the final
                                // block below adds nothing and only these copies are returned.
                                case "ип":
                                    //создаем еще одно событие - такая же копия
                                    Array.Resize(ref result, result.Length + 1);
                                    result[result.Length - 1] = new Event(); //шаблонное событие
                                    CopyFieldsFromEvent(result[result.Length - 1], res);
                                    // A value outside the listed words leaves the copy's type as
                                    // None, yet the copy stays in the result.
                                    switch (list[i+1])
                                    {
                                        case "нет":
                                            result[result.Length - 1].TypeEvent = EventType.MainPowerOff;
                                            break;
                                        case "норма":
                                            result[result.Length - 1].TypeEvent = EventType.MainPowerNorm;
                                            break;
                                    }
                                    break;
                                case "12в":
                                    //создаем еще одно событие - такая же копия
                                    Array.Resize(ref result, result.Length + 1);
                                    result[result.Length - 1] = new Event(); //шаблонное событие
                                    CopyFieldsFromEvent(result[result.Length - 1], res);
                                    switch (list[i + 1])
                                    {
                                        case "неисправность":
                                            result[result.Length - 1].TypeEvent = EventType.Failure12V;
                                            break;
                                        case "норма":
                                            result[result.Length - 1].TypeEvent = EventType.Norm12V;
                                            break;
                                    }
                                    break;
                                case "ло":
                                    //создаем еще одно событие - такая же копия
                                    Array.Resize(ref result, result.Length + 1);
                                    result[result.Length - 1] = new Event(); //шаблонное событие
                                    CopyFieldsFromEvent(result[result.Length - 1], res);
                                    switch (list[i + 1])
                                    {
                                        case "неисправность":
                                            result[result.Length - 1].TypeEvent = EventType.FailureAlertLine;
                                            break;
                                        case "норма":
                                            result[result.Length - 1].TypeEvent = EventType.NormAlertLine;
                                            break;
                                    }
                                    break;
                                case "корпус":
                                    //создаем еще одно событие - такая же копия
                                    Array.Resize(ref result, result.Length + 1);
                                    result[result.Length - 1] = new Event(); //шаблонное событие
                                    CopyFieldsFromEvent(result[result.Length - 1], res);
                                    switch (list[i + 1])
                                    {
                                        case "открыт":
                                            result[result.Length - 1].TypeEvent = EventType.CaseOpen;
                                            break;
                                        case "закрыт":
                                            result[result.Length - 1].TypeEvent = EventType.CaseClosed;
                                            break;
                                    }
                                    break;
                                case "акб":
                                    //создаем еще одно событие - такая же копия
                                    Array.Resize(ref result, result.Length + 1);
                                    result[result.Length - 1] = new Event(); //шаблонное событие
                                    CopyFieldsFromEvent(result[result.Length - 1], res);
                                    switch (list[i + 1])
                                    {
                                        case "норма":
                                            result[result.Length - 1].TypeEvent = EventType.BackUpPowerNorm;
                                            break;
                                        case "разряжен":
                                            result[result.Length - 1].TypeEvent = EventType.BackUpPowerFailure; 
                                            break;
                                        case "нет":
                                            result[result.Length - 1].TypeEvent = EventType.BackUpPowerOff;
                                            break;
                                    }
                                    break;
                            }
                        }
                    }
                }
                else if (message.Contains(";") && message.Contains("зона1") && message.Contains("зона2"))
                {
                    // Per-zone status: after the first eight characters the text is split on
                    // semicolons and dots only, so two-word states such as 'на охране' stay whole.
                    // Entries alternate zone name and state; for example 'зона1; на охране; зона2;
                    // тревога' gives zone 1 Armed and zone 2 Alarm.
                    string[] list = message.Substring(8).Trim().Split(new char[] { ';', '.' }, StringSplitOptions.RemoveEmptyEntries);
                    // At least four entries, that is two zones, are needed.
                    if (list.Length > 3)
                    {
                        for (int i = 0; i < list.Length; i+=2)
                        {
                            //создаем еще одно событие - такая же копия
                            Array.Resize(ref result, result.Length + 1);
                            result[result.Length - 1] = new Event(); //шаблонное событие
                            CopyFieldsFromEvent(result[result.Length - 1], res);
                            // Substring(4, 1) takes the fifth character of the trimmed entry, the
                            // digit in 'зона1', so only single-digit zone numbers are read;
                            // Device.GetZoneID turns that number into the zone's row ID.
                            result[result.Length - 1].IDZone = Device.GetZoneID(res.IDDevice, Byte.Parse(list[i].Trim().Substring(4, 1)), context);

                            // States are compared after trimming; an unlisted state leaves the
                            // copy's type as None.
                            switch (list[i+1].Trim())
                            {
                                case "на охране":
                                    result[result.Length - 1].TypeEvent = EventType.Armed;
                                    break;
                                case "тревога":
                                    result[result.Length - 1].TypeEvent = EventType.Alarm;
                                    break;
                                case "внимание":
                                    result[result.Length - 1].TypeEvent = EventType.Warning;
                                    break;
                                case "пожар":
                                    result[result.Length - 1].TypeEvent = EventType.Fire;
                                    break;
                                case "неисправность":
                                    result[result.Length - 1].TypeEvent = EventType.Failure;
                                    break;
                                case "снята":
                                    result[result.Length - 1].TypeEvent = EventType.Disarmed;
                                    break;
                            }
                        }
                    }
                }
                else if (!message.Contains("s") && !message.Contains("%") && !message.Contains(")"))
                {
                    //Если сообщения нет ни того, ни сего - пытаемся получить число, оно будет трактоваться, как баланс
                    string v = System.Text.RegularExpressions.Regex.Match(message.Substring(8), @"-?\d+").Value;
                    // v is the first integer found after the first eight characters, with an
                    // optional leading minus; with no digits there is no event. This branch is
                    // reached only for texts without 's', '%' or ')'.
                    if (v.Length > 0)
                    {
                        bool NegBalance = false;
                        // For example, a text with 'задолженность 150' gives v = '150' and
                        // Component 'Баланс -150', while '-150' with the same word stays '-150'
                        // and gets no second sign.
                        if (message.Contains("minus") || message.Contains("минус") || message.Contains("задолженность"))
                        {
                            NegBalance = true;
                        }
                        // A number too large for long makes long.Parse throw inside the inner try,
                        // which leaves type Balance with a null Component.
                        res.TypeEvent = Event.EventType.Balance;
                        // A debt word makes the balance negative; a number already carrying '-'
                        // keeps its own sign.
                        try { res.Component = "Баланс " + (NegBalance && !v.StartsWith("-") ? "-" : "") + long.Parse(v); }
                        catch { };
                    }
                }


                //Закончили потенциальный парсинг - если событие валидно
                if (res.TypeEvent != Event.EventType.None)
                {
                    // None of the branches that set res's type touch result, so here it is still
                    // empty. res becomes the first element, ahead of the zone copies and the
                    // battery notice.
                    if (result.Length == 0)
                    {
                        Array.Resize(ref result, result.Length + 1);
                        result[0] = res;
                    }

                    // The battery replacement event is added on top of the main one. "рб" is a
                    // plain substring test, so any word containing it triggers this. This extra
                    // event gets the message's device, name and times, but no zone.
                    if (message.Contains("замените бат") || message.Contains("рб"))
                    {
                        Array.Resize(ref nextResult, nextResult.Length + 1);
                        nextResult[nextResult.Length - 1] = new Event();
                        // CopyFieldsFromEvent does not touch TypeEvent, so the type set before the
                        // copy is kept.
                        nextResult[nextResult.Length - 1].TypeEvent = EventType.BackUpPowerFailure;
                        CopyFieldsFromEvent(nextResult[nextResult.Length - 1], res);
                    }


                    //Добавляем следующие события (в случае групповых постановок)
                    if (nextResult.Length > 0)
                    {
                        // The extras go after the existing elements, in nextResult order: further
                        // zones first, then the battery notice. For example, an arm text for zones
                        // 1,2,3 yields three Armed events, zone 1 first.
                        Array.Resize(ref result, result.Length + nextResult.Length);
                        Array.Copy(nextResult, 0, result, result.Length - nextResult.Length, nextResult.Length);
                    }
                }
            }
            catch
            {
            }

            // An empty array means nothing was recognised, the +12 or balance wording was
            // incomplete, or an exception occurred before any event was stored.
            return result;
        }

        //простроить значимые поля в событии result копии событию res
        private static void CopyFieldsFromEvent( Event result, Event res)
        {
            // Copies only the per-message fields; type, zone, relay and component are left for the
            // caller. SubstractZones does not use this helper and copies every field, component
            // included, itself.
            result.IDMessage = res.IDMessage;
            result.IDDevice = res.IDDevice;
            result.PlayOnlyAlarmSound = res.PlayOnlyAlarmSound;
            result.DeviceName = res.DeviceName;
            result.EventTime = res.EventTime;
            result.TimeStamp = res.TimeStamp;
        }

        /// <summary>
        /// Reads the device's PlayOnlyAlarmSound column as an integer. Any non-zero value means
        /// true, and a device with no row gives false.
        /// </summary>
        private static bool IsPlayOnlyAlarm(int IDDevice, Context context)
        {
            bool result = false;
            using (SQLiteDatabase db = context.OpenOrCreateDatabase(context.GetString(Resource.String.DB_name), FileCreationMode.Private, null))
            {
                using (ICursor cursor = db.Query("Device", new string[] { "PlayOnlyAlarmSound" }, "ID=?", new string[] { IDDevice.ToString() }, null, null, null))
                {
                    if (cursor.Count > 0)
                    {
                        //Первая запись
                        cursor.MoveToFirst();
                        result = Convert.ToBoolean(cursor.GetInt(cursor.GetColumnIndex("PlayOnlyAlarmSound")));
                    }
                }
            }
            return result;
        }

        private static string GetDeviceName(int IDDevice, Context context)
        {
            // This fallback name is used when no Device row has this ID.
            string result = "Неизвестный прибор";
            using (SQLiteDatabase db = context.OpenOrCreateDatabase(context.GetString(Resource.String.DB_name), FileCreationMode.Private, null))
            {
                using (ICursor cursor = db.Query("Device", new string[] { "Name" }, "ID=?", new string[] { IDDevice.ToString() }, null, null, null))
                {
                    if (cursor.Count > 0)
                    {
                        //Первая запись
                        cursor.MoveToFirst();
                        result = cursor.GetString(cursor.GetColumnIndex("Name"));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the first keyword that matches, in the fixed order below, and turns everything
        /// after it up to the end of the message into a readable actor. It returns an empty string
        /// when no keyword matches. For example '... ключ 12' gives 'Ключём №12'.
        /// </summary>
        private static string SubstractComponent( string message)
        {
            string result = "";

            if (message.Contains("ключ"))
            {
                //Ключами
                int i = message.IndexOf("ключ");
                string dev = message.Substring(i + 4).Trim();
                result = "Ключём №" + dev;
            }
            else if (message.Contains("брелком"))
            {
                int i = message.IndexOf("брелком");
                string dev = message.Substring(i + 7).Trim();
                result = "Брелком №" + dev;
            }            
            else if (message.Contains("брелока"))
            {
                // 'брелока' gives the same label as 'брелком'; both keywords are seven characters
                // long.
                int i = message.IndexOf("брелока");
                string dev = message.Substring(i + 7).Trim();
                result = "Брелком №" + dev;
            }            
            else if (message.Contains("номером"))
            {
                int i = message.IndexOf("номером");
                // In the phone forms, the text after the keyword is taken as the number and passed
                // to the contacts lookup. An unmatched number gives 'С телефона  (number)' with an
                // empty name.
                string dev = message.Substring(i + 7).Trim();
                result = "С телефона " + GetContactNameByNumber(dev) + " (" + dev + ")";
            }
            else if (message.Contains("вызовом"))
            {
                int i = message.IndexOf("вызовом");
                // This skips two characters beyond the seven-letter keyword before taking the
                // number.
                string dev = message.Substring(i + 9).Trim();
                result = "С телефона " + GetContactNameByNumber(dev) + " (" + dev + ")";
            }            
            else if (message.Contains("тел."))
            {
                int i = message.IndexOf("тел.");
                string dev = message.Substring(i + 4).Trim();
                result = "С телефона " + GetContactNameByNumber(dev) + " (" + dev + ")";
            }
            else if (message.Contains("sim"))
            {
                int i = message.IndexOf("sim");
                // Unlike the other cases the keyword is kept: 'регистрация sim2' gives 'SIM2'.
                string dev = message.Substring(i).Trim().ToUpper();
                result = dev;
            }

            return result;
        }

        /// <summary>
        /// Matches the number against the normalized number column of the contacts provider, so the
        /// number must be written in that form. Returns an empty string when no contact matches.
        /// Needs contacts read permission.
        /// </summary>
        private static string GetContactNameByNumber(string Number)
        {
            // Queries the phone-number rows of the device contacts through the application
            // context, not a context passed in; the display name of the first matching row is
            // returned.
            Android.Net.Uri uri = Android.Provider.ContactsContract.CommonDataKinds.Phone.ContentUri;
            String[] projection = { Android.Provider.ContactsContract.Data.InterfaceConsts.DisplayName };
            using (Android.Database.ICursor cursor = Android.App.Application.Context.ContentResolver.Query(uri, projection, "data4=?", new String[] { Number }, null))
            {
                if (cursor.MoveToFirst())
                {
                    return cursor.GetString(cursor.GetColumnIndex(projection[0]));
                }
            }

            return "";
        }

        //Суммируем все зоны в сообщении - формируем массив событий
        private static Event[] SubstractZones(string message, Event res, Context context)
        {
            // Returns events only for the second and later zones. The first zone is written into
            // res itself, so the caller must keep res as the main event.
            Event[] resultEvents = new Event[0];

            //выделяем зоны в сообщении в массив $$$
            int i = message.IndexOf("зон");
            // The zone list is read starting five characters after 'зон', which skips the rest of
            // a word such as 'зоны' or 'зона' and the space after it.
            if (i >= 0)
            {
                // The list ends at the next space or, when there is none, at the end of the
                // message; a length of j - i - 4 runs up to and including position j. For example,
                // in 'взята зоны 1,2 ключ 3', i = 6, the start is 11 and j = 14, so the slice is
                // '1,2 ', which gives zones '1' and '2 '; Convert.ToByte accepts the trailing
                // space.
                int j = message.IndexOf(" ", i + 5);
                if (j == -1) { j = message.Length - 1; }
                string s = message.Substring(i + 5, j - i - 4);
                string[] zones = s.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                // A zone entry that is not a number from 0 to 255 makes Convert.ToByte throw, and
                // Parse's catch then returns an empty result.
                res.IDZone = GetZoneID(res.IDDevice, Convert.ToByte(zones[0]), context);

                //если в списке зон больше одной - то формируем еще события
                if (zones.Length > 1)
                {
                    // Adds one extra event for each zone after the first, each a full copy of res
                    // with its own zone ID.
                    resultEvents = new Event[zones.Length - 1];
                    for (int n = 1; n <= resultEvents.Length; n++)
                    {
                        resultEvents[n - 1] = new Event();
                        resultEvents[n - 1].IDMessage = res.IDMessage;
                        resultEvents[n - 1].IDDevice = res.IDDevice;
                        resultEvents[n - 1].TypeEvent = res.TypeEvent;
                        resultEvents[n - 1].EventTime = res.EventTime;
                        resultEvents[n - 1].TimeStamp = res.TimeStamp;
                        resultEvents[n - 1].IDZone = GetZoneID(res.IDDevice, Convert.ToByte(zones[n]), context);
                        resultEvents[n - 1].Component = res.Component;
                        resultEvents[n - 1].PlayOnlyAlarmSound = res.PlayOnlyAlarmSound;
                        resultEvents[n - 1].DeviceName = res.DeviceName;
                    }
                }

            }
            else
            {
                // Without 'зон' in the text, the event is tied to zone number 1 of the device.
                res.IDZone = GetZoneID(res.IDDevice, 1, context);
            }

            return resultEvents;
        }

        /// <summary>
        /// Looks up a Key row by number alone, across all devices; 0 when none matches.
        /// </summary>
        private static int GetKeyID(byte number, Context context)
        {
            int result = 0;
            using (SQLiteDatabase db = context.OpenOrCreateDatabase(context.GetString(Resource.String.DB_name), FileCreationMode.Private, null))
            {
                using (ICursor cursor = db.Query("Key", new string[] { "ID" }, "Number=?", new string[] { number.ToString() }, null, null, null))
                {
                    if (cursor.Count > 0)
                    {
                        //Первая запись
                        cursor.MoveToFirst();
                        result = cursor.GetInt(cursor.GetColumnIndex("ID"));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the same query as Device.GetZoneID; SubstractZones calls this copy, while the
        /// per-zone status branch in Parse calls Device.GetZoneID.
        /// </summary>
        private static int GetZoneID(int idDevice, byte number, Context context)
        {
            int result = 0;
            using (SQLiteDatabase db = context.OpenOrCreateDatabase(context.GetString(Resource.String.DB_name), FileCreationMode.Private, null))
            {
                using (ICursor cursor = db.Query("Zone", new string[] { "ID" }, "IDDevice=? AND Number=?", new string[] { idDevice.ToString(), number.ToString() }, null, null, null))
                {
                    if (cursor.Count > 0)
                    {
                        //Первая запись
                        cursor.MoveToFirst();
                        result = cursor.GetInt(cursor.GetColumnIndex("ID"));
                    }
                } 
            }
            return result;
        }

        /// <summary>
        /// Returns the ID of the first Relay row for this device and relay number, or 0.
        /// </summary>
        private static int GetRelayID(byte number, Context context, int idDevice)
        {
            int result = 0;
            using (SQLiteDatabase db = context.OpenOrCreateDatabase(context.GetString(Resource.String.DB_name), FileCreationMode.Private, null))
            {
                using (ICursor cursor = db.Query("Relay", new string[] { "ID" }, "IDDevice=? AND Number=?", new string[] { idDevice.ToString(), number.ToString() }, null, null, null))
                {
                    if (cursor.Count > 0)
                    {
                        //Первая запись
                        cursor.MoveToFirst();
                        result = cursor.GetInt(cursor.GetColumnIndex("ID"));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Matches the sender address exactly against both phone number columns; if several devices
        /// match, the first row returned wins.
        /// </summary>
        private static int GetDeviceID(string address, Context context)
        {
            int result = 0;
            using (SQLiteDatabase db = context.OpenOrCreateDatabase(context.GetString(Resource.String.DB_name), FileCreationMode.Private, null))
            {
                using (ICursor cursor = db.Query("Device", new string[] { "ID" }, "PhoneNumber1=? OR PhoneNumber2=?", new string[] { address, address }, null, null, null))
                {
                    if (cursor.Count > 0)
                    {
                        //Первая запись
                        cursor.MoveToFirst();
                        result = cursor.GetInt(cursor.GetColumnIndex("ID"));
                    }
                }
            }
            return result;
        }

        //Обновляем статусы зон и пишем событие в БД
        public long Save(Context context)
        {
            // Returns the new Event row ID from Insert, which Android reports as -1 when the
            // insert fails. The state updates below run either way.
            long result = 0;

            using (SQLiteDatabase db = context.OpenOrCreateDatabase(context.GetString(Resource.String.DB_name), FileCreationMode.Private, null))
            {
                ContentValues cv = new ContentValues();
                
                cv.Put("IDDevice", IDDevice);
                cv.Put("IDRelay", IDRelay);
                cv.Put("IDZone", IDZone);
                cv.Put("EventTime", EventTime.ToString("dd.MM.yyyy HH:mm:ss"));
                cv.Put("Type", (int)TypeEvent);
                cv.Put("Component", Component);
                cv.Put("TimeStamp", TimeStamp);
                cv.Put("IDMessage", IDMessage);

                //Запись события в таблицу Event
                result = db.Insert("Event", null, cv);

                //Обновляем статусы зон (если тип события не пользовательская команда)
                if (TypeEvent != Event.EventType.UserCommand)
                {
                    // An event with a zone sets that zone's State to the event type number. Any
                    // other event goes to the device's failure bits, where only the types listed
                    // in the switch change anything.
                    if (IDZone != 0)
                    {
                        try
                        {
                            //Запись статуса зоны в таблицу Zone
                            cv = new ContentValues();
                            cv.Put("State", (int)TypeEvent);
                            cv.Put("TimeState", EventTime.ToString("dd.MM.yyyy HH:mm:ss"));
                            db.Update("Zone", cv, "ID=?", new string[] { IDZone.ToString() });
                        }
                        catch (System.Exception e)
                        {
                            // A failed zone update is only written to the console; the event row
                            // inserted above stays.
                            System.Console.WriteLine("Event.Save error " + e.Message);
                        }
                    }
                    else
                    {
                        //Запись статуса прибора в таблицу Device
                        cv = null;
                        // cv is reset to null so that event types without a case below, such as
                        // relay events or alarms without a zone, leave the Device row untouched.
                        int state = 0;
                        //Читаем старый статус - его надо дополнить новым событием
                        using (ICursor cursor = db.Query("Device", new string[] { "State" }, "ID=?", new string[] { IDDevice.ToString() }, null, null, null))
                        {
                            // This read expects a Device row with IDDevice; the new bits are
                            // merged into the stored value rather than replacing it.
                            cursor.MoveToFirst();
                            state = cursor.GetInt(cursor.GetColumnIndex("State"));
                        }
                        
                        switch (TypeEvent)
                        {
                            case EventType.BackUpPowerFailure:
                                // Failure events OR their bit in; the matching norm events clear
                                // it and leave the other bits as they were.
                                state = state | (int)Device.DeviceFailures.LowBattery;
                                cv = new ContentValues();
                                cv.Put("State", state);
                                break;
                            case EventType.BackUpPowerOff:
                                state = state | (int)Device.DeviceFailures.NoBattery;
                                cv = new ContentValues();
                                cv.Put("State", state);
                                break;
                            case EventType.BackUpPowerNorm:
                                // Battery norm clears both battery bits: a state of 13 (open case,
                                // no battery, low battery) becomes 13 & ~4 & ~8 = 1.
                                state = state & ~(int)Device.DeviceFailures.NoBattery & ~(int)Device.DeviceFailures.LowBattery;
                                cv = new ContentValues();
                                cv.Put("State", state);
                                break;
                            case EventType.CaseOpen:
                                state = state | (int)Device.DeviceFailures.DeviceOpen;
                                cv = new ContentValues();
                                cv.Put("State", state);
                                break;
                            case EventType.CaseClosed:
                                state = state & ~(int)Device.DeviceFailures.DeviceOpen;
                                cv = new ContentValues();
                                cv.Put("State", state);
                                break;
                            case EventType.MainPowerOff:
                                state = state | (int)Device.DeviceFailures.ExternalPowerOff;
                                cv = new ContentValues();
                                cv.Put("State", state);
                                break;
                            case EventType.MainPowerNorm:
                                state = state & ~(int)Device.DeviceFailures.ExternalPowerOff;
                                cv = new ContentValues();
                                cv.Put("State", state);
                                break;
                            case EventType.UnRegistrationSIM:
                                state = state | (int)Device.DeviceFailures.UnRegiteredSIM;
                                cv = new ContentValues();
                                cv.Put("State", state);
                                break;
                            case EventType.RegistrationSIM:
                                state = state & ~(int)Device.DeviceFailures.UnRegiteredSIM;
                                cv = new ContentValues();
                                cv.Put("State", state);
                                break;
                            case EventType.FailureAlertLine:
                                state = state | (int)Device.DeviceFailures.FailAlertLine;
                                cv = new ContentValues();
                                cv.Put("State", state);
                                break;
                            case EventType.NormAlertLine:
                                state = state & ~(int)Device.DeviceFailures.FailAlertLine;
                                cv = new ContentValues();
                                cv.Put("State", state);
                                break;
                            case EventType.Failure12V:
                                state = state | (int)Device.DeviceFailures.Fail12V;
                                cv = new ContentValues();
                                cv.Put("State", state);
                                break;
                            case EventType.Norm12V:
                                state = state & ~(int)Device.DeviceFailures.Fail12V;
                                cv = new ContentValues();
                                cv.Put("State", state);
                                break;
                        }
                        // TimeState is written only together with a changed State.
                        if (cv != null)
                        {
                            cv.Put("TimeState", EventTime.ToString("dd.MM.yyyy HH:mm:ss"));
                            db.Update("Device", cv, "ID=?", new string[] { IDDevice.ToString() });
                        }
                    }
                }

            }

            return result;
        }
    }
}
