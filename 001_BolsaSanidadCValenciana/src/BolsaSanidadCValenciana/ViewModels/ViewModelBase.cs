/*
 * Base of the view models: raises PropertyChanged so that the pages' bindings follow the values.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BolsaSanidadCValenciana.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
