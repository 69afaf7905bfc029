/*
 * Contract for logging an event by id, alone, with one named parameter or with a parameter
 * dictionary.
 */
using System.Collections.Generic;

namespace BolsaSanidadCValenciana.Analytics
{
    public interface IAnalyticsService
    {
        void LogEvent(string eventId);
        void LogEvent(string eventId, string paramName, string value);
        void LogEvent(string eventId, IDictionary<string, string> parameters);
    }
}
