/*
 * Creates, lists and deletes Azure Cosmos DB databases through one DocumentClient built from the
 * endpoint and key that AppConfig supplies. Each method prints a banner, sends one request and
 * writes the outcome to the console. The parameterless create and delete overloads both use the
 * fixed id "TestDatabase", so they pair up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Azure.Documents;
using Microsoft.Azure.Documents.Client;



namespace APIs
{
    internal class DatabaseOperations
    {
        private DocumentClient documentClient;
        internal DatabaseOperations()
        {
            // Reading AppConfig here runs its static constructor on first use.
            documentClient= new DocumentClient(new Uri(AppConfig.EndPoint), AppConfig.MasterKey);
        }
        internal void ViewDatabaseDetails()
        {
            Console.WriteLine();
            Console.WriteLine("******************** Database Details ********************");
            // ToList runs the query and holds every database in the account, so the total printed
            // below matches the rows listed.
            List<Database> databases = documentClient.CreateDatabaseQuery().ToList();

            foreach (Database d in databases)
            {
                Console.WriteLine(" Database Id: " + d.Id + "; Rid: " + d.ResourceId);
            }

            Console.WriteLine();
            Console.WriteLine(String.Format("Total Azure Cosmos DB database : {0}",  databases.Count));
        }

        internal async Task CreateDatabase()
        {

            Console.WriteLine();
            Console.WriteLine("******************** Create Database at Azure Cosmos DB********************");
            Database databaseDefinition = new Database { Id = "TestDatabase"};

            // The response's Resource carries values the service assigns, such as ResourceId,
            // which the local definition lacks.
            ResourceResponse<Database> result = await documentClient.CreateDatabaseAsync(databaseDefinition);

            Database database = result.Resource;

            Console.WriteLine(" New Database--> Id: " + database.Id + "; New Database--> Rid: " + database.ResourceId);
        }

        internal async Task<Database> CreateDatabase(string databaseId)
        {

            Console.WriteLine();
            Console.WriteLine("******************** Create Database at Azure Cosmos DB********************");
            Database databaseDefinition = new Database { Id = databaseId};

            ResourceResponse<Database> result = await documentClient.CreateDatabaseAsync(databaseDefinition);

            Database database = result.Resource;

            Console.WriteLine(" New Database--> Id: " + database.Id + "; New Database--> Rid: " + database.ResourceId);

            // Returns the service's copy, not databaseDefinition, so callers get the assigned
            // ResourceId.
            return database;
        }

        internal async Task DeleteDatabase()
        {
            Console.WriteLine();
            Console.WriteLine("******************** Delete Database at Azure Cosmos DB********************");
            // Builds the id-based link dbs/TestDatabase, matching the id used by the parameterless
            // CreateDatabase.
            Uri databaseUri = UriFactory.CreateDatabaseUri("TestDatabase");
            await documentClient.DeleteDatabaseAsync(databaseUri);
        }
        internal async Task DeleteDatabase(string databaseId)
        {
            Console.WriteLine();
            Console.WriteLine("******************** Delete Database at Azure Cosmos DB********************");
            Uri databaseUri = UriFactory.CreateDatabaseUri(databaseId);
            await documentClient.DeleteDatabaseAsync(databaseUri);
        }
    }
}
