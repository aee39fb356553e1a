// States of PlayerShield.

public enum ShieldState
{
	/// <summary>
	/// Only kShieldDisabled has an explicit value; the other states count up from zero.
	/// </summary>
	kShieldDisabled = 0,
	kPoweringShield,
	kShielding,
	kUnpoweringShield
}
