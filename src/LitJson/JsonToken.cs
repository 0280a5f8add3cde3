/*
 * Kinds of item a JSON reader can report: object and array boundaries, property names, each scalar
 * type and null.
 */
using System;

namespace LitJson
{
    public enum JsonToken
    {
        None,

        ObjectStart,
        PropertyName,
        ObjectEnd,

        ArrayStart,
        ArrayEnd,

        Int,
        Long,
        Double,
        String,

        Boolean,
        Null
    }
}
