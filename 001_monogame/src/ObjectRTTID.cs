using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;

// Objective-C runtime emulation: messages sent by selector name through reflection.
public static class ObjectRTTID
{
	/// <summary>
	/// DeclaredOnly plus a walk up BaseType finds private methods of base types, which GetMethods
	/// on the derived type leaves out.
	/// </summary>
	const BindingFlags InstanceMethods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	/// <summary>
	/// Concurrent so lookups may run from any thread.
	/// </summary>
	static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> methodCache = new ConcurrentDictionary<(Type, string, int), MethodInfo>();
	static readonly ConcurrentDictionary<(Type, string), bool> hasMethodCache = new ConcurrentDictionary<(Type, string), bool>();

	// Finds the instance method named by the selector on the type (or a base type, private ones included).
	// Among overloads it prefers one taking exactly argCount parameters, then the one taking the most
	// parameters up to argCount (extra arguments are dropped), then the one taking the fewest more
	// (missing arguments are filled). A method of a derived type wins over a base one of equal fit.
	internal static MethodInfo FindMethod(Type type, string name, int argCount)
	{
		if (type == null || name == null) return null;
		var key = (type, name, argCount);
		MethodInfo cached;
		if (methodCache.TryGetValue(key, out cached)) return cached;

		MethodInfo best = null;
		int bestScore = int.MaxValue;
		for (Type t = type; t != null; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(InstanceMethods))
			{
				// Open generic methods cannot be invoked without type arguments, so they are
				// skipped.
				if (m.Name != name || m.IsGenericMethodDefinition) continue;
				int count = m.GetParameters().Length;
				// e.g. with argCount 2, a 2-parameter method scores 0, 1 parameter 2, none 4, and
				// 3 parameters 1002.
				int score = count <= argCount ? (argCount - count) * 2 : (count - argCount) * 2 + 1000;
				// Strict < keeps the first of equal scores, and derived types are searched first.
				if (score < bestScore)
				{
					best = m;
					bestScore = score;
				}
			}
		}
		// Misses are cached as null, so a later lookup does not rescan.
		methodCache[key] = best;
		return best;
	}

	internal static bool HasMethod(Type type, string name)
	{
		var key = (type, name);
		bool found;
		if (hasMethodCache.TryGetValue(key, out found)) return found;
		// found is false here after a failed TryGetValue.
		for (Type t = type; t != null && !found; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(InstanceMethods))
			{
				if (m.Name == name)
				{
					found = true;
					break;
				}
			}
		}
		hasMethodCache[key] = found;
		return found;
	}

	// Converts an argument to the parameter type where C# would not do it implicitly
	// (an int to an enum, an NSNumber or boxed number to another number type, null to a value type's default).
	internal static object ConvertArgument(object value, Type type)
	{
		if (type.IsByRef) type = type.GetElementType();
		if (value == null)
		{
			// null for a value type becomes its default, e.g. 0 or false.
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}
		if (type.IsInstanceOfType(value)) return value;
		if (type.IsEnum)
		{
			if (value is NSNumber) value = ((NSNumber)value)._rawNumber;
			// An enum of another type is converted through its underlying integer.
			if (value is Enum) value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
			return Enum.ToObject(type, value);
		}
		if (value is NSNumber && type.IsPrimitive)
		{
			value = ((NSNumber)value)._rawNumber;
		}
		if (type == typeof(NSNumber) && value.GetType().IsPrimitive)
		{
			return NSNumber._numberWithObject(value);
		}
		if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
		{
			// e.g. an int to a float parameter, or a double to an int. Convert rounds to even (2.5
			// gives 2) instead of truncating.
			return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
		}
		return value;
	}

	internal static object Invoke(MethodInfo method, object target, object[] args)
	{
		ParameterInfo[] parameters = method.GetParameters();
		object[] callArgs = new object[parameters.Length];
		for (int i = 0; i < parameters.Length; i++)
		{
			object value = (args != null && i < args.Length) ? args[i] : null;
			// Missing trailing arguments take the parameter's default value when it has one,
			// otherwise null or the type's default.
			if ((args == null || i >= args.Length) && parameters[i].HasDefaultValue)
			{
				callArgs[i] = parameters[i].DefaultValue;
			}
			else
			{
				callArgs[i] = ConvertArgument(value, parameters[i].ParameterType);
			}
		}
		try
		{
			return method.Invoke(target, callArgs);
		}
		catch (TargetInvocationException e)
		{
			// Rethrows the method's own exception with its stack trace, not the reflection
			// wrapper. The throw after it is never reached.
			ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
			throw;
		}
	}

	public static bool respondsToSelector(object target, SEL sel)
	{
		if (target == null || (object)sel == null) return false;
		// Only the name is checked, not the number of arguments.
		return HasMethod(target.GetType(), sel.FullName);
	}

	public static object performSelector(object target, SEL sel, params object[] args)
	{
		if (target == null || (object)sel == null) return null;
		int argCount = args == null ? 0 : args.Length;
		MethodInfo method = FindMethod(target.GetType(), sel.FullName, argCount);
		if (method == null)
		{
			throw new MissingMethodException(target.GetType().FullName, sel.FullName);
		}
		return Invoke(method, target, args);
	}

	public static object alloc(Type type)
	{
		if (type == null) return null;
		// true lets non-public parameterless constructors be used.
		return Activator.CreateInstance(type, true);
	}

	public static NSMethodSignature instanceMethodSignatureForSelector(Type type, SEL sel)
	{
		if (type == null || (object)sel == null || !HasMethod(type, sel.FullName)) return null;
		return new NSMethodSignature(type, sel);
	}

	public static bool isKindOfClass(object obj, Type type)
	{
		return obj != null && type != null && type.IsInstanceOfType(obj);
	}

	public static bool isMemberOfClass(object obj, Type type)
	{
		return obj != null && obj.GetType() == type;
	}

	// Key-value coding: sets the field or property named by the key, or calls its setter method.
	public static void setValue(object target, object value, string property)
	{
		if (target == null || property == null) return;
		BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			// Within each type a property wins over a field, and the nearest type wins over its
			// bases.
			PropertyInfo p = t.GetProperty(property, flags | BindingFlags.DeclaredOnly);
			if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0)
			{
				p.SetValue(target, ConvertArgument(value, p.PropertyType), null);
				return;
			}
			FieldInfo f = t.GetField(property, flags | BindingFlags.DeclaredOnly);
			if (f != null)
			{
				f.SetValue(target, ConvertArgument(value, f.FieldType));
				return;
			}
		}
		// Falls back to a setter method, e.g. key "score" calls setScore(value).
		string setter = "set" + char.ToUpperInvariant(property[0]) + property.Substring(1);
		MethodInfo m = FindMethod(target.GetType(), setter, 1);
		// With no property, field or setter, the value is dropped.
		if (m != null)
		{
			Invoke(m, target, new object[] { value });
		}
	}
}
