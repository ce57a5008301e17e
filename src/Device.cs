/*
 * Holds device-level enums and a zone lookup. DeviceFailures is a bit set that Event.Save sets and
 * clears in a Device row's State column, and GetZoneID maps a device's zone number to its Zone row
 * ID.
 */
using System;
using System.ComponentModel;
using System.Text;
using Android.Content.PM;

namespace GSMPanel
{
    public class Device
    {
        /// <summary>
        /// Each failure owns one bit, so several can be on at once; for example an open case with a
        /// low battery is 1 | 8 = 9.
        /// </summary>
        [Flags]
        public enum DeviceFailures { None = 0, DeviceOpen = 1, ExternalPowerOff = 2, NoBattery = 4, LowBattery = 8, UnRegiteredSIM = 16, FailAlertLine = 32, Fail12V = 64 }

        public enum DeviceType
        {
            [Description("Версет - GSM 02")]
            VersetGSM02 = 1,
            Express = 2,
            [Description("Photo Express")]
            PhotoExpress = 3,
            [Description("Полюс GSM")]
            PoleGSM = 4,
            [Description("Express Power Box")]
            ExpressPowerBox = 5,
            [Description("ДИП GSM")]
            DIPGSM = 6
        };

        /// <summary>
        /// Opens the database named by the DB_name resource and returns the ID of the first Zone
        /// row for this device and zone number, or 0 when none matches.
        /// </summary>
        public static int GetZoneID(int idDevice, byte number, Android.Content.Context context)
        {
            int result = 0;
            using (Android.Database.Sqlite.SQLiteDatabase db = context.OpenOrCreateDatabase(context.GetString(Resource.String.DB_name), Android.Content.FileCreationMode.Private, null))
            {
                using (Android.Database.ICursor cursor = db.Query("Zone", new string[] { "ID" }, "IDDevice=? AND Number=?", new string[] { idDevice.ToString(), number.ToString() }, null, null, null))
                {
                    if (cursor.Count > 0)
                    {
                        //Первая запись
                        cursor.MoveToFirst();
                        result = cursor.GetInt(cursor.GetColumnIndex("ID"));
                    }
                    if (!cursor.IsClosed) { cursor.Close(); }
                }
            }
            return result;
        }
    }
}
