/*
 * Sets up Roll, a ProtoMan variant in the Player collision group, in one of two ways. Init builds
 * the body, the sprite and the depth-plane joint, starts hidden in PreTeleport, and makes thirteen
 * palette calls to CreateTextures. It also takes control away from the Player that owns this robot
 * and fills the damage chart. InitCutscene builds the same body, sprite and joint but starts Idle
 * and mirrored, with no palettes, chart or control changes. Each method creates its own body and
 * joint and registers them and the robot, so an object should be set up by only one of the two.
 */
using System;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities;
using BEPUphysics.Constraints.TwoEntity.Joints;
using MM25DContentLibBase;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    public class Roll : ProtoMan
    {
        /// <summary>
        /// JumpSpeed must be set here, because Init copies it into the character controller.
        /// </summary>
        public Roll()
        {
            AdditionalGravity = new Vector3(0, 400, 0);
            JumpSpeed = 160;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            Parameters = parameters;
            _className = "Roll";

            _life = 28;

            Vector3 pos = Vector3.Zero;

            if (parameters is SpawnableParameters_Player)
                pos = (parameters as SpawnableParameters_Player).Position;

            // Same controller sizes as QuickMan, but in the Player group.
            _newbody = new CharacterController(pos, 15, 8, 4.5f, 1, 40, CollisionDefinitions.CollisionGroups.Player, this);
            _newbody.JumpSpeed = JumpSpeed;

            MM25DGame.Instance.PhysicsSystem.Add(_newbody);

            _sprite = new SpriteObject(_newbody.Body);
            _sprite.CenterOffsetY = -36.5f;

            _sprite.TextureResizeFactor = .3f;

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.PlayerRobot;
            _newbody.Body.Tag = tag;
            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Player; //Set Player Collission Group

            _newbody.Body.Position = pos;


            _sprite.AnimationSet = Globals.AnimationSets[_className];

            _sprite.AlwaysVisible = true;

            popjZ = new PointOnPlaneJoint(_newbody.Body, null, _newbody.Body.Position, new Vector3(0, 0, 1), _newbody.Body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);


            SetAxis(Orientation.HORIZONTAL);

            // Starts in PreTeleport with drawing turned off; nothing in this file sets toDraw back
            // to true.
            State = EnemyStates.PreTeleport;
            _sprite.toDraw = false;


            //Replace
            Dictionary<Color, Color> Dictionary = new Dictionary<Color, Color>();
            // Each map pairs a source colour in the texture (the key) with its replacement (the
            // value). In this first map, several keys share one replacement.
            Dictionary.Add(new Color(5, 5, 5), new Color(112, 112, 112));
            Dictionary.Add(new Color(204, 14, 100), new Color(0, 0, 0));
            Dictionary.Add(new Color(205, 14, 100), new Color(0, 0, 0));
            Dictionary.Add(new Color(229, 229, 229), new Color(0, 0, 0));
            Dictionary.Add(new Color(0, 115, 247), new Color(0, 0, 0));
            Dictionary.Add(new Color(254, 254, 254), new Color(0, 0, 0));
            Dictionary.Add(new Color(252, 210, 140), new Color(0, 0, 0));
            Dictionary.Add(new Color(236, 154, 44), new Color(0, 0, 0));

            _sprite.CreateTextures(Dictionary);
            // The map is cleared before the next Add calls, because Dictionary.Add throws when a
            // key is already present.
            Dictionary.Clear();

            Dictionary.Add(new Color(252, 210, 140), new Color(252, 210, 140));
            Dictionary.Add(new Color(204, 14, 100), new Color(191, 0, 191));

            _sprite.CreateTextures(Dictionary);

            // The indexer overwrites existing entries where Add would throw. In maps two to twelve
            // the first key maps to itself, so only the second key's colour differs from one call
            // to the next.
            Dictionary[new Color(252, 210, 140)] = new Color(252, 210, 140);
            Dictionary[new Color(204, 14, 100)] = new Color(0, 100, 0);

            _sprite.CreateTextures(Dictionary);

            Dictionary[new Color(252, 210, 140)] = new Color(252, 210, 140);
            Dictionary[new Color(204, 14, 100)] = new Color(255, 119, 183);

            _sprite.CreateTextures(Dictionary);

            Dictionary[new Color(252, 210, 140)] = new Color(252, 210, 140);
            Dictionary[new Color(204, 14, 100)] = new Color(113, 130, 246);

            _sprite.CreateTextures(Dictionary);

            Dictionary[new Color(252, 210, 140)] = new Color(252, 210, 140);
            Dictionary[new Color(204, 14, 100)] = new Color(255, 129, 112);

            _sprite.CreateTextures(Dictionary);

            Dictionary[new Color(252, 210, 140)] = new Color(252, 210, 140);
            Dictionary[new Color(204, 14, 100)] = new Color(153, 78, 00);

            _sprite.CreateTextures(Dictionary);

            Dictionary[new Color(252, 210, 140)] = new Color(252, 210, 140);
            Dictionary[new Color(204, 14, 100)] = new Color(102, 102, 102);

            _sprite.CreateTextures(Dictionary);

            Dictionary[new Color(252, 210, 140)] = new Color(252, 210, 140);
            Dictionary[new Color(204, 14, 100)] = new Color( 80, 160,  00);

            _sprite.CreateTextures(Dictionary);

            Dictionary[new Color(252, 210, 140)] = new Color(252, 210, 140);
            Dictionary[new Color(204, 14, 100)] = new Color(  0, 172,  26);

            _sprite.CreateTextures(Dictionary);

            Dictionary[new Color(252, 210, 140)] = new Color(252, 210, 140);
            Dictionary[new Color(204, 14, 100)] = new Color(188, 0,  188);

            _sprite.CreateTextures(Dictionary);

            Dictionary[new Color(252, 210, 140)] = new Color(252, 210, 140);
            Dictionary[new Color(204, 14, 100)] = new Color(216,  40,  0);

            _sprite.CreateTextures(Dictionary);

            // The map is emptied again before the final six-entry map is built with Add.
            Dictionary.Clear();

            //Feliz navidad
            Dictionary.Add(new Color(252, 210, 140), new Color( 255, 248, 173));
            // Two of the keys share one replacement, and three others share another.
            Dictionary.Add(new Color(204, 14, 100), new Color( 217,252,173));

            Dictionary.Add(new Color(236, 154, 44), new Color(217,252,173));

            Dictionary.Add(new Color(5, 5, 5), new Color(183,190,174));

            Dictionary.Add(new Color(3, 3, 3), new Color(183, 190, 174));

            Dictionary.Add(new Color(205, 14, 100), new Color(183, 190, 174));

            _sprite.CreateTextures(Dictionary);

            MM25DGame.Instance.Components.Add(this);
            // Both flags opt the sprite and the body out of the time-stop effects.
            _sprite.AffectedByTimeMan = false;
            _newbody.AffectedByTimeStop = false;
            start = false;
            justEntering = true;
            // Finds the first Player whose Robot is this object. It removes and clears that
            // player's Control and hides the quick menu; if no player matches, nothing changes.
            foreach (Player p in MM25DGame.Instance.Players)
            {
                if (p.Robot.Equals(this))
                {
                    if(p.Control!=null)
                        p.Control.Remove();
                    p.Control = null;
                    p.HideQuickMenu();
                    break;
                }
            }

            // Per-source multipliers used by the inherited damage handling.
            damageChart.Add(damageID.MEGABUSTER, 2);
            damageChart.Add(damageID.PHARAOHSHOTM, 1.5f);
            damageChart.Add(damageID.PHARAOHSHOTL, 2);
            damageChart.Add(damageID.LASERTRIDENT, 2);
            damageChart.Add(damageID.QUICKBOOMERANG, 3);
            damageChart.Add(damageID.SEARCHSNAKE, 6);
            damageChart.Add(damageID.SHADOWBLADE, 5);
            damageChart.Add(damageID.STARCRASH, 5);
            damageChart.Add(damageID.TIMEBUSTER, 2);
            damageChart.Add(damageID.TORNADOSHOT, .25f);
        }

        /// <summary>
        /// Builds the same body, sprite and joint as Init, but stays Idle and visible, with player
        /// control left as it is.
        /// </summary>
        public void InitCutscene(SpawnableParametersBase parameters)
        {
            Parameters = parameters;
            _className = "Roll";

            _life = 28;

            Vector3 pos = Vector3.Zero;

            if (parameters is SpawnableParameters_Player)
                pos = (parameters as SpawnableParameters_Player).Position;

            _newbody = new CharacterController(pos, 15, 8, 4.5f, 1, 40, CollisionDefinitions.CollisionGroups.Player, this);
            _newbody.JumpSpeed = JumpSpeed;

            MM25DGame.Instance.PhysicsSystem.Add(_newbody);

            _sprite = new SpriteObject(_newbody.Body);
            _sprite.CenterOffsetY = -36.5f;

            _sprite.TextureResizeFactor = .3f;

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.PlayerRobot;
            _newbody.Body.Tag = tag;
            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Player; //Set Player Collission Group

            _newbody.Body.Position = pos;


            _sprite.AnimationSet = Globals.AnimationSets[_className];

            _sprite.AlwaysVisible = true;

            popjZ = new PointOnPlaneJoint(_newbody.Body, null, _newbody.Body.Position, new Vector3(0, 0, 1), _newbody.Body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);


            SetAxis(Orientation.HORIZONTAL);

            State = EnemyStates.Idle;
            // Flips whatever mirroring the sprite currently has.
            Sprite.MirrorHz = !Sprite.MirrorHz;

            MM25DGame.Instance.Components.Add(this);
            _sprite.AffectedByTimeMan = false;
            _newbody.AffectedByTimeStop = false;
        }
    }
}
