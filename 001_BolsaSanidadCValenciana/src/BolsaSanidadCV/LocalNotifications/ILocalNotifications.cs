/*
 * Contract for raising a local notification tied to a page, with extra data.
 */
using System.Collections.Generic;

namespace BolsaSanidadCV.LocalNotifications
{
    public interface ILocalNotifications
    {
        void Send(string title, string message, string page, IDictionary<string, string> data);
    }

}
