/*
 * Prepares particle graphics and hands out particle systems and particles. Construction loads 18
 * engine sprite sheets with 64x64 cells and stores a sprite copy of each under the same name.
 * Particle system definitions are parsed from XML into a cache keyed by a caller-given name, and
 * callers only ever receive new systems built from those cached entries. CreateParticle reuses a
 * matching particle from the pool when one exists, and otherwise constructs a new one. Because
 * this class is itself named Particle, the particle object type is always written with its full
 * namespace.
 */
using System.Collections.Generic;
using System.Xml;

using SelsaNia.Graphics;
using SelsaNia.Managers;
using SelsaNia.Objects.Particles;

namespace SelsaNia.Managers
{
    /// <summary>
    /// Particle Manager
    /// </summary>
    public class Particle
    {
        /// <summary>
        /// Keys are the sheet names loaded in the constructor.
        /// </summary>
        private Dictionary<string, Graphics.Sprite> m_particleSprites = new Dictionary<string, Graphics.Sprite>();
        public Dictionary<string, Graphics.Sprite> ParticleSprites { get { return m_particleSprites; } }
        /// <summary>
        /// Cached entries serve as templates; GetParticleSystemCopy returns new systems built from
        /// them, never the entries themselves.
        /// </summary>
        private Dictionary<string, ParticleSystem> m_loadedParticleSystems = new Dictionary<string, ParticleSystem>(); // Caches particle systems

        /// <summary>
        /// CreateParticle only takes entries out of this list; ParticlePool exposes it so entries
        /// can be added.
        /// </summary>
        private LinkedList<Objects.Particles.Particle> m_particlePool = new LinkedList<Objects.Particles.Particle>();
        public LinkedList<Objects.Particles.Particle> ParticlePool { get { return m_particlePool; } }

        /// <summary>
        /// Create a new Particle Manager
        /// </summary>
        public Particle()
        {
            // The sprite copies below are looked up by these same names, so these loads come
            // first.
            Manager.Sprite.LoadSpriteSheetEngine("Particle_Dot", "Graphic/Particles/Dot", 64, 64);
            Manager.Sprite.LoadSpriteSheetEngine("Particle_FadeDot", "Graphic/Particles/FadeDot", 64, 64);
            Manager.Sprite.LoadSpriteSheetEngine("Particle_Smoke", "Graphic/Particles/Smoke", 64, 64);
            Manager.Sprite.LoadSpriteSheetEngine("Particle_Donut", "Graphic/Particles/Donut", 64, 64);
            Manager.Sprite.LoadSpriteSheetEngine("Particle_Square", "Graphic/Particles/Square", 64, 64);
            Manager.Sprite.LoadSpriteSheetEngine("Particle_Amoeba", "Graphic/Particles/Amoeba", 64, 64);
            Manager.Sprite.LoadSpriteSheetEngine("Particle_Cloud", "Graphic/Particles/Cloud", 64, 64);
            Manager.Sprite.LoadSpriteSheetEngine("Particle_Crescent", "Graphic/Particles/Crescent", 64, 64);
            Manager.Sprite.LoadSpriteSheetEngine("Particle_CrispNSimple", "Graphic/Particles/CrispNSimple", 64, 64);
            Manager.Sprite.LoadSpriteSheetEngine("Particle_DotBright", "Graphic/Particles/DotBright", 64, 64);
            Manager.Sprite.LoadSpriteSheetEngine("Particle_Nebula", "Graphic/Particles/Nebula", 64, 64);
            Manager.Sprite.LoadSpriteSheetEngine("Particle_NebuStar", "Graphic/Particles/NebuStar", 64, 64);
            Manager.Sprite.LoadSpriteSheetEngine("Particle_Nova", "Graphic/Particles/Nova", 64, 64);
            Manager.Sprite.LoadSpriteSheetEngine("Particle_Ring", "Graphic/Particles/Ring", 64, 64);
            Manager.Sprite.LoadSpriteSheetEngine("Particle_Star", "Graphic/Particles/Star", 64, 64);
            Manager.Sprite.LoadSpriteSheetEngine("Particle_Swirly", "Graphic/Particles/Swirly", 64, 64);
            Manager.Sprite.LoadSpriteSheetEngine("Particle_Twinkles", "Graphic/Particles/Twinkles", 64, 64);
            Manager.Sprite.LoadSpriteSheetEngine("Particle_CartoonCloud", "Graphic/Particles/CartoonCloud", 64, 64);
            // Add throws ArgumentException if a key repeats.
            m_particleSprites.Add("Particle_Dot", Manager.Sprite.GetSpriteCopy("Particle_Dot"));
            m_particleSprites.Add("Particle_FadeDot", Manager.Sprite.GetSpriteCopy("Particle_FadeDot"));
            m_particleSprites.Add("Particle_Smoke", Manager.Sprite.GetSpriteCopy("Particle_Smoke"));
            m_particleSprites.Add("Particle_Donut", Manager.Sprite.GetSpriteCopy("Particle_Donut"));
            m_particleSprites.Add("Particle_Square", Manager.Sprite.GetSpriteCopy("Particle_Square"));
            m_particleSprites.Add("Particle_Amoeba", Manager.Sprite.GetSpriteCopy("Particle_Amoeba"));
            m_particleSprites.Add("Particle_Cloud", Manager.Sprite.GetSpriteCopy("Particle_Cloud"));
            m_particleSprites.Add("Particle_Crescent", Manager.Sprite.GetSpriteCopy("Particle_Crescent"));
            m_particleSprites.Add("Particle_CrispNSimple", Manager.Sprite.GetSpriteCopy("Particle_CrispNSimple"));
            m_particleSprites.Add("Particle_DotBright", Manager.Sprite.GetSpriteCopy("Particle_DotBright"));
            m_particleSprites.Add("Particle_Nebula", Manager.Sprite.GetSpriteCopy("Particle_Nebula"));
            m_particleSprites.Add("Particle_NebuStar", Manager.Sprite.GetSpriteCopy("Particle_NebuStar"));
            m_particleSprites.Add("Particle_Nova", Manager.Sprite.GetSpriteCopy("Particle_Nova"));
            m_particleSprites.Add("Particle_Ring", Manager.Sprite.GetSpriteCopy("Particle_Ring"));
            m_particleSprites.Add("Particle_Star", Manager.Sprite.GetSpriteCopy("Particle_Star"));
            m_particleSprites.Add("Particle_Swirly", Manager.Sprite.GetSpriteCopy("Particle_Swirly"));
            m_particleSprites.Add("Particle_Twinkles", Manager.Sprite.GetSpriteCopy("Particle_Twinkles"));
            m_particleSprites.Add("Particle_CartoonCloud", Manager.Sprite.GetSpriteCopy("Particle_CartoonCloud"));
        }

