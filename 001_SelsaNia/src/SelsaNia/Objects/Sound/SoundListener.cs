/*
 * Moves an audio listener to follow this object: each update copies the global position's X and Y
 * into the listener's X and Z, with Y set to 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using SelsaNia.Graphics;
using SelsaNia.Managers;
using SelsaNia.Objects.Sound;
using SelsaNia.Objects.Particles;

namespace SelsaNia.Objects.Sound
{
    public class SoundListener : TransformObject
    {
        private AudioListener m_listener = new AudioListener();
        public AudioListener Listener { get { return m_listener; } }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);

            m_listener.Position = new Vector3(GlobalPosition.X, 0.0f, GlobalPosition.Y);
        }
    }
}
