/*
 * Reads the Cosmos DB endpoint and key from the AzureCosmsDB section of appsettings.json once, in
 * the static constructor, and hands them out as strings for building clients.
 */
using Microsoft.Extensions.Configuration;

namespace APIs
{
    static class AppConfig
    {
        static IConfigurationSection azureCosmosDBSettings;
        static AppConfig()
        {
            // Since the file is optional, a missing file leaves the section empty and both
            // properties return null.
            var builder = new ConfigurationBuilder().AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);
            var configuration = builder.Build();

            azureCosmosDBSettings = configuration.GetSection("AzureCosmsDB");
        }

        public static string EndPoint
        {
            get
            {
                return azureCosmosDBSettings["Endpoint"];
            }
        }

        public static string MasterKey
        {
            get
            {
                return azureCosmosDBSettings["PrimaryKey"];
            }
        }
    }
}
