using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace MachineManager.RestWrapper
{
    /// <summary>
    /// Client of the web API. A model's resource is its class name in snake case (MachineImages is
    /// machine_images), and the JSON field names are the models' own property names.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// The client that logged in, for the windows that are given none.
        /// </summary>
        public static Client MainInstance { get; set; }

        /// <summary>
        /// A model is sent as its data: the properties of plain value types. Fields, such as the
        /// VirtualBox objects a machine carries, and the related models stay behind.
        /// </summary>
        private static readonly JsonSerializerSettings dataOnly = new JsonSerializerSettings { ContractResolver = new DataOnlyResolver() };

        /// <summary>
        /// The saved row's related models replace the model's own instead of being copied into them.
        /// </summary>
        private static readonly JsonSerializerSettings replaceRelated = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };

        private readonly string baseUrl;
        private readonly HttpClient httpClient = new HttpClient();

        public Client(string baseUrl)
        {
            this.baseUrl = baseUrl.TrimEnd('/') + "/";
        }

        /// <summary>
        /// Keeps the user's access token for every later request. A refusal throws with the server's
        /// message.
        /// </summary>
        public async Task Login(string username, string password)
        {
            JObject user = await Send<JObject>(HttpMethod.Post, "users/login", new { login = username, password = password });
            string token = (string)user?["access_token"];
            if (string.IsNullOrEmpty(token))
            {
                throw new Exception("The server gave no access token");
            }
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            MainInstance = this;
        }

        /// <summary>
        /// Fills the collection in place on the caller's context, since views bind it; clear first
        /// empties it, so it holds just what the server has.
        /// </summary>
        public async Task Query<T>(ObservableCollection<T> collection, bool clear)
        {
            List<T> rows = await Send<List<T>>(HttpMethod.Get, Resource<T>(), null);
            if (clear)
            {
                collection.Clear();
            }
            foreach (T row in rows)
            {
                collection.Add(row);
            }
        }

        /// <summary>
        /// Gets the model's resource's action, e.g. Action&lt;Users&gt;("me") gets users/me.
        /// </summary>
        public Task<T> Action<T>(string action)
        {
            return Send<T>(HttpMethod.Get, Resource<T>() + "/" + action, null);
        }

        /// <summary>
        /// Adds a model whose id is 0, else changes it; the model then holds what the server saved.
        /// </summary>
        public async Task Save<T>(T model)
        {
            int id = Id(model);
            JObject saved = id == 0
                ? await Send<JObject>(HttpMethod.Post, Resource<T>(), model)
                : await Send<JObject>(HttpMethod.Put, Resource<T>() + "/" + id, model);
            if (saved != null)
            {
                JsonConvert.PopulateObject(saved.ToString(), model, replaceRelated);
            }
        }

        public Task Delete<T>(T model)
        {
            return Send<JToken>(HttpMethod.Delete, Resource<T>() + "/" + Id(model), null);
        }

        private static string Resource<T>()
        {
            return Regex.Replace(typeof(T).Name, "(?<=[a-z0-9])([A-Z])", "_$1").ToLowerInvariant();
        }

        private static int Id(object model)
        {
            PropertyInfo id = model.GetType().GetProperty("id");
            if (id == null)
            {
                throw new ArgumentException(model.GetType().Name + " has no id");
            }
            return Convert.ToInt32(id.GetValue(model));
        }

        private async Task<TResult> Send<TResult>(HttpMethod method, string path, object body)
        {
            using (var request = new HttpRequestMessage(method, baseUrl + path))
            {
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body, dataOnly), Encoding.UTF8, "application/json");
                }
                using (HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false))
                {
                    string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception(ErrorMessage(text) ?? string.Format("{0} {1}: {2}", method, path, response.ReasonPhrase));
                    }
                    return JsonConvert.DeserializeObject<TResult>(text);
                }
            }
        }

        /// <summary>
        /// The "message" of an error body, or null.
        /// </summary>
        private static string ErrorMessage(string text)
        {
            try
            {
                return (string)(JToken.Parse(text) as JObject)?["message"];
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private class DataOnlyResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return base.GetSerializableMembers(objectType)
                    .Where(m => m is PropertyInfo p && IsData(p.PropertyType))
                    .ToList();
            }

            private static bool IsData(Type type)
            {
                type = Nullable.GetUnderlyingType(type) ?? type;
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
            }
        }
    }
}
