/*
 * Runs a ground enemy built from two physics boxes: a dynamic body that walks and a head box held
 * above it that deals contact damage. Init builds both boxes, the plane joint, the sprite and the
 * controller, then registers the enemy with the game's components; Update drives everything after
 * that. Until the closest player comes inside the activation box, Update only retries Activate,
 * which on success fixes the walk direction once from the first player's side. While active,
 * Update re-pins the head, snaps the body onto stage blocks it sinks into, and alternates walking
 * and pausing on a tick cycle, mirroring the sprite to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.MathExtensions;
using BEPUphysics;

namespace MM25D
{
    public class PicketManBull : Robot
    {
        private float _elapsed;
        /// <summary>
        /// Walk speed before the sign from dir and the Globals.speedPlayer scale; 20 gives a
        /// velocity of ±20 × speedPlayer along the walk axis.
        /// </summary>
        private float SPEED = 20;
        /// <summary>
        /// Ticks cycle through 0..1999 ms (UPDATEPAUSE), and the bull walks only while ticks ≤ 1500
        /// (UPDATETIME), so about 1.5 s of walking is followed by about 0.5 s of standing still.
        /// </summary>
        private int UPDATETIME = 1500;
        private int UPDATEPAUSE = 2000;
        private Box _body;
        private Box _bodyhead;
        private EnemyCharacterController _ecc;
        /// <summary>
        /// Walk direction flag. Before InvertMovement is applied, true walks toward +X in the side
        /// view and toward −Z in the depth view. It starts false and is flipped in Activate.
        /// </summary>
        private bool dir;
        private int ticks;

        public SpriteObject Body
        {
            get { return _sprite; }
        }

        public PicketManBull()
            : base()
        {
            _className = "PicketManBull";
            _life = 4;
            this.damageID = damageID.PICKETMANBULL;
            damageVal = 6;
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            // Per-weapon damage entries for this enemy, keyed by damage id.
            damageChart.Add(damageID.SHADOWBLADE, 2);
            damageChart.Add(damageID.SEARCHSNAKE, 1);
            damageChart.Add(damageID.PHARAOHSHOTS, 1.5f);
            damageChart.Add(damageID.PHARAOHSHOTM, 2.0f);
            damageChart.Add(damageID.PHARAOHSHOTL, 2.0f);
            damageChart.Add(damageID.TORNADOSHOT, 0.5f);
            // Extra downward pull of 7.5 on Y that Update subtracts while airborne. The body has
            // engine gravity turned off.
            AdditionalGravity = new Microsoft.Xna.Framework.Vector3(0f, 7.5f, 0);
            dir = false;
            setInvertMovement(parameters.inverted);
            // The footprint is 15 on X and 8 on Z for the side view. With XAxisBounded the two are
            // swapped, so the long side runs along Z.
            if (!parameters.XAxisBounded)
            {
                _body = new Box(parameters.Position + new Vector3(0, 0, 0), 15, 25, 8);
            }
            else
            {
                _body = new Box(parameters.Position + new Vector3(0, 0, 0), 8, 25, 15);
            }
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            // Mass 100 makes the body dynamic. Its gravity is turned off so Update can apply its
            // own scaled gravity.
            _body.BecomeDynamic(100);
            _body.IsAffectedByGravity = false;
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            UniqueName = parameters.UniqueName;
            // The same tag goes on both body and head, so a hit on either resolves to this enemy
            // as Owner.
            EntityTag taggie = new EntityTag();
            taggie.Owner = this;
            _body.Tag = taggie;
            if (!parameters.XAxisBounded)
            {
                // The head sits Height/2 + 5 = 12.5 + 5 = 17.5 above the body centre, offset 3
                // along the walk axis. Update later moves it directly above the body with no
                // offset.
                _bodyhead = new Box(parameters.Position + new Vector3(3, _body.Height / 2 + 5, 0), 10, 10, 10, 20);
            }
            else
            {
                _bodyhead = new Box(parameters.Position + new Vector3(0, _body.Height / 2 + 5, 3), 10, 10, 10, 20);
            }
            // The head is in NCEnemies, while the body is in InvincibleEnemies.
            _bodyhead.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            _bodyhead.Tag = taggie;
            // Pins the body's centre to the plane through its start position with normal Z, which
            // keeps it at its spawn depth.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, Vector3.UnitZ, _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            // A zero inverse inertia tensor gives both boxes infinite rotational inertia, so
            // collisions never tip them over.
            _bodyhead.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);
            _body.LocalInertiaTensorInverse = new Matrix3X3(0, 0, 0, 0, 0, 0, 0, 0, 0);
            MM25DGame.Instance.PhysicsSystem.Add(_bodyhead);
            XdistanceActivate = 120f;
            YdistanceActivate = 60f;
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -85;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.MirrorHz = dir;
            _sprite.AnimationSet = Globals.AnimationSets[this._className];
            _sprite.setAnimationSequence("Walk", false, 0, 0, -1, true);
            _ecc = new EnemyCharacterController(_body, _sprite);
            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }
            MM25DGame.Instance.Components.Add(this);
        }

        /// <summary>
        /// Checks only the axes the player moves along: X and Y in the side view, Z and Y in the
        /// depth view. Each is tested against its own threshold, 120 horizontal and 60 vertical.
        /// </summary>
        public override void Activate(object sender)
        {
            //If the distance to player is less than given, activate
            if (CurrentIgnoredAxisISZ())
            {
                _activated = XdistanceToClosestPlayer() < XdistanceActivate
                    && YdistanceToClosestPlayer() < YdistanceActivate;
            }
            else
            {
                _activated = ZdistanceToClosestPlayer() < XdistanceActivate
                    && YdistanceToClosestPlayer() < YdistanceActivate;
            }
            if (!_activated)
            {
                return;
            }
            // Reached only on the frame activation succeeds, because Update stops calling Activate
            // afterwards. Starting from dir = false, the flip yields true when the bull is at or
            // left of the first player in X, or beyond that player in Z in the depth view.
            if (CurrentIgnoredAxisISZ())
            {
                if (Body.Body.Position.X <= MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position.X)
                {
                    dir = !dir;
                }
            }
            else
            {
                if (Body.Body.Position.Z > MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position.Z)
                {
                    dir = !dir;
                }
            }
            // Inverted placement flips the stored direction once more. Update applies
            // InvertMovement again when it builds the velocity and sets the mirroring.
            if (InvertMovement())
            {
                dir = !dir;
            }
        }

        public override void Deactivate(object sender)
        {
            //If the distance to player is larger than max dist, remove
            if (DistanceToClosestPlayer() > this.distanceDeActivate)
            {
                Remove();
            }
        }

        public override void Update(GameTime gameTime)
        {
            //Perform (de)Activate, if needed
            if (!_activated) { Activate(null); }
            // Both checks run in the same frame, so an enemy that activates here is also tested
            // for removal immediately.
            if (_activated) { Deactivate(null); }
            base.Update(gameTime);
            // This death check comes before the activation return, so Kill also runs while the
            // enemy is inactive.
            if (_life <= 0)
            {
                this.Kill();
            }

            if (!_activated)
            {
                return;
            }
            // Re-pins the head 17.5 straight above the body centre every frame, so the head
            // follows the body instead of moving freely.
            _bodyhead.Position = _body.Position + new Vector3(0, _body.Height / 2 + 5, 0);
            // The head box carries this enemy's damage id and its value of 6.
            MakeDamage(_bodyhead, damageID, damageVal);
            MakeDamage();
            // Floor correction. The body is lifted only for a contact whose normal is exactly
            // straight up or down, in a pair with the Normal collision rule and a StageBlock side,
            // whose point lies below the body centre, and whose penetration is more than 1.
            // Example: contact Y 0, depth 2 and half height 12.5 put the centre at Y 14.5.
            foreach (var pair in _body.CollisionInformation.Pairs)
            {
                foreach (var cont in pair.Contacts)
                {
                    if (cont.Contact.Normal == Vector3.Up || cont.Contact.Normal == Vector3.Down)
                    {
                        if (pair.CollisionRule == BEPUphysics.CollisionRuleManagement.CollisionRule.Normal)
                        {
                            //we hit something that is a wall. Determine if the wall is the type we want
                            if (pair.CollidableA.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                                pair.CollidableB.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                            {
                                //we hit a wall thats a stageblock
                                if (cont.Contact.Position.Y < _body.Position.Y && cont.Contact.PenetrationDepth > 1)
                                {
                                    //make sure contact point is below and penetration to fix floating in tut1
                                    _body.Position = new Vector3(_body.Position.X,
                                        cont.Contact.Position.Y + cont.Contact.PenetrationDepth + _body.HalfHeight, _body.Position.Z);
                                }
                            }
                        }
                    }
                }
            }
            // Wraps at 2000 ms. For example, 1990 + 16 = 2006 becomes 6 and walking resumes, while
            // 1490 + 16 = 1506 starts the pause.
            ticks = (ticks + gameTime.ElapsedGameTime.Milliseconds) % UPDATEPAUSE;
            if (ticks <= UPDATETIME && _ecc.OnGround())
            {
                // velo.X is +20 or −20 depending on dir. The side view puts it on X, negated when
                // inverted; the depth view puts it on Z with the opposite signs. Y velocity is
                // kept so any fall continues.
                Vector2 velo = new Vector2(SPEED, 0) * (dir ? 1 : -1);
                if (CurrentIgnoredAxisISZ())
                {
                    if (InvertMovement())
                    {
                        _body.LinearVelocity = new Vector3(-velo.X, _body.LinearVelocity.Y, 0) * Globals.speedPlayer;
                    }
                    else
                    {
                        _body.LinearVelocity = new Vector3(velo.X, _body.LinearVelocity.Y, 0) * Globals.speedPlayer;
                    }
                }
                else
                {
                    if (InvertMovement())
                    {
                        _body.LinearVelocity = new Vector3(0, _body.LinearVelocity.Y, velo.X) * Globals.speedPlayer;
                    }
                    else
                    {
                        _body.LinearVelocity = new Vector3(0, _body.LinearVelocity.Y, -velo.X) * Globals.speedPlayer;
                    }
                }
            }
            else if(!_ecc.OnGround())
            {
                _body.LinearVelocity -= AdditionalGravity* Globals.speedPlayer;
                Vector3 oldV = _body.LinearVelocity;
                _body.LinearVelocity = new Vector3(0, Math.Max(_body.LinearVelocity.Y, -100f), 0) * Globals.speedPlayer;
                if (_body.LinearVelocity.Y < -3000f) { oldV.Y = -3000f; }
                _body.LinearVelocity = oldV;
            }
            _body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer *
                (gameTime.ElapsedGameTime.Seconds * Globals.speedPlayer) * Globals.speedPlayer;
            // Mirroring is dir XOR InvertMovement: the sprite is mirrored exactly when one of the
            // two is true.
            if (dir)
            {
                if(InvertMovement())
                {
                    _sprite.MirrorHz = false;
                }
                else
                { 
                    _sprite.MirrorHz = true;  
                }
            }
            else
            {
                if (InvertMovement())
                {
                    _sprite.MirrorHz = true;
                }
                else
                {
                    _sprite.MirrorHz = false;
                }
            }
            _elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
        }

        public override void Kill()
        {
            base.Kill();
            // Drops a random power-up at the body's position, using the sprite's Z rotation.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
        }

        public override void Remove()
        {
            // Only this class creates the head box, so it removes the head here. The Contains
            // check skips the removal when the head is already out of the physics space.
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_bodyhead))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(_bodyhead);
            }
            base.Remove(); 
        }
    }
}
