using UnityEngine;
using Xunit;

public class MathTests
{
	// nMat3 carries the rotations of map objects' bounds (AABB.transformAffine): a matrix made from a
	// quaternion must rotate like it and give it back.
	[Fact]
	public void Mat3_FromQuat_RotatesLikeTheQuaternionAndConvertsBack()
	{
		var q = Quaternion.Euler(30, 200, -45);
		var m = nMat3.IDENTITY;
		m.FromQuat(q);
		var v = new Vector3(1, 2, 3);
		Assert.True((m.transform(v) - q * v).magnitude < 1e-4f);
		var back = m.ToQuaternion();
		// A quaternion and its negation are the same rotation, so the test compares the absolute
		// value of their dot product.
		Assert.True(Mathf.Abs(Quaternion.Dot(back, q)) > 0.9999f);
	}
}
