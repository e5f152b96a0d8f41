/*
 * Drives a ground enemy that patrols along one horizontal axis, turns around at walls and ledges,
 * and speeds up when a player stands on the same ground. Init builds a 6-unit physics box that
 * cannot rotate, along with the weapon damage chart, sprite and character controller. Update then
 * runs each frame in a fixed order: activation checks, death and damage, the attack animation on
 * player contact, the turning logic, and finally the velocity and sprite facing. Those last two
 * come from dir, the active axis and InvertMovement.
 */
using System;
using System.Collections.Generic;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using MM25DContentLibBase;
using BEPUphysics.CollisionTests;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.CollisionRuleManagement;
using System.Xml.Serialization;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.PositionUpdating;

namespace MM25D
{
    public class Springer : Robot
    {
        /// <summary>
        /// Base walking speed; it is tripled to 75 while a player stands on the springer's ground.
        /// </summary>
        private float SPEED = 25;
        private float _elapsed;
        private Box _body;
        public SpriteObject Body
        {
            get { return _sprite; }
        }

        private EnemyCharacterController _ecc;
        /// <summary>
        /// Remembers full ground contact from an earlier frame; leaving that state is what triggers
        /// a ledge turn.
        /// </summary>
        private bool completelyonGround;
        /// <summary>
        /// Latch so that one wall contact flips dir once, rather than on every frame the contact
        /// lasts.
        /// </summary>
        private bool touchingWall;
        /// <summary>
        /// Walking direction: true gives a positive velo.X and false a negative one, before axis
        /// and inversion are applied.
        /// </summary>
        private bool dir;

        /// <summary>
        /// To avoid multiple turning ikne very fast, we create a delay;
        /// </summary>
        private bool canTurnAround = true;
        private float _elapsedWithoutTurning;
        /// <summary>
        /// Ledge-turn cooldown in milliseconds, counted down against ElapsedGameTime.Milliseconds
        /// at the top of Update.
        /// </summary>
        private float TIMERTURNING = 500; 

