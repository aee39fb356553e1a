// Stages of Act2Rescue.

public enum RescueState
{
	/// <summary>
	/// Zero, so an unassigned RescueState field starts in this stage; each later member counts up
	/// by one, so inserting one renumbers those after.
	/// </summary>
	kRunningToControls = 0,
	kBrakingToControls,
	kReachingControls,
	kReachedControls,
	kUsingControls,
	kDoorOpened,
	kWaitingForRelease,
	kWaitingForCatchup,
	kBothRunning,
	kEscapingPGs,
	kStoppingEscape,
	kStoppedInBridge,
	kTurningAround,
	kAiming,
	kKillingPGs,
	kPGsDying,
	kRunningToShip,
	kPrepareAbduction,
	kAbduction,
	kBeam,
	kSuck,
	kDisplayEndScreen,
	kEndRescue
}
