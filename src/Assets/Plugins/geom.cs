/*
 * Integer axis-aligned rectangle stored as origin x,y and size w,h, with right = x + w and bottom
 * = y + h. It can be read from a RectTransform's world corners, clipped against another rectangle,
 * tested against a point or overlapped with another; the short private names are aliases used by
 * intersectsX and intersectsY.
 */
using UnityEngine;
using UnityEngine.UI;

class Geom {
  public int x, y, w, h;

  internal Geom(RectTransform setRect) { SetRect( setRect ); }

  void SetRect(RectTransform r) {
    var c = new Vector3[4];
    // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so c[0] and c[2] are
    // opposite corners; the int casts truncate, e.g. 10.7 becomes 10.
    r.GetWorldCorners( c );
    w = (int)( c[2].x - c[0].x );
    h = (int)( c[2].y - c[0].y );
    x = (int)c[0].x;
    y = (int)c[0].y;
  }

  internal Geom() {}
  internal Geom(int _x, int _y, int _w, int _h) { x = _x; y = _y; w = _w; h = _h; }

  internal int GetCenterHorizonal() { return x + w/2; }
  internal int GetCenterVertical() { return y + h/2; }
  internal Vector2 GetCenter() { return new Vector2( GetCenterHorizonal(), GetCenterVertical() ); }
  internal int GetLeft() { return x; }

  int top() { return GetTop(); }
  int right() { return GetRight(); }
  int bottom() { return GetBottom(); }
  int left() { return GetLeft(); }
  int height() { return h; }
  int width() { return w; }

  internal int GetX() { return x; }
  internal int GetY() { return y; }
  internal int GetW() { return w; }
  internal int GetH() { return h; }

  internal int GetRight() { return x + w; }
  internal int GetTop() { return y; }
  internal int GetBottom() { return y + h; }

  void SetRight(int r) { w = r > x ? (r-x) : 0; }
  void SetBottom(int b) { h = b > y ? (b-y) : 0; }

  void translate(int ax, int ay) { x += ax; y += ay; }
  void setHeight(int v) { h = v; }
  void setWidth(int v) { w = v; }

  internal void SetX(int v) { x = v; }
  public void SetY(int v) { y = v; }
  internal void SetH(int v) { h = v; }
  internal void SetW(int v) { w = v; }

  Geom Expand(int val) { return new Geom( x - val, y - val, w + val*2, h + val*2 ); }
  /// <summary>
  /// Left and top edges are inclusive, right and bottom exclusive: with x 0 and w 10, points 0 to 9
  /// hit.
  /// </summary>
  bool Intersest(int mx, int my) { return x <= mx && y <= my && mx < x + w && my < y + h; }
  bool Intersest(Vector2 xy) { return x <= xy.x && y <= xy.y && xy.x < x + w && xy.y < y + h; }

  int nu_max(int a, int b) { return a > b ? a : b; }
  int nu_min(int a, int b) { return a < b ? a : b; }

  /// <summary>
  /// Keeps the larger left and top and the smaller right and bottom; 0,0,10,10 clipped by 5,5,10,10
  /// gives 5,5,5,5, and disjoint rectangles come out with zero size.
  /// </summary>
  Geom ClipRect(Geom by)  {
    var f = new Geom {
      x = nu_max( GetLeft(), by.GetLeft() ),
      y = nu_max( GetTop(), by.GetTop() ) };

    f.SetRight( nu_min( GetRight(), by.GetRight() ) );
    f.SetBottom( nu_min( GetBottom(), by.GetBottom() ) );

    return f;
  }

  /// <summary>
  /// Any width or height below -1 has its edge pair swapped so each axis compares as min to max;
  /// edges are inclusive, so rectangles that only touch count as intersecting.
  /// </summary>
  internal bool intersects(Geom r) {
    var A_left = x;
    var A_up = y;
    var A_right = GetRight();
    var A_bottom = GetBottom();

    int A_xmin = A_left, A_xmax = A_left;

    if (A_right - A_left + 1 < 0)
      A_xmin = A_right; else 	A_xmax = A_right;

    var B_left = r.x;
    var B_right = r.x;

    if (r.GetRight() - r.x + 1 < 0)
      B_left = r.GetRight(); else B_right = r.GetRight();

    if (A_xmin > B_right || B_left > A_xmax)
      return false;

    int A_ymin = A_up, A_ymax = A_up;
    if (A_bottom - A_up + 1 < 0) A_ymin = A_bottom; else  A_ymax = A_bottom;

    var B_up = r.y;
    var B_down = r.y;
    if (r.GetBottom() - r.y + 1 < 0) B_up = r.GetBottom(); else B_down = r.GetBottom();

    if (A_ymin > B_down || B_up > A_ymax)
      return false;

    return true;
  }

  /// <summary>
  /// Flips negative sizes by moving the origin: x 10, w -4 becomes x 6, w 4.
  /// </summary>
  Geom Abs() {
    var r = new Geom();

    if (w < 0) {
      r.x = x + w;
      r.w = -w;
    } else {
      r.x = x;
      r.w = w;
    }

    if (h < 0) {
      r.y = y + h;
      r.h = -h;
    } else {
      r.y = y;
      r.h = h;
    }

    return r;
  }

  public bool intersectsX(Geom with) {
    return right() >= with.left() && left() <= with.right();
  }

  public bool intersectsY(Geom with) {
    return bottom() >= with.top() && top() <= with.bottom();
  }
}
