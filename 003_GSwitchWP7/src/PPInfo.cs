
/// <summary>
/// Pairs two players in one object, holding a reference to each.
/// </summary>
public class PPInfo : NSObject {
	Player _player1;
	Player _player2;

	public Player player1 {
		get { return _player1; }
		set { _player1 = value; }
	}
	public Player player2 {
		get { return _player2; }
		set { _player2 = value; }
	}
}
