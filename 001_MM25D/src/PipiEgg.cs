/*
 * Egg enemy that falls under its own scaled gravity and bursts into eight Copipi. It is set up
 * through the position-based Init; the spawnable-parameters Init does nothing. Each Update applies
 * gravity by hand and damages any player it touches. It calls Explode when it touches a stage
 * block or a spike, or when its controller reports ground. Explode spawns the Copipi at the egg's
 * position with fixed angles and durations, shows a shell explosion and removes the egg. An egg
 * marked dropped is removed without bursting once its sprite is off screen.
 */
namespace MM25D {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    #region Using Statements
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using BEPUphysics;
    using BEPUphysics.Entities;
    using BEPUphysics.Collidables;
    using BEPUphysics.BroadPhaseEntries;
    using BEPUphysics.Collidables.MobileCollidables;
    using BEPUphysics.Constraints.TwoEntity.Joints;
    using BEPUphysics.Entities.Prefabs;
    using BEPUphysics.Materials;
    using BEPUphysics.CollisionShapes.ConvexShapes;
    using BEPUphysics.MathExtensions;
    using BEPUphysics.CollisionRuleManagement;
    using BEPUphysics.NarrowPhaseSystems.Pairs;
    #endregion

    public class PipiEgg : Robot {
        public PipiEgg()
            : base() {
            _className = "PipiEgg";
            _life = 1.0f;

            damageVal = 4.0f;

        }

        #region attributes 
        private Box _body;
        /// <summary>
        /// Used only to ask whether the egg is on the ground.
        /// </summary>
        private EnemyCharacterController _ecc;

        /// <summary>
        /// Never set in this class; when true, leaving the screen removes the egg in Update without
        /// a burst.
        /// </summary>
        public bool dropped = false;

        #endregion
        /// <summary>
        /// Takes damage from the specified ID. A tornado shot makes the egg go up.
        /// </summary>
        /// <param name="did">Damage identification.</param>
        /// <param name="damage">The amount of damage recieved.</param>
        public override float TakeDamage(damageID did, float damage) {
           

            if(did == damageID.TORNADOSHOT) {
                _sprite.CenterOffsetY = 42.0f;
                _sprite.Body.LinearVelocity = Vector3.Zero;
                IsGoingUp = true;
            }
            return base.TakeDamage(did, damage);
        }

        /// <summary>
        /// Init PipiEgg from spawnable parameters. Does nothing; use the position based Init instead.
        /// </summary>
        /// <param name="parameters">Spawnable parameters.</param>
        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters) {

            }

        /// <summary>
        /// Init PipiEgg at the given position.
        /// </summary>
        /// <param name="position">This is the actual location in world space  as Vector3</param>
        /// <param name="uniquename">Unique name identifier to execute scripts on</param>
        public void Init(Vector3 position, string uniquename, bool ZAxisBounded) {
            // Update subtracts AdditionalGravity from the velocity every frame, so a positive Y
            // value pulls the egg down.
            AdditionalGravity = new Vector3(0, 10f, 0);

            // Both activation distances are set to the largest float, so any distance compared
            // against them is smaller.
            XdistanceActivate = float.MaxValue;
              YdistanceActivate = float.MaxValue;


            // A 6-unit cube in the NCEnemies group, made dynamic with mass 10 so the physics
            // system moves it in response to contacts.
            _body = new Box(position, 6f, 6f, 6f);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;

            _body.BecomeDynamic(10.0f);

            MM25DGame.Instance.PhysicsSystem.Add(_body);

            //set its id
            UniqueName = uniquename; ;

            EntityTag entag = new EntityTag();
            entag.Owner = this;
            _body.Tag = entag;

            // A zero inverse inertia tensor means infinite rotational inertia, so contacts cannot
            // spin the box.
            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(
                0, 0, 0,
                0, 0, 0,
                0, 0, 0);

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -10;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets["Pipi"];
            _sprite.setAnimationSequence("Egg", false);

            _ecc = new EnemyCharacterController(_body, _sprite);

            MM25DGame.Instance.Components.Add(this);

            // Keeps a point of the body on the plane through its start position with normal +Z, so
            // the egg cannot drift in Z.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            // The flag reads the other way from Copipi's XAxisBounded: a false ZAxisBounded
            // selects the DEPTH orientation.
            if(!ZAxisBounded) {
                SetAxis(Orientation.DEPTH);
            }


        }

