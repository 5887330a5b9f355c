/*
 * Wraps a string or a value of any type in small serializable holders, and unwraps them again from
 * a plain object. The factory builds the holders. SessionItemValue.Get and
 * SessionItemReference<T>.Get type-test their input with as, and return null or default(T) when it
 * is null or of another type.
 */
using System;

namespace EFR_Lib
{
    [Serializable]
    public class SessionItem
    {
        public string Value;
    }

    [Serializable]
    public class SessionItem<T>
    {
        public T Reference;
    }

    public class SessionItemFactory
    {
        public static SessionItem Create(string value)
        {
            return new SessionItem
            {
                Value = value
            };
        }
        
        public static SessionItem<T> Create<T>(T reference)
        {
            return new SessionItem<T>
            {
                Reference = reference
            };
        }
    }

    public class SessionItemValue
    {
        public static string Get(object sessionObject)
        {
            string result = null;
            var value = sessionObject as SessionItem;
            if (value != null)
            {
                result = value.Value;
            }
            return result;
        }
    }

    public class SessionItemReference<T>
    {
        public static T Get(object sessionObject)
        {
            T result = default(T);
            // Only SessionItem<T> with exactly this T matches, so a SessionItem<U> for another U
            // yields default(T).
            var reference = sessionObject as SessionItem<T>;
            if (reference != null)
            {
                result = reference.Reference;
            }
            return result;
        }
    }
}
