/*
 * Conditions of a JSON context: inside an array, inside an object, not a property, a property, or
 * a value.
 */
namespace LitJson
{
    internal enum Condition
    {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }
}
