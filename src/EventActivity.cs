/*
 * Shows the event log for one device. The device id comes from the launching intent. Each time the
 * activity resumes, the events for that id are queried from the local database and shown in a
 * grid, oldest first, under a separate one-row header grid. EventAdapter copies every cursor row
 * into its own list in its constructor, so the cursor and database can be closed as soon as the
 * adapter is built. Data rows alternate their background by row number and colour their text by
 * event type.
 */
namespace GSMPanel
{
    using System;
    using System.Collections.Generic;

    using Android.App;
    using Android.Database;
    using Android.Graphics;
    using Android.OS;
    using Android.Views;
    using Android.Widget;

    /// <summary>Activity with event log</summary>
    [Activity(Label = "Журнал событий")]
    public class EventActivity : Activity
    {
        /// <summary>
        /// Set once in OnCreate from the intent extra. It is the only parameter of the query in
        /// LoadEvents.
        /// </summary>
        private int IDDevice;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //Задний фон
            ActionBar bar = this.ActionBar;
            bar.SetBackgroundDrawable(GetDrawable(Resource.Drawable.metal_device));
            bar.SetDisplayHomeAsUpEnabled(true);

            SetContentView(Resource.Layout.EventView);

            // When the intent carries no "IDDevice" extra, the id is 0, and the query then matches
            // only events stored with IDDevice 0.
            IDDevice = this.Intent.GetIntExtra("IDDevice", 0);

            GridView gridViewHeader = this.FindViewById<GridView>(Resource.Id.gridViewHeader);
            // The header grid gets a fixed adapter once here. The event grid is filled later, in
            // OnResume, and gets a new adapter on every resume.
            gridViewHeader.Adapter = new HeaderAdapter(this);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // This registration is paired with the ClearReferences calls in OnPause and OnDestroy.
            GSMPanelApplication.SetCurrentActivity(this);

            // Loading here rather than in OnCreate means events written while the activity was
            // paused show up when it returns to the foreground.
            LoadEvents();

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


        /// <summary>Загрузка событий</summary>
        private void LoadEvents()
        {
            //Гасим уведомление
            NotificationManager notificationManager = (NotificationManager)this.GetSystemService(Android.Content.Context.NotificationService);
            // CancelAll removes every notification this app has posted, not only those for the
            // device shown here.
            notificationManager.CancelAll();
           


            // The database is opened on each load and closed when the using block ends. Its name
            // comes from a string resource.
            using (var database = ApplicationContext.OpenOrCreateDatabase(GetString(Resource.String.DB_name), FileCreationMode.Private, null))
            {
                // The left joins keep an event even when its type or zone row is missing. The zone
                // name is used only when IDZone is above 0; otherwise the zone is an empty string.
                // The column aliases must match the names EventAdapter looks up, including the
                // spelling "EvenType". The ascending TimeStamp order puts the newest event last.
                using (var cursor = database.RawQuery(@"SELECT Event.ID AS ID, EventType.Description AS EventName, EventTime AS EventDate, (case when IDZone > 0 then (Zone.Name) else '' end) AS EventZone, Component AS EventComponent, Event.Type AS EvenType FROM Event LEFT JOIN EventType ON Event.Type=EventType.ID LEFT JOIN Zone ON Event.IDZone=Zone.ID LEFT JOIN Relay ON Event.IDRelay=Relay.ID WHERE Event.IDDevice=? ORDER BY TimeStamp;", new string[] { IDDevice.ToString() }))
                {
                    GridView gridView = this.FindViewById<GridView>(Resource.Id.gridView);
                    // The adapter copies all rows before this line returns, so the cursor can be
                    // disposed at the end of the enclosing using block.
                    gridView.Adapter = new EventAdapter(this, cursor);
                   
                    // Because rows are in ascending time order, the last position is the newest
                    // event. For example, with 12 events this selects position 11.
                    gridView.SetSelection(gridView.Adapter.Count - 1); //Переключаемся на самый последний
                }
            }
        }

        /// <summary>Обновить контент</summary>
        public void UpdateContent()
        {
            // Public entry point for reloading. It reruns the query and replaces the grid's
            // adapter, and it also cancels notifications again.
            LoadEvents();

        }

