// Camera modes used by Camera.

public enum CameraMode
{
	/// <summary>
	/// This is 0, so it is the default value of an unset CameraMode field.
	/// </summary>
	kKillPlayerMode = 0,
	kDontKillPlayerMode,
	kWaitForPlayerMode
}
