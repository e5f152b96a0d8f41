/*
 * Spawns collectible pickups as small physics boxes with an animated sprite, and applies their
 * effect when a player robot touches them. The constructor registers the box with the physics
 * system and this object with the game's component list, so Update runs every frame. Update
 * applies vertical-only falling, optional blinking and expiry, lifts the box out of the floor, and
 * calls HandlePickUp when a pair's other entity is tagged as a player robot. HandlePickUp and the
 * timer only set a pending flag, and Remove runs at the end of any Update that gets that far. The
 * static factories must set PowerUpAmount after PowerUpType, because the type setter overwrites
 * the amount.
 */
using System;
using System.Collections.Generic;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionRuleManagement;

namespace MM25D
{
    public class PowerUp : GameComponent
    {
        /// <summary>
        /// Weights for BasicRandomDrop's roll over 0..127. They sum to 100 (67+13+3+13+3+1+0), so
        /// rolls 67..99 produce a pickup, 33 of 128. The order of the fields matches the order in
        /// which the roll is consumed there.
        /// </summary>
        private static int NOTHING = 67;
        private static int BIGWEAPONREFILL = 3;
        private static int BIGENERGYREFILL = 3;
        private static int EXTRALIFE = 1;
        private static int SMALLWEAPONREFILL = 13;
        private static int SMALLENERGYREFILL = 13;
        private static int ETANK = 0;

        /// <summary>
        /// Width, height and depth of the physics box. The height of 6 gives a HalfHeight of 3,
        /// which the floor correction in Update uses.
        /// </summary>
        private static Vector3 _size = new Vector3(8, 6, 4);

        private Box _body;
        private SpriteObject _sprite;
        /// <summary>
        /// Pending-removal flag, set by SetToDisable or when the lifetime runs out. Update checks
        /// it last and then calls Remove, so effects applied in the same frame still happen first.
        /// </summary>
        private bool _toDisable = false;


        /// <summary>
        /// When true, Update leaves the velocity alone, so the box keeps whatever the physics step
        /// gives it.
        /// </summary>
        public bool isStatic = false;
        /// <summary>
        /// Total lifetime in milliseconds, counted only while dissapear is true. Blinking starts at
        /// half of it (5000 ms) and removal is flagged at 10000 ms.
        /// </summary>
        private float lifetime = 10000;
        private float lifesofar = 0;
        private bool dissapear = false;
        /// <summary>
        /// Number of Update calls between visibility toggles once blinking starts. With 4, the
        /// sprite stays shown for 4 frames, then hidden for 4.
        /// </summary>
        private int framesdissapering = 4;
        private int framessofar = 0;

        private PowerUpType _powerUpType;
        private float _powerUpAmount;

        private Vector3 _initialPos;

        private bool disabled = false;

        public bool Disabled
        {
            get { return disabled; }
            set { disabled = value; }
        }

        public PowerUpType PowerUpType
        {
            get { return _powerUpType; }
            // Picks the sprite animation and a default amount for each type. The Special and
            // Points cases keep whatever amount was set before. Any type without its own case,
            // such as ExtraLife, shows "1Up" with amount 1.
            set
            {
                _powerUpType = value;
                switch (_powerUpType)
                {
                    case PowerUpType.LifeEnergySmall:
                        SetAnimation("LifeRefillSmall");
                        PowerUpAmount = 2;
                        break;
                    case PowerUpType.LifeEnergyBig:
                        SetAnimation("LifeRefillBig");
                        PowerUpAmount = 8;
                        break;
                    case PowerUpType.WeaponEnergySmall:
                        SetAnimation("WeaponRefillSmall");
                        PowerUpAmount = 2;
                        break;
                    case PowerUpType.WeaponEnergyBig:
                        SetAnimation("WeaponRefillBig");
                        PowerUpAmount = 8;
                        break;
                    case PowerUpType.EnergyTank:
                        SetAnimation("ETank");
                        PowerUpAmount = 1;
                        break;
                    case PowerUpType.Special1:
                        SetAnimation("SecretLetters", "secret1");
                        break;
                    case PowerUpType.Special2:
                        SetAnimation("SecretLetters", "secret2");
                        break;
                    case PowerUpType.Special3:
                        SetAnimation("SecretLetters", "secret3");
                        break;
                    case PowerUpType.Special4:
                        SetAnimation("SecretLetters", "secret4");
                        break;
                    case PowerUpType.PointsPowerUp:
                        SetAnimation("VSPoint");
                        break;
                    default:
                        SetAnimation("1Up");
                        PowerUpAmount = 1;
                        break;
                }

            }
        }

