/*
 * Callback shapes for writing a value into a JsonWriter: one untyped and internal, one generic and
 * public.
 */
namespace LitJson
{
    internal delegate void ExporterFunc (object obj, JsonWriter writer);
    public delegate void ExporterFunc<T> (T obj, JsonWriter writer);
}
