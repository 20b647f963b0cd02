// Stand-in for Farseer Physics 2 (not served by any registry): the joints namespace,
// written only from how the SelsaNia engine and SpaceGame call Farseer Physics 2.
namespace FarseerGames.FarseerPhysics.Dynamics.Joints
{
    /// <summary>
    /// Base of joints. SpaceGame imports this namespace and the engine exposes the joint factory,
    /// but no caller creates a joint, so there are none.
    /// </summary>
    public abstract class Joint
    {
    }
}