        public float PowerUpAmount
        {
            get { return _powerUpAmount; }
            set { _powerUpAmount = value; }
        }

        public SpriteObject Sprite
        {
            get { return _sprite; }
        }

        /// <summary>
        /// Starts the box at position with mass 20 and an upward speed of 10, so a drop pops up
        /// before it falls. The tag's Owner points back here, which lets other collision code find
        /// this PowerUp from the body.
        /// </summary>
        public PowerUp(Vector3 position)
            : base(MM25DGame.Instance)
        {
            _initialPos = position;
            _body = new Box(position, _size.X, _size.Y, _size.Z);
            _body.BecomeDynamic(20);
            _body.LinearVelocity = Vector3.Up * 10;

            
            
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.PowerUp;
            // Subscribed before the body joins the physics system, so the very first contact with
            // any collidable already goes through this handler.
            _body.CollisionInformation.Events.DetectingInitialCollision += Events_DetectingInitialCollision;
            MM25DGame.Instance.PhysicsSystem.Add(_body);

            // Update reads the Type from tags like this on other bodies to recognise player
            // robots, and the MegaSnakey checks read it the same way.
            var t = new EntityTag();
            t.Owner = this;
            t.Type = EntityTag.EntityType.PowerUp;
            _body.Tag = t;

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -17;
            _sprite.TextureResizeFactor = 0.3f;

            // Adding this to Components is what makes the game call Update each frame. Remove
            // takes it out again.
            MM25DGame.Instance.Components.Add(this);
        }

        /// <summary>
        /// Runs when the box first touches something. If one side is a stage block and either
        /// side's entity is tagged MegaSnakey, the pair's contacts are dropped and its rule is set
        /// to NoBroadPhase, so the two stop colliding. If the pair has no contacts yet, the loop
        /// body never runs and nothing changes.
        /// </summary>
        private void Events_DetectingInitialCollision(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {

            Collidable handled = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? 
                pair.BroadPhaseOverlap.EntryA : 
                pair.BroadPhaseOverlap.EntryB) as Collidable;
            Collidable notHandled = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ? 
                pair.BroadPhaseOverlap.EntryB : 
                pair.BroadPhaseOverlap.EntryA) as Collidable;
            foreach (ContactInformation contactInfo in pair.Contacts) 
            {
                // handle collision that happened with the ground
                if (pair.CollidableA.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                     pair.CollidableB.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                {
                    ConvexCollidable cA = pair.CollidableA as ConvexCollidable;
                    ConvexCollidable cB = pair.CollidableB as ConvexCollidable;
                    if (cA.Entity.Tag != null && cA.Entity.Tag is EntityTag && (cA.Entity.Tag as EntityTag).Type == EntityTag.EntityType.MegaSnakey)
                    {
                        pair.ClearContacts();
                        pair.CollisionRule = CollisionRule.NoBroadPhase;
                        return;
                    }
                    else if (cB.Entity.Tag != null && cB.Entity.Tag is EntityTag && (cB.Entity.Tag as EntityTag).Type == EntityTag.EntityType.MegaSnakey)
                    {
                        pair.ClearContacts();
                        pair.CollisionRule = CollisionRule.NoBroadPhase;
                        return;
                    } 
                }
                
            }
        }

        /// <summary>
        /// Looks up the named set in Globals.AnimationSets and starts the given sequence on the
        /// sprite. The Special types pass a sequence name inside the shared "SecretLetters" set.
        /// </summary>
        public void SetAnimation(string name, string animSequence = "Default")
        {
            _sprite.AnimationSet = Globals.AnimationSets[name];
            _sprite.setAnimationSequence(animSequence, true, 0, 0, -1, true);
        }

        public Box GetBody()
        {
            return _body;
        }

