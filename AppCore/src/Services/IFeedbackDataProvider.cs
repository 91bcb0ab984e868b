/*
 * Supplies feedback data as a string-to-string dictionary.
 */
using System.Collections.Generic;

namespace AppCore.Services
{
    public interface IFeedbackDataProvider
    {
        IDictionary<string, string> GetData();
    }
}
