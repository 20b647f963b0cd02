/*
 * Names the four sides of a box, top, bottom, left and right.
 */
namespace SelsaNia.Objects.Collision
{
    public enum HitTestDirection
    {
        Top,
        Bottom,
        Left,
        Right,
    }
}
