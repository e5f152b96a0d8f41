/*
 * Drives a patrolling enemy made of three dynamic, gravity-free boxes. A lower body moves back and
 * forth between the spawn start and end points, an upper body is pinned height units above it, and
 * a tall electric box sits between them. Init builds the boxes, sprites and plane joints and
 * registers them with the game and the physics system. Update then runs each frame, cycling a
 * timer through wait, charge and lightning phases. Only during lightning is the electric box
 * placed between the bodies, and any player robot paired with it then takes damage.
 */
namespace MM25D
{
    using System.Collections.Generic;
    using BEPUphysics;
    using BEPUphysics.Collidables;
    using BEPUphysics.Collidables.MobileCollidables;
    using BEPUphysics.Constraints.TwoEntity.Joints;
    using BEPUphysics.DataStructures;
    using BEPUphysics.Entities.Prefabs;
    using BEPUphysics.Materials;
    using BEPUphysics.MathExtensions;
    using BEPUphysics.NarrowPhaseSystems.Pairs;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Electric Gabyoall Miniboss
    /// </summary>
    public class ElectricGabyoall : Robot
    {
        /// <summary>
        /// Patrol speed; it is multiplied by Globals.speedPlayer when it becomes the lower body's
        /// velocity.
        /// </summary>
        private float SPEED = 17.25f;
        /// <summary>
        /// Milliseconds counted toward the next charge. It keeps counting through charge and
        /// lightning, loses timerNonElectric when a charge starts, and is zeroed when lightning
        /// ends.
        /// </summary>
        private float timerElapsed = 0;
        /// <summary>
        /// A charge starts only when timerElapsed exceeds this and neither a charge nor lightning
        /// is running.
        /// </summary>
        private float timerNonElectric = 1000; // inactive between charges
        /// <summary>
        /// Length of the lightning in milliseconds, copied into currentLightningDuration once the
        /// charge animation is back on Idle.
        /// </summary>
        private float LightingDur = 783;
        /// <summary>
        /// Lower box; the only body driven by velocity, and the one the upper body and the electric
        /// box are placed relative to.
        /// </summary>
        private Box _body;
        /// <summary>
        /// Upper box; its position is overwritten every frame to sit height units above the lower
        /// box.
        /// </summary>
        private Box _bodyU;
        /// <summary>
        /// Electric box; its height equals the spawn height, so centred at half height it spans the
        /// gap between the two bodies.
        /// </summary>
        private Box _electric;

        private SpriteObject _spriteBodyU;
        private SpriteObject _spriteElectric;

        private EnemyCharacterController _ecc;
        /// <summary>
        /// Plane joints for the upper body and the electric box; the inherited popjZ holds the
        /// lower body.
        /// </summary>
        private PointOnPlaneJoint popJZU;
        private PointOnPlaneJoint popJZUE;

        /// <summary>
        /// Patrol end points; the lower body turns around once it is within 2 units of the one it
        /// is heading for.
        /// </summary>
        private Vector3 startPos;
        private Vector3 endPos;
        /// <summary>
        /// Vertical distance from the lower to the upper body, and also the electric box's height.
        /// </summary>
        private int height;

        /// <summary>
        /// Patrol direction. It starts false, but the body spawns at startPos, so the first Update
        /// switches it to true.
        /// </summary>
        private bool movingTowardsEnd = false;
        /// <summary>
        /// True from the start of the Charge animation until the lower sprite is back on Idle.
        /// </summary>
        private bool charging = false;
        /// <summary>
        /// Remaining lightning milliseconds; the electric box is in place only while this is
        /// positive and no charge is running.
        /// </summary>
        private float currentLightningDuration = 0;

        /// <summary>
        /// Lower body sprite
        /// </summary>
        public SpriteObject Body
        {
            get { return this._sprite; }
        }

