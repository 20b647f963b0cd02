using System.Collections.Generic;

namespace SelsaNia.States
{
    /// <summary>
    /// A state machine - very similar to the one detailed in 'AI Programming' by Buckland
    /// modified to have multi-level states and global states
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class StateMachine<T>
    {
        /// <summary>
        /// the current state of the state machine
        /// </summary>
        private State<T> m_currentState;
        /// <summary>
        /// the owner of the state machine
        /// </summary>
        private T m_owner;
        /// <summary>
        /// Whether the state machine is enabled
        /// </summary>
        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        /// <summary>
        /// a list of the global states in the state machine
        /// </summary>
        private List<State<T>> m_globalStates = new List<State<T>>();
        /// <summary>
        /// whether the state machine is enabled
        /// </summary>
        private bool m_enabled = true;

        public StateMachine(T owner)
        {
            m_owner = owner;
        }

        /// <summary>
        /// the owner of the state machine
        /// </summary>
        public T Owner
        {
            get { return m_owner; }
            set { m_owner = value; }
        }
        
        /// <summary>
        /// the current state of the state machine
        /// </summary>
        public State<T> CurrentState
        {
            get { return m_currentState; }
            set { m_currentState = value; }
        }

        /// <summary>
        /// Copies the state machine from one instation to a new instation
        /// </summary>
        /// <param name="toCopy"></param>
        /// <param name="owner"></param>
        public StateMachine(StateMachine<T> toCopy, T owner)
        {
            // Only global states carry over. The new machine starts enabled with no current state,
            // and no Enter is called. States with ToCopy false stay one shared instance, so their
            // data and Remove flag affect both machines.
            m_owner = owner;
            foreach (State<T> state in toCopy.m_globalStates)
            {
                if (state.ToCopy)
                    m_globalStates.Add(state.Copy());
                else
                    m_globalStates.Add(state);
            }
        }

        /// <summary>
        /// Adds a state to the global list in the state machine
        /// </summary>
        /// <param name="globalState"></param>
        public void AddGlobalState(State<T> globalState)
        {
            m_globalStates.Add(globalState);
            // Enter runs after the add. Adding the same instance twice lists it twice, so it is
            // updated twice per frame.
            globalState.Enter(m_owner);
        }

        /// <summary>
        /// Removes all global states in the state machine
        /// </summary>
        public void RemoveAllGlobalStates()
        {
            foreach (State<T> state in m_globalStates)
                state.Exit(m_owner);

            m_globalStates.Clear();
        }

        /// <summary>
        /// Removes a global state in the state machine
        /// </summary>
        /// <param name="globalState"></param>
        public void RemoveGlobalState(State<T> globalState)
        {
            // Exit runs even if the state was not listed, and only the first occurrence is
            // removed.
            m_globalStates.Remove(globalState);
            globalState.Exit(m_owner);
        }

        /// <summary>
        /// Changes the current state:
        /// Exits the current state
        /// And Enter the new state
        /// </summary>
        /// <param name="newState"></param>
        public void ChangeState(State<T> newState)
        {
            // Passing null exits the old state and leaves no current state. Passing the current
            // state exits it and then enters it again.
            if (m_currentState != null) 
                m_currentState.Exit(m_owner);

            m_currentState = newState;

            if (m_currentState != null) 
                m_currentState.Enter(m_owner);
        }

        /// <summary>
        /// called every frame to update the states in the state machine
        /// </summary>
        public void Update(float deltaTime)
        {
            // Disabling stops updates only; Draw still runs.
            if (!m_enabled)
                return;

            if (m_currentState != null)
                m_currentState.Update(m_owner,deltaTime);

            // Removal waits until after the loop because changing m_globalStates inside the
            // foreach throws InvalidOperationException. A global state should set Remove rather
            // than call RemoveGlobalState from its own Update.
            List<State<T>> globalToRemove = new List<State<T>>();

            foreach (State<T> state in m_globalStates)
            {
                state.Update(m_owner, deltaTime);

                if (state.Remove)
                {
                    globalToRemove.Add(state);
                    // The flag is reset so the same instance can be added again without being
                    // dropped on its first update.
                    state.Remove = false;
                }
            }

            foreach (State<T> state in globalToRemove)
                RemoveGlobalState(state);

            globalToRemove.Clear();
        }

        /// <summary>
        /// Draw the state machines current state and globals states
        /// if the states have anything to draw
        /// </summary>
        public void Draw()
        {
            if (m_currentState != null)
                m_currentState.Draw(m_owner);

            foreach (State<T> state in m_globalStates)
                state.Draw(m_owner);
        }
    }
}
