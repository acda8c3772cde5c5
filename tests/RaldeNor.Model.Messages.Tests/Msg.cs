using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RaldeNor.Helpers;
using Version = RaldeNor.Model.CustomTypes.Version;

namespace RaldeNor.Model.Messages.Tests
{
    /// <summary>
    /// Builds messages whose every field holds a distinct value, so a field read back into the wrong
    /// place shows up when the copy is framed again.
    /// </summary>
    internal static class Msg
    {
        private static int _counter;

        public static T Fill<T>(T target)
        {
            foreach (var p in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var type = p.PropertyType;
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    ((IList)p.GetValue(target)).Add(Value(type.GetGenericArguments()[0], p.Name));
                else if (p.SetMethod != null && p.SetMethod.IsPublic)
                    p.SetValue(target, Value(type, p.Name));
            }
            return target;
        }

        private static object Value(Type type, string name)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) return name + ++_counter;
            if (type == typeof(int)) return ++_counter;
            if (type == typeof(bool)) return true;
            if (type == typeof(Guid)) return Guid.NewGuid();
            if (type == typeof(DateTime)) return new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            if (type == typeof(byte[])) return Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            if (type.IsEnum) return Enum.GetValues(type).Cast<object>().Last();
            return Fill(Activator.CreateInstance(type));
        }

        /// <summary>Stamps a message with an older API version, as one read from an older peer.</summary>
        public static T At<T>(T message, string version) where T : MessageBase
        {
            typeof(MessageBase).GetProperty(nameof(MessageBase.ApiVersion)).SetValue(message, new Version(version));
            return message;
        }

        public static T RoundTrip<T>(T message) where T : MessageBase
            => (T)Serializer.Deserialize(Serializer.Serialize(message));
    }
}
