/*
 * A stationary sea mine that starts flashing when a player comes within its activation distance
 * and explodes one second later, or sooner if it loses its single life point. When it explodes, it
 * scatters four shrapnel projectiles diagonally. SeaMine.Init builds the dynamic box, sprite and
 * plane joint and registers the mine. Update handles distance-based removal, contact damage,
 * arming and the timer, and Kill spawns the fragments and explosion before the base kill.
 * SeaBombFragment is the shrapnel: it moves at a constant velocity along its first direction until
 * its lifetime is over and it is off screen.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using BEPUphysics.CollisionRuleManagement;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using MM25DContentLibBase;

namespace MM25D
{
    public class SeaMine : Robot
    {
        /// <summary>
        /// Milliseconds from the start of the Flash animation until the mine explodes.
        /// </summary>
        int TOTALLIFETIME = 1000;
        /// <summary>
        /// Unscaled milliseconds spent flashing; unlike the fragments' lifetime, it ignores
        /// speedPlayer.
        /// </summary>
        float _elapsedTime;
        Vector3 forward = Vector3.Zero;
        Box _body;
        Vector3 originalPos;

        public SeaMine()
        {
            _className = "SeaMine";
            _life = 1;
            this.damageID = damageID.SEAMINE;
            damageVal = 3f;
        }
        public override void Init(SpawnableParametersBase parameters)
        {
            // Gives LASERTRIDENT hits a damage-chart value of 0.
            damageChart.Add(damageID.LASERTRIDENT, 0);
            _body = new Box(parameters.Position, 9.5f, 10, 10);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            _body.IsAffectedByGravity = false;
            _body.BecomeDynamic(1);
            EntityTag _tag = new EntityTag();
            _tag.Owner = this;
            _body.Tag = _tag;
            this.UniqueName = parameters.UniqueName;
            this.originalPos = parameters.Position;
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -2;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[this._className];
            _sprite.Size = 5;
            _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.Components.Add(this);
            // Players within 40 units arm the mine.
            distanceActivate = 40;
        }

        public override void Deactivate(object sender)
        {
            // Removes the mine once even the closest player is farther than distanceDeActivate.
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                this.Remove();
            }
        }
        public override void Update(GameTime gameTime)
        {
           
            this.Deactivate(null);
            base.Update(gameTime);
            if (this._life <= 0)
            {
                Kill();
            }

            MakeDamage();

            // Resets the inverse inertia to the all-zero matrix each frame, so the box never
            // rotates.
            this._body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3();
            // Arming happens only from Idle, so the flash timer starts once.
            if(this._sprite.GetAnimSequence().Equals("Idle") && this.DistanceToClosestPlayer() < distanceActivate)
            {
                this._sprite.setAnimationSequence("Flash", false, 0, 0, -1, true);
            }
            if (this._sprite.GetAnimSequence().Equals("Flash"))
            {
                this._elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
                // At 1000 ms, for example after four frames of 250 ms each, the mine explodes.
                if (this._elapsedTime >= this.TOTALLIFETIME)
                {
                    this.Kill();
                }
                return;
            }
        }

        public override float TakeDamage(damageID did, float damage)
        {
           return base.TakeDamage(did, damage);
        }

        /// <summary>
        /// Sends fragments down-right, up-right, down-left and up-left relative to the camera's
        /// right vector at speed 100, plays the sound and a large explosion facing the current
        /// orientation, then runs the base kill.
        /// </summary>
        public override void Kill()
        {
            new SeaBombFragment(_body.Position, "Shrapnel_A", false, !CurrentIgnoredAxisISZ(), this).Shoot(this._body.Position, Vector3.Down + MM25DGame.Instance.Camera.Right(this), 100);
            new SeaBombFragment(_body.Position, "Shrapnel_B", false, !CurrentIgnoredAxisISZ(), this).Shoot(this._body.Position, Vector3.Up + MM25DGame.Instance.Camera.Right(this), 100);
            new SeaBombFragment(_body.Position, "Shrapnel_C", false, !CurrentIgnoredAxisISZ(), this).Shoot(this._body.Position, Vector3.Down - MM25DGame.Instance.Camera.Right(this), 100);
            new SeaBombFragment(_body.Position, "Shrapnel_D", false, !CurrentIgnoredAxisISZ(), this).Shoot(this._body.Position, Vector3.Up - MM25DGame.Instance.Camera.Right(this), 100);
            AudioPlayer.PlaySfx("explosion_a");
            new ExplosionEffect(this._body.Position, ExplosionEffect.ExplosionType.LARGE, (this.CurrentIgnoredAxisISZ() ? Orientation.PROFILE : Orientation.DEPTH));
            base.Kill();
        }
    }

    /// <summary>
    /// Shrapnel from a sea mine: a radius-2 sphere in the EWeapons group that deals 3 damage and
    /// lives at least 1.5 scaled seconds.
    /// </summary>
    public class SeaBombFragment : Projectile
    {
        bool player;
        Vector3 startpos;
        Vector3 InitialDir;
        Vector3 endpos = Vector3.Zero;


        public SeaBombFragment(Vector3 position, string name, bool player, bool ZAxis, Robot owner)
            : base(new Sphere(position, 2), damageID.NEWSHOTMAN, ZAxis, owner)
        {
             _maxLifeTime = 1.5f;
            startpos = position;
            this.player = player;
            Damage = 3f;
            TextureResizeFactor = .3f;
            this.AnimationSet = Globals.AnimationSets["SeaMine"];
            setAnimationSequence(name, false,0,0,-1,true);
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
        }

        /// <summary>
        /// Sets the launch velocity; Direction is not normalized, so its length also scales the
        /// speed.
        /// </summary>
        public void Shoot(Vector3 Position, Vector3 Direction, float Speed = 100f) 
        {
            this._flyDirection = Direction;
            InitialDir = Direction;
            this._body.LinearVelocity = Direction * Speed;
        }
        /// <summary>
        /// This override only records the direction; Update then sets the velocity from InitialDir.
        /// </summary>
        public override void Shoot(Vector3 Position, Vector3 Direction) 
        {
            this._flyDirection = Direction;
            this.InitialDir = Direction;
        }
        public override void Update(GameTime gameTime)
        {
            // While physics updates are paused nothing advances, including the lifetime.
            if (!MM25DGame.Instance.UpdatePhysics)
            {
                return;
            }
            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            // Velocity is rewritten every frame as InitialDir times 100 times speedPlayer, so the
            // Speed passed to Shoot only lasts until the first Update.
            this._body.LinearVelocity = InitialDir * 100 * Globals.speedPlayer;
           

            // Reads as (lifetime reached and off screen) or terminated, so a fragment still on
            // screen after 1.5 s keeps flying.
            if (_lifeTime >= _maxLifeTime && !Onscreen || _terminate)
            {
                this.Remove();
            }
            base.Update(gameTime);
        }
    }
}
