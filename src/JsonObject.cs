/*
 * Wraps a LitJson object and gives typed, null-returning lookups. All getters go through one
 * indexer, which turns a missing key into an empty JsonData.
 */
using System;
using System.Collections;
using LitJson;

namespace MeldaRix.Services
{
    /// <summary>
    /// Read-only view over a JSON object. The getters return null when a key is missing or holds a
    /// different type (GetLong also takes an int), instead of throwing.
    /// </summary>
    internal class JsonObject
    {
        private IDictionary values;

        public JsonObject(JsonData json)
        {
            if (!json.IsObject)
            {
                throw new ArgumentException("Not a JSON object.");
            }
            values = json;
        }

        private IJsonWrapper this[string key]
        {
            // An empty JsonData has no type, so every Is-check is false and each getter returns
            // null.
            get { return values.Contains(key) ? (values[key] as JsonData ?? new JsonData()) : new JsonData(); }
        }

        public string Get(string key)
        {
            IJsonWrapper val = this[key];
            return val.IsString ? val.GetString() : null;
        }

        public long? GetLong(string key)
        {
            var val = this[key];
            // An int value is widened to long, so a small number stored as int still reads as a
            // long.
            return val.IsLong ? val.GetLong() : val.IsInt ? val.GetInt() : (long?)null;
        }

        public int? GetInt(string key)
        {
            var val = this[key];
            return val.IsInt ? val.GetInt() : (int?)null;
        }

        public double? GetDouble(string key)
        {
            var val = this[key];
            return val.IsDouble ? val.GetDouble() : (double?)null;
        }

        public bool? GetBool(string key)
        {
            var val = this[key];
            return val.IsBoolean ? val.GetBoolean() : (bool?)null;
        }

        public DateTime? GetDate(string key)
        {
            // A non-string or unparsable value gives null; parsing uses DateTime.TryParse with the
            // current culture.
            var val = Get(key) ?? "";
            DateTime time;
            return DateTime.TryParse(val, out time) ? time : (DateTime?)null;
        }

    }
}
