// Replacement for the AMUtils JSON object the scripts parse and build: a tree of values with the members they call;
// the parsing is done by Newtonsoft.Json. Text that is not JSON gives a NULL object, never an exception.
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AMUtils
{
    public class AMJSONObject
    {
        public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

        public Type type = Type.NULL;
        public List<AMJSONObject> list;
        public List<string> keys;
        public string str;
        public float n;
        public bool b;

        public AMJSONObject()
        {
        }

        public AMJSONObject(string json) : this(json, false)
        {
        }

        public AMJSONObject(string json, bool strict)
        {
            JToken token;
            try
            {
                token = JToken.Parse(json ?? string.Empty);
            }
            catch (JsonException)
            {
                return;
            }
            Fill(token);
        }

        AMJSONObject(JToken token)
        {
            Fill(token);
        }

        void Fill(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    type = Type.OBJECT;
                    list = new List<AMJSONObject>();
                    keys = new List<string>();
                    foreach (JProperty p in ((JObject)token).Properties())
                    {
                        keys.Add(p.Name);
                        list.Add(new AMJSONObject(p.Value));
                    }
                    break;
                case JTokenType.Array:
                    type = Type.ARRAY;
                    list = new List<AMJSONObject>();
                    foreach (JToken t in (JArray)token) list.Add(new AMJSONObject(t));
                    break;
                case JTokenType.Integer:
                case JTokenType.Float:
                    type = Type.NUMBER;
                    n = token.Value<float>();
                    break;
                case JTokenType.Boolean:
                    type = Type.BOOL;
                    b = token.Value<bool>();
                    break;
                case JTokenType.String:
                    type = Type.STRING;
                    str = token.Value<string>();
                    break;
            }
        }

        public bool IsNumber { get { return type == Type.NUMBER; } }
        public bool IsString { get { return type == Type.STRING; } }
        public bool IsObject { get { return type == Type.OBJECT; } }
        public bool IsArray { get { return type == Type.ARRAY; } }

        /// <summary>
        /// Number of elements or fields; -1 for a value that holds none.
        /// </summary>
        public int Count { get { return list == null ? -1 : list.Count; } }

        public AMJSONObject this[int index] { get { return list[index]; } }

        public bool HasField(string name) { return IsObject && keys.Contains(name); }

        public bool HasFields(string[] names)
        {
            foreach (string name in names)
            {
                if (!HasField(name)) return false;
            }
            return true;
        }

        public AMJSONObject GetField(string name)
        {
            int i = IsObject ? keys.IndexOf(name) : -1;
            return i < 0 ? null : list[i];
        }

        public void Add(AMJSONObject obj)
        {
            if (type != Type.ARRAY)
            {
                type = Type.ARRAY;
                list = new List<AMJSONObject>();
            }
            list.Add(obj);
        }

        public void Add(int value) { Add(new AMJSONObject { type = Type.NUMBER, n = value }); }

        public void AddField(string name, AMJSONObject obj)
        {
            if (type != Type.OBJECT)
            {
                type = Type.OBJECT;
                list = new List<AMJSONObject>();
                keys = new List<string>();
            }
            keys.Add(name);
            list.Add(obj);
        }

        public void AddField(string name, int value) { AddField(name, new AMJSONObject { type = Type.NUMBER, n = value }); }

        JToken ToToken()
        {
            switch (type)
            {
                case Type.OBJECT:
                    JObject o = new JObject();
                    for (int i = 0; i < list.Count; i++) o[keys[i]] = list[i].ToToken();
                    return o;
                case Type.ARRAY:
                    JArray a = new JArray();
                    foreach (AMJSONObject item in list) a.Add(item.ToToken());
                    return a;
                case Type.NUMBER:
                    return n == (long)n ? new JValue((long)n) : new JValue(n);
                case Type.STRING:
                    return new JValue(str);
                case Type.BOOL:
                    return new JValue(b);
                default:
                    return JValue.CreateNull();
            }
        }

        public override string ToString()
        {
            return ToToken().ToString(Formatting.None);
        }
    }
}
