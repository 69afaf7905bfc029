/*
 * Hosts the Xamarin.Forms app on Android and runs its startup work: the notification channel, the
 * push topic subscription, ads with consent, and permission and Play Services checks. OnCreate
 * initialises Essentials and Forms before LoadApplication. It passes the "page" extra set by the
 * messaging service's notification intents to the App, so a tapped notification can open a page.
 * The Google User Messaging Platform consent flow runs asynchronously through small listener
 * classes that wrap C# delegates. SetGDPR requests consent info, loads a form when one is
 * available, and stores the form and the info in two fields that the display methods read.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.Gms.Common;
using Android.OS;
using Android.Views;
using Android.Widget;
using Firebase;
using Firebase.Messaging;
using Plugin.Permissions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Google.UserMesssagingPlatform;

namespace BolsaSanidadCValenciana.Droid
{
    /// <summary>
    /// The activity handles screen-size and orientation changes itself instead of being recreated,
    /// and the screen is locked to portrait.
    /// </summary>
    [Activity(Label = "BolsaSanidadCValenciana.Droid", Icon = "@drawable/ic_launcher", Theme = "@android:style/Theme.Holo.Light", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsApplicationActivity
    {
        /// <summary>
        /// Shared with MyFirebaseMessagingService, whose notification builders all post to this
        /// channel, which CreateNotificationChannel registers.
        /// </summary>
        internal static readonly string CHANNEL_ID = "bolsa_sanidad_cv_channel";
        /// <summary>
        /// Fixed id for call-up notifications, used by the messaging service as both pending-intent
        /// request code and notification id.
        /// </summary>
        internal static readonly int NOTIFICATION_ID = 100;

        /// <summary>
        /// Compared with ConsentStatus in both display methods to decide whether the form must be
        /// shown.
        /// </summary>
        private const int ConsentStatusRequired = 2;

        /// <summary>
        /// Both fields stay null until a form loads in SetGDPR's success callback; the display
        /// methods check them before use.
        /// </summary>
        private IConsentForm googleUMPConsentForm;
        private IConsentInformation googleUMPConsentInformation;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            // SetFlags must come before Forms.Init for the flag to take effect.
            Forms.SetFlags(new string[] { "Disable_Accessibility_Experimental" });

            Forms.Init(this, savedInstanceState);

            // The channel exists before any push can post to it, since notifications on API 26 and
            // later need a registered channel.
            CreateNotificationChannel();
            // Subscribing to this topic lets messages sent to it reach MyFirebaseMessagingService.
            FirebaseMessaging.Instance.SubscribeToTopic("bolsasanidadcvnotificaciones");

            MobileAds.Initialize(this.ApplicationContext);
            // Consent runs asynchronously; SetGDPR returns at once, and any form appears later
            // from its callbacks.
            SetGDPR();

            ActionBar.SetIcon(Android.Resource.Color.Transparent);

            // A notification tap sets "page" to a route such as "Foro/..." or "Puntos
            // Llamamiento&...&..."; a normal launch leaves it null.
            string page = this.Intent.GetStringExtra("page");

            LoadApplication(new BolsaSanidadCV.App(page));

            // Startup goes on whether or not Play Services is available; the check only shows a
            // toast.
            CheckForGoogleServices();
            CheckPermissions();
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, savedInstanceState);
        }
        /// <summary>
        /// Asks for the notification permission if it isn't granted; the answer comes back through
        /// OnRequestPermissionsResult with request code 0.
        /// </summary>
        public void CheckPermissions()
        {
            string[] permissions = { Android.Manifest.Permission.PostNotifications };
            if (CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Android.Content.PM.Permission.Granted)
            {
                RequestPermissions(permissions, 0);
            }
        }
        /// <summary>
        /// Returns true only when Play Services reports success; otherwise a user-resolvable error
        /// shows Play Services' own message, and any other error a fixed one.
        /// </summary>
        public bool CheckForGoogleServices()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);

            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    Toast.MakeText(this, GoogleApiAvailability.Instance.GetErrorString(resultCode), ToastLength.Long).Show();
                }
                else
                {
                    Toast.MakeText(this, "This device does not support Google Play Services", ToastLength.Long).Show();
                }

                return false;
            }
            else
                return true;
        }

        void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                //Notification channels are new in API 26 (and not a part of the
                //support library). There is no need to create a notification
                //channel on older versions of Android.
                return;
            }

            // Default importance; the name and description are what users see in the app's
            // notification settings, and re-creating an existing channel leaves it in place, so
            // running this on each start adds no duplicate.
            var channel = new NotificationChannel(CHANNEL_ID,
            "FCM Notifications",
            NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(global::Android.Content.Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }
        /// <summary>
        /// Passes results to Xamarin.Essentials and the Permissions plugin so requests they started
        /// can complete, then to the base activity.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [global::Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        protected override void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        private void SetGDPR()
        {
            // See https://codelabs.developers.google.com/codelabs/publisher-ads-gdpr-ump/index.html#5
            //
            // If we show non-personalised ads, we need to help publisher partners comply with requirements for such requests.
            // UMP manages the obtaining and storing consent choices; AdMob checks these consent choices to limit data collection.
            System.Console.WriteLine("DEBUG: MainActivity.OnCreate: Starting consent management flow, via UserMessagingPlatform.");
            // The try covers only the synchronous setup calls; the callbacks run later, outside
            // it, and report failures through their own listeners.
            try
            {
                // Requests are not tagged as coming from users under the age of consent.
                var parameters = new ConsentRequestParameters.Builder().SetTagForUnderAgeOfConsent(false).Build();
                var consentInformation = UserMessagingPlatform.GetConsentInformation(ApplicationContext);
                consentInformation.RequestConsentInfoUpdate(this.GetActivity(), parameters,
                    new GoogleUMPConsentUpdateSuccessListener(() =>
                    {
                        // With no form available nothing is stored, so the display methods find no
                        // form on this run.
                        if (consentInformation.IsConsentFormAvailable)
                        {
                            UserMessagingPlatform.LoadConsentForm(ApplicationContext, new GoogleUMPFormLoadSuccessListener((f) =>
                            {
                                this.googleUMPConsentForm = f;
                                // This is the only place the info field is set, and the form is
                                // stored beside it.
                                this.googleUMPConsentInformation = consentInformation;
                                Console.WriteLine("DEBUG: MainActivity.OnCreate: Consent management flow: LoadConsentForm has loaded a form, which will be shown if necessary, once the ViewModel is ready.");
                                // The form is shown right after loading, and only if the status
                                // still requires it.
                                this.DisplayAdvertisingConsentFormIfNecessary();
                            }), new GoogleUMPFormLoadFailureListener((e) =>
                            {
                                Console.WriteLine($"ERROR: MainActivity.OnCreate: Consent management flow: failed in LoadConsentForm with error {e.Message}");
                            }));
                        }
                        else
                        {
                            Console.WriteLine("DEBUG: MainActivity.OnCreate: Consent management flow: RequestConsentInfoUpdate succeeded but no consent form was available.");
                        }
                    }), new GoogleUMPConsentUpdateFailureListener((e) =>
                    {
                        Console.WriteLine($"ERROR: MainActivity.OnCreate: Consent management flow: failed in RequestConsentInfoUpdate with error {e.Message}");
                    }));
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: MainActivity.OnCreate: Exception thrown during consent management flow: {0}", ex);
            }
        }

        public void DisplayAdvertisingConsentFormIfNecessary()
        {
            // See https://codelabs.developers.google.com/codelabs/publisher-ads-gdpr-ump/index.html#10
            try
            {
                // Called before a form has loaded, this only logs.
                if (this.googleUMPConsentForm != null && this.googleUMPConsentInformation != null)
                {
                    switch (this.googleUMPConsentInformation.ConsentStatus)
                    {
                        // Only this status shows the form; every other status is logged and
                        // skipped.
                        case ConsentStatusRequired:
                            // DO display the consent form.
                            Console.WriteLine("DEBUG: MainActivity.DisplayAdvertisingConsentFormIfNecessary: Consent form is being displayed.");
                            this.DisplayAdvertisingConsentForm();
                            break;
                        default:
                            // Do NOT display the consent form.
                            Console.WriteLine($"DEBUG: MainActivity.DisplayAdvertisingConsentFormIfNecessary: Consent form is not being displayed because consent status is {this.googleUMPConsentInformation.ConsentStatus}");
                            break;
                    }
                }
                else
                {
                    Console.WriteLine("ERROR: MainActivity.DisplayAdvertisingConsentFormIfNecessary: consent form or consent information missing.");
                }
            } catch (Exception ex)
            {
                Console.WriteLine("ERROR: MainActivity.DisplayAdvertisingConsentFormIfNecessary: Exception thrown: {0}", ex);
            }
        }

        public void DisplayAdvertisingConsentForm()
        {
            try
            {
                if (this.googleUMPConsentForm != null && this.googleUMPConsentInformation != null)
                {
                    Console.WriteLine("DEBUG: MainActivity.DisplayAdvertisingConsentForm: Consent form is being displayed.");
                    // On dismissal the status is read again. While it is still REQUIRED a new form is
                    // loaded and shown, as a shown form can't be shown twice, so it keeps
                    // reappearing until the user makes a choice.
                    this.googleUMPConsentForm.Show(this.GetActivity(), new GoogleUMPConsentFormDismissedListener((f) =>
                    {
                        // The FormError argument isn't read; only the current status decides
                        // whether to go round again.
                        if (this.googleUMPConsentInformation.ConsentStatus == ConsentStatusRequired)
                        {
                            Console.WriteLine("ERROR: MainActivity.DisplayAdvertisingConsentForm: Consent was dismissed; showing it again because consent is still required.");
                            UserMessagingPlatform.LoadConsentForm(ApplicationContext, new GoogleUMPFormLoadSuccessListener((newForm) =>
                            {
                                // Only the form is replaced; the consent information object from
                                // SetGDPR is kept and checked again after the next dismissal.
                                this.googleUMPConsentForm = newForm;
                                this.DisplayAdvertisingConsentForm();
                            }), new GoogleUMPFormLoadFailureListener((e) =>
                            {
                                // A load failure here ends the loop with only a log line.
                                Console.WriteLine($"ERROR: MainActivity.DisplayAdvertisingConsentForm: failed in LoadConsentForm with error {e.Message}");
                            }));
                        }
                    }));
                }
                else
                {
                    Console.WriteLine("ERROR: MainActivity.DisplayAdvertisingConsentForm: consent form or consent information missing.");
                }
            } catch (Exception ex)
            {
                Console.WriteLine("ERROR: MainActivity.DisplayAdvertisingConsentForm: Exception thrown: {0}", ex);
            }
        }

        // Classes for consent flow event handlers
        public class GoogleUMPConsentFormDismissedListener : Java.Lang.Object, IConsentFormOnConsentFormDismissedListener
        {
            /// <summary>
            /// Each listener wraps a C# delegate in a Java.Lang.Object so UMP can call it through
            /// its Java listener interface.
            /// </summary>
            private Action<FormError> action;
            public GoogleUMPConsentFormDismissedListener(Action<FormError> dismissedAction)
            {
                this.action = dismissedAction;
            }
            /// <summary>
            /// UMP calls this when the shown form closes; DisplayAdvertisingConsentForm passes the
            /// handler that reloads the form while consent is still required.
            /// </summary>
            public void OnConsentFormDismissed(FormError f)
            {
                this.action(f);
            }
        }

        /// <summary>
        /// Called by UMP when RequestConsentInfoUpdate fails; SetGDPR's delegate only logs the
        /// error message.
        /// </summary>
        public class GoogleUMPConsentUpdateFailureListener : Java.Lang.Object, IConsentInformationOnConsentInfoUpdateFailureListener
        {
            private Action<FormError> action;
            public GoogleUMPConsentUpdateFailureListener(Action<FormError> failureAction)
            {
                this.action = failureAction;
            }
            public void OnConsentInfoUpdateFailure(FormError f)
            {
                this.action(f);
            }
        }

        /// <summary>
        /// Takes a parameterless delegate, since the update-success callback carries no data;
        /// SetGDPR uses it to check form availability and load the form.
        /// </summary>
        public class GoogleUMPConsentUpdateSuccessListener : Java.Lang.Object, IConsentInformationOnConsentInfoUpdateSuccessListener
        {
            private Action action;
            public GoogleUMPConsentUpdateSuccessListener(Action successAction)
            {
                this.action = successAction;
            }
            public void OnConsentInfoUpdateSuccess()
            {
                this.action();
            }
        }

        /// <summary>
        /// Both LoadConsentForm calls pass a delegate here that only logs the error message.
        /// </summary>
        public class GoogleUMPFormLoadFailureListener : Java.Lang.Object, UserMessagingPlatform.IOnConsentFormLoadFailureListener
        {
            private Action<FormError> action;
            public GoogleUMPFormLoadFailureListener(Action<FormError> failureAction)
            {
                this.action = failureAction;
            }
            public void OnConsentFormLoadFailure(FormError e)
            {
                this.action(e);
            }
        }

        /// <summary>
        /// Delivers the loaded form: SetGDPR stores it together with the consent info, and
        /// DisplayAdvertisingConsentForm stores it and shows it again.
        /// </summary>
        public class GoogleUMPFormLoadSuccessListener : Java.Lang.Object, UserMessagingPlatform.IOnConsentFormLoadSuccessListener
        {
            private Action<IConsentForm> action;
            public GoogleUMPFormLoadSuccessListener(Action<IConsentForm> successAction)
            {
                this.action = successAction;
            }
            public void OnConsentFormLoadSuccess(IConsentForm f)
            {
                this.action(f);
            }
        }

    }
}
