/*
 * Manages database users and their permissions through one DocumentClient built from the
 * configured endpoint and key, and prints each step and result to the console. Users are listed,
 * looked up, created and deleted by database ID. Permissions are reached through a User's
 * permissions link and self link, so callers first obtain a User from the service, for example
 * from CreateUser or GetuserDetailsByUserId, before creating, viewing or deleting its permissions.
 * The create methods echo the resource the service returns through the matching View method.
 */
using APIs.Models;
using Microsoft.Azure.Documents;
using Microsoft.Azure.Documents.Client;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace APIs
{
    class UsersAndPermissionsOperations
    {
        /// <summary>
        /// Shared by every method below and created once in the constructor.
        /// </summary>
        private DocumentClient documentClient;
        internal UsersAndPermissionsOperations()
        {
            // Reads the endpoint and key from AppConfig; new Uri throws UriFormatException if the
            // endpoint is not a valid absolute URI.
            this.documentClient = new DocumentClient(new Uri(AppConfig.EndPoint), AppConfig.MasterKey);
        }
        internal List<User> GetAllUsers(string databaseId)
        {
            Console.WriteLine();
            Console.WriteLine("********** Fetch Users in " + databaseId + " **********");

            // ToList runs the user feed query synchronously and pulls every user in the database
            // into memory.
            List<User> users = documentClient.CreateUserQuery(UriFactory.CreateDatabaseUri(databaseId))
                                                 .ToList();

            return users;
        }

        internal User GetuserDetailsByUserId(string databaseId, string userId)
        {
            Console.WriteLine();
            Console.WriteLine("********** Fetch User deatils for User Id " + userId + " **********");
            List<User> users = GetAllUsers(databaseId);
            // The ID match is exact and case-sensitive, done in memory over the full list;
            // FirstOrDefault returns null when no user has that ID, so callers must check the
            // result.
            User user = users.Where(u => u.Id == userId)
                             .FirstOrDefault();

            return user;
        }
        internal void ViewUsers(List<User> users)
        {
            Console.WriteLine();
            Console.WriteLine("********** Viewing Users **********");
            foreach (User user in users)
            {
                Console.WriteLine();
                ViewUser(user);
            }

            Console.WriteLine();
            // The total is the list's own count, so it always equals the number of users printed
            // above.
            Console.WriteLine(string.Format("Total users in database : {0}", users.Count));
        }

        internal void ViewUser(User user)
        {
            Console.WriteLine();
            Console.WriteLine("********** User Details **********");
            Console.WriteLine("          User ID: " + user.Id);
            Console.WriteLine("      Resource ID: " + user.ResourceId);
            Console.WriteLine("        Self Link: " + user.SelfLink);
            Console.WriteLine(" Permissions Link: " + user.PermissionsLink);
            Console.WriteLine(string.Format("        Timestamp: {0}", user.Timestamp));
        }
        internal async Task<User> CreateUser(string databaseId, string userId)
        {
            Console.WriteLine();
            Console.WriteLine("********** Creating User " + userId + " **********");

            // Only the ID is set here; the service assigns the resource ID, links and timestamp,
            // which is why the returned resource, not this object, is shown and returned.
            User user = new User
            {
                Id = userId
            };
            // A failed create throws from this awaited call, so nothing is printed or returned in
            // that case.
            ResourceResponse<User> result = await this.documentClient.CreateUserAsync(
                UriFactory.CreateDatabaseUri(databaseId), user);
            User createdUser = result.Resource;
            Console.WriteLine("Created a new user");
            ViewUser(createdUser);
            return createdUser;
        }

        internal async Task DeleteUser(string databaseId, string userId)
        {
            Console.WriteLine();
            Console.WriteLine("********** Deleting User " + userId + " **********");
            // Addresses the user by database and user ID alone, so no lookup is needed, unlike the
            // first permission delete.
            Uri userUri = UriFactory.CreateUserUri(databaseId, userId);
            await this.documentClient.DeleteUserAsync(userUri);
            Console.WriteLine("Deleted user " + userId);
        }

        internal void ViewPermissionsForAUser(User user)
        {
            Console.WriteLine();
            Console.WriteLine("********** View Permissions for a User: " + user.Id + " **********");
            // Uses the user's permissions link, so the User must be one returned by the service; a
            // locally built User carries no such link.
            List<Permission> perms = documentClient.CreatePermissionQuery(user.PermissionsLink)
                                             .ToList();

            int count = 0;
            foreach (Permission perm in perms)
            {
                // Incremented before printing, so numbering starts at 1: with two permissions the
                // headers read Permission #1 and Permission #2.
                count++;
                Console.WriteLine();
                Console.WriteLine(string.Format("Permission #{0}", count));

                ViewPermission(perm);
            }
            Console.WriteLine();
            Console.WriteLine(string.Format("Total permissions for {0}: {1}", user.Id, perms.Count));
        }
        internal void ViewPermission(Permission perm)
        {
            Console.WriteLine();
            Console.WriteLine("********** Viewing Permissions **********");
            Console.WriteLine("    Permission ID: " + perm.Id);
            Console.WriteLine("      Resource ID: " + perm.ResourceId);
            Console.WriteLine(string.Format("  Permission Mode: {0}", perm.PermissionMode));
            Console.WriteLine("            Token: " + perm.Token);
            Console.WriteLine(string.Format("        Timestamp: {0}", perm.Timestamp));
        }

        internal async Task<Permission> CreatePermission(User user, string permId, PermissionMode permissionMode, string resourceLink)
        {
            Console.WriteLine();
            Console.WriteLine("********** Creating Permission " + permId + " for User:" + user.Id + " **********");
            // ResourceLink names the resource this permission grants access to, at the level given
            // by permissionMode.
            Permission permDefinition = new Permission
            {
                Id = permId,
                PermissionMode = permissionMode,
                ResourceLink = resourceLink
            };
            // Created under the user's self link, so user must be a User returned by the service.
            ResourceResponse<Permission> result = await this.documentClient.CreatePermissionAsync(user.SelfLink, permDefinition);
            Permission perm = result.Resource;
            Console.WriteLine("Created a new permission");
            ViewPermission(perm);
            return perm;

        }

        internal async Task DeletePermission(User user, string permissionId)
        {
            Console.WriteLine();
            Console.WriteLine("********** Deleting Permission: " + permissionId + " from User: " + user.Id + " **********");
            // Fetches all of the user's permissions and matches the ID in memory; First throws
            // InvalidOperationException when none matches, before anything is deleted.
            Permission permission = documentClient.CreatePermissionQuery(user.PermissionsLink)
                                             .ToList()
                                             .First(p => p.Id == permissionId);
            await this.documentClient.DeletePermissionAsync(permission.SelfLink);
            Console.WriteLine("Deleted permission " + permissionId + " from user " + user.Id);
        }

        internal async Task DeletePermission(User user, Permission permission)
        {
            Console.WriteLine();
            Console.WriteLine("********** Deleting Permission: " + permission.Id + " from User: " + user.Id + " **********");
            // Deletes by the permission's self link without any lookup, so the Permission must
            // come from the service; user is used only in the messages.
            await this.documentClient.DeletePermissionAsync(permission.SelfLink);
            Console.WriteLine("Deleted permission " + permission.Id + " from user " + user.Id);
        }
    }
}
