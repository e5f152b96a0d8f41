/*
 * Holds the shared state and queries for robot actors built on XNA's GameComponent and a
 * BEPUphysics body: life, weapons, per-damage-type multipliers, and the plane the body is locked
 * to. The contact queries walk the pair list of the sprite's body and sort StageBlock contacts
 * into ground, ceiling, front wall or back wall by their height against the feet or head line and
 * by the contact normal. SetAxis swaps a PointOnPlaneJoint between a constant-Z and a constant-X
 * plane, and the wall checks, Activate and the XZ distance query read that orientation. Damage
 * goes through TakeDamage, which scales by damageChart and never lets life drop below zero, while
 * MakeDamage finds players touching a body and calls their TakeDamage. Remove removes the sprite,
 * every weapon and the component registration, and IsRemoved reports this by checking the game's
 * component list.
 */
using System;
using System.Collections.Generic;
using BEPUphysics;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Entities;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.PositionUpdating;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;



namespace MM25D
{
    public abstract class Robot : GameComponent, ISpawnable, IDamageable, IActivatable, IControllable
    {
        /// <summary>
        /// Damage type and amount this robot deals on contact; the parameterless MakeDamage passes
        /// both to the touched player's TakeDamage.
        /// </summary>
        protected damageID damageID;
        protected float damageVal;

        public List<Weapon> _weapons = new List<Weapon>();
        /// <summary>
        /// Written only by Activate here, from the activation distances below.
        /// </summary>
        protected bool _activated;
        protected string _uniqueName;
        protected string _className;
        /// <summary>
        /// The Life setter caps values at 28, but TakeDamage writes this field directly and only
        /// ever lowers it.
        /// </summary>
        protected float _life;

        public Vector3 AdditionalGravity = Vector3.Zero;
        public Vector3 WaterAdditionalGravity = Vector3.Zero;

        protected Texture2D _HealthBarElement;

        private float _JumpSpeed = 100.0f;

        protected Weapon _weapon;
        //Distance needed to activate enemies.
        protected float distanceActivate;
        protected float distanceDeActivate = float.MaxValue;
        protected float XdistanceActivate;
        protected float XdistanceDeActivate = float.MaxValue;
        protected float YdistanceActivate;
        protected float YdistanceDeActivate = float.MaxValue;

        /// <summary>
        /// Public field behind AditionalLinearSpeed; writing it directly skips the timer refresh
        /// that the property setter does.
        /// </summary>
        public Vector3 _aditionalLinearSpeed = Vector3.Zero;
        Vector3 _aditionalSpeed = Vector3.Zero;
        /// <summary>
        /// Copied into aditionallineartimer each time AditionalLinearSpeed is assigned.
        /// </summary>
        protected float aditionallinearspeedtimer = 100.0f;

        /// <summary>
        /// popjZ holds the body on a plane of constant Z (HORIZONTAL) and popjX holds it on a plane
        /// of constant X (DEPTH); SetAxis removes one from the physics system before adding the
        /// other.
        /// </summary>
        protected PointOnPlaneJoint popjZ;
        protected PointOnPlaneJoint popjX;

        protected float aditionallineartimer = 0.0f;

        //true when pointed to up.
        protected bool IsGoingUp = false;

        private bool invertMovement = false;

        /// <summary>
        /// True while the constant-Z plane (HORIZONTAL) is in force; it starts true, matching the
        /// HORIZONTAL default of _orientation.
        /// </summary>
        bool isAxisZ = true;

        /// <summary>
        /// Distance from the body's centre to the feet and head lines used by the contact checks; a
        /// body at Y=20 has its feet line at 12.5 and its head line at 27.5.
        /// </summary>
        protected float _halfHeight = 7.5f;

        private Orientation _orientation = Orientation.HORIZONTAL;

        protected SpriteObject _sprite;

        //true if on ground
        protected bool _onGround;
        protected bool start = true;

        /// <summary>
        /// Registers against MM25DGame.Instance, so that singleton must exist before any robot is
        /// constructed.
        /// </summary>
        public Robot()
            : base(MM25DGame.Instance)
        {
        }

