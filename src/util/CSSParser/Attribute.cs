using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace com.sap.nw.nwbc.util.CSSParser
{
    /// <summary>
    /// One declaration of a rule, "name: value", with the value typed.
    /// </summary>
    public class Attribute
    {
        public enum ValueType
        {
            /// <summary>
            /// Value is a System.Windows.Media.Color.
            /// </summary>
            Color,

            /// <summary>
            /// Value is the argument of url(...) as a string.
            /// </summary>
            Image,

            /// <summary>
            /// Value is a double, the number without its px unit.
            /// </summary>
            Size,

            /// <summary>
            /// Value is the text as written.
            /// </summary>
            Text
        }

        private readonly object _value;

        /// <summary>
        /// For Color the value is the colour as ARGB in a uint.
        /// </summary>
        internal Attribute(string name, ValueType type, object value)
        {
            Name = name;
            Type = type;
            _value = value;
        }

        public string Name { get; }

        public ValueType Type { get; }

        public object Value
        {
            get
            {
                return Type == ValueType.Color ? ToColor((uint)_value) : _value;
            }
        }

        /// <summary>
        /// Kept apart, so that only reading a colour's value needs WPF.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object ToColor(uint argb)
        {
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }
}
