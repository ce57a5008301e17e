/*
 * Keeps one static reference to an activity, which the accessors below set and read.
 */
using System;
using Android.OS;

namespace GSMPanel
{
    public static class GSMPanelApplication
    {
        private static Android.App.Activity mCurrentActivity = null;

        public static Android.App.Activity GetCurrentActivity()
        {
            return mCurrentActivity;
        }

        public static void SetCurrentActivity(Android.App.Activity CurrentActivity)
        {
            mCurrentActivity = CurrentActivity;
        }

        /// <summary>
        /// Clears the reference only when the given activity is the stored one, so an older
        /// activity cannot wipe a newer registration.
        /// </summary>
        public static void ClearReferences(Android.App.Activity CurrentActivity)
        {
            if (CurrentActivity.Equals(GetCurrentActivity()))
                SetCurrentActivity(null);
        }
    }
}
