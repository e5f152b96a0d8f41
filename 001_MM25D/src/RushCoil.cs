/*
 * A summoned helper robot follows the owning Robot through a life cycle. Init builds a
 * non-rotating box body with a sprite, a controller and a Z-plane joint, and it must run before
 * Update. Update then moves the helper through a set of animation states: it falls in, lands near
 * the owner, waits idle as a standable object, and dematerializes on a timer or on request. The
 * flags demat, landed and jumped, together with the elapsed timer, carry these states between
 * frames. A ProtoMan player who stands on the idle helper is launched upward, and the assigned
 * RushCoilBuster is notified.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BEPUphysics;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Materials;
using MM25DContentLibBase;
using BEPUphysics.CollisionTests;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.DataStructures;

namespace MM25D
{
    public class RushCoil : Robot
    {
        private Box _body;
        private EnemyCharacterController _ecc;
        private float parentY;
        private Robot owner;
        public bool Teleport;
        private RushCoilBuster _rushcoilbuster;
        /// <summary>
        /// demat is set once the helper starts leaving or appears already materialized, and it
        /// stops the falling phase.
        /// </summary>
        private bool demat;
        /// <summary>
        /// landed is set on the first touchdown while in Teleport and keeps velocity pinned at zero
        /// afterwards.
        /// </summary>
        private bool landed;
        /// <summary>
        /// jumped is set once a ProtoMan has been launched, so each helper launches at most once.
        /// </summary>
        private bool jumped;
        /// <summary>
        /// elapsed is in milliseconds scaled by Globals.speedPlayer; it is reset to 0 on landing
        /// and forced to 4000 on launch.
        /// </summary>
        private float elapsed;
        /// <summary>
        /// The previous frame's value is kept so that landing requires no stage-block contact on
        /// the frame before.
        /// </summary>
        private bool collidingwithblocks;
        private bool wascollidingwithblocks;        

        public RushCoil(Robot owner)
            : base()
        {
            this._className = "RushCoil";
            this._life = 32f;
            this.damageVal = 4;
            this.owner = owner;
        }

        /// <summary>
        /// The parameter-based override does nothing; all setup happens in the overload below.
        /// </summary>
        public override void Init(SpawnableParametersBase parameters)
        {
        }

        public void Init(Vector3 position, String uniquename, bool ZAxisBounded, float parentY, bool mirrorHz)
        {
            this.parentY = parentY;

            // Both activation distances are maxed so the helper is updated regardless of how far
            // it is from the player.
            this.XdistanceActivate = float.MaxValue;
            this.YdistanceActivate = float.MaxValue; //isn't controlled in a classic manner, so make sure he is always updated

            //create Body and set physical properties
            _body = new Box(position, 10f, 10f, 10f);

            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;

            // The body is dynamic with mass 10, but engine gravity is off; vertical motion is
            // applied by hand in Update.
            _body.BecomeDynamic(10);

            _body.IsAffectedByGravity = false;

            MM25DGame.Instance.PhysicsSystem.Add(_body);

            this.UniqueName = uniquename;

            EntityTag _bodyTag = new EntityTag();
            _bodyTag.Owner = this;
            _body.Tag = _bodyTag;

            // A zero inverse inertia tensor means infinite rotational inertia, so collisions never
            // spin the box.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);

            //create sprite and corresponding animation set
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -45f;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.FullRotateZ = owner.Sprite.FullRotateZ;

            // The helper of player one's robot, or any helper in the cutscene stage, uses the
            // "RushCoil" set; others use "RushCoil2".
            if (MM25DGame.Instance.Players[0].Robot.Equals(this.owner) || StageScreen.Instance.GetStageName().Equals("BeforeFortressCutscene"))
            {
                _sprite.AnimationSet = Globals.AnimationSets["RushCoil"];
            }
            else
            {
                _sprite.AnimationSet = Globals.AnimationSets["RushCoil2"];
            }

            _sprite.setAnimationSequence("Teleport", false); //default animation sequence when rush appears using buster
            _ecc = new EnemyCharacterController(_body, _sprite);

            MM25DGame.Instance.Components.Add((IGameComponent)this);
            _sprite.Size = 10f;

            // The joint keeps the body on the plane with normal (0,0,1) through the spawn point,
            // so it stays at its spawn Z.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (!ZAxisBounded)
            {
                this.SetAxis(Orientation.DEPTH);
            }

            // The sprite mirror is the inverse of the mirrorHz argument.
            this.Sprite.MirrorHz = !mirrorHz;

            // This upward vector is subtracted from velocity each frame while falling, so it acts
            // as extra downward pull.
            this.AdditionalGravity = new Vector3(0f, 15f, 0f);

            // In the cutscene stage, the helper starts idle and counts as landed and
            // dematerialized, so no drop-in happens.
            if (StageScreen.Instance.GetStageName().Equals("BeforeFortressCutscene"))
            {
                _sprite.setAnimationSequence("Idle", false);

                Teleport = false;
                demat = true;
                landed = true;
            }
            
        }

        public RushCoilBuster Rushcoilbuster
        {
            set { this._rushcoilbuster = value; }
        }

        public override void Update(GameTime gameTime)
        {
            wascollidingwithblocks = collidingwithblocks;
            collidingwithblocks = _ecc.CollidingWithStageBlocks();

            // Leaving the screen removes the helper in any state.
            if (!Sprite.OnScreen())
            {
                this.Remove();
            }

            // While falling, Y velocity drops by AdditionalGravity times speedPlayer squared, and
            // the scaled engine gravity term is added. With speedPlayer 1 and the gravity term
            // ignored, Y velocity from rest goes -15, -30 and so on, so the clamp at -260 is hit
            // after 18 frames.
            if (!demat && !landed)
            {
                _body.LinearVelocity -= this.AdditionalGravity * Globals.speedPlayer* Globals.speedPlayer;

                _body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * ((float)gameTime.ElapsedGameTime.TotalSeconds*Globals.speedPlayer) * Globals.speedPlayer;

                if (_body.LinearVelocity.Y < -260f)
                {
                    _body.LinearVelocity = new Vector3(_body.LinearVelocity.X, -260f, _body.LinearVelocity.Z);
                }
            }
            else if (Sprite.GetAnimSequence().Equals("Teleport"))
            {
                _body.LinearVelocity += this.AdditionalGravity * Globals.speedPlayer * Globals.speedPlayer;

                _body.LinearVelocity -= MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * ((float)gameTime.ElapsedGameTime.TotalSeconds*Globals.speedPlayer) * Globals.speedPlayer;

                if (!Sprite.Onscreen) { this.Remove(); }

                return;
            }

            base.Update(gameTime);


            if (_life <= 0)
            {
                Kill();
            }

            elapsed += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;

            // A helper still falling in Teleport after 3000 ms is removed.
            if (elapsed > 3000f && Sprite.GetAnimSequence().Equals("Teleport"))
            {
                this.Remove();
            }

            // Outside the cutscene, an idle helper starts a 1000 ms flicker at 4000 ms as a
            // warning before it leaves at 5000 ms.
            if (elapsed >= 4000 && Sprite.GetAnimSequence().Equals("Idle") && !Sprite.Flicker() && !StageScreen.Instance.GetStageName().Equals("BeforeFortressCutscene"))
            {
                Sprite.StartFlicker(1000f, 0.015f);                
            }

            // Teleport is set from outside. It plays Materialize followed by Teleport, makes the
            // body kinematic, and drops its tag type and bubble group.
            if (this.Teleport)
            {
                Sprite.StopFlicker();
                demat = true;
                Sprite.setAnimationSequence("Materialize", false);
                Sprite.setNextAnimationSequence("Teleport");
                _body.BecomeKinematic();
                ((_body.Tag as EntityTag).Type) = EntityTag.EntityType.Undefined;
                _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
                _body.LinearVelocity = Vector3.Zero;
            }

            if (elapsed > 5000f && Sprite.GetAnimSequence().Equals("Idle") && !StageScreen.Instance.GetStageName().Equals("BeforeFortressCutscene"))
            {
                Sprite.StopFlicker();
                demat = true;
                Sprite.setAnimationSequence("Materialize", false);
                Sprite.setNextAnimationSequence("Teleport");
                ((_body.Tag as EntityTag).Type) = EntityTag.EntityType.Undefined;
                _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
                _body.LinearVelocity = Vector3.Zero;
            }

            //deals with landing
            if (!landed && (owner.Sprite.Body.Position.Y - _body.Position.Y) > -10f && !wascollidingwithblocks && _ecc.LandObject())
            {
                foreach (CollidablePairHandler c in _body.CollisionInformation.Pairs)
                {
                    Collidable other;
                    if (c.BroadPhaseOverlap.EntryA != _body.CollisionInformation)
                    {
                        other = c.BroadPhaseOverlap.EntryA as Collidable;
                    }
                    else
                    {
                        other = c.BroadPhaseOverlap.EntryB as Collidable;
                    }

                    EntityCollidable otherEntityCollidable = other as EntityCollidable;

                    if (otherEntityCollidable.Entity.Tag is EntityTag && (otherEntityCollidable.Entity.Tag as EntityTag).Type == EntityTag.EntityType.Spike)
                    {
                        float gap = otherEntityCollidable.BoundingBox.Max.Y + _body.HalfHeight - _body.Position.Y;
                    }
                }

                // The helper lands only while still in Teleport. It then plays Materialize into
                // Idle and restarts the timer at 0, so the 4000 and 5000 ms thresholds count from
                // touchdown.
                if (Sprite.GetAnimSequence().Equals("Teleport"))
                {
                    landed = true;
                    _body.LinearVelocity = Vector3.Zero;
                    Sprite.setAnimationSequence("Materialize", false);
                    Sprite.setNextAnimationSequence("Idle");
                    elapsed = 0f;
                }
            }

            // Until it is used, the idle helper is tagged BigBubble in the Bubble group and made
            // kinematic, so a player can stand on it without pushing it.
            if (Sprite.GetAnimSequence().Equals("Idle") && !jumped)
            {
                ((_body.Tag as EntityTag).Type) = EntityTag.EntityType.BigBubble;
                _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Bubble;               
                _body.BecomeKinematic();
                _sprite.CenterOffsetY = -45f;
            }
            else if (Sprite.GetAnimSequence().Equals("Idle"))
            {
                _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
                _sprite.CenterOffsetY = -45f;
                ((_body.Tag as EntityTag).Type) = EntityTag.EntityType.Undefined;
            }

            if (landed)
            {
                _body.LinearVelocity = Vector3.Zero;
            }

            // After a launch, the ProtoMan check below is skipped for the rest of the helper's
            // life.
            if (jumped)
            {
                return;
            }

            // The check covers two players in multiplayer mode and only the first player
            // otherwise.
            for (int i = 0; i < (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER ? 2 : 1); i++)
            {
                Player p = MM25DGame.Instance.Players[i];

                // The check applies only to ProtoMan robots, and never while the helper is
                // materializing or teleporting.
                if (p != null && p.Robot != null && p.Robot is MM25D.ProtoMan && !Sprite.GetAnimSequence().Equals("Materialize") && !Sprite.GetAnimSequence().Equals("Teleport"))
                {
                    ProtoMan pm = p.Robot as ProtoMan;

                    if(pm.NewBody != null && (pm.NewBody.SupportFinder != null && pm.NewBody.SupportFinder.HasSupport) )
                    {
                        if ((pm.NewBody.SupportFinder != null && pm.NewBody.SupportFinder.SupportData.HasValue))
                        {
                            EntityCollidable eSupport = pm.NewBody.SupportFinder.SupportData.Value.SupportObject as EntityCollidable;
                            // A launch happens when ProtoMan's current support object is this
                            // body. Y velocity is set to 222 and the timer is set to 4000. When
                            // Launch gives way to Idle, the flicker therefore starts at once and
                            // the helper leaves about 1000 ms later. The Rushcoilbuster property
                            // must already be set, because RushWasUsed is called on it here.
                            if (this._body.Equals(eSupport.Entity))
                            {
                                pm.RushcoilJumped = true;
                                pm.NewBody.Body.LinearVelocity = new Vector3(pm.NewBody.Body.LinearVelocity.X, 222f, pm.NewBody.Body.LinearVelocity.Z);
                                elapsed = 4000f;
                                jumped = true;
                                Sprite.setAnimationSequence("Launch", false);
                                Sprite.setNextAnimationSequence("Idle");
                                _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
                                this._rushcoilbuster.RushWasUsed();
                            }
                        }
                    }
                }
            }
        }
    }
}
