/*
 * Runs an enemy or player projectile that is launched in an arc, falls until it first lands, and
 * then crawls along the level. It moves along its launch direction, drops over ledges, climbs
 * walls and steps back onto their tops. The constructor builds a dynamic box, picks the collision
 * group and animation, and creates a ProjectileCharacterController that Update queries for ground,
 * wall and ceiling contact and for the last touched mesh. Shoot sets the launch velocity and
 * sprite mirroring. Update then works as a state machine over currentDir, gravity and
 * firstlanding, removing the projectile on pits, doors, spikes, lava, ceilings or loss of footing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using BEPUphysics;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.CollisionRuleManagement;
using static MM25D.CollisionDefinitions;
using BEPUphysics.MathExtensions;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.NarrowPhaseSystems.Pairs;




namespace MM25D
{
    public class SearchSnake : Projectile
    {
        private Vector3 startpos;

        /// <summary>
        /// Chooses which global speed factor scales the upward launch velocity in Shoot.
        /// </summary>
        bool isplayer = true;

        /// <summary>
        /// The horizontal crawl direction, possibly negated in Shoot; every descent or climb ends
        /// by restoring currentDir to it.
        /// </summary>
        Vector3 InitialDir;

        Vector3 endpos = Vector3.Zero;

        Vector3 gravity;

        ProjectileCharacterController ecc;

        /// <summary>
        /// Stays false until the first ground contact; until then Update returns before any crawl
        /// logic and before base.Update.
        /// </summary>
        bool firstlanding;

        /// <summary>
        /// The current movement step: Zero while airborne, InitialDir on a floor, Down while going
        /// over a ledge, Up while climbing a wall.
        /// </summary>
        Vector3 currentDir;

        Robot robot;
        /// <summary>
        /// Bounding box of the surface touched at the first landing.
        /// </summary>
        BoundingBox contactMesh;

        /// <summary>
        /// The base receives the box body, the damage id and the negation of the parent's
        /// CurrentIgnoredAxisISZ.
        /// </summary>
        public SearchSnake(Vector3 position, float init, bool player, Robot parent) : base(new Box(position, 8.0f, 8.0f, 8.0f),
        damageID.SEARCHSNAKE, !parent.CurrentIgnoredAxisISZ(), parent)
        {
            isplayer = player;
            robot = parent;
            // Mass 10 makes the box a dynamic body so the physics step moves it under velocity and
            // gravity.
            Body.BecomeDynamic(10.0f);
            
            if (!player)
            {
                // Enemy-fired snakes pierce, while player ones do not.
                this.pierces = true;
            }
            this.FullRotateZ = parent.Sprite.FullRotateZ;



            Body.IsAffectedByGravity = true;
            gravity = Vector3.Down;
            // The collision group separates enemy weapons from player weapons; enemy snakes also
            // get 4 damage.
            if (!player)
            {
                ((BroadPhaseEntry)Body.CollisionInformation).CollisionRules.Group = CollisionGroups.EWeapons;
                Damage = 4;        
            }
            else
            {
                ((BroadPhaseEntry)Body.CollisionInformation).CollisionRules.Group = CollisionGroups.Weapons;
            }
            _maxLifeTime = 1.50f;
            _dist = 40;
            startpos = position;
            _player = player;
            if (player)
            {
                speed = 60.0f;
            }
            else
            {
                speed = 60.0f;
            }

            // An all-zero inverse inertia tensor stops contacts from spinning the box, so it stays
            // axis-aligned and the face-based snapping in Update lines up with mesh bounds.
            _body.LocalInertiaTensorInverse = new Matrix3X3();


            TextureResizeFactor = 0.3f;

            this.AnimationSet = Globals.AnimationSets["Search Snake"];
            if (player)
            {
                setAnimationSequence("Snake", false, 0, 0.0f, -1, true);
            }
            else
            {
                setAnimationSequence("SearchSnake", false, 0, 0.0f, -1, true);
            }
            EntityTag tag = new EntityTag();
            tag.Type = EntityTag.EntityType.WeaponProjectile;
            tag.Owner = this;

            _body.Tag = tag;

            // Update depends on this controller for OnGround, LastMesh, HitWall and HitCeiling, so
            // it must exist before the first Update.
            ecc = new ProjectileCharacterController((Body as Box), this, parent);

            // The firing sound plays unless the owner is a SnakeMan.
            if (!(this.owner is SnakeMan))
            {
                AudioPlayer.PlaySfx("weapon_buster");
            }





        }

        /// <summary>
        /// Launch velocity is Direction times 50 plus an upward 100 times a global speed factor;
        /// for Direction UnitX and factor 1 it is (50, 100, 0).
        /// </summary>
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            if(isplayer)
                Body.LinearVelocity = Direction * 50.0f + Vector3.Up * 50.0f * 2* Globals.speedEnemy;
            else
                Body.LinearVelocity = Direction * 50.0f + Vector3.Up * 50.0f * 2 * Globals.speedPlayer;
            _flyDirection = Direction;
            InitialDir = Direction;
            currentDir = Direction;
            // The sprite is mirrored for +X (or -X when FullRotateZ is set) and for -Z (or +Z when
            // FullRotateZ is set).
            if (currentDir == (FullRotateZ?-Vector3.UnitX:Vector3.UnitX))
            {
                MirrorHz = true;
            }
            if (currentDir == (FullRotateZ?Vector3.UnitZ:-Vector3.UnitZ))
            {
                MirrorHz = true;
            }
            // currentDir goes back to Zero so Update treats the snake as airborne until it lands.
            currentDir = Vector3.Zero;
            
            // For a BadBoxArtMegaMan owner, SnakeReverse[0] decides whether SnakeReverse[1] or a
            // random roll chooses reversal of the crawl direction and mirroring.
            if (this.robot is BadBoxArtMegaMan)
            {

                if ((this.robot as BadBoxArtMegaMan).SnakeReverse[0])
                {

                    if ((this.robot as BadBoxArtMegaMan).SnakeReverse[1])
                    {
                        InitialDir *= -1;
                        MirrorHz = !MirrorHz;
                    }
                }
                else
                {
                    // Next(0, 10) yields 0 to 9, so values 6 to 9 reverse the direction: a 40%
                    // chance.
                    var rand = new Random();
                    if (rand.Next(0, 10) > 5)
                    {
                        InitialDir *= -1;
                        MirrorHz = !MirrorHz;
                    }
                }
            }
        }

        /// <summary>
        /// Inactive snakes only count down lifeTime in seconds and are removed once it drops below
        /// zero.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (!isActive)
            {
                lifeTime = lifeTime - (float)gameTime.ElapsedGameTime.Milliseconds / 1000;
                if (lifeTime < 0.0f)
                {
                    Remove();
                }
                return;
            }
            // Adds a further downward pull of 10 times the speed factor each update; once landed,
            // the velocity assignment below replaces it.
            if (isActive)
                Body.LinearVelocity -= new Vector3(0, 10.0f * Globals.speedEnemy, 0);
            //Collides with terrain, terminates.
            foreach (CollidablePairHandler t in Body.CollisionInformation.Pairs)
            {
                //If it collides with a pit or a door, it dies instantly
                if (t.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Pit) || t.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Pit))
                {
                    _terminate = true;
                }
                if (t.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Door) || t.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Door))
                {
                    _terminate = true;
                }
                if (t.BroadPhaseOverlap.EntryA is EntityCollidable)
                {
                    if ((t.BroadPhaseOverlap.EntryA as EntityCollidable).Entity != null)
                    {
                        if ((t.BroadPhaseOverlap.EntryA as EntityCollidable).Entity.Tag != null)
                        {
                            if ((((t.BroadPhaseOverlap.EntryA as EntityCollidable).Entity.Tag) as EntityTag).Type == EntityTag.EntityType.Spike ||
                                    (((t.BroadPhaseOverlap.EntryA as EntityCollidable).Entity.Tag) as EntityTag).Type == EntityTag.EntityType.Lava)
                            {
                                _terminate = true;
                            }
                        }
                    }
                }
                if (t.BroadPhaseOverlap.EntryB is EntityCollidable)
                {
                    if ((t.BroadPhaseOverlap.EntryB as EntityCollidable).Entity != null)
                    {
                        if ((t.BroadPhaseOverlap.EntryB as EntityCollidable).Entity.Tag != null)
                        {
                            if ((((t.BroadPhaseOverlap.EntryB as EntityCollidable).Entity.Tag) as EntityTag).Type == EntityTag.EntityType.Spike ||
                                    (((t.BroadPhaseOverlap.EntryB as EntityCollidable).Entity.Tag) as EntityTag).Type == EntityTag.EntityType.Lava)
                            {
                                _terminate = true;
                            }
                        }
                    }
                }
            }
            // Termination flagged anywhere later in this method is acted on here at the start of
            // the next Update.
            if (_terminate)
            {
                Remove();
                return;
            }
            // Rotations is rebuilt every frame: zero on floors, and a ±90 degree turn for vertical
            // travel whose axis depends on whether the crawl runs along X or Z.
            Rotations = Vector3.Zero;
            if (currentDir == Vector3.UnitY)
            {
                if (InitialDir.X != 0.0f)
                {
                    // Climbing along X rolls the sprite -90 degrees for negative X and 90 for
                    // positive X.
                    Rotations = new Vector3((InitialDir.X < 0.0f) ? 0 : 0, (InitialDir.X < 0.0f) ? 0 : 0, (InitialDir.X < 0.0f) ? -90 : 90);
                }
                else 
                {
                    Rotations = new Vector3((InitialDir.Z < 0.0f) ? 90: -90, (InitialDir.Z < 0.0f) ? 0 : 0, (InitialDir.Z < 0.0f) ? 0 : 0);
                }
            }
            if (currentDir == -Vector3.UnitY)
            {
                if (InitialDir.X != 0.0f)
                {
                    Rotations = new Vector3((InitialDir.X < 0.0f) ? 0 : 0, (InitialDir.X < 0.0f) ? 0 : 0, (InitialDir.X < 0.0f) ? 90 : -90);
                }
                else
                {
                    Rotations = new Vector3(-90, (InitialDir.Z < 0.0f) ? 0 : 135, (InitialDir.Z < 0.0f) ? 0 : 135);
                }
            }
            // First ground contact: snap the box onto the top of the touched mesh (Max.Y plus half
            // height), start crawling along InitialDir and turn gravity off for good.
            if (ecc.OnGround() && !firstlanding)
            {
                contactMesh = ecc.LastMesh;
                Body.Position = new Vector3(Body.Position.X, ecc.LastMesh.Max.Y + ((_body as Box).HalfHeight), Body.Position.Z);
                firstlanding = true;
                currentDir = InitialDir;
                gravity = Vector3.Zero;
                Body.IsAffectedByGravity = false;
            }
            if (!firstlanding)
            {
                return;
            }
            // After landing, a zero direction can only come from a zero InitialDir, so such a
            // snake ends.
            if (currentDir == Vector3.Zero)
            {
                _terminate = true;
            }
            // Velocity is (gravity + currentDir) times speed times the speed factor; with
            // InitialDir UnitX, zero gravity and speed 60 at factor 1 it is (60, 0, 0).
            _body.LinearVelocity = new Vector3((gravity.X + currentDir.X) * speed, (gravity.Y + currentDir.Y) * speed, (gravity.Z + currentDir.Z) * speed) * Globals.speedEnemy;
            // Lost footing while moving horizontally means a ledge: the box is placed just outside
            // the last mesh's face in the travel direction, lowered by 2 and sent Down.
            if (!ecc.OnGround() && currentDir.Y == 0.0f)
            {
                if (currentDir.X != 0.0f)
                {
                    if (owner.InvertMovement())
                    {
                        if (currentDir.X < 0.0f)
                        {
                            // Both InvertMovement branches place the box the same way: past Min.X
                            // for negative travel, past Max.X for positive.
                            Body.Position = new Vector3(ecc.LastMesh.Min.X - (_body as Box).HalfWidth, Body.Position.Y + (Vector3.Down.Y * 2), Body.Position.Z);
                        }
                        else
                        {
                            Body.Position = new Vector3(ecc.LastMesh.Max.X + (_body as Box).HalfWidth, Body.Position.Y + (Vector3.Down.Y * 2), Body.Position.Z);
                        }
                    }
                    else
                    {
                        if (currentDir.X < 0.0f)
                        {
                            Body.Position = new Vector3(ecc.LastMesh.Min.X - (_body as Box).HalfWidth, Body.Position.Y + (Vector3.Down.Y * 2), Body.Position.Z);
                        }
                        else
                        {
                            Body.Position = new Vector3(ecc.LastMesh.Max.X + (_body as Box).HalfWidth, Body.Position.Y + (Vector3.Down.Y * 2), Body.Position.Z);
                        }
                    }
                }
                if (currentDir.Z != 0.0f)
                {
                    if (currentDir.Z < 0.0f)
                    {
                        Body.Position = new Vector3(Body.Position.X, Body.Position.Y + (Vector3.Down.Y * 2), ecc.LastMesh.Min.Z - (_body as Box).HalfLength);
                    }
                    else
                    {
                        Body.Position = new Vector3(Body.Position.X, Body.Position.Y + (Vector3.Down.Y * 2), ecc.LastMesh.Max.Z + (_body as Box).HalfLength);
                    }
                }
                currentDir = Vector3.Down;
                return;
            }
            else if (ecc.OnGround() && currentDir.Y < 0.0f)
            {
                Body.Position = new Vector3(Body.Position.X, ecc.LastMesh.Max.Y + ((_body as Box).HalfHeight), Body.Position.Z);
                currentDir = InitialDir;
                Rotation = 0.0f;
                if (InitialDir.X != 0.0f)
                {
                    Rotations = new Vector3(0.0f, 0.0f, 0.0f);
                }
                else
                {
                    Rotations = new Vector3(0.0f, 0.0f, 0.0f);
                }
                return;

            }
            else if(ecc.OnGround())
            {
                // The mesh under the snake is kept so a wall hit is only accepted when HitWall
                // updates LastMesh to a different box.
                BoundingBox bb = ecc.LastMesh;
                // The probe direction has X negated when the owner's movement is inverted,
                // otherwise Z negated; with currentDir (1,0,0) and no inversion the probe is
                // (1,0,0).
                if ((owner.InvertMovement()?(ecc.HitWall(currentDir * (new Vector3(-1, 1, 1)))):(ecc.HitWall(currentDir * (new Vector3(1, 1, -1))))) && ecc.LastMesh != bb && currentDir.Y == 0)
                {
                    // The box is pressed flush against the wall face and raised by 1; which face
                    // depends on InvertMovement and the travel sign.
                    if (currentDir.X != 0.0f)
                    {
                        if (owner.InvertMovement())
                        {
                            if (currentDir.X > 0.0f)
                            {
                                Body.Position = new Vector3(ecc.LastMesh.Min.X - (_body as Box).HalfWidth, Body.Position.Y + 1, Body.Position.Z);
                            }
                            else
                            {
                                Body.Position = new Vector3(ecc.LastMesh.Max.X + (_body as Box).HalfWidth, Body.Position.Y + 1, Body.Position.Z);
                            }
                        }
                        else
                        {
                            if (currentDir.X < 0.0f)
                            {
                                Body.Position = new Vector3(ecc.LastMesh.Max.X + (_body as Box).HalfWidth, Body.Position.Y + 1, Body.Position.Z);
                            }
                            else
                            {
                                Body.Position = new Vector3(ecc.LastMesh.Min.X - (_body as Box).HalfWidth, Body.Position.Y + 1, Body.Position.Z);
                            }
                        }
                    }
                    if (currentDir.Z != 0.0f)
                    {
                        if (currentDir.Z < 0.0f)
                        {
                            Body.Position = new Vector3(Body.Position.X, Body.Position.Y, ecc.LastMesh.Max.Z + (_body as Box).HalfLength);
                        }
                        else
                        {
                            Body.Position = new Vector3(Body.Position.X, Body.Position.Y, ecc.LastMesh.Min.Z - (_body as Box).HalfLength);
                        }
                    }
                    gravity = Vector3.Zero;
                    // Up becomes the climb direction, and the rotation block above tilts the
                    // sprite onto the wall.
                    currentDir = Vector3.Up;
                    //turn to wall
                    return;
                }
            }

            // While climbing, once the wall probe along InitialDir finds nothing, the snake has
            // reached the top: it moves 2 units forward (for example +2 on X for UnitX), sits on
            // LastMesh's top and resumes crawling.
            if (!(owner.InvertMovement()?(ecc.HitWall(InitialDir * (new Vector3(-1, 1, 1)))):(ecc.HitWall(InitialDir * (new Vector3(1, 1, -1)))))&& currentDir.Y > 0.0f)
            {
                Body.Position = new Vector3(Body.Position.X + (InitialDir.X) * (2), ecc.LastMesh.Max.Y + ((_body as Box).HalfHeight), Body.Position.Z + (InitialDir.Z) * (2));
                currentDir = InitialDir;
                Rotation = 0.0f;
                return;
            }
            else if(!ecc.HitWall(-InitialDir) && currentDir.Y < 0 && !ecc.HitWall(InitialDir))
            {
                _terminate = true;
            }
            if (ecc.HitCeiling())
            {
                _terminate = true;
            }
            // Only reached on frames that did not change state above.
            base.Update(gameTime);
        }
    }
}
