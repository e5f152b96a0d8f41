/*
 * Keeps up to four pickups alive at four fixed spawn points and refills each point after a
 * cooldown once its pickup is gone. Init registers the spawner as a game component, copies the
 * four spawn points into slots 0 to 3, and removes every PowerUp already among the game
 * components. Each Update while activated first counts the live pickups, then runs each slot's
 * timer, creating a new pickup when a slot's timer has run out and the slot is empty. The three
 * parallel arrays share the slot index: the pickup, its spawn point and its cooldown in
 * milliseconds.
 */
using System;
using System.Collections.Generic;
using MM25DContentLibBase;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public class PowerUpSpawner: Robot, IActivatable, ISpawnable
    {
        public SpawnableParameters_PowerUpSpawner Parameters;

        public PowerUpSpawner()
        {
        }

        /// <summary>
        /// Cooldown in milliseconds for health/energy pickups; points pickups use half of it
        /// (15000).
        /// </summary>
        private float TIMER = 30000; // 30 seconds
        private List<float> _bubbleStart = new List<float>();
        private List<bool> _bubbleAppeared = new List<bool>();

        private bool activated = false;
        /// <summary>
        /// Pickups per slot; a slot counts as empty when its entry is null or no longer among the
        /// game components.
        /// </summary>
        private PowerUp[] pus;
        private Vector3[] pusPositions;
        private float[] timers;

        private Random r;


        /// <summary>
        /// The `as` cast gives null for any other parameter type, and reading Parameters.UniqueName
        /// then throws. Existing PowerUps are gathered into a separate list first, so the
        /// components collection is not changed while it is being enumerated.
        /// </summary>
        public override void  Init(SpawnableParametersBase b)
        {
            Parameters = b as SpawnableParameters_PowerUpSpawner;
            pus = new PowerUp[4];
            pusPositions = new Vector3[4];
            r = new Random();
	    
	        MM25DGame.Instance.Components.Add(this);
            DoActivate(this);
            UniqueName = Parameters.UniqueName;

            pusPositions[0] = Parameters.spawnPoint1;
            pusPositions[1] = Parameters.spawnPoint2;
            pusPositions[2] = Parameters.spawnPoint3;
            pusPositions[3] = Parameters.spawnPoint4;

            timers = new float[4];

            var components = MM25DGame.Instance.Components;
            var itemsToBeRemoved = new List<PowerUp>();
            foreach (var item in components)
            {
                if (item is PowerUp)
                {
                    itemsToBeRemoved.Add((PowerUp)item);
                }

            }


            foreach (var item in itemsToBeRemoved)
            {
                item.Remove();
            }
        }


        public override void Deactivate(object sender)
        {
            activated = false;
        }

        public override void Activate(object sender)
        {
            activated = true;
        }

        public override void Remove()
        {
            base.Remove();
            Enabled = false;
            DoDeactivate(this);
        }

        public float ClosestPlayer(Vector3 position)
        {
            // Assumes two players exist, at Players[0] and Players[1].
            float player1 = Vector3.Distance(position, MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position);
            float player2 = Vector3.Distance(position, MM25DGame.Instance.Players[1].Robot.Sprite.Body.Position);

            return Math.Min(player1, player2);
        }

        
        public override void Update(GameTime gameTime)
        {            
            if (IsRemoved() || !activated)
            {
                return;
            }

            // activeExtraPoints is counted before the slot loop and raised on each new points
            // drop, so game mode 1 never has more than two points pickups live at once.
            int activePus = 0;
            int activeExtraPoints = 0;
            for(int i = 0; i < pus.Length; i++)
            {
                if(pus[i] != null && MM25DGame.Instance.Components.Contains(pus[i]))
                {
                    activePus++;
                    if(pus[i].PowerUpType == MM25D.PowerUpType.PointsPowerUp)
                    {
                        activeExtraPoints++;
                    }
                }
            }

            // A slot's timer is reset to full on every frame its pickup stays live, so the
            // countdown only runs after the pickup has been taken or removed. For example, a
            // health pickup collected at time T leaves the timer at 30000; it then drops by each
            // frame's elapsed milliseconds and the slot refills on the first frame after it
            // reaches zero or below.
            for(int i = 0; i < 4; i++)
            {
                if (timers[i] > 0)
                {
                    // Milliseconds is only the millisecond part of the TimeSpan (0 to 999), so it
                    // matches the full frame time only for frames shorter than a second.
                    timers[i] -= (float)gameTime.ElapsedGameTime.Milliseconds;
                }
                else if (pus[i] == null || !MM25DGame.Instance.Components.Contains(pus[i]))
                {
                    // In game mode 1, points drops take priority until two are live. Otherwise a
                    // health/energy drop is made, but only when the PowerUps option is above zero.
                    // If neither branch runs, the slot stays empty and is checked again the next
                    // frame.
                    if (activeExtraPoints < 2 && MM25DGame.Vsoptions.GameMode == 1)
                    {
                        pus[i] = PowerUp.VSPointDrop(pusPositions[i], false);
                        activeExtraPoints++;
                    } else if (MM25DGame.Vsoptions.PowerUps > 0)
                    {
                        pus[i] = PowerUp.VSHealthEnergyDrop(pusPositions[i], false);
                    }
   
                }
                if (pus[i] != null && MM25DGame.Instance.Components.Contains(pus[i]) && pus[i].PowerUpType != PowerUpType.PointsPowerUp)
                {
                    timers[i] = TIMER;
                }
                else if (pus[i] != null && MM25DGame.Instance.Components.Contains(pus[i]) && pus[i].PowerUpType == PowerUpType.PointsPowerUp)
                {
                    timers[i] = TIMER/2;
                }
            }
        }
    }
    
}
