/*
 * Push-notification settings: an Android sender id and the list of platforms.
 */
using MibeRex.Converters;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MibeRex.Entities
{
    public class PushNotifications
    {
        public string AndroidSenderId { get; set; }

        public IEnumerable<string> Platforms { get; set; }
    }
}
