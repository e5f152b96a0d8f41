/*
 * Spawns ChargeManCloud objects at timed intervals inside a fixed box of positions. Init ignores
 * its argument, sets hard-coded bounds and a 2000 ms period, registers the spawner as a game
 * component and calls DoActivate. Activate and Deactivate toggle a flag that Update checks first.
 * While the flag is set, Update accumulates frame time. Each time a full period has passed it
 * builds spawn parameters, creates and initializes one cloud, then moves the cloud to a height
 * range that depends on the animation the cloud picked.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MM25DContentLibBase;

namespace MM25D
{
    public class ChargeManCloudSpawner : Robot, IActivatable, ISpawnable
    {
        #region Public Variables

        public AsteroidParameters Parameters;

        public List<SpriteObject> Asteroids
        {
            get { return _asteroids; }
            set { _asteroids = value; }
        }

        #endregion

        #region Private Variables

        /// <summary>
        /// Set by Activate and cleared by Deactivate; while it is false, Update returns at once and
        /// no time accumulates.
        /// </summary>
        bool activated;
        private List<SpriteObject> _asteroids = new List<SpriteObject>();
        private List<float> _bubbleStart = new List<float>();
        private List<bool> _bubbleAppeared = new List<bool>();
        float _totalElapsed;
        System.Random r;

        #endregion

        public ChargeManCloudSpawner()
        {
            
        }

        #region Initialization

        public override void Init(SpawnableParametersBase b)
        {
            // The incoming parameters are not read; every spawner gets the same bounds: X from 500
            // to 550, Y from 70 to 80, and a single Z of -55.5.
            Parameters = new AsteroidParameters();
            Parameters.MaxPos = new Vector3(550f, 80f, -55.5f);
            Parameters.MinPos = new Vector3(500f, 70f, -55.5f);
            Parameters.frequency = 2000f;
            r = new System.Random();
            MM25DGame.Instance.Components.Add(this);
            DoActivate(this);
        }

        #endregion
        #region ProccessInput

        //calls when robot's deactivated
        public override void Deactivate(object sender)
        {
            activated = false;
        }

        //calls when robot's activated
        public override void Activate(object sender)
        {
            activated = true;
        }
        #endregion

        #region Update

        /// <summary>
        /// Returns MinPos plus a random offset on each axis, where Random.Next(n) gives 0 to n-1.
        /// With the bounds from Init, X spans 500 to 549, and Z stays at -55.5 because Next(0)
        /// returns 0. Y depends on cloudtype: 3 gives 70 to 119, 1 gives 70 to 89, and any other
        /// value uses the MaxPos-MinPos span, giving 70 to 79.
        /// </summary>
        private Vector3 GeneratePosition(int cloudtype)
        {
                float positionX = r.Next((int)Math.Abs(Parameters.MaxPos.X - Parameters.MinPos.X));
                float positionY = 0;
                if (cloudtype == 3)
                {
                    positionY = r.Next((int)Math.Abs(50));
                }
                else if (cloudtype == 1)
                {
                    positionY = positionY = r.Next((int)Math.Abs(20));
                }
                else
                {
                    positionY = r.Next((int)Math.Abs(Parameters.MaxPos.Y - Parameters.MinPos.Y));
                }
                float positionZ = r.Next((int)Math.Abs(Parameters.MaxPos.Z - Parameters.MinPos.Z));
                Vector3 tmp = Vector3.Zero;
                tmp.X = positionX + Parameters.MinPos.X;
                tmp.Z = positionZ + Parameters.MinPos.Z;
            

            tmp.Y = positionY + Parameters.MinPos.Y;

            return tmp;
        }

        //The update method from Microsoft.Xna.Framework.IUpdateable.
        public override void Update(GameTime gameTime)
        {
            if (!activated)
            {
                return;
            }

            //update
            float elapsed = gameTime.ElapsedGameTime.Milliseconds;
            _totalElapsed += elapsed;
            if (_totalElapsed >= Parameters.frequency)//spawns clouds after a delayed interval
            {
                // Subtracting the period instead of zeroing keeps the overshoot; for example, 2010
                // ms accumulated leaves 10 ms toward the next cloud. Only one cloud spawns per
                // update, even if several periods have passed.
                _totalElapsed -= Parameters.frequency;

                SpawnableParameters_Default parameters = new MM25DContentLibBase.SpawnableParameters_Default();
                parameters.ClassName = "ChargeManClouds";
                parameters.inverted = false;
                parameters.XAxisBounded = Parameters.XAxisAligned;
                parameters.UniqueName = "cloud";
                // The position is chosen before the cloud picks its animation inside Init, so the
                // branches below choose a new position once the sequence name is known; a Cloud2
                // cloud keeps this first position.
                parameters.Position = GeneratePosition(2);
                ChargeManCloud c = new ChargeManCloud();
                c.Init(parameters);
                if (c.Sprite.GetAnimSequence().Equals("Cloud3"))
                {
                    parameters.Position = GeneratePosition(3);
                    c.Sprite.Body.Position = parameters.Position;
                    
                }
                else if (c.Sprite.GetAnimSequence().Equals("Cloud1"))
                {
                    parameters.Position = GeneratePosition(1);
                    c.Sprite.Body.Position = parameters.Position;
                }
            }
        }

        #endregion

    }
}
