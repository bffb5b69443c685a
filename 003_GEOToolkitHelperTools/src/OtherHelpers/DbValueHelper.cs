using System;

namespace GEOToolkitHelperTools.OtherHelpers
{
    /// <summary>
    /// Wraps a raw field value. DBNull maps to default(T), so for a value type a database null
    /// reads as 0 or false and can't be told apart from a stored zero.
    /// </summary>
    public class DbValueHelper<T> 
    {
        // Value held by the container. 
        readonly object value;

        // Constructor. 
        public DbValueHelper(object value)
        {
            this.value = value;
        }
        // property.
        public T Value
        {
            get
            {
                if (Convert.IsDBNull(value))
                {
                    return default(T);
                }
                else
                {
                    // Plain unboxing cast: the stored type must match T exactly, for example a
                    // boxed Int16 read as int throws InvalidCastException.
                    return (T)value;
                }
            }

        }
        public override string ToString()
        {
            // For a reference T holding DBNull, Value is null, which gives an empty string.
            return Convert.ToString(Value);
        }

    }
}
