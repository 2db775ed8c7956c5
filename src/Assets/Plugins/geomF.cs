/// <summary>
/// Float rectangle with origin x,y and size w,h; SetRight and SetBottom clamp the size to zero,
/// and, unlike the integer rectangle, Intersest counts points on the right and bottom edges.
/// </summary>
public class GeomF {
  float x, y, w, h;

  internal GeomF(float _x, float _y, float _w, float _h) { x = _x; y = _y; w = _w; h = _h; }
  internal GeomF() {} 

  float GetCenterHorizonal() { return x + w/2; }
  float GetCenterVertical() { return y + h/2; }
  float GetLeft() { return x; }
  float GetRight() { return x + w; }
  float GetTop() { return y; }
  float GetBottom() { return y + h; }

  void SetRight(float r) { w = r > x ? (r-x) : 0; }
  void SetBottom(float b) { h = b > y ? (b-y) : 0; }

  GeomF Expand(float val) { return new GeomF( x - val, y - val, w + val*2, h + val*2  ); }  
  bool Intersest(float mx, float my) { return x <= mx && y <= my && mx <= x + w && my <= y + h; }
}
