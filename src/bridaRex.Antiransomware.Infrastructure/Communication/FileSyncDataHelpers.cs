/*
 * Copies an object's public instance properties into a RestRequest as query parameters, by name
 * and ToString value, and skips null values. For example, FileSize 10 becomes FileSize=10.
 */
using System.Reflection;
using RestSharp;

namespace bridaRex.Antiransomware.Infrastructure.Communication
{
    public class FileSyncDataHelpers
    {
        public static void FillRequest(ref RestRequest request, object data)
        {
            var propsList = data.GetType().GetProperties();

            foreach (PropertyInfo prop in propsList)
            {
                object val = prop.GetValue(data);

                if (val != null)
                {
                    request.AddQueryParameter(prop.Name, val.ToString());
                }
            }
        }
    }
}
