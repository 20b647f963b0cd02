using SelsaNia.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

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
