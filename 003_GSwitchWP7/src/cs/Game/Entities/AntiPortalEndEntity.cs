public class AntiPortalEndEntity : Entity
{
}
