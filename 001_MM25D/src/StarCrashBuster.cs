/*
 * Implements a weapon that spawns StarCrash leaves which follow a rotation point on their owner
 * until they are launched. Shoot fills _projectiles with four leaves, or eight for an enemy. Each
 * frame UpdateByOwner keeps every leaf that is neither destroyed nor shot attached to the owner.
 * For a player it also drains ammo over time and uses a sphere shield to call hitInvincible on
 * non-piercing enemy-weapon projectiles. SolveInput launches the attached leaves on a fresh shoot
 * press, toward the facing direction for a player or toward the closest player for an enemy, and
 * CanShoot prunes destroyed leaves and blocks a new volley until none remain.
 */
namespace MM25D
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using System.Collections.Generic;
    using System;
    using BEPUphysics.Entities.Prefabs;
    using BEPUphysics;

    public class StarCrashBuster : Weapon
    {
        private Texture2D _icon;
        private Texture2D _overlay;
        private SoundEffectInstance _soundE;

        /// <summary>
        /// Shield drain rate: for every 1000 units of accumulated scaled milliseconds,
        /// DRAININGAMOUNT (0.5) ammo is removed while a player's leaves are attached.
        /// </summary>
        private float _TIMEFORDRAINING = 1000;
        private float DRAININGAMOUNT = 0.5f;
        /// <summary>
        /// Sphere of radius 12 that is kept in the physics space only while a player's leaves are
        /// attached, and moved onto the owner every frame.
        /// </summary>
        private Sphere shield;
        private float _elapsedShield;

        public static void Init()
        {
        }

        /// <summary>
        /// Loads the icon on the first request and returns the cached texture after that;
        /// GetOverlay works the same way.
        /// </summary>
        public override Texture2D GetIcon()
        {
            if (_icon == null)
            {
                _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/StarCrash");
            }
            return _icon;
        }

        public override Texture2D GetOverlay()
        {
            if (_overlay == null)
            {
                _overlay = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/WeaponBars/StarCrash_QuickMenu");
            }
            return _overlay;
        }

        /// <summary>
        /// Stops the sound instance, when one exists, before the base reset.
        /// </summary>
        public override void Reset()
        {
            if (_soundE != null)
            {
                _soundE.Stop();
            }
            base.Reset();
        }

        /// <summary>
        /// With Ammo 28 and a cost of 3 per player volley, nine launches leave 1 ammo when no
        /// shield drain occurs, and CanShoot then refuses because 1 is below 3.
        /// </summary>
        public StarCrashBuster(bool player) : base()
        {
            _player = player;
            _maxShots = 5;
            _ammoConsumption = 3f;
            _spriteSetID = 7;

            Ammo = 28;
            _barColor = new Color(153, 78, 0);
            shield = new Sphere(Vector3.Zero, 12);
            shield.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Weapons;

            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            // Recolours both energy bar textures by mapping red to _barColor and white to a second
            // colour, so both bar variants match this weapon.
            Dictionary<Color, Color> lClutSwap = new Dictionary<Color, Color>();
            lClutSwap.Add(new Color(255, 0, 0), new Color(153, 78, 0));
            lClutSwap.Add(new Color(255, 255, 255), new Color(188, 190, 0));
            _energyElement = SpriteObject.PalleteSwap(_energyElement, lClutSwap);
            _energyElementQM = SpriteObject.PalleteSwap(_energyElementQM, lClutSwap);

        }

        /// <summary>
        /// Every leaf gets an index from 0 to 7 and the owner's current RotateZ. For an enemy,
        /// leaves 4-7 are added first, so list positions 0-3 hold them and leaves 0-3 sit at
        /// positions 4-7; UpdateByOwner and SolveInput work by list position. A player instead gets
        /// the shield added to physics. _shotsFired grows by 4 even when eight leaves are created,
        /// and the method always returns true.
        /// </summary>
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {

            StarCrash leafOne = new StarCrash(Position, 0, _player, _parent.Sprite.RotateZ, _parent);
            StarCrash leafTwo = new StarCrash(Position, 1, _player, _parent.Sprite.RotateZ, _parent);
            StarCrash leafThree = new StarCrash(Position, 2, _player, _parent.Sprite.RotateZ, _parent);
            StarCrash leafFour = new StarCrash(Position, 3, _player, _parent.Sprite.RotateZ, _parent);
            if (!_player)
            {
                _projectiles.Add(new StarCrash(Position, 4, _player, _parent.Sprite.RotateZ, _parent));
                _projectiles.Add(new StarCrash(Position, 5, _player, _parent.Sprite.RotateZ, _parent));
                _projectiles.Add(new StarCrash(Position, 6, _player, _parent.Sprite.RotateZ, _parent));
                _projectiles.Add(new StarCrash(Position, 7, _player, _parent.Sprite.RotateZ, _parent));
            }
            else
            {
                MM25DGame.Instance.PhysicsSystem.Add(shield);
            }
            _shotsFired += 4;
            _projectiles.Add(leafOne);
            _projectiles.Add(leafTwo);
            _projectiles.Add(leafThree);
            _projectiles.Add(leafFour);
            return true;
        }

        /// <summary>
        /// Disposes the sound instance, when present, then lets the base remove the weapon.
        /// </summary>
        public override void Remove()
        {
            if (_soundE != null)
                _soundE.Dispose();
            base.Remove();
        }

        /// <summary>
        /// Checks ammo first, so with Ammo at 2.5 it returns false without pruning. Otherwise it
        /// removes destroyed leaves, decrementing _shotsFired for each one, and steps i back after
        /// RemoveAt because the next element shifts into slot i. Any surviving leaf, attached or
        /// already launched, blocks a new volley.
        /// </summary>
        public override bool CanShoot()
        {
            if (Ammo < _ammoConsumption)
            {
                return false;
            }
            for (int i = 0; i < _projectiles.Count; i++)
            {
                if (_projectiles[i].IsDestroyed)
                {
                    _projectiles.RemoveAt(i);
                    _shotsFired--;
                    i--;
                }
            }
            if (_projectiles.Count > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called each frame with the owning robot and stores it as _parent, which Shoot and
        /// SolveInput later read. For each of the first eight list positions whose leaf is neither
        /// destroyed nor shot, it sets the leaf's rotation point 2 units above the owner's body,
        /// copies the owner's RotateZ, and raises active.
        /// </summary>
        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            bool active = false;
            _parent = parent;
            // The same block repeats for positions 1 to 7. Positions at or beyond Count are
            // skipped, and each cast assumes the entry is a StarCrash.
            if (_projectiles.Count > 0)
            {
                if (!(_projectiles[0] as StarCrash).IsDestroyed)
                {
                    if (!(_projectiles[0] as StarCrash).IsShot)
                    {
                        active = true;
                        StarCrash leaf = (StarCrash)_projectiles[0];
                        leaf.Rotationpoint = parent.Sprite.Body.Position + new Vector3(0, 2, 0);
                        leaf.RotateZ = parent.Sprite.RotateZ;
                    }
                }
            }
            if (_projectiles.Count > 1)
            {
                if (!(_projectiles[1] as StarCrash).IsDestroyed)
                {
                    if (!(_projectiles[1] as StarCrash).IsShot)
                    {
                        active = true;
                        StarCrash leaf = (StarCrash)_projectiles[1];
                        leaf.Rotationpoint = parent.Sprite.Body.Position + new Vector3(0, 2, 0);
                        leaf.RotateZ = parent.Sprite.RotateZ;
                    }
                }
            }
            if (_projectiles.Count > 2)
            {
                if (!(_projectiles[2] as StarCrash).IsDestroyed)
                {
                    if (!(_projectiles[2] as StarCrash).IsShot)
                    {
                        active = true;
                        StarCrash leaf = (StarCrash)_projectiles[2];
                        leaf.Rotationpoint = parent.Sprite.Body.Position + new Vector3(0, 2, 0);
                        leaf.RotateZ = parent.Sprite.RotateZ;
                    }
                }
            }
            if (_projectiles.Count > 3)
            {
                if (!(_projectiles[3] as StarCrash).IsDestroyed)
                {
                    if (!(_projectiles[3] as StarCrash).IsShot)
                    {
                        active = true;
                        StarCrash leaf = (StarCrash)_projectiles[3];
                        leaf.Rotationpoint = parent.Sprite.Body.Position + new Vector3(0, 2, 0);
                        leaf.RotateZ = parent.Sprite.RotateZ;
                    }
                }
            }
            if (_projectiles.Count > 4)
            {
                if (!(_projectiles[4] as StarCrash).IsDestroyed)
                {
                    if (!(_projectiles[4] as StarCrash).IsShot)
                    {
                        active = true;
                        StarCrash leaf = (StarCrash)_projectiles[4];
                        leaf.Rotationpoint = parent.Sprite.Body.Position + new Vector3(0, 2, 0);
                        leaf.RotateZ = parent.Sprite.RotateZ;
                    }
                }
            }
            if (_projectiles.Count > 5)
            {
                if (!(_projectiles[5] as StarCrash).IsDestroyed)
                {
                    if (!(_projectiles[5] as StarCrash).IsShot)
                    {
                        active = true;
                        StarCrash leaf = (StarCrash)_projectiles[5];
                        leaf.Rotationpoint = parent.Sprite.Body.Position + new Vector3(0, 2, 0);
                        leaf.RotateZ = parent.Sprite.RotateZ;
                    }
                }
            }
            if (_projectiles.Count > 6)
            {
                if (!(_projectiles[6] as StarCrash).IsDestroyed)
                {
                    if (!(_projectiles[6] as StarCrash).IsShot)
                    {
                        active = true;
                        StarCrash leaf = (StarCrash)_projectiles[6];
                        leaf.Rotationpoint = parent.Sprite.Body.Position + new Vector3(0, 2, 0);
                        leaf.RotateZ = parent.Sprite.RotateZ;
                    }
                }
            }
            if (_projectiles.Count > 7)
            {
                if (!(_projectiles[7] as StarCrash).IsDestroyed)
                {
                    if (!(_projectiles[7] as StarCrash).IsShot)
                    {
                        active = true;
                        StarCrash leaf = (StarCrash)_projectiles[7];
                        leaf.Rotationpoint = parent.Sprite.Body.Position + new Vector3(0, 2, 0);
                        leaf.RotateZ = parent.Sprite.RotateZ;
                    }
                }
            }
            // The shield logic runs only while at least one leaf is attached and the weapon
            // belongs to a player.
            if (active && Player)
            {

                // Example: with Globals.speedPlayer at 1 and 16 ms frames, the 63rd frame brings
                // _elapsedShield to 1008, so 0.5 ammo is drained and 8 carries into the next
                // period.
                _elapsedShield += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
                if (_elapsedShield >= _TIMEFORDRAINING)
                {
                    _elapsedShield -= _TIMEFORDRAINING;
                    Ammo -= DRAININGAMOUNT;
                }

                // The Contains check adds the shield here only when it is not already in the
                // space; Shoot may already have added it.
                if (!MM25DGame.Instance.PhysicsSystem.Entities.Contains(shield))
                {
                    MM25DGame.Instance.PhysicsSystem.Add(shield);
                }
                // The shield is centred on the owner's body, not on the leaves' rotation point 2
                // units higher.
                shield.Position = _parent.Sprite.Body.Position;
                // Walks the shield's current collision pairs and skips any pair where neither side
                // is in the enemy weapon group.
                for (int i = 0; i < shield.CollisionInformation.Pairs.Count; i++)
                {
                    if (!shield.CollisionInformation.Pairs[i].BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.EWeapons)
                        && !shield.CollisionInformation.Pairs[i].BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.EWeapons))
                    {
                        continue;
                    }
                    // Only pairs with actual contacts count. The other side is whichever
                    // broad-phase entry is not the shield itself, and it is treated as an entity
                    // collidable.
                    if (shield.CollisionInformation.Pairs[i].Contacts.Count != 0)
                    {
                        BEPUphysics.Collidables.Collidable other = (shield.CollisionInformation.Pairs[i].BroadPhaseOverlap.EntryA == shield.CollisionInformation ? shield.CollisionInformation.Pairs[i].BroadPhaseOverlap.EntryB : shield.CollisionInformation.Pairs[i].BroadPhaseOverlap.EntryA) as BEPUphysics.Collidables.Collidable;

                        BEPUphysics.Collidables.MobileCollidables.EntityCollidable otherEntityCollidable = other as BEPUphysics.Collidables.MobileCollidables.EntityCollidable;
                        for (int j = 0; j < MM25DGame.Instance.Players.Count; j++)
                        {
                            // If that entity's tag is an EntityTag owned by a Projectile that does
                            // not pierce, hitInvincible is called on it; piercing projectiles are
                            // left alone.
                            if (otherEntityCollidable.Entity.Tag != null && otherEntityCollidable.Entity.Tag is EntityTag && (otherEntityCollidable.Entity.Tag as EntityTag).Owner is Projectile && !((otherEntityCollidable.Entity.Tag as EntityTag).Owner as Projectile).Pierces)
                            {
                                ((otherEntityCollidable.Entity.Tag as EntityTag).Owner as Projectile).hitInvincible();
                            }
                        }

                    }
                }
            }
            else
            {
                // With no attached leaves, or for an enemy owner, the shield leaves the physics
                // space and the drain timer resets, so a partial period does not carry into the
                // next volley.
                if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(shield))
                {
                    MM25DGame.Instance.PhysicsSystem.Remove(shield);
                }
                _elapsedShield = 0;
            }
            // Drain alone can bring Ammo to zero or below, and DeleteAllProjectiles is then
            // called.
            if (Ammo <= 0)
            {
                DeleteAllProjectiles();
            }
        }

        /// <summary>
        /// Returns false only when all four arguments are non-null and not destroyed; a single
        /// missing or destroyed leaf makes it true. SolveInput passes the attached leaves from list
        /// positions 0 to 3.
        /// </summary>
        public bool StopSoundsIfNoLeaves(StarCrash proj0, StarCrash proj1, StarCrash proj2, StarCrash proj3)
        {
            if (proj0 == null || proj0.IsDestroyed)
            {
                return true;
            }
            if (proj1 == null || proj1.IsDestroyed)
            {

                return true;
            }
            if (proj2 == null || proj2.IsDestroyed)
            {

                return true;

            }
            if (proj3 == null || proj3.IsDestroyed)
            {

                return true;
            }
            return false;
        }

        /// <summary>
        /// Collects the leaves still attached at list positions 0 to 7, with null for any position
        /// that is missing, destroyed or already shot. It then stops the sound when
        /// StopSoundsIfNoLeaves allows and launches the leaves on a fresh shoot press. It always
        /// returns EnemyStates.Nothing.
        /// </summary>
        public override EnemyStates SolveInput(PlayerInput input)
        {
            StarCrash leaf0 = null;
            StarCrash leaf1 = null;
            StarCrash leaf2 = null;
            StarCrash leaf3 = null;
            StarCrash leaf4 = null;
            StarCrash leaf5 = null;
            StarCrash leaf6 = null;
            StarCrash leaf7 = null;

            if (_projectiles.Count > 0)
            {
                if (!(_projectiles[0] as StarCrash).IsDestroyed)
                {
                    if (!(_projectiles[0] as StarCrash).IsShot)
                    {
                        leaf0 = (StarCrash)_projectiles[0];
                    }
                }
            }
            if (_projectiles.Count > 1)
            {
                if (!(_projectiles[1] as StarCrash).IsDestroyed)
                {
                    if (!(_projectiles[1] as StarCrash).IsShot)
                    {
                        leaf1 = (StarCrash)_projectiles[1];
                    }
                }
            }
            if (_projectiles.Count > 2)
            {
                if (!(_projectiles[2] as StarCrash).IsDestroyed)
                {
                    if (!(_projectiles[2] as StarCrash).IsShot)
                    {
                        leaf2 = (StarCrash)_projectiles[2];
                    }
                }
            }
            if (_projectiles.Count > 3)
            {
                if (!(_projectiles[3] as StarCrash).IsDestroyed)
                {
                    if (!(_projectiles[3] as StarCrash).IsShot)
                    {
                        leaf3 = (StarCrash)_projectiles[3];
                    }
                }
            }
            if (_projectiles.Count > 4)
            {
                if (!(_projectiles[4] as StarCrash).IsDestroyed)
                {
                    if (!(_projectiles[4] as StarCrash).IsShot)
                    {
                        leaf4 = (StarCrash)_projectiles[4];
                    }
                }
            }
            if (_projectiles.Count > 5)
            {
                if (!(_projectiles[5] as StarCrash).IsDestroyed)
                {
                    if (!(_projectiles[5] as StarCrash).IsShot)
                    {
                        leaf5 = (StarCrash)_projectiles[5];
                    }
                }
            }
            if (_projectiles.Count > 6)
            {
                if (!(_projectiles[6] as StarCrash).IsDestroyed)
                {
                    if (!(_projectiles[6] as StarCrash).IsShot)
                    {
                        leaf6 = (StarCrash)_projectiles[6];
                    }
                }
            }
            if (_projectiles.Count > 7)
            {
                if (!(_projectiles[7] as StarCrash).IsDestroyed)
                {
                    if (!(_projectiles[7] as StarCrash).IsShot)
                    {
                        leaf7 = (StarCrash)_projectiles[7];
                    }
                }
            }

            // Stop is called only on an undisposed instance that is not currently playing.
            if (StopSoundsIfNoLeaves(leaf0, leaf1, leaf2, leaf3) && _soundE != null)
            {
                if (!_soundE.IsDisposed && _soundE.State != SoundState.Playing)
                {
                    _soundE.Stop();
                }
            }

            // A launch needs at least one attached leaf at positions 0 to 3 and a JustPressed
            // shoot, so holding the button launches only once.
            if (leaf0 != null || leaf1 != null || leaf2 != null || leaf3 != null)
            {
                if (input.Shoot == ButtonStatePlus.JustPressed)
                {
                    if (_player)
                    {
                        bool mirrorHelper = _parent.InvertMovement() ? _parent.Sprite.MirrorHz : !_parent.Sprite.MirrorHz;
                        if (_parent.GetOrientation() == Orientation.VERTICAL)
                        {
                            mirrorHelper = _parent.Sprite.MirrorHz && !_parent.InvertMovement() || !_parent.Sprite.MirrorHz && _parent.InvertMovement();
                        }
                        if (_parent.GetOrientation() == Orientation.DEPTH)
                        {
                            mirrorHelper = _parent.Sprite.MirrorHz && !_parent.InvertMovement() || !_parent.Sprite.MirrorHz && _parent.InvertMovement();
                            if (_parent.InvertMovement())
                            {
                                mirrorHelper = !mirrorHelper;
                            }
                        }
                        mirrorHelper = !mirrorHelper;
                        int mirror = mirrorHelper ? -1 : 1;
                        // On a ladder, the last horizontal input replaces the sprite's facing:
                        // left gives -1, except outside VERTICAL with inverted movement, where
                        // left gives +1. This branch requires the owner to be a ProtoMan.
                        if ((_parent as ProtoMan).State == EnemyStates.Ladder)
                        {
                            if (_parent.GetOrientation() == Orientation.VERTICAL)
                            {
                                if ((_parent as ProtoMan).WasLastDirLeft())
                                    mirror = -1;
                                else
                                    mirror = +1;
                            }
                            else
                            {
                                if ((_parent as ProtoMan).InvertMovement())
                                {
                                    if ((_parent as ProtoMan).WasLastDirLeft())
                                        mirror = +1;
                                    else
                                        mirror = -1;
                                }
                                else
                                {
                                    if ((_parent as ProtoMan).WasLastDirLeft())
                                        mirror = -1;
                                    else
                                        mirror = +1;
                                }
                            }
                        }
                        // A player launches only positions 0 to 3, along the owner's camera right
                        // vector scaled by mirror.
                        if (leaf0 != null)
                        {
                            leaf0.Shoot(Vector3.Zero, mirror * MM25DGame.Instance.Camera.Right(_parent));
                        }
                        if (leaf1 != null)
                        {
                            leaf1.Shoot(Vector3.Zero, mirror * MM25DGame.Instance.Camera.Right(_parent));
                        }
                        if (leaf2 != null)
                        {
                            leaf2.Shoot(Vector3.Zero, mirror * MM25DGame.Instance.Camera.Right(_parent));
                        }
                        if (leaf3 != null)
                        {
                            leaf3.Shoot(Vector3.Zero, mirror * MM25DGame.Instance.Camera.Right(_parent));
                        }
                        // The cost is charged once per press, however many leaves were launched.
                        Ammo -= _ammoConsumption;
                    }
                    else
                    {
                        // An enemy aims every attached leaf at positions 0 to 7 at the closest
                        // player's robot, using the normalized vector from owner to target; no
                        // ammo is charged on this path.
                        Vector3 direction = _parent.ClosestPlayer().Robot.Sprite.Body.Position - _parent.Sprite.Body.Position;
                        direction.Normalize();
                        if (leaf0 != null)
                        {
                            leaf0.Shoot(Vector3.Zero, direction);
                        }
                        if (leaf1 != null)
                        {
                            leaf1.Shoot(Vector3.Zero, direction);
                        }
                        if (leaf2 != null)
                        {
                            leaf2.Shoot(Vector3.Zero, direction);
                        }
                        if (leaf3 != null)
                        {
                            leaf3.Shoot(Vector3.Zero, direction);
                        }
                        if (leaf4 != null)
                        {
                            leaf4.Shoot(Vector3.Zero, direction);
                        }
                        if (leaf5 != null)
                        {
                            leaf5.Shoot(Vector3.Zero, direction);
                        }
                        if (leaf6 != null)
                        {
                            leaf6.Shoot(Vector3.Zero, direction);
                        }
                        if (leaf7 != null)
                        {
                            leaf7.Shoot(Vector3.Zero, direction);
                        }
                    }

                }

            }
            return EnemyStates.Nothing;
        }
    }
}
