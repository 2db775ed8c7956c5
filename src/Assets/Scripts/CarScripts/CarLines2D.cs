/*
 * Keeps a car's footprint as a rectangle in the XZ plane, stored as four edges and a Quad, for
 * overlap tests against other cars or against points. Update must run before either Intersection
 * call so that the edges reflect the car's current pose.
 */
using UnityEngine;

public struct CarLines2D
{
	private Vector2 car_up_left;

	private Vector2 car_up_right;

	private Vector2 car_back_left;

	private Vector2 car_back_right;

	internal LineVector2[] lines;

	private Control car;

	internal float mul_linear;

	internal float offset_w;

	internal float offset_h;

	private Quad quad;

	/// <summary>
	/// A default-constructed struct leaves lines null, so only instances built through this
	/// constructor can be used.
	/// </summary>
	internal CarLines2D(Control set_car)
	{
		lines = new LineVector2[4];
		car = set_car;
		car_up_left = default(Vector2);
		car_up_right = default(Vector2);
		car_back_left = default(Vector2);
		car_back_right = default(Vector2);
		mul_linear = 0f;
		offset_w = 0f;
		offset_h = 0f;
		quad = new Quad();
	}

	internal void Update()
	{
		Vector3 vector = car.body_pos;
		Quaternion quaternion = car.body_rot;
		if (mul_linear > 0f)
		{
			// A positive mul_linear shifts the box along the current velocity, which tests where
			// the car will be.
			vector += car.body_linearW * mul_linear;
		}
		// Half-length is 2.4 and half-width is 1.3, each widened by its offset. The corners are
		// then rotated by the body rotation.
		float num = 2.4f + offset_h;
		float num2 = 1.3f + offset_w;
		car_up_left = nHelp.xz(vector + quaternion * new Vector3(0f - num2, 0f, num));
		car_up_right = nHelp.xz(vector + quaternion * new Vector3(num2, 0f, num));
		car_back_left = nHelp.xz(vector + quaternion * new Vector3(0f - num2, 0f, 0f - num));
		car_back_right = nHelp.xz(vector + quaternion * new Vector3(num2, 0f, 0f - num));
		// The edges run front, right, back and left, forming a closed loop.
		lines[0] = new LineVector2(car_up_left, car_up_right);
		lines[1] = new LineVector2(car_up_right, car_back_right);
		lines[2] = new LineVector2(car_back_right, car_back_left);
		lines[3] = new LineVector2(car_back_left, car_up_left);
		quad = new Quad(car_up_left, car_up_right, car_back_right, car_back_left);
	}

	/// <summary>
	/// Tests all 16 edge pairs and returns at the first crossing.
	/// </summary>
	internal bool Intersection(CarLines2D to)
	{
		for (int i = 0; i < 4; i++)
		{
			LineVector2 lineVector = lines[i];
			for (int j = 0; j < 4; j++)
			{
				if (lineVector.intersection(to.lines[j]))
				{
					return true;
				}
			}
		}
		return false;
	}

	internal bool Intersection(Vector3 point)
	{
		return quad.Intersection(nHelp.xz(point));
	}
}
