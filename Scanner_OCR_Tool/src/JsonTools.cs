/*
 * Defines Newtonsoft deserialization targets for Baidu OCR results and OAuth token responses, with
 * one-line helpers that parse JSON strings into them. JSON keys map onto these properties ignoring
 * case.
 */
using Newtonsoft.Json;

namespace Scanner_OCR_Tool
{
    public static class JsonTools
    {
        public static JsonObject_ConvertResult StringToImageConvertResultJsonObject(string imageConvertResult)
            => JsonConvert.DeserializeObject<JsonObject_ConvertResult>(imageConvertResult);
        public static JsonObject_AccessToken StringToAccessTokenJsonObject(string accessToken)
            => JsonConvert.DeserializeObject<JsonObject_AccessToken>(accessToken);

        /// <summary>
        /// Fields absent from a response keep their defaults, so Error_Code stays 0 unless the
        /// service sends one.
        /// </summary>
        public class JsonObject_ConvertResult
        {
            public int Direction { get; set; }
            public long Log_ID { get; set; }
            /// <summary>
            /// Words_Result stays null when the response has no words array, and
            /// RequestToOCRInterface checks for that.
            /// </summary>
            public JsonObject_ConvertResult_Words[] Words_Result { get; set; }
            public int Words_Result_Num { get; set; }
            public string[] Paragraphs_Result { get; set; }
            public double Probability { get; set; }
            public int Language { get; set; }
            public int Error_Code { get; set; }
            public string Error_Msg { get; set; }
        }

        public class JsonObject_ConvertResult_Words
        {
            public string Words { get; set; }
        }

        /// <summary>
        /// Holds both the token fields and the error fields, so one type parses either a successful
        /// or a failed token reply.
        /// </summary>
        public class JsonObject_AccessToken
        {
            public string Refresh_Token { get; set; }
            public long Expires_In { get; set; }
            public string Scope { get; set; }
            public string Session_Key { get; set; }
            public string Access_Token { get; set; }
            public string Session_Secret { get; set; }
            public string Error { get; set; }
            public string Error_Description { get; set; }
        }
    }
}
