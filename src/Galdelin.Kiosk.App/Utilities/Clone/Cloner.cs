/*
 * Deep-copies objects in three ways, and each way has a Safe variant that logs any exception
 * through Serilog and then returns the original instance, so callers of the Safe methods may
 * receive the shared source instead of a copy. The AutoMapper variant maps T onto a new T, the
 * serializer variant round-trips through System.Text.Json, and the reflection variant walks the
 * object graph field by field. The reflection walk records every source object and its copy in a
 * dictionary compared by reference, which keeps shared references shared in the copy and stops
 * cycles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using AutoMapper;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Utilities.Clone
{
    public static class Cloner
    {
        private static readonly ILogger _log = Serilog.Log.ForContext(typeof(Cloner));

        public static T DeepCloneWithMapper<T>(this T source)
        {
            // Every call builds a new MapperConfiguration with a single T-to-T map, so nothing is
            // cached between calls.
            var config = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<T, T>();
            });

            var mapper = config.CreateMapper();
            return mapper.Map<T>(source);
        }

        public static T DeepCloneWithMapperSafe<T>(this T source)
        {
            try
            {
                return DeepCloneWithMapper(source);
            }
            catch (Exception ex)
            {
                _log.Error(ex, ex.Message);
            }

            // Reached only after the exception is logged, so the caller gets source itself.
            return source;
        }

        public static T DeepCloneWithReflection<T>(this T source)
        {
            return (T)DeepCloneInternal(source, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }

        public static T DeepCloneWithReflectionSafe<T>(this T source)
        {

            try
            {
                return DeepCloneWithReflection(source);
            }
            catch (Exception ex)
            {
                _log.Error(ex, ex.Message);
            }

            return source;
        }

        public static T DeepCloneWithSerializer<T>(this T source)
        {
            if (source == null) return default;

            // IncludeFields adds public fields to the JSON, which otherwise holds only properties.
            // Only what System.Text.Json can write and read back survives the copy.
            var options = new JsonSerializerOptions
            {
                IncludeFields = true,
                WriteIndented = false
            };

            var json = JsonSerializer.Serialize(source, options);
            return JsonSerializer.Deserialize<T>(json, options)!;
        }

        public static T DeepCloneWithSerializerSafe<T>(this T source)
        {

            try
            {
                return DeepCloneWithSerializer(source);
            }
            catch (Exception ex)
            {
                _log.Error(ex, ex.Message);
            }

            return source;
        }

        /// <summary>
        /// Recursive worker for DeepCloneWithReflection. For a node whose Next field points back to
        /// itself, the clone is stored in visited before its fields are copied. Reading Next then
        /// finds that clone, so the copy points to itself instead of recursing forever.
        /// </summary>
        private static object DeepCloneInternal(object source, IDictionary<object, object> visited)
        {
            if (source == null)
                return null;

            var type = source.GetType();

            // Primitives, enums, strings, decimals and DateTime values are returned as they are.
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime))
                return source;

            if (visited.TryGetValue(source, out var cloned))
                return cloned;

            // Arrays are rebuilt with the same element type and length, and each element is cloned
            // in turn.
            if (type.IsArray)
            {
                var array = (Array)source;
                var elementType = type.GetElementType()!;
                var cloneArray = Array.CreateInstance(elementType, array.Length);
                visited[source] = cloneArray;

                for (int i = 0; i < array.Length; i++)
                    cloneArray.SetValue(DeepCloneInternal(array.GetValue(i), visited), i);

                return cloneArray;
            }

            // Lists and dictionaries are recreated through their parameterless constructor and
            // refilled with cloned items, and for dictionaries both keys and values are cloned.
            if (typeof(IList).IsAssignableFrom(type))
            {
                var list = (IList)Activator.CreateInstance(type)!;
                visited[source] = list;

                foreach (var item in (IList)source)
                    list.Add(DeepCloneInternal(item, visited));

                return list;
            }

            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                var dict = (IDictionary)Activator.CreateInstance(type)!;
                visited[source] = dict;

                foreach (DictionaryEntry entry in (IDictionary)source)
                {
                    object key = DeepCloneInternal(entry.Key, visited);
                    object val = DeepCloneInternal(entry.Value, visited);

                    dict.Add(key, val);
                }

                return dict;
            }

            // Any other type needs a parameterless constructor, public or not. Each instance field
            // declared on the type or any of its base types is then copied over with its cloned value.
            var newObject = Activator.CreateInstance(type, nonPublic: true);
            visited[source] = newObject!;

            for (var current = type; current != null; current = current.BaseType)
            {
                foreach (var field in current.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    var fieldValue = field.GetValue(source);
                    var clonedValue = DeepCloneInternal(fieldValue, visited);
                    field.SetValue(newObject, clonedValue);
                }
            }

            return newObject;
        }

        /// <summary>
        /// Compares by identity and hashes with RuntimeHelpers.GetHashCode, so objects that
        /// override Equals and GetHashCode are still told apart and each distinct instance gets its
        /// own clone.
        /// </summary>
        private sealed class ReferenceEqualityComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();

            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}
