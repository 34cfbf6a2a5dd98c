/*
 * Describes a device installation; the JsonProperty attributes make Newtonsoft.Json read and write
 * its properties as installationId, platform, pushChannel and tags, and Tags starts empty rather
 * than null.
 */
using System.Collections.Generic;

namespace SevenDays.Models
{
    public class DeviceInstallation
    {
        [Newtonsoft.Json.JsonProperty("installationId")]
        public string InstallationId { get; set; }

        [Newtonsoft.Json.JsonProperty("platform")]
        public string Platform { get; set; }

        [Newtonsoft.Json.JsonProperty("pushChannel")]
        public string PushChannel { get; set; }

        [Newtonsoft.Json.JsonProperty("tags")]
        public List<string> Tags { get; set; } = new List<string>();
    }
}
