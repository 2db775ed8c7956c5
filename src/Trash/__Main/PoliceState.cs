// What a police officer (AI_Police) is doing; Patrol is the unset state of a queued officer.
public enum PoliceState
{
	Patrol,
	Idle,
	MoveToTarget,
	CalculateAttackPoint,
	InCar,
	GoToCar,
	GoToAttackPoint,
	Shoot,
	IamTraffic,
	LeftTargetFromCar,
	GuardBarricade,
}
