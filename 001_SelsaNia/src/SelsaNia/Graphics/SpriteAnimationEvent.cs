namespace SelsaNia.Graphics
{
    /// <summary>
    ///     Event for an animation.
    /// </summary>
    public class SpriteAnimationEvent
    {
        /// <summary>
        ///     Name of the event.
        /// </summary>
        public string Name = "";

        /// <summary>
        ///     Frame that the event should be triggered on.
        /// </summary>
        public int Frame = 0;

        /// <summary>
        /// Stores the values as given. The name is not checked, and a frame outside the animation's
        /// range is not rejected.
        /// </summary>
        public SpriteAnimationEvent(string name, int frame)
        {
            Name = name;
            Frame = frame;
        }
    }
}
