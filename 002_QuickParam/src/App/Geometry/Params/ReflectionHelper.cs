using System;
using System.Linq;
using System.Reflection;

namespace App.Geometry.Params;

/// <summary>Finds the host's non-public members by name, searching the base types too.</summary>
internal static class ReflectionHelper
{
    private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>The type argument of <paramref name="openGeneric"/> in the base types of <paramref name="type"/>, or null.</summary>
    public static Type FindGenericArgument(Type type, Type openGeneric)
    {
        for (Type current = type; current != null; current = current.BaseType)
        {
            if (current.IsGenericType && current.GetGenericTypeDefinition() == openGeneric)
            {
                return current.GetGenericArguments()[0];
            }
        }
        return null;
    }

    /// <summary>An instance method by name and parameter types; with no types given, by name alone.</summary>
    public static MethodInfo FindMethod(Type type, string name, Type[] parameterTypes)
    {
        for (Type current = type; current != null; current = current.BaseType)
        {
            MethodInfo method = current.GetMethods(Instance).FirstOrDefault(m => m.Name == name
                && (parameterTypes.Length == 0 || m.GetParameters().Select(p => p.ParameterType).SequenceEqual(parameterTypes)));
            if (method != null)
            {
                return method;
            }
        }
        return null;
    }

    /// <summary>An instance field by name, or null.</summary>
    public static FieldInfo FindField(Type type, string name)
    {
        for (Type current = type; current != null; current = current.BaseType)
        {
            FieldInfo field = current.GetField(name, Instance);
            if (field != null)
            {
                return field;
            }
        }
        return null;
    }
}
