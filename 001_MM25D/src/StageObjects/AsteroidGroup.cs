/*
 * Spawns asteroids at random points across a rectangular region at a fixed rate while the first
 * player is near that region. DoActivate must run once before ReActivate can turn the group back
 * on, and Update rechecks player 0's distance to the region's two corner points every frame. Init
 * must run before the first spawn because it creates the generator that GeneratePosition uses.
 * Each Asteroid registers itself with the game, so the group does not track the asteroids it
 * creates.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MM25DContentLibBase;
using Microsoft.Xna.Framework.Graphics;
using MM25D.StageObjects;
using MM25D;

namespace MM25D.StageObjects
{
    public class AsteroidGroup : GameComponent, IActivatable
    {
        public AsteroidParameters Parameters;
        public string UniqueName
        {
            get
            {
                return Parameters.Name;
            }
        }
        bool activated = false;
        Stage _s;        

        float _totalElapsed = 0;
        List<SpriteObject> _asteroids = new List<SpriteObject>();
        bool activatedatleastonce;
        public List<SpriteObject> Asteroids
        {
            get { return _asteroids; }
            set { _asteroids = value; }
        }

        public float DEACTIVATIONDISTANCE = 200;
        private List<float> _bubbleStart = new List<float>();
        private List<bool> _bubbleAppeared = new List<bool>();
        private Random r;

        public AsteroidGroup(Stage s)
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
            // The group turns off only when player 0 is more than 200 units from both corners.
            // ReActivate uses the complementary test, so the group toggles at a single threshold.
            if (Vector3.Distance(Parameters.MaxPos, MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position) > DEACTIVATIONDISTANCE
                  && Vector3.Distance(Parameters.MinPos, MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position) > DEACTIVATIONDISTANCE)
            {
                activated = false;
            }
        }

        public void ReActivate()
        {
            if (Vector3.Distance(Parameters.MaxPos, MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position) < DEACTIVATIONDISTANCE
                || Vector3.Distance(Parameters.MinPos, MM25DGame.Instance.Players[0].Robot.Sprite.Body.Position) < DEACTIVATIONDISTANCE)
            {
                // Being near the region is not enough on its own: DoActivate must have run at
                // least once.
                if (activatedatleastonce)
                {
                    activated = true;
                }
            }
        }
        #endregion

        public void Remove()
        {
            this.Enabled = false;
            MM25DGame.Instance.Components.Remove(this);
        }
        private Vector3 GeneratePosition()
        {

            // Offsets start at MinPos: with MinPos.X 10 and MaxPos.X 60, Next(50) gives 0..49 and
            // X lands in 10..59. A zero-width range gives offset 0, and the height is always
            // MaxPos.Y.
            float layer = r.Next((int)Math.Abs(Parameters.MaxPos.X - Parameters.MinPos.X));
            float layer2 = r.Next((int)Math.Abs(Parameters.MaxPos.Z - Parameters.MinPos.Z));
            Vector3 pos = Vector3.Zero;
            pos.X = layer + Parameters.MinPos.X;
            pos.Z = layer2 + Parameters.MinPos.Z;
            pos.Y = Parameters.MaxPos.Y;
            return pos;
        }

        public override void Update(GameTime gameTime)
        {
            ReActivate();
            if (!activated) return;
            // Deactivation is checked after the early return, so a frame that deactivates the
            // group still runs its spawn timer.
            DoDeactivate(this);                
            if (MM25DGame.Instance.UpdatePhysics == false) return;

            // Milliseconds scaled by Globals.speedPlayer, so Parameters.frequency is in
            // milliseconds of scaled time. A paused physics step returns above, so no time builds
            // up then.
            float elapsedGameTime = (float)gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            

            _totalElapsed += elapsedGameTime;

            if (_totalElapsed >= Parameters.frequency)
            {
                // Subtracting keeps the leftover time. At most one asteroid spawns per frame, and
                // any extra period carries over. With a frequency of 500 and 16 ms frames, an
                // asteroid spawns about every 32 frames.
                _totalElapsed -= Parameters.frequency;
                Asteroid a = new Asteroid();
                SpawnableParameters_Default b = new SpawnableParameters_Default();
                b.ClassName = "Asteroid";
                b.inverted = false;
                b.XAxisBounded = Parameters.XAxisAligned;
                b.UniqueName = "asteroid";
                b.Position = GeneratePosition();
                a.Init(b);
            }
        }
    }
}
