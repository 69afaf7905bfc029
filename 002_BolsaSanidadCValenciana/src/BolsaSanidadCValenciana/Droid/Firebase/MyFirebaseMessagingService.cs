/*
 * Receives Firebase Cloud Messaging data messages on Android and turns them into local
 * notifications that open MainActivity. OnMessageReceived reads body and title from the message
 * data, and the title picks the branch. "Foro" and "Puntos Llamamiento" messages are checked
 * against the current user's name, which GetUserName reads from the JSON profile kept in the Forms
 * application properties. Any other title is always shown. Each notification variant copies every
 * data entry into the launch intent, plus a "page" extra that MainActivity hands to the Forms app.
 * Exceptions are swallowed, so a malformed message produces no notification.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using AndroidX.Core.App;
using BolsaSanidadCValenciana.Entity;
using Firebase.Messaging;
using Java.Security;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace BolsaSanidadCValenciana.Droid.Firebase
{
    /// <summary>
    /// Exported with the MESSAGING_EVENT filter so the Firebase library can deliver incoming
    /// messages to this service.
    /// </summary>
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";

        public override void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                // Every branch needs body and title; the Data indexer throws on an absent key, and
                // the empty catch at the end then drops the message silently.
                string messageBody = message.Data["body"];
                string title = message.Data["title"];

                switch (title)
                {
                    case "Foro":
                        // Tag and userPost are lowercased and compared with the lowercased
                        // username, so matching ignores case.
                        string tag = message.Data["tag"].ToLower();
                        string to = message.Data["to"];
                        string userPost = message.Data["userPost"].ToLower();
                        string username = this.GetUserName().ToLower();

                        // Of the four combinations, only a tag equal to the user suppresses the
                        // notification; for example userPost "ana", tag "luis" and user "ana" skip
                        // this return, notify once below, and match neither later test.
                        if (userPost == username && tag == username)
                            return;

                        if (userPost == username && tag != username)
                        {
                            // The page extra becomes "Foro/" followed by the to value, which
                            // MainActivity passes to the app on launch.
                            SendNotificationForo($"{title}/{to}", messageBody, message.Data);
                        }
                        if (userPost != username && tag == username)
                        {
                            return;
                        }
                        else if (userPost != username && tag != username)
                        {
                            SendNotificationForo($"{title}/{to}", messageBody, message.Data);
                        }
                        break;
                    case "Puntos Llamamiento":
                        tag = message.Data["tag"].ToLower();
                        to = message.Data["to"];
                        string userPuntosLlamamiento = message.Data["userPuntosLlamamiento"].ToLower();
                        string categoriaSelected = message.Data["categoriaSelected"];
                        string departamentoSelected = message.Data["departamentoSelected"];

                        username = this.GetUserName().ToLower();

                        // Here a notification goes out only when neither userPuntosLlamamiento nor
                        // tag equals the user; if just one of them matches, nothing is shown.
                        if (userPuntosLlamamiento == username && tag == username)
                            return;

                        if (userPuntosLlamamiento != username && tag != username)
                        {
                            // Category and department go to the overload that builds a compound
                            // page extra and reuses the fixed notification id.
                            SendNotification(title, messageBody, message.Data, categoriaSelected, departamentoSelected);
                        }
                        break;
                    default:
                        // Any other title needs only body and title and is shown with no user
                        // check.
                        SendNotification(title, messageBody, message.Data);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        // title here is only the page route; the visible title is fixed to "Foro".
        void SendNotificationForo(string title, string messageBody, IDictionary<string, string> data)
        {
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra("page", title);

            // Every data entry, body and title included, is also copied as a string extra so the
            // opened page can read it.
            foreach (var key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }

            // Immutable satisfies the mutability flag that Android 12 and later require. A request
            // code of its own keeps this message's extras apart from an earlier notification's, and
            // UpdateCurrent puts this message's extras in the pending intent.
            var pendingIntent = PendingIntent.GetActivity(this, (int)Java.Lang.JavaSystem.CurrentTimeMillis(), intent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);

            // The channel id must match the one MainActivity registers; the vibration pattern
            // waits 0 ms, vibrates 500 ms, then pauses 1000 ms.
            var notificationBuilder = new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
                                .SetSmallIcon(Resource.Drawable.icon)
                                .SetContentTitle("Foro")
                                .SetContentText(messageBody)
                                .SetStyle(new NotificationCompat.BigTextStyle()
                                .BigText(messageBody))
                                .SetAutoCancel(true)
                                .SetVibrate(new long[] { 0, 500, 1000 })
                                .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManagerCompat.From(this);
            // The id is the low 32 bits of the clock in milliseconds, so forum notifications
            // posted at different moments stack instead of replacing each other.
            int notificationId = (int)Java.Lang.JavaSystem.CurrentTimeMillis();
            notificationManager.Notify(notificationId, notificationBuilder.Build());
        }
        // Generic variant: the page extra is the raw title and the visible title is fixed to
        // "Bolsa Sanidad CV".
        void SendNotification(string title, string messageBody, IDictionary<string, string> data)
        {
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra("page", title);

            foreach (var key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }

            // Each notification stays, so each gets its own request code and so its own extras.
            var pendingIntent = PendingIntent.GetActivity(this, (int)Java.Lang.JavaSystem.CurrentTimeMillis(), intent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);

            var notificationBuilder = new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
                                .SetSmallIcon(Resource.Drawable.icon)
                                .SetContentTitle("Bolsa Sanidad CV")
                                .SetContentText(messageBody)
                                .SetStyle(new NotificationCompat.BigTextStyle()
                                .BigText(messageBody))
                                .SetAutoCancel(true)
                                .SetVibrate(new long[] { 0, 500, 1000 })
                                .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManagerCompat.From(this);
            int notificationId = (int)Java.Lang.JavaSystem.CurrentTimeMillis();
            notificationManager.Notify(notificationId, notificationBuilder.Build());
        }
        // Call-up variant: unlike the two above, it uses MainActivity.NOTIFICATION_ID both as
        // request code and as notification id.
        void SendNotification(string title, string messageBody, IDictionary<string, string> data, string categoriaSelected, string departamentoSelected)
        {
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            // For example title "Puntos Llamamiento", category "A" and department "B" give the
            // page extra "Puntos Llamamiento&A&B".
            intent.PutExtra("page", title + "&" + categoriaSelected + "&" + departamentoSelected);

            foreach (var key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }

            var pendingIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);

            var notificationBuilder = new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
                                .SetSmallIcon(Resource.Drawable.icon)
                                .SetContentTitle("Puntos Llamamiento")
                                .SetContentText(messageBody)
                                .SetStyle(new NotificationCompat.BigTextStyle()
                                .BigText(messageBody))
                                .SetAutoCancel(true)
                                .SetVibrate(new long[] { 0, 500, 1000 })
                                .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManagerCompat.From(this);
            // Fixed id 100, so a new call-up notification replaces the previous one, and
            // UpdateCurrent above gives the shared pending intent the new category and department.
            notificationManager.Notify(MainActivity.NOTIFICATION_ID, notificationBuilder.Build());
        }
        // Returns the username from the JSON profile under "fichaPersonal", falling back to
        // "fichaPersonalProvisional" when the first key is absent or deserializes to null.
        public string GetUserName()
        {
            string user;
            // A missing key yields an empty string, which Json.NET deserializes to null, sending
            // the code to the fallback.
            var data = Xamarin.Forms.Application.Current.Properties.ContainsKey("fichaPersonal") ? Xamarin.Forms.Application.Current.Properties["fichaPersonal"].ToString() : "";
            FichaPersonal ficha = JsonConvert.DeserializeObject<FichaPersonal>(data);
            if (ficha == null)
            {
                // The fallback key has no presence check: if it is absent the indexer throws, and
                // OnMessageReceived's catch drops the message.
                FichaPersonal fichaPersonal = JsonConvert.DeserializeObject<FichaPersonal>(Xamarin.Forms.Application.Current.Properties["fichaPersonalProvisional"].ToString());
                user = fichaPersonal.Username;

            }
            else
            {
                user = ficha.Username;
            }
            return user;
        }
    }
}
