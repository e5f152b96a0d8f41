/*
 * Runs a stationary spawner with no animation set that emits Sasoreenu enemies on a timer. Its
 * body is an 8-unit box in the StageBlock group. It activates at any finite distance, except while
 * the first player's ProtoMan is teleporting. Once active, it counts a timer down in scaled
 * milliseconds. When the timer drops below zero and fewer than three Sasoreenus are tracked, it
 * resets the timer to 4000 and initializes a new Sasoreenu. That Sasoreenu later calls
 * DeleteSasoreenu when it is removed.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.Entities.Prefabs;
#endregion

namespace MM25D
{
    public class SasoreenuSpawner : Robot
    {
        /// <summary>
        /// Countdown to the next spawn. It starts at 0, so the first spawn comes on the first
        /// active Update with nonzero elapsed time.
        /// </summary>
        float _elapsedTime;

        float SPEEDGENERATION = 4000f;

        /// <summary>
        /// Live Sasoreenus created here. Entries leave through DeleteSasoreenu, which each
        /// Sasoreenu calls from its Remove.
        /// </summary>
        System.Collections.ArrayList Sasoreenus = new System.Collections.ArrayList();
        float MAXINSTANCES = 3f;

        Box _body;
        new public SpriteObject Body { get { return _sprite; } }

        public void DeleteSasoreenu(Sasoreenu s)
        {
            // ArrayList.Remove drops the first matching reference and does nothing if the
            // reference is absent.
            Sasoreenus.Remove(s);
        }


        public SasoreenuSpawner()
        {
           


            _className = "SasoreenuSpawner";
            _life = 3f;
            
        }


        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            XdistanceActivate = float.MaxValue;
            YdistanceActivate = float.MaxValue;
            // Deactivate removes the spawner only when the distance exceeds float.MaxValue, so it
            // stays at any finite distance.
            distanceDeActivate = float.MaxValue;

            _body = new Box(parameters.Position, 8f, 8f, 8f);
            // StageBlock is the group that a Sasoreenu's WALK state treats as something that ends
            // its walk.
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.StageBlock;
            UniqueName = parameters.UniqueName;
            _body.Tag = new EntityTag { Owner = this };

            _body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3(
                                                                                            0, 0, 0,
                                                                                            0, 0, 0,
                                                                                            0, 0, 0);

            _sprite = new SpriteObject(_body);

            _sprite.CenterOffsetY = -54f;
            _sprite.TextureResizeFactor = 0.3f;

            

            _sprite.AnimationSet = null;



            MM25DGame.Instance.Components.Add(this);

            //Joints
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);


            if (parameters.XAxisBounded)
            {
                SetAxis(Orientation.DEPTH);
            }

            setInvertMovement(parameters.inverted);

            if (InvertMovement())
            {
                _sprite.MirrorHz = false;
            }
            else
            {
                _sprite.MirrorHz = true;
            }

        }
        public override void Activate(object sender)
        {
            if (CurrentIgnoredAxisISZ())
            {
                _activated = XdistanceToClosestPlayer() < XdistanceActivate
                            && YdistanceToClosestPlayer() < YdistanceActivate;
            }
            else
            {
                _activated = ZdistanceToClosestPlayer() < XdistanceActivate
                        && YdistanceToClosestPlayer() < YdistanceActivate;
            }

            // Only player 0 is checked. If that robot is a ProtoMan in a pre-teleport or teleport
            // state, activation is refused for this frame.
            if (MM25DGame.Instance.Players[0].Robot is ProtoMan)
            {
                ProtoMan p = MM25DGame.Instance.Players[0].Robot as ProtoMan;
                if (p.State == EnemyStates.PreTeleport || p.State == EnemyStates.Teleport || p.State == EnemyStates.TeleportL)
                {
                    _activated = false;
                }
            }
        }

        public override void Deactivate(object sender)
        {
            if (DistanceToClosestPlayer() > distanceDeActivate)
            {
                Remove();
            }
        }

        /// <summary>
        /// Inactive spawners retry Activate each frame, while active ones check Deactivate.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (!_activated)
            {
                Activate(null);
            }
            else
            {
                Deactivate(null);
            }

            base.Update(gameTime);

            if (_life <= 0)
            {
                Kill();
            }


            if (!_activated)
            {
                return;
            }

            // At the cap the countdown keeps falling below zero, so a new Sasoreenu appears on the
            // first active frame after one is removed.
            _elapsedTime -= gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;

            if (_elapsedTime < 0 && Sasoreenus.Count < MAXINSTANCES)
            {
                _elapsedTime = SPEEDGENERATION;

                MM25DContentLibBase.SpawnableParameters_Default parameters = new MM25DContentLibBase.SpawnableParameters_Default();
                parameters.ClassName = "Sasoreenu";
                // Spawns 5 units above the spawner's center.
                parameters.Position = Sprite.Body.Position + new Vector3(0f, 5f, 0f);
                // The suffix is the current count, 0 to 2, so a name repeats once an earlier
                // instance has been removed.
                parameters.UniqueName = "Sasoreenu" + Sasoreenus.Count.ToString();

                // The child is bounded to the X axis whenever this spawner is not ignoring Z, and
                // only then is its movement inverted.
                parameters.XAxisBounded = !CurrentIgnoredAxisISZ();
                if (parameters.XAxisBounded)
                {
                    parameters.inverted = true;
                }

                // The new Sasoreenu keeps a reference to this spawner, and its Init adds it to the
                // game components, so the list entry is its only record here.
                var sasoreenu = new Sasoreenu(this);
                sasoreenu.Init(parameters);
                Sasoreenus.Add(sasoreenu);


            }
        }




    }
}
