namespace SelsaNia.States
{
    /// <summary>
    /// a state within the state machine similar to the one detailed in: 'AI Programming' by Buckland
    /// however it is modified to take a generic type and to have multi-levels
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class State<T>
    {
        /// <summary>
        /// whether the state should be removed from the state machine
        /// this should only be used with global states
        /// </summary>
        public bool Remove;
        /// <summary>
        /// whether the state should be copied when making a copy of the state machine
        /// </summary>
        public bool ToCopy;

        /// <summary>
        /// called when the state is entered by the state machine
        /// </summary>
        /// <param name="caller"></param>
        public abstract void Enter(T caller);
        /// <summary>
        /// called every frame by the state machine
        /// </summary>
        /// <param name="caller"></param>
        public abstract void Update(T caller, float deltaTime);
        /// <summary>
        /// called when the state is exited by the state machine
        /// </summary>
        /// <param name="caller"></param>
        public abstract void Exit(T caller);

        /// <summary>
        /// States hold no reference to their caller; the owner is passed into every Enter, Update,
        /// Exit and Draw call instead.
        /// </summary>
        public State() { }

        /// <summary>
        /// copies an instantiation of the current state
        /// </summary>
        /// <returns></returns>
        public virtual State<T> Copy()
        {
            // A state that sets ToCopy must override this. The copying constructor of StateMachine
            // stores whatever is returned here, so this null would go into the global list and
            // fail on the next Update.
            return null;
        }

        /// <summary>
        /// called every frame after the current state is updated
        /// </summary>
        /// <param name="caller"></param>
        public virtual void Draw(T caller)
        { }
    }
}
