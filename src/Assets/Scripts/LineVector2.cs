/*
 * A value-type 2D segment from a to b, with closest-point and segment-crossing tests.
 */
using UnityEngine;

internal struct LineVector2{
	internal Vector2 a;
	internal Vector2 b;
	internal LineVector2(Vector2 _a, Vector2 _b){
		a = _a;
		b = _b;
	}
	internal void Set(Vector2 _a, Vector2 _b){
		a = _a;
		b = _b;
	}
	internal Vector2 ClosesPoint(Vector2 p){
		return nVec2.ClosestPointOnSegment(p, a, b);
	}
	internal bool intersection(LineVector2 ray, ref Vector2 ret){
		Vector2 p0 = a;
		Vector2 p1 = b;
		Vector2 p2 = ray.a;
		Vector2 p3 = ray.b;
	    float A1 =p1.y-p0.y;
	    float B1 = p0.x-p1.x;
	    float C1 = -(A1*p0.x+B1*p0.y);
	    float A2 =p2.y-p3.y;
	    float B2 = p3.x-p2.x;
	    float C2 = -(A2*p2.x+B2*p2.y);
	    float ips1 = A2*p0.x+B2*p0.y+C2;
	    float ips2 = A2*p1.x+B2*p1.y+C2;
	    float ips3 = A1*p2.x+B1*p2.y+C1;
	    float ips4 = A1*p3.x+B1*p3.y+C1;
		// Each ips value is an endpoint's signed side of the other segment's line. Both segments
		// need endpoints of opposite sign, so touching, collinear or parallel segments return
		// false.
		if(ips1 * ips2 >= 0.0f || ips3 * ips4 >= 0.0f) return false;
		// k is the fraction along a to b where the sign changes. For a=(0,0), b=(2,0) against
		// (1,-1) to (1,1): ips1 is 2, ips2 is -2, k is 0.5 and ret is (1,0).
		float k = ips1/(ips1-ips2);
		ret = p0 + k * (p1-p0);
		return true;
	}
	internal bool intersection(LineVector2 ray){
		Vector2 p0 = a;
		Vector2 p1 = b;
		Vector2 p2 = ray.a;
		Vector2 p3 = ray.b;
	    float A1 =p1.y-p0.y;
	    float B1 = p0.x-p1.x;
	    float C1 = -(A1*p0.x+B1*p0.y);
	    float A2 =p2.y-p3.y;
	    float B2 = p3.x-p2.x;
	    float C2 = -(A2*p2.x+B2*p2.y);
	    float ips1 = A2*p0.x+B2*p0.y+C2;
	    float ips2 = A2*p1.x+B2*p1.y+C2;
	    float ips3 = A1*p2.x+B1*p2.y+C1;
	    float ips4 = A1*p3.x+B1*p3.y+C1;
		if(ips1 * ips2 >= 0.0f || ips3 * ips4 >= 0.0f) return false;
		return true;
	}
}
