/*
 * Posts a license key, name and email as JSON to an activation endpoint and turns the reply into a
 * WebActivationResult. A success status is read as the activated key and activation ID, and any
 * other status as the status code plus the service's error message. Exceptions from sending,
 * reading or parsing all end in the parameterless result.
 */
using System.Text;
using Newtonsoft.Json;

namespace KeyLibrary
{
    public class WebActivator
    {
        private string Url { get; } = "https://licensing.example/api/v1/activatedKeys";

        public async virtual Task<WebActivationResult> Activate(string? licenseKey, string? name, string? email)
        {
            using HttpClient client = new HttpClient();

            // Null arguments are sent as empty strings, so the JSON always carries all four
            // fields.
            StringContent jsonContent = new(
                 JsonConvert.SerializeObject(new
                 {
                     licenseKey = licenseKey ?? "",
                     name = name ?? "",
                     email = email ?? "",
                     source = "app"
                 }),
                 Encoding.UTF8,
                 "application/json");

            try
            {
                HttpResponseMessage response = await client.PostAsync(Url, jsonContent);
                string responseString = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    // If the body deserializes to null, the dereference throws and the catch below
                    // returns the parameterless result.
                    var result = JsonConvert.DeserializeObject<SuccessJson>(responseString);
                    return new WebActivationResult(result!.activatedKey, result.activationId);
                }
                else
                {
                    var result = JsonConvert.DeserializeObject<ErrorJson>(responseString);
                    return new WebActivationResult((int)response.StatusCode, result!.errorMsg);
                }
            }
            catch (System.Exception )
            {
                return new WebActivationResult();
            }
        }


        private class SuccessJson
        {
            public string? activatedKey {get; set;}
            public string? activationId {get; set;}
        }

        private class ErrorJson
        {
            public string? errorMsg {get; set;}
        }
    }
}
