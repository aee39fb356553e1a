/// <summary>
/// A marker entity for where an anti-portal span ends. AntiPortalStartEntity finds it by name.
/// </summary>
public class AntiPortalEndEntity : Entity
{
}
