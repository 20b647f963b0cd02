/*
 * A static registry gives the whole program one shared instance of each engine subsystem, plus a
 * string-keyed table of user-added managers. Initialize must run once with the game before
 * anything else is read: until then every property returns null, and Add and Get throw because the
 * custom table does not exist yet. Initialize builds the subsystems in a fixed order and calls
 * Initialize on the camera, GUI and screen right after constructing each of them. Update only
 * caches the frame's GameTime and does not forward it to any subsystem.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SelsaNia.Managers;

namespace SelsaNia
{
    public static class Manager
    {
        /// <summary>
        /// Stays null until the first Update call, so reading GameTime during setup yields null.
        /// </summary>
        private static GameTime sm_gameTime = null;
        public static GameTime GameTime { get { return sm_gameTime; } }

        //Game
        private static Game sm_game = null;
        public static Game Game { get { return sm_game; } }
      
        //Graphic
        private static Graphic sm_graphic = null;
        public static Graphic Graphic { get { return sm_graphic; } }

        //SelsaNiaContent
        private static Content sm_content = null;
        public static Content Content { get { return sm_content; } }

        //Camera
        private static Camera sm_camera = null;
        public static Camera Camera { get { return sm_camera; } }

        //Sprite
        private static Sprite sm_sprite = null;
        public static Sprite Sprite { get { return sm_sprite; } }

        //Scene
        private static Scene sm_scene = null;
        public static Scene Scene { get { return sm_scene; } }

        //Input
        private static Input sm_input = null;
        public static Input Input { get { return sm_input; } }

        //GUI
        private static GUI sm_gui = null;
        public static GUI GUI { get { return sm_gui; } }

        //Storage
        private static Storage sm_storage = null;
        public static Storage Storage { get { return sm_storage; } }

        //Tile
        private static Tile sm_tile = null;
        public static Tile Tile { get { return sm_tile; } }

        //ParticleSystem
        private static Particle sm_particle = null;
        public static Particle Particle { get { return sm_particle; } }

        // Sound
        private static Sound sm_sound = null;
        public static Sound Sound { get { return sm_sound; } }

        //Session
        private static Session sm_session = null;
        public static Session Session { get { return sm_session; } }

        //Screen
        private static Screen sm_screen = null;
        public static Screen Screen { get { return sm_screen; } }

        //Collision
        private static Collision sm_collision = null;
        public static Collision Collision { get { return sm_collision; } }

        //Your custom managers may be added here
        private static Dictionary<string, Object> sm_customManagers = null;

        

        /// <summary>
        /// Graphic is built from game.GraphicsDevice, so the device must already exist when this
        /// runs. Calling this again replaces every subsystem and discards all registered custom
        /// managers.
        /// </summary>
        public static void Initialize( Game game)
        {           
            sm_game = game;

            sm_content = new Content();
            // Engine assets get their own ContentManager, rooted at "SelsaNiaContent" and sharing
            // the game's services. Game assets still go through game.Content, stored in Game
            // below.
            sm_content.Engine = new ContentManager(game.Services ,"SelsaNiaContent");
            sm_content.Game = game.Content;

            sm_graphic = new Graphic(game.GraphicsDevice);
            sm_camera = new Camera();
            sm_camera.Initialize();

            sm_sprite = new Sprite();
            sm_scene = new Scene();
            sm_input = new Input();
            sm_gui = new GUI();
            sm_gui.Initialize();
            sm_storage = new Storage();
            sm_tile = new Tile();
            sm_particle = new Particle();
            sm_sound = new Sound();
            sm_session = new Session();
      
            sm_screen = new Screen();
            sm_screen.Initialize();

            sm_collision = new Collision();
            
            

            // This table is created last, so calling Add or Get before Initialize throws a
            // NullReferenceException.
            sm_customManagers = new Dictionary<string, object>();
        }       

       

        public static void Add(string name, CustomManager manager)
        {
            // Dictionary.Add throws an ArgumentException if the name is already registered.
            sm_customManagers.Add(name, manager);
        }

        /// <summary>
        /// An unknown name throws KeyNotFoundException, and a stored object that is not a T throws
        /// InvalidCastException.
        /// </summary>
        public static T Get<T>(string name)
        {
            return ( T )sm_customManagers[ name ];
        }

        public static void Update(GameTime gameTime)
        {          
            // Only stores the time; subsystems such as the scene manager are updated separately.
            sm_gameTime = gameTime;
        }
    }
}
