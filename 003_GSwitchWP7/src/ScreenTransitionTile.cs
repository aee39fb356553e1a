/*
 * A sprite tile of a screen transition that slides between its final position and a point 1500
 * scaled units away, after a delay that depends on where the tile sits, so a set of tiles sweeps
 * across as a wave. setFinalPosition must come first; moveInDiection then works out start, end and
 * delay, and step is called each frame. step attaches the tile to the batch node when the delay
 * runs out and returns true once the 0.4-second move is over. playReversed replays the same
 * direction backwards, from the final position out.
 */
using cocos2d;

public class ScreenTransitionTile : CCSprite
{
	CCSpriteBatchNode _node;
	CGPoint _finalPosition;
	float _waitTime;
	float _moveTime;
	
	CGPoint _endPosition;
	CGPoint _startPosition;
	
	bool _isReversed;
	int _direction;
	
	public CCSpriteBatchNode batchNode {
		get {
			return _node;
		}
		set {
			_node = value;
		}
	}
	
	public CGPoint finalPosition {
		get {
			return _finalPosition;
		}
	}
	
	public void setFinalPosition(CGPoint position, CCSpriteBatchNode node)
	{
		this.position = position;
		_finalPosition = position;
		_node = node;
	}
	
	public void moveEast()
	{
		float scale = Manager.sharedManager().configuration.yiPadToLocal;
		
		// By default the tile comes in from the left; reversing mirrors the side.
		_startPosition = new CGPoint(_finalPosition.x + (_isReversed ? 1500 : -1500) * scale, _finalPosition.y);
		_endPosition = _finalPosition;
		
		float width = 1104 * scale;

		// With scale 1 and final position (552, 0) this gives (1104 - 552) / 1104 = 0.5, times 0.8
		// is 0.4 seconds; the 0.01 lower bound keeps the wait positive, which step needs to start
		// the move and attach the tile.
		_waitTime = ((width - _finalPosition.x) / width) + _finalPosition.y / 7680 * 2 / scale;
		_waitTime = StdC.clampf(_waitTime * 0.8f, 0.01f, 10f);
	}
	
	public void moveSouthWest()
	{
		float scale = Manager.sharedManager().configuration.yiPadToLocal;
		
		_startPosition = new CGPoint(_finalPosition.x + (_isReversed ? -1500 : 1500) * scale, _finalPosition.y - (_isReversed ? 1500 : -1500) * scale);
		_endPosition = _finalPosition;
		
		float width = 1104 * scale;
		float height = 768 * scale;

		_waitTime = (_finalPosition.x / width + _finalPosition.y * 2 / height) / 2f;
		_waitTime = StdC.clampf(_waitTime * 0.8f, 0.01f, 10f);
	}
	
	public void moveNorthWest()
	{
		float scale = Manager.sharedManager().configuration.yiPadToLocal;
		
		_startPosition = new CGPoint(_finalPosition.x + (_isReversed ? -1500 : 1500) * scale, _finalPosition.y - (_isReversed ? -1500 : 1500) * scale);
		_endPosition = _finalPosition;
		
		float width = 1104 * scale;
		float height = 768 * scale;
		
		_waitTime = (_finalPosition.x / width + (height - _finalPosition.y) * 2 / height) / 2f;
		_waitTime = StdC.clampf(_waitTime * 0.8f, 0.01f, 10f);
	}
	
	/// <summary>
	/// A direction other than 0, 1 or 2 leaves start, end and wait time as they were.
	/// </summary>
	public void moveInDiection(int direction, bool reverse)
	{
		_isReversed = reverse;
		_direction = direction;
		
		switch (_direction) {
		case 0: // East
			moveEast();
			break;
		case 1: // South West
			moveSouthWest();
			break;
		case 2: // North West
			moveNorthWest();
			break;
		}
		
		_moveTime = .4f;
		
		// Swaps the ends so the tile leaves its final position toward the offset point.
		if (reverse) {
			_endPosition = _startPosition;
			_startPosition = _finalPosition;
		}
	}
	
	public void moveInDiection (int direction)
	{
		moveInDiection(direction, false);
	}
	
	public void playReversed()
	{
		moveInDiection(_direction, true);
	}
	
	public bool step(float delta)
	{
		// t is true only while the delay was still running before this frame, so the frame it runs
		// out restarts the move timer and attaches the tile.
		bool t = _waitTime > 0;
		_waitTime -= delta;
		
		if (_waitTime < 0) {
			bool b = _moveTime > 0;
			_moveTime -= delta;
			
			if (t) {
				_moveTime = .4f;
				
				// Add to parent
				if (parent == null) {
					_node.addChild(this);
				}
			}
			
			if (b) {
				// f falls from 1 to 0; forward, f2 = 1 - f^2 moves fast then slows (halfway f 0.5
				// gives 0.75), while reversed f2 = (1 - f)^2 starts slow and speeds up.
				float f = _moveTime / 0.4f;
				
				f = StdC.clampf(f, 0, 1);
				
				if (!_isReversed) {
					f *= f;
				}
				
				float f2 = 1 - f;
				
				if (_isReversed) {
					f2 *= f2;
				}

				position = NSObject.ccpLerp(_startPosition, _endPosition, f2);
			}
			else {
				position = _endPosition;
			}
			
			// Returns true from the frame after the move ends, once the tile has snapped to its
			// end position.
			return !b;
		}

		return false;
	}
	
}
