namespace MM25D
{
    using System;
    using System.Collections.Generic;
    using BEPUphysics;
    using BEPUphysics.BroadPhaseEntries;
    using BEPUphysics.CollisionRuleManagement;
    using BEPUphysics.CollisionTests;
    using BEPUphysics.DataStructures;
    using BEPUphysics.NarrowPhaseSystems.Pairs;
    using BEPUphysics.UpdateableSystems;
    using BEPUphysics.Entities.Prefabs;
    using BEPUphysics.Collidables;
    using BEPUphysics.Collidables.MobileCollidables;
    using BEPUphysics.MathExtensions;
    using BEPUphysics.PositionUpdating;
    using Microsoft.Xna.Framework;

    public class CharacterController : Updateable, IBeforeSolverUpdateable, ISpaceObject
    {
        private static Comparer comparer = new Comparer();
        #region Properties

        public bool AffectedByTimeStop = true;

        public Robot owner;
        public int LADDERSPEED = 47;
        private SupportData supportData;
        public bool ignoreGravity = false;
        public int movingInLadder = 0;
        public bool tryToJump = false;
        public Cylinder Body { get; private set; }

        /// <summary>
        /// Gets the StepManager which tries to make the character react as expected when going up sharp slopes and up small steps in its way.
        /// </summary>
        public StepManager StepManager { get; private set; }

        /// <summary>
        /// Gets the stance manager which helps make the character's body transform to meet postural needs, such as going from identity upright stance to crouching stance.
        /// </summary>
        public StanceManager StanceManager { get; private set; }

        /// <summary>
        /// Gets the query manager which helps the character interact with its environment (simulation width raytesting, general collision querying).
        /// </summary>
        public QueryManager QueryManager { get; private set; }

        /// <summary>
        /// Gets the horizontal motion constraint which handles making the character try to reach its horizontal motion goals.
        /// </summary>
        public HorizontalMotionConstraint HorizontalMotionConstraint { get; private set; }

        /// <summary>
        /// Gets the vertical motion constraint which tries to keep the character moving appropriately vertically.
        /// </summary>
        public VerticalMotionConstraint VerticalMotionConstraint { get; private set; }

        /// <summary>
        /// Jumping speed of the character. This needs to be nonnegative.
        /// </summary>
        private float jumpSpeed = 100;

        /// <summary>
        /// Jumping speed of the character for directionless jumps. This needs to be nonnegative.
        /// </summary>
        private float slidingJumpSpeed = 3;

        /// <summary>
        /// Factor applied to the jump force on dynamic supports. This needs to be nonnegative.
        /// </summary>
        private float jumpForceFactor = 100;

        /// <summary>
        /// Gets or sets the jumping speed of the character.
        /// This property has no effect while the character is not supported.
        /// </summary>
        public float JumpSpeed
        {
            get
            {
                return jumpSpeed;
            }
            set
            {
                // Zero is allowed; negative values throw.
                if (value < 0)
                    throw new Exception("Value must be nonnegative.");
                jumpSpeed = value;
            }
        }
        /// <summary>
        /// Gets or sets the jumping speed of the character for directionless jumps.
        /// This property has no effect while the character is not supported.
        /// </summary>
        public float SlidingJumpSpeed
        {
            get
            {
                return slidingJumpSpeed;
            }
            set
            {
                if (value < 0)
                    throw new Exception("Value must be nonnegative.");
                slidingJumpSpeed = value;
            }
        }

        /// <summary>
        /// Gets or sets the factor by which the character's jump force impulse will be scaled by when applied to dynamic supporting entities.
        /// </summary>
        public float JumpForceFactor
        {
            get
            {
                return jumpForceFactor;
            }
            set
            {
                if (value < 0)
                    throw new Exception("Value must be nonnegative.");
                jumpForceFactor = value;
            }
        }

        public Vector3 MovementDirection = Vector3.Zero;

        public int MaxSpeed = 100;

        public float MaximumAirborneSpeed = 100;


        /// <summary>
        /// Gets or sets the radius of the cylinder at the lower end of the character's body.
        /// </summary>
        public float BodyRadius
        {
            get
            {
                return Body.CollisionInformation.Shape.Radius;
            }
            set
            {
                if (value <= 0)
                    throw new Exception("Radius must be positive.");
                Body.CollisionInformation.Shape.Radius = value;
                // Query shapes are rebuilt so that queries match the new radius.
                QueryManager.UpdateQueryShapes();
            }
        }

        public Vector3 directionVertical = Vector3.Zero;

        public SupportFinder SupportFinder { get; private set; }

        private List<ICharacterTag> involvedCharacters = new List<ICharacterTag>();
        #endregion

        /// <summary>
        /// Constructs a character controller.
        /// </summary>
        public CharacterController()
            : this(Vector3.Zero, 1.7f, 1.19f, .6f, 2, null, null)
        {

        }
        /// <summary>
        /// Constructs a character controller.
        /// </summary>
        /// <param name="pos">Initial position of the character.</param>
        /// <param name="height">Height of the character's body.</param>
        /// <param name="crouchHeight">Height of the character's body when crouching.</param>
        /// <param name="radius">Radius of the character's body.</param>
        public CharacterController(Vector3 pos, float height, float crouchHeight, float radius, float d, float e, CollisionGroup cg, Robot r)
            : this(pos, height, crouchHeight, radius, 2, cg, r)
        {

        }

        public Vector3 Position
        {
            get { return Body.Position; }
            set { Body.Position = value; }
        }

        public bool onLadder
        {
            get { return SupportFinder.OnLadder; }
        }

        public bool IsSupported
        {
            get
            {
                return SupportFinder.HasSupport;
            }
        }

        public bool hitWall()
        {
            return SupportFinder.SideContacts.Count > 0;
        }

        public bool HitWallFront(int dir)
        {
            Robot robot = (Tag as EntityTag).Owner as Robot;
            Vector3 wallNormal;
            // dir is expected to be ±1. The normal lies on X when the ignored axis is Z, and on Z
            // otherwise; the match tolerance is 0.1 in normal distance.
            if (robot.CurrentIgnoredAxisISZ())
                wallNormal = new Vector3(dir, 0, 0);
            else
                wallNormal = new Vector3(0, 0, dir);

            foreach (OtherContact contact in SupportFinder.sideContacts)
            {
                if (Vector3.Distance(contact.Contact.Normal, wallNormal) < 0.1f)
                    return true;
            }
            return false;
        }

