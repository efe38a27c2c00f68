/*
 * Converts an integer to an enum value, or returns the given default.
 */
using System;

public static class EnumUtils
{
    public static Ty ConvertOrDefault<Ty>(int code, Ty def) 
    {
	    return System.Enum.IsDefined(typeof(Ty), code) ? (Ty)(object)code : def;
    }
}
