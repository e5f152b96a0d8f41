/*
 * A rideable jet summoned by its owner robot: it drops in from above while teleporting,
 * materializes once level with the owner, and flies sideways after a ProtoMan player stands on it.
 * It then leaves upward and is removed when it hits a wall, when the weapon's RJFuel check returns
 * true, or when it goes off screen. Init builds the physics box, sprite, character controller and
 * plane joint, and registers the wall-contact handler. Update drives the state machine each frame,
 * reading the state, the demat and landed flags, and the current animation name. The Rushweapon
 * setter must run before the first Update, which calls that weapon without a null check.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using BEPUphysics.CollisionRuleManagement;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using Microsoft.Xna.Framework.Audio;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using MM25DContentLibBase;

namespace MM25D
{
    public class RushJet : Robot
    {
        /// <summary>
        /// TELEPORT covers both the first descent and the final climb; the demat and landed flags
        /// tell the two apart.
        /// </summary>
        enum RJState { TELEPORT, LANDED, FLYING };
        Box _body;
		EnemyCharacterController _ecc;
        float parentY;
        Robot owner;
        RJState _state;
        /// <summary>
        /// The linked weapon; StartRushJet is called when a rider boards and StopRushJet whenever
        /// the jet leaves or is removed.
        /// </summary>
        RushJetBuster rushweapon;

        /// <summary>
        /// Flight speed in units per second along the camera's right vector while FLYING.
        /// </summary>
        float SPEED = 50;
        /// <summary>
        /// Set by any touch with a stage block; once true, the landing trigger in Update can never
        /// fire.
        /// </summary>
        bool collided;
        /// <summary>
        /// True once the jet has started leaving; it keeps Update out of the descent branch so the
        /// jet climbs instead.
        /// </summary>
        bool demat;
        /// <summary>
        /// Set when the landing trigger fires; together with demat it stops the descent branch from
        /// running again.
        /// </summary>
        bool landed;
        /// <summary>
        /// Scaled milliseconds, reset at landing; past 3000 while the Teleport animation still
        /// plays, the jet is removed.
        /// </summary>
        float elapsed;
        /// <summary>
        /// Y height recorded at landing; while the Loop animation plays, the body is pinned to it
        /// every frame.
        /// </summary>
        float _startingYpos;

        /// <summary>
        /// Only stores the owner and stats; Init reads the owner's movement inversion, sprite
        /// rotation and player slot, so it must not be null.
        /// </summary>
        public RushJet(Robot owner)
            : base()
        {
            _className = "RushJet";
            _life = 32;
            damageVal = 4f;
            this.owner = owner;
        }
        public override void Init(SpawnableParametersBase parameters)
        {
            //This does not work.
        }

        //This therefore, does
        public void Init(Vector3 position, string uniquename, bool ZAxisBounded, float parentY, bool mirrorHz)
        {
            this.parentY = parentY;
            this.setInvertMovement(owner.InvertMovement());
            // Set to float.MaxValue, so no distance is large enough to leave the activation range.
            this.XdistanceActivate = float.MaxValue;
            this.YdistanceActivate = float.MaxValue;
            // The 10-unit side lies along X when the body is bounded to the Z plane and along Z
            // otherwise.
            if (ZAxisBounded)
            {
                _body = new Box(position, 10, 5, 5);
            }
            else
            {
                _body = new Box(position, 5, 5, 10);
            }
            // The jet stays in the NABSEnemies group through the descent; it joins the Bubble
            // group only once the Loop animation plays.
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            _body.BecomeDynamic(10);
            // Gravity is off; Update adds and subtracts its own vertical terms instead.
            _body.IsAffectedByGravity = false;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            this.UniqueName = uniquename;
            EntityTag _tag = new EntityTag();
            _tag.Owner = this;
            _body.Tag = _tag;
            // A zero inverse inertia tensor keeps contacts from rotating the body.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -42;
            _sprite.TextureResizeFactor = 0.3f;
            // Player one's robot gets the RushJet animation set; any other owner gets RushJet2.
            if (MM25DGame.Instance.Players[0].Robot.Equals(owner))
            {
                _sprite.AnimationSet = Globals.AnimationSets["RushJet"];
            }
            else
            {
                _sprite.AnimationSet = Globals.AnimationSets["RushJet2"];
            }
            _sprite.FullRotateZ = owner.Sprite.FullRotateZ;
            _sprite.setAnimationSequence("Teleport", false, 0, 0, -1, true);
            _ecc = new EnemyCharacterController(_body, _sprite);
            MM25DGame.Instance.Components.Add(this);
            _sprite.Size = 10f;
            // Holds the body on the plane through its start position with normal Z; for the depth
            // axis SetAxis is called just below.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (!ZAxisBounded)
            {
                this.SetAxis(Orientation.DEPTH);
            }
            // The sprite faces opposite to the mirrorHz argument.
            this.Sprite.MirrorHz = !mirrorHz;
            // Upward 15 per frame, scaled by speedPlayer squared; it is subtracted during the
            // descent and added during the climb.
            this.AdditionalGravity = new Vector3(0, 15, 0);
            _body.CollisionInformation.Events.PairTouching += new BEPUphysics.Collidables.Events.PairTouchingEventHandler<BEPUphysics.Collidables.MobileCollidables.EntityCollidable>(Events_PairTouching);
        }

        /// <summary>
        /// Handles stage-block contacts: while teleporting, the pair is dropped from collision;
        /// otherwise the jet starts leaving with the same steps Update uses.
        /// </summary>
        void Events_PairTouching(BEPUphysics.Collidables.MobileCollidables.EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            
            // Touching pairs whose bounding boxes do not actually overlap are ignored.
            if(!sender.BoundingBox.Intersects(other.BoundingBox))
            {
                return;
            }

            if (other.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.StageBlock))
            {
                //Hit a wall.
                collided = true;

                // NoBroadPhase lets the descending or climbing jet pass through level geometry
                // instead of being stopped by it.
                if (_state == RJState.TELEPORT)
                {
                    pair.CollisionRule = CollisionRule.NoBroadPhase;
                    return;
                }

                _state = RJState.TELEPORT;
                demat = true;
                Sprite.setAnimationSequence("Materialize", false, 0, 0, -1, true);
                Sprite.setNextAnimationSequence("Teleport");
                (_body.Tag as EntityTag).Type = EntityTag.EntityType.Undefined;
                //Avoid damaging player while dematerializing and moving upwards.
                _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
                _body.LinearVelocity = Vector3.Zero;
            }
        }

        public RushJetBuster Rushweapon
        {
            set { rushweapon = value; }
        }

        /// <summary>
        /// Per frame, in order: vertical teleport motion, the base update, the landing trigger,
        /// flight velocity, Loop pinning, the wall check, then rider boarding.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Replaces the -42 offset from Init on every frame.
            _sprite.CenterOffsetY = -52;
            if (!this.Sprite.OnScreen())
            {
                rushweapon.StopRushJet();
                this.Remove();
            }
            // An RJFuel result of true ends a flight in the same way a wall does.
            if (rushweapon.RJFuel() && _state == RJState.FLYING)
            {
                _state = RJState.TELEPORT;
                demat = true;
                Sprite.setAnimationSequence("Materialize", false, 0, 0, -1, true);
                Sprite.setNextAnimationSequence("Teleport");
                (_body.Tag as EntityTag).Type = EntityTag.EntityType.Undefined;
                //Avoid damaging player while dematerializing and moving upwards.
                _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
                _body.LinearVelocity = Vector3.Zero;
                rushweapon.StopRushJet();
            }
            // Descent: each frame the velocity drops by 15 times speedPlayer squared, plus scaled
            // world gravity, so the fall speeds up until the clamp below.
            if (_state == RJState.TELEPORT && !demat && !landed)
            {
                _body.LinearVelocity -= AdditionalGravity * Globals.speedPlayer * Globals.speedPlayer;
                _body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer * Globals.speedPlayer;
                // Caps the fall at 260 units per second; for example, a Y velocity of -300 becomes
                // -260 while X and Z are kept.
                if (_body.LinearVelocity.Y < -260)
                {
                    _body.LinearVelocity = new Vector3(_body.LinearVelocity.X, -260, _body.LinearVelocity.Z);
                }
            }
            else if (Sprite.GetAnimSequence().Equals("Teleport"))
            {
                // Climb: the same terms with the opposite sign push the jet upward, and the return
                // below skips the rest of Update until the jet leaves the screen.
                _body.LinearVelocity += AdditionalGravity * Globals.speedPlayer * Globals.speedPlayer;
                _body.LinearVelocity -= MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer * Globals.speedPlayer;
                if(!Sprite.Onscreen)
                {
                    rushweapon.StopRushJet();
                    Remove();
                }
                return;
            }
            base.Update(gameTime);

            if (_life <= 0)
            {
                Kill();
            }

            // Game-time milliseconds scaled by speedPlayer; with speedPlayer 1, the 3000 limit is
            // three seconds.
            elapsed += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            if (elapsed > 3000 && Sprite.GetAnimSequence().Equals("Teleport"))
            {
                rushweapon.StopRushJet();
                Remove();
            }
            //Setup landing trigger
            if (!landed && Math.Abs(owner.Sprite.Body.Position.Y - _body.Position.Y) < 5 && !collided && Sprite.GetAnimSequence().Equals("Teleport"))
            {
                // Lands when its Y is within 5 units of the owner's body, for example owner at Y
                // 20 and jet at 23.5, provided no wall was touched and Teleport still plays.
                landed = true;
                _body.LinearVelocity = Vector3.Zero;
                Sprite.setAnimationSequence("Materialize", false, 0, 0, -1, true);
                Sprite.setNextAnimationSequence("Loop");
                elapsed = 0;
                _state = RJState.LANDED;
                _body.LinearVelocity = Vector3.Zero;
                // The height the Loop branch pins the body to.
                this._startingYpos = _body.Position.Y;
            }

            //Behavior
            if (_state == RJState.FLYING)
            {
                // The body is made kinematic on every flying frame, so collisions cannot change
                // the velocity written below.
                _body.BecomeKinematic();
                // In profile view both InvertMovement branches agree: mirrored moves along minus
                // Right, otherwise along Right, at 50 units per second.
                if (GetOrientation() == Orientation.PROFILE)
                {
                    if (InvertMovement())
                    {
                        if (this.Sprite.MirrorHz)
                            this._body.LinearVelocity = -(MM25DGame.Instance.Camera.Right(this)) * this.SPEED;
                        else
                            this._body.LinearVelocity = (MM25DGame.Instance.Camera.Right(this)) * this.SPEED;
                    }
                    else if (this.Sprite.MirrorHz)
                        this._body.LinearVelocity = -(MM25DGame.Instance.Camera.Right(this)) * this.SPEED;
                    else
                        this._body.LinearVelocity = (MM25DGame.Instance.Camera.Right(this)) * this.SPEED;
                }
                else
                {
                    // In depth view InvertMovement flips the sign chosen from MirrorHz.
                    if (InvertMovement())
                    {
                        if (this.Sprite.MirrorHz)
                            this._body.LinearVelocity = (MM25DGame.Instance.Camera.Right(this)) * this.SPEED;
                        else
                            this._body.LinearVelocity = -(MM25DGame.Instance.Camera.Right(this)) * this.SPEED;
                    }
                    else if (this.Sprite.MirrorHz)
                        this._body.LinearVelocity = -(MM25DGame.Instance.Camera.Right(this)) * this.SPEED;
                    else
                        this._body.LinearVelocity = (MM25DGame.Instance.Camera.Right(this)) * this.SPEED;
                    // With FullRotateZ set, this replaces the choice above: mirrored moves along
                    // Right, otherwise along minus Right.
                    if (this.Sprite.FullRotateZ)
                    {
                        if (this.Sprite.MirrorHz)
                            this._body.LinearVelocity = (MM25DGame.Instance.Camera.Right(this)) * this.SPEED;
                        else
                            this._body.LinearVelocity = -(MM25DGame.Instance.Camera.Right(this)) * this.SPEED;
                    }
                }
            }

            // Once materialized, the jet is tagged BigBubble, put in the Bubble group, and held at
            // the landing height.
            if (_sprite.GetAnimSequence().Equals("Loop"))
            {
                (_body.Tag as EntityTag).Type = EntityTag.EntityType.BigBubble;
                _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Bubble;
                _body.Position = new Vector3(_body.Position.X, _startingYpos, _body.Position.Z);
            }
            // A wall reported by the character controller ends the flight and stops the weapon's
            // ride.
            if (_state == RJState.FLYING && _ecc.HitWallAtAll(true))
            {
                _state = RJState.TELEPORT;
                demat = true;
                Sprite.setAnimationSequence("Materialize", false, 0, 0, -1, true);
                Sprite.setNextAnimationSequence("Teleport");
                (_body.Tag as EntityTag).Type = EntityTag.EntityType.Undefined;
                //Avoid damaging player while dematerializing and moving upwards.
                _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
                _body.LinearVelocity = Vector3.Zero;
                rushweapon.StopRushJet();
            }

            //attach player to jet.
            if (_sprite.GetAnimSequence().Equals("Loop"))
            {
                 // Each ProtoMan whose support finder reports this body as its support gets the
                 // jet's current velocity, switches the jet to FLYING and starts the ride.
                 foreach (Player p in MM25DGame.Instance.Players)
                    {
                        if (p.Robot is ProtoMan)
                        {
                            ProtoMan pm = p.Robot as ProtoMan;
                            if (pm.NewBody.SupportFinder.HasSupport)
                            {
                                if (pm.NewBody.SupportFinder.SupportData.HasValue)
                                {
                                    EntityCollidable coll = pm.NewBody.SupportFinder.SupportData.Value.SupportObject as EntityCollidable;
                                    if (coll != null && _body.Equals(coll.Entity))
                                    {
                                         pm.AditionalLinearSpeed = _body.LinearVelocity;
                                         _state = RJState.FLYING;
                                         rushweapon.StartRushJet();
                                    }
                                }
                                else
                                {
                                    // Support without support data ends Update here, so any
                                    // remaining players are not checked.
                                    return;
                                }
                            }
                        }
                    }
            }

        }
    }
}
