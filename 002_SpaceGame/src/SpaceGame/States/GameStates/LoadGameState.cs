/*
 * Shows a "Loading..." text, then in a single Update loads all sprites, particle systems, sounds
 * and asteroid templates and switches to CreditsSplash. The load waits for m_drawed, which Draw
 * sets only after drawing, so the text reaches the screen at least once before the blocking work.
 * Order matters inside the load. Sprite sheets come before the animations and asteroid templates
 * that use them, and the "Asteroid" manager is registered before its templates are added.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SelsaNia;
using SelsaNia.Graphics;
using SelsaNia.Objects;
using SelsaNia.Objects.Particles;
using SelsaNia.Objects.Sound;
using SelsaNia.Scenes;
using SelsaNia.States;
using SelsaNia.GUIs;

namespace SpaceGame.States.GameStates
{
    public class LoadGameState : State<SpaceGame>
    {
        private static LoadGameState sm_instance = null;       // Instance of the class
        /// <summary>
        /// Set by Draw and read by Update; it stays false until the loading screen has been drawn
        /// once.
        /// </summary>
        private bool m_drawed;

        public static LoadGameState Instance()
        {
            if (sm_instance == null)
            {
                sm_instance = new LoadGameState();
            }
            return sm_instance;
        }

        public override void Enter(SpaceGame caller)
        {
            // Cleared on entry, so a later visit also draws its text before loading.
            m_drawed = false;

            UIElement root = new UIElement();
            Manager.GUI.Elements.Add("Root", root);

            // Uses whatever font is current; the Terminal font is loaded only later, in Update.
            TextUIElement loadingText = new TextUIElement(Manager.Graphic.Font, "Loading...");
            loadingText.OriginType = SpriteOriginType.Middle;
            loadingText.Position = new Vector2(0.5f);
            loadingText.Size = new Vector2(2.0f);
            root.Childs.Add("LoadingText", loadingText);
        }

        public override void Exit(SpaceGame caller)
        {
            Manager.GUI.Elements.Remove("Root");
        }


        public override void Update(SpaceGame caller, float deltaTime)
        {
            if (m_drawed)
            {
                // Replaces the shared font for all later states.
                Manager.Graphic.Font = Manager.Content.Game.Load<SpriteFont>("Terminal");
                Manager.Sprite.LoadSpriteSheet("Ship", "Graphics/SpaceShip1", 100, 100, true);
                // FramesPerSecond 0 keeps these rotation animations from advancing over time. The
                // asteroid manager sets ConnectFrameNumberWithRotation, so an asteroid's frame
                // follows its rotation instead.
                SpriteAnimation animation = new SpriteAnimation(Manager.Sprite.Sprites["Ship"], "Rotation");
                animation.FramesPerSecond = 0.0f;
                animation.NumberOfFrames = 360;
                animation.Sheet = "Ship";

                Manager.Sprite.LoadSpriteSheet("Base", "Graphics/Base", 200, 200, true);
                animation = new SpriteAnimation(Manager.Sprite.Sprites["Base"], "Rotation");
                animation.FramesPerSecond = 0.0f;
                animation.NumberOfFrames = 90;
                animation.Sheet = "Base";

                // Each asteroid sprite gets two animations: Rotation1 from its _1 sheet and
                // Rotation2 from its _2 sheet. These names match the ones the asteroid manager
                // adds to each template.
                Manager.Sprite.LoadSpriteSheet("Asteroid1", "Graphics/Asteroid1_1", 200, 200, true);
                Manager.Sprite.LoadSpriteSheet("Asteroid1_2", "Graphics/Asteroid1_2", 200, 200, false);
                animation = new SpriteAnimation(Manager.Sprite.Sprites["Asteroid1"], "Rotation1");
                animation.FramesPerSecond = 0.0f;
                animation.NumberOfFrames = 90;
                animation.Sheet = "Asteroid1";
                animation = new SpriteAnimation(Manager.Sprite.Sprites["Asteroid1"], "Rotation2");
                animation.FramesPerSecond = 0.0f;
                animation.NumberOfFrames = 90;
                animation.Sheet = "Asteroid1_2";

                Manager.Sprite.LoadSpriteSheet("Asteroid2", "Graphics/Asteroid2_1", 200, 200, true);
                Manager.Sprite.LoadSpriteSheet("Asteroid2_2", "Graphics/Asteroid2_2", 200, 200, false);
                animation = new SpriteAnimation(Manager.Sprite.Sprites["Asteroid2"], "Rotation1");
                animation.FramesPerSecond = 0.0f;
                animation.NumberOfFrames = 90;
                animation.Sheet = "Asteroid2";
                animation = new SpriteAnimation(Manager.Sprite.Sprites["Asteroid2"], "Rotation2");
                animation.FramesPerSecond = 0.0f;
                animation.NumberOfFrames = 90;
                animation.Sheet = "Asteroid2_2";

                Manager.Sprite.LoadSpriteSheet("Asteroid3", "Graphics/Asteroid3_1", 200, 200, true);
                Manager.Sprite.LoadSpriteSheet("Asteroid3_2", "Graphics/Asteroid3_2", 200, 200, false);
                animation = new SpriteAnimation(Manager.Sprite.Sprites["Asteroid3"], "Rotation1");
                animation.FramesPerSecond = 0.0f;
                animation.NumberOfFrames = 90;
                animation.Sheet = "Asteroid3";
                animation = new SpriteAnimation(Manager.Sprite.Sprites["Asteroid3"], "Rotation2");
                animation.FramesPerSecond = 0.0f;
                animation.NumberOfFrames = 90;
                animation.Sheet = "Asteroid3_2";

                Manager.Sprite.LoadSpriteSheet("Shield", "Graphics/Shield_White", 128, 128, true);
                Manager.Sprite.LoadSpriteSheet("Moon", "Graphics/Moon", 256, 256, true);
                Manager.Sprite.LoadSpriteSheet("Space", "Graphics/Space", 1024, 1024, true);
                Manager.Sprite.LoadSpriteSheet("Projectile", "Graphics/Projectile", 64, 64, true);
                Manager.Sprite.LoadSpriteSheet("Locator", "Graphics/Locator", 256, 256, true);
                Manager.Sprite.LoadSpriteSheet("ShipColor", "Graphics/ShipColor", 100, 100, true);
                Manager.Sprite.LoadSpriteSheet("PlanetTexture", "Graphics/PlanetTexture", 512, 512, true);
                Manager.Sprite.LoadSpriteSheet("PlanetShading", "Graphics/PlanetShading", 512, 512, true);
                Manager.Sprite.LoadSpriteSheet("Galaxy", "Graphics/Galaxy", 512, 512, true);
                Manager.Sprite.LoadSpriteSheet("Buoy", "Graphics/SpaceBuoy", 256, 256, true);
                Manager.Sprite.LoadSpriteSheet("PlayerJoin", "Graphics/PlayerJoin", 504, 567, true);
                // The player-join sheet's BASE animation is limited to 4 frames.
                Manager.Sprite.Sprites["PlayerJoin"].Animations["BASE"].NumberOfFrames = 4;

                // Particle systems are registered by name: Projectile copies "Explosion" and
                // Asteroid copies "AsteroidExplosion".
                Manager.Particle.LoadParticleSystem("Exhaust", "Particles/Fire", true);
                Manager.Particle.LoadParticleSystem("Thruster", "Particles/Thruster", true);
                Manager.Particle.LoadParticleSystem("Explosion", "Particles/Explosion", true);
                Manager.Particle.LoadParticleSystem("AsteroidExplosion", "Particles/ExplosionAsteroid", true);
                Manager.Particle.LoadParticleSystem("Wormhole", "Particles/Wormhole_White", true);
                Manager.Particle.LoadParticleSystem("CaptureEffect", "Particles/CaptureEffect", true);
                Manager.Particle.LoadParticleSystem("Respawn", "Particles/Respawn", true);
                Manager.Particle.LoadParticleSystem("ShipExplosion", "Particles/ExplosionShip", true);
                Manager.Particle.LoadParticleSystem("TractorBeam", "Particles/TractorBeam", true);
                Manager.Particle.LoadParticleSystem("ProjectileTrail", "Particles/ProjectileTrail", true);
                Manager.Particle.LoadParticleSystem("RadarBleep", "Particles/RadarBleep", true);
                Manager.Particle.LoadParticleSystem("Boost", "Particles/FireBoost", true);
                Manager.Particle.LoadParticleSystem("BoostReady", "Particles/BoostReady", true);
                Manager.Particle.LoadParticleSystem("Laser", "Particles/LazerFire", true);
                
                // The XACT engine settings load before the wave and sound banks. "Main" is the
                // sound bank that every SoundEmitter and GetCue call in these files names.
                Manager.Sound.LoadEngine("Content/Sound/SpaceGame.xgs");
                Manager.Sound.LoadWaveBank("Content/Sound/WaveBank1.xwb", false);
                Manager.Sound.LoadWaveBank("Content/Sound/Music.xwb", true);
                Manager.Sound.LoadSoundBank("Main", "Content/Sound/SoundBank1.xsb");
                Manager.Sound.Update();

                // Registered under "Asteroid", the key Asteroid.TakeDamage uses to fetch split
                // pieces.
                Manager.Add("Asteroid", new Managers.Asteroid());

                // Four size ids, each with one template per asteroid sprite. From id 0 to id 3 the
                // scale is 1, 1/1.5, 1/2 and 1/2.5, the mass is 200, 100, 50 and 25, and the hit
                // points are 1000, 500, 250 and 125. The ids must run from 0 to 3 without gaps,
                // because destroying an id from 0 to 2 requests the next one.
                Manager.Get<Managers.Asteroid>("Asteroid").Add(0, Manager.Sprite.Sprites["Asteroid1"], Vector2.One, 200.0f, 1000.0f);
                Manager.Get<Managers.Asteroid>("Asteroid").Add(0, Manager.Sprite.Sprites["Asteroid2"], Vector2.One, 200.0f, 1000.0f);
                Manager.Get<Managers.Asteroid>("Asteroid").Add(0, Manager.Sprite.Sprites["Asteroid3"], Vector2.One, 200.0f, 1000.0f);

                Manager.Get<Managers.Asteroid>("Asteroid").Add(1, Manager.Sprite.Sprites["Asteroid1"], Vector2.One/1.5f, 100.0f, 500.0f);
                Manager.Get<Managers.Asteroid>("Asteroid").Add(1, Manager.Sprite.Sprites["Asteroid2"], Vector2.One / 1.5f, 100.0f, 500.0f);
                Manager.Get<Managers.Asteroid>("Asteroid").Add(1, Manager.Sprite.Sprites["Asteroid3"], Vector2.One / 1.5f, 100.0f, 500.0f);

                Manager.Get<Managers.Asteroid>("Asteroid").Add(2, Manager.Sprite.Sprites["Asteroid1"], Vector2.One / 2.0f, 50.0f, 250.0f);
                Manager.Get<Managers.Asteroid>("Asteroid").Add(2, Manager.Sprite.Sprites["Asteroid2"], Vector2.One / 2.0f, 50.0f, 250.0f);
                Manager.Get<Managers.Asteroid>("Asteroid").Add(2, Manager.Sprite.Sprites["Asteroid3"], Vector2.One / 2.0f, 50.0f, 250.0f);

                Manager.Get<Managers.Asteroid>("Asteroid").Add(3, Manager.Sprite.Sprites["Asteroid1"], Vector2.One / 2.5f, 25.0f, 125.0f);
                Manager.Get<Managers.Asteroid>("Asteroid").Add(3, Manager.Sprite.Sprites["Asteroid2"], Vector2.One / 2.5f, 25.0f, 125.0f);
                Manager.Get<Managers.Asteroid>("Asteroid").Add(3, Manager.Sprite.Sprites["Asteroid3"], Vector2.One / 2.5f, 25.0f, 125.0f);

                caller.StateMachine.ChangeState(CreditsSplash.Instance());
            }

            // Runs every frame, including the frame that waits for the first draw.
            Manager.GUI.Update(deltaTime);
        }

        public override void Draw(SpaceGame caller)
        {
            caller.GraphicsDevice.Clear(Color.Black);

            Manager.Graphic.Draw();
            Manager.GUI.Draw();

            // Set after drawing, so the next Update knows the loading text is on screen.
            m_drawed = true;
        }
    }
}