        /// <summary>Обработка кнопки "Назад" в заголовке</summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;
            // The action bar's Up button, enabled in OnCreate, simply closes this activity.
            if (id == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>Header Adapter</summary>
        public class HeaderAdapter : BaseAdapter
        {

            /// <summary>
            /// After construction this holds exactly one ColumnHeader, so Count is 1 and the header
            /// grid shows one row.
            /// </summary>
            List<ColumnHeader> _headerList;
            Activity _activity;

            /// <summary>Constructor</summary>
            /// <param name="activity">Activity</param>
            public HeaderAdapter(Activity activity)
            {
                // The activity is kept so GetView can use its LayoutInflater.
                _activity = activity;
                FillColumns();
            }

            private void FillColumns()
            {
                // Builds the single caption row. Each property feeds the text view of the same
                // name in GetView.
                _headerList = new List<ColumnHeader>();

                ColumnHeader head = new ColumnHeader();

                head.EventDate = "Дата события";
                head.EventName = "Событие";
                head.EventZone = "Зона";
                head.EventComponent = "Дополнительно";

                _headerList.Add(head);
            }

            private class ColumnHeader
            {
                public string EventDate { get; set; }
                public string EventName { get; set; }
                public string EventZone { get; set; }
                public string EventComponent { get; set; }
            }

            /// <summary>Количество</summary>
            public override int Count
            {
                get { return _headerList.Count; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                // The grid uses only Count and GetView, so no item object is returned.
                return null;
            }

            public override long GetItemId(int position)
            {
                return 0;
            }

            /// <summary>View</summary>
            /// <param name="position">Позиция</param>
            /// <param name="convertView">ConvertView</param>
            /// <param name="parent">ViewGroup</param>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {


                // The header uses the same EventItemView layout as the data rows, so its columns
                // line up with the event columns.
                View view = convertView ?? _activity.LayoutInflater.Inflate(Resource.Layout.EventItemView, parent, false);
                TextView textView = view.FindViewById<TextView>(Resource.Id.textViewDate);
                textView.Text = _headerList[position].EventDate;
                // Every header cell gets the same fixed background colour, unlike the alternating
                // data rows.
                textView.SetBackgroundColor(Color.ParseColor("#F2B16F"));

                textView = view.FindViewById<TextView>(Resource.Id.textViewName);
                textView.Text = _headerList[position].EventName;
                textView.SetBackgroundColor(Color.ParseColor("#F2B16F"));

                textView = view.FindViewById<TextView>(Resource.Id.textViewZone);
                textView.Text = _headerList[position].EventZone;
                textView.SetBackgroundColor(Color.ParseColor("#F2B16F"));

                textView = view.FindViewById<TextView>(Resource.Id.textViewComponent);
                textView.Text = _headerList[position].EventComponent;
                textView.SetBackgroundColor(Color.ParseColor("#F2B16F"));

                return view;

            }
        }

        /// <summary>Event Adapter</summary>
        public class EventAdapter : BaseAdapter
        {
            /// <summary>
            /// In-memory copy of the cursor rows, rebuilt whenever DataSource is assigned. Count
            /// and GetView read only this list.
            /// </summary>
            private List<EventHeader> _eventList;
            private Activity _activity;
            /// <summary>
            /// The cursor is read only inside FillColumns, which runs during construction.
            /// </summary>
            private ICursor _dataSource;

            /// <summary>Constructor</summary>
            /// <param name="activity">Activity</param>
            /// <param name="dataSource">Cursor</param>
            public EventAdapter(Activity activity, ICursor dataSource)
            {
                _activity = activity;
                // Assigning through the property runs FillColumns, so the list is complete before
                // the constructor returns.
                DataSource = dataSource;
            }

            private ICursor DataSource
            {
                get { return _dataSource; }
                set
                {
                    _dataSource = value;
                    FillColumns();
                }
            }

            private void FillColumns()
            {
                _eventList = new List<EventHeader>();

                // On an empty cursor the list stays empty and Count is 0.
                if (_dataSource.Count > 0)
                {
                    // A 1-based counter in query order. It is used only to choose the stripe
                    // colour.
                    int number = 1;
                    _dataSource.MoveToFirst();

                    do
                    {
                        EventHeader eventHeader = new EventHeader();
                        // Columns are looked up by alias name for each row, so their order in the
                        // SELECT does not matter.
                        eventHeader.ID = _dataSource.GetInt(_dataSource.GetColumnIndex("ID"));
                        eventHeader.EventDate = _dataSource.GetString(_dataSource.GetColumnIndex("EventDate"));
                        eventHeader.EventName = _dataSource.GetString(_dataSource.GetColumnIndex("EventName"));
                        eventHeader.EventZone = _dataSource.GetString(_dataSource.GetColumnIndex("EventZone"));
                        eventHeader.EventComponent = _dataSource.GetString(_dataSource.GetColumnIndex("EventComponent"));
                        eventHeader.Number = number;
                        // The raw integer from the "EvenType" alias is cast directly to
                        // Event.EventType.
                        Event.EventType eventType = (Event.EventType)_dataSource.GetInt(_dataSource.GetColumnIndex("EvenType"));
                        // Each row has a single type value, so at most one of IsAlarm and IsFire
                        // is set.
                        if (eventType == Event.EventType.Alarm)
                        {
                            eventHeader.IsAlarm = true;
                        }
                        if (eventType == Event.EventType.Fire)
                        {
                            eventHeader.IsFire = true;
                        }
                        _eventList.Add(eventHeader);

                        number += 1;

                    } while (_dataSource.MoveToNext());

                }
                
            }

            private class EventHeader
            {
                public int ID { get; set; }
                public int Number { get; set; }
                public string EventDate { get; set; }
                public string EventName { get; set; }
                public string EventZone { get; set; }
                public string EventComponent { get; set; }
                public bool IsAlarm { get; set; }
                public bool IsFire { get; set; }
            }

            /// <summary>Количество</summary>
            public override int Count
            {
                get { return _eventList.Count; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            public override long GetItemId(int position)
            {
                // The position is used as the row id.
                return position;
            }

            /// <summary>View</summary>
            /// <param name="position">Позиция</param>
            /// <param name="convertView">ConvertView</param>
            /// <param name="parent">ViewGroup</param>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // Number % 2 is 1 for odd numbers, which Convert.ToBoolean turns into true. For
                // example, the first row (Number 1) is odd and the second (Number 2) is not.
                // Because Number is position + 1, the odd rows sit at even positions.
                bool isOdd = Convert.ToBoolean(_eventList[position].Number % 2);

                // A recycled view may still carry another row's colours, so every cell's text,
                // background and text colour are set on each call.
                View view = convertView ?? _activity.LayoutInflater.Inflate(Resource.Layout.EventItemView, parent, false);
                TextView textView = view.FindViewById<TextView>(Resource.Id.textViewDate);
                textView.Text = _eventList[position].EventDate;
                SetBackColor(isOdd, textView);

                SetTextColor(position, textView);

                textView = view.FindViewById<TextView>(Resource.Id.textViewName);
                textView.Text = _eventList[position].EventName;
                SetBackColor(isOdd, textView);
                SetTextColor(position, textView);

                textView = view.FindViewById<TextView>(Resource.Id.textViewZone);
                textView.Text = _eventList[position].EventZone;
                SetBackColor(isOdd, textView);
                SetTextColor(position, textView);

                textView = view.FindViewById<TextView>(Resource.Id.textViewComponent);
                textView.Text = _eventList[position].EventComponent;
                SetBackColor(isOdd, textView);
                SetTextColor(position, textView);

                return view;

            }

            /// <summary>
            /// Odd rows use the metal_device drawable, the same one as the action bar background.
            /// Even rows use plain white.
            /// </summary>
            private static void SetBackColor(bool isOdd, TextView textView)
            {
                if (isOdd)
                {
                    textView.SetBackgroundResource(Resource.Drawable.metal_device);
                }
                else
                {
                    textView.SetBackgroundColor(Color.White);
                }
            }

            /// <summary>
            /// Alarm is checked before Fire. Alarm rows are blue, fire rows are red and all other
            /// rows are black.
            /// </summary>
            private void SetTextColor(int position, TextView textView)
            {
                if (_eventList[position].IsAlarm)
                {
                    textView.SetTextColor(Color.Blue);
                }
                else if (_eventList[position].IsFire)
                {
                    textView.SetTextColor(Color.Red);
                }
                else
                {
                    textView.SetTextColor(Color.Black);
                }
            }
        }
    }
}
