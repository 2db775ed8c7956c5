// The AI debug overlay (AI_Manager.debugState), cycled by TurnAIDebug: off, the stats box, the box with per-NPC labels and paths.
public enum DebugState
{
	Off,
	MS,
	MSAndLines,
}
