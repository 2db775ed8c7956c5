// The game's link to Steam. There is no Steam client here to say that the account owns the full game,
// so the game runs as the unpaid demo.
public static class SteamApi
{
	internal static bool isDemo = true;
}
