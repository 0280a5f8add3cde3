/*
 * Records one member to map to JSON: its reflection info, whether it is a field rather than a
 * property, and its type.
 */
using System;
using System.Reflection;

namespace LitJson
{
    internal struct PropertyMetadata {
        public MemberInfo Info;
        public bool       IsField;
        public Type       Type;
    }
}