        public override void Update(GameTime gameTime) {
            // base.Update runs before every early return in this method.
            base.Update(gameTime);
            if(Sprite.Onscreen == false && dropped) {
                Remove();
                return;
            }
            //gravity setup
            _body.LinearVelocity -= (AdditionalGravity * Globals.speedPlayer * Globals.speedPlayer);
            // Together with the subtraction just above, two gravity terms apply. AdditionalGravity
            // times speedPlayer squared is applied per frame, with no frame time. World gravity is
            // scaled by frame seconds and by speedPlayer cubed. With speedPlayer 1 and a 1/60 s
            // frame, Y velocity loses 10 and gains one sixtieth of world gravity each frame.
            _body.LinearVelocity += MM25DGame.Instance.PhysicsSystem.ForceUpdater.Gravity * Globals.speedPlayer * (float)(gameTime.ElapsedGameTime.TotalSeconds * (double)Globals.speedPlayer * Globals.speedPlayer);
            _sprite.CenterOffsetY = 0;



            if(MoveUp()) {
                return;
            }
            // A killed egg returns here, so it neither damages players nor bursts in that frame.
            if(_life <= 0) {
                Kill();

                return;
            }


            // The first check that bursts the egg ends the update, so Explode runs at most once in
            // one frame.
            foreach(CollidablePairHandler pair in _body.CollisionInformation.Pairs) {
                //test with player

                if((pair.BroadPhaseOverlap.EntryA.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player) ||
                    (pair.BroadPhaseOverlap.EntryB.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)) {
                    // The player's collidable is whichever entry of the pair is not this egg's
                    // own.
                    Collidable collPlayer;

                    if(pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation) {
                        collPlayer = pair.BroadPhaseOverlap.EntryB as Collidable;
                    } else {
                        collPlayer = pair.BroadPhaseOverlap.EntryA as Collidable;

                    }

                    EntityCollidable player = collPlayer as EntityCollidable;


                    // Players are matched by comparing their robot body's tag with the touching
                    // entity's tag; a match takes 4 POTTON damage, and this contact alone does not
                    // burst the egg.
                    for(int i = 0; i < MM25DGame.Instance.Players.Count; i++) {

                        if(MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.
                           Equals(player.Entity.Tag)) {
                            MM25DGame.Instance.Players[i].Robot.TakeDamage(damageID.POTTON, 4);
                        }
                    }


                }






                //test with stage blocks envoking selfdestruct
                if((pair.BroadPhaseOverlap.EntryA.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock) ||
                    (pair.BroadPhaseOverlap.EntryB.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)) {
                    // Stage-block contact bursts the egg even when the same pair already damaged a
                    // player.
                    this.Explode();
                    return;
                }

                //test with spike blocks envoking selfdestruct
                Collidable collPotential;
                if(pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation) {
                    collPotential = pair.BroadPhaseOverlap.EntryB as Collidable;
                } else {
                    collPotential = pair.BroadPhaseOverlap.EntryA as Collidable;

                }

                // The as-cast gives null when the other entry is not an EntityCollidable, and such
                // entries are skipped.
                EntityCollidable spike = collPotential as EntityCollidable;
                // A spike is recognised by an EntityTag of type Spike on the other entity, not by
                // its collision group.
                if(spike != null && spike.Entity.Tag is EntityTag &&
                    ((EntityTag)spike.Entity.Tag).Type == EntityTag.EntityType.Spike) {
                    Explode();
                    return;
                }



            }//check with all collisions

            // Ground contact reported by the controller also bursts the egg; the IsRemoved check
            // skips an egg that is already removed.
            if(_ecc.OnGround() &&
                !IsRemoved()) {
                Explode();
            }
        }

        /// <summary>
        /// Each call passes an angle in degrees and a first-phase time in milliseconds.
        /// SpawnPipi(15, 500) flies at 15 degrees for 500 ms before turning toward the player,
        /// while SpawnPipi(45, 145) turns after only 145 ms.
        /// </summary>
        public void Explode() {



            //Copipis inherit position, orientation, etc

            SpawnPipi(15, 500);
            SpawnPipi(35, 430);
            SpawnPipi(45, 145);
            SpawnPipi(80, 500);
            SpawnPipi(100, 230);

            SpawnPipi(110, 360);
            SpawnPipi(170, 360);
            SpawnPipi(320, 145);

            // The shell effect is placed at the egg's body position in its current orientation,
            // and then the egg removes itself.
            new ExplosionEffect(_body.Position, ExplosionEffect.ExplosionType.PipiEggShell, GetOrientation(), 0.0f);
            this.Remove();

        }

        /// <summary>
        /// The index argument becomes the Copipi's ANGLE. No reference is kept, because Copipi.Init
        /// registers the new robot with the game's components.
        /// </summary>
        public void SpawnPipi(int index, float duration) {
            Copipi t = new Copipi(index, duration);

            MM25DContentLibBase.SpawnableParameters_Default spp = new
                 MM25DContentLibBase.SpawnableParameters_Default();
            spp.ClassName = "Copipi";
            // The child starts at the egg's position with the same movement inversion.
            spp.inverted = this.InvertMovement();
            spp.Position = _body.Position + new Vector3(0, 0, 0);
            spp.UniqueName = "Copipi";

            // XAxisBounded is true exactly when the egg is in DEPTH orientation, and Copipi.Init
            // turns that back into DEPTH, so the children fly in the egg's plane.
            spp.XAxisBounded = (GetOrientation() == Orientation.DEPTH ? true : false);

            t.Init(spp);
        }

    }
}
