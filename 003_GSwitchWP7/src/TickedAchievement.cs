/// <summary>
/// Base for achievements updated every frame through tick with elapsed time.
/// </summary>
public class TickedAchievement : Achievement
{
    public virtual void tick(float dt)
    {
    }
}
