/*
 * Moves temporary platforms along water lanes and spawns them on a repeating timeline.
 * WaterPlatformGroup keeps one clock per spawn point, wrapping it every Parameters.TimeLine
 * milliseconds. Shortly before a point's appear time it jiggles a matching scenery mesh, then puts
 * the mesh back and builds a WaterPlatform. Each WaterPlatform adds itself as a game component. It
 * drives a kinematic box at a fixed velocity, steps its sink animation with age, passes its
 * velocity to a ProtoMan standing on it and removes itself with an explosion when its lifetime
 * runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics;
using BEPUphysics.UpdateableSystems;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities.Prefabs;
using MM25DContentLibBase;

namespace MM25D.StageObjects
{
    public class WaterPlatform : GameComponent
    {
        private MeshObject _platform;
        private Vector3 direction;
        private float time;
        private float speed = 10f;
        private float _elapsedTime;
        private bool disposed = false;

        /// <summary>
        /// direction is multiplied by speed each frame to give the body's velocity, rotation is in
        /// degrees, and lifetime is in milliseconds because it is compared against accumulated
        /// ElapsedGameTime.Milliseconds.
        /// </summary>
        public WaterPlatform(Vector3 direction, Vector3 rotation, Vector3 position, float lifetime, float speed, Stage _s)
            : base(MM25DGame.Instance)
        {
            this.speed = speed;
            this.direction = direction;
            this.time = lifetime;
            Stage.ModelInfo platform = _s.GetSingleModel("waterplatform");
            Matrix cache = platform.Model.Root.Transform;
            // The shared "waterplatform" model's root transform is changed here and set back from
            // cache at the end of the constructor, so other users of that model keep its original
            // transform.
            platform.Model.Root.Transform *= Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rotation.Y), MathHelper.ToRadians(rotation.X), MathHelper.ToRadians(rotation.Z));
            platform.Model.Root.Transform *= Matrix.CreateTranslation(Vector3.Zero);
            Matrix[]boneTransforms = new Matrix[platform.Model.Bones.Count];
            platform.Model.CopyAbsoluteBoneTransformsTo(boneTransforms);
            ModelMesh mesh = platform.Model.Meshes[0];

            //To avoid any error while calculating the bounding box, it will be used the static boxes provided by the model class
            BoundingBox box = (BoundingBox)mesh.Tag;
            Vector3 boxSize = box.Max - box.Min;
            _platform = new MeshObject(mesh, new Box(position, boxSize.X,boxSize.Y,boxSize.Z), _s);
            _platform.SetRotation(rotation);
            // A kinematic body moves only by the velocity it is given, so gravity and collisions
            // do not push it while it carries players.
            _platform.Body.BecomeKinematic();
            _platform.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.StageBlock;
            _platform.Animations[0].Stop();
            EntityTag t = new EntityTag();
            t.Owner = _platform;
            t.Type = EntityTag.EntityType.StageBlock;
            _platform.Body.Tag = t;
            MM25DGame.Instance.PhysicsSystem.Add(this._platform.Body);
            platform.Model.Root.Transform = cache;
            MM25DGame.Instance.Components.Add(this);
        }

        public override void Update(GameTime gameTime)
        {
            if (disposed)
                return;
            // The velocity is set again on every frame and scaled by Globals.speedPlayer, so a
            // change in game speed changes the platform's speed on the next update.
            _platform.Body.LinearVelocity = direction * speed * Globals.speedPlayer;
            // Age is scaled by the same factor, so a slowed game stretches the lifetime in real
            // time: at speedPlayer 0.5, a 3000 ms lifetime lasts about 6000 ms.
            _elapsedTime += gameTime.ElapsedGameTime.Milliseconds*Globals.speedPlayer;
            // Maps age onto animation frames 0 to 6; for example with time 3000 and _elapsedTime
            // 1500, the ratio is 0.5, which gives frame 3.
            float n = MathHelper.Lerp(0f, 6f, _elapsedTime / time);
            _platform.Animations[0].CurrentFrame = (int)n;
            if (_elapsedTime >= time)
            {
                // The explosion is laid out horizontally when the platform moves along X and in
                // depth otherwise.
                new ExplosionEffect(_platform.Body.Position, ExplosionEffect.ExplosionType.ExplosionRobot, direction.X != 0 ? Orientation.HORIZONTAL : Orientation.DEPTH, 0f);
                Remove();
            }
            foreach (Player p in MM25DGame.Instance.Players) //Get the player object
            {
                if (p.Robot is ProtoMan) 
                {
                    ProtoMan protoMan = p.Robot as ProtoMan;
                    if (protoMan.NewBody.SupportFinder.HasSupport)
                    {
                        if (!protoMan.NewBody.SupportFinder.SupportData.HasValue)
                            return;
                        var support = protoMan.NewBody.SupportFinder.SupportData.Value.SupportObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable;
                        if (support != null && _platform.Body.Equals(support.Entity))
                        {
                            // ProtoMan is carried by the platform only while the support reported
                            // under him is this platform's own entity.
                            protoMan.AditionalLinearSpeed = _platform.Body.LinearVelocity;
                        }
                    }
                }
            }
            base.Update(gameTime);
        }

        public void Remove()
        {
            if (this._platform != null)
                _platform.Remove();
            MM25DGame.Instance.Components.Remove(this);
        }
    }

    public class WaterPlatformGroup : GameComponent
    {
        public WaterPlatformParameters Parameters;
        private List<MeshObject> _platforms = new List<MeshObject>();
        private List<float> _elapsedTime = new List<float>();
        private List<bool> _created = new List<bool>();

        public List<MeshObject> Platforms
        {
            get { return _platforms; }
            set { _platforms = value; }
        }
        public string UniqueName {get{ return Parameters.Name;}}
        /// <summary>
        /// Both times are milliseconds before a point's appear time: shaking runs from appear − 200
        /// up to appear − 100. With an appear time of 1000, it shakes from 800 to 899, then the
        /// mesh stays at its last offset until 1000, when it is restored and the platform spawns.
        /// </summary>
        private float SHAKINGTIME = 200.0f;
        private float NONSHAKINGTIME = 100.0f;
        private Stage _s;
        
        private List<MeshObject> meshes;
        private List<Vector3> meshesOriginalPosition;
        public WaterPlatformGroup(Stage s)
            : base(MM25DGame.Instance)
        {
            _s = s;
        }

        /// <summary>
        /// Parameters must be set before Init and Init must run before Update, which indexes these
        /// lists by position. Each position adds every MeshObject whose mesh name matches, so
        /// meshes[i] lines up with position i only when each name matches exactly one mesh.
        /// </summary>
        public void Init()
        {
            meshes = new List<MeshObject>();
            meshesOriginalPosition = new List<Vector3>();
            for (int i = 0; i < Parameters.Positions.Count; i++)
            {
                _elapsedTime.Add(0.0f);
                _created.Add(false);
                foreach (IGameComponent item_ in MM25DGame.Instance.Components)
                {
                    MeshObject item = item_ as MeshObject;
                    if (item != null)
                        if (item.Mesh.Name.Equals(Parameters.MeshNames[i]))
                        {
                            meshesOriginalPosition.Add(item.Body.Position);
                            meshes.Add(item);
                        }
                }
            }
        }

        //The WaterPlatformGroup will shake whenever it is time for a new platform to spawn. This function shake a retrieved platform
        public void Shake(int i)
        {
            // The value in [0, 10000) is mapped to [-1, 1) and then doubled, giving a vertical
            // offset in [-2, 2); for example 7500 → 2500 → 0.5 → up 1.0.
            float rand = new Random().Next(0, 10000);
            rand -= 5000.0f;
            rand /= 5000.0f;
            meshes[i].Body.Position = meshesOriginalPosition[i] + new Vector3(0, rand*2.0f, 0);
        }

        //Stop the shaking effect
        public void StopShake(int i)
        {
            meshes[i].Body.Position = meshesOriginalPosition[i];
        }


        public void Remove()
        {
            Enabled = false;
            foreach (var platform in _platforms)
            {
                if (MM25DGame.Instance.PhysicsSystem.Entities.Contains(platform.Body))
                    MM25DGame.Instance.PhysicsSystem.Remove(platform.Body);
                platform.Remove();
            }
            for (int i = 0; i < meshes.Count; i++)
            {
                meshes[i].Body.Position = meshesOriginalPosition[i];
            }
            MM25DGame.Instance.Components.Remove(this);
        }

        public override void Update(GameTime gameTime)
        {
            if (!MM25DGame.Instance.UpdatePhysics)
                return;
            float ms = gameTime.ElapsedGameTime.Milliseconds;
            // Each point's clock wraps by subtracting TimeLine, which keeps the overshoot, and
            // clears _created so that the point spawns once in every cycle.
            for (int i = 0; i < Parameters.Positions.Count; i++)
            {
                _elapsedTime[i] += ms;
                if (_elapsedTime[i] >= Parameters.TimeLine)
                {
                    _elapsedTime[i] -= Parameters.TimeLine;
                    _created[i] = false;
                }

            }
            for (int i = 0; i < Parameters.Positions.Count; i++)
            {
                // _created blocks shaking after the spawn until the clock wraps.
                if (_elapsedTime[i] >= Parameters.PlatformAppear[i] - SHAKINGTIME
                    &&_elapsedTime[i] < Parameters.PlatformAppear[i] - NONSHAKINGTIME
                    && !_created[i])
                {
                    Shake(i);
                }
                if (_elapsedTime[i] >= Parameters.PlatformAppear[i]
                    && !_created[i])
                {
                    StopShake(i);
                    _created[i] = true; 
                    // The new platform adds itself to the game's components in its constructor, so
                    // nothing needs to keep this reference.
                    new WaterPlatform(Parameters.Directions[i], Parameters.Rotations[i], Parameters.Positions[i], Parameters.Duration[i], Parameters.Speed[i], _s);
                }
            }
        }
    }
}
