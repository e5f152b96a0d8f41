/*
 * A countdown bomb placed in a stage. Init builds an internal Button in bomb mode, picks the
 * countdown and trigger animations from its two meshes, turns both meshes to the configured axis
 * and sets the starting countdown frame. After DoActivate, Update advances the countdown frame at
 * a fixed interval, scaled by the global player speed and by any time object touching the body
 * through water. At frame 6 it blinks between two frames for a short time, then spawns an
 * explosion and calls Remove. Parameters must be assigned before Init, and Init must run before
 * the first Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MM25D.StageObjects;
using MM25DContentLibBase;
using BEPUphysics.Collidables;
using BEPUphysics.Entities.Prefabs;
using System.Reflection.Emit;
using BEPUphysics;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.NarrowPhaseSystems.Pairs;

namespace MM25D.StageObjects
{
    public class BombRow : GameComponent, IActivatable
    {
        /// <summary>
        /// Set once the countdown frame reaches 6. From then on, Update runs only the
        /// blink-and-explode phase and returns before the countdown code.
        /// </summary>
        bool abouttoexplode = false;
        public MM25DContentLibBase.BombRowParameters Parameters;

        MeshObject _triggerBlock;
        public MeshObject TriggerBlock { get { return _triggerBlock; } set { _triggerBlock = value; } }
        List<MeshObject> _blocks = new List<MeshObject>();
        public List<MeshObject> Blocks { get { return _blocks; } set { _blocks = value; } }

        Button _button;
        bool _activated;
        object _activator;
                /// <summary>
                /// Countdown animation on the button body mesh, chosen in Init by matching
                /// Parameters.CountdownTexture. Its current frame is the countdown state itself.
                /// </summary>
                MeshObjectAnimation _banim;
                		/// <summary>
                		/// Trigger mesh animation whose texture name contains "bomb_trigger". It is
                		/// only ever seeked, between frames 2 and 3, to show the armed and warning
                		/// looks.
                		/// </summary>
                		MeshObjectAnimation _banimTrigger;
		Stage _s;
                float _delay = -1;
        public string UniqueName { get { return Parameters.Name; } }
        int currentTime = 0;
        float _elapsedTimeInNumber = 0;
        /// <summary>
        /// These are all in scaled milliseconds. With Globals.speedPlayer at 1 and a 0.2 multiplier
        /// from a slow-down object, one 333 ms countdown step takes about 1665 ms of real time.
        /// </summary>
        float TIMEPERNUMBER = 333;
        float _elapsedAnim = 0;
        float TIMEPERFRAMEBEFOREEXPLODE = 100;
        float _elapsedBeforeExp = 0;
        float TIMEBEFOREEXPLODING = 300;
        /// <summary>
        /// Height above the body's original position at which the explosion is spawned.
        /// </summary>
        float OFFSETYEXPLOSION = 10;
        public BombRow(Stage s)
            : base(MM25DGame.Instance)
        {
            _s = s;
        }

        public void Init()
        {
            // Bomb mode makes Button lift its trigger by the body's full height, fire triggers on
            // first contact and leave the trigger position to this class.
            _button = new Button(_s,true);
            _button.Parameters = Parameters.Trigger;
            _button.Init();

            // The button must be a registered component for its own Update and contact checks to
            // run.
            MM25DGame.Instance.Components.Add(_button);

            foreach (var anim in _button.BlockBody.Animations)
            {
                // Case-insensitive substring match, and the first matching animation wins.
                if (anim.TextureName != null && anim.TextureName.ToLower().Contains(Parameters.CountdownTexture.ToLower()))
                {
                    _banim = anim;
                    break;
                }
            }
            foreach (var anim in _button.BlockTrigger.Animations)
            {
                if (anim.TextureName != null && anim.TextureName.ToLower().Contains("bomb_trigger"))
                {
                    _banimTrigger = anim;
                    break;
                }
            }

            // Along the X axis the meshes turn 90 degrees, or 270 when inverted. Otherwise they
            // turn 180 when inverted and keep the model's own facing when not.
            if (Parameters.XAxis)
            {
                if (Parameters.Inverted)
                {
                    _button.BlockBody.SetRotation(new Vector3(0, 270, 0));
                    _button.BlockTrigger.SetRotation(new Vector3(0, 270, 0));
                }
                else
                {
                    _button.BlockBody.SetRotation(new Vector3(0, 90, 0));
                    _button.BlockTrigger.SetRotation(new Vector3(0, 90, 0));
                }
            }
            else
            {
                if (Parameters.Inverted)
                {
                    _button.BlockBody.SetRotation(new Vector3(0, 180, 0));
                    _button.BlockTrigger.SetRotation(new Vector3(0, 180, 0));
                }
                else
                {
                }
            }
            _banim.Stop();
            _banimTrigger.Stop();
            if(_banim != null)
            {
                // Reaching frame 6 takes 6 - (5 - Countdown) steps. With Countdown 3 it seeks
                // frame 2, and the blink phase begins after four steps, about 1332 ms at normal
                // speed.
                _banim.Seek(5 - Parameters.Countdown);
                currentTime = Parameters.Countdown;
            }else
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Removes the button meshes, any extra blocks and this component, so Update stops being
        /// called after the current frame.
        /// </summary>
        public void Remove()
        {
            _button.Remove();
            foreach (MeshObject o in _blocks)
                o.Remove();

            MM25DGame.Instance.Components.Remove(this);
        }

        #region IActivatable Members

        /// <summary>
        /// Only the first activation counts; later calls return at once. DoDeactivate does nothing,
        /// so a started countdown runs to the explosion.
        /// </summary>
        public void DoActivate(object sender)
        {
            if (_activated)
                return;

            _activator = sender;
            _activated = true;
            _delay = Parameters.Countdown;
            _banimTrigger.Seek(2);
        }
        public void DoDeactivate(object sender)
        {

        }
        #endregion


        public override void Update(GameTime gameTime)
        {
            // Both meshes are re-pinned every frame around each other's original positions,
            // overriding any movement made by physics or by Button.Update.
            _button.BlockBody.Body.Position = _button.BlockTrigger.OriginalPosition + Vector3.Up * -3;
            _button.BlockBody.Offset = Vector3.Up * 3;
            if (_button.IsPressed()||_activated)
            {
                _button.BlockTrigger.Body.Position = _button.BlockBody.OriginalPosition + Vector3.Up * 3;
                _button.BlockTrigger.Offset = Vector3.Up * -3;
            }
            else
            {
                _button.BlockTrigger.Body.Position = _button.BlockBody.OriginalPosition + Vector3.Up * 3;
                _button.BlockTrigger.Offset = Vector3.Up * -3;
            }



            // Local time multiplier. It starts at 1 and takes the value of the last matching time
            // object found touching the body.
            float speedplayer = 1;
            foreach (CollidablePairHandler pair in this._button.BlockBody.Body.CollisionInformation.Pairs)
            {
                // Only pairs with at least one side in the Water collision group are looked at.
                if(!(pair.BroadPhaseOverlap.EntryA.CollisionRules.Group).Equals(MM25D.CollisionDefinitions.CollisionGroups.Water) &&
                    !(pair.BroadPhaseOverlap.EntryB.CollisionRules.Group).Equals(MM25D.CollisionDefinitions.CollisionGroups.Water))
                {
                    continue;
                }
                Collidable other = ((pair.BroadPhaseOverlap.EntryA != this._button.BlockBody.Body.CollisionInformation)
                    ? pair.BroadPhaseOverlap.EntryA : pair.BroadPhaseOverlap.EntryB) as Collidable;

                EntityCollidable entityCollidable = (other as Collidable) as EntityCollidable;
                if((entityCollidable.Entity.Tag as EntityTag).Type == EntityTag.EntityType.Time && 
                    (entityCollidable.Entity.Tag as EntityTag).Owner is MeshObject)
                {
                    // The single character just before the last underscore of the owning mesh's
                    // name is parsed as a number. 0 slows the bomb to 0.2 of normal speed, 1
                    // doubles it, and any other digit leaves it at 1.
                    short num = short.Parse(((entityCollidable.Entity.Tag as EntityTag).Owner as MeshObject).Mesh.Name.Substring(((entityCollidable.Entity.Tag as EntityTag).Owner as MeshObject).Mesh.Name.LastIndexOf('_')-1,1));
                    switch (num)
                    {
                        case 0:
                            speedplayer = 0.2f;// Chrono slow down
                            break;
                        case 1:
                            speedplayer = 2f;// Chrono speed up
                            break;
                        default:
                            break;
                    }
                }
            }




            if (abouttoexplode == true)
            {
                // Both timers add the same scaled time. The blink toggles every 100 and the
                // explosion fires at 300, so three toggles happen first; the toggle is checked
                // before the explosion within a frame.
                _elapsedBeforeExp += (float)gameTime.ElapsedGameTime.TotalMilliseconds * (Globals.speedPlayer*speedplayer);
                _elapsedAnim += (float)gameTime.ElapsedGameTime.TotalMilliseconds * (Globals.speedPlayer * speedplayer);
                if (_elapsedAnim >= TIMEPERFRAMEBEFOREEXPLODE)
                {
                    _elapsedAnim -= TIMEPERFRAMEBEFOREEXPLODE;
                    // Alternates the countdown between frames 6 and 7 and the trigger between
                    // frames 3 and 2.
                    if(_banim.CurrentFrame == 6)
                    {
                        _banim.Seek(7);
						_banimTrigger.Seek(2);
                    }
                    else
                    {
                        _banim.Seek(6);
						_banimTrigger.Seek(3);
                    }
                }
                if(_elapsedBeforeExp >= TIMEBEFOREEXPLODING)
                {
                    AudioPlayer.PlaySfx("explosion_e");
                    // The explosion faces the first player's robot and carries damage 4. Remove
                    // then takes the bomb out of the component list, so this branch does not run
                    // again.
                    new ExplosionEffect(_button.BlockBody.OriginalPosition + Vector3.Up * OFFSETYEXPLOSION, ExplosionEffect.ExplosionType.ExplosionA, MM25DGame.Instance.Players[0].Robot.GetOrientation()).SetDamage(4);
                    Remove();
                }
                // Returning here keeps the countdown code from running once blinking has begun.
                return;
            }
            // The countdown advances only while a stage screen is on top of the screen stack, so
            // it pauses under any other screen.
            if (MM25DGame.ScreenManager.Peek() is StageScreen && _activated)
            {

                _elapsedTimeInNumber += (gameTime.ElapsedGameTime.Milliseconds * (Globals.speedPlayer*speedplayer));
                if (_elapsedTimeInNumber >= TIMEPERNUMBER)
                {
                    // Subtracting the interval, rather than zeroing the timer, carries leftover
                    // time into the next step.
                    _elapsedTimeInNumber -= TIMEPERNUMBER;
                    AudioPlayer.PlaySfx("bomb_counter");
                    _banim.Seek(_banim.CurrentFrame + 1);
                    // Frame 6 switches to the blink phase on the next Update.
                    if (_banim.CurrentFrame >= 6)
                    {
						_banimTrigger.Seek(3);
                        abouttoexplode = true;
                    }
                }
            }
        }
    }


}