        /// <summary>
        /// Starts at 1 life; the contact loop in Update passes damageID JAMACY and damageVal 2 to
        /// each player robot it hits.
        /// </summary>
        public ElectricGabyoall()
            : base()
        {
            this._className = "Electric Gabyoall";
            this._life = 1;
            this.damageID = damageID.JAMACY;
            this.damageVal = 2f;
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            // The parameters must be a SpawnableParameters_Jamacy, because with any other type the
            // as-cast gives null and reading p.startPos throws.
            MM25DContentLibBase.SpawnableParameters_Jamacy p =
                parameters as
                    MM25DContentLibBase.SpawnableParameters_Jamacy;

            this.startPos = p.startPos;
            this.endPos = p.endPos;
            this.height = p.height;

            // All three boxes start at startPos with mass 10 and no gravity, so they keep their
            // height and move only as Update sets them.
            this._body = new Box(p.startPos, 6f, 4f, 6f);
            this._body.CollisionInformation.CollisionRules.Group =
                CollisionDefinitions.CollisionGroups.NABSEnemies;
            this._body.BecomeDynamic(10);
            this._body.IsAffectedByGravity = false;

            this._bodyU = new Box(
                p.startPos, 6f, 4f, 6f);
            this._bodyU.CollisionInformation.CollisionRules.Group =
                CollisionDefinitions.CollisionGroups.NABSEnemies;
            this._bodyU.BecomeDynamic(10);
            this._bodyU.IsAffectedByGravity = false;

            // Example: with height 40 the box is 40 tall, and centred 20 above the lower body it
            // reaches from that body up to the upper one.
            this._electric = new Box(
                p.startPos, 6f, height, 6f);
            this._electric.CollisionInformation.CollisionRules.Group =
                CollisionDefinitions.CollisionGroups.NABSEnemies;
            this._electric.BecomeDynamic(10);
            this._electric.IsAffectedByGravity = false;

            this.UniqueName = parameters.UniqueName;

            // One tag with Owner set to this is shared by both bodies, so code reading either
            // body's tag finds this robot.
            EntityTag t = new EntityTag();
            t.Owner = this;
            this._body.Tag = t;
            // A zero inverse inertia tensor gives no angular response, so collisions can push the
            // bodies but never spin them.
            this._body.LocalInertiaTensorInverse =
                new Matrix3X3(
                    0, 0, 0,
                    0, 0, 0,
                    0, 0, 0);

            this._bodyU.Tag = t;
            this._bodyU.LocalInertiaTensorInverse =
                new Matrix3X3(
                    0, 0, 0,
                    0, 0, 0,
                    0, 0, 0);

            // The lower sprite is drawn 21 units below its body; the upper sprite is drawn 17
            // units above and inverted. Both loop Idle from the class animation set.
            this._sprite = new SpriteObject(this._body);
            this._sprite.CenterOffsetY = -21f;
            this._sprite.TextureResizeFactor = 0.3f;
            this._sprite.AnimationSet = Globals.AnimationSets[this._className];
            this._sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);

            this._spriteBodyU = new SpriteObject(this._bodyU);
            this._spriteBodyU.CenterOffsetY = 17f;
            this._spriteBodyU.TextureResizeFactor = 0.3f;
            this._spriteBodyU.AnimationSet = Globals.AnimationSets[this._className];
            this._spriteBodyU.setAnimationSequence("Idle", false, 0, 0, -1, true);
            this._spriteBodyU.Invert = true;

            this._spriteElectric = new SpriteObject(this._electric);
            this._spriteElectric.CenterOffsetY = 0f;
            this._spriteElectric.TextureResizeFactor = 0.15f;
            this._spriteElectric.AlwaysVisible = true;

            // Every UniqueName, listed or not, gets a Y repeat clamp of 3 and a quad height
            // multiplier of 3.5.
            switch (parameters.UniqueName)
            {
                case "ElectricGabyoall1":
                    this._spriteElectric.YrepeatClamp = 3;
                    this._spriteElectric.QuadHeightMultiplier = 3.5f;
                    break;
                case "ElectricGabyoall2":
                    this._spriteElectric.YrepeatClamp = 3;
                    this._spriteElectric.QuadHeightMultiplier = 3.5f;
                    break;
                case "ElectricGabyoall3":
                    this._spriteElectric.YrepeatClamp = 3;
                    this._spriteElectric.QuadHeightMultiplier = 3.5f;
                    break;
                case "ElectricGabyoall4":
                    this._spriteElectric.YrepeatClamp = 3;
                    this._spriteElectric.QuadHeightMultiplier = 3.5f;
                    break;
                default:
                    this._spriteElectric.YrepeatClamp = 3;
                    this._spriteElectric.QuadHeightMultiplier = 3.5f;
                    break;
            }
            this._spriteElectric.AnimationSet = Globals.AnimationSets[this._className];
            this._spriteElectric.setAnimationSequence("Electricity", false, 0, 0, -1, true);