        public bool hitLowerWall(int dir)
        {
            Robot robot = (Tag as EntityTag).Owner as Robot;
            Vector3 wallNormal;
            // dir is mirrored for robots with inverted movement before the wall normal is built.
            if (robot.InvertMovement())
                dir *= -1;
            if (robot.CurrentIgnoredAxisISZ())
                wallNormal = new Vector3(dir, 0, 0);
            else
                wallNormal = new Vector3(0, 0, dir);

            foreach (OtherContact contact in SupportFinder.SideContactsLowerHalf)
            {
                if (Vector3.Distance(contact.Contact.Normal, wallNormal) < 0.1f)
                    return true;
            }
            return false;
        }

        public bool hitCeiling()
        {
            return SupportFinder.HeadContacts.Count > 0;
        }

        public float hitLadder()
        {
            return SupportFinder.LadderCollitionXCoord;
        }

        public bool hitFloor(int dir)
        {
            return SupportFinder.HasSupport;
        }

        public bool isFullyTouchingGround()
        {
            // A single center ray reaching 1 unit below the bottom of the body.
            return rayCast(Body.Position, Vector3.Down, Body.Height / 2 + 1, false);
        }

        public bool isRobotFullyTouchingGround()
        {
            bool center = rayCast(Body.Position + new Vector3(0, -Body.Height / 2, 0), Vector3.Down, 0.2f, false);
            bool right = rayCast(Body.Position + new Vector3(Body.Radius, -Body.Height / 2, 0), Vector3.Down, 0.2f, false);
            bool left = rayCast(Body.Position + new Vector3(-Body.Radius, -Body.Height / 2, 0), Vector3.Down, 0.2f, false);
            // True if any one of the three short rays at the bottom center and ±radius along X
            // hits.
            return center || right || left;
        }

