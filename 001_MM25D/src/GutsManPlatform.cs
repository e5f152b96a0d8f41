/*
 * Moves a box platform back and forth between two spawn-given points at a constant speed, using
 * velocity only and no gravity. When it reaches either end, it reverses, and any ProtoMan standing
 * on it has his vertical velocity replaced so he stays with the platform. While the platform's
 * height lies inside the band between the two gap heights, it stops colliding and plays its "Down"
 * animation. When it leaves the band, collision and the idle animation return.
 */
using System;
using BEPUphysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.PositionUpdating;
using BEPUphysics.UpdateableSystems;
using BEPUphysics.NarrowPhaseSystems.Pairs;

using BEPUphysics.DataStructures;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Materials;

using BEPUphysics.CollisionRuleManagement;

namespace MM25D
{
    public class GutsManPlatform : Robot
    {
        /// <summary>
        /// Platform speed, scaled by Globals.speedPlayer; also the vertical velocity given to
        /// riders at each turnaround.
        /// </summary>
        float SPEED = 40f;
        private Box _body;
        private EnemyCharacterController _ecc;
        private MM25DContentLibBase.SpawnableParameters_GutsManPlatform _params;
        private Vector3 startPos, endPos;
        /// <summary>
        /// Starts false, so on the first Update, at startPos, the start branch fires and flips it
        /// to true.
        /// </summary>
        private bool movingTowardsEnd;
        /// <summary>
        /// True while the platform is inside the gap band with broad-phase collision turned off.
        /// </summary>
        private bool inactive;

        /// <summary>
        /// Returns the sprite, not the physics box; Body.Body reaches the sprite's physics body.
        /// </summary>
        public SpriteObject Body
        {
            get { return _sprite; }
        }

        public GutsManPlatform()
        {
            _className = "GutsManPlatform";
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            MM25DContentLibBase.SpawnableParameters_GutsManPlatform p = parameters as MM25DContentLibBase.SpawnableParameters_GutsManPlatform;

            startPos = p.startPos;
            endPos = p.endPos;

            // Box of width 14, height 5 and length 10 on X, Y and Z.
            _body = new Box(p.startPos, 7*2, 2.5f*2, 5*2);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Bubble;
            _body.IsAffectedByGravity = false;

            _params = p;

            MM25DGame.Instance.PhysicsSystem.Add(_body);

            UniqueName = parameters.UniqueName;

            EntityTag ET = new EntityTag();
            ET.Type = EntityTag.EntityType.BigBubble;
            ET.Owner = this;
            _body.Tag = ET;
            // A zero inverse inertia tensor keeps contacts from rotating the box.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -13f;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);

            _ecc = new EnemyCharacterController(_body, _sprite);
            MM25DGame.Instance.Components.Add(this);

            // Pins Z to the start position's plane, as the other enemies do.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null,
               _body.Position, new Vector3(0, 0, 1),
               _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }
            if (p.mirrored)
            {
                Sprite.MirrorHz = true;
            }
        }

        public override void Deactivate(object sender)
        {
            // Removed only once the nearest player is farther away than distanceDeActivate.
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Replaces the -13 offset set in Init on every frame.
            _sprite.CenterOffsetY = 13f;

            // Distance threshhold
            if (movingTowardsEnd && Vector3.Distance(_sprite.Body.Position, endPos) < 2f)
            {
                // A player counts as riding when his support entity is the platform's body; his Y
                // velocity is zeroed and then SPEED is added on Y, so he keeps up with the
                // reversed platform.
                foreach (Player p in MM25DGame.Instance.Players)
                {
                    ProtoMan P = p.Robot as ProtoMan;
                    if (P.NewBody.SupportFinder.HasSupport && Body.Body.Equals(P.NewBody.SupportFinder.SupportData.Value.Entity))
                    {
                        (p.Robot as ProtoMan).NewBody.Body.LinearVelocity *= new Vector3(1, 0, 1);
                        (p.Robot as ProtoMan).NewBody.Body.LinearVelocity += new Vector3(1, SPEED, 1);
                    }
                }
                movingTowardsEnd = false;
            }
            else if (!movingTowardsEnd && Vector3.Distance(_sprite.Body.Position, startPos) < 2f)
            {
                foreach (Player p in MM25DGame.Instance.Players)
                {
                    ProtoMan P = p.Robot as ProtoMan;
                    if (P.NewBody.SupportFinder.HasSupport && Body.Body.Equals(P.NewBody.SupportFinder.SupportData.Value.Entity))
                    {
                        (p.Robot as ProtoMan).NewBody.Body.LinearVelocity *= new Vector3(1, 0, 1);
                        (p.Robot as ProtoMan).NewBody.Body.LinearVelocity += new Vector3(1, -SPEED, 1);
                    }
                }
                movingTowardsEnd = true;
            }

            // Move towards end
            Vector3 direction = Vector3.Zero;

            // Recomputed each frame from the two endpoints, so the path is a straight line
            // whatever the drift; equal endpoints would give a zero vector to normalise.
            direction = (endPos - startPos);
            if (!movingTowardsEnd)
            {
                direction *= -1;
            }
            direction.Normalize();

            // Sets the velocity directly each frame, which overrides any velocity left over from
            // contacts.
            _body.LinearVelocity = direction * SPEED * Globals.speedPlayer;

            // The band is open: with startGap.Y 50, endGap.Y 20 and the platform at Y 30, the test
            // uses 29.5, which lies between 20 and 50, so the platform goes inactive. The band is
            // empty unless startGap.Y is above endGap.Y.
            float offset = -0.5f;
            if (_params.startGap.Y > Body.Body.Position.Y + offset
                && _params.endGap.Y < Body.Body.Position.Y + offset
                && !inactive)
            {
                Body.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.NoBroadPhase;
                Sprite.setAnimationSequence("Transition", false, 0, 0f, -1, true);
                Sprite.setNextAnimationSequence("Down");
                inactive = true;
            }
            else if (inactive)
            {
                // Any point at or beyond either gap bound ends the band; Defer returns collision
                // handling to the usual group rules.
                if(_params.startGap.Y <= Body.Body.Position.Y + offset
                || _params.endGap.Y >= Body.Body.Position.Y + offset)
                {
                    Body.Body.CollisionInformation.CollisionRules.Personal = CollisionRule.Defer;
                    Sprite.setAnimationSequence("Transition", false, 0, 0f, -1, true);
                    Sprite.setNextAnimationSequence("Idle");
                    inactive = false;
                }
            }
        }

        public override void Kill()
        {
            base.Kill();
            // A random power-up may drop where the box is, using the sprite's Z rotation.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }
    }
}
