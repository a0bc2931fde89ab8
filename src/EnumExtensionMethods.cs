using System;

namespace Usuals
{
    public static class EnumExtensionMethods
    {
        /// <summary>
        /// Returns the next value in declaration order and wraps from the last value back to the
        /// first. T must be the exact enum type of the base value.
        /// </summary>
        public static T ToggleState<T>(this Enum _base)
        {
            if (_base.GetType() != typeof(T))
            {
                throw new Exception(string.Format("Enum type {0} and expected result type <T> {1} must be the same.",
                                                   _base.GetType().ToString(), typeof(T).ToString()));
            }

            var enum_iterator = Enum.GetValues(typeof(T)).GetEnumerator();
            while (enum_iterator.MoveNext())
            {
                // reads enum values while value matches _base
                if (enum_iterator.Current.Equals(_base))
                {
                    // break when a next value is ready                            
                    if (enum_iterator.MoveNext())
                    {
                        break;
                    }

                    // enum_iterator is empty => reset() and move next gets 0 index item
                    enum_iterator.Reset();
                    enum_iterator.MoveNext();
                    break;
                }
            }
                        
            return (T) enum_iterator.Current;
        }
    }
}
