/*
 * Android busy popup behind IModalPopup: Show opens (or re-labels) one progress dialog on the
 * current activity, Hidden closes it. Not built on this machine (no Android workload).
 */
using Android.App;
using BolsaSanidadCValenciana.Modals;
using Plugin.CurrentActivity;
using Xamarin.Forms;

[assembly: Dependency(typeof(BolsaSanidadCValenciana.Droid.Modals.ModalPopupDroid))]
namespace BolsaSanidadCValenciana.Droid.Modals
{
    public class ModalPopupDroid : IModalPopup
    {
        private static ProgressDialog _dialog;

        public void Show(string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_dialog == null)
                {
                    _dialog = new ProgressDialog(CrossCurrentActivity.Current.Activity);
                    _dialog.SetCancelable(false);
                }
                _dialog.SetMessage(message);
                _dialog.Show();
            });
        }

        public void Hidden()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _dialog?.Dismiss();
                _dialog = null;
            });
        }
    }
}
