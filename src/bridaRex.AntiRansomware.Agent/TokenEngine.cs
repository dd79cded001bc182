/*
 * Fetches an authentication token by posting a fixed JSON body to the registration service's
 * Auth/GetToken endpoint and returning the response text.
 */
using System.Net.Http;

namespace bridaRex.AntiRansomware.Agent
{
    public class TokenEngine
    {
        public static string GetToken()
        {
            var client = new HttpClient();
            // TrimEnd stops the slash from doubling when the API URI already ends with one.
            var request = new HttpRequestMessage(HttpMethod.Post, $"{Devices.RegistrationService.GetApiUri().TrimEnd('/')}/Auth/GetToken");
            request.Headers.Add("X-Accept-Language", "TR");
            request.Headers.Add("Accept", "text/plain");
            var content = new StringContent("{\n  \"email\": \"user@mail.example\",\n  \"password\": \"<password>\"\n}", null, "application/json");
            request.Content = content;
            // Sends synchronously and then blocks on reading the body; a non-success status throws
            // HttpRequestException instead of returning.
            var response = client.Send(request);
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();

        }
    }
}
