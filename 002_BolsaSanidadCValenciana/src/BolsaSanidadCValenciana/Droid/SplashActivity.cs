/*
 * The launcher activity: MainActivity is not one (MainLauncher = false), so a start from the home
 * screen comes here and opens MainActivity without a "page" extra, which App reads as a normal start.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace BolsaSanidadCValenciana.Droid
{
    [Activity(Label = "BolsaSanidadCValenciana.Droid", Icon = "@drawable/ic_launcher", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(new Intent(this, typeof(MainActivity)));
            Finish();
        }
    }
}
