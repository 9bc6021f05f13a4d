/*
 * Lists three reference spaces, self, world and external, for animation forces.
 */
namespace Golem
{
    public enum GolemAnimationForceSpace
    {
        Self,
        World,
        External
    }
}
