/*
 * JSON-mapped department record holding a department name and its group name.
 */
using Newtonsoft.Json;

namespace APIs.Models
{
    class Department
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "groupName")]
        public string GroupName { get; set; }
    }
}
