/*
 * JSON-mapped employee document that pairs an id with a nested details object holding the name
 * parts, the joining date and a Department.
 */
using System;
using Newtonsoft.Json;

namespace APIs.Models
{
    class Employee
    {
        [JsonProperty(PropertyName = "id")]
        public String Id { get; set; }

        /// <summary>
        /// Maps the nested employee object, which stays null when the JSON has no employee field.
        /// </summary>
        [JsonProperty(PropertyName = "employee")]
        public EmployeeDetails EmployeeDetails { get; set; }
    }

    class EmployeeDetails
    {
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "firstName")]
        public string FirstName { get; set; }

        [JsonProperty(PropertyName = "middleName")]
        public string MiddleName { get; set; }

        [JsonProperty(PropertyName = "lastName")]
        public string LastName { get; set; }

        [JsonProperty(PropertyName = "suffix")]
        public string Suffix { get; set; }

        /// <summary>
        /// Because DateTime is a non-nullable struct, a document without joiningDate leaves this at
        /// DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty(PropertyName = "joiningDate")]
        public DateTime JoiningDate { get; set; }

        [JsonProperty(PropertyName = "department")]
        public Department Department { get; set; }
    }
}
