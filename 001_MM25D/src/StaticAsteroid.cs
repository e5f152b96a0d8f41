/*
 * Implements an asteroid enemy as a Robot: Init builds a 6-unit box in the NCEnemies group tagged
 * with this object, wraps it in a falling-animation sprite, pins its Z with a plane joint, and
 * registers body and component. Each Update kills it once life reaches zero, which drops a random
 * power-up, and scans its collision pairs. Touching anything in the Player group damages the
 * matching player and explodes it; touching a JetBomb explodes it and destroys the bomb. Explode
 * shows sound and effect only on screen and always ends in Remove.
 */
using System;
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Entities;
using MM25DContentLibBase;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionRuleManagement;
using static MM25D.CollisionDefinitions;

namespace MM25D
{
    public class StaticAsteroid : Robot
    {

        private Box _body;                      
        
        private float DISTTOSUBSTRACT = -5.75f;

        public StaticAsteroid()
        {
            _className = "StaticAsteroid";
            _life = 4.0f;
        }

        #region IEntity Members

        public override void Init(SpawnableParametersBase parameters)
        {
            _body = new Box(parameters.Position, 6f, 6f, 6f);
            _body.CollisionInformation.CollisionRules.Group = CollisionGroups.NCEnemies;
            // The tag lets other objects reach this asteroid through its body, as this class does
            // with players and JetBombs.
            _body.Tag = new EntityTag { Owner = this };

            UniqueName = parameters.UniqueName;
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = 0.0f;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Falling", false, 0, 0.0f, -1, true);
            // Constrains the body to the plane through its start position with normal Z, so it
            // keeps its initial Z.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }

            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            MM25DGame.Instance.Camera.BoundingFrustum.Contains(_sprite.Body.Position);

            if (_life <= 0.0f)
                Kill();

            foreach (CollidablePairHandler collidablepair in _body.CollisionInformation.Pairs)
            {
                // ec is the other side of the pair; the as-casts give null when that side is not
                // an entity collidable.
                EntityCollidable ec = (((collidablepair.BroadPhaseOverlap.EntryA == _body.CollisionInformation)
                    ? (collidablepair.BroadPhaseOverlap.EntryB) // body A was robot, so use body B
                    : (collidablepair.BroadPhaseOverlap.EntryA))) as Collidable as EntityCollidable;

                //watch for impact with player
                if (
                (collidablepair.BroadPhaseOverlap.EntryA.CollisionRules.Group).Equals(CollisionDefinitions.CollisionGroups.Player)
                || (collidablepair.BroadPhaseOverlap.EntryB.CollisionRules.Group).Equals(CollisionDefinitions.CollisionGroups.Player))
                {
                    //check to see if it's hit a player
                    for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                    {
                        // Matching body tags against ec means only the player actually touched
                        // takes the 4 damage.
                        if (MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(ec.Entity.Tag))
                        {
                            MM25DGame.Instance.Players[i].Robot.TakeDamage(damageID.ASTEROID, 4.0f);
                        }
                    }

                    // Explodes after any Player-group contact, whether or not a tag matched.
                    Explode();
                }

                //watch for impact with player shot    
                if (ec != null && ec.Entity.Tag is EntityTag && (ec.Entity.Tag as EntityTag).Owner is JetBomb)
                {
                    Explode();
                    ((ec.Entity.Tag as EntityTag).Owner as JetBomb).Destroy();
                }
            }//foreach (CollidablePairHandler collidablepair in _body.CollisionInformation.Pairs)


        }//public override void Update(GameTime gameTime)

        public override void Kill()
        {
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            base.Kill();
        }

        private void Explode()
        {
            if (Sprite.Onscreen)
            {
                AudioPlayer.PlaySfx("explosion_asteroid");               
                // The effect is placed 5.75 units below the body centre.
                ExplosionEffect e3 = new ExplosionEffect(_body.Position
								    + new Vector3(0.0f, DISTTOSUBSTRACT, 0.0f),
                                                     ExplosionEffect.ExplosionType.ExplosionAsteroid,
                                                     GetOrientation(),
                                                     0.0f);
            }
            Remove();
        }

        #endregion

        #region IGameComponet Members

        public override void Remove()
        {
            _sprite.Remove();
            // The body leaves the physics space only if the space still holds it.
            if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(_body))
            {
                MM25DGame.Instance.PhysicsSystem.Remove(_body);
            }
            MM25DGame.Instance.Components.Remove(this);
            // Disabling stops the game from calling Update on this component.
            this.Enabled = false;
        }

        #endregion
    }
}
