/*
 * Drives a swinging pendulum. The mesh object is the arm, turned about its fixed start position,
 * and a separate box body for the weight is created on the first Update and placed 35 units from
 * the pivot each frame. The swing angle is a cosine of the scaled elapsed time with a 30 degree
 * amplitude. The swing lies in the X-Y plane, or in the Y-Z plane after SetValues is given a value
 * above 4. Players whose robot comes within 10 units of the weight's center take acid damage on
 * every frame they stay there.
 */
using Microsoft.Xna.Framework;
using static System.Math;

using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.MathExtensions;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    public class DynamicMeshObjectInitializer_Pendulum : GameComponent
    {
        Vector3 startPos;
        MeshObject meshObject;
        BEPUphysics.Entities.Entity _body;
        bool Zaxis = true;

        MeshObject bottom;

        double elapsedTime;
        public float intSpeed = 1;
        float angle = -30;

        public DynamicMeshObjectInitializer_Pendulum()
            : base(MM25DGame.Instance)
        {

        }

        /// <summary>
        /// Values up to 4 swing the pendulum about the Z axis; larger values swing it about X.
        /// </summary>
        public void SetValues(int val)
        {
            if (val <= 4)
            {
                Zaxis = true;
            }
            else
            {
                Zaxis = false;
            }
        }

        public void Remove()
        {
            meshObject.Remove();
            MM25DGame.Instance.Components.Remove(this);
        }


        public void Initialize(MeshObject meshObject)
        {
            this.meshObject = meshObject;
            _body = meshObject.Body;

            _body.LocalInertiaTensorInverse = new Matrix3X3();

            EntityTag tag = new EntityTag();
            tag.Owner = meshObject;
            tag.Type = EntityTag.EntityType.Pendulum;
            meshObject.Body.Tag = tag;
            // The arm goes in the Triggers group, while the weight created later goes in
            // NCEnemies.
            meshObject.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Triggers;
            MM25DGame.Instance.Components.Add(this);
            // This is the pivot used each frame to place the weight.
            startPos = _body.Position - new Vector3(0,0,0);
        }

        public void CreateBottomPendulum()
        {
            // The top screen must be a StageScreen when the first Update runs, because the
            // weight's model is taken from that screen's stage.
            Stage stage = (MM25DGame.ScreenManager.Peek() as StageScreen).stage;
            Stage.ModelInfo m = stage.GetSingleModel("pendelum_bottom");

            Matrix orMatrix = m.Model.Root.Transform;
            // The root transform is multiplied by an identity rotation and a zero translation and
            // restored from orMatrix at the end, so the model is left as it was.
            m.Model.Root.Transform *= Matrix.CreateFromYawPitchRoll(0, 0, 0);
            m.Model.Root.Transform *= Matrix.CreateTranslation(Vector3.Zero);

            Matrix[] boneTransforms = new Matrix[m.Model.Bones.Count];
            m.Model.CopyAbsoluteBoneTransformsTo(boneTransforms);

            ModelMesh mesh = m.Model.Meshes[0];

            BoundingBox bb = (BoundingBox)mesh.Tag;
            Vector3 bbsize = bb.Max - bb.Min;

            bottom = new MeshObject(mesh, new BEPUphysics.Entities.Prefabs.Box(Vector3.Zero, bbsize.X, bbsize.Y, bbsize.Z), stage);
            EntityTag tag = new EntityTag();
            // Owner is the arm's mesh object, so the weight's tag leads back to the pendulum
            // rather than to the weight.
            tag.Owner = meshObject;
            tag.Type = EntityTag.EntityType.Pendulum;
            bottom.Body.Tag = tag;
            bottom.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NCEnemies;
            // The box is cut to three quarters of the bounding box's length.
            bottom.Body.Length = bottom.Body.Length * 0.75f;
            m.Model.Root.Transform = orMatrix;
        }

        public override void Update(GameTime gameTime)
        {
            if (bottom == null)
            {
                CreateBottomPendulum();
            }
            // intSpeed returns to 1 each frame. It changes only while the arm has a water-group
            // pair whose other side is tagged Time.
            intSpeed = 1;
            foreach (BEPUphysics.NarrowPhaseSystems.Pairs.CollidablePairHandler pair in _body.CollisionInformation.Pairs)
            {
                if(pair.BroadPhaseOverlap.EntryA.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Water)  || pair.BroadPhaseOverlap.EntryB.CollisionRules.Group.Equals(CollisionDefinitions.CollisionGroups.Water) )
                {
                    Collidable a = ((pair.BroadPhaseOverlap.EntryA == bottom.Body.CollisionInformation) ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB) as Collidable;
                    Collidable b = ((pair.BroadPhaseOverlap.EntryA == bottom.Body.CollisionInformation) ? pair.BroadPhaseOverlap.EntryB : pair.BroadPhaseOverlap.EntryA) as Collidable;
                    EntityCollidable ea = b as EntityCollidable;

                    if((ea.Entity.Tag as EntityTag).Type == EntityTag.EntityType.Time && (ea.Entity.Tag as EntityTag).Owner is MeshObject)
                    {
                        MeshObject who = (ea.Entity.Tag as EntityTag).Owner as MeshObject;
                        // This reads the digit just before the last underscore of the mesh name.
                        // For "zone0_a" the underscore is at index 5, the digit at index 4 is 0
                        // and intSpeed becomes 0.5; a digit of 1 gives 2. A non-digit in that
                        // position makes short.Parse throw.
                        int id = short.Parse(who.Mesh.Name.Substring(who.Mesh.Name.LastIndexOf('_') - 1, 1));
                        switch (id)
                        {
                            case 0:
                                intSpeed = 0.5f;
                                break;
                            case 1:
                                intSpeed = 2;
                                break;
                            default:
                                break;
                        }

                    }
                }
            }
            elapsedTime += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            // sqrt(1/0.35) ≈ 1.690, and times 0.002 that gives about 0.00338 radians per scaled
            // millisecond. So one full swing there and back takes about 1860 ms at speedPlayer 1,
            // and at time 0 the angle is +30 degrees.
            angle = (float)(MathHelper.ToRadians(30) * Cos(Sqrt(1f / 0.35f) * elapsedTime * 0.002f));
            float angle1 = angle;
            float angle2 = -angle;
            Vector3 a1p = new Vector3((float)Sin(angle1) * 35, (float)Cos(angle1) * 35, 0);
            Vector3 a2p = new Vector3((float)Sin(angle2) * 35, (float)Cos(angle2) * 35, 0);

            if (Zaxis == false)
            {
                a1p = new Vector3(0, (float)Cos(angle1) * 35, (float)Sin(angle1) * 35);
                a2p = new Vector3(0, (float)Cos(-angle2) * 35, (float)Sin(-angle2) * 35);
            }
            _body.Orientation = Quaternion.CreateFromAxisAngle(new Vector3(0, 0, 1), angle1);
            bottom.Body.Orientation = Quaternion.CreateFromAxisAngle(new Vector3(0, 0, 1), angle1);
            if (Zaxis == false)
            {
                _body.Orientation = Quaternion.CreateFromAxisAngle(new Vector3(1, 0, 0), angle1);
                bottom.SetRotation(new Vector3(0, 90, MathHelper.ToDegrees(angle1)));
            }
            // The weight sits at the pivot minus a2p. At +30 degrees that is 17.5 units along +X
            // and 30.3 units down when swinging about Z, or 30.3 units down and 17.5 units along
            // -Z when swinging about X.
            bottom.Body.Position = startPos - a2p;
            

            base.Update(gameTime);

            // 4 acid damage is requested on every Update in which a robot's center is within 10
            // units of the weight's center.
            for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
            {
                if (MM25DGame.Instance.Players[i].Robot != null)
                {
                    if (Vector3.Distance(MM25DGame.Instance.Players[i].Robot.Sprite.Body.Position, bottom.Body.Position) < 10)
                    {
                        MM25DGame.Instance.Players[i].Robot.TakeDamage(damageID.ACID, 4);
                    }
                }

            }
        }
        
        /// <summary>
        /// elapsedTime is left alone, so the swing continues from its current phase after a reset.
        /// </summary>
        public void Reset()
        {
           
            _body.BecomeKinematic();
            _body.Position = meshObject.OriginalPosition;
            _body.LinearVelocity = Vector3.Zero;
        }
    }
}
