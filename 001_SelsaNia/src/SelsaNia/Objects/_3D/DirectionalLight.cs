/*
 * Plain light settings with these defaults: enabled, pointing up, white diffuse, no specular.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SelsaNia.Objects._3D
{
    public class DirectionalLight
    {
        public bool Enabled = true;
        public Vector3 Direction = Vector3.Up;
        public Vector3 DiffuseColor = Vector3.One;
        public Vector3 SpecularColor = Vector3.Zero;
    }
}