        public void SetLinearSpeed(Vector3 speed)
        {
            _body.LinearVelocity = speed;
        }
        public Vector3 GetLinearSpeed()
        {
            return _body.LinearVelocity;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (dissapear)
            {
                // lifesofar only grows while dissapear is true, so pickups made by the VS
                // factories or by the plain constructor never blink or expire here.
                lifesofar += gameTime.ElapsedGameTime.Milliseconds;
                if (lifesofar >= lifetime / 2)
                {
                    framessofar++;
                    if (framessofar >= framesdissapering)
                    {
                        _sprite.toDraw = !_sprite.toDraw;
                        framessofar = 0;
                    }
                }
                if (lifesofar >= lifetime)
                {
                    _toDisable = true;
                }
            }

            // Custom gravity: each non-static update subtracts 10 from the vertical speed. With
            // the initial upward speed of 10, the box stops rising after one update. It then falls
            // 10 faster per update until the clamp at -100 is reached, about eleven updates later.
            if (!isStatic)
            {
                _body.LinearVelocity += new Vector3(0, -10, 0);

                // Component-wise multiply by (0,1,0) zeroes X and Z, so the pickup only ever moves
                // vertically. That is also why the clamp below can carry X and Z unchanged.
                _body.LinearVelocity = _body.LinearVelocity * Vector3.Up;
                if (_body.LinearVelocity.Y < -100)
                {
                    _body.LinearVelocity = new Vector3(_body.LinearVelocity.X, -100, _body.LinearVelocity.Z);
                }
            }



            var v = _body.Position;

            foreach (CollidablePairHandler pair in _body.CollisionInformation.Pairs)
            {

                Collidable handled = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ?
                pair.BroadPhaseOverlap.EntryA :
                pair.BroadPhaseOverlap.EntryB) as Collidable;
                // Null when the other side is not an EntityCollidable, for example a static
                // collidable. In that case the pickup check after the contact loop is skipped for
                // this pair.
                EntityCollidable notHandled = (pair.BroadPhaseOverlap.EntryA == _body.CollisionInformation ?
                pair.BroadPhaseOverlap.EntryB :
                pair.BroadPhaseOverlap.EntryA) as Collidable as EntityCollidable;
                foreach (ContactInformation contactInfo in pair.Contacts)
                {

                    // handle collision that happened with the ground
                    if (pair.CollidableA.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                         pair.CollidableB.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                    {
                        ConvexCollidable cA = pair.CollidableA as ConvexCollidable;
                        ConvexCollidable cB = pair.CollidableB as ConvexCollidable;
                        // The same MegaSnakey rule as the initial-collision handler. Here the
                        // return leaves Update entirely, so any pending removal waits for a later
                        // frame.
                        if (cA.Entity.Tag != null && cA.Entity.Tag is EntityTag && (cA.Entity.Tag as EntityTag).Type == EntityTag.EntityType.MegaSnakey)
                        {
                            pair.CollisionRule = CollisionRule.NoBroadPhase;
                            return;
                        }
                        else if (cB.Entity.Tag != null && cB.Entity.Tag is EntityTag && (cB.Entity.Tag as EntityTag).Type == EntityTag.EntityType.MegaSnakey)
                        {
                            pair.ClearContacts();
                            pair.CollisionRule = CollisionRule.NoBroadPhase;
                            return;
                        }
                    }


                    // Exact vector equality, so only contacts with a perfectly vertical normal
                    // take part in the floor correction.
                    if (contactInfo.Contact.Normal == Vector3.Up ||
                        contactInfo.Contact.Normal == Vector3.Down)
                    {

                        // handle collision that happened with the ground
                        if (pair.CollisionRule == CollisionRule.Normal)
                        {
                            if (pair.CollidableA.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock ||
                                pair.CollidableB.CollisionRules.Group == CollisionDefinitions.CollisionGroups.StageBlock)
                            {
                                // The contact must lie below the box centre, which means the floor
                                // is under the pickup and not above it.
                                if (contactInfo.Contact.Position.Y < _body.Position.Y)
                                {
                                    if (contactInfo.Contact.PenetrationDepth > 1)
                                    {
                                        // Puts the box bottom just above the contact point. For
                                        // example, with contact Y = 0, depth 1.5 and HalfHeight 3,
                                        // the new centre Y is 4.5. Depths up to 1 are left to the
                                        // physics solver.
                                        _body.Position = new Vector3(_body.Position.X, contactInfo.Contact.Position.Y + contactInfo.Contact.PenetrationDepth + _body.HalfHeight, _body.Position.Z);
                                    }

                                }
                            }
                        }

                    }

                }
                // This check sits outside the contact loop, so a player robot sharing a pair with
                // the pickup triggers the pickup even when the pair has no contacts this frame.
                if (notHandled != null)
                {
                    EntityTag t = notHandled.Entity.Tag as EntityTag;
                    if (t != null && t.Type == EntityTag.EntityType.PlayerRobot)
                    {
                        // Several player pairs in one Update can each call HandlePickUp before
                        // Remove runs. Only the PointsPowerUp case guards against applying its
                        // effect twice.
                        HandlePickUp((Robot)t.Owner);
                    }
                }
            }

            if (_toDisable == true)
            {
                Remove();
            }
        }

