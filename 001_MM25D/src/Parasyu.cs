/*
 * Runs a parachute enemy that drops straight down, then opens when a player is close in Y and
 * glides down in side-to-side swings. Init builds the box body, sprite, plane joint and damage
 * table, and registers the enemy for updates. Update manages the fall/open/glide states, contact
 * damage, death and removal once the parachute is open and off camera. TakeDamage adds a
 * tornado-shot reaction, and Kill drops a random power-up.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using BEPUphysics.BroadPhaseEntries;
using MM25DContentLibBase;

namespace MM25D
{
    public class Parasyu : Robot
    {
        /// <summary>
        /// Never assigned, so it stays 0 and the open check needs only player proximity.
        /// </summary>
        int TIMEFALLING;
        bool open;
        float ticks;
        /// <summary>
        /// Milliseconds after Open before the looping "Glide" animation takes over.
        /// </summary>
        int timeopen = 1000;
        /// <summary>
        /// TARGETTIME is the length in milliseconds of one glide swing, and PLAYERDISTANCE is the Y
        /// distance that triggers opening.
        /// </summary>
        float FALLINGSPEED = 110, YSPEED = 13, GLIDENEG = -75, GLIDEPOS = 75, GLIDEINC = 0.5f, XSPEED = 10, PLAYERDISTANCE = 10, TARGETTIME = 1500;
        Box _body;
        float startx;
        float glide;
        bool dir;
        float currentSin;
        Vector3 startGlidePos;
        bool gliding;
        float _elapsed;

        public Parasyu()
        {
            _className = "Parasyu";
            _life = 3;
            damageID = MM25D.damageID.PARASYU;
            damageVal = 4;
        }
        public override void Init(SpawnableParametersBase parameters)
        {
            _body = new Box(parameters.Position, 9.5f, 10f, 10f);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            startx = parameters.Position.X;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            UniqueName = parameters.UniqueName;

            _sprite = new SpriteObject(_body);
            _sprite.CenterOffsetY = -42;
            _sprite.TextureResizeFactor = 0.3f;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Fall", false, 0, 0, -1, true);
            // Normal Vector3.Backward pins the body to the Z plane it spawned in, keeping motion
            // in 2.5D; SetAxis may switch this to depth movement.
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, Vector3.Backward, _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            if (parameters.XAxisBounded)
                SetAxis(Orientation.DEPTH);
            MM25DGame.Instance.PhysicsSystem.Add(_body);

            //Añadimos nuestro ENEMIGO para el update
            MM25DGame.Instance.Components.Add(this);            

            //daño
            damageChart.Add(damageID.SHADOWBLADE, 3f);
            damageChart.Add(damageID.STARCRASH, 3f);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // When MoveUp returns true, the rest of the frame is skipped, so no falling, gliding
            // or damage logic runs.
            if (MoveUp()) return;

            //Remove once open and off screen
            if (MM25DGame.Instance.Camera.BoundingFrustum.Contains(_sprite.Body.Position) == ContainmentType.Disjoint && open)
                Remove();

            // Scaled by Globals.speedPlayer, unlike _elapsed below, which uses raw milliseconds.
            ticks += gameTime.ElapsedGameTime.Milliseconds * Globals.speedPlayer;
            if (ticks >= TIMEFALLING && !open && YdistanceToClosestPlayer() < PLAYERDISTANCE)
            {
                Open();
                glide = GLIDENEG / 2;
            }
            if (ticks >= timeopen && open)
            {
                // Called every frame once the condition holds, with the sequence restarted each
                // time.
                _sprite.setAnimationSequence("Glide", false, 0, 0, -1, true);
            }         

            //Destroy da pointer
            if (_life <= 0)
                Kill();

            MakeDamage();

            // While falling, startGlidePos follows the body, so the glide starts from where the
            // enemy was when it opened.
            if (!gliding)
            {
                _body.LinearVelocity = new Vector3(0, -FALLINGSPEED, 0) * Globals.speedPlayer;
                startGlidePos = _body.Position;
                // Starting at the midpoint of a swing puts the first glide frame at the centre.
                // With dir false, t = 750/1500 = 0.5, so x = start and p = π/2, which gives the
                // full +3 lift.
                _elapsed = TARGETTIME / 2;
                return;
            }
            else
            {
                _elapsed += gameTime.ElapsedGameTime.Milliseconds;
                if (_elapsed >= TARGETTIME)
                {
                    // Each swing reverses direction, which makes a back-and-forth pendulum 20
                    // units wide.
                    dir = !dir;
                    _elapsed = 0;
                }    
                float x, p;
                if (dir)
                {
                    // p runs from 0 to π, so sin(p) rises from 0 to 1 and back. This gives an arc
                    // that peaks in the middle of each swing.
                    p = MathHelper.Lerp(0, MathHelper.Pi, (_elapsed) / TARGETTIME);
                }
                else
                {
                    p = MathHelper.Lerp(MathHelper.Pi, 0, (_elapsed) / TARGETTIME);
                    
                }
                int dis = 10;
                // When Z is the ignored axis, the swing runs along X; otherwise it runs along Z.
                if (CurrentIgnoredAxisISZ())
                {
                    if (dir)
                    {
                        x = MathHelper.Lerp(startGlidePos.X - dis, startGlidePos.X + dis, (_elapsed) / TARGETTIME);
                    }
                    else
                    {
                        x = MathHelper.Lerp(startGlidePos.X + dis, startGlidePos.X - dis, (_elapsed) / TARGETTIME);
                    }
                }
                else
                {
                    if (dir)
                    {
                        x = MathHelper.Lerp(startGlidePos.Z - dis, startGlidePos.Z + dis, (_elapsed) / TARGETTIME);
                    }
                    else
                    {
                        x = MathHelper.Lerp(startGlidePos.Z + dis, startGlidePos.Z - dis, (_elapsed) / TARGETTIME);
                    }
                }
                if (CurrentIgnoredAxisISZ())
                {
                    _body.Position = new Vector3(x, startGlidePos.Y + (float)Math.Sin(p) * 3, _body.Position.Z);
                }
                else
                {
                    // The depth case subtracts the arc, so it dips in the middle instead of
                    // rising.
                    _body.Position = new Vector3(_body.Position.X, startGlidePos.Y - (float)Math.Sin(p) * 3, x);
                }
                // Position is written directly each frame, so this velocity mainly affects
                // contacts and physics between frames.
                _body.LinearVelocity = Vector3.Down * 5;
                // The anchor drops 0.4 per frame only in the first half of each swing, so the
                // overall descent depends on frame rate.
                if (_elapsed < TARGETTIME / 2)
                    startGlidePos += Vector3.Down * 0.4f;
            }
            // This runs only while gliding, because the falling branch returns early, and it wraps
            // to stay within 0..2π.
            currentSin += 0.01f;
            if (currentSin > Math.PI * 2)
                currentSin -= MathHelper.TwoPi;
        }

        public void Open()
        {
            _sprite.setAnimationSequence("Open", false, 0, 0, -1, true);
            ticks = 0;               
            open = true;
            gliding = true;
        }
        public override float TakeDamage(damageID did, float damage)
        {
            if (did == damageID.TORNADOSHOT)
            {
                // This flips the sprite offset from -42 to 42, stops the body and sets IsGoingUp,
                // which the MoveUp check at the top of Update can act on.
                Sprite.CenterOffsetY = 42;
                Sprite.Body.LinearVelocity = Vector3.Zero;
                IsGoingUp = true;
            }
            return base.TakeDamage(did, damage);
        }
        public override void Kill()
        {
            // The drop uses the position before base.Kill runs.
            PowerUp.BasicRandomDrop(_body.Position, _sprite.RotateZ);

            base.Kill();
        }
    }
}
