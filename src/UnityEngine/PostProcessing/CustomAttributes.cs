/*
 * Declares sealed PropertyAttribute types that only hold the arguments passed to them (a method
 * name, a property name or a minimum) for property drawers or editors to read. None of them
 * changes the field itself.
 */
namespace UnityEngine.PostProcessing {
    public sealed class TrackballGroupAttribute : PropertyAttribute {
        public TrackballGroupAttribute() { }
    }

    public sealed class TrackballAttribute : PropertyAttribute {
        public readonly string method;

        public TrackballAttribute(string method) {
            this.method = method;
        }
    }

    public sealed class GetSetAttribute : PropertyAttribute {
        public readonly string name;
        /// <summary>
        /// The only mutable field, left false by the constructor unless set in the attribute usage.
        /// </summary>
        public bool dirty;

        public GetSetAttribute(string name) {
            this.name = name;
        }
    }

    public sealed class MinAttribute : PropertyAttribute {
        public readonly float min;

        public MinAttribute(float min) {
            this.min = min;
        }
    }
}
