/*
 * Spawns Debris at random points along the top of the box between Parameters.MinPos and MaxPos. A
 * trigger's DoActivate switches spawning on. Each Update first tries ReActivate and, while active,
 * calls DoDeactivate, which switches spawning off once player 0 is farther than
 * DEACTIVATIONDISTANCE from both corners. While active and physics runs, speed-scaled milliseconds
 * accumulate, and each time they reach Parameters.frequency one Debris is created. Init must run
 * first because it creates the random generator.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities.Prefabs;
using MM25DContentLibBase;

namespace MM25D.StageObjects
{
    public class DebrisGroup : GameComponent, IActivatable
    {
        public AsteroidParameters Parameters;

        private List<SpriteObject> _asteroids = new List<SpriteObject>();
        private List<float> _bubbleStart = new List<float>();
        private List<bool> _bubbleAppeared = new List<bool>();
        /// <summary>
        /// Distance, in world units, from either area corner to player 0 that decides both
        /// switching off and switching back on.
        /// </summary>
        public float DEACTIVATIONDISTANCE = 200;

        private bool activated;

        private Stage _s;
        private float _totalElapsed;
        /// <summary>
        /// Set by the first trigger activation. ReActivate never turns the group on before that, so
        /// being near an untriggered group does not start it.
        /// </summary>
        private bool activatedatleastonce;

        private Random r;

        #region IActivatable Members
        public string UniqueName
        {
            get { return Parameters.Name; }
        }
        #endregion

        #region Properties
        public List<SpriteObject> Asteroids
        {
            get { return _asteroids; }
            set { _asteroids = value; }
        }
        #endregion

        public DebrisGroup(Stage s)
            : base(MM25DGame.Instance)
        {
            _s = s;
        }

        public void Init()
        {
            r = new Random();
        }

        #region IActivatable Members
        public void DoActivate(object sender)
        {
            activated = true;
            activatedatleastonce = true;
        }

        public void DoDeactivate(object sender)
        {
            // Both corners must be beyond the limit; being near either corner keeps the group
            // active. The sender is not used.
            if (Vector3.Distance(Parameters.MaxPos, MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position) > DEACTIVATIONDISTANCE &&
                Vector3.Distance(Parameters.MinPos, MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position) > DEACTIVATIONDISTANCE)
            {
                this.activated = false;
            }
        }
        public void ReActivate()
        {
            if (Vector3.Distance(Parameters.MaxPos, MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position) < DEACTIVATIONDISTANCE ||
                Vector3.Distance(Parameters.MinPos, MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position) < DEACTIVATIONDISTANCE)
            {
                if (activatedatleastonce)
                {
                    this.activated = true;
                }
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            this.Enabled = false;

            base.Dispose(disposing);

            MM25DGame.Instance.Components.Remove(this);
        }

        private Vector3 GeneratePosition()
        {
            // r.Next(n) gives 0..n-1, so with MinPos.X 10 and MaxPos.X 60 the X lands in 10..59. A
            // zero extent gives MinPos exactly, and offsets are added to MinPos, which is taken as
            // the lower corner.
            float x = (float)r.Next((int)Math.Abs(Parameters.MaxPos.X - Parameters.MinPos.X));

            float z = (float)r.Next((int)Math.Abs(Parameters.MaxPos.Z - Parameters.MinPos.Z));

            Vector3 targetPos = Vector3.Zero;
            targetPos.X = x + Parameters.MinPos.X;
            // Y is always the top of the area.
            targetPos.Z = z + Parameters.MinPos.Z;
            targetPos.Y = Parameters.MaxPos.Y;
            return targetPos;
        }

        public override void Update(GameTime gameTime)
        {
            this.ReActivate();
            if (!activated)
            {
                return;
            }
            this.DoDeactivate(this);

            if (!MM25DGame.Instance.UpdatePhysics)
            {
                return;
            }

            float updateTime = (float)gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            _totalElapsed += updateTime;

            // Subtracting instead of resetting keeps the remainder: with frequency 500 and 16 ms
            // frames, the spawn comes at 512 and 12 ms carry over. At most one Debris spawns per
            // frame, even after a long frame.
            if (_totalElapsed >= Parameters.frequency)
            {
                _totalElapsed -= Parameters.frequency;

                MM25DContentLibBase.SpawnableParameters_Default Parameter = new SpawnableParameters_Default();
                Parameter.ClassName = "Debris";
                Parameter.inverted = false;
                // Passes the group's axis choice to Debris, which then clears X velocity and uses
                // the depth orientation.
                Parameter.XAxisBounded = Parameters.XAxisAligned;
                Parameter.UniqueName = "asteroid";
                Parameter.Position = GeneratePosition();
                new Debris().Init(Parameter);
            }
        }
    }
}
