/*
 * Runs a looping timeline of Parameters.TimeLine seconds over a set of Steam sprites, turning
 * sprite i on between SteamStart[i] and SteamEnd[i] and off otherwise. Init builds one sprite per
 * SteamEnd entry, and Update compares the wrapped time against each window. While a sprite is on,
 * its contact handler hurts players it touches.
 */
using System;
using System.Collections.Generic;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.Events;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionTests;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using Microsoft.Xna.Framework;
using MM25DContentLibBase;
using MathHelper = Microsoft.Xna.Framework.MathHelper;

namespace MM25D.StageObjects
{
    public class SteamGroup : GameComponent
    {
        public SteamGroupParameters Parameters;

        public string UniqueName
        {
            get { return Parameters.Name; }
        }

        public List<Steam> Steams
        {
            get { return _steams; }
            set { _steams = value; }
        }
        List<Steam> _steams = new List<Steam>();

        // a bit superfluous since the list sizes match the spots on the timeline of the spawns, but just in case for now
        List<bool> _steamVisibilty = new List<bool>();
        List<float> _steamStart = new List<float>();
        List<float> _steamEnd = new List<float>();
        private Stage _s;
        private float _totalElapsed = 0;

        public SteamGroup(Stage s)
            : base(MM25DGame.Instance)
        {
            _s = s;
        }


        private Steam SetupSprite(int i)
        {
            Steam steam = new Steam(Parameters.Position[i]);
            // XAxisAligned rotates the sprite, and each sprite's contacts go to
            // Events_CreatingContact.
            steam.RotateZ = Parameters.XAxisAligned;
            steam.Body.CollisionInformation.Events.CreatingContact += new CreatingContactEventHandler<EntityCollidable>(Events_CreatingContact);


            return steam;
        }

        void Events_CreatingContact(EntityCollidable sender, Collidable other, CollidablePairHandler pair, Contact contact)
        {
         
                EntityCollidable e = other as EntityCollidable;
             
                for (int i = 0; i < MM25DGame.Instance.Players.Count; i++)
                {
                    // Players are matched by comparing their sprite body tag with the other
                    // entity's tag; each match takes 2 STEAM damage for every contact created.
                    if (e != null && e.Entity != null && MM25DGame.Instance.Players[i].Robot.Sprite.Body.Tag.Equals(e.Entity.Tag))
                    {
                        MM25DGame.Instance.Players[i].Robot.TakeDamage(damageID.STEAM, 2f);
                    }
                }
           
        }


        public void Init()
        {
            // The count of SteamEnd sets the number of sprites, so SteamStart and Position need at
            // least as many entries; each sprite starts disabled.
            for (int i = 0; i < Parameters.SteamEnd.Count; i++)
            {
                _steamStart.Add(Parameters.SteamStart[i]);
                _steamEnd.Add(Parameters.SteamEnd[i]);
                _steamVisibilty.Add(false);
                _steams.Add(this.SetupSprite(i));
                _steams[i].Disable();
            }

        }

        public void Remove()
        {
            Enabled = false;
            MM25DGame.Instance.Components.Remove(this);

            for (int i = 0; i < _steams.Count; i++)
            {
                _steams[i].Remove();
            }


        }

        public override void Update(GameTime gameTime)
        {
            // While physics is not updating, the timeline does not advance, so steam timing pauses
            // with it.
            if (!MM25DGame.Instance.UpdatePhysics)
                return;

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            _totalElapsed = _totalElapsed + elapsed;

            // Wraps by subtracting TimeLine once. Example: with TimeLine 4 and a window from 1 to
            // 2, the sprite is on at 1.5 and off at 2.1, and at 4.05 the time wraps to 0.05.
            if (_totalElapsed >= Parameters.TimeLine)
                _totalElapsed -= Parameters.TimeLine;

            for (int i = 0; i < Parameters.SteamEnd.Count; i++)
            {
                
                if (_totalElapsed >= _steamStart[i] && _totalElapsed <= _steamEnd[i])
                {
                    // Enable and Disable run only when visibility changes, not every frame; both
                    // ends of a window count as inside it.
                    if (!_steamVisibilty[i])
                    {
                        _steams[i].Enable();
                        
                    }
                    _steamVisibilty[i] = true;
                }
                else
                {
                    if (_steamVisibilty[i])
                    {
                        _steams[i].Disable();
                        
                    }
                    _steamVisibilty[i] = false;
                }
            }
        }
    }
}