            this._ecc = new EnemyCharacterController(this._body, this._sprite);

            // Registering as a game component is what gets Update called each frame; the three
            // boxes are then added to the physics system.
            MM25DGame.Instance.Components.Add(this);

            MM25DGame.Instance.PhysicsSystem.Add(this._body);
            MM25DGame.Instance.PhysicsSystem.Add(this._bodyU);
            MM25DGame.Instance.PhysicsSystem.Add(this._electric);

            // When XAxisBounded, the plane normal is X (depth orientation) and the upper and
            // electric sprites rotate about Z; otherwise the normal is Z. Each joint ties one body
            // to the world through the null second entity.
            if (p.XAxisBounded)
            {
                this.SetAxis(Orientation.DEPTH);
                this._spriteElectric.RotateZ = true;
                this._spriteBodyU.RotateZ = true;
                this.popjZ = new PointOnPlaneJoint(
                this._body, null,
                this._body.Position, new Vector3(1, 0, 0), this._body.Position);

                // This is anchored at _body.Position, which equals _bodyU's position here because
                // both boxes were created at startPos.
                this.popJZU = new PointOnPlaneJoint(
                    this._bodyU, null,
                    this._body.Position, new Vector3(1, 0, 0), this._body.Position);

                this.popJZUE = new PointOnPlaneJoint(
                    this._electric, null,
                    this._electric.Position,
                    new Vector3(1, 0, 0), this._electric.Position);

                MM25DGame.Instance.PhysicsSystem.Add(this.popjZ);
                MM25DGame.Instance.PhysicsSystem.Add(this.popJZU);
                MM25DGame.Instance.PhysicsSystem.Add(this.popJZUE);
            }
            else
            {
                this.popjZ = new PointOnPlaneJoint(
               this._body, null,
               this._body.Position, new Vector3(0, 0, 1), this._body.Position);

                this.popJZU = new PointOnPlaneJoint(
                    this._bodyU, null,
                    this._body.Position, new Vector3(0, 0, 1), this._body.Position);

                this.popJZUE = new PointOnPlaneJoint(
                    this._electric, null,
                    this._electric.Position,
                    new Vector3(0, 0, 1), this._electric.Position);

                MM25DGame.Instance.PhysicsSystem.Add(this.popjZ);
                MM25DGame.Instance.PhysicsSystem.Add(this.popJZU);
                MM25DGame.Instance.PhysicsSystem.Add(this.popJZUE);
            }

            // Adds a SHADOWBLADE entry with value 2 to the inherited damage chart.
            this.damageChart.Add(damageID.SHADOWBLADE, 2);
        }

