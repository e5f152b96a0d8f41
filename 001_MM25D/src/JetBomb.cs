/*
 * Drives a flying enemy that holds a constant velocity against the camera's Right vector and
 * bursts into shrapnel. Init builds its physics box, sprite and plane joint, then registers the
 * robot with the physics system and the game components. Each Update deals contact damage, then
 * scans the body's collision pairs; touching a stage block or a player fires three fragments and
 * an explosion, then removes the bomb. Velocity is then reapplied, and once life reaches zero a
 * four-way diagonal burst fires before Kill, which also drops a random power-up. Destroy fires the
 * same four-way burst but ends with Remove, so no power-up drops.
 */
using System;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using MM25DContentLibBase;

namespace MM25D
{
    public class JetBomb : Robot
    {
        /// <summary>
        /// Box collider built in Init; its position is the origin of every fragment, and the sprite
        /// follows it.
        /// </summary>
        private Box _body;
        /// <summary>
        /// Units per second, reapplied every frame against the camera's Right vector.
        /// </summary>
        private float speed = 80;

        public JetBomb()
        {
            // Also the key into Globals.AnimationSets in Init.
            _className = "JetBomb";
            _life = 1;
            damageID = damageID.JETBOMB;
            damageVal = 6.0f;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            // A 9.5 by 8 by 9.5 box at the spawn position.
            _body = new Box(parameters.Position, 9.5f, 8f, 9.5f);
            _body.CollisionInformation.CollisionRules.Group = MM25D.CollisionDefinitions.CollisionGroups.CEnemies;
            UniqueName = parameters.UniqueName;
            _body.Tag = new EntityTag { Owner = this };

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -15;
            _sprite.TextureResizeFactor = 0.3f;

            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Fly", false);

            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.Components.Add(this);
             // With no second entity the joint binds the body to a world plane through the spawn
             // point with normal (0,0,1), holding it at its spawn Z.
             popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }
            setInvertMovement(parameters.inverted);

        }

