// Stand-in for the company's web API (https://manager.example/api) and its downloads host
// (https://downloads.example), which can't be had here. It is not that server: it loads its tables
// from data.json beside it (or --data FILE), keeps them in memory, answers the API under /api, and
// serves the files of the folder given with --files at their paths.
//   dotnet run --project stubs/Server -- --urls http://127.0.0.1:5000 --files stubs/Server/downloads
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;

namespace StubServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var store = new Store(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
            var app = builder.Build();

            string files = builder.Configuration["files"];
            if (!string.IsNullOrEmpty(files))
            {
                app.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = new PhysicalFileProvider(Path.GetFullPath(files)),
                    ServeUnknownFileTypes = true
                });
            }

            var api = app.MapGroup("/api");
            api.MapPost("/users/login", (JsonObject body) => store.Login((string)body["login"], (string)body["password"]));
            api.MapGet("/users/me", (HttpContext http) => store.Call(http, user => store.Me(user)));
            api.MapGet("/machines/random", (HttpContext http) => store.Call(http, user => store.RandomMachine(user)));
            api.MapGet("/{table}", (HttpContext http, string table) => store.Call(http, user => store.List(user, table)));
            api.MapPost("/{table}", (HttpContext http, string table, JsonObject body) => store.Call(http, user => store.Add(user, table, body)));
            api.MapPut("/{table}/{id:int}", (HttpContext http, string table, int id, JsonObject body) => store.Call(http, user => store.Change(user, table, id, body)));
            api.MapDelete("/{table}/{id:int}", (HttpContext http, string table, int id) => store.Call(http, user => store.Remove(user, table, id)));
            return app;
        }
    }

    /// <summary>
    /// The tables, each a list of rows; a table's columns are the fields its rows have in the data
    /// file. Machines are the calling user's only.
    /// </summary>
    public class Store
    {
        /// <summary>
        /// Each to-one relation: the column, the property that carries the related row, its table.
        /// </summary>
        private static readonly (string Column, string Property, string Table)[] Relations =
        {
            ("country_id", "Country", "countries"),
            ("timezone_id", "Timezone", "timezones"),
            ("language_id", "Language", "languages"),
            ("machine_image_id", "MachineImage", "machine_images"),
            ("resolution_id", "Resolution", "resolutions"),
            ("scale_factor_id", "ScaleFactor", "scale_factors"),
            ("browser_id", "Browser", "browsers"),
            ("wallpaper_pack_id", "WallpaperPack", "wallpaper_packs"),
            ("wallpaper_id", "Wallpaper", "wallpapers"),
            ("vpn_category_id", "VpnCategory", "vpn_categories"),
            ("vpn_id", "Vpn", "vpns"),
        };

        private static readonly string[] Secrets = { "password_hash", "access_token" };

        private readonly Dictionary<string, List<JsonObject>> tables = new Dictionary<string, List<JsonObject>>();
        private readonly Dictionary<string, HashSet<string>> columns = new Dictionary<string, HashSet<string>>();
        private readonly ConcurrentDictionary<string, int> tokens = new ConcurrentDictionary<string, int>();
        private readonly Random random = new Random();

        public Store(string dataFile)
        {
            var data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
            foreach (var table in data)
            {
                tables[table.Key] = table.Value.AsArray().Select(row => row.AsObject()).ToList();
                columns[table.Key] = new HashSet<string>(tables[table.Key].SelectMany(row => row.Select(field => field.Key)));
            }
        }

        public IResult Login(string login, string password)
        {
            lock (tables)
            {
                var user = tables["users"].FirstOrDefault(row => (string)row["login"] == login);
                if (user == null || string.IsNullOrEmpty(password) || !string.Equals((string)user["password_hash"], Sha256(password), StringComparison.OrdinalIgnoreCase))
                {
                    return Error(StatusCodes.Status401Unauthorized, "Wrong login or password");
                }
                string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                tokens[token] = (int)user["id"];
                user["access_token"] = token;
                var answer = Expand("users", user);
                answer["access_token"] = token;
                return Results.Json(answer);
            }
        }

        /// <summary>
        /// Runs the call as the user whose bearer token the request carries, else answers 401.
        /// </summary>
        public IResult Call(HttpContext http, Func<JsonObject, IResult> call)
        {
            string header = http.Request.Headers.Authorization.ToString();
            const string prefix = "Bearer ";
            if (!header.StartsWith(prefix, StringComparison.Ordinal) || !tokens.TryGetValue(header.Substring(prefix.Length), out int userId))
            {
                return Error(StatusCodes.Status401Unauthorized, "Not logged in");
            }
            lock (tables)
            {
                return call(Find("users", userId));
            }
        }

        public IResult Me(JsonObject user) => Results.Json(Expand("users", user));

        public IResult List(JsonObject user, string table)
        {
            if (!tables.ContainsKey(table)) return Error(StatusCodes.Status404NotFound, "No table " + table);
            return Results.Json(new JsonArray(Rows(user, table).Select(row => (JsonNode)Expand(table, row)).ToArray()));
        }

        /// <summary>
        /// A new, unsaved machine for the user, each relation drawn at random from its table and the
        /// VPN from the drawn category.
        /// </summary>
        public IResult RandomMachine(JsonObject user)
        {
            var machine = new JsonObject { ["id"] = 0, ["user_id"] = (int)user["id"] };
            foreach (var relation in Relations.Where(r => columns["machines"].Contains(r.Column) && r.Column != "vpn_id"))
            {
                var rows = tables[relation.Table];
                machine[relation.Column] = rows.Count == 0 ? 0 : (int)rows[random.Next(rows.Count)]["id"];
            }
            var vpns = tables["vpns"].Where(vpn => (int)vpn["vpn_category_id"] == (int)machine["vpn_category_id"]).ToList();
            machine["vpn_id"] = vpns.Count == 0 ? 0 : (int)vpns[random.Next(vpns.Count)]["id"];
            string country = (string)Find("countries", (int)machine["country_id"])?["name"] ?? "Machine";
            machine["name"] = country + " " + random.Next(1000, 10000);
            machine["use_encryption"] = 0;
            machine["encryption_password_encrypted"] = null;
            return Results.Json(Expand("machines", machine));
        }

        public IResult Add(JsonObject user, string table, JsonObject body)
        {
            if (!tables.ContainsKey(table)) return Error(StatusCodes.Status404NotFound, "No table " + table);
            var row = new JsonObject { ["id"] = tables[table].Select(r => (int)r["id"]).DefaultIfEmpty(0).Max() + 1 };
            Assign(table, row, body);
            if (table == "machines") row["user_id"] = (int)user["id"];
            tables[table].Add(row);
            return Results.Json(Expand(table, row));
        }

        public IResult Change(JsonObject user, string table, int id, JsonObject body)
        {
            var row = Row(user, table, id);
            if (row == null) return Error(StatusCodes.Status404NotFound, "No row " + id + " in " + table);
            Assign(table, row, body);
            return Results.Json(Expand(table, row));
        }

        public IResult Remove(JsonObject user, string table, int id)
        {
            var row = Row(user, table, id);
            if (row == null) return Error(StatusCodes.Status404NotFound, "No row " + id + " in " + table);
            tables[table].Remove(row);
            return Results.NoContent();
        }

        private IEnumerable<JsonObject> Rows(JsonObject user, string table)
        {
            return table == "machines" ? tables[table].Where(row => (int)row["user_id"] == (int)user["id"]) : tables[table];
        }

        /// <summary>
        /// The row the user may change, or null.
        /// </summary>
        private JsonObject Row(JsonObject user, string table, int id)
        {
            return tables.ContainsKey(table) ? Rows(user, table).FirstOrDefault(r => (int)r["id"] == id) : null;
        }

        private JsonObject Find(string table, int id) => tables[table].FirstOrDefault(row => (int)row["id"] == id);

        /// <summary>
        /// Copies the table's own columns from the body; the id and the owner of a machine stay.
        /// </summary>
        private void Assign(string table, JsonObject row, JsonObject body)
        {
            foreach (var field in body)
            {
                if (columns[table].Contains(field.Key) && field.Key != "id" && !(table == "machines" && field.Key == "user_id"))
                    row[field.Key] = field.Value?.DeepClone();
            }
        }

        /// <summary>
        /// A copy of the row with its to-one relations as objects, and theirs in turn; users'
        /// secrets are left out.
        /// </summary>
        private JsonObject Expand(string table, JsonObject row)
        {
            var copy = row.DeepClone().AsObject();
            if (table == "users")
                foreach (string secret in Secrets) copy.Remove(secret);
            foreach (var relation in Relations)
            {
                if (row[relation.Column] is JsonValue value && value.TryGetValue(out int id) && Find(relation.Table, id) is JsonObject related)
                    copy[relation.Property] = Expand(relation.Table, related);
            }
            return copy;
        }

        private static string Sha256(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }

        private static IResult Error(int status, string message)
        {
            return Results.Json(new JsonObject { ["message"] = message }, statusCode: status);
        }
    }
}
