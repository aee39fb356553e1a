using System;

// An Objective-C selector: the name of a method, called by reflection (see ObjectRTTID).
public class SEL
{
	readonly string name;

	public SEL(string name)
	{
		// Objective-C names carry their argument colons ("tick:"); the C# methods do not.
		if (name != null && name.EndsWith(":"))
		{
			// TrimEnd removes only trailing colons: "a:b:" becomes "a:b".
			name = name.TrimEnd(':');
		}
		this.name = name;
	}

	public string FullName { get { return name; } }

	// Some callers pass a method name where a selector is expected.
	public static implicit operator SEL(string name)
	{
		return name == null ? null : new SEL(name);
	}

	public override bool Equals(object obj)
	{
		SEL other = obj as SEL;
		// Comparison uses the trimmed name, so SEL("tick:") equals SEL("tick").
		return (object)other != null && other.name == name;
	}

	public override int GetHashCode()
	{
		// Hashes the same trimmed name that Equals compares.
		return name == null ? 0 : name.GetHashCode();
	}

	public static bool operator ==(SEL a, SEL b)
	{
		if ((object)a == null) return (object)b == null;
		return a.Equals(b);
	}

	public static bool operator !=(SEL a, SEL b)
	{
		return !(a == b);
	}

	public override string ToString()
	{
		return name;
	}
}
