/*
 * Drives three clock-hand meshes from an in-game clock. The constructor finds the hands by unique
 * name among the game components, so they must be added before it runs. If the hour hand exists,
 * it starts the clock at the current local time. Update advances that clock by scaled frame time
 * and turns each hand about Z.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using MM25DContentLibBase;

using BEPUphysics;
using BEPUphysics.MathExtensions;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Materials;
using BEPUphysics.DataStructures;
namespace MM25D
{
    public class TimeHands: Robot
    {
        MeshObject _minuteHand;
        MeshObject _hourHand;
        MeshObject _secondHand;
        /// <summary>
        /// In-game clock. It keeps DateTime's default value if no hour hand was found.
        /// </summary>
        DateTime _time;
        public TimeHands()
        {
            _className = "TimeHands";

            _life = 1;

            foreach (GameComponent gc in MM25DGame.Instance.Components)
            {
                if (gc is MeshObject)
                {
                    MeshObject mo = gc as MeshObject;

                    if (mo.UniqueName.Equals("special_hour"))
                    {
                        _hourHand = mo;
                    }
                    else if (mo.UniqueName.Equals("special_minute"))
                    {
                        _minuteHand = mo;
                    }
                    else if (mo.UniqueName.Equals("special_second"))
                    {
                        _secondHand = mo;
                    }
                }
            }

            if (_hourHand != null)
            {
                _time = DateTime.Now;
            }
        }

        public int SecondHand
        {
            get
            {
                return _time.Second;
            }
        }


        public override void Init(SpawnableParametersBase parameters)
        {
            UniqueName = parameters.UniqueName;
            MM25DGame.Instance.Components.Add(this);
        }

        public override void Remove()
        {
            base.Remove();
        }
        public override void Update(GameTime gameTime)
        {
            // Advances by the millisecond part of the frame time scaled by Globals.speedEnemy, so
            // a higher enemy speed makes the clock run faster.
            _time = _time.Add(TimeSpan.FromMilliseconds(gameTime.ElapsedGameTime.Milliseconds * Globals.speedEnemy));

            if (_hourHand != null)
            {
                // Twelve hour steps of 30 make a full 360 turn, as do sixty minute or second steps
                // of 6. Example: 3:15:40 gives -90, -90 and -240. The hour hand moves only when
                // the whole hour changes.
                _hourHand.SetRotation(new Vector3(0, 0, -((_time.Hour % 12) * 30)));
                _minuteHand.SetRotation(new Vector3(0,0,-(_time.Minute * 6)));
                _secondHand.SetRotation(new Vector3(0, 0, -(_time.Second * 6)));
            }
        }





    }
}
