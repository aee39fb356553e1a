/// <summary>
/// Represents a checkpoint as a column of CheckpointNodes that share an id and a respawn x speed.
/// triggerCheckpointForPlayer moves the player to the first node and records the id on the player.
/// If the collider has no checkpoint with the next id, it sets up the practice or normal level
/// ending. On a player other than a PursuitGuy, with the animation flag set, it also stores
/// checkpoint data, writes unlock tags, posts "checkpointReached", hides the beam and plays effects
/// and sound. setBeamBlock and restart set that flag again; forceAnimationComplete and a trigger
/// that has a beam clear it.
/// </summary>
public class Checkpoint : CCNode
{
    private int _id;

    /// <summary>
    /// x speed given to a respawned player; the y speed is kept from the player's current speed.
    /// </summary>
    private float _speed;

    /// <summary>
    /// Checked at the start of triggerCheckpointForPlayer and cleared by restart.
    /// </summary>
    private bool _isTriggered;

    private NSMutableArray<CheckpointNode> _nodes;

    private VisualBlock _beamBlock;

    /// <summary>
    /// Set while the beam animation and the reach side effects may still fire for this checkpoint.
    /// </summary>
    private bool _canTriggerAnimation;

    public float speed
    {
        get
        {
            return this._speed;
        }
    }

    public VisualBlock beamBlock
    {
        get
        {
            return this._beamBlock;
        }
        set
        {
            this.setBeamBlock(value);
        }
    }

    public int checkpointId
    {
        get
        {
            return this._id;
        }
    }
	
    /// <summary>
    /// The block must not be null, because its visibility is set here; assigning a beam also sets
    /// the animation flag again.
    /// </summary>
    public void setBeamBlock(VisualBlock block)
    {
        this._beamBlock = block;
        this._beamBlock.visible = true;
        this._canTriggerAnimation = true;
    }

    public CGPoint bottomMarkerPos
    {
        get
        {
            // Assumes at least one node was added; the first added node is treated as the bottom,
            // and the marker sits one tile width below it.
            CheckpointNode checkpointNode = this._nodes.objectAtIndex(0);
            return new CGPoint(checkpointNode.pos.x, checkpointNode.pos.y - Manager.sharedManager().configuration.tileWidth);
        }
    }

    public CGPoint topMarkerPos
    {
        get
        {
            CheckpointNode checkpointNode = this._nodes.objectAtIndex(this._nodes.count() - 1);
            return new CGPoint(checkpointNode.pos.x, checkpointNode.pos.y + Manager.sharedManager().configuration.tileWidth);
        }
    }

    public virtual object initWithId(int id, float speed)
    {
        if (base.init() != null)
        {
            this._nodes = new NSMutableArray<CheckpointNode>().init();
            this._id = id;
            this._speed = speed;
            this._canTriggerAnimation = true;
        }
        return this;
    }

    public override void dealloc()
    {
        ObjectExtensions.release<NSMutableArray<CheckpointNode>>(this._nodes);
        base.dealloc();
    }

    /// <summary>
    /// A player counts as past this checkpoint once its recorded id is this id or higher, so ids
    /// are expected to rise along the level.
    /// </summary>
    public bool isTriggered(Player player)
    {
        return player.checkPointId >= this._id;
    }

    public void addNode(CheckpointNode node)
    {
        // The back-link is set before the node joins the list.
        node.checkPoint = this;
        this._nodes.addObject(node);
    }

    public CheckpointNode getNode(int index)
    {
        NSObject.NSAssert(index >= 0 && index < this._nodes.count(), "invalid index");
        return this._nodes.objectAtIndex(index);
    }

    public void markCheckpointUnlocked()
    {
        // The bound is inclusive: checkpointNum 3 covers the tags for checkpoints 0 to 3. Only
        // tags not already in the savegame are written.
        for (int i = 0; i <= Manager.sharedManager().controller.checkpointNum; i++)
        {
            string tagName = NSString.stringWithFormat("Checkpoint_%d_Unlocked", new object[]
			{
				i
			});
            if (!Savegame.sharedSavegame().hasTag(tagName))
            {
                NSArray keys = NSArray.arrayWithObjects(new object[]
				{
					"checkpoint",
					"act",
					null
				});
                NSArray values = NSArray.arrayWithObjects(new object[]
				{
					NSNumber.numberWithInt(i).stringValue(),
					NSNumber.numberWithInt(Manager.sharedManager().controller.currentAct).stringValue(),
					null
				});
                NSDictionary parameters = NSDictionary.dictionaryWithObjects(values, keys);
                Savegame.sharedSavegame().markTag(tagName);
            }
        }
    }

