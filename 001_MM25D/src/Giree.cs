/*
 * Moves a spherical enemy around the four corners of a rectangle that hugs the mesh whose name
 * matches this spawn's UniqueName, so the sphere appears to crawl around that block's outer edge.
 * Init finds the mesh, builds the corner path, registers the body, the plane joint and the
 * component, and places the sphere on the first corner. Each Update then advances a timer,
 * linearly interpolates between the current corner and the next, and moves to the next corner when
 * a segment is finished.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BEPUphysics;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.PositionUpdating;
using BEPUphysics.UpdateableSystems;

namespace MM25D
{
    public class Giree : Robot
    {
        /// <summary>
        /// Chooses the corner order: true goes top-left, top-right, bottom-right, bottom-left on
        /// the block's face; false goes the other way round.
        /// </summary>
        bool clockwise;
        /// <summary>
        /// Four corner positions, filled by Init and walked in index order, wrapping from 3 back to
        /// 0.
        /// </summary>
        public Vector3[] points;
        int currentpoint;
        

        Sphere _body;
        Vector3 originalPos;

        /// <summary>
        /// Weighted milliseconds spent on the current segment; reset to zero at each corner.
        /// </summary>
        float elapsed;
        
        public Giree()
        {
            _className = "Giree";
            _life = 1;
            damageID = damageID.GIREE;
            damageVal = 6;

            points = new Vector3[4];
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            // The radius is also added to the block's half extents below, so the sphere's centre
            // runs one radius outside the block's faces.
            _body = new Sphere(parameters.Position, 4.65f);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.InvincibleEnemies;
            UniqueName = parameters.UniqueName;
            clockwise = parameters.inverted;
            // If several meshes share the name, the last one in the component list is used.
            MeshObject m=null;
            foreach (GameComponent go in MM25DGame.Instance.Components)
            {
                if (go is MeshObject)
                {
                    MeshObject M = go as MeshObject;
                    if (M.Mesh.Name.Equals(UniqueName))
                    {
                        m = M;
                    }
                }

            }
            // Corners lie on the block's XY face when the spawn is not X-axis bounded, and on its
            // ZY face otherwise; p1 and p2 are the top pair and p3 and p4 the bottom pair.
            Vector3 p1;
            Vector3 p2;
            Vector3 p3;
            Vector3 p4;
            // XYsurface
            if(!parameters.XAxisBounded)
            {
                p1 = new Vector3(m.Body.Position.X-m.Body.HalfWidth-_body.Radius, m.Body.Position.Y + m.Body.HalfHeight + _body.Radius, m.Body.Position.Z);
                p2 = new Vector3(m.Body.Position.X+m.Body.HalfWidth+_body.Radius, m.Body.Position.Y + m.Body.HalfHeight + _body.Radius, m.Body.Position.Z);
                p3 = new Vector3(m.Body.Position.X - m.Body.HalfWidth - _body.Radius, m.Body.Position.Y - m.Body.HalfHeight - _body.Radius, m.Body.Position.Z);
                p4 = new Vector3(m.Body.Position.X + m.Body.HalfWidth + _body.Radius, m.Body.Position.Y - m.Body.HalfHeight - _body.Radius, m.Body.Position.Z);
            }
            // ZYsurface
            else
            {
                p1 = new Vector3(m.Body.Position.X, m.Body.Position.Y + m.Body.HalfHeight + _body.Radius, m.Body.Position.Z - m.Body.HalfLength - _body.Radius);
                p2 = new Vector3(m.Body.Position.X, m.Body.Position.Y + m.Body.HalfHeight + _body.Radius, m.Body.Position.Z + m.Body.HalfLength + _body.Radius);
                p3 = new Vector3(m.Body.Position.X, m.Body.Position.Y - m.Body.HalfHeight - _body.Radius, m.Body.Position.Z - m.Body.HalfLength - _body.Radius);
                p4 = new Vector3(m.Body.Position.X, m.Body.Position.Y - m.Body.HalfHeight - _body.Radius, m.Body.Position.Z + m.Body.HalfLength + _body.Radius);
            }
            // Both orders start at p1 and use p4 at index 2; only the neighbours at indexes 1 and
            // 3 swap.
            points[0] = p1;
            if(clockwise)
            {
                points[1] = p2;
                points[2] = p4;
                points[3] = p3;
            }
            else
            {
                points[1] = p3;
                points[2] = p4;
                points[3] = p2;
            }
            // Overrides the spawn position from the parameters, so the sphere always starts on the
            // first corner.
            _body.Position = points[0];

            EntityTag T = new EntityTag();
            T.Owner = this;
            _body.Tag = T;
            originalPos = parameters.Position;
            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -22f; 
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            if (parameters.spriteset == 0)
            {
                _sprite.setAnimationSequence("Idle", false, 0, 0, -1, true);
            }
            if (parameters.spriteset == 1)
            {
                _sprite.setAnimationSequence("Idle1", false, 0, 0, -1, true);
            }
            damageChart.Add(MM25D.damageID.LASERTRIDENT, 0);
            damageChart.Add(MM25D.damageID.STARCRASH, 0);
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.Components.Add(this);
            // Holds the body on the plane through its starting position with normal (0,0,1), which
            // keeps its Z fixed unless the axis is changed afterwards.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, 
               _body.Position, new Vector3(0, 0, 1),
               _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }
            if (UniqueName.Equals("block_a_0003372"))
            {
                Sprite.FullRotateZ = true;
            }
            Sprite.MirrorHz = parameters.mirrored;
        }

        public override void Update(GameTime gameTime)
        {
            

            if (_life <= 0)
            {
                Kill();
                return;
            }

            // Replaces the -22 offset set in Init on every frame.
            _sprite.CenterOffsetY = 0f;
            MakeDamage();

            int nextpoint = (currentpoint + 1) % 4;

            float distance = Vector3.Distance(points[currentpoint], points[nextpoint]);

            elapsed += (gameTime.ElapsedGameTime.Milliseconds) * Globals.speedPlayer;

            // A segment lasts distance × 27 weighted milliseconds; for a block with HalfWidth 10,
            // the top edge is 2 × (10 + 4.65) = 29.3 long and takes about 791 ms at speedPlayer 1.
            float dur = elapsed / (distance * 27f);

            // nextpoint was computed before the index advances, so on the finishing frame the lerp
            // runs from the new current corner to that same corner and leaves the sphere exactly
            // on it.
            if (dur > 1)
            {
                dur = 1;
                currentpoint = (currentpoint+1) % 4;
                elapsed = 0;
            }

            _body.Position = Vector3.Lerp(points[currentpoint], points[nextpoint], dur);

            
            

            base.Update(gameTime);
        }


        public override void Kill()
        {
            base.Kill();
        }

       
    }
}