        public Springer() : base()
        {
            _className = "Springer";
            // Three hit points; Update kills the springer once _life reaches zero or below.
            _life = 3;
            this.damageID = damageID.SPRINGER;
            this.damageVal = 4;
        }
        public override void Init(SpawnableParametersBase parameters)
        {
            dir = false;
            setInvertMovement(parameters.inverted);

            if (!parameters.XAxisBounded)
            {
                _body = new Box(parameters.Position + new Vector3(0, 0, 0), 6, 6, 6);
            }
            else
            {
                _body = new Box(parameters.Position + new Vector3(0, 0, 0), 6, 6, 6);
            }
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Springers;

            MM25DGame.Instance.PhysicsSystem.Add(_body);
            // Per-weapon values keyed by damage ID; the entries range from -1 to 2.
            this.damageChart.Add(damageID.LEAFSHIELD, 1);
            this.damageChart.Add(damageID.MEGABUSTER, -1);
            this.damageChart.Add(damageID.SEARCHSNAKE, 2);
            this.damageChart.Add(damageID.LASERTRIDENT, 0);
            this.damageChart.Add(damageID.STARCRASH, 0);
            this.damageChart.Add(damageID.TORNADOSHOT, -1);
            this.damageChart.Add(damageID.PHARAOHSHOTS, -1);
            this.damageChart.Add(damageID.PHARAOHSHOTM, -1);
            this.damageChart.Add(damageID.PHARAOHSHOTL, -1);
            this.damageChart.Add(damageID.QUICKBOOMERANG, 0.5f);
            this.damageChart.Add(damageID.SHADOWBLADE, -1);
            this.UniqueName = parameters.UniqueName;

            _body.Tag = new EntityTag() { Owner = (Robot)this };
            // The joint is built with no entities attached, a Z plane normal and the body's start
            // position, and is registered with the physics system.
            popjZ = new PointOnPlaneJoint(null, null, Vector3.Zero, Vector3.UnitZ, _body.Position);

            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            // An all-zero inverse inertia tensor means infinite rotational inertia, so collisions
            // can never tip or spin the box.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);

            // Activation window: within 100 units of the closest player along the movement axis
            // and within 60 units vertically.
            this.XdistanceActivate = 100;
            this.YdistanceActivate = 60;

            _sprite = new SpriteObject(_body);

            _sprite.CenterOffsetY = -53;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.MirrorHz = dir;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            
            _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
            // The controller answers the wall, ground and ground-bounding-box queries that Update
            // uses for turning and speed.
            _ecc = new EnemyCharacterController(_body, _sprite);

            // Bounded spawns walk along depth, which sends Activate and Update into their Z-axis
            // branches.
            if (parameters.XAxisBounded)
            {
                this.SetAxis(Orientation.DEPTH);
            }

            MM25DGame.Instance.Components.Add(this);
        }
        public override void Activate( object sender)
        {
            if (CurrentIgnoredAxisISZ())
            {
                // When moving along X, the horizontal test uses X distance; otherwise Z distance
                // is compared with the same XdistanceActivate threshold. Both the horizontal and
                // vertical tests must pass.
                _activated = this.XdistanceToClosestPlayer() < XdistanceActivate && this.YdistanceToClosestPlayer() < YdistanceActivate;

            }
            else
            {
                _activated = this.ZdistanceToClosestPlayer() < XdistanceActivate && this.YdistanceToClosestPlayer() < YdistanceActivate;
            }
            if (!_activated)
                return; 
            // Reached only on the frame activation succeeds, since Update calls Activate only
            // while inactive. With dir starting false from Init, a springer at X 10 and player 0
            // at X 50 gets dir true, so velo.X becomes +25 toward the player.
            if (this.CurrentIgnoredAxisISZ())
            {
                if(Body.Body.Position.X <= MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position.X)
                {
                    dir = !dir;
                }
                else if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && Body.Body.Position.X <= MM25DGame.Instance.Players[1].Robot.Sprite.Body.Position.X)
                {
                        dir = !dir;
                }
            }
            else
            {
                if(Body.Body.Position.Z <= MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position.Z)
                 {
                     dir = !dir;
                 }
                else if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && Body.Body.Position.Z <= MM25DGame.Instance.Players[1].Robot.Sprite.Body.Position.Z)
                {
                    dir = !dir;
                }
            }
        }
        public override void Deactivate( object sender)
        {
            // Called every frame while active; once the closest player is farther away than
            // distanceDeActivate, the springer is removed.
            if (this.DistanceToClosestPlayer() > this.distanceDeActivate)
            {
                this.Remove();
            }
        }

        /// <summary>
        /// Update the state of the robot. 
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            // Ledge-turn cooldown: once _elapsed drops to zero or below, another ledge turn is
            // allowed.
            if(this._elapsed > 0)
            {
                this._elapsed -= gameTime.ElapsedGameTime.Milliseconds;
                if(this._elapsed <= 0)
                {
                    this.canTurnAround = true;
                }
            }
            if (!_activated)
                this.Activate( null);
            // This also runs on the same frame that a successful Activate sets _activated.
            if (_activated)
                this.Deactivate( null); 
            base.Update(gameTime);
            
            if (_life <= 0)
            {
                this.Kill();
            }
            MakeDamage();
            // Only pairs where either side belongs to the Player group count. Such a contact
            // starts the Attack animation unless it is already playing, so repeated contacts do
            // not restart it.
            foreach (CollidablePairHandler pair in this._body.CollisionInformation.Pairs)
            {
                if (!(pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) ||
                    pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player)))
                {
                    continue; 
                }
                if(!this.Sprite.GetAnimSequence().Equals("Attack"))
                {
                    this.Sprite.setAnimationSequence("Attack", false, 0, 0, -1, false); 
                    // Attack plays five times and then returns to Idle; while it plays, the
                    // velocity is zeroed further down.
                    this.Sprite.Repetitions = 5;
                    this.Sprite.setNextAnimationSequence("Idle"); 
                }
            }

            //If it's bounded and hits the wall 
            if(this._ecc.HitWallSpringer(false) && !this.touchingWall)
            {
                this.touchingWall = true;
                this.dir = !this.dir; 
            }
            else if (!this._ecc.HitWallSpringer(false))
                this.touchingWall = false; 


            // Ledge turn: losing full ground contact after having had it flips dir, starts the 500
            // ms cooldown and clears the flag. This way one ledge produces one flip.
            if(!this._ecc.CompletelyOnGround() && this.completelyonGround && this.canTurnAround)
            {
                this.dir = !this.dir;
                this._elapsed = TIMERTURNING;
                this.canTurnAround = false;
                this.completelyonGround = false;
            }
            else if(this._ecc.CompletelyOnGround())
            {
                this.completelyonGround = true;
            }
            Vector2 velo = Vector2.Zero;
                //if need to accelerate

            if (((ProtoMan)MM25DGame.Instance.Players[0].Robot).NewBody.SupportFinder.SupportData != null || (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && ((ProtoMan)MM25DGame.Instance.Players[1].Robot).NewBody.SupportFinder.SupportData != null))
            {
                if (((ProtoMan)MM25DGame.Instance.Players[0].Robot).NewBody.SupportFinder.SupportData != null && _ecc.GetGroundBoundingBox().Equals(((ProtoMan)MM25DGame.Instance.Players[0].Robot).NewBody.SupportFinder.SupportData.Value.SupportObject.BoundingBox))
                {
                    velo = new Vector2(SPEED * 3, 0) * (dir ? 1 : -1);
                }
                else if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && ((ProtoMan)MM25DGame.Instance.Players[1].Robot).NewBody.SupportFinder.SupportData != null && _ecc.GetGroundBoundingBox().Equals(((ProtoMan)MM25DGame.Instance.Players[1].Robot).NewBody.SupportFinder.SupportData.Value.SupportObject.BoundingBox))
                {
                    velo = new Vector2(SPEED * 3, 0) * (dir ? 1 : -1);
                }
                else
                {
                    velo = new Vector2(SPEED, 0) * (dir ? 1 : -1);
                }
            }
            else
            {
                velo = new Vector2(SPEED, 0) * (dir ? 1 : -1);
            }
                if (this.Sprite.GetAnimSequence().Equals("Attack"))
                    velo = Vector2.Zero;
                // Outside Attack, the Idle sequence is requested every frame.
                if (!Sprite.GetAnimSequence().Equals("Attack"))
                    Sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
                // Y velocity is carried over so that falling stays with the physics. On the X
                // axis, inversion negates velo.X; on the Z axis, the non-inverted case is the
                // negated one. For example, with dir true and no inversion, the X axis gives +25
                // and the Z axis gives -25, each times speedPlayer.
                if (this.CurrentIgnoredAxisISZ())
                {

                if (this.InvertMovement())
                    this._body.LinearVelocity = new Vector3(-velo.X, _body.LinearVelocity.Y, 0) * Globals.speedPlayer;
                else
                    this._body.LinearVelocity = new Vector3(velo.X, _body.LinearVelocity.Y, 0) * Globals.speedPlayer;
                }
                else 
                    if (InvertMovement())
                    this._body.LinearVelocity = new Vector3(0, _body.LinearVelocity.Y, velo.X) * Globals.speedPlayer;
                else
                    this._body.LinearVelocity = new Vector3(0, _body.LinearVelocity.Y, -velo.X) * Globals.speedPlayer;
            // The sprite is mirrored when exactly one of dir and InvertMovement() is true, which
            // makes MirrorHz equal to dir != InvertMovement().
            if (dir)
            {
                if (InvertMovement())
                    this._sprite.MirrorHz = false;
                else
                    this._sprite.MirrorHz = true;
            }
            else
            {
                if (InvertMovement())
                    this._sprite.MirrorHz = true;
                else
                    this._sprite.MirrorHz = false;
            }
            this._elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
           

        }
        public override void Kill()
        {
            base.Kill();
            // The random drop is placed at the box's position and uses the sprite's Z rotation,
            // both read after base.Kill has run.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ); 

        }
    }
}
