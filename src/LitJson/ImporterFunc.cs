/*
 * Callback shapes for turning a value read from JSON into another value: one untyped and internal,
 * one generic from TJson to TValue.
 */
namespace LitJson
{
    internal delegate object ImporterFunc (object input);
    public delegate TValue ImporterFunc<TJson, TValue> (TJson input);
}
