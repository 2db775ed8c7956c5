// What a police car's driver (AI_Police_Car_System) is doing.
public enum CarState
{
	Idle,
	DriveToTarget,
	DriveBack,
	GettingOut,
	IamCarTraffic,
	OutOfCar,
}
