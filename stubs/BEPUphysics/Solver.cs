// Stand-in for BEPUphysics v1, written from the game's callers (see README).
using System;
using System.Collections.Generic;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionTests;
using BEPUphysics.Constraints;
using BEPUphysics.Entities;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.PositionUpdating;
using Microsoft.Xna.Framework;

namespace BEPUphysics
{
    /// <summary>
    /// Sequential impulses on contact normals (no bounce) with friction, and a separate
    /// position pass that pushes penetrating bodies apart without adding speed.
    /// Bodies do not rotate.
    /// </summary>
    internal class Solver
    {
        private const int VelocityIterations = 8;
        private const int PositionIterations = 4;
        private const float AllowedPenetration = 0.01f;
        private const float CorrectionFactor = 0.8f;
        private const float MaximumCorrectionSpeed = 200f;

        private readonly List<Row> _rows = new List<Row>();
        private readonly Dictionary<Entity, Vector3> _pushVelocities = new Dictionary<Entity, Vector3>();

        private class Row
        {
            public Entity A;
            public Entity B;
            public Contact Contact;
            public float Friction;
            public float NormalImpulse;
            public Vector3 FrictionImpulse;
            public float PushImpulse;
        }

        public void Solve(IEnumerable<CollidablePairHandler> pairs, List<SolverUpdateable> constraints, Space space, float dt)
        {
            _rows.Clear();
            _pushVelocities.Clear();
            foreach (CollidablePairHandler pair in pairs)
            {
                Entity a = pair.EntityA;
                Entity b = pair.EntityB;
                if (pair.CollisionRule >= CollisionRule.NoSolver || !(a.IsDynamic || b.IsDynamic) || a.Space != space || b.Space != space)
                {
                    continue;
                }
                foreach (Contact contact in pair.Contacts.List)
                {
                    _rows.Add(new Row { A = a, B = b, Contact = contact, Friction = pair.Friction });
                }
            }
            for (int i = 0; i < VelocityIterations; i++)
            {
                foreach (Row row in _rows)
                {
                    SolveVelocity(row, dt);
                }
            }
            foreach (SolverUpdateable constraint in constraints.ToArray())
            {
                constraint.SolveVelocity();
            }
            for (int i = 0; i < PositionIterations; i++)
            {
                foreach (Row row in _rows)
                {
                    SolvePosition(row, dt);
                }
            }
        }

        /// <summary>
        /// Moves every body by its velocity (plus the push of the position pass), stops fast
        /// continuous bodies at what they would pass through, then applies plane joints.
        /// </summary>
        public void Integrate(List<Entity> entities, List<SolverUpdateable> constraints, float dt)
        {
            foreach (Entity entity in entities.ToArray())
            {
                Vector3 push;
                _pushVelocities.TryGetValue(entity, out push);
                Vector3 motion = (entity.LinearVelocity + push) * dt;
                if (entity.IsDynamic && entity.PositionUpdateMode == PositionUpdateMode.Continuous)
                {
                    motion = Sweep(entity, motion, dt);
                }
                entity.MoveBy(motion);
            }
            foreach (SolverUpdateable constraint in constraints.ToArray())
            {
                constraint.CorrectPosition();
            }
        }

        private static void SolveVelocity(Row row, float dt)
        {
            Contact contact = row.Contact;
            Vector3 n = contact.Normal;
            float inverseMassSum = row.A.InverseMass + row.B.InverseMass;
            Vector3 relative = row.B.LinearVelocity - row.A.LinearVelocity;
            // A contact with a gap lets the bodies close it during this step, no more.
            float target = -contact.Gap / dt;
            // BEPUphysics adds a bounce taken from the pair's material to this target. Here it
            // holds only the gap, so a contact stops the approach with no rebound.
            float impulse = (target - Vector3.Dot(relative, n)) / inverseMassSum;
            float total = Math.Max(row.NormalImpulse + impulse, 0);
            ApplyImpulse(row, n * (total - row.NormalImpulse));
            row.NormalImpulse = total;
            if (row.Friction <= 0)
            {
                return;
            }
            relative = row.B.LinearVelocity - row.A.LinearVelocity;
            Vector3 tangential = relative - n * Vector3.Dot(relative, n);
            Vector3 frictionTotal = row.FrictionImpulse - tangential / inverseMassSum;
            // BEPUphysics takes both static and kinetic friction from the material. Here only the
            // kinetic value passed to UpdateMaterialProperties limits the friction impulse, and
            // friction applies no torque.
            float limit = row.Friction * row.NormalImpulse;
            if (frictionTotal.LengthSquared() > limit * limit)
            {
                frictionTotal = frictionTotal.LengthSquared() > 0 ? Vector3.Normalize(frictionTotal) * limit : Vector3.Zero;
            }
            ApplyImpulse(row, frictionTotal - row.FrictionImpulse);
            row.FrictionImpulse = frictionTotal;
        }

