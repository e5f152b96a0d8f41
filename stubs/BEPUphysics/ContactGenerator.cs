// Stand-in for BEPUphysics v1, written from the game's callers (see README).
using System;
using System.Collections.Generic;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using Microsoft.Xna.Framework;

namespace BEPUphysics
{
    /// <summary>
    /// One convex shape at a pose in the world.
    /// </summary>
    internal struct PosedShape
    {
        public ConvexShape Shape;
        public Vector3 Center;
        public Matrix Rotation;
        public bool IsAxisAligned;

        public PosedShape(EntityCollidable collidable)
        {
            Shape = collidable.ConvexShapeBase;
            Center = collidable.Entity.Position;
            Quaternion orientation = collidable.Entity.Orientation;
            IsAxisAligned = orientation == Quaternion.Identity;
            Rotation = IsAxisAligned ? Matrix.Identity : Matrix.CreateFromQuaternion(orientation);
        }

        public Vector3 Axis(int index)
        {
            if (IsAxisAligned)
            {
                return index == 0 ? Vector3.UnitX : index == 1 ? Vector3.UnitY : Vector3.UnitZ;
            }
            return index == 0 ? Rotation.Right : index == 1 ? Rotation.Up : Rotation.Backward;
        }

        public Vector3 ToLocal(Vector3 world)
        {
            Vector3 offset = world - Center;
            return IsAxisAligned ? offset : new Vector3(Vector3.Dot(offset, Axis(0)), Vector3.Dot(offset, Axis(1)), Vector3.Dot(offset, Axis(2)));
        }

        public Vector3 ToWorldDirection(Vector3 local)
        {
            return IsAxisAligned ? local : Vector3.TransformNormal(local, Rotation);
        }

        /// <summary>
        /// Extent of the shape along the unit direction n, measured from its centre.
        /// </summary>
        public float Extent(Vector3 n)
        {
            Vector3 localDirection = ToLocal(Center + n);
            return Vector3.Dot(Shape.LocalSupport(localDirection), localDirection);
        }

        public BoundingBox Bounds
        {
            get
            {
                Vector3 half = Shape.HalfExtentsIn(Rotation);
                return new BoundingBox(Center - half, Center + half);
            }
        }
    }

    /// <summary>
    /// Narrow phase: one contact (normal from A to B, depth, position) for a pair of convex shapes.
    /// Spheres use closest points; boxes and cylinders use separating axes. Face contacts of
    /// unrotated boxes have exact axis normals.
    /// </summary>
    internal static class ContactGenerator
    {
        /// <summary>
        /// Shapes closer than this count as touching (with zero depth).
        /// </summary>
        internal const float Margin = 0.02f;

        /// <summary>
        /// A vertical axis wins over a horizontal one whose overlap is smaller by less than this,
        /// so that bodies slide over the seams between adjacent floor blocks.
        /// </summary>
        private const float VerticalPreference = 0.1f;

        /// <summary>
        /// Finds the contact positions (at most two) of a touching pair; returns how many.
        /// A cylinder touching something sideways gets one contact at each end of the vertical
        /// overlap, so that the lower and the upper half of a character both see a tall wall;
        /// everything else gets one contact in the middle of the overlap.
        /// </summary>
        public static int Test(EntityCollidable a, EntityCollidable b, Vector3[] positions, out Vector3 normal, out float depth)
        {
            PosedShape shapeA = new PosedShape(a);
            PosedShape shapeB = new PosedShape(b);
            bool touching;
            if (shapeB.Shape is SphereShape)
            {
                touching = TestSphere(shapeA, shapeB, out normal, out depth);
            }
            else if (shapeA.Shape is SphereShape)
            {
                touching = TestSphere(shapeB, shapeA, out normal, out depth);
                normal = -normal;
            }
            else
            {
                touching = TestAxes(shapeA, shapeB, out normal, out depth);
            }
            if (!touching)
            {
                return 0;
            }
            normal = Snap(normal);
            BoundingBox boundsA = shapeA.Bounds;
            BoundingBox boundsB = shapeB.Bounds;
            Vector3 low = Vector3.Max(boundsA.Min, boundsB.Min);
            Vector3 high = Vector3.Min(boundsA.Max, boundsB.Max);
            positions[0] = (low + high) * 0.5f;
            float height = high.Y - low.Y;
            if ((shapeA.Shape is CylinderShape || shapeB.Shape is CylinderShape) && Math.Abs(normal.Y) < 0.7f && height > 1)
            {
                float inset = Math.Min(height * 0.1f, 0.5f);
                positions[1] = new Vector3(positions[0].X, high.Y - inset, positions[0].Z);
                positions[0].Y = low.Y + inset;
                return 2;
            }
            return 1;
        }

        /// <summary>
        /// Sphere s against any shape o; the normal points from o to s.
        /// </summary>
        private static bool TestSphere(PosedShape o, PosedShape s, out Vector3 normal, out float overlap)
        {
            float radius = ((SphereShape)s.Shape).Radius;
            Vector3 local = o.ToLocal(s.Center);
            Vector3 localNormal;
            float distance = ClosestPointOffset(o.Shape, local, out localNormal);
            normal = o.ToWorldDirection(localNormal);
            overlap = radius - distance;
            return overlap > -Margin;
        }

