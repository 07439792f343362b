// Stand-in for the Azure Cosmos DB service, which can't be had here: a plain HTTP server on the
// port of the endpoint in src/appsettings.json. Databases, collections, documents and queries
// are served by the npm package @vercel/cosmosdb-server; this file adds the account's http
// locations, the query plan the SDK asks for, and users and permissions.
const http = require("http");
const { randomBytes } = require("crypto");
const Account = require("@vercel/cosmosdb-server/lib/account").default;
const Item = require("@vercel/cosmosdb-server/lib/account/item").default;
const Items = require("@vercel/cosmosdb-server/lib/account/items").default;
const ResourceId = require("@vercel/cosmosdb-server/lib/account/resource-id").default;
const routes = require("@vercel/cosmosdb-server/lib/routes").default;
const router = require("@vercel/cosmosdb-server/lib/router").default;
const readItems = require("@vercel/cosmosdb-server/lib/handler/_read-items").default;
const json = require("@vercel/cosmosdb-server/lib/json").default;
const { AzureCosmsDB } = require("../../src/appsettings.json");

const endpoint = new URL(AzureCosmsDB.Endpoint);

class Permissions extends Items {
  _newItem(data) {
    return new Item(data);
  }
  _rid(id) {
    return ResourceId.newPermissionId(this._parent.read()._rid, String(id)).toString();
  }
  _self(rid) {
    return `${this._parent.read()._self}/permissions/${rid}`;
  }
}

class User extends Item {
  constructor(data) {
    super(data);
    this.permissions = new Permissions(this, ["/id"]);
  }
}

class Users extends Items {
  _newItem(data) {
    return new User(data);
  }
  _rid(id) {
    return ResourceId.newUserId(this._parent.read()._rid, String(id)).toString();
  }
  _self(rid) {
    return `${this._parent.read()._self}/users/${rid}`;
  }
}

// Users hang on their database item, so they go when the database goes.
const usersOf = (account, dbId) => {
  const database = account.database(dbId);
  if (!database.read()) return null;
  database.users = database.users || new Users(database, ["/id"]);
  return database.users;
};

const userOf = (account, dbId, userId) => {
  const users = usersOf(account, dbId);
  const user = users && users._item("/id", userId, userId);
  return user && user.read() ? user : null;
};

const createIn = async (items, req, res, extra) => {
  const body = await json(req);
  if (!items) {
    res.statusCode = 404;
    return {};
  }
  if (items._item("/id", body.id, body.id).read()) {
    res.statusCode = 409;
    return { code: "Conflict", message: "Resource with specified id already exists." };
  }
  res.statusCode = 201;
  return items.create({ ...body, ...extra });
};

const deleteFrom = (items, id, res) => {
  if (!items || !items._item("/id", id, id).read()) {
    res.statusCode = 404;
    return {};
  }
  res.statusCode = 204;
  items.delete(id, id);
  return {};
};

const userRoutes = router({
  GET: {
    "/dbs/:dbId/users/:userId/permissions": (account, req, res, { dbId, userId }) => {
      const user = userOf(account, dbId, userId);
      return readItems(req, res, "Permissions", async opts => user && user.permissions.read(opts));
    },
    "/dbs/:dbId/users": (account, req, res, { dbId }) => {
      const users = usersOf(account, dbId);
      return readItems(req, res, "Users", async opts => users && users.read(opts));
    }
  },
  POST: {
    "/dbs/:dbId/users/:userId/permissions": (account, req, res, { dbId, userId }) => {
      const user = userOf(account, dbId, userId);
      return createIn(user && user.permissions, req, res, {
        _token: `type=resource&ver=1&sig=${randomBytes(24).toString("base64")}`
      });
    },
    "/dbs/:dbId/users": (account, req, res, { dbId }) =>
      createIn(usersOf(account, dbId), req, res, { _permissions: "permissions/" })
  },
  DELETE: {
    "/dbs/:dbId/users/:userId/permissions/:permId": (account, req, res, { dbId, userId, permId }) => {
      const user = userOf(account, dbId, userId);
      return deleteFrom(user && user.permissions, permId, res);
    },
    "/dbs/:dbId/users/:userId": (account, req, res, { dbId, userId }) =>
      deleteFrom(usersOf(account, dbId), userId, res)
  }
});

// No client-side steps, the whole key range: the SDK then runs the query itself on each range.
const queryPlan = {
  partitionedQueryExecutionInfoVersion: 2,
  queryInfo: {
    distinctType: "None",
    orderBy: [],
    orderByExpressions: [],
    groupByExpressions: [],
    groupByAliases: [],
    aggregates: [],
    groupByAliasToAggregateType: {},
    rewrittenQuery: "",
    hasSelectValue: false
  },
  queryRanges: [{ min: "", max: "FF", isMinInclusive: true, isMaxInclusive: false }]
};

const account = new Account(endpoint.hostname, endpoint.port);
const { writableLocations, readableLocations } = account.read();
[...writableLocations, ...readableLocations].forEach(location => {
  location.databaseAccountEndpoint = `http://${endpoint.host}/`;
});

const handle = async (req, res) => {
  if (String(req.headers["x-ms-cosmos-is-query-plan-request"]).toLowerCase() === "true") {
    return queryPlan;
  }
  // Like the service, a document feed read without a page size comes back 100 at a time.
  if (req.method === "GET" && /\/docs\/?$/.test(req.url) && !req.headers["x-ms-max-item-count"]) {
    req.headers["x-ms-max-item-count"] = "100";
  }
  const route = userRoutes(req) || routes(req);
  if (!route) {
    res.statusCode = 400;
    return { message: "no route" };
  }
  const [params, handler] = route;
  return handler(account, req, res, params);
};

http
  .createServer((req, res) => {
    handle(req, res)
      .catch(err => {
        console.error(err);
        res.statusCode = 500;
        return { message: err.message };
      })
      .then(body => {
        if (body && body._etag) res.setHeader("etag", body._etag);
        res.setHeader("content-type", "application/json");
        res.setHeader("x-ms-request-charge", "1");
        res.end(JSON.stringify(body || {}));
      });
  })
  .listen(endpoint.port, endpoint.hostname, () => {
    console.log(`Cosmos DB stand-in listening on ${endpoint.origin}`);
  });
