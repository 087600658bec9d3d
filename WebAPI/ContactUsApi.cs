using WebAPI.Tables;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace WebAPI
{
    public class ContactUsApi
    {
        /// <summary>
        /// Producr Error Report
        /// </summary>
        /// <param name="version">Apk_version</param>
        /// <param name="platform_id">Platform_id</param>
        /// <param name="status">Status</param>
        /// <param name="info"> Info as follows:{1.created_time, 2.name,  3.age,  4.gender, 5.native_place,
        ///                                           6.live_in,  7.email,     8.phone,  9.school,10.working_unit,
        ///                                           11.occupation, 12.message, 13.mobile_model, 14.mobile_version, 15.umeng_key, 16.description}</param>
        /// <returns></returns>
        public static string ErrorSubmission(string version, string platform_id, string status, ContactUs info)
        {
            // Null members of info are dropped, so the server only sees the fields the caller
            // filled in.
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore       //Empty values are ignored
            };
            // info is serialized to a string first, so the "info" property is sent as a JSON
            // string holding JSON, not as a nested object.
            string jsonInfo = JsonConvert.SerializeObject(info, settings);
            JObject postData = new JObject
            {
                { "version",      version },
                { "platform_id",  platform_id },
                { "status",       status },
                { "info",         jsonInfo}
            };
            string jsonData = postData.ToString();
            // All three submission kinds post to the same "feedback" path; the server has only
            // version, platform_id and status to tell them apart.
            return HttpResultHelper.Post("feedback", jsonData); //Json input
        }

        /// <summary>
        /// Functional Requirements Survey
        /// </summary>
        /// <param name="version">Apk_version</param>
        /// <param name="platform_id">Platform_id</param>
        /// <param name="status">Status</param>
        /// <param name="info"> Info as follows:{1.created_time, 2.name,  3.age,  4.gender, 5.native_place,
        ///                                           6.live_in,  7.email,     8.phone,  9.school,10.working_unit,
        ///                                           11.occupation, 12.message, 13.mobile_model, 14.mobile_version, 15.umeng_key, 16.description}</param>
        /// <returns></returns>
        public static string RequirementSubmission(string version, string platform_id, string status, ContactUs info)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore       //Empty values are ignored
            };
            // Same as ErrorSubmission: "info" goes out as an escaped JSON string.
            string jsonInfo = JsonConvert.SerializeObject(info, settings);
            JObject postData = new JObject
            {
                { "version",           version},
                { "platform_id",       platform_id },
                { "status",            status },
                { "info",              jsonInfo}
            };
            string jsonData = postData.ToString();
            return HttpResultHelper.Post("feedback", jsonData); //Json input 
        }

        /// <summary>
        /// Business Cooperation
        /// </summary>
        /// <param name="version">Apk_version</param>
        /// <param name="platform_id">Platform_id</param>
        /// <param name="status">Status</param>
        /// <param name="info">Info as follows:{1.created_time, 2.name,  3.age,  4.gender, 5.native_place,
        ///                                           6.live_in,  7.email,     8.phone,  9.school,10.working_unit,
        ///                                           11.occupation, 12.message, 13.mobile_model, 14.mobile_version, 15.umeng_key, 16.description}</param>
        /// <returns></returns>
        public static string BusinessConnection(string version, string platform_id, string status, ContactUs info)
        {
            // The same null-dropping settings are used here, but through a JsonSerializer, so the
            // null members are still left out.
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore       //Empty values are ignored
            };
            // Unlike the other two methods, "info" is embedded as a real nested JSON object.
            // Changing one form to the other changes what the server receives.
            JObject postData = new JObject
            {
                { "version",           version},
                { "platform_id",       platform_id },
                { "status",            status },
                { "info",              JObject.FromObject(info, JsonSerializer.Create(settings))}
            };
            string jsonData = postData.ToString();
            return HttpResultHelper.Post("feedback", jsonData); //Json input
        }
    }
}
