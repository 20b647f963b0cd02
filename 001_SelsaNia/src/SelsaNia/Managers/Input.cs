using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace SelsaNia.Managers
{
    /// <summary>
    /// Keeps this frame's and last frame's device states, so a press or release is seen on exactly
    /// one frame. Call StartUpdate before reading input and EndUpdate after.
    /// </summary>
    public class Input
    {
        KeyboardState m_oldKeyboardState;
        KeyboardState m_newKeyboardState;

        List<GamePadState> m_oldGamePadStates = new List<GamePadState>();
        List<GamePadState> m_newGamePadStates = new List<GamePadState>();

        public Input()
        {
            // Both lists need exactly four entries here, because the updates assign by index 0 to
            // 3 and a List indexer cannot add an element.
            m_newGamePadStates.Add(GamePad.GetState(Microsoft.Xna.Framework.PlayerIndex.One));
            m_newGamePadStates.Add(GamePad.GetState(Microsoft.Xna.Framework.PlayerIndex.Two));
            m_newGamePadStates.Add(GamePad.GetState(Microsoft.Xna.Framework.PlayerIndex.Three));
            m_newGamePadStates.Add(GamePad.GetState(Microsoft.Xna.Framework.PlayerIndex.Four));

            m_oldGamePadStates.Add(GamePad.GetState(Microsoft.Xna.Framework.PlayerIndex.One));
            m_oldGamePadStates.Add(GamePad.GetState(Microsoft.Xna.Framework.PlayerIndex.Two));
            m_oldGamePadStates.Add(GamePad.GetState(Microsoft.Xna.Framework.PlayerIndex.Three));
            m_oldGamePadStates.Add(GamePad.GetState(Microsoft.Xna.Framework.PlayerIndex.Four));
        }

        /// <summary>
        /// Gets the new keyboard state
        /// </summary>
        public KeyboardState NewKeyboardState
        {
            get { return m_newKeyboardState; }
        }

        /// <summary>
        /// Gets the old keyboard state
        /// </summary>
        public KeyboardState OldKeyboardState
        {
            get { return m_oldKeyboardState; }
        }

        /// <summary>
        /// Gets the new game pad state
        /// </summary>
        public List<GamePadState> NewGamePadStates
        {
            get { return m_newGamePadStates; }
        }

        /// <summary>
        /// Gets the old game pad state
        /// </summary>
        public List<GamePadState> OldGamePadStates
        {
            get { return m_oldGamePadStates; }
        }

        /// <summary>
        /// Starts updates all the devices
        /// </summary>
        public void StartUpdate()
        {
            // Ignore input while the guide is visible
            if (Guide.IsVisible)
            {
                // Default states report nothing held, so a key held when the guide opens reads as
                // released on that one frame.
                m_newKeyboardState = new KeyboardState();
                m_newGamePadStates[0] = new GamePadState();
                m_newGamePadStates[1] = new GamePadState();
                m_newGamePadStates[2] = new GamePadState();
                m_newGamePadStates[3] = new GamePadState();
                return;
            }

            // Update the new states for each device
            m_newKeyboardState = Keyboard.GetState();
            m_newGamePadStates[0] = GamePad.GetState(Microsoft.Xna.Framework.PlayerIndex.One);
            m_newGamePadStates[1] = GamePad.GetState(Microsoft.Xna.Framework.PlayerIndex.Two);
            m_newGamePadStates[2] = GamePad.GetState(Microsoft.Xna.Framework.PlayerIndex.Three);
            m_newGamePadStates[3] = GamePad.GetState(Microsoft.Xna.Framework.PlayerIndex.Four);
        }

        /// <summary>
        /// Run this after all input checks for the frame, or a press seen in StartUpdate is lost
        /// before anything can read it.
        /// </summary>
        public void EndUpdate()
        {
            // Update the old states for each device
            m_oldKeyboardState = m_newKeyboardState;
            m_oldGamePadStates[0] = m_newGamePadStates[0];
            m_oldGamePadStates[1] = m_newGamePadStates[1];
            m_oldGamePadStates[2] = m_newGamePadStates[2];
            m_oldGamePadStates[3] = m_newGamePadStates[3];
        }

        /// <summary>
        /// Checks if a keyboard key was pressed
        /// </summary>
        public bool IsKeyboardButtonPressed(Keys key)
        {
            // True only on the frame the key goes from up to down, so holding a key yields one
            // press.
            if (m_newKeyboardState.IsKeyDown(key))
            {
                if (!m_oldKeyboardState.IsKeyDown(key))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if a game pad button was pressed
        /// </summary>
        public bool IsGamePadButtonPressed(int gamePadId, Buttons button)
        {
            // gamePadId must be 0 to 3; any other value makes the List indexer throw.
            GamePadState newState = m_newGamePadStates[gamePadId];
            if (newState.IsButtonDown(button))
            {
                if (!m_oldGamePadStates[gamePadId].IsButtonDown(button))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if a keyboard key was released
        /// </summary>
        public bool IsKeyboardButtonReleased(Keys key)
        {
            if (!m_newKeyboardState.IsKeyDown(key))
            {
                if (m_oldKeyboardState.IsKeyDown(key))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if a game pad button was released
        /// </summary>
        public bool IsGamePadButtonReleased(int gamePadId, Buttons button)
        {
            GamePadState newState = m_newGamePadStates[gamePadId];
            if (!newState.IsButtonDown(button))
            {
                if (m_oldGamePadStates[gamePadId].IsButtonDown(button))
                    return true;
            }

            return false;
        }
    }
}
