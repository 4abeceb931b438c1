/*
 * Static helper that sends HTTP requests through one shared HttpClient and turns the replies into
 * objects, strings or bytes. Each public method calls GetConnection first, then logs any failure
 * through LoggingManager and returns a default value instead of throwing. GetResultFromApi and
 * PostEntityToApi put BaseApiURL in front of a relative path, while DownloadFile needs a full
 * address.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using velbeVo.Common;
using System.Web;

namespace velbeVo.Entities
{
    public class ApiWrapper
    {
        /// <summary>
        /// Joined to the path by plain string concatenation, so a path of "a/b" becomes this base
        /// followed by "a/b".
        /// </summary>
        private const string BaseApiURL = "http://api-uat.example/";

        private static HttpClient _httpClient;
        private static void GetConnection()
        {
            if (_httpClient == null)
            {
                // The requests below pass absolute URIs, so this BaseAddress does not change where
                // they go.
                _httpClient = new HttpClient()
                {
                    BaseAddress = new Uri("http://api-uat.example/#/")
                };


            }
        }

        public static async Task<T> GetResultFromApi<T>(string serviceUrl)

        {
            string apiResponse;
            try
            {
                GetConnection();
                //get the response in string format
                HttpResponseMessage response = await _httpClient.GetAsync(new Uri(BaseApiURL + serviceUrl));
                // The body is read before the status check so that an error body can be logged as
                // well.
                apiResponse = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    //convert the string to object
                    var value = JsonConvert.DeserializeObject<T>(apiResponse);
                    return value;
                }
                LoggingManager.Error("Received error response: " + apiResponse);
                // default(T) is null for reference types but zero-like for value types, so a real
                // zero result looks the same as a failure.
                return default(T);
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                return default(T);
            }
        }

        public static async Task<byte[]> DownloadFile(string fileName)
        {
            try
            {
                GetConnection();
                // A relative name makes new Uri throw, and the catch returns null. The status code
                // is not checked here, so any body that comes back is returned.
                HttpResponseMessage response = await _httpClient.GetAsync(new Uri(fileName));
                return await response.Content.ReadAsByteArrayAsync();
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);

                return null;
            }
        }

        public static async Task<string> PostEntityToApi<T>(string apiUrl, T dto)
        {
            try
            {
                GetConnection();
                ////convert object to object string
                StringContent httpContent = new StringContent(JsonConvert.SerializeObject(dto), Encoding.UTF8, "application/json");

                ////hit the URL with the defined content
                var response = await _httpClient.PostAsync(new Uri(BaseApiURL + apiUrl), httpContent);

                if (!response.IsSuccessStatusCode)
                {
                    // Thrown only to reach the catch below, so a failed status is logged and
                    // returned as null, just like a network error.
                    throw new Exception(response.StatusCode.ToString());
                }

                string result = await response.Content.ReadAsStringAsync();
                LoggingManager.Error("Received error response: " + result);
                return result;
            }
            catch (Exception ex)
            {
                LoggingManager.Error(ex);
                return null;
            }
        }
    }
}
