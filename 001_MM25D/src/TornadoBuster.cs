/*
 * Runs an enemy tornado volley of four TMBlows timed from UpdateByOwner. Shoot only arms the
 * sequence and plays the sound. When the first tornado is due, UpdateByOwner fixes the target at
 * the owner's closest player, moved to floor height from the camera frustum. It then picks an
 * offset pattern by how much room that target has from each side of the view. One tornado is
 * spawned per interval, spaced DISTANCE apart along X. CanShoot stays false until the volley has
 * finished and a 3000 ms cooldown has passed. The owner is cast to ProtoMan to find the target, so
 * the weapon depends on that owner type.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Entities;
using BEPUphysics.UpdateableSystems;
using BEPUphysics;
using BEPUphysics.CollisionRuleManagement;
using MM25D;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.CollisionTests;

namespace MM25D
{
    public class TornadoBuster : Weapon
    {
        /// <summary>
        /// Spacing between tornadoes and the size of each one, in world units.
        /// </summary>
        private float DISTANCE = 20;
        private float timeNeededToShootAgain;
        public bool active;
        public float elapsed;

        /// <summary>
        /// Target point fixed when the first tornado is due; every later tornado is placed relative
        /// to it.
        /// </summary>
        private Vector3 playerpos;
        /// <summary>
        /// Static, so one loaded icon is shared by all instances.
        /// </summary>
        static Texture2D _icon;
        SoundEffectInstance _soundE;
        /// <summary>
        /// True from Shoot until the fourth tornado is spawned; CanShoot refuses while it is set.
        /// </summary>
        bool shot;
        /// <summary>
        /// Index of the next tornado, 0 to 4, used into both arrays.
        /// </summary>
        int ammountShot;
        /// <summary>
        /// Milliseconds since the sequence started, minus 500 for each tornado spawned.
        /// </summary>
        float _elapsedTornado;
        /// <summary>
        /// One slot per tornado in the volley; Remove deletes any that are set.
        /// </summary>
        TMBlow[] blows;
        /// <summary>
        /// Multipliers of DISTANCE for each tornado. Example: pattern 0, 0, -1, 1, 2 places them at
        /// X offsets 0, -20, 20 and 40.
        /// </summary>
        int[] distances;

        /// <summary>
        /// Loads the shared icon; GetIcon calls this lazily if it has not run.
        /// </summary>
        public static void Init()
        {
            _icon = MM25DGame.Instance.Content.Load<Texture2D>("Content/Sprites/Weapons/Icons/TornadoBlow");

        }
        public override void Reset()
        {
            if (_soundE != null)
                _soundE.Stop();
            base.Reset();
          
        }

        /// <summary>
        /// No ammo is spent per shot. The four-slot arrays match the fixed volley of four
        /// tornadoes.
        /// </summary>
        public TornadoBuster(bool player)
        {
            _player = player;
            _ammoConsumption = 0;
            _spriteSetID = 10;
            _player = player;
            _maxShots = 1;
            Ammo = 28;
            _barColor = new Color(176, 252, 204);
            _useBusterAnim = false;
            blows = new TMBlow[4];
            _energyElement = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBarElement");
            _energyElementQM = MM25DGame.Instance.Content.Load<Texture2D>("Content/Overlays/EnergyBar_QuickMenu");
            distances = new int[4];



        }

        public override Texture2D GetIcon()
        {
            if (_icon == null)
                Init();
   
            return _icon;
        }

        /// <summary>
        /// This weapon has no quick-menu overlay.
        /// </summary>
        public override Texture2D GetOverlay()
        {
            return null;
        }
        /// <summary>
        /// Only arms the sequence and resets its counters; target selection and spawning wait for
        /// UpdateByOwner. Always returns true.
        /// </summary>
        public override bool Shoot(Vector3 Position, Vector3 Direction)
        {
            shot = true;
            ammountShot = 0;
            _elapsedTornado = 0;
            AudioPlayer.PlaySfx("weapon_tornado_blow");

            return true;
        }

        /// <summary>
        /// Requires ammountShot below 4 and a pattern already set in distances; UpdateByOwner only
        /// calls it while the volley is running.
        /// </summary>
        public void ShootTornado()
        {
            
            float distx =  distances[ammountShot] * DISTANCE;
            blows[ammountShot] = new TMBlow(playerpos + new Vector3(distx, 0, 0), DISTANCE, DISTANCE, _parent.GetOrientation() == Orientation.DEPTH, this, ammountShot, true);
            if (_player)
            {
                // Only a player-owned instance gets the 30 jump-speed boost per tornado.
                _parent.JumpSpeed += 30;
            }
             ammountShot++;
        }

        public bool IsActive()
        {
            return active;
        }

        public void SetActive(bool act)
        {
            active = act;
        }
        /// <summary>
        /// Sets player speed to 1 and removes any tornadoes left from the last volley before base
        /// removal.
        /// </summary>
        public override void Remove()
        {
            Globals.speedPlayer = 1; 
            if (_soundE != null)
                _soundE.Dispose();
            for (int i = 0; i < blows.Length; i++){
                if (blows[i] != null)
                    blows[i].Remove();
            }
            
            base.Remove();
        }

        public override bool CanShoot()
        {

            // Blocks new shots while a volley is still being spawned, in addition to the cooldown
            // and base checks.
            return base.CanShoot() && timeNeededToShootAgain <= 0 && !shot;

        }

        /// <summary>
        /// Updates the tornado sequence and the weapon cooldown. Tracks if it can shoot again in the immediate frames
        /// </summary>
        /// <param name="parent"> Weapon owner, for tracking purpouses </param>
        /// <param name="gameTime"> Gametime, ofcourse. </param>

        public override void UpdateByOwner(Robot parent, GameTime gameTime)
        {
            // Off the stage screen or while paused, the method returns before any timer moves,
            // freezing both the volley and the cooldown.
            if (!(MM25DGame.ScreenManager.Peek() is StageScreen))
                return;
            if (StageScreen.Instance.Paused())
                return;
            _parent = parent;
            if (shot)
            {
                _elapsedTornado += gameTime.ElapsedGameTime.Milliseconds;
                // The first tornado comes at 300 ms. Subtracting 500 then leaves the timer 200
                // below the threshold, so the rest follow every 500 ms: about 300, 800, 1300 and
                // 1800 ms.
                if (_elapsedTornado >= 300)
                {
                    if (ammountShot == 0)
                    {
                        // Target choice happens only for the first tornado, so the volley stays on
                        // that spot even if the player moves.
                        playerpos = (parent as ProtoMan).ClosestPlayer().Robot.Sprite.Body.Position;

                        Ray wayDown = new Ray(_parent.Sprite.Body.Position, Vector3.Down);
                        Ray wayRight = new Ray(_parent.Sprite.Body.Position, Vector3.Right);
                        Ray wayLeft = new Ray(_parent.Sprite.Body.Position, Vector3.Left);
                        float? distBottom = wayDown.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Bottom);
                        float? distRight = wayRight.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Right);
                        float? distLeft = wayLeft.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Left);
                        // A side plane behind the ray yields no hit, so that ray is retried in the
                        // opposite direction.
                        if (distRight == null)
                        {
                            wayRight = new Ray(_parent.Sprite.Body.Position, Vector3.Left);
                            distRight = wayRight.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Right);
                        }
                        if (distLeft == null)
                        {
                            wayLeft = new Ray(_parent.Sprite.Body.Position, Vector3.Right);
                            distLeft = wayLeft.Intersects(MM25DGame.Instance.Camera.BoundingFrustum.Left);
                        }
                        // Bailing out keeps shot set and ammountShot at 0, so the whole setup is
                        // retried on the next frame.
                        if (distBottom == null || distRight == null || distLeft == null)
                            return;


                        timeNeededToShootAgain = 3000;
                        active = true;

                        Vector3 newPos = playerpos;
                        // Y is set from the floor under the owner, not under the player.
                        // Subtracting -5 then raises it 5 units, and Z moves 5 forward.
                        newPos.Y = _parent.Sprite.Body.Position.Y - (float)distBottom;

                        float subtractorAir = -5;

                        newPos.Y -= subtractorAir;
                        newPos.Z += 5;
                        playerpos = newPos;
                        Random r = new Random();
                        // Next's upper bound is exclusive, so the pattern is 0 to 3.
                        int shotPattern = r.Next(0, 4);
                        // Room on each side: the first is the target's distance from the left edge
                        // of the view, the second its distance from the right edge.
                        float distanceXPlayer = Math.Abs(newPos.X - (_parent.Sprite.Body.Position.X - (float)distLeft));
                        float distanceXPlayer2 = Math.Abs(_parent.Sprite.Body.Position.X + (float)distRight - newPos.X);
                        
                        // With more than 100 units on both sides, any of the four patterns may be
                        // used.
                        if (distanceXPlayer > 100 && distanceXPlayer2 > 100)
                        {
                            switch (shotPattern)
                            {
                                case 0:
                                    {
                                        distances[0] = 0;
                                        distances[1] = -1;
                                        distances[2] = 1;
                                        distances[3] = 2;
                                        break;
                                    }
                                case 1:
                                    {
                                        distances[0] = 0;
                                        distances[1] = 1;
                                        distances[2] = -1;
                                        distances[3] = -2;
                                        break;
                                    }
                                case 2:
                                    {
                                        distances[0] = 0;
                                        distances[1] = -1;
                                        distances[2] = -2;
                                        distances[3] = -3;
                                        break;
                                    }

                                case 3:
                                    {
                                        distances[0] = 0;
                                        distances[1] = 1;
                                        distances[2] = 2;
                                        distances[3] = 3;
                                        break;
                                    }
                                default:
                                    break;
                            }
                        }else if (distanceXPlayer > 60)
                        {
                            // Reached when the left side has more than 60 units but not both sides
                            // more than 100. Halving the pattern maps 0–1 to case 0 and 2–3 to
                            // case 1. Each case offsets further left as right-side room shrinks:
                            // over 90 spans -1 to 2, 60 to 90 spans -2 to 1, otherwise -3 to 0.
                            switch(shotPattern/2)
                            {
                                case 0:
                                    {
                                        if (distanceXPlayer2 > 90)
                                        {
                                            distances[0] = 0;
                                            distances[1] = -1;
                                            distances[2] = 2;
                                            distances[3] = 1;
                                        }
                                        else if (distanceXPlayer2 >= 60)
                                        {
                                            distances[0] = 0;
                                            distances[1] = -1;
                                            distances[2] = -2;
                                            distances[3] = 1;
                                        }
                                        else
                                        {
                                            distances[0] = 0;
                                            distances[1] = -1;
                                            distances[2] = -2;
                                            distances[3] = -3;
                                        }
                                        break;
                                    }
                                case 1:
                                    {
                                        if (distanceXPlayer2 > 90)
                                        {
                                            distances[0] = 0;
                                            distances[1] = -1;
                                            distances[2] = 1;
                                            distances[3] = 2;
                                        }
                                        else if (distanceXPlayer2 >= 60)
                                        {
                                            distances[0] = 0;
                                            distances[1] = -1;
                                            distances[2] = 1;
                                            distances[3] = -2;
                                        }
                                        else
                                        {
                                            distances[0] = 0;
                                            distances[1] = -1;
                                            distances[2] = -3;
                                            distances[3] = -2;
                                        }
                                        break;
                                    }
                                default:
                                    break;
                            }
                        }else if(distanceXPlayer2 > 60)
                        {
                            // Only the right side has more than 60 units, so both choices spread 0
                            // to 3 steps rightward. If neither side has more than 60, distances
                            // keep the previous volley's values (all zero on first use).
                            switch (shotPattern / 2)
                            {
                                case 0:
                                    {
                                        distances[0] = 0;
                                        distances[1] = 1;
                                        distances[2] = 2;
                                        distances[3] = 3;
                                        break;
                                    }
                                case 1:
                                    {
                                        distances[0] = 0;
                                        distances[1] = 2;
                                        distances[2] = 3;
                                        distances[3] = 1;
                                        break;
                                    }
                                default:
                                    break;
                            }
                        }
                    }
                     // Spawns the tornado for the current index using the chosen pattern, then
                     // advances the index.
                     ShootTornado();
                    _elapsedTornado -= 500;
                }
                // The volley ends after the fourth tornado, which lets CanShoot succeed again once
                // the cooldown has passed.
                if (ammountShot >= 4)
                    shot = false;
            }

            if (timeNeededToShootAgain > 0)
            {
                timeNeededToShootAgain -= gameTime.ElapsedGameTime.Milliseconds;
            }


            // The active flag drops as soon as the 3000 ms cooldown set during setup has run out.
            if (timeNeededToShootAgain <= 0 && active)
            {
                active = false;
            }
        }



        public override EnemyStates SolveInput(PlayerInput pinput)
        {
            return EnemyStates.Nothing;
        }

    }
}
