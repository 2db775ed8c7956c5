using System.Collections.Generic;

// One square of the city (SectorsXZ): the road blocks of the car and pedestrian graphs that cross it.
public class Sector
{
	internal List<AI_TrassaBlock> carBlocksSector = new List<AI_TrassaBlock>();
	internal List<AI_TrassaBlock> humanBlocksSector = new List<AI_TrassaBlock>();
}