        /// <summary>
        /// Each concrete robot sets itself up from its spawn parameters here.
        /// </summary>
        public abstract void Init(MM25DContentLibBase.SpawnableParametersBase parameters);


        public bool Activated { get { return _activated; } }

        public string ClassName
        {
            get { return _className; }
            set { _className = value; }
        }
        public string UniqueName
        {
            get { return _uniqueName; }
            set { _uniqueName = value; }
        }

        public Texture2D HealthBarElement { get { return _HealthBarElement; } }

        public float Life
        {
            get { return _life; }
            // Caps only the upper end: setting 40 stores 28, while negative values are stored
            // unchanged.
            set 
            { 
                _life = value;
                if (_life > 28)
                    _life = 28;
            }
        }

        virtual public void StartTimeSlow() { }
        virtual public void StopTimeSlow() { }

        /// <summary>
        /// Multiplier per damage type; a type not listed counts as 1, and a value of 0 or less
        /// makes TakeDamage refuse the hit and return -1.
        /// </summary>
        protected Dictionary<damageID, float> damageChart = new Dictionary<damageID, float>();
         
        //Damages a player touching this robot.
        public bool MakeDamage()
        {
            // Walks every collision pair of this body; a pair is skipped unless at least one of
            // its two entries is in the Player group.
            foreach (CollidablePairHandler pair in ((Collidable)Sprite.Body.CollisionInformation).Pairs)
            {
                if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) 
                    & !pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                    continue;

                // Takes whichever entry is not this body, then reads its Entity's Tag to find
                // which player it belongs to.
                Collidable col =  (pair.BroadPhaseOverlap.EntryA == Sprite.Body.CollisionInformation ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as Collidable;
               
                EntityCollidable otherCollider = col as EntityCollidable;

                for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                {
                    // Players are matched by body Tag, and this robot's own player entry is
                    // skipped, so a player's robot never damages itself this way.
                    if (MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag!=null && MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(otherCollider.Entity.Tag) && MM25DGame.Instance.Players[i].Robot != this)
                    {
                        // TakeDamage returns -1 when the hit is refused, so only an accepted hit
                        // ends the search with true; a refused one lets the loop try further
                        // players and pairs.
                        if (MM25DGame.Instance.Players[i].Robot.TakeDamage(this.damageID, damageVal) != -1)
                            return true;
                    }
                }
            }

            return false;         
        }

        //Damages a player touching the given entity.
        public bool MakeDamage(Entity ent, damageID dam, float damage)
        {
            // Same search, but it starts from any given entity with a caller-chosen damage type
            // and amount, and it has no self-exclusion.
            foreach (CollidablePairHandler pair in ((Collidable)ent.CollisionInformation).Pairs)
            {
                if (!pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player) 
                    & !pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Player))
                    continue;

