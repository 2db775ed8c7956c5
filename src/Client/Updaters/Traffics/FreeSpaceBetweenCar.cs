// Where a police road barricade leaves a gap between its cars.
public enum FreeSpaceBetweenCar
{
	before,
	between,
	/// <summary>
	/// No gap is left between the cars.
	/// </summary>
	none,
}
