/*
 * Contract for showing a message in a modal popup and hiding it.
 */
namespace BolsaSanidadCValenciana.Modals
{
    public interface IModalPopup
    {
        void Show(string message);
        void Hidden();
    }
}
