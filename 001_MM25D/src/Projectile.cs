/*
 * Base class for weapon projectiles. The physics body has gravity off, is registered with the
 * physics system and is tagged as a WeaponProjectile, and its contact events drive all hit
 * handling. Each new contact is sorted by the collision groups of both sides: player shots damage
 * enemies, enemy shots damage the player, stage blocks may break, and blocked hits send the shot
 * through hitInvincible, which turns it into falling debris in the DisposedWeapons group. Contact
 * rules only mark state such as _terminate. Update then removes the shot when its owner's plane
 * changes, when it stops being visible, or when a spent charged buster shot must go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using System.Collections;

namespace MM25D
{
    //Proyectiles del jugador
    //Todos los proyectiles derivan de este

    public abstract class Projectile : SpriteObject
    {
        #region fields
        /// <summary>
        /// Physics body of the shot; added to the physics system in the constructor and taken out
        /// again in Remove.
        /// </summary>
        protected BEPUphysics.Entities.Entity _body;

        //Proyectil que no se detiene al chocar contra algun obstaculo
        protected bool pierces;

        /// <summary>
        /// When true, a non-piercing shot whose hit leaves an enemy's returned life at exactly 0 is
        /// kept alive instead of spent; the full condition is at the end of the enemy-hit branch.
        /// </summary>
        public bool DoNotDestroyIfKills;

        //Tiempo desde su creacion
        protected float _lifeTime;
        /// <summary>
        /// Margin hitInvincible leaves below _maxLifeTime: with the defaults a bounced shot gets
        /// lifeTime 5 - 1 = 4.
        /// </summary>
        private float timetodissapear = 1;
        //Es proyectil del jugador
        protected bool _player;

        /// <summary>
        /// Damage passed to TakeDamage on real hits; also subtracted from a destroyable space
        /// block's remaining extra.
        /// </summary>
        protected float _damage=1;
        /// <summary>
        /// Backs isActive; cleared by hitInvincible and Remove, and several contact rules only
        /// apply while it is set.
        /// </summary>
        protected bool _active = true;

        /// <summary>
        /// When false, a non-piercing shot survives hitting an enemy or the player; hitInvincible
        /// forces it back to true.
        /// </summary>
        public bool GetsDestroyed = true;   

        /// <summary>
        /// Set by contact rules to mark the shot as spent; while set, the enemy-hit and space-block
        /// branches deal no more damage.
        /// </summary>
        protected bool _terminate = false;

        //bool para dar la vuelta si choca a un enemigo invencible
        protected bool _invCollition;

        /// <summary>
        /// Damage kind handed to every TakeDamage call this shot makes.
        /// </summary>
        protected damageID _did;

        protected float _maxLifeTime = 5;

        protected Vector3 _flyDirection = Vector3.Zero;
        protected float speed =10;

        protected float _dist, _distX, _distY;

        /// <summary>
        /// Milliseconds accumulated in Update; never reset here, so once it reaches 1000 the plane
        /// check runs on every later frame.
        /// </summary>
        private float _elapsed;

        /// <summary>
        /// Robot that fired the shot; Update compares its orientation with the shot's axis, and the
        /// friendly-fire rule never damages it.
        /// </summary>
        protected Robot owner;

        /// <summary>
        /// Robots already damaged by this shot, so a shot touching the same robot over several
        /// contacts hurts it once (StarCrash excepted); cleared in Remove.
        /// </summary>
        protected ArrayList damagedRobots;

        #endregion
        #region interface

        /// <summary>
        /// Puts the body in the Weapons group, which the contact rules treat as a player shot; they
        /// treat EWeapons or EDWeapons bodies as enemy shots.
        /// </summary>
        public Projectile(BEPUphysics.Entities.Entity body, damageID did,bool ZAxis, Robot owner)
            : base(body)           
        {
            damagedRobots = new ArrayList();
            this.owner = owner;
            // Keeps the shot from culling until its first Update, which clears this for most
            // types.
            AlwaysVisible = true;
            _body = body;
            // Shots fly straight; hitInvincible turns gravity back on so a bounced shot falls.
            _body.IsAffectedByGravity = false;
            _did = did;
            // RotateZ marks a shot on the depth axis; Update compares it with the owner's
            // orientation, and explosions use it to pick their orientation.
            RotateZ = ZAxis;

            // Remove takes the body out of the physics system again.
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Weapons;

            //Ayuda al colisionador a saber de la hablidad de ciertas clases de proyectiles de destruir proyectiles de enemigos
            body.CollisionInformation.Events.ContactCreated += new BEPUphysics.Collidables.Events.ContactCreatedEventHandler<BEPUphysics.Collidables.MobileCollidables.EntityCollidable>(Events_ContactCreated);

            // Owner set to this lets other handlers reach the projectile through the body's Tag;
            // Type WeaponProjectile keeps the enemy-hit branch from treating another shot as a
            // robot.
            EntityTag eg = new EntityTag();
            eg.Owner = this;
            eg.Type = EntityTag.EntityType.WeaponProjectile;
            Body.Tag = eg;
        }

        //Asignar proyectiles del jugador o proyectiles del enemigo
        private void Events_ContactCreated(BEPUphysics.Collidables.MobileCollidables.EntityCollidable sender, BEPUphysics.Collidables.Collidable other, BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair, BEPUphysics.CollisionTests.ContactData contact)
        {
            #region Collitions
            //Prototype Shield Protection
            if(other.CollisionRules.Group==CollisionDefinitions.CollisionGroups.ProtoShield
                && Body.CollisionInformation.CollisionRules.Group==CollisionDefinitions.CollisionGroups.EWeapons)
            {
                // Enemy shots that touch a ProtoShield are dropped here, so none of the damage
                // rules below run.
                return;
            }
            //Enemy weapons that are destroyed when touch other objects toggle off and are deleted from scene.
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.EDWeapons
                && Body.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Weapons
                && !pierces
     && !DoNotDestroyIfKills)
            {
                // A player shot meeting a destructible enemy shot is spent unless it pierces or is
                // marked DoNotDestroyIfKills; handling continues so later rules can still apply.
                _terminate = true;
            }

            // Contacts with RushCoil or RushJet are ignored entirely.
            if (other is BEPUphysics.Collidables.MobileCollidables.EntityCollidable
&& (other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity != null
&& (other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag is EntityTag
&& ((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner is Robot)
            {
                // Any other Robot owner falls through to the rules below.
                if (((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner is RushCoil
                   || ((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner is RushJet)
                    return;
            }
            //Player weapons that are destroyed when touch other objects toggle off and are deleted from scene.
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Weapons
                && Body.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.EDWeapons
                && !pierces
       && !DoNotDestroyIfKills)
            {
                // Mirror of the earlier rule, seen from a destructible enemy shot touching a
                // player shot.
                _terminate = true;
            }

            //Weapon will dissapear if it collides with invincible object and wont pierce if effect is active.
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.InvincibleEnemies
                && !pierces
                && !_terminate
                && _active)
            {
                // The invincible enemy gets a zero-damage TakeDamage call, then the shot bounces
                // and handling stops. The rule is skipped for piercing, already spent or inactive
                // shots.
                if ((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag != null
                    && ((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner is Robot)
                {
                    (((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot).TakeDamage(_did, 0);
                }
                hitInvincible();
                return;
            }
            #endregion
            // Every remaining rule needs an entity whose Tag is an EntityTag.
            if (other is BEPUphysics.Collidables.MobileCollidables.EntityCollidable)
                if ((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity != null
                    && (other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag is EntityTag)
                {
                    // Touching a DoubleButton spends the shot; handling continues.
                    if (((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Type == EntityTag.EntityType.DoubleButton)
                    {
                        _terminate=true;
                    }
                    // Player-group contacts from any shot: with Globals.FriendlyFire on, the
                    // touched robot takes damage unless it is the shooter.
                    if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                    {
                        if (other is BEPUphysics.Collidables.MobileCollidables.EntityCollidable
                            && (other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity != null
                            && (other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag != null)
                        {
                            // Body.Tag's owner is this projectile, not a robot, so it differs from
                            // the touched robot's owner; the shooter test follows.
                            if (Body.Tag!=null
                                &&(Body.Tag as EntityTag).Owner!=((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner
                                && Globals.FriendlyFire)
                            {
                                if ((((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot) == owner)
                                {
                                    return;
                                }
                                // Damage is dealt at most once per robot, but the shot is spent on
                                // every such contact.
                                if (!damagedRobots.Contains((((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot)))
                                {
                                    (((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot).TakeDamage(_did, _damage);
                                    damagedRobots.Add((((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot));
                                }
                                _terminate = true;
                            }
                        }
                    }
#region ENEMY COLITION
                    // A shot already bounced into DisposedWeapons is spent when it touches
                    // anything except invincible enemies, doors or enemy weapons.
                    if (other.CollisionRules.Group != CollisionDefinitions.CollisionGroups.InvincibleEnemies
    && other.CollisionRules.Group != CollisionDefinitions.CollisionGroups.Door)
                    {
                        if (other.CollisionRules.Group != CollisionDefinitions.CollisionGroups.EWeapons
                        && Body.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.DisposedWeapons)
                        {
                            _terminate = true;
                        }
                    }
                    #region hit enemy
                    
                    
                    // Enemy groups hit by a player Weapons shot; for a shot in another group this
                    // block does nothing.
                    if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.CEnemies ||
                        other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.NCEnemies ||
                        other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Springers
                        ||other.CollisionRules.Group==CollisionDefinitions.CollisionGroups.NABSEnemies)
                    {                        
                        if (Body.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Weapons)
                        {
                            if ((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag != null
                                && ((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner is Robot
                            )
                            {
                                    // Enemies whose sprite is not on screen cannot be hit; the
                                    // contact is dropped.
                                    if   ((((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot).Sprite != null
                                    && !(((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot).Sprite.Onscreen)
                                {
                                    return;
                                }
                                // Only living targets are hurt, and only by a shot not yet spent.
                                if ((((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot).Life>0
                                    && !_terminate)
                                {
                                // StarCrash may damage the same robot again on each contact; other
                                // shots hit each robot once.
                                if (!damagedRobots.Contains((((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot))
                                || this is StarCrash
                                )
                                {
                                    if (((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Type != EntityTag.EntityType.WeaponProjectile)
                                    {
                                        // TakeDamage returns the new life or -1; a -1 return or an
                                        // unchanged life counts as no damage. Example: oldLife 10,
                                        // Damage 1, return 9 plays the hit sound; a return of 10
                                        // or -1 bounces a non-piercing shot.
                                        float oldLife = (((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot).Life;
                                        float life = (((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot).TakeDamage(_did, Damage, other);
                                        // For a BombFlier the result only decides the sound, which
                                        // stays silent while it HasCloud, and the shot never
                                        // bounces here.
                                        BombFlier bomber = ((((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot) as BombFlier);
                                        if (bomber != null)
                                        {
                                            if (!bomber.HasCloud() && life != -1 && oldLife != life)
                                            {
                                                AudioPlayer.PlaySfx("damage_enemy");
                                            }
                                        }
                                        else
                                        {
                                            if (life != -1 && oldLife != life)
                                            {
                                                AudioPlayer.PlaySfx("damage_enemy");
                                            }
                                            else
                                            {
                                                if (!pierces)
                                                    hitInvincible();
                                            }
                                            // A -1 return bounces even a piercing shot, except
                                            // StarCrash.
                                            if (life == -1 && !(this is StarCrash))
                                            {
                                                hitInvincible();
                                            }
                                        }

                                        // The owner was already checked to be a Robot, so r is not
                                        // null and the robot is always recorded.
                                        Robot r = ((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot;
                                        if ((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag != null && (((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Type == EntityTag.EntityType.EnemyRobot || r != null))
                                        {
                                            damagedRobots.Add((((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot));
                                        }
                                        // Spent when (not piercing, GetsDestroyed, and not a
                                        // DoNotDestroyIfKills kill) or when a shot without
                                        // DoNotDestroyIfKills got life 0. Examples: piercing, flag
                                        // off, life 0 gives spent; non-piercing, flag on, life 0
                                        // gives kept; same shot, life 3 gives spent.
                                        if (!pierces && GetsDestroyed && (!DoNotDestroyIfKills || life != 0) || !DoNotDestroyIfKills&&(life == 0))
                                        {
                                            _terminate = true;
                                        }
                                    }
                                }
                                }
                            }
                            // Every enemy-group contact with a Weapons shot ends here, whether or
                            // not damage was dealt.
                            return;
                        }
                    }
                    #endregion
#endregion                        
#region destroy weapons themselves

                    // CEnemies contacts with a Weapons body have already returned above, so in
                    // practice only InvincibleEnemies and Door contacts enter this block.
                    if (Body.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Weapons)
                    {
                        if ((other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.CEnemies ||
                        other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.InvincibleEnemies
                        ) &&
                        Body.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Weapons
                        || other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.InvincibleEnemies
                        || other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door
                        )
                        {
                            // An active, non-piercing shot bounces: an invincible enemy first gets
                            // a zero-damage TakeDamage call, a door just bounces it.
                            if (isActive && !pierces && other.CollisionRules.Group != CollisionDefinitions.CollisionGroups.Door)
                            {
                                if ((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag != null
&& ((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner is Robot)
                                {
                                    (((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot).TakeDamage(_did,0);                                    
                                    hitInvincible();
                                }
                            }
                            else
                            if (isActive && !pierces && other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Door)
                            {                                
                                    hitInvincible(); 
                            }
                            else
                            if((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag != null
                                && ((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner is Robot                                
                                && !damagedRobots.Contains(((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot))
                            {
                                // Inactive or piercing shots instead deal full Damage once per
                                // robot; a -1 return bounces the shot.
                                float oldLife = (((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot).Life;
                                float life = (((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot).TakeDamage(_did, Damage);
                                
                                if (life != -1)
                                {
                                    AudioPlayer.PlaySfx("damage_enemy");
                                }
                                else 
                                {
                                    hitInvincible();                                    
                                }

                                if ((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag != null
                                    && (((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Type != EntityTag.EntityType.WeaponProjectile))
                                {
                                    // Recorded unless the touched entity is tagged as a
                                    // projectile.
                                    damagedRobots.Add((((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot));
                                }
                                //Destroy if weapon that disapears upon collision
                                if (!pierces)
                                {                                   
                                    _terminate = true;
                                }
                            }
                            // Whatever branch ran, a non-piercing shot ends bounced, and the
                            // contact stops here.
                            if (!pierces)
                            {
                                hitInvincible();
                            }
                            return;
                        }

                        //Solid wall reached- destroys projectile
                        #region REACHED SOLID                        
                        if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                        {
                            // Stage blocks react by tag type: destroyable blocks only to
                            // LaserTridentProjectile, undestroyable blocks bounce every shot but
                            // SearchSnake, and space blocks lose hit points.
                            BEPUphysics.Collidables.MobileCollidables.EntityCollidable bmmc = other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable;
                            if (bmmc != null)
                            {
                                BEPUphysics.Entities.Entity bemm = bmmc.Entity;
                                if (bemm != null && bemm.Tag != null && bemm.Tag is EntityTag)
                                {
                                    EntityTag em = bemm.Tag as EntityTag;
                                    // LaserTrident removes the block and shows an explosion,
                                    // playing the sound only if the block was still visible; the
                                    // shot is not spent by this.
                                    if (em.Type == EntityTag.EntityType.DestroyableBlock && this is LaserTridentProjectile)
                                    {
                                        if ((em.Owner as MeshObject).ShouldBeVisible)
                                            AudioPlayer.PlaySfx("damage_enemy");
                                        (em.Owner as MeshObject).Remove();
                                        (em.Owner as MeshObject).ShouldBeVisible = false;
                                        new ExplosionEffect(bemm.Position, ExplosionEffect.ExplosionType.ExplosionRobot, RotateZ ? Orientation.DEPTH : Orientation.LATERAL, 0f);
                                    }
                                    // SearchSnake passes through undestroyable blocks untouched;
                                    // any other shot bounces and stops.
                                    if (em.Type == EntityTag.EntityType.UnDestroyableBlock)
                                    {
                                        //Can't break
                                        if (this is SearchSnake)
                                        {

                                        }
                                        else
                                        {
                                            hitInvincible();
                                            return;
                                        }
                                    }
                                    if (em.Type == EntityTag.EntityType.DestroyableSpaceBlock)
                                    {
                                        // A spent shot deals no more block damage, so several
                                        // contacts from one shot wear the block down once.
                                        if (_terminate)
                                            return;
                                        // em.extra holds the block's remaining hit points as a
                                        // float. Example: extra 3 and Damage 1 leave 2; the third
                                        // such hit brings it to 0 and destroys the block.
                                        em.extra = (float)em.extra - Damage;
                                        //Se destruye una vez que su daño neto causado por proyectiles sea mayor o igua a 0
                                        (em.Owner as MeshObject).DissapearOneFrame();
                                        AudioPlayer.PlaySfx("damage_enemy");
                                        if ((float)em.extra <= 0)
                                        {
                                            (em.Owner as MeshObject).OnWahweeDestroy();
                                            (em.Owner as MeshObject).Remove();
                                            //Estupida efecto especial para los wahweehouse blows
                                            if ((em.Owner as MeshObject).Mesh.Name.Contains("wahwee"))
                                            {
                                                // Blocks whose mesh name contains "wahwee" get a
                                                // different explosion raised 5 units, plus an
                                                // explosion sound.
                                                new ExplosionEffect(bemm.Position + new Vector3(0,5,0), ExplosionEffect.ExplosionType.ExplosionB, RotateZ ? Orientation.DEPTH : Orientation.LATERAL, 0f);
                                                AudioPlayer.PlaySfx("explosion_a");
                                            }
                                            else
                                                new ExplosionEffect(bemm.Position, ExplosionEffect.ExplosionType.ExplosionRobot, RotateZ ? Orientation.DEPTH : Orientation.LATERAL, 0f);
                                        }
                                        // The shot is spent after every hit on a space block,
                                        // destroyed or not.
                                        _terminate = true;
                                        
                                    }
                                    
                                }
                            }
                        }
                        #endregion                        
                    }
#endregion
#region DAMAGE PLAYER
                    // Enemy shots (EWeapons or EDWeapons) damage the touched player robot by
                    // _damage and are spent unless they pierce or have GetsDestroyed off.
                    if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                    {
                        //Armas del enemigo
                        if (Body.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.EWeapons
                            || Body.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.EDWeapons)
                        {
                            if (other is BEPUphysics.Collidables.MobileCollidables.EntityCollidable
                                && (other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity != null
                                && (other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag != null)
                                (((other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable).Entity.Tag as EntityTag).Owner as Robot).TakeDamage(_did, _damage);
                            if (!pierces && GetsDestroyed)
                                _terminate = true;
                            return;

                        }
                    }
                }
                #endregion
        }

        /// <summary>
        /// Each frame: plane check, removal of spent charged shots, time-field effects from
        /// Water-group pairs, visibility culling, then the base update.
        /// </summary>
        public override void Update(GameTime gameTime)
        {

            _elapsed += gameTime.ElapsedGameTime.Milliseconds;

            // After a second, a shot on a different plane from its owner is removed: lateral shots
            // when the owner turns to DEPTH, depth shots when it turns to LATERAL.
            if (_elapsed >= 1000)
            {
                if (owner != null && (!RotateZ && owner.GetOrientation() == Orientation.DEPTH ||
                   (RotateZ && owner.GetOrientation() == Orientation.LATERAL)))
                {
                    Remove();
                    return;
                }
            }
            if (_terminate || !isActive)
            {
                // Only the two charged MegaBuster shots are removed as soon as they are spent or
                // inactive; other shots keep flying or falling.
                if (this is MegaBusterChargedShotMaxProjectile
                    || this is MegaBusterChargedShotMidProjectile)
                {
                    Remove();
                    return;
                }
            }
            foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler cp in Body.CollisionInformation.Pairs)
            {
                // Only pairs where one side is in the Water group are checked; the other side is
                // read as a time field.
                if (!cp.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Water)
                && !cp.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Water))
                    continue;
                BEPUphysics.Collidables.MobileCollidables.EntityCollidable mmc = ((cp.BroadPhaseOverlap.EntryA != Body.CollisionInformation) ? cp.BroadPhaseOverlap.EntryA : cp.BroadPhaseOverlap.EntryB) as BEPUphysics.Collidables.MobileCollidables.EntityCollidable;
                if ((mmc.Entity.Tag as EntityTag).Type == EntityTag.EntityType.Time
                    && (mmc.Entity.Tag as EntityTag).Owner is MeshObject)
                {
                    string meshName = ((mmc.Entity.Tag as EntityTag).Owner as MeshObject).Mesh.Name;

                    // The character just before the last underscore of the mesh name picks the
                    // effect, e.g. "..0_x" gives 0 (speed cut to a fifth) and "..1_x" gives 1
                    // (speed doubled); other digits do nothing, and a non-digit makes short.Parse
                    // throw.
                    switch (short.Parse(meshName.Substring(meshName.LastIndexOf('_') - 1, 1)))
                    {
                        //TimeSlow
                        case 0:
                            Body.LinearVelocity *= .2f;
                            break;
                        //TimeResume
                        case 1:
                            Body.LinearVelocity *= 2f;
                            break;
                    }
                }
            }
            // All but the listed types lose the AlwaysVisible flag set by the constructor on their
            // first frame.
            if (!(this is PharaohSphere)
                && !(this is StarCrash)
                && !(this is QuickManProjectile)
                && !(this is WilyCapsuleProjectile)
                && !(this is ShotmanProjectile)
                && !(this is WMProjectile3))
                AlwaysVisible = false;

            // A shot that is no longer Visible is removed, and base.Update still runs this frame.
            if (!Visible)
            {
                Remove();
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Remove the oprojectile by taking it out the game
        /// </summary>
        public override void Remove()
        {
            // The physics system may be gone or the body already removed, so both are checked
            // first.
            if (MM25DGame.Instance.PhysicsSystem != null
                && MM25DGame.Instance.PhysicsSystem.Entities.Contains(_body))
                MM25DGame.Instance.PhysicsSystem.Remove(_body);

            damagedRobots.Clear();

            base.Remove();

            // Marked inactive after base.Remove, so rules that need isActive stop applying.
            isActive = false;
        }

        /// <summary>
        /// Turns the shot into debris that flies back and falls; callers usually return right
        /// after.
        /// </summary>
        public void hitInvincible()
        {
            // MummiraProjectile skips the bounce and is only deactivated and spent.
            if (this is MummiraProjectile)
            {
                isActive = false;
                _terminate = true;
                return;
            }   
            //Balada buster
            if (!(this is Weapons.BalladeBusterProjectile))
            {
                AudioPlayer.PlaySfx("bullet_bounce");
            }
            isActive = false;            
            // With the defaults lifeTime becomes 5 - 1 = 4.
            lifeTime = _maxLifeTime - timetodissapear;
            // The body becomes dynamic with mass 10 so the physics step, gravity included, moves
            // it.
            _body.BecomeDynamic(10f);
            pierces = false;
            GetsDestroyed = true;
            _body.IsAffectedByGravity = true;
            // Reverses along FlyDirection and adds a downward push, e.g. FlyDirection (1,0,0)
            // gives velocity (-20,-10,0).
            Body.LinearVelocity = -FlyDirection * 20 + new Vector3(0, -10, 0);
            // Leaving the Weapons group takes the shot out of the rules that require it, and the
            // DisposedWeapons rule spends it on its next tagged contact.
            Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.DisposedWeapons;
        }
        /// <summary>
        /// Halve and double the body's velocity, so StartTimeSlow followed by StopTimeSlow restores
        /// the speed.
        /// </summary>
        public virtual void StartTimeSlow() { if (_body != null) { _body.LinearVelocity *= .5f; } }
        public virtual void StopTimeSlow() { if (_body != null) { _body.LinearVelocity *= 2f; } }
        #endregion

        /// <summary>
        /// True once the shot is no longer among the game's components.
        /// </summary>
        public bool IsDestroyed { get { return !Game.Components.Contains(this); } }

        public bool Pierces { get { return pierces; } }
        public float Damage { get { return _damage; } set { _damage = value; } }
        public bool isActive { get { return _active; } set { _active = value; } }
        public float lifeTime { get { return _lifeTime; } set { _lifeTime = value; } }
        public bool Player { get { return _player; } }
        public bool Terminate { get { return _terminate; } set { _terminate = value; } }
        public Vector3 FlyDirection { get { return _flyDirection; } set { _flyDirection = value; } }

        /// <summary>
        /// Each subclass launches itself from Position along Direction.
        /// </summary>
        public abstract void Shoot(Vector3 Position, Vector3 Direction);



    }
}
