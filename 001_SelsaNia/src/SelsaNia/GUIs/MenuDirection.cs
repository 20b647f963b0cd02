/*
 * Names the two menu orientations, horizontal and vertical, as enum values.
 */
namespace SelsaNia.GUIs
{
    public enum MenuDirection
    {
        Horizontal,
        Vertical,
    }
}
