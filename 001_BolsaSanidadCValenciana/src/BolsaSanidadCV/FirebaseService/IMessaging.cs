/*
 * Contract for topic subscription and sending messages; one send method also carries the selected
 * category and department.
 */
namespace BolsaSanidadCV.FirebaseService
{
    public interface IMessaging
    {
        void Subscribe(string topic);
        void Unsubscribe(string topic);
        void Send(string message, string to, string from, string userPost);
        void SendPuntosLlamamiento(string message, string to, string from, string userPuntosLlamamiento, string categoriaSelected, string departamentoSelected);
    }
}