        private static void ApplyImpulse(Row row, Vector3 impulse)
        {
            row.A.LinearVelocity -= impulse * row.A.InverseMass;
            row.B.LinearVelocity += impulse * row.B.InverseMass;
        }

        private void SolvePosition(Row row, float dt)
        {
            Contact contact = row.Contact;
            float error = contact.PenetrationDepth - AllowedPenetration;
            if (error <= 0 && row.PushImpulse <= 0)
            {
                return;
            }
            Vector3 n = contact.Normal;
            Vector3 pushA = PushOf(row.A);
            Vector3 pushB = PushOf(row.B);
            // BEPUphysics removes penetration through a bias in the velocity solve, so the
            // correction becomes real velocity. Here the push is kept in a separate velocity that
            // Integrate adds to this step's motion only. Solve clears it at the start of the next
            // step, and it only ever moves dynamic bodies.
            float target = Math.Min(Math.Max(error, 0) * CorrectionFactor / dt, MaximumCorrectionSpeed);
            float impulse = (target - Vector3.Dot(pushB - pushA, n)) / (row.A.InverseMass + row.B.InverseMass);
            float total = Math.Max(row.PushImpulse + impulse, 0);
            impulse = total - row.PushImpulse;
            row.PushImpulse = total;
            if (row.A.IsDynamic)
            {
                _pushVelocities[row.A] = pushA - n * (impulse * row.A.InverseMass);
            }
            if (row.B.IsDynamic)
            {
                _pushVelocities[row.B] = pushB + n * (impulse * row.B.InverseMass);
            }
        }

        private Vector3 PushOf(Entity entity)
        {
            Vector3 push;
            _pushVelocities.TryGetValue(entity, out push);
            return push;
        }

        /// <summary>
        /// Shortens the motion of a continuous body so that its box stops at the first solid box
        /// it would otherwise enter this step (boxes already overlapping are left to the contacts).
        /// </summary>
        private static Vector3 Sweep(Entity entity, Vector3 motion, float dt)
        {
            // BEPUphysics casts the actual shapes and stops the whole motion at the earliest time
            // of impact. This stub tests bounding boxes, with its own box shrunk by Skin, and
            // clamps only the axis of entry, so motion along the other axes goes on in full.
            const float Skin = 0.05f;
            BoundingBox own = Shrink(new PosedShape(entity.CollisionInformation).Bounds, Skin);
            foreach (CollidablePairHandler pair in entity.CollisionInformation.PairList)
            {
                Entity other = pair.EntityA == entity ? pair.EntityB : pair.EntityA;
                if (pair.CollisionRule >= CollisionRule.NoSolver || other.Space != entity.Space)
                {
                    continue;
                }
                BoundingBox target = new PosedShape(other.CollisionInformation).Bounds;
                if (own.Intersects(target))
                {
                    continue;
                }
                Vector3 otherMotion = other.LinearVelocity * dt;
                Vector3 relative = motion - otherMotion;
                int axis;
                float time = TimeOfImpact(own, target, relative, out axis);
                if (time < 1)
                {
                    float[] clamped = { motion.X, motion.Y, motion.Z };
                    float[] others = { otherMotion.X, otherMotion.Y, otherMotion.Z };
                    float[] moving = { relative.X, relative.Y, relative.Z };
                    clamped[axis] = others[axis] + moving[axis] * time;
                    motion = new Vector3(clamped[0], clamped[1], clamped[2]);
                }
            }
            return motion;
        }

        private static BoundingBox Shrink(BoundingBox box, float amount)
        {
            Vector3 inset = new Vector3(amount);
            return new BoundingBox(box.Min + inset, box.Max - inset);
        }

        /// <summary>
        /// Fraction of the motion after which the moving box first touches the target (1 if never)
        /// and the axis it enters along.
        /// </summary>
        private static float TimeOfImpact(BoundingBox moving, BoundingBox target, Vector3 motion, out int axis)
        {
            float[] minA = { moving.Min.X, moving.Min.Y, moving.Min.Z };
            float[] maxA = { moving.Max.X, moving.Max.Y, moving.Max.Z };
            float[] minB = { target.Min.X, target.Min.Y, target.Min.Z };
            float[] maxB = { target.Max.X, target.Max.Y, target.Max.Z };
            float[] d = { motion.X, motion.Y, motion.Z };
            float enter = 0;
            float exit = 1;
            axis = 0;
            for (int i = 0; i < 3; i++)
            {
                float low;
                float high;
                if (d[i] == 0)
                {
                    if (maxA[i] <= minB[i] || minA[i] >= maxB[i])
                    {
                        return 1;
                    }
                    continue;
                }
                low = (minB[i] - maxA[i]) / d[i];
                high = (maxB[i] - minA[i]) / d[i];
                if (low > high)
                {
                    float swap = low;
                    low = high;
                    high = swap;
                }
                if (low > enter)
                {
                    enter = low;
                    axis = i;
                }
                exit = Math.Min(exit, high);
            }
            return enter < exit && enter < 1 ? enter : 1;
        }
    }
}
