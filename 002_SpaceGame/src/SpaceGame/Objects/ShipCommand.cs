/*
 * Names the ship commands; Count, valued 7, equals the number of commands before it.
 */
namespace SpaceGame.Objects
{
    public enum ShipCommand
    {
        Forward,
        TurnLeft,
        TurnRight,
        Fire,
        TractorBeam,
        ShowNear,
        Boost,
        Count,
    }
}
