/*
 * Sends JSON over HTTP with GET, POST and PUT and turns the response body into the requested type
 * through Json.NET. Each call builds a new HttpClient, with credentials when given. PostAsync also
 * records the last request and response in TroubleshootData. It then walks the result's public
 * properties for ServerResponse objects and tracks the failed ones that carry a message. The
 * overloads taking a user name, password and domain wrap them in a NetworkCredential and call the
 * credential overloads.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Text;
using System.Net;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using SQLite;
using Microsoft.AppCenter.Crashes;

namespace galbevan.mobile3.shared
{
    public class RestService
    {
        /// <summary>
        /// A new handler and client are created per call, and each caller disposes the client in a
        /// using block.
        /// </summary>
        private HttpClient GetClient(NetworkCredential credentials)
        {
            HttpClientHandler clientHandler = new HttpClientHandler();
            if (credentials != null)
                clientHandler.Credentials = credentials;
            return new HttpClient(clientHandler);
        }

        #region REST API methods

        /// <summary>
        ///     Invokes the specified url Get method and serialize the result to the given type.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <typeparam name="T">Response type</typeparam>
        /// <returns></returns>
        public async Task<T> GetAsync<T>(string url) where T : new ()
        {
            // The work runs on a task from the factory, and Unwrap turns the nested Task<Task<T>>
            // into Task<T> so callers await the final value.
            return await Task.Factory.StartNew(async () =>
            {
                using (var client = GetClient (null))
                {
                    // The request is waited on synchronously with Result inside that task. The
                    // status code is not checked; whatever body comes back is deserialized.
                    using (var response = client.GetAsync(url).Result)
                    {
                        var value = await response.Content.ReadAsStringAsync();
                            return JsonConvert.DeserializeObject<T>(value);
                    }
                }
            }).Unwrap();
        }

        /// <summary>
        ///     Invokes the specified url Get method and serialize the result to the given type.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="credentials">The network credentials</param>
        /// <typeparam name="T">Response type</typeparam>
        /// <returns></returns>
        public async Task<T> GetAsync<T>(string url, NetworkCredential credentials) where T : new ()
        {
            return await Task.Factory.StartNew(async () =>
            {
                using (var client = GetClient (credentials))
                {
                    using (var response = client.GetAsync(url).Result)
                    {
                        var value = await response.Content.ReadAsStringAsync();
                            return JsonConvert.DeserializeObject<T>(value);
                    }
                }
            }).Unwrap();
        }

        /// <summary>
        /// Any failure reading the property, such as an indexer that needs arguments, gives null,
        /// so the walk skips that branch.
        /// </summary>
        private static object GetPropertyValueByName(object src, string propName)
        {
            try 
            {
                var type = src.GetType ();
                var property = type.GetProperty (propName);
                return property.GetValue(src, null);
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// Collects every object of type T reachable through public properties, depth first. For
        /// example, a result whose Items property holds two ServerResponse objects yields those
        /// two, while null values and value-type properties add nothing.
        /// </summary>
        private static List<T> GetNestedPropertyValuesIfAre<T>(object o)
        {
            if (o == null)
                return new List<T>();

            // A match is returned without looking inside it, so a T nested in another T is not
            // collected.
            if (o is T)
                return new List<T>{ (T)o };

            else
            {
                Type type = o.GetType();
                // Values such as DateTime hold no responses, and DateTime.Date is a DateTime again.
                if (type.IsValueType)
                    return new List<T>();

                PropertyInfo[] propertyInfos = type.GetProperties();

                IEnumerable<List<T>>
                    nestedPropertyValues = propertyInfos.Select(propertyInfo =>
                        {
                            var x = GetPropertyValueByName(o, propertyInfo.Name);
                            return GetNestedPropertyValuesIfAre<T>(x);
                        });

                // Flattens the lists from every property into one list and drops null entries.
                return nestedPropertyValues.SelectMany((List<T> x) => x).Where((x) => x != null).ToList();
            }
        }

        /// <summary>
        /// Performs no network check and always reports true.
        /// </summary>
        public static bool IsConnected()
        {
            return true;
        }

        public async Task<T> PostAsync<T>(string url, object obj, bool isTrack = false) where T : new ()
        {
            return await Task.Factory.StartNew(async () =>
            {
                using (var client = GetClient (null))
                {
                    var json = JsonConvert.SerializeObject(obj);
                    // Kept so the last outgoing call can be inspected later.
                    TroubleshootData.LastRequest = url + " | " + json;
                    using (var response = client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).Result)
                    {
                        var value = await response.Content.ReadAsStringAsync();
                        // A body starting with "<" is markup, not JSON. It is reported with the
                        // payload and base URL, and processing still goes on to deserialize it.
                        if (value.StartsWith("<"))
                        {
                            var ex = new Exception(value);
                            Insightful.Report(ex, new Dictionary<string, string>
                            {
                                { "jsonResult", value },
                                { "BaseServiceUrl", GulpReplaced.BaseServiceUrl },
                                { "data", json }
                            });
                        }

                        TroubleshootData.LastResponse = url + " | " + value;
                        // The response is logged before deserializing, so a body that fails here
                        // is still recorded.
                        var data = JsonConvert.DeserializeObject<T>(value);
                        List<ServerResponse> nestedResults = GetNestedPropertyValuesIfAre<ServerResponse> (data);
                        nestedResults.ForEach (x => {
                            // Only when isTrack is set is each failed response with a non-empty
                            // message tracked, one event per response.
                            if (isTrack && !x.IsSuccess && !string.IsNullOrEmpty(x.Message))
                            {
                                Insightful.Track("PostAsyncErrored", new Dictionary<string, string>
                                {
                                    { "Message", x.Message }
                                });
                            }
                        });

                        return data;
                    }
                }
            }).Unwrap();
        }

        /// <summary>
        /// Same flow as the GET overloads, with the serialized object sent as a UTF-8 JSON body.
        /// </summary>
        public async Task<T> PutAsync<T>(string url, object obj, NetworkCredential credentials) where T : new ()
        {
            return await Task.Factory.StartNew(async () =>
            {
                using (var client = GetClient (credentials))
                {
                    var json = JsonConvert.SerializeObject(obj);

                    using (var response = client.PutAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).Result)
                    {
                        var value = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<T>(value);
                    }
                }
            }).Unwrap();
        }

        /// <summary>
        /// Same as the overload above, with no credentials set on the handler.
        /// </summary>
        public async Task<T> PutAsync<T>(string url, object obj) where T : new ()
        {
            return await Task.Factory.StartNew(async () =>
            {
                using (var client = GetClient (null))
                {
                    var json = JsonConvert.SerializeObject(obj);

                    using (var response = client.PutAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).Result)
                    {
                        var value = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<T>(value);
                    }
                }
            }).Unwrap();
        }

        /// <summary>
        ///     Invokes GET Web API method
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="domain"></param>
        /// <returns></returns>
        public async Task<T> GetAsync<T>(string url, string userName, string password, string domain) where T : new ()
        {
            // The credential is built here, and the request itself is handled by the credential
            // overload of GetAsync.
            var credential = new NetworkCredential(userName, password, domain);
            return await this.GetAsync<T>(url, credential);
        }

        /// <summary>
        ///     Invokes PUT Web API method
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url"></param>
        /// <param name="obj"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="domain"></param>
        /// <returns></returns>
        public async Task<T> PutAsync<T>(string url, object obj, string userName, string password, string domain) where T : new ()
        {
            // Builds the credential and hands off to the credential overload of PutAsync.
            var credential = new NetworkCredential(userName, password, domain);
            return await this.PutAsync<T>(url, obj, credential);
        }


        #endregion
    }
}
