// Stand-in for BEPUphysics v1, written from the game's callers (see README).
using System;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;

namespace BEPUphysics
{
    /// <summary>
    /// Ray against one entity's shape; t is in units of the ray direction's length, and a ray
    /// starting inside the shape hits at t = 0.
    /// </summary>
    internal static class RayTester
    {
        public static bool Test(Ray ray, float maximumLength, Entity entity, out float t)
        {
            t = 0;
            float? boxHit = ray.Intersects(entity.CollisionInformation.BoundingBox);
            if (boxHit == null || boxHit.Value > maximumLength)
            {
                return false;
            }
            PosedShape shape = new PosedShape(entity.CollisionInformation);
            Vector3 origin = shape.ToLocal(ray.Position);
            Vector3 direction = shape.ToLocal(shape.Center + ray.Direction);
            float enter = float.MinValue;
            float exit = float.MaxValue;
            BoxShape box = shape.Shape as BoxShape;
            CylinderShape cylinder = shape.Shape as CylinderShape;
            SphereShape sphere = shape.Shape as SphereShape;
            if (box != null)
            {
                Vector3 h = box.HalfExtents;
                bool hit = Slab(origin.X, direction.X, h.X, ref enter, ref exit)
                    && Slab(origin.Y, direction.Y, h.Y, ref enter, ref exit)
                    && Slab(origin.Z, direction.Z, h.Z, ref enter, ref exit);
                if (!hit)
                {
                    return false;
                }
            }
            else if (sphere != null)
            {
                if (!Quadratic(direction.LengthSquared(), 2 * Vector3.Dot(origin, direction), origin.LengthSquared() - sphere.Radius * sphere.Radius, ref enter, ref exit))
                {
                    return false;
                }
            }
            else
            {
                float a = direction.X * direction.X + direction.Z * direction.Z;
                float b = 2 * (origin.X * direction.X + origin.Z * direction.Z);
                float c = origin.X * origin.X + origin.Z * origin.Z - cylinder.Radius * cylinder.Radius;
                if (!Quadratic(a, b, c, ref enter, ref exit) || !Slab(origin.Y, direction.Y, cylinder.Height * 0.5f, ref enter, ref exit))
                {
                    return false;
                }
            }
            if (exit < 0 || enter > exit)
            {
                return false;
            }
            t = Math.Max(enter, 0);
            return t <= maximumLength;
        }

        /// <summary>
        /// Narrows [enter, exit] to where origin + t * direction lies within [-half, half].
        /// </summary>
        private static bool Slab(float origin, float direction, float half, ref float enter, ref float exit)
        {
            if (Math.Abs(direction) < 1e-9f)
            {
                return Math.Abs(origin) <= half;
            }
            float t1 = (-half - origin) / direction;
            float t2 = (half - origin) / direction;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return enter <= exit;
        }

        /// <summary>
        /// Narrows [enter, exit] to where a t^2 + b t + c &lt;= 0.
        /// </summary>
        private static bool Quadratic(float a, float b, float c, ref float enter, ref float exit)
        {
            if (a < 1e-12f)
            {
                return c <= 0;
            }
            float discriminant = b * b - 4 * a * c;
            if (discriminant < 0)
            {
                return false;
            }
            float root = (float)Math.Sqrt(discriminant);
            enter = Math.Max(enter, (-b - root) / (2 * a));
            exit = Math.Min(exit, (-b + root) / (2 * a));
            return enter <= exit;
        }
    }
}
