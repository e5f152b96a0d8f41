/*
 * Handles a lobbed enemy shot: a sphere of radius 2 that Shoot launches along a direction and
 * Update pulls down with extra gravity each frame. The Speed field and Globals.speedPlayer scale
 * the launch velocity, the gravity and the lifetime count. The shot is removed when it is
 * terminated, or when its lifetime exceeds the limit while it is off screen.
 */
#region Using directives
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics;
using BEPUphysics.CollisionRuleManagement;
#endregion

namespace MM25D
{
    public class ShotmanProjectile : Projectile
    {
        bool player;
        public float Speed = 1;
        public float AdditionalGravity = 10;
        Vector3 startpos;
        Vector3 InitialDir = Vector3.Zero;
        Vector3 endpos = Vector3.Zero;

        public ShotmanProjectile(Vector3 position, float init, bool player, bool ZAxis, Robot owner)
            :
            base(new Sphere(position, 2), damageID.SHOTMAN, ZAxis, owner)
        {
            // Lifetime limit of 3.5, counted in Update in speed-scaled seconds.
            _maxLifeTime = 4.5f -1;
            startpos = position;
            this.player = player;
            this.CenterOffsetY = -6;

            this.TextureResizeFactor = 0.25f;
            
            this.AnimationSet = Globals.AnimationSets["EnemyProjectile"];
            setAnimationSequence("buster", false, 0, 0, -1, true);

            // Puts the shot in the enemy-weapon collision group.
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
        }

        //Shoots the Projectile along the vector Direction
        public void Shoot(Vector3 Position, Vector3 Direction, float Speed = 100)
        {
            // The Speed parameter is the launch speed, and this.Speed is the field. With Speed
            // 250, field 1 and speedPlayer 1, the velocity has magnitude 250.
            Direction.Normalize();
            _flyDirection = Direction;
            InitialDir = Direction;
            _body.LinearVelocity = Direction * Speed * this.Speed * Globals.speedPlayer;
        }

        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            // This override does not normalize, so the velocity is 100 times the given direction's
            // length.
            _flyDirection = Direction;
            InitialDir = Direction;
            _body.LinearVelocity = Direction * 100;
        }

        public override void Update(GameTime gameTime)
        {
            if (MM25DGame.Instance.PhysicsSystem == null)
            {
                MM25DGame.Instance.Components.Remove(this);
                return;
            }

            // The shot is frozen while physics updates are paused.
            if (!MM25DGame.Instance.UpdatePhysics) return;

            _lifeTime += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer * Speed;

            // AdditionalGravity is applied per frame rather than per second, scaled by the square
            // of speedPlayer times Speed. The world gravity on the next line is scaled by the
            // elapsed seconds.
            _body.LinearVelocity -= new Vector3(0, AdditionalGravity, 0) * Globals.speedPlayer * Speed * Globals.speedPlayer * Speed;
            _body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * (float)(gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer * Speed) * Globals.speedPlayer * Speed;
            
            // A shot past its lifetime stays until it leaves the screen.
            if ((_lifeTime >= _maxLifeTime && !Onscreen) || _terminate) Remove();

            base.Update(gameTime);
        }
    }
}