        public bool MiddleGround(float epsilon)
        {
            List<RayCastResult> results = new List<RayCastResult>();
            // Only the first static or StageBlock hit decides; other hits never do.
            if (Space.RayCast(new Ray(Body.Position, Vector3.Down), Body.Height / 2 + 1, RayCastFilter, results))
            {
                foreach (RayCastResult result in results)
                {
                    if (result.HitObject is StaticGroup || result.HitObject.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    {
                        // Only the X axis is checked. For example, a block spanning X 0..32 has a
                        // middle of 16; with epsilon 4, positions 12 to 20 return true.
                        float middle = (result.HitObject.BoundingBox.Max.X + result.HitObject.BoundingBox.Min.X) / 2;
                        if (Body.Position.X > middle + epsilon)
                            return false;
                        if (Body.Position.X < middle - epsilon)
                            return false;
                        return true;
                    }
                }
            }
            return false;
        }

        public bool isTouchingGround()
        {
            return SupportFinder.HasSupport || SupportFinder.SupportData.HasValue;
        }

        public bool rayCast(Vector3 position, Vector3 direction, float distance, bool includePushables = false)
        {
            List<RayCastResult> results = new List<RayCastResult>();
            if (Space.RayCast(new Ray(position, direction), distance, RayCastFilter, results))
            {
                foreach (RayCastResult result in results)
                {
                    // Results are checked in list order and the first deciding hit wins. Static
                    // geometry counts as a hit except in the PushableBlockStop group.
                    if (result.HitObject is StaticGroup && result.HitObject.CollisionRules.Group != CollisionDefinitions.CollisionGroups.PushableBlockStop)
                        return true;

                    EntityCollidable collidable = result.HitObject as EntityCollidable;
                    if (collidable == null)
                        continue;

                    bool hasTag = collidable.Entity.Tag != null;
                    EntityTag tag = collidable.Entity.Tag as EntityTag;
                    if (hasTag && tag.Type == EntityTag.EntityType.Door)
                        return true;

                    if ((hasTag && tag.Type == EntityTag.EntityType.StageBlock && !collidable.Entity.IsDynamic) ||
                        (hasTag && tag.Type == EntityTag.EntityType.Teleporter))
                    {
                        // A teleporter ends the scan as a miss, even if a later result would have
                        // counted.
                        if (tag.Type == EntityTag.EntityType.BigBubble || tag.Type == EntityTag.EntityType.QuickSand || tag.Type == EntityTag.EntityType.Teleporter)
                            return false;
                        return true;
                    }

                    bool otherDynamic = collidable.Entity.IsDynamic && !collidable.Entity.Equals(Body);
                    CollisionGroup otherGroup = collidable.Entity.CollisionInformation.CollisionRules.Group;
                    CollisionGroup ownGroup = Body.CollisionInformation.CollisionRules.Group;

                    // In versus mode, players block each other only when playerpush is 1; in every
                    // other mode they always block.
                    if (otherDynamic && otherGroup == CollisionDefinitions.CollisionGroups.Player && ownGroup == CollisionDefinitions.CollisionGroups.Player)
                    {
                        if (MM25DGame.Instance.Gametype != GameType.VERSUS || MM25DGame.Vsoptions.playerpush == 1)
                            return true;
                    }
                    // Pushable blocks stop non-player robots under the same versus rule as
                    // players.
                    if (otherDynamic && otherGroup == CollisionDefinitions.CollisionGroups.PushableBlock && ownGroup != CollisionDefinitions.CollisionGroups.Player)
                    {
                        if (MM25DGame.Instance.Gametype != GameType.VERSUS || MM25DGame.Vsoptions.playerpush == 1)
                            return true;
                    }
                    // Player rays hit pushable blocks and rafts only when asked to, and then
                    // regardless of game mode.
                    if (includePushables && otherDynamic &&
                        (otherGroup == CollisionDefinitions.CollisionGroups.PushableBlock || otherGroup == CollisionDefinitions.CollisionGroups.Raft) &&
                        ownGroup == CollisionDefinitions.CollisionGroups.Player)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool rayCastNoPlayer(Vector3 position, Vector3 direction, float distance, bool includePushables = false)
        {
            List<RayCastResult> results = new List<RayCastResult>();
            if (Space.RayCast(new Ray(position, direction), distance, RayCastFilter, results))
            {
                foreach (RayCastResult result in results)
                {
                    if (result.HitObject is StaticGroup && result.HitObject.CollisionRules.Group != CollisionDefinitions.CollisionGroups.PushableBlockStop)
                        return true;

                    EntityCollidable collidable = result.HitObject as EntityCollidable;
                    if (collidable == null)
                        continue;

                    bool hasTag = collidable.Entity.Tag != null;
                    EntityTag tag = collidable.Entity.Tag as EntityTag;
                    CollisionGroup otherGroup = collidable.Entity.CollisionInformation.CollisionRules.Group;
                    if (hasTag && tag.Type == EntityTag.EntityType.Door)
                        return true;

                    if ((hasTag && tag.Type == EntityTag.EntityType.StageBlock && !collidable.Entity.IsDynamic) ||
                        (hasTag && tag.Type == EntityTag.EntityType.Teleporter))
                    {
                        //Players are skipped here.
                        if (otherGroup == CollisionDefinitions.CollisionGroups.Player)
                            continue;
                        if (tag.Type == EntityTag.EntityType.BigBubble || tag.Type == EntityTag.EntityType.QuickSand || tag.Type == EntityTag.EntityType.Teleporter)
                            return false;
                        return true;
                    }

                    bool otherDynamic = collidable.Entity.IsDynamic && !collidable.Entity.Equals(Body);
                    CollisionGroup ownGroup = Body.CollisionInformation.CollisionRules.Group;

                    if (otherDynamic && otherGroup == CollisionDefinitions.CollisionGroups.Player && ownGroup == CollisionDefinitions.CollisionGroups.Player)
                    {
                        if (MM25DGame.Instance.Gametype != GameType.VERSUS || MM25DGame.Vsoptions.playerpush == 1)
                            return true;
                    }
                    if (otherDynamic && otherGroup == CollisionDefinitions.CollisionGroups.PushableBlock && ownGroup != CollisionDefinitions.CollisionGroups.Player)
                    {
                        if (MM25DGame.Instance.Gametype != GameType.VERSUS || MM25DGame.Vsoptions.playerpush == 1)
                            return true;
                    }
                    if (includePushables && otherDynamic &&
                        (otherGroup == CollisionDefinitions.CollisionGroups.PushableBlock || otherGroup == CollisionDefinitions.CollisionGroups.Raft) &&
                        ownGroup == CollisionDefinitions.CollisionGroups.Player)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool rayCastPlayer(Vector3 position, Vector3 direction, float distance)
        {
            List<RayCastResult> results = new List<RayCastResult>();
            if (Space.RayCast(new Ray(position, direction), distance, RayCastFilter, results))
            {
                foreach (RayCastResult result in results)
                {
                    EntityCollidable collidable = result.HitObject as EntityCollidable;
                    // Only player robots in the Player group and owned by another robot count.
                    // Walls between them do not stop this ray.
                    if (collidable != null && collidable.Entity.Tag != null &&
                        (collidable.Entity.Tag as EntityTag).Type == EntityTag.EntityType.PlayerRobot &&
                        (Tag as EntityTag).Owner != (collidable.Entity.Tag as EntityTag).Owner &&
                        collidable.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool RayCastFilter(BroadPhaseEntry entry)
        {
            // Entries whose personal rule comes after Normal in the enum, such as NoSolver, are
            // ignored by every ray query here.
            return entry.CollisionRules.Personal <= CollisionRule.Normal;
        }

        public bool rayCastWall(int distance, Vector3 dir)
        {
            // Two rays are cast, each 3 units inside the top and bottom of the body. For example,
            // with a height of 40 they start 17 above and 17 below the center.
            return rayCast(Body.Position + new Vector3(0, Body.Height / 2 - 3, 0), dir, distance, false) ||
                   rayCast(Body.Position - new Vector3(0, Body.Height / 2 - 3, 0), dir, distance, false);
        }

        public bool rayCastWallNoPlayer(int distance, Vector3 dir)
        {
            return rayCastNoPlayer(Body.Position + new Vector3(0, Body.Height / 2 - 3, 0), dir, distance, false) ||
                   rayCastNoPlayer(Body.Position - new Vector3(0, Body.Height / 2 - 3, 0), dir, distance, false);
        }

        public bool rayCastLowerWall(int distance, Vector3 dir, bool pushableBlocks = false)
        {
            // Multiplication binds before the comparison, so side is +1 when dir.X is positive and
            // -1 otherwise, including zero. The ray origin is moved one unit against dir.
            float side = Body.Radius / 2 * dir.X > 0 ? 1 : -1;
            return rayCast(Body.Position - new Vector3(side, Body.Height / 2 - 3, 0), dir, distance, pushableBlocks);
        }

        public bool rayCastUpperPlayer(int distance, Vector3 dir, bool pushableBlocks = false)
        {
            if (MM25DGame.Instance.Gametype == GameType.VERSUS && MM25DGame.Vsoptions.playerpush == 1)
                return false;
            float side = Body.Radius / 2 * dir.X > 0 ? 1 : -1;
            // The origin is at the top of the body. In versus mode with pushing on, this always
            // reports no player.
            return rayCastPlayer(Body.Position - new Vector3(side, -Body.Height / 2, 0), dir, distance);
        }

        public bool rayCastLowerPlayer(int distance, Vector3 dir, bool pushableBlocks = false)
        {
            if (MM25DGame.Instance.Gametype == GameType.VERSUS && MM25DGame.Vsoptions.playerpush == 1)
                return false;
            float side = Body.Radius / 2 * dir.X > 0 ? 1 : -1;
            // The origin is 3 units above the bottom of the body, offset against dir like the wall
            // rays.
            return rayCastPlayer(Body.Position - new Vector3(side, Body.Height / 2 - 3, 0), dir, distance);
        }

        public bool rayCastPlayer(int distance, Vector3 dir, bool pushableBlocks = false)
        {
            float side = Body.Radius / 2 * dir.X > 0 ? 1 : -1;
            // Unlike the upper and lower variants, this one is not disabled by versus pushing and
            // starts at the very bottom of the body.
            return rayCastPlayer(Body.Position - new Vector3(side, Body.Height / 2, 0), dir, distance);
        }

        public bool rayCastUpperWall(int distance, Vector3 dir)
        {
            return rayCast(Body.Position, dir, distance, false);
        }

        /// <summary>
        /// Constructs a character controller.
        /// </summary>
        /// <param name="position">Initial position of the character.</param>
        /// <param name="height">Height of the character's body.</param>
        /// <param name="crouchingHeight">Height of the character's body when crouching.</param>
        /// <param name="radius">Radius of the character's body.</param>
        /// <param name="mass">Mass of the character.</param>
        /// <param name="group">Collision group of the character.</param>
        public CharacterController(Vector3 position, float height, float crouchingHeight, float radius, float mass, CollisionGroup group, Robot owner)
        {
            //Create the body which will be simulated.
            Body = new Cylinder(position, height, radius, mass);
            Body.CollisionInformation.CollisionRules.Group = group;
            Body.IgnoreShapeChanges = true; //Wouldn't want inertia tensor recomputations to occur if the shape changes; it's a waste of performance.
            Body.CollisionInformation.Shape.CollisionMargin = .1f;

            //Continuous position updating, and no rotation.
            Body.PositionUpdateMode = PositionUpdateMode.Continuous;
            // A zero inverse inertia tensor gives infinite rotational inertia, so contacts never
            // rotate the body.
            Body.LocalInertiaTensorInverse = new Matrix3X3();

            //Create an events to modify the way interaction occurs.
            Body.CollisionInformation.Events.DetectingInitialCollision += RemoveFriction;

            Body.LinearDamping = 0;

            //Constructing a support finder immediately, we need to know about like how we're standing on things.
            SupportFinder = new SupportFinder(this);
            //Construct the motion constraint that tries to handle 3d movement.
            HorizontalMotionConstraint = new HorizontalMotionConstraint(this);
            VerticalMotionConstraint = new VerticalMotionConstraint(this);

            //Create the manager for the character's step behavior.
            StepManager = new StepManager(this);
            //Create the manager for the character's stance behavior.
            StanceManager = new StanceManager(this, crouchingHeight);
            //Create the manager to handle queries.
            QueryManager = new QueryManager(this);

            // Not sequential; the pair locks in the before-solver update allow controllers to run
            // in parallel.
            IsUpdatedSequentially = false;
            IsUpdating = true;

            // LockCharacterPairs casts this tag to ICharacterTag, both on this body and on the
            // bodies it touches.
            Body.CollisionInformation.Tag = new CharacterSynchronizer(Body);

            this.owner = owner;
            
            // The controller's own Tag must be an EntityTag; many methods read its Owner without a
            // null check.
            EntityTag tag = new EntityTag();
            tag.Owner = owner;
            this.Tag = tag;
        }

        private void Events_DetectingInitialCollision(EntityCollidable sender, BEPUphysics.Collidables.Collidable other, CollidablePairHandler pair)
        {
            bool found = false;
            if (pair.CollidableA.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Ladder ||
                pair.CollidableB.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Ladder)
            {
                if (pair.Contacts.Count > 0)
                {
                    if (pair.CollidableA.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Ladder)
                    {
                        if (Math.Abs(pair.CollidableA.BoundingBox.Max.Y - pair.CollidableB.BoundingBox.Min.Y) < 7.5 ||
                            (Math.Abs(pair.CollidableA.BoundingBox.Max.Y - pair.CollidableB.BoundingBox.Min.Y) < 15 && Body.LinearVelocity.Y < -100))
                        {
                            found = true;
                        }
                    }
                    else
                    {
                        if (Math.Abs(pair.CollidableB.BoundingBox.Max.Y - pair.CollidableA.BoundingBox.Min.Y) < 7.5 ||
                            (Math.Abs(pair.CollidableB.BoundingBox.Max.Y - pair.CollidableA.BoundingBox.Min.Y) < 15 && Body.LinearVelocity.Y < -100))
                        {
                            found = true;
                        }
                    }
                }
                if (Body.LinearVelocity.Y >= 0)
                    return;
                if (found)
                {
                    if (Body.LinearVelocity.Y > 0 || Body.IsDynamic)
                        pair.CollisionRule = CollisionRule.Normal;
                }
            }

            pair.CollisionRule = CollisionRule.Normal;
        }

        public void LockCharacterPairs()
        {
            //Collect up a list of involved characters.
            foreach (CollidablePairHandler pair in Body.CollisionInformation.Pairs)
            {
                ICharacterTag tag = (pair.BroadPhaseOverlap.EntryA == Body.CollisionInformation
                                        ? pair.BroadPhaseOverlap.EntryB
                                        : pair.BroadPhaseOverlap.EntryA).Tag as ICharacterTag;
                if (tag != null)
                {
                    involvedCharacters.Add(tag);
                }
            }
            if (involvedCharacters.Count > 0)
            {
                //Tag ourself.
                involvedCharacters.Add((ICharacterTag)Body.CollisionInformation.Tag);

                //Sort the involved characters list to avoid deadlocks.
                involvedCharacters.Sort(comparer);

                for (int i = 0; i < involvedCharacters.Count; i++)
                {
                    // Locks are taken in ascending InstanceId order, which the sort above
                    // guarantees, so two controllers that touch each other always lock in the same
                    // order and cannot deadlock. Own tag is added only when another character is
                    // involved; otherwise the list stays empty and nothing is locked.
                    System.Threading.Monitor.Enter(involvedCharacters[i]);
                }
            }
        }

        public void UnlockCharacterPairs()
        {
            // Monitors are released in the reverse order they were taken. Clearing the list lets
            // the next LockCharacterPairs start empty; calling this without a prior lock does
            // nothing.
            for (int i = involvedCharacters.Count - 1; i >= 0; i--)
            {
                System.Threading.Monitor.Exit(involvedCharacters[i]);
            }
            involvedCharacters.Clear();
        }

        void RemoveFriction(EntityCollidable sender, BroadPhaseEntry other, NarrowPhasePair pair)
        {
            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Ladder &&
                (Math.Abs(other.BoundingBox.Max.Y - Body.Position.Y + Body.Height / 2) < 2) && Body.IsDynamic)
            {
                pair.CollisionRule = CollisionRule.Normal;
            }

            //The pair owning entity is the character if it's not a general test/query.
            CollidablePairHandler collisionPair = pair as CollidablePairHandler;
            //Dynamic entities have their materials changed to play nicer with characters.
            if (collisionPair != null)
                collisionPair.UpdateMaterialProperties(new BEPUphysics.Materials.InteractionProperties());
        }

        /// <summary>
        /// Updates the bounding box used for collision detection.
        /// </summary>
        void ExpandBoundingBox()
        {
            //Expand the bounding box by a little bit in every direction to avoid failures to create contacts.
            if (Body.ActivityInformation.IsActive)
            {
                //This expandBoundingBox is euqal of CollisionMargin. It's to prevent the entity stuck with other thing caused by low computability.
                float expand = Body.CollisionInformation.Shape.CollisionMargin * 1.1f;
                Vector3 expansion = new Vector3();
                expansion.X = expand;
                // Y grows by the maximum step height both up and down, so steps and surfaces below
                // are already paired before the character reaches them.
                expansion.Y = StepManager.MaximumStepHeight; //Bigger stepdown means better ramp support!
                expansion.Z = expand;
                BoundingBox box = Body.CollisionInformation.BoundingBox;
                Vector3.Add(ref box.Max, ref expansion, out box.Max);
                Vector3.Subtract(ref box.Min, ref expansion, out box.Min);
                Body.CollisionInformation.BoundingBox = box;
            }
        }

        private void CollectSupportData()
        {

            this.SupportFinder.UpdateSupports();

            //Determine the support data for traction and rotate vectors, if possible.
            if (SupportFinder.HasSupport)
            {
                // With traction, traction data takes priority over plain support data.
                if (SupportFinder.SupportData.HasValue)
                {
                    //If the support has traction, then use it as the support for movement purposes.
                    //Having multiple supports complicates things....I may try to rethink this later, but for now this looks decent.
                    //For example, the support finder might say that we're on a wall and the floor.  This system would then interpret
                    //the floor as the support and ignore the wall.  The wall then resolves penetration and provides a large normal
                    //force that can be used to help keep the character up during normal navigation.  Quite effective, but slightly strange
                    //when the character's contact point switches between different supports while walking more or less straight.
                    if (this.SupportFinder.HasTraction)
                    {
                        supportData = this.SupportFinder.TractionData.Value;
                    }
                    else
                    {
                        supportData = SupportFinder.SupportData.Value;//latest support information in this frame
                    }
                }
            }
            else
            {
                // Reset when unsupported so that stale data from an earlier step is never used.
                supportData = new SupportData();
                //Have to set it to zero since the support didn't provide any valid information.  The support data could still be keeping
                //information from before that is out of context.
            }
        }

        //Called before the solver begins.
        void IBeforeSolverUpdateable.Update(float dt)
        {
            var robot = (Tag as EntityTag).Owner;

            // The locks cover everything up to the finally block. UnlockCharacterPairs must run
            // even if a step throws, or the other characters' monitors stay held.
            LockCharacterPairs();

            try
            {

                Vector3 stancePosition;

                // Contacts are corrected before support data is collected, so the support finder
                // works with contacts no deeper than the collision margin.
                this.CorrectContacts();

                // Traction is sampled before CollectSupportData refreshes it, so the frame on
                // which traction is newly gained can be detected below.
                bool hadTraction = this.SupportFinder.HasTraction;
                this.CollectSupportData(); //to build the friction
                Vector3 vrelativeVelocity;
                this.ComputeRelativeVelocity(ref this.supportData, out vrelativeVelocity);
                float verticalVelocity = Vector3.Dot(this.supportData.Normal, vrelativeVelocity);

                // On the frame of landing while still moving into the support, the support data is
                // dropped. The character then counts as unsupported for the rest of this step and
                // is not given a ground response in the same frame it arrives.
                if (this.SupportFinder.HasTraction == true && hadTraction == false && verticalVelocity < 0)
                {
                    this.SupportFinder.ClearSupportData();
                    this.supportData = new SupportData();
                }

                // Both motion constraints are switched off in this update, so the velocities set
                // here are not overridden by the constraints.
                this.VerticalMotionConstraint.IsActive = false;
                this.HorizontalMotionConstraint.IsActive = false;

                // On a ladder, gravity is cancelled by zeroing velocity every step. A
                // movingInLadder of 1 or -1 climbs at LADDERSPEED (47 units/s by default); any
                // other value holds the character still.
                if (this.ignoreGravity)
                {
                    Body.LinearVelocity = Vector3.Zero;
                    if (this.movingInLadder == 1)
                        Body.LinearVelocity = new Vector3(0, LADDERSPEED, 0);
                    else if (this.movingInLadder == -1)
                        Body.LinearVelocity = new Vector3(0, -LADDERSPEED, 0);
                }

                bool receivedimpulse = false;
                Vector3 impulse;

                foreach (OtherContact headContact in this.SupportFinder.headContacts)
                {
                    // Hitting a player or stage block with the head cancels a pending jump and
                    // sets receivedimpulse, which blocks a jump from true support later in this
                    // step.
                    if (headContact.Collidable.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player ||
                            headContact.Collidable.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    {
                        this.tryToJump = false;
                        receivedimpulse = true;
                        if (Body.LinearVelocity.Y > 0)
                        {
                            Body.LinearVelocity = new Vector3(Body.LinearVelocity.X, 0, Body.LinearVelocity.Z);
                        }
                        if (headContact.Collidable.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                        {
                            var enemyrobot = (headContact.Entity.Tag as EntityTag).Owner as Robot;
                            var playerrobot = (Tag as EntityTag).Owner as Robot;
                            // The robot touching this one's head receives this robot's
                            // AditionalLinearSpeed.
                            enemyrobot.AditionalLinearSpeed = playerrobot.AditionalLinearSpeed;
                        }
                    }
                    // A pushable block falling faster than 10 units/s onto the head crushes the
                    // character: ProtoMan is killed, any other robot is removed.
                    if (headContact.Collidable.CollisionRules.Group == CollisionDefinitions.CollisionGroups.PushableBlock &&
                        headContact.Entity.LinearVelocity.Y < -10)
                    {
                        var playerrobot = (Tag as EntityTag).Owner as Robot;
                        if (playerrobot is ProtoMan)
                            playerrobot.Kill();
                        else
                            playerrobot.Remove();
                    }
                    else
                    {
                        // Any other head contact stops upward motion; with AffectedByTimeStop the
                        // remaining X/Z speed is also scaled by Globals.speedPlayer.
                        if (Body.LinearVelocity.Y > 0)
                        {
                            if (AffectedByTimeStop)
                                Body.LinearVelocity = new Vector3(Body.LinearVelocity.X, 0, Body.LinearVelocity.Z) * Globals.speedPlayer;
                            else
                                Body.LinearVelocity = new Vector3(Body.LinearVelocity.X, 0, Body.LinearVelocity.Z);
                        }
                    }
                }
                // A jump is only attempted while not crouching. tryToJump is reset unconditionally
                // further down, so a request not served in this step is dropped.
                if (this.tryToJump && this.StanceManager.CurrentStance != Stance.Crouching)
                {

                    bool ignoringPlatform = false;
                    // Standing on a ProtoMan that is itself in its Jump state suppresses jumping,
                    // whether it is found among the supports or as the main support.
                    foreach (SupportContact support in this.SupportFinder.Supports)
                    {
                        if (support.Support.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
                        {
                            var ptag = support.Entity.Tag as EntityTag;
                            if (ptag.Owner is ProtoMan && (ptag.Owner as ProtoMan).State == EnemyStates.Jump)
                                ignoringPlatform = true;
                        }
                    }
                    if (this.SupportFinder.SupportData.HasValue)
                    {
                        if (this.SupportFinder.SupportData.Value.Entity != null &&
                            this.SupportFinder.SupportData.Value.Entity.Tag != null)
                        {
                            var ptag = this.SupportFinder.SupportData.Value.Entity.Tag as EntityTag;
                            if (ptag.Owner is ProtoMan && (ptag.Owner as ProtoMan).State == EnemyStates.Jump)
                                ignoringPlatform = true;
                        }
                    }

                    impulse = Vector3.Zero;

                    // A jump from true support needs traction, or a ProtoMan owner whose canJump
                    // returns true.
                    if (this.SupportFinder.HasTraction || ((this.owner as ProtoMan) != null && (this.owner as ProtoMan).canJump() == true)) //Jumping from true support
                    {
                        if (!receivedimpulse && !ignoringPlatform)
                        {
                            float dot = Vector3.Dot(Body.OrientationMatrix.Up, vrelativeVelocity);
                            if (this.SupportFinder.SupportData.HasValue &&
                                this.SupportFinder.SupportData.Value.Entity != null &&
                                this.SupportFinder.SupportData.Value.Entity.Tag != null &&
                                (this.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).Type == EntityTag.EntityType.StageBlockEnemies)
                            {
                                // On StageBlockEnemies supports, vertical velocity is zeroed first
                                // so the support's motion does not add to the jump.
                                Body.LinearVelocity = new Vector3(Body.LinearVelocity.X, 0, Body.LinearVelocity.Z);
                            }
                            // Clamped so a negative jump speed can never push the character down;
                            // the setter already rejects negatives.
                            float longSpeed = Math.Max(this.jumpSpeed, 0);

                            if (this.SupportFinder.SupportData.HasValue &&
                                this.SupportFinder.SupportData.Value.Entity != null &&
                                this.SupportFinder.SupportData.Value.Entity.Tag is EntityTag)
                            {
                                var raft = (this.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).Owner as Raft;
                                if (raft != null)
                                {
                                    raft.IsActive();
                                }
                            }

                            this.ApplyJumpVelocity(ref this.supportData, Body.OrientationMatrix.Up * longSpeed + impulse, ref vrelativeVelocity);
                            // Contacts and support data are cleared after jumping, so the surface
                            // just left does not count as support for the rest of this step.
                            foreach (CollidablePairHandler pair in Body.CollisionInformation.Pairs)
                            {
                                pair.ClearContacts();
                            }
                            this.SupportFinder.ClearSupportData();
                            this.supportData = new SupportData();
                        }
                    }
                    else if (this.SupportFinder.HasSupport && !ignoringPlatform)
                    {
                        //Non-'true' supports are allowed to be used in conjunction with jumping if there was no true support.
                        float dot = Vector3.Dot(this.supportData.Normal, vrelativeVelocity);
                        float longSpeed = Math.Max(this.jumpSpeed, 0);
                        if (this.SupportFinder.SupportData.HasValue
                            && this.SupportFinder.SupportData.Value.Entity != null &&
                            this.SupportFinder.SupportData.Value.Entity.Tag is EntityTag)
                        {
                            var raft = (this.SupportFinder.SupportData.Value.Entity.Tag as EntityTag).Owner as Raft;
                            // From an active raft the jump gains an extra 30 units/s along X, and
                            // the owner's AdditionalGravity is added to the velocity.
                            if (raft != null && raft.IsActive())
                            {
                                impulse = new Vector3(30f, 0, 0);
                                if (AffectedByTimeStop)
                                    Body.LinearVelocity += ((Tag as EntityTag).Owner as Robot).AdditionalGravity * Globals.speedPlayer;
                                else
                                    Body.LinearVelocity += ((Tag as EntityTag).Owner as Robot).AdditionalGravity;
                            }
                        }

                        this.ApplyJumpVelocity(ref this.supportData, Vector3.Up * longSpeed + impulse, ref vrelativeVelocity);
                        foreach (CollidablePairHandler pair in Body.CollisionInformation.Pairs)
                        {
                            pair.ClearContacts();
                        }
                        this.SupportFinder.ClearSupportData();
                        this.supportData = new SupportData();
                    }
                }

                this.tryToJump = false;
                //Handle a stance transition 
                if (this.StanceManager.CurrentStance == this.StanceManager.DesiredStance && this.SupportFinder.HasSupport)
                {
                    if (this.StanceManager.UpdateStance(out stancePosition))
                    {
                        TeleportToPosition(stancePosition, dt);
                    }
                }
                // While standing, a support penetration deeper than 0.3 lifts the body out by
                // almost the full depth. For example, a depth of 0.5 moves it up by 0.499.
                if (supportData.Depth > 0.3 && StanceManager.CurrentStance == Stance.Standing && this.StanceManager.DesiredStance == Stance.Standing)
                {
                    TeleportToPosition(Position + new Vector3(0, supportData.Depth - 0.001f, 0), dt);
                }
            }
            finally
            {
                UnlockCharacterPairs();
            }
            //Update the gathered information with the newly set support data and ride velocity.
            Vector3 motionDirection = new Vector3(this.HorizontalMotionConstraint.MovementDirection.X, 0, this.HorizontalMotionConstraint.MovementDirection.Y);
            // Support data is recomputed in the current movement direction after the locks are
            // released. MovementDirection X/Y map to world X/Z.
            this.SupportFinder.GetTractionInDirection(ref motionDirection, out supportData);

            //This all needs to atomically occur; an entry into the query manager should not occur while the data is only partially complete.


            bool reused = HorizontalMotionConstraint.SupportData.SupportObject != supportData.SupportObject || VerticalMotionConstraint.SupportData.SupportObject != supportData.SupportObject;
            // The constraint lock is entered only when either constraint's support object changes,
            // so that both constraints receive the new data together.
            if (reused)
            {
                CharacterSynchronizer.ConstraintAccessLocker.Enter();
            }
            HorizontalMotionConstraint.SupportData = supportData;
            VerticalMotionConstraint.SupportData = supportData;
            if (reused)
            {
                CharacterSynchronizer.ConstraintAccessLocker.Exit();
            }

        }

        private void TeleportToPosition(Vector3 newPosition, float dt)
        {
            // The world transform is updated and every pair re-collided at once, so contacts and
            // support data match the new position within the same step.
            Body.Position = newPosition;
            Quaternion orientation = Body.Orientation;
            Body.CollisionInformation.UpdateWorldTransform(ref newPosition, ref orientation);

            foreach (CollidablePairHandler pair in Body.CollisionInformation.Pairs)
            {
                pair.ClearContacts();
                pair.UpdateCollision(dt);
            }
            CollectSupportData();
        }

        /// <summary>
        /// Resets contacts back such that the character doesn't penetrate shapes by more than the collision margin.
        /// </summary>
        private void CorrectContacts()
        {
            //Gather some frequently used data so that the fields aren't queried over and over.
            Vector3 down = Body.OrientationMatrix.Down;
            Vector3 location = Body.Position;

            // Half height and radius are shrunk by the collision margin. The variable radiusSquared holds
            // the squared radius and is compared against squared distances.
            float shapeHeight = Body.Height * .5f - Body.CollisionInformation.Shape.CollisionMargin;
            float shapeRadius = Body.Radius - Body.CollisionInformation.Shape.CollisionMargin;
            float radiusSquared = shapeRadius * shapeRadius;
            //The goal is to prevent the collision system from detecting deep penetration contacts.
            //Prevent the collision system from detecting them by simply repositioning the contacts by their local collision margin.
            //That is, project each contact so that it is only as deeply penetrated as the collision margin.
            //The amount of projection is based on the configuration of the shape.
            foreach (CollidablePairHandler pair in Body.CollisionInformation.Pairs)
            {
                foreach (ContactInformation contact in pair.Contacts)
                {
                    Contact detailedContact = contact.Contact;
                    float verticalDistance;
                    //Compute the ray from the character's position to the contact position.
                    Vector3 ray = detailedContact.Position - Body.Position;


                    //If the contact's vertical distance from the center is beyond the its height, then project it along the Y axis and radially.
                    Vector3.Dot(ref ray, ref down, out verticalDistance);

                    // Only contacts beyond the lower cap plane, measured downward from the center,
                    // are reprojected; contacts along the side are left as they are.
                    if (verticalDistance > shapeHeight)
                    {
                        //It is penetrating too much; correct it.
                        Vector3.Dot(ref ray, ref down, out verticalDistance);
                        Vector3 tempVector;
                        Vector3.Multiply(ref down, verticalDistance, out tempVector);
                        //'Tempvector' is the closest point on the centerline to the contact.  Subtracting tempVector from ray puts the
                        //other end at the cylinder's outer radius.
                        Vector3.Subtract(ref ray, ref tempVector, out tempVector);

                        float radialDistanceSquared = tempVector.LengthSquared();

                        //If the contact is beyond the radius of the cylinder, then project it radially onto the sphere.
                        if (radialDistanceSquared > radiusSquared)
                        {
                            Vector3.Multiply(ref tempVector, shapeRadius / (float)Math.Sqrt(radialDistanceSquared), out tempVector);
                            //tempVector is now at the shapeRadius distance from the centerline, but still along the cylinder's shape - not the centerline.
                        }
                        //Either way, project the contact back onto the cylinder.
                        //Move the base for the ray to the shape's center plus the vertical distance component, and use the radial component as a ray free of shape distortions.
                        Vector3.Multiply(ref down, shapeHeight, out ray);
                        Vector3.Add(ref ray, ref tempVector, out ray);
                        Vector3.Add(ref ray, ref location, out ray);

                        Vector3 normal;
                        Vector3.Subtract(ref detailedContact.Position, ref ray, out normal);

                        radialDistanceSquared = normal.LengthSquared();

                        // The check guards the division below; a contact at the projected point
                        // has no usable direction.
                        if (radialDistanceSquared > Toolbox.Epsilon) //Can only do this if the center of the cap is not in the contact.  Redirecting it wouldn't be valid.
                        {
                            Vector3.Divide(ref normal, (float)Math.Sqrt(radialDistanceSquared), out normal);

                            Vector3.Dot(ref normal, ref down, out verticalDistance);
                            float similarToGroundDot;
                            Vector3.Dot(ref detailedContact.Normal, ref down, out similarToGroundDot);
                            //If the contact normal says the normal is not on the same side as the projection direction, force it to be.
                            //Never let dots reject bad contacts; it could conflict with the depth.
                            if (Math.Abs(verticalDistance) > Math.Abs(similarToGroundDot))
                            {
                                Vector3.Dot(ref normal, ref detailedContact.Normal, out verticalDistance);
                                // The new normal is flipped to agree in sign with the old one.
                                // Depth is then scaled by the cosine between them, so it never
                                // grows.
                                if (verticalDistance < 0)
                                {
                                    Vector3.Negate(ref normal, out normal);
                                    verticalDistance = -verticalDistance;
                                }
                                detailedContact.PenetrationDepth *= verticalDistance;
                                detailedContact.Normal = normal;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Computes the relative velocity between the character and its current support.
        /// </summary>
        /// <param name="supportData">Support data used to compute relative velocity.</param>
        /// <param name="relativeVelocity">Velocity of the character relative to the support.</param>
        private void ComputeRelativeVelocity(ref SupportData supportData, out Vector3 relativeVelocity)
        {
            relativeVelocity = Body.LinearVelocity;

            //Don't waste time looking at riding velocity if the support doesn't have an entity.
            if (SupportFinder.HasSupport)
            {
                Vector3 vSupportVelocity;
                EntityCollidable collidable = supportData.SupportObject as EntityCollidable;
                bool lockTaken = false;
                if (collidable != null)
                {
                    //This computes the support's velocity.
                    if (lockTaken = collidable.Entity.IsDynamic)
                    {
                        collidable.Entity.Locker.Enter();
                    }
                    try
                    {
                        vSupportVelocity = Toolbox.GetVelocityOfPoint(supportData.Position, collidable.Entity);
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            collidable.Entity.Locker.Exit();
                        }
                    }
                    //Compute the relative velocity of the character based on the separating axis.
                    Vector3.Subtract(ref relativeVelocity, ref vSupportVelocity, out relativeVelocity);
                }
            }
        }

        /// <summary>
        /// Applies the jump velocity to the character and any supporting entity, if present.
        /// </summary>
        private void ApplyJumpVelocity(ref SupportData supportData, Vector3 velocityChange, ref Vector3 relativeVelocity)
        {
            // Vertical velocity is discarded first, so the jump sets the upward speed rather than
            // adding to it. For example, (20,-50,0) with a jump of 100 becomes (20,100,0) when not
            // affected by time stop.
            Body.LinearVelocity *= new Vector3(1, 0, 1);
            //Apply the velocity change to the character.
            if (AffectedByTimeStop)
                Body.LinearVelocity += velocityChange * Globals.speedPlayer;
            else
            {
                if (relativeVelocity.Y < 0)
                {
                    // A PowerMuscler falling relative to its support also adds that relative
                    // velocity to the jump.
                    if (!(((EntityTag)this.Tag).Owner is PowerMuscler))
                        Body.LinearVelocity += velocityChange;
                    else
                        Body.LinearVelocity += velocityChange + relativeVelocity;
                }
                else
                {
                    Body.LinearVelocity += velocityChange;
                }
            }

            EntityCollidable collidable = supportData.SupportObject as EntityCollidable;
            // For dynamic supports, only the relative velocity is scaled by 1 + jumpForceFactor.
            // With the default 100, a change of 100 adds 10100 to relativeVelocity; nothing is
            // applied to the support here.
            if (collidable != null && collidable.Entity.IsDynamic)
            {
                Vector3 change;
                change = velocityChange * jumpForceFactor;
                velocityChange += change;
            }
            Vector3.Add(ref relativeVelocity, ref velocityChange, out relativeVelocity);
        }

        public void CancelJump()
        {
            this.tryToJump = false;
            // Only upward speed is cut; a falling character keeps its fall. With time stop, X/Z
            // are also scaled by Globals.speedPlayer.
            if (Body.LinearVelocity.Y > 0)
            {
                if (AffectedByTimeStop)
                    Body.LinearVelocity = new Vector3(Body.LinearVelocity.X, 0, Body.LinearVelocity.Z) * Globals.speedPlayer;
                else
                    Body.LinearVelocity = new Vector3(Body.LinearVelocity.X, 0, Body.LinearVelocity.Z);
            }
        }

        private void ChangeVelocityUnilaterally(Vector3 velocityChange, ref Vector3 relativeVelocity)
        {

            //Apply the velocity change to the character.
            if (AffectedByTimeStop)
                Body.LinearVelocity += velocityChange * Globals.speedPlayer;
            else
                Body.LinearVelocity += velocityChange;
            Vector3.Add(ref relativeVelocity, ref velocityChange, out relativeVelocity);
        }

        public void Jump()
        {
            // Only sets a request; it is consumed or dropped in the next before-solver update.
            this.tryToJump = true;
        }

        public override void OnAdditionToSpace(BEPUphysics.ISpace newSpace)
        {
            newSpace.Add(Body);
            newSpace.Add(this.HorizontalMotionConstraint);
            newSpace.Add(this.VerticalMotionConstraint);
            ((Space)newSpace).BoundingBoxUpdater.Finishing += ExpandBoundingBox;

            Body.AngularVelocity = new Vector3();
            Body.LinearVelocity = new Vector3();
        }

        public override void OnRemovalFromSpace(BEPUphysics.ISpace oldSpace)
        {
            oldSpace.Remove(Body);
            oldSpace.Remove(this.HorizontalMotionConstraint);
            oldSpace.Remove(this.VerticalMotionConstraint);
            ((Space)oldSpace).BoundingBoxUpdater.Finishing -= ExpandBoundingBox;

            // Support data from the old space is cleared so it is not used after re-adding.
            SupportFinder.ClearSupportData();


            Body.AngularVelocity = new Vector3();
            Body.LinearVelocity = new Vector3();
        }

        private class Comparer : IComparer<ICharacterTag>
        {
            public int Compare(ICharacterTag x, ICharacterTag y)
            {
                // Orders by InstanceId ascending, giving every controller the same lock order.
                if (x.InstanceId < y.InstanceId)
                    return -1;
                if (x.InstanceId > y.InstanceId)
                    return 1;
                return 0;
            }
        }
    }
}
