// Stand-in for the course server: a small working replacement of the clinic's REST API that the
// ECGSmartTrainer app talks to (<server>/api/...). It starts from a JSON seed file holding one
// course, its PIN and key, its planned sessions and chat messages (stubs/Server/course.json is an
// example), keeps everything it is sent in memory (and in the --state file when one is given),
// and answers from what it keeps. Uploaded EDF files are written to the --uploads folder.
//
//   dotnet run --project stubs/Server -- <seed.json> [port] [--urls http://127.0.0.1:5080]
//                                        [--state state.json] [--uploads dir]
//
// Every /api call but the PIN link needs "Authorization: <course key>" (401 without it, 403 with
// a wrong one), and every answer carries the "Dalnodex-Api-Version" header.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace CourseServer
{
    public static class Program
    {
        private static readonly object gate = new object();
        private static JsonObject state;
        private static string statePath;
        private static string uploadsDir;

        public static void Main(string[] args)
        {
            string seedPath = null;
            string port = null;
            var rest = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--state" && i + 1 < args.Length)
                    statePath = args[++i];
                else if (args[i] == "--uploads" && i + 1 < args.Length)
                    uploadsDir = args[++i];
                else if (args[i].StartsWith("--") && i + 1 < args.Length)
                {
                    rest.Add(args[i]);
                    rest.Add(args[++i]);
                }
                else if (int.TryParse(args[i], out _))
                    port = args[i];
                else
                    seedPath = args[i];
            }

            if (statePath != null && File.Exists(statePath))
                state = JsonNode.Parse(File.ReadAllText(statePath)).AsObject();
            else if (seedPath != null)
                state = JsonNode.Parse(File.ReadAllText(seedPath)).AsObject();
            else
            {
                Console.Error.WriteLine("usage: CourseServer <seed.json> [port] [--urls url] [--state file] [--uploads dir]");
                Environment.Exit(2);
            }
            foreach (string list in new[] { "trainings", "messages", "changesets", "events", "ecg_packages", "uploads" })
            {
                if (state[list] == null)
                    state[list] = new JsonArray();
            }
            uploadsDir ??= Path.Combine(Path.GetTempPath(), "ecg-course-server-uploads");
            Directory.CreateDirectory(uploadsDir);

            var builder = WebApplication.CreateBuilder(rest.ToArray());
            if (port != null)
                builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            else if (!rest.Contains("--urls"))
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            var app = builder.Build();

            app.Use(async (context, next) =>
            {
                context.Response.Headers["Dalnodex-Api-Version"] = ApiVersion.ToString(CultureInfo.InvariantCulture);
                await next();
            });

            Map(app);
            app.Run();
        }

        private static int ApiVersion => state["api_version"]?.GetValue<int>() ?? 9;

        private static JsonObject CourseObj => state["course"].AsObject();

        private static JsonArray List(string name) => state[name].AsArray();

        private static void Save()
        {
            if (statePath != null)
                File.WriteAllText(statePath, state.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>Null when the request carries the course key, else the refusal.</summary>
        private static IResult CheckAuth(HttpRequest request)
        {
            string key = request.Headers.Authorization.ToString();
            if (string.IsNullOrEmpty(key))
                return Results.StatusCode(401);
            if (key != (string)state["api_key"])
                return Results.StatusCode(403);
            return null;
        }

        private static IResult Json(JsonNode node, int status = 200)
        {
            return Results.Text(node?.ToJsonString() ?? "{}", "application/json", null, status);
        }

        private static async Task<JsonObject> ReadBody(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            string text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text).AsObject();
        }

        private static string Now => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);

        private static int NextId(JsonArray list, int floor)
        {
            int max = floor;
            foreach (var item in list)
            {
                int? id = item?["id"]?.GetValue<int>();
                if (id > max)
                    max = id.Value;
            }
            return max + 1;
        }

        private static JsonObject FindById(JsonArray list, int id)
        {
            return list.OfType<JsonObject>().FirstOrDefault(o => o["id"]?.GetValue<int>() == id);
        }

        private static JsonObject FindTrainingByGuid(string guid)
        {
            return guid == null ? null : List("trainings").OfType<JsonObject>().FirstOrDefault(t => (string)t["guid"] == guid);
        }

        /// <summary>A session created on the phone, known to the server by its guid.</summary>
        private static JsonObject CreateTraining(string guid, JsonObject sessionData)
        {
            var training = new JsonObject
            {
                ["id"] = NextId(List("trainings"), 0),
                ["course_id"] = CourseObj["id"]?.DeepClone(),
                ["guid"] = guid,
                ["status"] = 2,
                ["date_start"] = Now,
                ["updatedAt"] = Now
            };
            if (sessionData != null)
            {
                foreach (var field in sessionData)
                    training[field.Key] = field.Value?.DeepClone();
            }
            List("trainings").Add(training);
            return training;
        }

        private static DateTime? ParseTime(JsonNode node, bool assumeLocal)
        {
            string text = node?.GetValueKind() == JsonValueKind.String ? (string)node : null;
            if (text == null)
                return null;
            var style = assumeLocal ? DateTimeStyles.AssumeLocal : DateTimeStyles.AssumeUniversal;
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, style | DateTimeStyles.AdjustToUniversal, out DateTime t) ? t : null;
        }

        private static void Map(WebApplication app)
        {
            // ---- link ----

            // {"pin"} without Authorization, or the QR code (the key) as Authorization: 201 {"api_key"}.
            app.MapPost("/api/link-mobile", async (HttpRequest request) =>
            {
                JsonObject body = await ReadBody(request);
                lock (gate)
                {
                    string key = request.Headers.Authorization.ToString();
                    string pin = (string)body["pin"];
                    if (!string.IsNullOrEmpty(key))
                    {
                        if (key != (string)state["api_key"])
                            return Results.StatusCode(403);
                    }
                    else if (string.IsNullOrEmpty(pin))
                        return Results.StatusCode(401);
                    else if (pin != (string)state["pin"])
                        return Results.StatusCode(404);

                    state["linked"] = true;
                    Save();
                    return Json(new JsonObject { ["api_key"] = (string)state["api_key"] }, 201);
                }
            });

            // {"pin"}: the phone leaves the course; its key stops working (a new key is issued for the next link).
            app.MapPost("/api/unlink-mobile", async (HttpRequest request) =>
            {
                JsonObject body = await ReadBody(request);
                lock (gate)
                {
                    var refused = CheckAuth(request);
                    if (refused != null)
                        return refused;
                    if ((string)body["pin"] != (string)state["pin"])
                        return Results.StatusCode(404);

                    state["linked"] = false;
                    state["api_key"] = Guid.NewGuid().ToString("N").Substring(0, 16);
                    Save();
                    return Json(new JsonObject { ["message"] = "Success" }, 201);
                }
            });

            // ---- course ----

            app.MapGet("/api/course-mobile", (HttpRequest request) =>
            {
                lock (gate)
                {
                    return CheckAuth(request) ?? Json(CourseObj);
                }
            });

            // Merges the fields sent (firebase_token, device_model, device_serial, ...).
            app.MapMethods("/api/course-mobile", new[] { "PATCH" }, async (HttpRequest request) =>
            {
                JsonObject body = await ReadBody(request);
                lock (gate)
                {
                    var refused = CheckAuth(request);
                    if (refused != null)
                        return refused;
                    foreach (var field in body)
                        CourseObj[field.Key] = field.Value?.DeepClone();
                    CourseObj["updatedAt"] = Now;
                    Save();
                    return Json(CourseObj);
                }
            });

            // ---- sessions ----

            // $select[]=name limits each item to id and the names given.
            app.MapGet("/api/trainings-mobile", (HttpRequest request) =>
            {
                lock (gate)
                {
                    var refused = CheckAuth(request);
                    if (refused != null)
                        return refused;
                    string[] select = request.Query["$select[]"].ToArray();
                    var result = new JsonArray();
                    foreach (JsonObject t in List("trainings").OfType<JsonObject>())
                    {
                        if (select.Length == 0)
                        {
                            result.Add(t.DeepClone());
                            continue;
                        }
                        var item = new JsonObject { ["id"] = t["id"]?.DeepClone() };
                        foreach (string name in select)
                            item[name] = t[name]?.DeepClone();
                        result.Add(item);
                    }
                    return Json(result);
                }
            });

            app.MapGet("/api/trainings-mobile/{id:int}", (HttpRequest request, int id) =>
            {
                lock (gate)
                {
                    var refused = CheckAuth(request);
                    if (refused != null)
                        return refused;
                    JsonObject t = FindById(List("trainings"), id);
                    return t == null ? Results.StatusCode(404) : Json(t);
                }
            });

            // A changeset of the phone: {"class_type", "object_id", "object_guid", "changes"}.
            // A Training with object_id 0 is the session the phone created (found or made by its
            // guid). Answers 201 {"id"} with the object's id.
            app.MapPost("/api/changesets-mobile", async (HttpRequest request) =>
            {
                JsonObject body = await ReadBody(request);
                lock (gate)
                {
                    var refused = CheckAuth(request);
                    if (refused != null)
                        return refused;

                    string classType = (string)body["class_type"];
                    int objectId = body["object_id"]?.GetValue<int>() ?? 0;
                    string guid = (string)body["object_guid"];
                    JsonObject changes = body["changes"] as JsonObject ?? new JsonObject();

                    JsonObject target;
                    if (classType == "Training")
                    {
                        target = objectId != 0 ? FindById(List("trainings"), objectId) : FindTrainingByGuid(guid) ?? CreateTraining(guid, null);
                    }
                    else if (classType == "CourseSettings")
                    {
                        target = CourseObj;
                    }
                    else
                    {
                        return Results.StatusCode(400);
                    }
                    if (target == null)
                        return Results.StatusCode(404);

                    foreach (var field in changes)
                    {
                        if (field.Key != "id")
                            target[field.Key] = field.Value?.DeepClone();
                    }
                    if (!changes.ContainsKey("updatedAt"))
                        target["updatedAt"] = Now;

                    List("changesets").Add(new JsonObject
                    {
                        ["received"] = Now,
                        ["class_type"] = classType,
                        ["object_id"] = target["id"]?.DeepClone(),
                        ["object_guid"] = guid,
                        ["changes"] = changes.DeepClone()
                    });
                    Save();
                    return Json(new JsonObject { ["id"] = target["id"]?.DeepClone() }, 201);
                }
            });

            // Live telemetry: {"tr_id", "sess_data"?, "time", "guid"?, "type", ...}. tr_id 0 names
            // the session by its guid (made from sess_data when new). Answers 201 {"tr_id"}.
            app.MapPost("/api/mobile-events", async (HttpRequest request) =>
            {
                JsonObject body = await ReadBody(request);
                lock (gate)
                {
                    var refused = CheckAuth(request);
                    if (refused != null)
                        return refused;

                    int trainingId = body["tr_id"]?.GetValue<int>() ?? 0;
                    JsonObject training = trainingId != 0
                        ? FindById(List("trainings"), trainingId)
                        : FindTrainingByGuid((string)body["guid"]) ?? ((string)body["guid"] != null ? CreateTraining((string)body["guid"], body["sess_data"] as JsonObject) : null);
                    if (training == null)
                        return Results.StatusCode(404);

                    JsonObject stored = (JsonObject)body.DeepClone();
                    stored["tr_id"] = training["id"]?.DeepClone();
                    stored["received"] = Now;
                    List("events").Add(stored);
                    Save();
                    return Json(new JsonObject { ["tr_id"] = training["id"]?.DeepClone() }, 201);
                }
            });

            // Live ECG: a FlatBuffers ECGDataPackage. Its header fields are kept; answers 201 {"tr_id"}.
            app.MapPost("/api/mobile-ecg", async (HttpRequest request) =>
            {
                byte[] data;
                using (var ms = new MemoryStream())
                {
                    await request.Body.CopyToAsync(ms);
                    data = ms.ToArray();
                }
                lock (gate)
                {
                    var refused = CheckAuth(request);
                    if (refused != null)
                        return refused;

                    JsonObject package = EcgPackage.Read(data);
                    if (package == null)
                        return Results.StatusCode(400);
                    string session = (string)package["sessionguid"];
                    JsonObject training = int.TryParse(session, out int id) ? FindById(List("trainings"), id) : FindTrainingByGuid(session);
                    package["tr_id"] = training?["id"]?.DeepClone();
                    package["bytes"] = data.Length;
                    package["received"] = Now;
                    List("ecg_packages").Add(package);
                    Save();
                    return Json(training == null ? new JsonObject() : new JsonObject { ["tr_id"] = training["id"]?.DeepClone() }, 201);
                }
            });

            // What the phone sent live, as the clinic's monitor reads it: the events and the ECG
            // packages' header fields, optionally of one session (?tr_id=).
            app.MapGet("/api/mobile-events", (HttpRequest request) => Received(request, "events"));
            app.MapGet("/api/mobile-ecg", (HttpRequest request) => Received(request, "ecg_packages"));

            // ---- EDF uploads ----

            // Multipart, part "ecg" (its file name is the phone's path). Answers 200 {"filename"}.
            app.MapPost("/api/ecg-upload", async (HttpRequest request) =>
            {
                var refused = CheckAuth(request);
                if (refused != null)
                    return refused;
                if (!request.HasFormContentType)
                    return Results.StatusCode(400);
                var form = await request.ReadFormAsync();
                IFormFile file = form.Files.GetFile("ecg");
                if (file == null)
                    return Results.StatusCode(400);

                string name = Path.GetFileName(file.FileName.Replace('\\', '/'));
                string path = Path.Combine(uploadsDir, name);
                using (var output = File.Create(path))
                    await file.CopyToAsync(output);

                lock (gate)
                {
                    List("uploads").Add(new JsonObject { ["filename"] = name, ["bytes"] = file.Length, ["received"] = Now });
                    Save();
                }
                return Json(new JsonObject { ["filename"] = name });
            });

            // Storage method 2: a one-time upload URL for the session's file.
            app.MapPut("/api/ecg-upload-s3/{id:int}", (HttpRequest request, int id) =>
            {
                lock (gate)
                {
                    var refused = CheckAuth(request);
                    if (refused != null)
                        return refused;
                    if (FindById(List("trainings"), id) == null)
                        return Results.StatusCode(404);
                    string token = Guid.NewGuid().ToString("N");
                    state["upload_tokens"] ??= new JsonObject();
                    state["upload_tokens"][token] = id;
                    Save();
                    string url = request.Scheme + "://" + request.Host + "/s3/" + token;
                    return Json(new JsonObject { ["URL"] = url });
                }
            });

            app.MapPut("/s3/{token}", async (HttpRequest request, string token) =>
            {
                int id;
                lock (gate)
                {
                    JsonNode entry = state["upload_tokens"]?[token];
                    if (entry == null)
                        return Results.StatusCode(403);
                    id = entry.GetValue<int>();
                    state["upload_tokens"].AsObject().Remove(token);
                }

                string name = "training_" + id + ".edf";
                long length;
                using (var output = File.Create(Path.Combine(uploadsDir, name)))
                {
                    await request.Body.CopyToAsync(output);
                    length = output.Length;
                }

                lock (gate)
                {
                    JsonObject training = FindById(List("trainings"), id);
                    if (training != null)
                        training["ecg_record"] = name;
                    List("uploads").Add(new JsonObject { ["filename"] = name, ["tr_id"] = id, ["bytes"] = length, ["received"] = Now });
                    Save();
                }
                return Results.Ok();
            });

            // ---- chat ----

            // $limit=-1, optionally createdAt[$gt]=<yyyy-MM-dd HH:mm:ss> in UTC.
            app.MapGet("/api/messages_mobile", (HttpRequest request) =>
            {
                lock (gate)
                {
                    var refused = CheckAuth(request);
                    if (refused != null)
                        return refused;
                    DateTime? after = ParseTime(JsonValue.Create((string)request.Query["createdAt[$gt]"]), false);
                    var result = new JsonArray();
                    foreach (JsonObject m in List("messages").OfType<JsonObject>())
                    {
                        DateTime? created = ParseTime(m["createdAt"], false);
                        if (after == null || (created != null && created > after))
                            result.Add(m.DeepClone());
                    }
                    return Json(result);
                }
            });

            // A message of the patient: {course_id, user_id, patient_id, content, type, createdAt}. 201 with the stored message.
            app.MapPost("/api/messages_mobile", async (HttpRequest request) =>
            {
                JsonObject body = await ReadBody(request);
                lock (gate)
                {
                    var refused = CheckAuth(request);
                    if (refused != null)
                        return refused;
                    JsonObject message = (JsonObject)body.DeepClone();
                    message["id"] = NextId(List("messages"), 0);
                    message["course_id"] ??= CourseObj["id"]?.DeepClone();
                    DateTime? created = ParseTime(body["createdAt"], true);
                    message["createdAt"] = (created ?? DateTime.UtcNow).ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
                    message["is_read"] = 0;
                    List("messages").Add(message);
                    Save();
                    return Json(message, 201);
                }
            });

            // One message by id, or several by id[$in]=...; sets the fields sent ({"is_read":"1"}).
            app.MapMethods("/api/messages_mobile/{id:int}", new[] { "PATCH" }, async (HttpRequest request, int id) =>
            {
                JsonObject body = await ReadBody(request);
                lock (gate)
                {
                    return CheckAuth(request) ?? PatchMessages(new[] { id }, body);
                }
            });

            app.MapMethods("/api/messages_mobile", new[] { "PATCH" }, async (HttpRequest request) =>
            {
                JsonObject body = await ReadBody(request);
                lock (gate)
                {
                    var refused = CheckAuth(request);
                    if (refused != null)
                        return refused;
                    int[] ids = request.Query["id[$in]"].Select(v => int.TryParse(v, out int i) ? i : -1).ToArray();
                    return PatchMessages(ids, body);
                }
            });
        }

        private static IResult Received(HttpRequest request, string list)
        {
            lock (gate)
            {
                var refused = CheckAuth(request);
                if (refused != null)
                    return refused;
                string trainingId = request.Query["tr_id"];
                var result = new JsonArray();
                foreach (JsonObject item in List(list).OfType<JsonObject>())
                {
                    if (string.IsNullOrEmpty(trainingId) || item["tr_id"]?.ToJsonString() == trainingId)
                        result.Add(item.DeepClone());
                }
                return Json(result);
            }
        }

        private static IResult PatchMessages(IEnumerable<int> ids, JsonObject body)
        {
            var result = new JsonArray();
            foreach (int id in ids)
            {
                JsonObject message = FindById(List("messages"), id);
                if (message == null)
                    continue;
                foreach (var field in body)
                {
                    // is_read comes as the string "1".
                    if (field.Key == "is_read" && field.Value?.GetValueKind() == JsonValueKind.String && int.TryParse((string)field.Value, out int flag))
                        message[field.Key] = flag;
                    else
                        message[field.Key] = field.Value?.DeepClone();
                }
                result.Add(message.DeepClone());
            }
            Save();
            return Json(result);
        }
    }
}
