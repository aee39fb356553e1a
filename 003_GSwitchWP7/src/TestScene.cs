/// <summary>
/// Empty scene whose init and dealloc only defer to CCScene.
/// </summary>
public class TestScene : CCScene
{
	public override object init()
	{
		base.init();
		return this;
	}

	public override void dealloc()
	{
		base.dealloc();
	}
}