        /// <summary>
        /// Signed distance from local point p to the shape (negative inside) and the unit
        /// direction from the shape towards p.
        /// </summary>
        private static float ClosestPointOffset(ConvexShape shape, Vector3 p, out Vector3 direction)
        {
            BoxShape box = shape as BoxShape;
            CylinderShape cylinder = shape as CylinderShape;
            if (shape is SphereShape)
            {
                float length = p.Length();
                direction = length > 1e-6f ? p / length : Vector3.Up;
                return length - ((SphereShape)shape).Radius;
            }
            if (box != null)
            {
                Vector3 h = box.HalfExtents;
                Vector3 clamped = Vector3.Clamp(p, -h, h);
                Vector3 outside = p - clamped;
                if (outside != Vector3.Zero)
                {
                    float length = outside.Length();
                    direction = outside / length;
                    return length;
                }
                return -InsideFace(new Vector3(h.X - Math.Abs(p.X), h.Y - Math.Abs(p.Y), h.Z - Math.Abs(p.Z)), p, out direction);
            }
            float half = cylinder.Height * 0.5f;
            float radial = (float)Math.Sqrt(p.X * p.X + p.Z * p.Z);
            Vector3 radialDirection = radial > 1e-6f ? new Vector3(p.X / radial, 0, p.Z / radial) : Vector3.UnitX;
            float outY = Math.Abs(p.Y) - half;
            float outR = radial - cylinder.Radius;
            if (outY > 0 || outR > 0)
            {
                Vector3 offset = new Vector3(0, Math.Max(outY, 0) * Math.Sign(p.Y), 0) + radialDirection * Math.Max(outR, 0);
                float length = offset.Length();
                direction = offset / length;
                return length;
            }
            if (-outY < -outR)
            {
                direction = p.Y < 0 ? Vector3.Down : Vector3.Up;
                return outY;
            }
            direction = radialDirection;
            return outR;
        }

        /// <summary>
        /// For a point inside a box: the smallest of the face distances and its face normal.
        /// </summary>
        private static float InsideFace(Vector3 distances, Vector3 p, out Vector3 direction)
        {
            if (distances.Y <= distances.X + VerticalPreference && distances.Y <= distances.Z + VerticalPreference)
            {
                direction = p.Y < 0 ? Vector3.Down : Vector3.Up;
                return distances.Y;
            }
            if (distances.X <= distances.Z)
            {
                direction = p.X < 0 ? Vector3.Left : Vector3.Right;
                return distances.X;
            }
            direction = p.Z < 0 ? Vector3.Forward : Vector3.Backward;
            return distances.Z;
        }

        /// <summary>
        /// Separating-axis test of two boxes or cylinders over the axes that can separate them.
        /// </summary>
        private static bool TestAxes(PosedShape a, PosedShape b, out Vector3 normal, out float overlap)
        {
            List<Vector3> axes = new List<Vector3>();
            AddShapeAxes(a, b, axes);
            AddShapeAxes(b, a, axes);
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if ((i == 1 || a.Shape is BoxShape) && (j == 1 || b.Shape is BoxShape))
                    {
                        axes.Add(Vector3.Cross(a.Axis(i), b.Axis(j)));
                    }
                }
            }
            normal = Vector3.Up;
            overlap = float.MaxValue;
            float bestKey = float.MaxValue;
            float centerA;
            float centerB;
            foreach (Vector3 candidate in axes)
            {
                float lengthSquared = candidate.LengthSquared();
                if (lengthSquared < 1e-8f)
                {
                    continue;
                }
                Vector3 n = lengthSquared == 1 ? candidate : candidate / (float)Math.Sqrt(lengthSquared);
                centerA = Vector3.Dot(a.Center, n);
                centerB = Vector3.Dot(b.Center, n);
                float extentA = a.Extent(n);
                float extentB = b.Extent(n);
                float forward = centerA + extentA - (centerB - extentB);
                float backward = centerB + extentB - (centerA - extentA);
                float axisOverlap = Math.Min(forward, backward);
                if (axisOverlap <= -Margin)
                {
                    return false;
                }
                float key = axisOverlap - (Math.Abs(n.Y) > 0.99f ? VerticalPreference : 0);
                if (key < bestKey)
                {
                    bestKey = key;
                    overlap = axisOverlap;
                    normal = forward <= backward ? n : -n;
                }
            }
            return true;
        }

        /// <summary>
        /// The face axes of a box, or the axis and the radial direction towards the other shape of a cylinder.
        /// </summary>
        private static void AddShapeAxes(PosedShape shape, PosedShape other, List<Vector3> axes)
        {
            if (shape.Shape is BoxShape)
            {
                axes.Add(shape.Axis(0));
                axes.Add(shape.Axis(1));
                axes.Add(shape.Axis(2));
                return;
            }
            Vector3 axis = shape.Axis(1);
            axes.Add(axis);
            Vector3 toward = other.Center;
            if (other.Shape is BoxShape)
            {
                Vector3 h = ((BoxShape)other.Shape).HalfExtents;
                Vector3 local = Vector3.Clamp(other.ToLocal(shape.Center), -h, h);
                toward = other.Center + other.ToWorldDirection(local);
            }
            Vector3 offset = toward - shape.Center;
            axes.Add(offset - axis * Vector3.Dot(offset, axis));
        }

        /// <summary>
        /// Makes a normal within rounding of a coordinate axis exactly that axis.
        /// </summary>
        private static Vector3 Snap(Vector3 n)
        {
            const float Tolerance = 1e-4f;
            if (Math.Abs(n.X) > 1 - Tolerance)
            {
                return new Vector3(Math.Sign(n.X), 0, 0);
            }
            if (Math.Abs(n.Y) > 1 - Tolerance)
            {
                return new Vector3(0, Math.Sign(n.Y), 0);
            }
            if (Math.Abs(n.Z) > 1 - Tolerance)
            {
                return new Vector3(0, 0, Math.Sign(n.Z));
            }
            return n;
        }
    }
}
