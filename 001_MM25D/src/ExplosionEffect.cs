/*
 * A timed visual effect made of one or more sprites on sphere bodies, used for explosions, dust,
 * splashes, hurt flashes and egg-shell pieces. The constructor uses the ExplosionType to set up
 * the sprites and the lifetime, and for some types velocities, collision rules or a Debris spawn.
 * It then registers the effect as a game component. Each Update while physics runs, the effect
 * pulls PipiEggShell pieces down and damages any player touching the first sprite's body. It
 * removes the sprites and itself once the lifetime is reached or a sprite reports no animation
 * sequence. ExplosionPlayer instead ends only when all its particles have left the camera view.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.CollisionTests;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities.Prefabs;
using MM25DContentLibBase;

namespace MM25D
{
    public class ExplosionEffect : GameComponent
    {
        /// <summary>
        /// _totalElapsed sums frame milliseconds over updates that ran with physics active;
        /// _maxLifeSpan is the total at which Update ends the effect.
        /// </summary>
        float _totalElapsed, _maxLifeSpan;
        Orientation _orientation;
        ExplosionType _expType;
        /// <summary>
        /// Milliseconds before a SasoreenuDust sprite starts its Sand sequence; the other types
        /// store this value but never read it.
        /// </summary>
        float _delay;
        /// <summary>
        /// Amount passed to a player's TakeDamage on contact; it stays 0 unless SetDamage is
        /// called.
        /// </summary>
        float damage;
        private List<SpriteObject> _sprites = new List<SpriteObject>();

        public enum ExplosionType
        {
            ExplosionA, ExplosionB, ExplosionC, ExplosionPlayer, ExplosionRobot, ExplosionDust, 
            ExplosionSplash, ExplosionAsteroid, RobotHurt, RobotHurtSmall, SasoreenuDust, HoverDust,
            /// <summary>
            /// LARGE has the same value as ExplosionRobot, so passing LARGE takes the
            /// ExplosionRobot branch of the constructor.
            /// </summary>
            PipiEggShell, Wahwee5Explosion, LARGE = ExplosionRobot
        };

        /// <summary>
        /// Returns the field itself, so changes a caller makes to the list change what Update and
        /// Remove act on.
        /// </summary>
        public List<SpriteObject> GetSprites()
        {
            return _sprites;
        }

        /// <summary>
        /// Hides and removes every sprite before unregistering the component, so no sprite is left
        /// behind once Update stops running. Update calls this only on the ExplosionPlayer path.
        /// </summary>
        public void Remove()
        {
            for (int i = 0; i < this._sprites.Count; i++)
            {
                _sprites[i].Visible = false;
                this._sprites[i].Remove();
            }
            MM25DGame.Instance.Components.Remove(this);
        }

        public void SetDamage(float d)
        {
            damage = d;
        }

        /// <summary>
        /// The effect registers itself with the game components at the end of the constructor, so
        /// constructing it is enough to start it; SetDamage can be called afterwards to give it
        /// damage.
        /// </summary>
        public ExplosionEffect(Vector3 position, ExplosionType explosiontype, Orientation orientation, float delay = 0f)
            : base(MM25DGame.Instance)
        {
            _delay = delay;
            _expType = explosiontype;
            _orientation = orientation;
            switch (explosiontype)
            {
                case ExplosionType.ExplosionA:
                    {
                        // The sphere sits 13 units below the given point with radius 5; it is
                        // added to physics with gravity off and put in the enemy-explosion
                        // collision group.
                        Sphere sphere = new Sphere(position + Vector3.Down * 13f, 5f);
                        MM25DGame.Instance.PhysicsSystem.Add(sphere);
                        sphere.IsAffectedByGravity = false;
                        sphere.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EnemyExplosion;
                        SpriteObject explosionSprite = new SpriteObject(sphere);
                        if (_orientation == Orientation.DEPTH)
                        {
                            explosionSprite.RotateZ = true;
                        }
                        // CenterOffsetY is set to 15 here and to 2 after the animation is chosen;
                        // the later value is the one that takes effect.
                        explosionSprite.CenterOffsetY = 15f;
                        explosionSprite.TextureResizeFactor = 0.25f;
                        explosionSprite.AnimationSet = Globals.AnimationSets["explosionA"];
                        explosionSprite.setAnimationSequence("Default", false, 0, 0f, -1, false);
                        // Lifetimes written as a value minus GameTick end that much sooner. Update
                        // also requires the total to exceed one GameTick, so the effect always
                        // outlasts the first tick even if this difference is tiny or negative.
                        _maxLifeSpan = 283f - MM25DGame.GameTick;
                        _sprites.Add(explosionSprite);
                        explosionSprite.CenterOffsetY = 2f;
                    }
                    break;
                case ExplosionType.ExplosionC:
                    {
                        // Same setup as ExplosionA, but placed 3 units above the point with radius
                        // 8 and playing the WBomb sequence.
                        Sphere sphere = new Sphere(position + Vector3.Up * 3f, 8f);
                        MM25DGame.Instance.PhysicsSystem.Add(sphere);
                        sphere.IsAffectedByGravity = false;
                        sphere.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EnemyExplosion;
                        SpriteObject explosionSprite = new SpriteObject(sphere);
                        if (_orientation == Orientation.DEPTH)
                        {
                            explosionSprite.RotateZ = true;
                        }
                        explosionSprite.CenterOffsetY = 15f;
                        explosionSprite.TextureResizeFactor = 0.25f;
                        explosionSprite.AnimationSet = Globals.AnimationSets["explosionA"];
                        explosionSprite.setAnimationSequence("WBomb", false, 0, 0f, -1, false);
                        _maxLifeSpan = 283f - MM25DGame.GameTick;
                        explosionSprite.CenterOffsetY = 2f;
                        _sprites.Add(explosionSprite);
                    }
                    break;
                case ExplosionType.PipiEggShell:
                    {
                        Sphere sphere1, sphere2;
                        // Both shells start at the explosion point, because both offsets stay zero
                        // in either orientation.
                        Vector3 pos1 = new Vector3(0, 0, 0);
                        Vector3 pos2 = new Vector3(0, 0, 0);
                        if (_orientation == Orientation.HORIZONTAL)
                        {
                            pos1.Z = 0;
                            pos2.Z = 0;
                        }
                        else
                        {
                            pos1.X = 0;
                            pos2.X = 0;
                        }
                        sphere1 = new Sphere(position + pos1, 10f);
                        sphere2 = new Sphere(position + pos2, 10f);
                        MM25DGame.Instance.PhysicsSystem.Add(sphere1);
                        MM25DGame.Instance.PhysicsSystem.Add(sphere2);
                        sphere1.CollisionInformation.CollisionRules.Personal = CollisionRule.NoNarrowPhaseUpdate;
                        sphere2.CollisionInformation.CollisionRules.Personal = CollisionRule.NoNarrowPhaseUpdate;
                        SpriteObject spriteObject1 = new SpriteObject(sphere1);
                        if (_orientation == Orientation.DEPTH)
                        {
                            spriteObject1.RotateZ = true;
                        }
                        spriteObject1.CenterOffsetY = -10f;
                        spriteObject1.TextureResizeFactor = 0.3f;
                        spriteObject1.AnimationSet = Globals.AnimationSets["PipiEggShell"];
                        spriteObject1.setAnimationSequence("Default", false, 0, 0f, -1, false);
                        SpriteObject spriteObject2 = new SpriteObject(sphere2);
                        if (_orientation == Orientation.DEPTH)
                        {
                            spriteObject2.RotateZ = true;
                        }
                        spriteObject2.CenterOffsetY = -10f;
                        // Only the second shell is mirrored, so the two pieces face opposite ways.
                        spriteObject2.MirrorHz = true;
                        spriteObject2.TextureResizeFactor = 0.3f;
                        spriteObject2.AnimationSet = Globals.AnimationSets["PipiEggShell"];
                        spriteObject2.setAnimationSequence("Default", false, 0, 0f, -1, false);

                        float fXVel = 60f;
                        float fYVel = 200f;
                        // When the orientation's numeric value is 0, the shells split along X;
                        // otherwise they split along Z. One shell gets +60 and the other -60 on
                        // that axis, both rise at 200, and Update then pulls them down on every
                        // frame.
                        spriteObject2.Body.LinearVelocity = (int)orientation == 0 ? new Vector3(fXVel, fYVel, 0) : new Vector3(0, fYVel, fXVel);
                        spriteObject1.Body.LinearVelocity = (int)orientation == 0 ? new Vector3(-fXVel, fYVel, 0) : new Vector3(0, fYVel, -fXVel);

                        _maxLifeSpan = 1500 - MM25DGame.GameTick;
                        _sprites.Add(spriteObject1);
                        _sprites.Add(spriteObject2);
                    }
                    break;
                case ExplosionType.ExplosionB:
                    {
                        // From this case on, each branch creates its sphere inline and does not
                        // add it to the physics system itself.
                        SpriteObject explosionSprite = new SpriteObject(new Sphere(position, 10f));
                        if (_orientation == Orientation.DEPTH)
                        {
                            explosionSprite.RotateZ = true;
                        }
                        explosionSprite.CenterOffsetY = 15f;
                        explosionSprite.TextureResizeFactor = 0.25f;
                        explosionSprite.AnimationSet = Globals.AnimationSets["explosionA"];
                        explosionSprite.setAnimationSequence("Default", false, 0, 0f, -1, false);
                        _maxLifeSpan = 750 - MM25DGame.GameTick;
                        _sprites.Add(explosionSprite);
                    }
                    break;
                case ExplosionType.ExplosionRobot:
                    {
                        SpriteObject explosionSprite = new SpriteObject(new Sphere(position, 10f));
                        explosionSprite.CenterOffsetY = 0;
                        explosionSprite.TextureResizeFactor = 0.3f;
                        // If the animation set is missing, the constructor returns here: no sprite
                        // is stored and the component is never registered, so Update never runs
                        // for this effect.
                        if (Globals.AnimationSets == null || !Globals.AnimationSets.ContainsKey("RobotExplosion01"))
                        {
                            return;
                        }
                        explosionSprite.AnimationSet = Globals.AnimationSets["RobotExplosion01"];
                        explosionSprite.setAnimationSequence("Default", true, 0, 0f, -1, false);
                        if (_orientation == Orientation.DEPTH)
                        {
                            explosionSprite.RotateZ = true;
                        }
                        _maxLifeSpan = 750 - MM25DGame.GameTick;
                        _sprites.Add(explosionSprite);
                    }
                    break;
                case ExplosionType.ExplosionDust:
                    {
                        SpriteObject explosionSprite = new SpriteObject(new Sphere(position, 10f));
                        explosionSprite.CenterOffsetY = -20f;
                        explosionSprite.TextureResizeFactor = 0.1f;
                        explosionSprite.AnimationSet = Globals.AnimationSets["SlideDust"];
                        explosionSprite.setAnimationSequence("Dust", true, 0, 0f, -1, false);
                        if (_orientation == Orientation.DEPTH)
                        {
                            explosionSprite.RotateZ = true;
                        }
                        _maxLifeSpan = 450 - MM25DGame.GameTick;
                        _sprites.Add(explosionSprite);
                    }
                    break;
                case ExplosionType.HoverDust:
                    {
                        SpriteObject explosionSprite = new SpriteObject(new Sphere(position, 10f));
                        explosionSprite.CenterOffsetY = -20f;
                        explosionSprite.TextureResizeFactor = 0.3f;
                        explosionSprite.AnimationSet = Globals.AnimationSets["Hover"];
                        explosionSprite.setAnimationSequence("Smoke", true, 0, 0f, -1, false);
                        if (_orientation == Orientation.DEPTH)
                        {
                            explosionSprite.RotateZ = true;
                        }
                        _maxLifeSpan = 450 - MM25DGame.GameTick;
                        _sprites.Add(explosionSprite);
                    }
                    break;
                case ExplosionType.SasoreenuDust:
                    {
                        SpriteObject explosionSprite = new SpriteObject(new Sphere(position, 10f));
                        explosionSprite.CenterOffsetY = -20f;
                        explosionSprite.TextureResizeFactor = 0.3f;
                        explosionSprite.AnimationSet = Globals.AnimationSets["Sasoreenu"];
                        // With a nonzero delay the sprite starts without a sequence. Update starts
                        // Sand once the delay has passed, and its empty-sequence removal check
                        // skips this type, so the waiting sprite is not removed first.
                        if (_delay == 0f)
                        {
                            explosionSprite.setAnimationSequence("Sand", true, 0, 0f, -1, false);
                        }
                        if (_orientation == Orientation.DEPTH)
                        {
                            explosionSprite.RotateZ = true;
                        }
                        _maxLifeSpan = 450 - MM25DGame.GameTick;
                        _sprites.Add(explosionSprite);
                    }
                    break;
                case ExplosionType.ExplosionAsteroid:
                    {
                        SpriteObject explosionSprite = new SpriteObject(new Sphere(position, 10f));
                        explosionSprite.CenterOffsetY = -20f;
                        explosionSprite.TextureResizeFactor = 0.3f;
                        explosionSprite.AnimationSet = Globals.AnimationSets["AsteroidExplosion"];
                        explosionSprite.setAnimationSequence("Default", true, 0, 0f, -1, false);
                        if (_orientation == Orientation.DEPTH)
                        {
                            explosionSprite.RotateZ = true;
                        }
                        _maxLifeSpan = 450 - MM25DGame.GameTick;
                        _sprites.Add(explosionSprite);
                    }
                    break;
                case ExplosionType.RobotHurt:
                    {
                        SpriteObject explosionSprite = new SpriteObject(new Sphere(position, 10f));
                        explosionSprite.CenterOffsetY = -5f;
                        explosionSprite.TextureResizeFactor = 0.3f;
                        explosionSprite.AnimationSet = Globals.AnimationSets["Robot Hurt"];
                        explosionSprite.setAnimationSequence("RobotHurt", true, 0, 0f, -1, false);
                        if (_orientation == Orientation.DEPTH)
                        {
                            explosionSprite.RotateZ = true;
                        }
                        // RobotHurt and RobotHurtSmall use a fixed 500 ms without subtracting
                        // GameTick; RobotHurt is also the only type that starts a flicker on its
                        // sprite.
                        _maxLifeSpan = 500f;
                        explosionSprite.StartFlicker(1000f, 0.015f);
                        _sprites.Add(explosionSprite);
                    }
                    break;
                case ExplosionType.RobotHurtSmall:
                    {
                        SpriteObject explosionSprite = new SpriteObject(new Sphere(position, 10f));
                        explosionSprite.CenterOffsetY = -5f;
                        explosionSprite.TextureResizeFactor = 0.3f;
                        explosionSprite.AnimationSet = Globals.AnimationSets["Robot Hurt"];
                        explosionSprite.setAnimationSequence("RobotHurtSmall", true, 0, 0f, -1, false);
                        if (_orientation == Orientation.DEPTH)
                        {
                            explosionSprite.RotateZ = true;
                        }
                        _maxLifeSpan = 500f;
                        _sprites.Add(explosionSprite);
                    }
                    break;
                case ExplosionType.ExplosionSplash:
                    {
                        SpriteObject explosionSprite = new SpriteObject(new Sphere(position, 10f));
                        explosionSprite.CenterOffsetY = -0f;
                        explosionSprite.TextureResizeFactor = 0.3f;
                        explosionSprite.AnimationSet = Globals.AnimationSets["WaterSplash"];
                        explosionSprite.setAnimationSequence("Splash", true, 0, 0f, -1, false);
                        if (_orientation == Orientation.DEPTH)
                        {
                            explosionSprite.RotateZ = true;
                        }
                        _maxLifeSpan = 450 - MM25DGame.GameTick;
                        _sprites.Add(explosionSprite);
                    }
                    break;
                case ExplosionType.ExplosionPlayer:
                    {
                        // Twelve particles are spaced around a circle in 30-degree steps (TwoPi /
                        // 12). For i = 3 the angle is a quarter turn, so xPos = 1 and yPos = 0,
                        // and in horizontal mode the velocity is (50, 0, z·50), with z·50 between
                        // 0 and 12.5.
                        int particles = 12;
                        for (int i = 0; i < particles; i++)
                        {
                            Sphere sphere = new Sphere(position, 15f);
                            sphere.IsAffectedByGravity = false;
                            sphere.CollisionInformation.CollisionRules.Personal = CollisionRule.NoNarrowPhaseUpdate;
                            MM25DGame.Instance.PhysicsSystem.Add(sphere);
                            SpriteObject explosionSprite = new SpriteObject(sphere);
                            if (_orientation == Orientation.DEPTH)
                            {
                                explosionSprite.RotateZ = true;
                            }
                            explosionSprite.CenterOffsetY = 15f;
                            explosionSprite.TextureResizeFactor = 0.25f;
                            explosionSprite.AnimationSet = Globals.AnimationSets["RobotExplosion01"];
                            explosionSprite.setAnimationSequence("Default", false, 0, 0f, -1, true);
                            // Update returns before its lifetime check for ExplosionPlayer, so
                            // this value does not end the effect; the particles end by flying out
                            // of view.
                            _maxLifeSpan = 4f;
                            float xPos = (float)(Math.Sin(MathHelper.TwoPi / particles * i));
                            float yPos = (float)(Math.Cos(MathHelper.TwoPi / particles * i));
                            float zPos = (float)((Globals.Random.NextDouble() / 4));//Z velocity of particles... producing 3d effect
                            if (_orientation == Orientation.HORIZONTAL)
                            {
                                sphere.LinearVelocity = new Vector3(xPos, yPos, zPos) * 50;
                            }
                            else
                            {
                                // In depth mode the X and Z components are swapped, which lays the
                                // circle in the Y-Z plane and moves the random spread onto X.
                                sphere.LinearVelocity = new Vector3(zPos, yPos, xPos) * 50;
                            }
                            _sprites.Add(explosionSprite);
                        }
                    }
                    break;
                case ExplosionType.Wahwee5Explosion:
                    {
                    Sphere sphere = new Sphere(position + Vector3.Up * 3f, 8f);
                    MM25DGame.Instance.PhysicsSystem.Add(sphere);
                    sphere.IsAffectedByGravity = false;
                    sphere.CollisionInformation.CollisionRules.Personal = CollisionRule.NoNarrowPhaseUpdate;
                    sphere.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EnemyExplosion;
                    SpriteObject explosionSprite = new SpriteObject(sphere);
                    if (_orientation == Orientation.DEPTH)
                    {
                        explosionSprite.RotateZ = true;
                    }
                    explosionSprite.CenterOffsetY = 15f;
                    explosionSprite.TextureResizeFactor = 0.25f;
                    explosionSprite.AnimationSet = Globals.AnimationSets["explosionA"];
                    explosionSprite.setAnimationSequence("Default", false, 0, 0f, -1, false);
                    _maxLifeSpan = 283f - MM25DGame.GameTick;
                    explosionSprite.CenterOffsetY = 2f;
                    _sprites.Add(explosionSprite);
                    // Besides the blast sprite, this type spawns a Debris object. Its final
                    // position is the fixed point (1390, 225, 10), not the explosion point.
                    SpawnableParameters_Default debrisSpawnParameter = new SpawnableParameters_Default();
                    debrisSpawnParameter.ClassName = "Debris";
                    debrisSpawnParameter.Position = position;
                    debrisSpawnParameter.UniqueName = "deb";
                    debrisSpawnParameter.XAxisBounded = false;
                    debrisSpawnParameter.inverted = false;
                    debrisSpawnParameter.Position = new Vector3(1390f, 225f, 10f);
                    Debris debrisElectrod = new Debris();
                    debrisElectrod.Init(debrisSpawnParameter);

                    break;
                    }
            }
            // Registration with the game components is what makes Update run on each frame.
            MM25DGame.Instance.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            /* Physics: Pause/Unpause check */
            if (MM25DGame.Instance.UpdatePhysics == false)
            {
                return;
            }

            // ExplosionPlayer only checks visibility. Each particle whose 10-unit bounding sphere
            // lies wholly outside the camera frustum has its sprite removed. Once no particle is
            // inside or touching the view, Remove ends the whole effect. The branch then returns,
            // skipping the damage and lifetime steps.
            if (_expType == ExplosionType.ExplosionPlayer)
            {
                bool allRemoved = true;
                foreach (SpriteObject sprite in _sprites)
                {
                    BoundingSphere boundingSphere;
                    boundingSphere = new BoundingSphere();
                    boundingSphere.Center = sprite.Body.Position;
                    boundingSphere.Radius = 10f;
                    if (MM25DGame.Instance.Camera.BoundingFrustum.Contains(boundingSphere) == ContainmentType.Disjoint)
                    {
                        sprite.Remove();
                    }
                    else
                    {
                        allRemoved = false;
                    }
                }
                if (allRemoved)
                {
                    Remove();
                }
                return;
            }
            else if (_expType == ExplosionType.PipiEggShell)
            {
                foreach (SpriteObject sprite in _sprites)
                {
                    // Extra downward pull on the shells each frame: Y velocity drops by
                    // 10·speedPlayer², and gravity times the frame seconds times speedPlayer³ is
                    // added. With speedPlayer 1 and a 20 ms frame, that is -10 plus 0.02 × gravity
                    // per update.
                    sprite.Body.LinearVelocity -= Vector3.Up * 10f * Globals.speedPlayer * Globals.speedPlayer;
                    sprite.Body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity
              * Globals.speedPlayer * ((float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer) * Globals.speedPlayer;
                }
            }

            // Only the first sprite's body is checked for contact. For each pair in which either
            // side is in the Player group, the side that is not this body is taken as the
            // candidate, and pairs whose other side is not an entity collidable are skipped.
            foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler casted in _sprites[0].Body.CollisionInformation.Pairs)
            {
                if (casted.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) ||
                    casted.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                {
                    EntityCollidable col = (ReferenceEquals(casted.BroadPhaseOverlap.EntryA, _sprites[0].Body.CollisionInformation) ? casted.BroadPhaseOverlap.EntryB : casted.BroadPhaseOverlap.EntryA) as Collidable as EntityCollidable;
                    if (col == null)
                    {
                        continue;
                    }
                    // A player is hit when its robot body's tag equals the touching entity's tag.
                    // This check runs on every update in which the pair still exists, so
                    // TakeDamage is called once per update rather than once per explosion.
                    for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                    {
                        if (MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(col.Entity.Tag))
                        {
                            MM25DGame.Instance.Players[i].Robot.TakeDamage(damageID.EXPLOSION, damage);
                        }
                    }
                }
            }

            float elapsed = gameTime.ElapsedGameTime.Milliseconds;
            _totalElapsed += elapsed;
            // Both tests must pass. For example, RobotHurt ends on the first update where the
            // total reaches 500 ms, while a type with lifespan 450 - GameTick ends when the total
            // reaches that value, provided the total is also past one GameTick.
            if (_totalElapsed > MM25DGame.GameTick && _totalElapsed >= _maxLifeSpan)
            {
                foreach (SpriteObject sprite in _sprites)
                {
                    sprite.Remove();
                }
                MM25DGame.Instance.Components.Remove(this);
                return;
            }

            if (_expType == ExplosionType.SasoreenuDust)
            {
                // The delayed Sand sequence starts on the first update where the elapsed time
                // reaches _delay and no sequence is set yet; once it is set, this test fails, so
                // the sequence starts only once.
                if (_totalElapsed >= _delay && _sprites[0].GetAnimSequence().Equals(""))
                {
                    _sprites[0].setAnimationSequence("Sand", true, 0, 0f, -1, false);
                }
            }
            //checking if there is animation
            foreach (SpriteObject sprite in _sprites)
            {
                // For every type except SasoreenuDust, a sprite that reports no sequence name is
                // removed and the effect is unregistered, so Update stops running for it.
                if (sprite.GetAnimSequence().Equals(""))
                {
                    if (_expType != ExplosionType.SasoreenuDust)
                    {
                        sprite.Remove();
                        MM25DGame.Instance.Components.Remove(this);
                    }
                }
            }
        }
    }
}