    public void triggerCheckpointForPlayer(Player p)
    {
        if (this._isTriggered)
        {
            return;
        }
        CGPoint speed = new CGPoint(this._speed, p.speed.getSpeed().y);
        CheckpointNode checkpointNode = this._nodes.objectAtIndex(0);
        // Places the player half a tile below the first node's y, lifted by the front player's
        // polygon bottom plus 1; the front player's polygon is used even when p is another player.
        CGPoint pos = new CGPoint(checkpointNode.pos.x, checkpointNode.pos.y - Manager.sharedManager().configuration.tileHeight / 2f - Manager.sharedManager().controller.frontPlayer.polygon.bottom + 1f);
        p.setStartingPosition(pos, speed, Gravity.kGravityDown);
        bool isPursuitGuy = ObjectRTTID.isMemberOfClass(p, typeof(PursuitGuy));
        foreach (CheckpointNode node in this._nodes)
        {
            node.trigger();
        }
        // The id is recorded before the lookup, so the player's progress updates even on the last
        // checkpoint.
        p.checkPointId = this._id;
        // No checkpoint with id + 1 means this is the last one; game modes other than practice and
        // normal get no ending setup here.
        Checkpoint nextCheckpoint = Manager.sharedManager().controller.collider.getCheckpointByNumber(this._id + 1);
        if (nextCheckpoint == null)
        {
            if (Manager.sharedManager().controller.gameMode == GameMode.kPracticeMode)
            {
                Manager.sharedManager().controller.setupPracticeGameEndLastCheckpoint();
            }
            else if (Manager.sharedManager().controller.gameMode == GameMode.kNormalMode)
            {
                Manager.sharedManager().controller.setupLevelEnding();
            }
        }
        // The ending setup above runs for every trigger; the steps below are skipped for a
        // PursuitGuy and once the animation flag is cleared.
        if (!this._canTriggerAnimation || isPursuitGuy)
        {
            return;
        }
        Manager.sharedManager().controller.storeCheckpointData(this);
        string gameMode = Utils.gameModeToString(Manager.sharedManager().controller.gameMode);
        NSArray keys = NSArray.arrayWithObjects(new object[]
		{
			"gameMode",
			"act",
			null
		});
        NSArray values = NSArray.arrayWithObjects(new object[]
		{
			gameMode,
			NSNumber.numberWithInt(Manager.sharedManager().controller.currentAct).stringValue(),
			null
		});
        NSDictionary parameters = NSDictionary.dictionaryWithObjects(values, keys);
        this.markCheckpointUnlocked();
        NSNotificationCenter.defaultCenter().postNotificationName("checkpointReached", this);
        // Without a beam the flag stays set, so later triggers repeat the storing, notification
        // and sound.
        if (this._beamBlock != null)
        {
            this._beamBlock.visible = false;
            this._canTriggerAnimation = false;
            Manager.sharedManager().controller.addCheckpointFx(this, p, 0.05f);
        }
        SoundManager.sharedManager().playSound("gs_checkpoint.mp3");
    }

    public float getXValue()
    {
		float x;
        // With no nodes the x value is 0.
        if (this._nodes.count() != 0)
        {
            CheckpointNode checkpointNode = this._nodes.objectAtIndex(0);
            x = checkpointNode.pos.x;
        }
		else
        	x = 0f;
		return x;
    }

    public float getYValueForFactor(float factor)
    {
        // Sentinels for the min/max search; with no nodes they stay in place and feed the result.
        float minY = 1E+09f;
        float maxY = -minY;
        float range = 0f;
        foreach (CheckpointNode node in this._nodes)
        {
            if (minY > node.pos.y)
            {
                minY = node.pos.y;
            }
            if (maxY < node.pos.y)
            {
                maxY = node.pos.y;
            }
        }
        // Widens the range by half a tile on each side, less the player's half size. Example:
        // nodes at y 100 and 200, tileHeight 32 and half size 8 give minY 92 and maxY 208, so
        // factor 0.5 gives 150.
        maxY -= -Manager.sharedManager().configuration.tileHeight / 2f + Player.halfPolySize();
        minY += -Manager.sharedManager().configuration.tileHeight / 2f + Player.halfPolySize();
        range = maxY - minY;
        return minY + range * factor;
    }

    /// <summary>
    /// Clears the animation flag without running the effects, so a later trigger skips them.
    /// </summary>
    public void forceAnimationComplete()
    {
        this._canTriggerAnimation = false;
        if (this._beamBlock != null)
        {
            this._beamBlock.visible = false;
        }
    }

    /// <summary>
    /// Returns the checkpoint to its untriggered state with the beam shown and the animation flag
    /// set.
    /// </summary>
    public void restart()
    {
        this._canTriggerAnimation = true;
        if (this._beamBlock != null)
        {
            this._beamBlock.visible = true;
        }
        this._isTriggered = false;
    }
}
