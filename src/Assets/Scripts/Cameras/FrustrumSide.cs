// The six planes of a camera frustum, in the order hCamera.FrustumPlanes fills them.
public enum FrustrumSide
{
    Left,
    Right,
    Up,
    Down,
    Near,
    Far
}
