using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Azure.Documents;
using Microsoft.Azure.Documents.Client;
using Microsoft.Azure.Documents.Linq;
using System.Net;

namespace APIs
{
    /// <summary>
    /// Each instance opens its own DocumentClient from the endpoint and key in the settings file.
    /// </summary>
    class CollectionOperations
    {
        private DocumentClient documentClient;

        internal CollectionOperations()
        {
            // Throws at construction if the endpoint setting is absent, since new Uri rejects
            // null.
            documentClient = new DocumentClient(new Uri(AppConfig.EndPoint), AppConfig.MasterKey);
        }

        internal void ViewCollectionsInDatabase(string databaseId)
        {
            Console.WriteLine();
            Console.WriteLine("******************** Collections Details at " + databaseId + " ********************");

            // ToList runs the query to completion, so the count printed below covers every
            // collection returned, and zero collections prints only the total.
            List<DocumentCollection> collections = documentClient.CreateDocumentCollectionQuery("dbs/" + databaseId).ToList();

            int i = 0;
            foreach (DocumentCollection d in collections)
            {
                i = i + 1;
                Console.WriteLine();
                Console.WriteLine(string.Format(" Collection #{0}", i));
                DisplayCollectionProperties(d);
            }

            Console.WriteLine();
            Console.WriteLine(String.Format("Total collections in {0} database: {1}", databaseId, collections.Count));
        }

        //This code snippet demonstrates how to view all an existing collection within an database account
        //by searching up the collection's unique ID.
        //
        // NOTE: The unique ID only includes what is found after "/colls/" in the Resource's selfLink
        internal DocumentCollection GetCollection(string databaseId, string collectionId)
        {
            Uri database = UriFactory.CreateDatabaseUri(databaseId);
            

            // Returns null when no collection in the database has this ID; the filter is applied
            // in the query rather than after listing every collection.
            DocumentCollection checkCollectionExists = documentClient.CreateDocumentCollectionQuery(database).Where(c => c.Id == collectionId).AsEnumerable().FirstOrDefault();

            return checkCollectionExists;
        }

        // This code snippet demonstrates how to create a collection using the DocumentClient.CreateDocumentCollectionAsync method.
        // This operation reserves a fixed set of resources based upon the requested throughput for a given set of partitions, and
        // allows scaling RUs independently of storage for a given collection.
        internal async Task CreateCollection(string databaseId, string collectionId, int reservedRUs =1000,string partitionKey= "/testPartitionKey")
        {
            Console.WriteLine();
            Console.WriteLine("******************** Create Collection " + collectionId + " in Database " + databaseId + " ********************");
            Console.WriteLine();
            Console.WriteLine(string.Format(" Throughput: {0} RU/sec", reservedRUs));
            Console.WriteLine(" Partition Key: " + partitionKey);
            Console.WriteLine();

            PartitionKeyDefinition partitionKeyDefinition = new PartitionKeyDefinition();
            // The path is fixed at creation and cannot be changed later; documents are spread
            // across partitions by the value found at this path.
            partitionKeyDefinition.Paths.Add(partitionKey);

            DocumentCollection collectionDefinition = new DocumentCollection
            {
                Id = collectionId,
                PartitionKey = partitionKeyDefinition
            };

            // Throughput is reserved on the collection itself at creation, in RU/sec; the default
            // reserves 1000.
            RequestOptions options = new RequestOptions
            {
                OfferThroughput = reservedRUs
            };

            // Fails if a collection with this ID already exists or the database does not exist;
            // the exception is not caught here.
            ResourceResponse<DocumentCollection> result = await documentClient.CreateDocumentCollectionAsync("dbs/" + databaseId, collectionDefinition, options);

            DocumentCollection collection = result.Resource;

            Console.WriteLine("Created new collection");
            DisplayCollectionProperties(collection);
        }

        // This code serves as an example of finding and existing DocumnetCollection within a single Database, by ID
        internal DocumentCollection FindDocumentCollection(string databaseId, string collectionId)
        {

            var found = documentClient.CreateDocumentCollectionQuery("dbs/" + databaseId).Where(x => x.Id == collectionId).ToList();


            // SingleOrDefault returns null when nothing matches and throws if the query yields
            // more than one collection with this ID.
            return found.SingleOrDefault();

        }
        
        internal async Task DeleteCollection(string databaseId, string collectionId)
        {
            Console.WriteLine();
            Console.WriteLine("******************** Delete Collection " + collectionId + " in Database " + databaseId + " ********************");
            var collectionUri = UriFactory.CreateDocumentCollectionUri(databaseId, collectionId);
            // Deletes the collection and all its documents; a missing collection surfaces as an
            // exception and the closing line never prints.
            await documentClient.DeleteDocumentCollectionAsync(collectionUri);

            Console.WriteLine("******************** Deleted Collection " + collectionId + " in Database " + databaseId + " ********************");
        }

        internal void DisplayCollectionProperties(DocumentCollection collection)
        {
            Console.WriteLine("               ID: " + collection.Id);
            Console.WriteLine("      Resource ID: " + collection.ResourceId);
            Console.WriteLine("        Self Link: " + collection.SelfLink);
            Console.WriteLine("            E-Tag: " + collection.ETag);
            Console.WriteLine(String.Format("        Timestamp: {0}", collection.Timestamp));
        }




    }
}
