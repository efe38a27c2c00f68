/*
 * Exposes Type properties and Delegate.CreateDelegate as extension methods, so callers can write
 * them as method calls.
 */
using System;
using System.Reflection;

public static class ExtensionMethods
{
	/// <summary>
	/// Reorders the arguments into Delegate.CreateDelegate's (type, target, method) order.
	/// </summary>
	public static Delegate CreateDelegate(this MethodInfo method, Type delType, object owner) { return Delegate.CreateDelegate(delType, owner, method); }

	public static bool IsEnum(this Type type) { return type.IsEnum; }
	public static bool IsPrimitive(this Type type) { return type.IsPrimitive; }
	public static Type GetBaseType(this Type type) { return type.BaseType; }
	public static bool IsGenericType(this Type type) { return type.IsGenericType; }
}
