/*
 * Reads the command-line arguments, picks a job by the first one and hands the rest to one of four
 * operation objects for databases, collections, documents, and users with their permissions. One
 * switch matches the command together with a guard on how many arguments came. A known command
 * with too few arguments, or an unknown one, falls through to the usage text. Some jobs look an
 * item up first and print a "No collection" or "No user" line instead of going on when the lookup
 * returns null. Exceptions from the operations are not caught here, so they leave Main.
 */
using APIs.Models;
using Microsoft.Azure.Documents;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace APIs
{
    /// <summary>
    /// The start: the first argument names a job, the next ones are its values.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Square brackets mark optional arguments and angle brackets required ones, matching the
        /// argument-count guards in Main.
        /// </summary>
        private const string Usage = @"Commands:
  databases
  create-database [databaseId]
  delete-database [databaseId]
  collections <databaseId>
  collection <databaseId> <collectionId>
  create-collection <databaseId> <collectionId> [reservedRUs] [partitionKey]
  delete-collection <databaseId> <collectionId>
  create-document <databaseId> <collectionId> [json]
  create-poco-document <databaseId> <collectionId>
  documents <databaseId> <collectionId>
  department <databaseId> <collectionId> <name>
  update-employee <databaseId> <collectionId> <json>
  delete-employee <databaseId> <collectionId> <employeeId>
  delete-employees-by-name <databaseId> <collectionId> <name>
  users <databaseId>
  user <databaseId> <userId>
  create-user <databaseId> <userId>
  delete-user <databaseId> <userId>
  permissions <databaseId> <userId>
  create-permission <databaseId> <userId> <permissionId> <Read|All> <collectionId>
  delete-permission <databaseId> <userId> <permissionId>";

        internal static async Task Main(string[] args)
        {
            DatabaseOperations databaseOperations = new DatabaseOperations();
            CollectionOperations collectionOperations = new CollectionOperations();
            DocumentOperations documentOperations = new DocumentOperations();
            UsersAndPermissionsOperations usersAndPermissionsOperations = new UsersAndPermissionsOperations();
            // Declared once because all switch sections share one scope, so several sections can
            // assign these without clashing declarations.
            DocumentCollection collection;
            User user;

            // An empty argument list yields the empty string, which no case matches, so it reaches
            // the usage text instead of indexing past the array.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "databases":
                    databaseOperations.ViewDatabaseDetails();
                    break;
                // Without an id the no-argument overload runs; the tests expect it to work on a
                // database named TestDatabase.
                case "create-database":
                    if (args.Length > 1) await databaseOperations.CreateDatabase(args[1]);
                    else await databaseOperations.CreateDatabase();
                    break;
                case "delete-database":
                    if (args.Length > 1) await databaseOperations.DeleteDatabase(args[1]);
                    else await databaseOperations.DeleteDatabase();
                    break;
                // The guard counts the command itself, so args.Length > 1 means at least one value
                // follows; "collections" alone fails and reaches the usage text.
                case "collections" when args.Length > 1:
                    collectionOperations.ViewCollectionsInDatabase(args[1]);
                    break;
                case "collection" when args.Length > 2:
                    collection = collectionOperations.GetCollection(args[1], args[2]);
                    if (collection == null) Console.WriteLine("No collection " + args[2] + " in database " + args[1]);
                    else collectionOperations.DisplayCollectionProperties(collection);
                    break;
                // The create-collection cases are tried top to bottom and the first guard that
                // holds wins, so the longest form must come first: for "create-collection db c
                // 400" the length is 4, this guard fails and the next passes 400 reserved RUs.
                // int.Parse throws FormatException on a non-number.
                case "create-collection" when args.Length > 4:
                    await collectionOperations.CreateCollection(args[1], args[2], int.Parse(args[3]), args[4]);
                    break;
                case "create-collection" when args.Length > 3:
                    await collectionOperations.CreateCollection(args[1], args[2], int.Parse(args[3]));
                    break;
                case "create-collection" when args.Length > 2:
                    await collectionOperations.CreateCollection(args[1], args[2]);
                    break;
                case "delete-collection" when args.Length > 2:
                    await collectionOperations.DeleteCollection(args[1], args[2]);
                    break;
                case "create-document" when args.Length > 2:
                    // A missing fourth argument passes null; the tests show this stores a sample
                    // employee instead of parsed JSON.
                    await documentOperations.CreateDocumentUsingJson(args[1], args[2], args.Length > 3 ? args[3] : null);
                    break;
                case "create-poco-document" when args.Length > 2:
                    await documentOperations.CreateDocumentUsingPocoObject(args[1], args[2]);
                    break;
                case "documents" when args.Length > 2:
                    await documentOperations.GetAllDocumentsAndDisplayResults(args[1], args[2]);
                    break;
                case "department" when args.Length > 3:
                    documentOperations.GetAllDocumentsForASpecificDepartmentAndDisplayResults(args[1], args[2], args[3]);
                    break;
                case "update-employee" when args.Length > 3:
                    // The JSON is turned into an Employee before the call, so malformed JSON makes
                    // JsonConvert throw out of Main.
                    await documentOperations.UpdateEmployeeDetails(args[1], args[2], JsonConvert.DeserializeObject<Employee>(args[3]));
                    break;
                case "delete-employee" when args.Length > 3:
                    await documentOperations.DeleteEmployeeById(args[1], args[2], args[3]);
                    break;
                case "delete-employees-by-name" when args.Length > 3:
                    await documentOperations.DeleteEmployeeByEmployeeName(args[1], args[2], args[3]);
                    break;
                case "users" when args.Length > 1:
                    usersAndPermissionsOperations.ViewUsers(usersAndPermissionsOperations.GetAllUsers(args[1]));
                    break;
                case "create-user" when args.Length > 2:
                    await usersAndPermissionsOperations.CreateUser(args[1], args[2]);
                    break;
                case "delete-user" when args.Length > 2:
                    await usersAndPermissionsOperations.DeleteUser(args[1], args[2]);
                    break;
                // Four commands share one user lookup, each label keeping its own argument count;
                // afterwards the code branches on args[0] to know which label matched.
                case "user" when args.Length > 2:
                case "permissions" when args.Length > 2:
                case "create-permission" when args.Length > 5:
                case "delete-permission" when args.Length > 3:
                    user = usersAndPermissionsOperations.GetuserDetailsByUserId(args[1], args[2]);
                    if (user == null)
                    {
                        Console.WriteLine("No user " + args[2] + " in database " + args[1]);
                    }
                    else if (args[0] == "user")
                    {
                        usersAndPermissionsOperations.ViewUser(user);
                    }
                    else if (args[0] == "permissions")
                    {
                        usersAndPermissionsOperations.ViewPermissionsForAUser(user);
                    }
                    else if (args[0] == "delete-permission")
                    {
                        await usersAndPermissionsOperations.DeletePermission(user, args[3]);
                    }
                    else
                    {
                        // Only create-permission reaches here; the permission is granted on the
                        // collection's SelfLink, so the collection is looked up by id first.
                        // Enum.Parse is case-sensitive, so the mode is written Read or All; an
                        // unknown name throws ArgumentException.
                        collection = collectionOperations.GetCollection(args[1], args[5]);
                        if (collection == null) Console.WriteLine("No collection " + args[5] + " in database " + args[1]);
                        else await usersAndPermissionsOperations.CreatePermission(user, args[3], Enum.Parse<PermissionMode>(args[4]), collection.SelfLink);
                    }
                    break;
                // Reached by unknown commands and by known ones whose argument-count guard fails.
                default:
                    Console.WriteLine(Usage);
                    break;
            }
        }
    }
}
