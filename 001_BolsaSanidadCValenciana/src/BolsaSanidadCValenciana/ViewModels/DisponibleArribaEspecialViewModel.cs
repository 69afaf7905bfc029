/*
 * The same count as DisponibleArribaViewModel, for people above the user in the special
 * available state.
 */
namespace BolsaSanidadCValenciana.ViewModels
{
    public class DisponibleArribaEspecialViewModel : DisponibleArribaViewModel
    {
        public DisponibleArribaEspecialViewModel() : base("DISPONIBLE ESPECIAL")
        {
        }
    }
}
