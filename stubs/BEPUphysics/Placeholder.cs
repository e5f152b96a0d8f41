// Stand-in for BEPUphysics v1, written from the game's callers (see README). Engine parts still empty.
namespace BEPUphysics
{
    using System.Collections.Generic;
    using BEPUphysics.Collidables.MobileCollidables;
    using BEPUphysics.Constraints;
    using BEPUphysics.Entities;
    using BEPUphysics.NarrowPhaseSystems.Pairs;
    using Microsoft.Xna.Framework;

    internal class Solver
    {
        internal void Solve(IEnumerable<CollidablePairHandler> pairs, List<SolverUpdateable> constraints, Space space, float dt) { }
        internal void Integrate(List<Entity> entities, List<SolverUpdateable> constraints, float dt) { }
    }
    internal static class RayTester
    {
        internal static bool Test(Ray ray, float max, Entity e, out float t) { t = 0; return false; }
    }
    internal static class ContactGenerator
    {
        internal static bool Test(EntityCollidable a, EntityCollidable b, out Vector3 n, out float d, out Vector3 p) { n = p = Vector3.Zero; d = 0; return false; }
    }
}