        /// <summary>
        /// Load a particle system
        /// </summary>
        /// <param name="name">The name of the system</param>
        /// <param name="path">The path of the system</param>
        public void LoadParticleSystem(string name, string path, bool fromContent)
        {
            XmlDocument doc = new XmlDocument();
            // When fromContent is true, path names a content asset loaded as a string and parsed.
            // Otherwise path is read from disk.
            if (fromContent)
                doc.LoadXml(Manager.Content.Game.Load<string>(path));
            else
                doc.Load(path);
            // Only a top-level element named ParticleSystem is used; a well-formed document has
            // one root element, so at most one system is added. Loading an already used name
            // throws ArgumentException from Add.
            foreach (XmlNode xmlNode in doc.ChildNodes)
            {
                switch (xmlNode.Name)
                {
                    case "ParticleSystem":
                        m_loadedParticleSystems.Add(name, new ParticleSystem(xmlNode));
                        break;
                }
            }
        }

        public ParticleSystem GetParticleSystemCopy(string name)
        {
            // An unknown name throws KeyNotFoundException.
            return new ParticleSystem(m_loadedParticleSystems[name]);
        }

        public Objects.Particles.Particle CreateParticle(ParticleEmitter emitter, ParticleSystem system, float deltaTime)
        {
            Objects.Particles.Particle result = null;

            // Takes the first pooled particle at the system's depth that is not in the scene tree,
            // and reinitialises it through Recreate.
            foreach (Objects.Particles.Particle p in m_particlePool)
            {
                if (p.Depth == system.ParticleDepth && !p.IsInSceneTree)
                {
                    result = p;
                    result.Recreate(emitter, system, deltaTime);
                    // Removing during the foreach is only safe because the break right after stops
                    // the enumeration.
                    m_particlePool.Remove(p);
                    break;
                }
            }

            if (result == null)
                result = new Objects.Particles.Particle(emitter, system, deltaTime);

            return result;
        }
    }
}
