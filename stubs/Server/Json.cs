// Part of the Web API stand-in: reads and writes JSON the way the app's Newtonsoft calls expect it.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BRADAVEL.Server
{
    public static class Json
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            // Dates stay the text they were sent as, offsets included.
            DateParseHandling = DateParseHandling.None
        };

        public static JToken Parse(string text)
        {
            return JsonConvert.DeserializeObject<JToken>(text, Settings);
        }

        /// <summary>
        /// A JSON answer whatever the Accept header asked for: the client reads every body as JSON.
        /// </summary>
        public static IResult Result(object value, int status = StatusCodes.Status200OK)
        {
            return Results.Content(JsonConvert.SerializeObject(value), "application/json", System.Text.Encoding.UTF8, status);
        }

        /// <summary>
        /// A refusal whose message the client reads from the body's "reason".
        /// </summary>
        public static IResult Refusal(int status, string reason)
        {
            return Result(new JObject { ["reason"] = reason }, status);
        }
    }
}
