using UnityEngine;

// Touch helpers.
public static class hInput
{
	// The touch of that finger this frame; a canceled touch with fingerId -1 when the finger is up.
	internal static Touch TouchByFingerId(int fingerId)
	{
		for (int i = 0; i < Input.touchCount; i++)
		{
			Touch t = Input.GetTouch(i);
			if (t.fingerId == fingerId)
				return t;
		}
		return new Touch { fingerId = -1, phase = TouchPhase.Canceled };
	}

	static int pinchFrame = -1;
	static int pinchFingerA = -1, pinchFingerB = -1;
	static float pinchDist;
	static float pinchResult;

	// How much two fingers came together since the last frame, in pixels (> 0: pinch in, to zoom out).
	internal static float PinchToZoom()
	{
		int frame = Time.frameCount;
		if (pinchFrame == frame)
			return pinchResult;
		bool isNextFrame = pinchFrame == frame - 1;
		pinchFrame = frame;
		pinchResult = 0;
		if (Input.touchCount != 2)
		{
			pinchFingerA = pinchFingerB = -1;
			return 0;
		}

		Touch a = Input.GetTouch(0);
		Touch b = Input.GetTouch(1);
		float dist = (a.position - b.position).magnitude;
		if (isNextFrame && a.fingerId == pinchFingerA && b.fingerId == pinchFingerB)
			pinchResult = pinchDist - dist;
		pinchFingerA = a.fingerId;
		pinchFingerB = b.fingerId;
		pinchDist = dist;
		return pinchResult;
	}
}