                Collidable col = (pair.BroadPhaseOverlap.EntryA == ent.CollisionInformation ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as Collidable;

                EntityCollidable otherCollider = col as EntityCollidable;


                for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                {
                    if (MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(otherCollider.Entity.Tag))
                    {
                        if (MM25DGame.Instance.Players[i].Robot.TakeDamage(dam, damage) != -1)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The setter replaces the whole list; Remove later removes every weapon in whatever list
        /// is held then.
        /// </summary>
        public List<Weapon> Weapons
        {
            get { return _weapons; }
            set { _weapons = value; }
        }

        public float JumpSpeed
        {
            get { return _JumpSpeed; }
            set { _JumpSpeed = value; }
        }

        public Vector3 AditionalLinearSpeed
        {
            get { return _aditionalLinearSpeed; }
            set 
            { 
                _aditionalLinearSpeed = value;
                aditionallineartimer = aditionallinearspeedtimer;
            }
        }

        public Vector3 AditionalSpeed
        {
            get { return _aditionalSpeed; }
            set { _aditionalSpeed = value; }
        }


        /// <summary>
        /// True while the HORIZONTAL constant-Z plane lock is the current one.
        /// </summary>
        public bool CurrentIgnoredAxisISZ()
        {
            return isAxisZ;
        }


        public Orientation GetOrientation()
        {
            return _orientation;
        }

        public bool InvertMovement()
        {
            return invertMovement;
        }

        public void setInvertMovement(bool value)
        {
            invertMovement = value;
        }

        //Checks if the robot is Colliding with the walls.
        public bool CollidingWithWall()
        {
            // A StageBlock contact counts as a wall only when it lies at least 0.1 from the feet
            // line, so contacts under the robot are ignored, and its normal axis must match the
            // orientation: Z in DEPTH, X in HORIZONTAL.
            foreach (CollidablePairHandler pair in ((Collidable)_sprite.Body.CollisionInformation).Pairs)
            {
                foreach (ContactInformation contact in pair.Contacts)
                {
                    
                        if (pair.CollidableA.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                           pair.CollidableB.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                        {
                            if (Math.Abs(contact.Contact.Position.Y - (_sprite.Body.Position.Y - _halfHeight)) >= 0.1f)
                            {
                                if (contact.Contact.Normal.Z != 0)
                                {
                                    if (GetOrientation() != Orientation.DEPTH)
                                        continue;
                                    // MirrorHz picks the facing side: in DEPTH a mirrored robot
                                    // reports contacts at or below its own Z, and an unmirrored
                                    // one reports contacts above it.
                                    if (Sprite.MirrorHz)
                                    {
                                        if (contact.Contact.Position.Z > Sprite.Body.Position.Z)
                                            continue;
                                        else
                                            return true;
                                    }
                                    else
                                    {
                                        if (contact.Contact.Position.Z <= Sprite.Body.Position.Z)
                                            continue;
                                        else
                                            return true;
                                    }
                                }
                                else if (contact.Contact.Normal.X != 0 && GetOrientation() == Orientation.HORIZONTAL)
                                {
                                    // In HORIZONTAL a mirrored robot reports contacts at or past
                                    // its own X, and an unmirrored one reports contacts before it;
                                    // for example, unmirrored at X=10, a contact at X=8 returns
                                    // true.
                                    if (Sprite.MirrorHz)
                                    {
                                        if (contact.Contact.Position.X < Sprite.Body.Position.X)
                                            continue;
                                        else
                                            return true;
                                    }
                                    else
                                    {
                                        if (contact.Contact.Position.X >= Sprite.Body.Position.X)
                                            continue;
                                        else
                                            return true;
                                    }
                                }
                            }

                        }
  
                }
            }


            return false;
        }

        //Checks if the robot is Colliding with the walls.
        public bool CollidingWithBackWall()
        {
            // Uses the same filters as CollidingWithWall but reports the opposite side: in DEPTH,
            // mirrored means Z above the body and unmirrored means Z at or below; in HORIZONTAL,
            // mirrored means X before the body and unmirrored means X at or past it.
            foreach (CollidablePairHandler pair in ((Collidable)_sprite.Body.CollisionInformation).Pairs)
            {
                foreach (ContactInformation contact in pair.Contacts)
                {
                    if (pair.CollidableA.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                       pair.CollidableB.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    {
                        if (Math.Abs(contact.Contact.Position.Y - (_sprite.Body.Position.Y - _halfHeight)) >= 0.1f)
                        {
                            if (contact.Contact.Normal.Z != 0)
                            {
                                if (GetOrientation() != Orientation.DEPTH)
                                    continue;
                                if (Sprite.MirrorHz)
                                {
                                    if (contact.Contact.Position.Z <= Sprite.Body.Position.Z)
                                        continue;
                                    else
                                        return true;
                                }
                                else
                                {
                                    if (contact.Contact.Position.Z > Sprite.Body.Position.Z)
                                        continue;
                                    else
                                        return true;
                                }
                            }
                            else if (contact.Contact.Normal.X != 0 && GetOrientation() == Orientation.HORIZONTAL)
                            {
                                if (Sprite.MirrorHz)
                                {
                                    if (contact.Contact.Position.X >= Sprite.Body.Position.X)
                                        continue;
                                    else
                                        return true;
                                }
                                else
                                {
                                    if (contact.Contact.Position.X >= Sprite.Body.Position.X)
                                        return true;
                                }
                            }
                        }
                    }

                }
            }


            return false;
        }

        /// <summary>
        /// Returns true on the first StageBlock contact near the head line; contacts with any other
        /// group never count.
        /// </summary>
        public bool CollidingCeiling()
        {
            foreach (CollidablePairHandler pair in ((Collidable)_sprite.Body.CollisionInformation).Pairs)
            {
                foreach (ContactInformation contact in pair.Contacts)
                {
                    if (pair.CollidableA.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                       pair.CollidableB.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    {
                        // A ceiling contact must lie within 0.3 of the head line, which is body Y
                        // plus _halfHeight, and have a nonzero Y normal.
                        if ((Math.Abs(contact.Contact.Position.Y - (_sprite.Body.Position.Y + _halfHeight)) < 0.3f) &&
                            contact.Contact.Normal.Y != 0)
                        {
                            return true;
                        }
                    }

                }
            }


            return false;
        }

        //Checks if the robot is Colliding with the floor.
        public bool CollidingWithGround()
        {
            // Example: with the body at Y=20 and _halfHeight 7.5, a StageBlock contact between
            // Y=12.2 and 12.8 with a nonzero Y normal counts as ground.
            foreach (CollidablePairHandler pair in ((Collidable)_sprite.Body.CollisionInformation).Pairs)
            {
                foreach (ContactInformation contact in pair.Contacts)
                {
                    if (pair.CollidableA.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                       pair.CollidableB.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    {
                        if (Math.Abs(contact.Contact.Position.Y - (_sprite.Body.Position.Y - _halfHeight)) < 0.3f &&
                            contact.Contact.Normal.Y != 0)
                        {
                            return true;
                        }
                    }

                }
            }


            return false;
        }

        //Sets the axis axis of the game.
        public void SetAxis(Orientation orientation)
        {
            // Stored before the early returns, so GetOrientation reflects the request even when no
            // joint changes.
            _orientation = orientation;

            switch (orientation)
            {
                case Orientation.HORIZONTAL:

                    // Because isAxisZ starts true, a HORIZONTAL request made before any DEPTH
                    // request returns here without adding popjZ.
                    if (isAxisZ)
                        return;

                    isAxisZ = true;
                    _sprite.RotateZ = false;
                   
                    if (popjX != null)
                    {
                        // Removing the other joint first keeps the body from being held by both
                        // planes at once.
                        MM25DGame.Instance.PhysicsSystem.Remove(popjX);
                    }
                    // With a null second entity the joint ties the body to a world-fixed plane
                    // through its current position with normal UnitZ, so it keeps its present Z
                    // and moves freely in X and Y.
                    popjZ = new PointOnPlaneJoint(_sprite.Body, null, _sprite.Body.Position, Vector3.UnitZ, _sprite.Body.Position);
                    MM25DGame.Instance.PhysicsSystem.Add(popjZ);
                    break;
                case Orientation.DEPTH:

                    if (!isAxisZ)
                        return;

                    isAxisZ = false;

                    if (popjZ != null)
                    {
                        MM25DGame.Instance.PhysicsSystem.Remove(popjZ);
                    }
                    // RotateZ marks DEPTH mode on the sprite; DistanceXZToClosestPlayer reads a
                    // player's RotateZ to choose between the Z and X axes.
                    _sprite.RotateZ = true;
                    // Anchored at the current position, so the body keeps its present X and moves
                    // in Z and Y.
                    popjX = new PointOnPlaneJoint(_sprite.Body, null, _sprite.Body.Position, Vector3.UnitX, _sprite.Body.Position);
                    MM25DGame.Instance.PhysicsSystem.Add(popjX);
                    break;
            }
        }
  
        public float DistanceToPlayer(Player player)
        {
            return Vector3.Distance(Sprite.Body.Position , player.Robot.Sprite.Body.Position);
        }
        public float XdistanceToPlayer(Player player)
        {
            return Math.Abs(player.Robot.Sprite.Body.Position.X - Sprite.Body.Position.X);
        }
        public float ZdistanceToPlayer(Player player)
        {
            return Math.Abs(player.Robot.Sprite.Body.Position.Z - Sprite.Body.Position.Z);
        }
        /// <summary>
        /// Compares absolute heights, so a player at Y=-5 and a robot at Y=5 give 0.
        /// </summary>
        public float YdistanceToPlayer(Player player)
        {
            return Math.Abs(Math.Abs(player.Robot.Sprite.Body.Position.Y) - Math.Abs(Sprite.Body.Position.Y));
        }

        /// <summary>
        /// True once Remove has taken the robot out of the game's components, and also before it
        /// has ever been added.
        /// </summary>
        public bool IsRemoved()
        {
            return !base.Game.Components.Contains(this);
        }

        /// <summary>
        /// Checks player 0, plus player 1 in MULTIPLAYER mode, so Players must hold that many
        /// entries; the loop always runs at least once.
        /// </summary>
        public float DistanceToClosestPlayer()
        {
            float res = float.MaxValue;
            float distance;
            for (int i = 0; i < (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER ? 2 : 1); i++)
            {
                distance = DistanceToPlayer(MM25DGame.Instance.Players[i]);

                if (distance < res)
                    res = distance;
            }

            return res;
        }

        /// <summary>
        /// For each player it uses the Z gap when that player's sprite has RotateZ set and the X
        /// gap otherwise; e.g. a player in DEPTH at Z=40 against a robot at Z=10 gives 30, whatever
        /// their X.
        /// </summary>
        public float DistanceXZToClosestPlayer()
        {
            float res = float.MaxValue;
            float distance;
            for (int i = 0; i < (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER ? 2 : 1); i++)
            {
                if (MM25DGame.Instance.Players[i].Robot.Sprite.RotateZ)
                {
                    distance =Math.Abs(MM25DGame.Instance.Players[i].Robot.Sprite.Body.Position.Z - Sprite.Body.Position.Z);
                    if (distance < res)
                        res = distance;
                }
                else
                {
                    distance = Math.Abs(MM25DGame.Instance.Players[i].Robot.Sprite.Body.Position.X - Sprite.Body.Position.X);

                    if (distance < res)
                        res = distance;
                }
            }

            return res;
        }

        public float XdistanceToClosestPlayer()
        {
            float res = float.MaxValue;
            float distance;
            for (int i = 0; i < (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER ? 2 : 1); i++)
            {
                distance = XdistanceToPlayer(MM25DGame.Instance.Players[i]);

                if (distance < res)
                    res = distance;
            }

            return res;
        }

        public float ZdistanceToClosestPlayer()
        {
            float res = float.MaxValue;
            float distance;
            for (int i = 0; i < (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER ? 2 : 1); i++)
            {
                distance = ZdistanceToPlayer(MM25DGame.Instance.Players[i]);

                if (distance < res)
                    res = distance;
            }

            return res;
        }

        public float YdistanceToClosestPlayer()
        {
            float res = float.MaxValue;
            float distance;
            for (int i = 0; i < (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER ? 2 : 1); i++)
            {
                distance = YdistanceToPlayer(MM25DGame.Instance.Players[i]);

                if (distance < res)
                    res = distance;
            }

            return res;
        }

        /// <summary>
        /// Index of the weapon with the lowest Ammo; ties keep the earlier index, and an empty list
        /// returns 0.
        /// </summary>
        public int LeastFilled()
        {
            int result = 0;
            for (int i = 0; i < Weapons.Count; i++)
            {
                if (_weapons[i].Ammo < _weapons[result].Ammo)
                    result = i;
            }
            return result;
        }

        /// <summary>
        /// Starts from player 0, so single-player mode always returns it; the strict comparison
        /// keeps player 0 on a tie.
        /// </summary>
        public Player FarthestPlayer()
        {
            Player p = MM25DGame.Instance.Players[0];
            float dist = DistanceToPlayer(MM25DGame.Instance.Players[0]);

            for (int i = 1; i < (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER ? 2 : 1); i++)
            {
                if (DistanceToPlayer(MM25DGame.Instance.Players[i]) > dist)
                {
                    p = MM25DGame.Instance.Players[i];
                    dist = DistanceToPlayer(MM25DGame.Instance.Players[i]);
                }
            }
            return p;
        }
        /// <summary>
        /// The self-check applies only from index 1, so player 0 is the starting pick even when its
        /// robot is this one.
        /// </summary>
        public Player ClosestPlayer()
        {
            Player p = MM25DGame.Instance.Players[0];
            float dist = DistanceToPlayer(MM25DGame.Instance.Players[0]);

            for (int i = 1; i < (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER ? 2 : 1); i++)
            {
                if (MM25DGame.Instance.Players[i].Robot != this && DistanceToPlayer(MM25DGame.Instance.Players[i]) < dist)
                {
                    p = MM25DGame.Instance.Players[i];
                    dist = DistanceToPlayer(MM25DGame.Instance.Players[i]);
                }
            }
            return p;
        }

        public bool MoveUp()
        {
            // Does nothing and returns false unless IsGoingUp has been set.
            if (!IsGoingUp)
                return false;

            Sprite.Body.IsAffectedByGravity = false;
            // Adds 7 units of upward velocity on every call, so repeated calls keep accelerating
            // the body while gravity is off.
            Sprite.Body.LinearVelocity += Vector3.Up * 7;
            Sprite.Invert = true;
            // Once the sprite leaves the screen, life is zeroed and the robot is removed; the
            // collision rule below is still set afterwards.
            if (!Sprite.OnScreen())
            {
                Life = 0;
                Remove();
            }
            ((Collidable)Sprite.Body.CollisionInformation).CollisionRules.Personal = CollisionRule.NoBroadPhase;
            return true;
        }

        /// <summary>
        /// Called by the Weapon setter with the held weapon and the requested one before anything
        /// changes, including when the swap does not go ahead.
        /// </summary>
        public virtual void OnWeaponChange(Weapon old, Weapon newW)
        {

        }

        /// <summary>
        /// Accepts zero damage: life 20 hit for 3 with multiplier 1.5 becomes 15.5, and a
        /// multiplier of 0 or less or negative damage returns -1 with life unchanged.
        /// </summary>
        public virtual float TakeDamage(damageID did, float damage, object o)
        {
            float multiplier = damageChart.ContainsKey(did) ? damageChart[did] : 1;
            if (multiplier <= 0 || damage < 0) return -1;
            // Since the subtracted amount is never negative here, the clamp only stops life from
            // going below 0.
            _life = MathHelper.Clamp(_life - (damage * multiplier),0,_life);
            if (damage * multiplier > 0)
            {
                // The sprite is hidden for one frame as hit feedback, only when some damage
                // actually landed.
                _sprite.dissapearOneFrame = true;
            }
            return _life;
        }
        public virtual float TakeDamage(damageID did, float damage)
        {
            if (damage == Int32.MaxValue)
                damage -= 100;

            float multiplier = damageChart.ContainsKey(did) ? damageChart[did] : 1;
            // Unlike the three-argument overload, zero damage is refused here as well.
            if (multiplier <= 0 || damage <= 0) return -1;
            // Rounds up after scaling: 2.2 damage at multiplier 1 costs 3 life, so life 10 becomes
            // 7.
            int mydamage = (int)Math.Ceiling(damage * multiplier);
            _life = MathHelper.Clamp(_life - mydamage,0,_life);
            if (mydamage > 0)
            {       
                _sprite.dissapearOneFrame = true;
            }
            return _life;
        }

        /// <summary>
        /// Spawns a robot explosion at the body's position, then removes the robot.
        /// </summary>
        public virtual void Kill()
        {
            new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionRobot, GetOrientation(), 0);
            Remove();
        }

        /// <summary>
        /// Differs from Kill here only in skipping the explosion when there is no sprite or body.
        /// </summary>
        public virtual void KillNoPowerUp()
        {
            if (_sprite != null && _sprite.Body != null)
                new ExplosionEffect(_sprite.Body.Position, ExplosionEffect.ExplosionType.ExplosionRobot, GetOrientation(), 0);
            Remove();
        }

        public virtual void Remove()
        {
            if (MM25DGame.Instance.Players.Count > 0)
            {
                // Only a robot that is one of the active players gets its MegaBuster charge reset
                // and the global enemy and player speed factors put back to 1.0.
                for (int i = 0; i < (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER ? 2 : 1); i++)
                {
                    if (this == MM25DGame.Instance.Players[i].Robot)
                    {
                        if(MM25DGame.Instance.Players[i].Robot is MegaMan && this.Weapon is MegaBuster)
                            (this.Weapon as MegaBuster).ResetCharge(); 
                        Globals.speedEnemy = 1.0f;
                        Globals.speedPlayer = 1.0f;
                    }
                }
            }

            // Removes the sprite only while it still has a body.
            if (_sprite != null && _sprite.Body != null)
            {
                if (_sprite != null)
                    _sprite.Remove();
            }

            // Every weapon in the list is removed, not only the currently held Weapon.
            foreach (Weapon w in this.Weapons)
                w.Remove();

            // Leaving the component list is what makes IsRemoved return true.
            MM25DGame.Instance.Components.Remove(this);
            Enabled = false;

        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the robot activates either within distanceActivate
        /// in full 3D, or within both the axis threshold (Z in DEPTH, X otherwise) and the Y
        /// threshold; e.g. with XdistanceActivate 100 and YdistanceActivate 50, a player 80 away in
        /// X and 30 in Y activates it.
        /// </summary>
        public virtual void Activate(Object sender)
        {
            if (GetOrientation() == Orientation.DEPTH)
                _activated = DistanceToClosestPlayer() < distanceActivate || ZdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;
            else
                _activated = DistanceToClosestPlayer() < distanceActivate || XdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;
        }

        public virtual void Deactivate(Object sender)
        {
        }

        public Weapon Weapon
        {
            get
            {
                return _weapon;
            }
            // With no weapon held, the value is taken at once; otherwise the held weapon is reset
            // and its projectiles removed, and the swap happens only when canChange returns true.
            set
            {
                OnWeaponChange(_weapon, value);
                if (_weapon == null)
                {
                    _weapon = value;
                }
                if (_weapon != null)
                {
                    _weapon.Reset();
                    _weapon.DeleteAllProjectiles();
                }
                if (_weapon != null && _weapon.canChange())
                {
                    _weapon = value;
                }
            }
        }

        public SpriteObject Sprite { get { return _sprite; } }

        public bool OnGround { get { return _onGround; } }

        /// <summary>
        /// Input hooks do nothing by default, and ControlInput reports false, for robots that are
        /// not controlled.
        /// </summary>
        virtual public void SolveInput(PlayerInput input) { }
        virtual public bool ControlInput(PlayerInput input) { return false; }

        #region IDamageable Members

        /// <summary>
        /// Goes to the two-argument TakeDamage, so rounding up and refusal of zero damage apply,
        /// and the result is discarded.
        /// </summary>
        public void DoDamage(damageID did, float damage)
        {
            TakeDamage(did, damage);
        }

        #endregion

        #region IActivatable Members

        /// <summary>
        /// Both activation entry points forward to the virtual methods, so subclasses override
        /// Activate and Deactivate rather than these.
        /// </summary>
        public void DoActivate(object sender)
        {
            Activate(sender);
        }

        public void DoDeactivate(object sender)
        {
            Deactivate(sender);
        }

        #endregion



        /// <summary>
        /// As in XNA, a disposed component leaves the game's components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Game.Components.Remove(this);
            base.Dispose(disposing);
        }
    }
}
