/*
 * Android push messaging behind IMessaging: topics through FirebaseMessaging, and messages sent
 * to a topic through the FCM HTTP endpoint with the data keys that MyFirebaseMessagingService
 * reads (title, body, tag, to, userPost / userPuntosLlamamiento, categoriaSelected,
 * departamentoSelected). Not built on this machine (no Android workload).
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using BolsaSanidadCV.FirebaseService;
using Firebase.Messaging;
using Newtonsoft.Json;
using Xamarin.Forms;

[assembly: Dependency(typeof(BolsaSanidadCValenciana.Droid.Firebase.MessagingDroid))]
namespace BolsaSanidadCValenciana.Droid.Firebase
{
    /// <summary>
    /// Implements IMessaging on Android. Subscribe and Unsubscribe hand the topic to the Firebase
    /// Messaging instance. Send and SendPuntosLlamamiento each build a flat string map and pass it
    /// to Post, which sends it as one JSON POST to the FCM send endpoint, addressed to the topic
    /// named by their to argument.
    /// </summary>
    public class MessagingDroid : IMessaging
    {
        private const string SendUrl = "https://fcm.googleapis.com/fcm/send";
        private const string ServerKey = "YOUR_SERVER_KEY";
        /// <summary>
        /// One client is shared by every Post, so successive sends reuse its connections.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        public void Subscribe(string topic)
        {
            FirebaseMessaging.Instance.SubscribeToTopic(topic);
        }

        public void Unsubscribe(string topic)
        {
            FirebaseMessaging.Instance.UnsubscribeFromTopic(topic);
        }

        public void Send(string message, string to, string from, string userPost)
        {
            // The topic is both the target and a data value under "to", and from travels as "tag".
            Post(to, new Dictionary<string, string>
            {
                { "title", "Foro" }, { "body", message }, { "tag", from }, { "to", to }, { "userPost", userPost }
            });
        }

        public void SendPuntosLlamamiento(string message, string to, string from, string userPuntosLlamamiento, string categoriaSelected, string departamentoSelected)
        {
            Post(to, new Dictionary<string, string>
            {
                { "title", "Puntos Llamamiento" }, { "body", message }, { "tag", from }, { "to", to },
                { "userPuntosLlamamiento", userPuntosLlamamiento }, { "categoriaSelected", categoriaSelected }, { "departamentoSelected", departamentoSelected }
            });
        }

        /// <summary>
        /// Being async void, Send and SendPuntosLlamamiento return as soon as the request is handed
        /// off, and the response is never read.
        /// </summary>
        private static async void Post(string topic, IDictionary<string, string> data)
        {
            // The body has the form {"to":"/topics/<topic>","data":{...}}; for example, the topic
            // "general" becomes "/topics/general".
            var request = new HttpRequestMessage(HttpMethod.Post, SendUrl)
            {
                Content = new StringContent(JsonConvert.SerializeObject(new { to = "/topics/" + topic, data }), Encoding.UTF8, "application/json")
            };
            // Added without header validation, so the "key=" value is sent exactly as written.
            request.Headers.TryAddWithoutValidation("Authorization", "key=" + ServerKey);
            await _httpClient.SendAsync(request);
        }
    }
}