        /// <summary>
        /// Runs on every Update, so the enemy is removed on the first frame the nearest player is
        /// farther than distanceDeActivate.
        /// </summary>
        public override void Deactivate(object sender)
        {
            if (this.DistanceToClosestPlayer() > this.distanceDeActivate)
            {
                this.Remove();
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Activation is retried every frame until _activated is set.
            if (!this._activated)
            {
                this.Activate(null);
            }

            this.Deactivate(null);

            // Update computes Sprite
            base.Update(gameTime);

            if (this._life <= 0)
            {
                this.Kill();
            }

            // Advanced by the whole-millisecond part of the frame time.
            this.timerElapsed += gameTime.ElapsedGameTime.Milliseconds;

            // Phase machine, traced with 16 ms frames: timerElapsed passes 1000 at 1008, so a
            // charge starts and the timer drops to 8. When the charge finishes, 783 ms of
            // lightning run. At the end the timer is reset to 0, so the next wait counts a full
            // 1000 ms from that moment.
            if (this.charging)
            {
                // Charge was queued with Idle as its next sequence, so seeing Idle here means the
                // charge animation has finished.
                if (this._sprite.GetAnimSequence() == "Idle")
                {
                    this.charging = false;
                    this.currentLightningDuration = this.LightingDur;
                    this._sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
                    this._spriteBodyU.setAnimationSequence("Idle", false, 0, 0, -1, true);
                }
            }
            else if (this.currentLightningDuration > 0)
            {
                this.currentLightningDuration -= gameTime.ElapsedGameTime.Milliseconds;

                if (this.currentLightningDuration <= 0)
                {
                    this.timerElapsed = 0;
                }
            }
            else if (this.timerElapsed > this.timerNonElectric)
            {
                // Both sprites play Charge once and then fall back to Idle, which the branch above
                // detects.
                this.charging = true;
                this._sprite.setAnimationSequence("Charge", false, 0, 0, -1, true);
                this._sprite.setNextAnimationSequence("Idle");
                this._spriteBodyU.setAnimationSequence("Charge", false, 0, 0, -1, true);
                this._spriteBodyU.setNextAnimationSequence("Idle");
                // Subtracting instead of zeroing keeps any overshoot past 1000.
                this.timerElapsed -= this.timerNonElectric;
            }

            this.MakeDamage();

            // Each frame, every pair of the electric box that involves a player-group collidable
            // may deal damage. No contact check is made, so a pair being listed is enough.
            foreach (CollidablePairHandler otro in this._spriteElectric.Body.CollisionInformation.Pairs)
            {
                if (!otro.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(
                        CollisionDefinitions.CollisionGroups.Player) &&
                    !otro.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(
                        CollisionDefinitions.CollisionGroups.Player))
                {
                    continue;
                }

                // Picks whichever entry is not the electric box. The cast yields null for
                // collidables that are not entities, such as static geometry, and those are
                // skipped.
                EntityCollidable otherCollidable =
                    (
                    otro.BroadPhaseOverlap.EntryA == this._spriteElectric.Body.CollisionInformation ?
                        otro.BroadPhaseOverlap.EntryB : otro.BroadPhaseOverlap.EntryA as Collidable) as EntityCollidable;

                if (otherCollidable == null)
                {
                    continue;
                }

                // The other entity's tag is compared with each player robot's body tag; a match
                // damages that robot, and the != this check keeps this enemy out.
                for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                {
                    if (MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag != null &&
                        MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(otherCollidable.Entity.Tag) &&
                        MM25DGame.Instance.Players[i].Robot != this)
                    {
                        MM25DGame.Instance.Players[i].Robot.TakeDamage(this.damageID, this.damageVal);
                    }
                }
            }

            // Flips direction only near the end currently targeted, so leaving the start area does
            // not flip it straight back.
            if (this.movingTowardsEnd && Vector3.Distance(this._sprite.Body.Position, this.endPos) < 2f)
            {
                this.movingTowardsEnd = false;
            }
            else if (
                !this.movingTowardsEnd && Vector3.Distance(this._sprite.Body.Position, this.startPos) < 2f)
            {
                this.movingTowardsEnd = true;
            }

            Vector3 dir = Vector3.Zero;

            // The direction always lies along the start-to-end line. Example: start (0,0,0) and
            // end (30,0,0) give (1,0,0), or (-1,0,0) when heading back; normalising keeps the
            // speed independent of the patrol length.
            dir = this.endPos - this.startPos;

            if (!this.movingTowardsEnd)
            {
                dir *= -1;
            }

            dir.Normalize();
            this._body.LinearVelocity = dir * this.SPEED * Globals.speedPlayer;
            // The upper body is placed directly rather than simulated, so it always stays exactly
            // height above the lower body.
            this._spriteBodyU.Body.Position = this._body.Position + (Vector3.Up * this.height);

            if (!this.charging && this.currentLightningDuration > 0)
            {
                // Centred at half height, the box of height height fills the gap between the two
                // bodies.
                this._spriteElectric.Body.Position = this._body.Position + ((Vector3.Up * this.height) / 2);
            }
            else
            {
                // Outside lightning the box is parked far above; with height 40 that is 8000 units
                // up, away from players, so no damaging pairs form.
                this._spriteElectric.Body.Position = this._body.Position + (Vector3.Up * this.height * 200);
            }
        }

        public override void Kill()
        {
            base.Kill();
            // The drop appears at the lower body's position and uses the lower sprite's RotateZ.
            PowerUp.BasicRandomDrop(this._body.Position, this._sprite.RotateZ);
        }

        public override float TakeDamage(damageID did, float damage)
        {
            // Returns -1 without touching _life, so hits never reduce this enemy's life through
            // either overload.
            return -1;
        }

        public override float TakeDamage(damageID did, float damage, object o)
        {
            return -1;
        }

        public override void Remove()
        {
            // Removes the upper and electric sprites before base.Remove.
            this._spriteBodyU.Remove();
            this._spriteElectric.Remove();
            base.Remove();
        }
    }
}
