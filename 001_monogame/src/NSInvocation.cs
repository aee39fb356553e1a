/*
 * A message is stored here to be sent later. NSMethodSignature records a type and a selector. An
 * NSInvocation built from it takes a target and positional arguments. invoke resolves the method
 * by selector name and argument count through ObjectRTTID, and keeps the result for
 * getReturnValue.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

// The signature of a method found by ObjectRTTID.instanceMethodSignatureForSelector.
public class NSMethodSignature : NSObject
{
	internal readonly Type type;
	internal readonly SEL selector;

	internal NSMethodSignature(Type type, SEL selector)
	{
		this.type = type;
		this.selector = selector;
	}
}

// A message (target, selector, arguments) stored to be sent later.
public class NSInvocation : NSObject
{
	NSMethodSignature signature;
	object target_;
	SEL selector_;
	readonly List<object> arguments = new List<object>();
	object returnValue;

	public static NSInvocation invocationWithMethodSignature(NSMethodSignature signature)
	{
		// A null signature leaves the selector null, so invoke does nothing until setSelector is
		// called.
		return new NSInvocation { signature = signature, selector_ = signature == null ? null : signature.selector };
	}

	public NSMethodSignature methodSignature()
	{
		return signature;
	}

	public void setTarget(object target)
	{
		target_ = target;
	}

	public object target()
	{
		return target_;
	}

	public void setSelector(SEL selector)
	{
		selector_ = selector;
	}

	public SEL selector()
	{
		return selector_;
	}

	// As in Objective-C, indices 0 and 1 are self and _cmd: index 2 is the first method argument.
	public void setArgument<T>(ref T value, int index)
	{
		// Index 3 maps to slot 1. Missing slots below it are filled with null, so arguments can be
		// set in any order.
		int i = index - 2;
		while (arguments.Count <= i)
		{
			arguments.Add(null);
		}
		arguments[i] = value;
	}

	public void invoke()
	{
		returnValue = null;
		// The result is cleared first so a skipped call cannot leave the previous return value.
		// The cast to object compares by reference only.
		if (target_ == null || (object)selector_ == null) return;
		// The number of slots, null gaps included, chooses the overload.
		MethodInfo method = ObjectRTTID.FindMethod(target_.GetType(), selector_.FullName, arguments.Count);
		if (method == null)
		{
			throw new MissingMethodException(target_.GetType().FullName, selector_.FullName);
		}
		// Exceptions thrown by the target method arrive unwrapped, because ObjectRTTID.Invoke
		// rethrows the inner exception.
		returnValue = ObjectRTTID.Invoke(method, target_, arguments.ToArray());
	}

	public void getReturnValue(ref object value)
	{
		value = returnValue;
	}
}
