namespace DragonPop
{
    /// <summary>
    /// A contact that a component system collects during physics and handles in its next step.
    /// </summary>
    public interface ICollision
    {
    }

    /// <summary>
    /// A component system that its level sets up by hand, since no context starts it.
    /// </summary>
    public interface IManuallyInitialized
    {
        void Setup();
    }
}
