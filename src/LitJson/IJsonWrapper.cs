/*
 * A value that can hold any JSON type and also act as a list or an ordered dictionary, so one
 * object can stand for an array, an object or a scalar. The Is properties and GetJsonType tell
 * which kind it holds, the Get and Set pairs read or write the scalar, and ToJson writes it out.
 */
using System.Collections;
using System.Collections.Specialized;

namespace LitJson
{
    public interface IJsonWrapper : IList, IOrderedDictionary, ICollection, IEnumerable, IDictionary
    {
        bool IsArray { get; }
        bool IsBoolean { get; }
        bool IsDouble { get; }
        bool IsInt { get; }
        bool IsLong { get; }
        bool IsObject { get; }
        bool IsString { get; }

        bool GetBoolean ();
        double GetDouble ();
        int GetInt ();
        JsonType GetJsonType ();
        long GetLong ();
        string GetString ();

        void SetBoolean (bool val);
        void SetDouble (double val);
        void SetInt (int val);
        void SetJsonType (JsonType type);
        void SetLong (long val);
        void SetString (string val);

        string ToJson ();
        void ToJson (JsonWriter writer);
    }
}
