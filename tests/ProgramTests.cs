/*
 * Drives Program.Main with argument arrays and checks the text it prints, one test per command.
 * Run swaps Console.Out for a StringWriter around each call and returns what was written. The
 * helpers build on Run to create a fresh database, an employees collection partitioned on the
 * department name, and employee documents. Each test makes its own uniquely named database, so
 * counts such as collections or users start from zero and tests need not clean up after
 * themselves.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Azure.Documents;
using Xunit;

// Console capture is global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace APIs.Tests
{
    /// <summary>
    /// Runs the program's start with a command, as a user would, against the Cosmos DB stand-in.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Console.Out is restored in finally so a command that throws, such as a duplicate create,
        /// does not leave later tests writing into this StringWriter; the exception still reaches
        /// the test and no output is returned.
        /// </summary>
        private static async Task<string> Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                await Program.Main(args);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        private static async Task<string> NewDatabase()
        {
            // The N format gives 32 hex digits with no hyphens, so each call names a new database
            // and avoids the Conflict a repeated id raises, as the duplicate test shows.
            string databaseId = "db-" + Guid.NewGuid().ToString("N");
            await Run("create-database", databaseId);
            return databaseId;
        }

        private static async Task<string> NewEmployeeCollection()
        {
            string databaseId = await NewDatabase();
            // The partition key path /employee/department/name points into the nested JSON that
            // CreateEmployee writes, so documents are partitioned by department; "400" becomes the
            // reserved RUs.
            await Run("create-collection", databaseId, "employees", "400", "/employee/department/name");
            return databaseId;
        }

        private static Task<string> CreateEmployee(string databaseId, string id, string firstName, string lastName, string department)
        {
            // Values are spliced in without escaping, so callers pass simple words. For e1, Ann,
            // Lee, Sales it sends
            // {"id":"e1","employee":{"firstName":"Ann","middleName":"M","lastName":"Lee","department":{"name":"Sales"}}};
            // the fixed middle name M is why names print as "Ann M Lee".
            return Run("create-document", databaseId, "employees",
                "{\"id\":\"" + id + "\",\"employee\":{\"firstName\":\"" + firstName + "\",\"middleName\":\"M\",\"lastName\":\"" + lastName
                + "\",\"department\":{\"name\":\"" + department + "\"}}}");
        }

        [Fact]
        public async Task NoCommandPrintsTheCommands()
        {
            // With no arguments args[0] is never read and the usage text comes out; "collections"
            // without a database id must print exactly the same text because its guard fails.
            string output = await Run();
            Assert.Contains("create-permission <databaseId> <userId> <permissionId> <Read|All> <collectionId>", output);
            Assert.Equal(output, await Run("collections"));
        }

        [Fact]
        public async Task DatabasesListsEachCreatedDatabase()
        {
            string first = await NewDatabase();
            string second = await NewDatabase();

            string output = await Run("databases");

            // The leading space and trailing semicolon tie each match to the printed id field.
            Assert.Contains(" Database Id: " + first + ";", output);
            Assert.Contains(" Database Id: " + second + ";", output);
        }

        [Fact]
        public async Task DeleteDatabaseRemovesIt()
        {
            string databaseId = await NewDatabase();
            // The no-id create works on TestDatabase, and the no-id delete below removes it again,
            // so a later run can create it afresh.
            Assert.Contains("Id: TestDatabase;", await Run("create-database"));

            await Run("delete-database", databaseId);
            await Run("delete-database");

            string output = await Run("databases");
            Assert.DoesNotContain(databaseId, output);
            Assert.DoesNotContain("TestDatabase", output);
        }

        [Fact]
        public async Task CreateDatabaseTwiceSurfacesTheConflict()
        {
            string databaseId = await NewDatabase();

            // Main does not catch the service error, so the DocumentClientException passes through
            // Run to the test, which checks for HTTP 409 Conflict.
            DocumentClientException error = await Assert.ThrowsAsync<DocumentClientException>(() => Run("create-database", databaseId));
            Assert.Equal(System.Net.HttpStatusCode.Conflict, error.StatusCode);
        }

        [Fact]
        public async Task CollectionsListsTheCreatedCollection()
        {
            string databaseId = await NewDatabase();
            // With only two ids the collection gets the default partition key /testPartitionKey;
            // the count below is 1 because the database is new.
            Assert.Contains(" Partition Key: /testPartitionKey", await Run("create-collection", databaseId, "defaults"));

            string output = await Run("collections", databaseId);

            Assert.Contains("               ID: defaults", output);
            Assert.Contains("Total collections in " + databaseId + " database: 1", output);
        }

        [Fact]
        public async Task CollectionShowsItsPropertiesOrSaysItIsMissing()
        {
            string databaseId = await NewEmployeeCollection();

            Assert.Contains("        Self Link: /dbs/", await Run("collection", databaseId, "employees"));
            // Equal rather than Contains: a missing collection must print only that one line,
            // ending with the newline WriteLine adds.
            Assert.Equal("No collection unknown in database " + databaseId + Environment.NewLine, await Run("collection", databaseId, "unknown"));
        }

        [Fact]
        public async Task DeleteCollectionRemovesIt()
        {
            string databaseId = await NewEmployeeCollection();

            await Run("delete-collection", databaseId, "employees");

            Assert.Contains("Total collections in " + databaseId + " database: 0", await Run("collections", databaseId));
        }

        [Fact]
        public async Task CreateDocumentStoresJsonOrTheSample()
        {
            string databaseId = await NewEmployeeCollection();

            Assert.Contains("Created document e1 from JSON string", await CreateEmployee(databaseId, "e1", "Ann", "Lee", "Sales"));
            // No JSON argument, so the sample employee with first name Jordan is stored.
            await Run("create-document", databaseId, "employees");

            string output = await Run("documents", databaseId, "employees");
            Assert.Contains("\"id\": \"e1\"", output);
            Assert.Contains("\"firstName\": \"Jordan\"", output);

            // Past one page of the feed.
            for (int i = 2; i <= 101; i++)
            {
                await CreateEmployee(databaseId, "e" + i, "Ann", "Lee", "Sales");
            }
            output = await Run("documents", databaseId, "employees");
            // e2 to e101 add 100 to e1 and the sample, giving 102; splitting on the id key yields
            // one more piece than there are matches, hence the minus one.
            Assert.Equal(102, output.Split("\"id\": ").Length - 1);
        }

        [Fact]
        public async Task CreatePocoDocumentStoresTheEmployee()
        {
            string databaseId = await NewEmployeeCollection();

            Assert.Contains("from POCOs", await Run("create-poco-document", databaseId, "employees"));

            // The POCO path stores an employee with first name Alex.
            Assert.Contains("\"firstName\": \"Alex\"", await Run("documents", databaseId, "employees"));
        }

        [Fact]
        public async Task DepartmentFindsOnlyItsEmployees()
        {
            string databaseId = await NewEmployeeCollection();
            await CreateEmployee(databaseId, "e1", "Ann", "Lee", "Sales");
            await CreateEmployee(databaseId, "e2", "Bo", "Ray", "Sales");
            await CreateEmployee(databaseId, "e3", "Cy", "Fox", "Support");

            string output = await Run("department", databaseId, "employees", "Sales");

            // e1 and e2 are in Sales and e3 in Support, so two are found; each line shows id,
            // first, middle and last name, and department.
            Assert.Contains("Found 2 for department --> Sales", output);
            Assert.Contains(" Employee Id: e2; Employee Name: Bo M Ray; Department Name: Sales", output);
            Assert.DoesNotContain("e3", output);
        }

        [Fact]
        public async Task UpdateEmployeeReplacesTheName()
        {
            string databaseId = await NewEmployeeCollection();
            await CreateEmployee(databaseId, "e1", "Ann", "Lee", "Sales");

            string output = await Run("update-employee", databaseId, "employees",
                "{\"id\":\"e1\",\"employee\":{\"firstName\":\"Anna\",\"middleName\":\"M\",\"lastName\":\"Lee\",\"department\":{\"name\":\"Sales\"}}}");

            Assert.Contains(" Employee Id: e1; Employee Name: Anna M Lee;", output);
            // The listing proves the new name was stored, not only echoed by the update.
            Assert.Contains("\"firstName\": \"Anna\"", await Run("documents", databaseId, "employees"));
        }

        [Fact]
        public async Task DeleteEmployeeRemovesOnlyThatEmployee()
        {
            string databaseId = await NewEmployeeCollection();
            await CreateEmployee(databaseId, "e1", "Ann", "Lee", "Sales");
            await CreateEmployee(databaseId, "e2", "Bo", "Ray", "Support");

            // e2 is in Support and e1 in Sales, so they sit in different partitions; deleting e2
            // must leave e1.
            Assert.Contains("Request charge of delete operation:", await Run("delete-employee", databaseId, "employees", "e2"));

            string output = await Run("documents", databaseId, "employees");
            Assert.Contains("\"id\": \"e1\"", output);
            Assert.DoesNotContain("\"id\": \"e2\"", output);
        }

        [Fact]
        public async Task DeleteEmployeesByNameRemovesEveryMatch()
        {
            string databaseId = await NewEmployeeCollection();
            await CreateEmployee(databaseId, "e1", "Kim", "Lee", "Sales");
            await CreateEmployee(databaseId, "e2", "Bo", "Kimball", "Support");
            await CreateEmployee(databaseId, "e3", "Cy", "Fox", "Sales");

            // Kim matches e1 by first name and e2 by the last name Kimball, so the expected 2
            // means a match on part of either name; e3, Cy Fox, does not match.
            Assert.Contains("Total 2 documents to be deleted", await Run("delete-employees-by-name", databaseId, "employees", "Kim"));

            string output = await Run("documents", databaseId, "employees");
            Assert.DoesNotContain("\"id\": \"e1\"", output);
            Assert.DoesNotContain("\"id\": \"e2\"", output);
            Assert.Contains("\"id\": \"e3\"", output);

            // An empty name must match nothing, so zero documents are deleted and e3 survives.
            Assert.Contains("Total 0 documents to be deleted", await Run("delete-employees-by-name", databaseId, "employees", ""));
            Assert.Contains("\"id\": \"e3\"", await Run("documents", databaseId, "employees"));
        }

        [Fact]
        public async Task UsersAreCreatedShownAndDeleted()
        {
            string databaseId = await NewDatabase();
            Assert.Contains("          User ID: alice", await Run("create-user", databaseId, "alice"));

            Assert.Contains("Total users in database : 1", await Run("users", databaseId));
            Assert.Contains(" Permissions Link: /dbs/", await Run("user", databaseId, "alice"));
            // A missing user prints the "No user" line rather than throwing.
            Assert.Contains("No user bob in database " + databaseId, await Run("user", databaseId, "bob"));

            await Run("delete-user", databaseId, "alice");
            Assert.Contains("Total users in database : 0", await Run("users", databaseId));
        }

        [Fact]
        public async Task PermissionsListsTheCreatedPermissionWithItsToken()
        {
            string databaseId = await NewEmployeeCollection();
            await Run("create-user", databaseId, "alice");

            Assert.Contains("  Permission Mode: Read", await Run("create-permission", databaseId, "alice", "reader", "Read", "employees"));
            // The unknown collection stops the command before any permission is made, so writer
            // never exists and the total below stays 1.
            Assert.Contains("No collection unknown", await Run("create-permission", databaseId, "alice", "writer", "All", "unknown"));

            string output = await Run("permissions", databaseId, "alice");
            Assert.Contains("    Permission ID: reader", output);
            // Only a non-empty token after the label is required, since its value differs per run.
            Assert.Matches("            Token: \\S+", output);
            Assert.Contains("Total permissions for alice: 1", output);
        }

        [Fact]
        public async Task DeletePermissionRemovesOnlyThatPermission()
        {
            string databaseId = await NewEmployeeCollection();
            await Run("create-user", databaseId, "alice");
            await Run("create-permission", databaseId, "alice", "reader", "Read", "employees");
            await Run("create-permission", databaseId, "alice", "writer", "All", "employees");

            await Run("delete-permission", databaseId, "alice", "reader");

            string output = await Run("permissions", databaseId, "alice");
            // After reader is deleted, writer alone remains, so the count drops from 2 to 1.
            Assert.Contains("    Permission ID: writer", output);
            Assert.Contains("Total permissions for alice: 1", output);
        }
    }
}