        public override void Update(GameTime gameTime)
        {

            // MakeDamage runs before the pair scan, so it happens ahead of any Remove this frame.
            MakeDamage();

            
            // The loop breaks after Remove(), so touching a stage block and a player in the same
            // frame spawns the burst only once.
            foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair in _body.CollisionInformation.Pairs)
            {
                

                // Either entry of a pair may be this bomb's own collidable, so both entries are
                // tested for StageBlock.
                if (pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.StageBlock) || (pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.StageBlock)))
                {
                    JetBombFragment bomb;
                    // Fragments are not player-owned, take their axis flag from the bomb's current
                    // ignored axis, and name this robot as owner.
                    bomb = (new JetBombFragment(_body.Position, "Shrapnel_A", false, !CurrentIgnoredAxisISZ(), ((Robot)this)));
                    bomb.Shoot(_body.Position, Vector3.Down, 100f);
                    bomb = (new JetBombFragment(_body.Position, "Shrapnel_B", false, !CurrentIgnoredAxisISZ(), ((Robot)this)));
                    bomb.Shoot(_body.Position, Vector3.Up, 100f);
                    

                    bomb = (new JetBombFragment(_body.Position, "Shrapnel_C", false, !CurrentIgnoredAxisISZ(), ((Robot)this)));
                    // The third fragment flies along Camera.Right, opposite to the bomb's own
                    // travel.
                    bomb.Shoot(_body.Position, MM25DGame.Instance.Camera.Right(this), 100f);
                    new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionRobot, GetOrientation(),0.0f);
                    if (Sprite.Onscreen == true)
                    {
                        AudioPlayer.PlaySfx("damage_enemy");
                    }
                    // Remove rather than Kill, so a collision burst never drops a power-up.
                    Remove();
                    break;
                }
                // The nested tests skip a pair only when neither entry is a player; otherwise
                // control falls into the block below.
                if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                {
                    if (!pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                    {
                        continue;
                    }
                    
                }
                {
                    JetBombFragment bomb;
                    bomb = (new JetBombFragment(_body.Position, "Shrapnel_A", false, !CurrentIgnoredAxisISZ(), ((Robot)this)));
                    bomb.Shoot(_body.Position, Vector3.Down, 100f);
                    bomb = (new JetBombFragment(_body.Position, "Shrapnel_B", false, !CurrentIgnoredAxisISZ(), ((Robot)this)));
                    bomb.Shoot(_body.Position, Vector3.Up, 100f);
                    

                    bomb = (new JetBombFragment(_body.Position, "Shrapnel_C", false, !CurrentIgnoredAxisISZ(), ((Robot)this)));
                    bomb.Shoot(_body.Position, MM25DGame.Instance.Camera.Right(this), 100f);
                    new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionRobot, GetOrientation(), 0.0f);
                    if (Sprite.Onscreen == true)
                    {
                        AudioPlayer.PlaySfx("damage_enemy");
                    }
                    Remove();
                    break;
                }
                
            }


            // Overwritten every frame, so gravity and collision impulses never build up; with a
            // unit Right vector the bomb moves at exactly 80 units per second.
            _body.LinearVelocity = -MM25DGame.Instance.Camera.Right(this) * speed;

            if (_life <= 0)
                {
                    JetBombFragment bomb;
                    bomb = (new JetBombFragment(_body.Position, "Shrapnel_A", false, !CurrentIgnoredAxisISZ(), ((Robot)this)));
                    // Shoot does not normalize: if Right is (1,0,0), Down + Right is (1,-1,0) and
                    // the fragment moves at (100,-100,0), about 141 units per second.
                    bomb.Shoot(_body.Position, Vector3.Down + MM25DGame.Instance.Camera.Right(this), 100f);
                    bomb = (new JetBombFragment(_body.Position, "Shrapnel_B", false, !CurrentIgnoredAxisISZ(), ((Robot)this)));
                    bomb.Shoot(_body.Position, Vector3.Up + MM25DGame.Instance.Camera.Right(this), 100f);
                    

                    bomb = (new JetBombFragment(_body.Position, "Shrapnel_C", false, !CurrentIgnoredAxisISZ(), ((Robot)this)));
                    bomb.Shoot(_body.Position, Vector3.Down - MM25DGame.Instance.Camera.Right(this), 100f);
                    bomb = (new JetBombFragment(_body.Position, "Shrapnel_D", false, !CurrentIgnoredAxisISZ(), ((Robot)this)));
                    bomb.Shoot(_body.Position, Vector3.Up - MM25DGame.Instance.Camera.Right(this), 100f);
                    
                    new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionRobot, GetOrientation(), 0.0f);
                    
                    // This path plays no sound, and Kill drops a power-up.
                    Kill();
                }
                base.Update(gameTime);
        }

        public override void Kill()
        {
            // Drops a random power-up at the body, using the sprite's Z rotation, before the base
            // kill.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);
            base.Kill();
        }

        /// <summary>
        /// Four-way burst with sound that ends in Remove, so no power-up is dropped.
        /// </summary>
        public void Destroy()
        {
            JetBombFragment bomb;
            bomb = (new JetBombFragment(_body.Position, "Shrapnel_A", false, !CurrentIgnoredAxisISZ(), ((Robot)this)));
            bomb.Shoot(_body.Position, Vector3.Down + MM25DGame.Instance.Camera.Right(this), 100f);
            bomb = (new JetBombFragment(_body.Position, "Shrapnel_B", false, !CurrentIgnoredAxisISZ(), ((Robot)this)));
            bomb.Shoot(_body.Position, Vector3.Up + MM25DGame.Instance.Camera.Right(this), 100f);

            bomb = (new JetBombFragment(_body.Position, "Shrapnel_C", false, !CurrentIgnoredAxisISZ(), ((Robot)this)));
            bomb.Shoot(_body.Position, Vector3.Down - MM25DGame.Instance.Camera.Right(this), 100f);
            bomb = (new JetBombFragment(_body.Position, "Shrapnel_D", false, !CurrentIgnoredAxisISZ(), ((Robot)this)));
            bomb.Shoot(_body.Position, Vector3.Up - MM25DGame.Instance.Camera.Right(this), 100f);

            new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionRobot, GetOrientation(), 0.0f);
            if (Sprite.Onscreen == true)
            {
                AudioPlayer.PlaySfx("damage_enemy");
            }
            Remove();
        }

    }
}
