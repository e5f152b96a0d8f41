/*
 * Spawns a falling box-shaped enemy that moves at a fixed speed, damages player robots it overlaps
 * and blows up when it meets a MeshObject-owned entity. Init builds the physics box, the sprite
 * and a plane joint, and picks a random downward direction. It then registers the object with both
 * the physics space and the game's component list, which makes Update run every frame. Update ages
 * the object against a scaled three-second lifetime, re-applies the stored velocity and scans the
 * body's collision pairs for players and meshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Collidables;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities;
using BEPUphysics.CollisionRuleManagement;
using MM25DContentLibBase;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionTests;

namespace MM25D.StageObjects
{
    public class Asteroid : Robot
    {
        BEPUphysics.Entities.Prefabs.Box _body;
        float elapsedtime = 0;
        /// <summary>
        /// Lifetime in milliseconds of scaled time: Update adds frame milliseconds times
        /// Globals.speedPlayer, so at a factor of 1 the asteroid is disposed after about three
        /// seconds.
        /// </summary>
        float lifetime = 3000;
        /// <summary>
        /// Direction and speed are chosen once in Init, and Update multiplies this by the speed
        /// factor every frame instead of letting physics change it.
        /// </summary>
        Vector3 LinearVelocity;
        float FALLINGSPEED = 120;
        public Asteroid()
        {
            // The class name is also the key into Globals.AnimationSets in Init, so it must be set
            // before Init runs.
            this._className = "Asteroid";
            _life = 1f;
        }
        #region IActivatable Members

        public override void Init(SpawnableParametersBase parameters)
        {
            _body = new Box(parameters.Position,6,6,6);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;

            EntityTag t = new EntityTag();
            t.Owner = this;
            _body.Tag = t;

            this.UniqueName = parameters.UniqueName;            
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = 0f;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Falling",false,0,0,-1,true);
            // Pins the body to a plane whose normal points along Z and passes through the spawn
            // point, anchored to the world rather than to a second entity.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            //we create a random vector that hits the ground.
            float layer = new Random().Next(0, 100);//random between 0 and 100 
            // Next(0, 100) yields 0..99, so after the shift and division the value lies in
            // -1..0.98. The same value feeds both X and Z, so the two horizontal components are
            // always equal.
            layer -= 50;
            layer /= 50; // This gives a random value between -1 and 1
            LinearVelocity = new Vector3(layer,-0.8f,layer)*Globals.speedPlayer;
            // Normalizing removes the speedPlayer magnitude and keeps only the direction. A roll
            // of 75 gives 0.5, and (0.5, -0.8, 0.5) normalizes to about (0.468, -0.749, 0.468),
            // which times 120 is about (56.2, -89.9, 56.2).
            LinearVelocity.Normalize();            
            LinearVelocity *= FALLINGSPEED;
            // Zeroing one horizontal component keeps the motion in one plane, and the speed then
            // drops below 120: the example above becomes (0, -89.9, 56.2).
            if(parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
                LinearVelocity.X = 0;
                _body.LinearVelocity = LinearVelocity;
            }
            else
            {
                LinearVelocity.Z = 0;
                _body.LinearVelocity = LinearVelocity;
            }
            
            MM25DGame.Instance.PhysicsSystem.Add(_body);

            MM25DGame.Instance.Components.Add(this);
        }
        #endregion

        public override void Update(GameTime gameTime)
        {
            elapsedtime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            if (elapsedtime >= lifetime)
            {
                this.Dispose();
            }
            base.Update(gameTime);
            // Re-applied every frame, so gravity or collisions do not bend the path, and a speed
            // factor of 0.5 halves the fall speed.
            _body.LinearVelocity = LinearVelocity * Globals.speedPlayer;

            MM25DGame.Instance.Camera.BoundingFrustum.Contains(_sprite.Body.Position);

            if (_life <= 0)
            {
                Kill();
            }

            // Walks every pair the body has on each frame, so a player who stays overlapped takes
            // damage again on every frame the pair persists.
            foreach (CollidablePairHandler c in _body.CollisionInformation.Pairs)
            {
                // Picks whichever broad-phase entry is not the asteroid's own collidable as the
                // other party.
                EntityCollidable other = ((c.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? c.BroadPhaseOverlap.EntryB : c.BroadPhaseOverlap.EntryA) as Collidable) as EntityCollidable;
                Collidable me = ((c.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? c.BroadPhaseOverlap.EntryA : c.BroadPhaseOverlap.EntryB) as Collidable);
                // If either entry is in the Player group, players are matched by comparing their
                // body tag with the other entity's tag, and each match takes 4 damage.
                if (c.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) || c.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) )
                {
                    for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                    {
                        if (MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(other.Entity.Tag))
                        {
                            MM25DGame.Instance.Players[i].Robot.TakeDamage(damageID.PARASYU, 4);
                        }
                    }
                }
                if (other.Entity.Tag is EntityTag && (other.Entity.Tag as EntityTag).Owner is MeshObject)
                {
                    Explode();
                }

            }
        }

        public override void Kill()
        {
            base.Kill();
        }
        void Explode()
        {
            // The sound and the effect play only while the sprite is on screen, but the asteroid
            // is removed either way.
            if (Sprite.Onscreen)
            {
                AudioPlayer.PlaySfx("explosion_asteroid");
                new ExplosionEffect(_body.Position, ExplosionEffect.ExplosionType.ExplosionAsteroid, GetOrientation(),0);
            }
            Remove();
        }
        public override void Remove()
        {
            _sprite.Remove();
            base.Remove();
        }
    }

}