        /// <summary>
        /// Applies the pickup's effect to robot. The cases below consume the pickup through
        /// SetToDisable even when nothing could be filled. Any type not listed here falls to
        /// default, which does nothing and leaves the pickup in place.
        /// </summary>
        public void HandlePickUp(Robot robot)
        {
            switch (_powerUpType)
            {
                case PowerUpType.LifeEnergySmall:
                case PowerUpType.LifeEnergyBig:
                    // Life is raised only while below 28, by the full amount with no cap here. For
                    // example, 27 plus a big refill of 8 gives 35.
                    if (robot.Life < 28)
                    {
                        robot.Life += (int)_powerUpAmount;
                        SetToDisable();
                    }
                    else 
                        SetToDisable();
                    break;
                case PowerUpType.WeaponEnergySmall:
                    // Index into robot._weapons of the weapon LeastFilled reports. It is used only
                    // when the equipped weapon cannot take the refill.
                    int c = robot.LeastFilled();

                    if (robot.Weapon.Ammo < 28 || robot._weapons[c].Ammo < 28)
                    {
                        // The equipped weapon comes first, but only if it is not the default
                        // weapon. Otherwise the least-filled weapon is refilled, and only when
                        // Globals.Equalizer is on. With Equalizer off and the default weapon
                        // equipped, the pickup is used up with no effect.
                        if (robot.Weapon.Ammo < 28 && !robot.Weapon.DefaultWeapon)
                        {
                            robot.Weapon.Ammo += _powerUpAmount;
                            SetToDisable();
                        }
                        else if (robot._weapons[c].Ammo < 28 && Globals.Equalizer)
                        {
                            robot._weapons[c].Ammo += _powerUpAmount;
                            AudioPlayer.PlayNonLoopedSfx("boss_loop");
                            SetToDisable();
                        }
                        else
                            SetToDisable();
                    }
                    else
                        SetToDisable();

                    break;
                case PowerUpType.WeaponEnergyBig:
                    // Identical logic to the small weapon refill; only the amount set at creation
                    // differs.
                    int cc = robot.LeastFilled();

                    if (robot.Weapon.Ammo < 28 || robot._weapons[cc].Ammo < 28)
                    {
                        if (robot.Weapon.Ammo < 28 && !robot.Weapon.DefaultWeapon)
                        {
                            robot.Weapon.Ammo += _powerUpAmount;
                            SetToDisable();
                        }
                        else if (robot._weapons[cc].Ammo < 28 && Globals.Equalizer)
                        {
                            robot._weapons[cc].Ammo += _powerUpAmount;
                            AudioPlayer.PlayNonLoopedSfx("boss_loop");
                            SetToDisable();
                        }
                        else
                            SetToDisable();
                    }
                    else
                        SetToDisable();

                    break;
                case PowerUpType.EnergyTank:
                    // The first player's robot counts toward etank1; any other robot counts toward
                    // etank2. Each counter stops at 9, and the save is written whether or not it
                    // grew.
                    if (MM25DGame.Instance.Players[0].Robot != null && 
                        MM25DGame.Instance.Players[0].Robot.Equals(robot))
                    {
                        if (Configuration.Data.Save.etank1 < 9)
                            Configuration.Data.Save.etank1++;
                    }
                    else
                    {
                        if (Configuration.Data.Save.etank2 < 9)
                            Configuration.Data.Save.etank2++;
                    }

                    Configuration.Save();

                    bool _isAdded = false;

                    Robot robotA = robot;
                    // When the picker is a SpaceShip, the ETank is given to the robot it carries,
                    // not to the ship.
                    if (robot is SpaceShip)
                    {
                        robotA = (robot as SpaceShip).PlayerRobot;
                    }
                    // At most one ETank weapon is kept per robot, so a second tank only raises the
                    // saved count.
                    foreach (Weapon w in robotA.Weapons)
                    {
                        if (w is ETank)
                        {
                            _isAdded = true;
                            break;
                        }
                    }

                    if (!_isAdded)
                    {
                        robotA.Weapons.Add(new ETank(robotA));
                    }
                    

                    AudioPlayer.PlaySfx("item_get");

                    SetToDisable();

                    break;
                case PowerUpType.ExtraLife:
                    // Both players' life counts grow, whichever robot took the pickup.
                    Configuration.Data.Save.lives1 += 1;
                    Configuration.Data.Save.lives2 += 1;

                    AudioPlayer.PlaySfx("item_get");

                    SetToDisable();

                    break;
                case PowerUpType.Special1:
                    // Special1 through Special4 report secrets 0 through 3 to the stage screen.
                    StageScreen.Instance.GotSecret(0);
                    AudioPlayer.PlaySfx("item_get");
                    SetToDisable();
                    break;
                case PowerUpType.Special2:
                    StageScreen.Instance.GotSecret(1);
                    AudioPlayer.PlaySfx("item_get");
                    SetToDisable();
                    break;
                case PowerUpType.Special3:
                    StageScreen.Instance.GotSecret(2);
                    AudioPlayer.PlaySfx("item_get");
                    SetToDisable();
                    break;
                case PowerUpType.Special4:
                    StageScreen.Instance.GotSecret(3);
                    AudioPlayer.PlaySfx("item_get");
                    SetToDisable();
                    break;
                case PowerUpType.PointsPowerUp:
                    // Guards against double scoring when several player pairs reach HandlePickUp
                    // in the same Update before removal. The point goes to player 0 when robot is
                    // that player's robot, and otherwise to player 1.
                    if (!_toDisable)
                    {
                        AudioPlayer.PlaySfx("vs_point");
                        if (MM25DGame.Instance.Players[0].Robot.Equals(robot))
                            MM25DGame.Instance.Players[0].Points++;
                        else
                            MM25DGame.Instance.Players[1].Points++;

                        SetToDisable();
                    }


                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only marks the pickup. The actual removal happens at the end of Update, so callers may
        /// set this several times safely within one frame.
        /// </summary>
        public void SetToDisable()
        {
            _toDisable = true;
        }


        /// <summary>
        /// Removes the sprite and takes this object out of Components, which stops further Update
        /// calls.
        /// </summary>
        public void Remove()
        {
            _sprite.Remove();

            MM25DGame.Instance.Components.Remove(this);
        }

        /// <summary>
        /// Sets PowerUpAmount after PowerUpType because the PointsPowerUp case of the setter leaves
        /// the amount unchanged. The setter also calls SetAnimation("VSPoint") again.
        /// </summary>
        public static PowerUp VSPointDrop(Vector3 position, bool XAxis)
        {
            PowerUp powerup = new PowerUp(position);
            powerup.Sprite.RotateZ = XAxis;
            powerup.SetAnimation("VSPoint");
            powerup.dissapear = false;
            powerup.PowerUpType = PowerUpType.PointsPowerUp;
            powerup.PowerUpAmount = 1;

            return powerup;
        }

        /// <summary>
        /// Random.Next excludes its upper bound. Option 1 gives x in 0..3 (any refill), option 2
        /// gives 2..3 (weapon only), and option 3 gives 0..1 (life only). Any other option value
        /// leaves x at 0, so a small life refill is always made.
        /// </summary>
        public static PowerUp VSHealthEnergyDrop(Vector3 position, bool XAxis)
        {
            int x = 0;

            switch (MM25DGame.Vsoptions.PowerUps)
            {
                case 1:
                    x = Globals.Random.Next(0, 4);
                    break;
                case 2:
                    x = Globals.Random.Next(2, 4);
                    break;
                case 3:
                    x = Globals.Random.Next(0, 2);
                    break;
            }


            PowerUp powerup = new PowerUp(position);
            powerup.Sprite.RotateZ = XAxis;
            powerup.dissapear = false;

            if (x == 0)
            {

                powerup.SetAnimation("LifeRefillSmall");
                powerup.PowerUpType = PowerUpType.LifeEnergySmall;
                // Each amount here is set after the type setter, so it overrides the setter's
                // default: the big life refill gives 6 instead of 8, and the big weapon refill
                // gives 4.
                powerup.PowerUpAmount = 2;

                return powerup;
            }
            else if (x == 1)
            {
                powerup.SetAnimation("LifeRefillBig");
                powerup.PowerUpType = PowerUpType.LifeEnergyBig;
                powerup.PowerUpAmount = 6;

                return powerup;
            }
            else if (x == 2)
            {
                powerup.SetAnimation("WeaponRefillSmall");
                powerup.PowerUpType = PowerUpType.WeaponEnergySmall;
                powerup.PowerUpAmount = 2;

                return powerup;
            }
            else
            {
                powerup.SetAnimation("WeaponRefillBig");
                powerup.PowerUpType = PowerUpType.WeaponEnergyBig;
                powerup.PowerUpAmount = 4;


                return powerup;
            }
        }

        public static void BasicRandomDrop(Vector3 position, bool XAxis)
        {


            // This picks one of 128 values. The first 67 give nothing, as do values beyond the
            // summed weights.
            int x = Globals.Random.Next(0, 128);
            if (x < NOTHING) return;
            if (x >= NOTHING + SMALLENERGYREFILL + BIGENERGYREFILL + SMALLWEAPONREFILL + BIGWEAPONREFILL + EXTRALIFE + ETANK) return;

            PowerUp powerup = new PowerUp(position);
            powerup.Sprite.RotateZ = XAxis;
            // Only randomly dropped pickups blink after 5 seconds and vanish after 10.
            powerup.dissapear = true;
            // After this subtraction, x is 0..32 and is walked through the weights in order. For
            // example, roll 82 becomes 15, which is not below 13; subtracting 13 gives 2, which is
            // below 3, so the result is a big life refill. Roll 99 becomes 32 and then, through
            // 19, 16, 3 and 0, ends as an ExtraLife.
            x -= NOTHING;
            if (x < SMALLENERGYREFILL)
            {
                powerup.SetAnimation("LifeRefillSmall");
                powerup.PowerUpType = PowerUpType.LifeEnergySmall;
                powerup.PowerUpAmount = 2;
            }
            else
            {
                x -= SMALLENERGYREFILL;
                if (x < BIGENERGYREFILL)
                {
                    powerup.SetAnimation("LifeRefillBig");
                    powerup.PowerUpType = PowerUpType.LifeEnergyBig;
                    // Random drops give 6 for both big refills, overriding the setter's 8.
                    powerup.PowerUpAmount = 6;
                }
                else
                {
                    x -= BIGENERGYREFILL;
                    if (x < SMALLWEAPONREFILL)
                    {
                        powerup.SetAnimation("WeaponRefillSmall");
                        powerup.PowerUpType = PowerUpType.WeaponEnergySmall;
                        powerup.PowerUpAmount = 2;
                    }
                    else
                    {
                        x -= SMALLWEAPONREFILL;
                        if (x < BIGWEAPONREFILL)
                        {
                            powerup.SetAnimation("WeaponRefillBig");
                            powerup.PowerUpType = PowerUpType.WeaponEnergyBig;
                            powerup.PowerUpAmount = 6;
                        }
                        else
                        {
                            x -= BIGWEAPONREFILL;
                            if (x < EXTRALIFE)
                            {
                                // Only the single highest producing roll, 99, reaches this branch.
                                powerup.SetAnimation("1Up");
                                powerup.PowerUpType = PowerUpType.ExtraLife;
                                powerup.PowerUpAmount = 1;
                            }
                            else
                            {
                                x -= EXTRALIFE;
                                if (x < ETANK)
                                {
                                    powerup.SetAnimation("ETank");
                                    powerup.PowerUpType = PowerUpType.EnergyTank;
                                    powerup.PowerUpAmount = 1;
                                }
                            }
                        }
                    }
                }
            }
        }


    }
}
