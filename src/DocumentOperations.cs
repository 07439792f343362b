/*
 * Wraps one DocumentDB client to create, list, filter, replace and delete employee documents in a
 * named database and collection, printing progress and results to the console. The three create
 * methods build a document from a caller's JSON string, a built-in JSON literal or an Employee
 * object, and all of them pass it to the private CreateDocument, which posts it and echoes the
 * stored result. Reads and queries enable cross-partition access. The two delete methods first
 * query to find each document, then delete it with its department name as the partition key value.
 */
using APIs.Models;
using Microsoft.Azure.Documents;
using Microsoft.Azure.Documents.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace APIs
{
    internal class DocumentOperations
    {
        /// <summary>
        /// Built once in the constructor and reused by every operation, so the endpoint and key are
        /// read from AppConfig only when this object is created.
        /// </summary>
        private DocumentClient documentClient;
        
        /// <summary>
        /// The Uri constructor throws if EndPoint is null or not an absolute URI, so a bad setting
        /// fails here, before any request is made.
        /// </summary>
        internal DocumentOperations()
        {
            this.documentClient = new DocumentClient(new Uri(AppConfig.EndPoint), AppConfig.MasterKey);
        }

        internal async Task CreateDocumentUsingJson(string databaseId, string collectionId, string empDetailsInJsonString)
        {
            Console.WriteLine();
            Console.WriteLine($"******************** Create a Document in collection {collectionId} at Database {databaseId} ********************");
            Console.WriteLine();

            // A null or empty string falls back to the overload with the built-in sample, so the
            // banner is printed once here and again there.
            if (string.IsNullOrEmpty(empDetailsInJsonString))
            {
                await CreateDocumentUsingJson(databaseId, collectionId);
            }
            else
            {
                // Without a target type, DeserializeObject yields a JSON token tree, a JObject for
                // an object literal, which the client then serializes as it stands; malformed JSON
                // throws here and nothing is sent.
                var documentObject = JsonConvert.DeserializeObject(empDetailsInJsonString);
                var document = await CreateDocument(databaseId, collectionId, documentObject);
                Console.WriteLine($"Created document {document.Id} from JSON string");
            }

            Console.WriteLine();
        }

        internal async Task CreateDocumentUsingJson(string databaseId, string collectionId)
        {
            Console.WriteLine();
            Console.WriteLine($"******************** Create a Document in collection {collectionId} at Database {databaseId} ********************");
            Console.WriteLine();

            // The literal carries no id property, so the id printed after creation is the one
            // assigned while the document is created.
            string employeeDocument = @"
			{
                ""employee"": {
                    ""title"": ""Quality Assurance Lead"",
                    ""firstName"": ""Jordan"",
                    ""middleName"": ""Lee"",
                    ""lastName"": ""Taylor"",
                    ""suffix"": null,
                    ""department"": {
                        ""name"": ""Engineering"",
                        ""groupName"": ""Research and Development""
                    },
                    ""joiningDate"": ""2007-03-31T00:00:00.0000000""
                }
            }";

            var documentObject = JsonConvert.DeserializeObject(employeeDocument);
            var document = await CreateDocument(databaseId, collectionId, documentObject);
            Console.WriteLine($"Created document {document.Id} from JSON string");
            Console.WriteLine();
        }

        internal async Task CreateDocumentUsingPocoObject(string databaseId, string collectionId)
        {
            Console.WriteLine();
            Console.WriteLine($"******************** Create a Document in collection {collectionId} at Database {databaseId} ********************");
            Console.WriteLine();

            // JoiningDate is taken from the local clock at run time, so each run stores the same
            // day and month five years before that run.
            Employee employeeDocument = new Employee();
            employeeDocument.EmployeeDetails = new EmployeeDetails()
            {
                Title = "Architect",
                FirstName = "Alex",
                MiddleName = "Morgan",
                LastName = "Smith",
                Suffix = "Mr",
                JoiningDate = DateTime.Now.AddYears(-5),
                Department = new Department()
                {
                    Name = "Engineering",
                    GroupName = "Research and Development"
                }
            };
            var document = await CreateDocument(databaseId, collectionId, employeeDocument);
            Console.WriteLine($"Created document {document.Id} from POCOs");
            Console.WriteLine();
        }

        internal async Task GetAllDocumentsAndDisplayResults(string databaseId, string collectionId)
        {
            Console.WriteLine();
            Console.WriteLine($"******************** Fetch all the documents from collection {collectionId} in Database {databaseId} ********************");
            Console.WriteLine();

            Console.WriteLine("Querying for all documents");

            // The same options object is reused on every page, so the continuation token set at
            // the end of one pass is sent with the next request.
            FeedOptions options = new FeedOptions { EnableCrossPartitionQuery = true };

            // Documents are printed as the service returns them, in their stored JSON form, page
            // after page until the service gives no continuation.
            do
            {
                var documents = await this.documentClient.ReadDocumentFeedAsync(
                    UriFactory.CreateDocumentCollectionUri(databaseId, collectionId), options);

                foreach (var document in documents)
                {
                    Console.WriteLine(document);
                }
                // A null or empty token from the service means the last page has been read and
                // ends the loop.
                options.RequestContinuation = documents.ResponseContinuation;
            } while (!string.IsNullOrEmpty(options.RequestContinuation));

            Console.WriteLine();
        }
        
        internal void GetAllDocumentsForASpecificDepartmentAndDisplayResults(string databaseId, string collectionId, string departmentName)
        {
            Console.WriteLine();
            Console.WriteLine($"******************** Fetch all the documents from collection {collectionId} in Database {databaseId} for a Department {departmentName} ********************");
            Console.WriteLine();

            FeedOptions options = new FeedOptions { EnableCrossPartitionQuery = true };

            // The Where clause is translated into a query the service runs, so only matching
            // documents come back, and ToList drains every page synchronously, which is why this
            // method is not async.
            List<Employee> filteredEmployees = this.documentClient
                .CreateDocumentQuery<Employee>(UriFactory.CreateDocumentCollectionUri(databaseId, collectionId), options)
                .Where(d => d.EmployeeDetails.Department.Name == departmentName)
                .ToList();

            Console.WriteLine(string.Format("Found {0} for department --> {1}", filteredEmployees.Count, departmentName));

            foreach (var employee in filteredEmployees)
            {
                // Null name parts concatenate as empty strings, so a missing middle name gives
                // "Alex  Smith" with two spaces.
                string employeeName = employee.EmployeeDetails.FirstName + " " + employee.EmployeeDetails.MiddleName + " " + employee.EmployeeDetails.LastName;
                Console.WriteLine(" Employee Id: " + employee.Id + "; Employee Name: " + employeeName + "; Department Name: " + employee.EmployeeDetails.Department.Name);
            }

            Console.WriteLine();
        }
        
        internal async Task UpdateEmployeeDetails(string databaseId, string collectionId, Employee employee)
        {
            Console.WriteLine();
            Console.WriteLine("******************** Replace Document ********************");
            Console.WriteLine();

            // The whole stored document is overwritten with the given object, and the URI is
            // addressed by employee.Id, so that id must name an existing document or the call
            // throws.
            ResourceResponse<Document> response = await this.documentClient.ReplaceDocumentAsync(
                UriFactory.CreateDocumentUri(databaseId, collectionId, employee.Id), employee);
            
            Document updated = response.Resource;
            // Reads the top-level property named employee back into EmployeeDetails, so it depends
            // on the stored document keeping that name, as in the JSON literal above.
            EmployeeDetails updatedEmployee = updated.GetPropertyValue<EmployeeDetails>("employee");
            string fullName = updatedEmployee.FirstName + " " + updatedEmployee.MiddleName + " " + updatedEmployee.LastName;
            Console.WriteLine(" Employee Id: " + updated.Id + "; Employee Name: " + fullName + ";");
            // RequestCharge is the number of request units the service billed for this call.
            Console.WriteLine("Request charge of replace operation: {0}", response.RequestCharge);
            Console.WriteLine();
        }

        internal async Task DeleteEmployeeByEmployeeName(string databaseId, string collectionId, string employeeName)
        {
            Console.WriteLine();
            Console.WriteLine("******************** Delete Document ********************");
            Console.WriteLine();

            FeedOptions options = new FeedOptions { EnableCrossPartitionQuery = true };

            // Only _self and the department object are projected, because _self is the link
            // DeleteDocumentAsync accepts and the department name supplies each delete's partition
            // key. STARTSWITH matches prefixes, so "Al" selects both Alex and Alan in any of the
            // three name fields.
            string sql = "";
            sql += "SELECT  c._self, c.employee.department ";
            sql += "FROM c WHERE ";
            sql += "STARTSWITH(c.employee.firstName, @employeeName) ";
            sql += "OR STARTSWITH(c.employee.middleName, @employeeName) ";
            sql += "OR STARTSWITH(c.employee.lastName, @employeeName)";

            // A null or empty name binds null, which no name starts with, so it selects nothing.
            SqlQuerySpec querySpec = new SqlQuerySpec(sql, new SqlParameterCollection
            {
                new SqlParameter("@employeeName", string.IsNullOrEmpty(employeeName) ? null : employeeName)
            });

            // The non-generic query returns dynamic rows, so _self and department below are
            // resolved only at run time and must match the names the SELECT list gives each row.
            var objects = this.documentClient.CreateDocumentQuery(
                        UriFactory.CreateDocumentCollectionUri(databaseId, collectionId),
                        querySpec,
                        options
                        ).ToList();
            
            // The query was fully run by ToList above, so this count and the loop below use the
            // same set of rows.
            Console.WriteLine(string.Format("Total {0} documents to be deleted", objects.Count));
            foreach (var obj in objects)
            {
                // Each row carries its own partition key value, the name of the department the
                // query selected, so deletes across partitions are addressed one by one.
                RequestOptions rq = new RequestOptions { PartitionKey = new PartitionKey((string)obj.department.name) };
                // Deletes run one after another, so if one throws, later rows stay stored and the
                // closing count line is not printed.
                await this.documentClient.DeleteDocumentAsync(obj._self, rq);
            }
            Console.WriteLine(string.Format("Deleted {0} from database", objects.Count));
            Console.WriteLine();
        }

        internal async Task DeleteEmployeeById(string databaseId, string collectionId, string employeeId)
        {
            Console.WriteLine();
            Console.WriteLine("******************** Delete Document with Employee Id as " + employeeId + "********************");
            Console.WriteLine();

            FeedOptions feedOptions = new FeedOptions { EnableCrossPartitionQuery = true };

            // First throws InvalidOperationException when no document has this id, so nothing is
            // deleted in that case. The lookup exists only to learn the department name used as
            // the partition key.
            Employee employee = this.documentClient
                .CreateDocumentQuery<Employee>(UriFactory.CreateDocumentCollectionUri(databaseId, collectionId), feedOptions)
                .Where(d => d.Id == employeeId)
                .AsEnumerable()
                .First();

            // The document URI is built from the employeeId argument, and the queried employee
            // contributes only its department name.
            ResourceResponse<Document> response = await this.documentClient.DeleteDocumentAsync(
                UriFactory.CreateDocumentUri(databaseId, collectionId, employeeId),
                new RequestOptions { PartitionKey = new PartitionKey(employee.EmployeeDetails.Department.Name) });

            Console.WriteLine("Request charge of delete operation: {0}", response.RequestCharge);
        }

        /// <summary>
        /// Shared by all three create paths. documentObject may be a JSON token or a plain object,
        /// since the client serializes either. Printing the returned Document writes its JSON as
        /// stored, including the system properties the service adds such as _rid and _etag.
        /// </summary>
        private async Task<Document> CreateDocument(string databaseId, string collectionId, object documentObject)
        {
            var response = await this.documentClient.CreateDocumentAsync(
                    UriFactory.CreateDocumentCollectionUri(databaseId, collectionId),
                    documentObject);
            var document = response.Resource;

            Console.WriteLine("Created a new document: " + document.Id);
            Console.WriteLine(document);
            return document;
        }
    }
}
