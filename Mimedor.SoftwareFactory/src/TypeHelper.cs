/*
 * Returns a type's first DescriptionAttribute text, inherited ones included, or its FullName when
 * none is present.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Mimedor.SoftwareFactory;

public static class TypeHelper
{
    public static string GetDescription(this Type type)
    {
        var result = type.GetCustomAttributes(typeof(DescriptionAttribute), true);
        if (result.Any())
        {
            return ((DescriptionAttribute)result[0]).Description;    
        }
        return type.FullName;
    }
}
