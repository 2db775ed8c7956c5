// Stand-in for UnityEngine.Assertions (the project imports the namespace but calls nothing in it).
namespace UnityEngine.Assertions
{
	public static class Assert { }
}
