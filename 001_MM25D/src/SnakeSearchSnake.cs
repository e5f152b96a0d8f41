/*
 * A crawling projectile that is tossed up and forward, falls under gravity until it first lands,
 * then follows surfaces: across floors, down over edges, up walls and back onto tops. A
 * ProjectileCharacterController answers the ground, wall and ceiling tests. State is held in
 * currentDir: zero before landing, InitialDir on a floor, Up while climbing and Down while
 * descending. Each transition snaps the body against a face of ecc.LastMesh. It ends by setting
 * _terminate (pits, doors, ceilings, or losing the wall while descending), which the top of Update
 * turns into Remove.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.MathExtensions;

namespace MM25D
{
    public class SnakeSearchSnake : Projectile
    {
        private Vector3 startpos;
        private Vector3 InitialDir;
        Vector3 endpos = Vector3.Zero;
        /// <summary>
        /// Gravity is added to currentDir when the post-landing velocity is built. It is zeroed on
        /// landing and again when a climb starts.
        /// </summary>
        Vector3 gravity;
        ProjectileCharacterController ecc;
        Robot robot;

        /// <summary>
        /// Set on the first frame the controller reports ground and never cleared. Until then
        /// Update returns right after base.Update and leaves motion to the physics engine.
        /// </summary>
        bool firstlanding = false;
        Vector3 currentDir;
        BoundingBox contactMesh;
        public SnakeSearchSnake(Vector3 position, float init, bool player, Robot parent)
            : base(
                new BEPUphysics.Entities.Prefabs.Box(position, 8, 8, 8), damageID.SEARCHSNAKE, !parent.CurrentIgnoredAxisISZ(), parent
                )
        {
            this.Damage = 4;
            this.robot = parent;
            // Mass 10 makes the box dynamic so gravity acts until the first landing.
            this.Body.BecomeDynamic(10.0f);
            this.Body.IsAffectedByGravity = true;
            gravity = Vector3.Down;

            if (!player)
            {
                this.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.EWeapons;
            }
            else
            {
                this.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Weapons;
            }
            _maxLifeTime = 1.5f;
            _dist = 40;
            startpos = position;
            _player = player;
            speed = 30f;
            TextureResizeFactor = 0.3f;

            // A zero inverse inertia tensor means infinite rotational inertia, so contacts never
            // spin the box and the axis-aligned snapping below keeps lining up with LastMesh.
            Body.LocalInertiaTensorInverse = new Matrix3X3();

            AnimationSet = Globals.AnimationSets["Search Snake"];
            setAnimationSequence("SearchSnake", false, 0, 0, -1, true);
            speed = 3f;
            EntityTag et = new EntityTag();
            et.Owner = this;
            this.Body.Tag = et;
            // The controller wraps the box and is queried every Update for ground, wall and
            // ceiling contacts and for LastMesh, the BoundingBox all the position snaps align to.
            ecc = new ProjectileCharacterController((this.Body as Box), this, parent);

        }
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            // The launch velocity is 50 along the direction plus 100 upward, so a direction of (1,
            // 0, 0) gives (50, 100, 0).
            this.Body.LinearVelocity = (Direction * 50) + Vector3.Up * 100;
            this._flyDirection = Direction;
            this.InitialDir = Direction;
            currentDir = Direction;
            // The sprite is mirrored only for exactly +X or -Z. Any other direction keeps the
            // default facing.
            if (currentDir == Vector3.UnitX)
            {
                this.MirrorHz = true;
            }
            if (currentDir == -Vector3.UnitZ)
            {
                this.MirrorHz = true;
            }
            // currentDir is cleared so the Up and Down rotation cases stay off until the first
            // landing sets it to InitialDir.
            currentDir = Vector3.Zero;
        }
        public override void Update(GameTime gameTime)
        {
            // A pair touching the Pit or Door group on either side removes the snake in this same
            // frame, since _terminate is checked just below.
            foreach(var collision in this.Body.CollisionInformation.Pairs)
            {
                if(collision.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Pit) || collision.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Pit))
                {
                    this._terminate = true;
                }
                if(collision.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Door) || collision.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Door))
                {
                    this._terminate = true;
                }
            }
            speed = 60;
            // Before landing this adds 10 units of downward velocity per frame on top of gravity.
            // After landing, the velocity line further down overwrites it.
            this.Body.LinearVelocity -= new Vector3(0, 10, 0);
            if (this._terminate)
            {
                Remove();
                return;
            }
            // Rotations are rebuilt every frame: zero on floors, and for Up or Down the values
            // depend on whether the initial direction runs along X or along Z.
            Rotations = Vector3.Zero;
            if (currentDir == Vector3.Up)
            {
                if (this.InitialDir.X != 0)
                {
                    Rotations = new Vector3(InitialDir.X < 0 ? 0 : 0, InitialDir.X < 0 ? 0 : 0, InitialDir.X < 0 ? -90 : 90);
                }
                else
                {
                    Rotations = new Vector3(-90, InitialDir.Z < 0 ? 135 : 0, InitialDir.Z < 0 ? 0 : 0);
                }
            }
            if (currentDir == Vector3.Down)
            {
                if (this.InitialDir.X != 0)
                {
                    Rotations = new Vector3(InitialDir.X < 0 ? 0 : 0, InitialDir.X < 0 ? 0 : 0, InitialDir.X < 0 ? 90 : -90);
                }
                else
                {
                    Rotations = new Vector3(-90, InitialDir.Z < 0 ? 0 : 135, InitialDir.Z < 0 ? 135 : 135);
                }
            }
            base.Update(gameTime);

            if (ecc.OnGround() && !firstlanding)
            {
                contactMesh = ecc.LastMesh;
                // On first landing the box's bottom is set flush on LastMesh's top face (Max.Y
                // plus HalfHeight, which is 4 for this 8-unit box). Gravity is then switched off
                // and crawling starts along InitialDir.
                this.Body.Position = new Vector3( this.Body.Position.X, ecc.LastMesh.Max.Y + (this._body as Box).HalfHeight, this.Body.Position.Z);
                firstlanding = true;
                currentDir = InitialDir;
                gravity = Vector3.Zero;
                this.Body.IsAffectedByGravity = false;
            }
            if (!firstlanding)
                return;
            else
            {
                // Velocity is (gravity + currentDir) * speed with speed at 60. Crawling along (1,
                // 0, 0) gives (60, 0, 0), and climbing gives (0, 60, 0).
                this._body.LinearVelocity = new Vector3((gravity.X + currentDir.X) * speed, (gravity.Y + currentDir.Y) * speed, (gravity.Z + currentDir.Z) * speed);
            }
            //Moving on wall
            if (!ecc.OnGround() && currentDir.Y == 0)
            {
                // Ground was lost while moving horizontally. The box is moved just past the far
                // face of LastMesh in the travel direction and 2 units down, so it hangs over the
                // edge, and currentDir becomes Down.
                if (currentDir.X != 0)
                {
                    if (currentDir.X < 0)
                        Body.Position = new Vector3(ecc.LastMesh.Min.X - (this._body as Box).HalfWidth, Body.Position.Y + Vector3.Down.Y * 2, this.Body.Position.Z);
                    else
                        Body.Position = new Vector3(ecc.LastMesh.Max.X +(this._body as Box).HalfWidth, Body.Position.Y + Vector3.Down.Y * 2, this.Body.Position.Z);


                }
                if (currentDir.Z != 0)
                {
                    if (currentDir.Z < 0)
                        Body.Position = new Vector3(this.Body.Position.X, Body.Position.Y + Vector3.Down.Y * 2, ecc.LastMesh.Min.Z - (this._body as Box).HalfLength);
                    else
                        Body.Position = new Vector3(this.Body.Position.X, Body.Position.Y + Vector3.Down.Y * 2, ecc.LastMesh.Max.Z + (this._body as Box).HalfLength);

                }
                currentDir = Vector3.Down;
                return;
            }
            //Moving on ledge
            if (ecc.OnGround() && currentDir.Y < 0)
            {
                // Touching ground again while descending: the box is set on top of LastMesh,
                // crawling resumes along InitialDir, and rotation is reset.
                Body.Position = new Vector3(this.Body.Position.X, ecc.LastMesh.Max.Y + (this._body as Box).HalfHeight, this.Body.Position.Z);
                currentDir = InitialDir;
                this.Rotation = 0;
                if (this.InitialDir.X != 0)
                {
                    Rotations = new Vector3(0, 0,0);
                }
                else
                {
                    Rotations = new Vector3(0, 0, 0);
                }
                return;
            }
            //Moving to top
            if (ecc.OnGround())
            {
                // aux holds LastMesh from before HitWall is called. A climb starts only if
                // LastMesh differs afterwards and motion is horizontal.
                BoundingBox aux = ecc.LastMesh;
                if (ecc.HitWall(currentDir) && ecc.LastMesh != aux &&  currentDir.Y == 0)
                {
                    // The box is placed against the near face of the wall it hit and currentDir
                    // becomes Up. Moving -X it sits at Max.X + HalfWidth, moving +X at Min.X -
                    // HalfWidth, and the X cases are also raised by 1.
                    if (currentDir.X != 0)
                    {
                        if (currentDir.X < 0)
                            Body.Position = new Vector3(ecc.LastMesh.Max.X + (this._body as Box).HalfWidth, Body.Position.Y + 1, this.Body.Position.Z);
                        else
                            Body.Position = new Vector3(ecc.LastMesh.Min.X - (this._body as Box).HalfWidth, Body.Position.Y + 1, this.Body.Position.Z);

                    }
                    if (currentDir.Z != 0)
                    {
                        if (currentDir.Z < 0)
                            Body.Position = new Vector3(this.Body.Position.X, Body.Position.Y, ecc.LastMesh.Max.Z + (this._body as Box).HalfLength);
                        else
                            Body.Position = new Vector3(this.Body.Position.X, Body.Position.Y, ecc.LastMesh.Min.Z - (this._body as Box).HalfLength);   
                    }
                    gravity = Vector3.Zero;
                    currentDir = Vector3.Up;
                    return;
                }
            }
            if (!ecc.HitWall(this.InitialDir) && currentDir.Y > 0)
            {
                // Climbing with no wall ahead along InitialDir means the top was passed. The box
                // steps 2 units forward onto LastMesh's top face and crawls horizontally again.
                this.Body.Position = new Vector3(this.Body.Position.X + InitialDir.X * 2, ecc.LastMesh.Max.Y + (this._body as Box).HalfHeight, this.Body.Position.Z + InitialDir.Z * 2);
                currentDir = InitialDir;
                this.Rotation = 0;
                return;
            }
            // Descending with no wall along -InitialDir means the face it was crawling down is
            // gone, so the snake ends. A ceiling hit ends it as well.
            if (!ecc.HitWall(-this.InitialDir) && currentDir.Y < 0)
            {
                _terminate = true;
            }
            if (ecc.HitCeiling())
            {
                _terminate = true;
            }
        }
    }
}
