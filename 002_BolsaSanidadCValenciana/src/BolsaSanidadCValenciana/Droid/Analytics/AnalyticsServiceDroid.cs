/*
 * Sends analytics events to Firebase Analytics on Android and is registered as the Xamarin.Forms
 * dependency behind IAnalyticsService. The two shorter LogEvent overloads feed into the dictionary
 * overload. That overload gets the Firebase instance from the Forms context. With a null
 * dictionary it logs the bare event, and otherwise it copies the entries into an Android Bundle.
 */
using System.Collections.Generic;
using BolsaSanidadCValenciana.Analytics;
using Firebase.Analytics;
using Xamarin.Forms;

[assembly: Dependency(typeof(BolsaSanidadCValenciana.Droid.Analytics.AnalyticsServiceDroid))]

namespace BolsaSanidadCValenciana.Droid.Analytics
{
    public class AnalyticsServiceDroid : IAnalyticsService
    {
        public void LogEvent(string eventId)
        {
            LogEvent(eventId, null);
        }

        public void LogEvent(string eventId, string paramName, string value)
        {
            LogEvent(eventId, new Dictionary<string, string>()
            {
                { paramName, value }
            });
        }

        public void LogEvent(string eventId, IDictionary<string, string> parameters)
        {
            var firebaseAnalytics = FirebaseAnalytics.GetInstance(Forms.Context);

            if (parameters == null)
            {
                firebaseAnalytics.LogEvent(eventId, null);
                return;
            }

            var bundle = new Android.OS.Bundle();

            foreach (var param in parameters)
            {
                // Each entry's key goes in under the Firebase item-id parameter and its value
                // under the item-name parameter.
                bundle.PutString(FirebaseAnalytics.Param.ItemId, param.Key);
                bundle.PutString(FirebaseAnalytics.Param.ItemName, param.Value);
            }

            firebaseAnalytics.LogEvent(eventId, bundle);
        }
    }
}
