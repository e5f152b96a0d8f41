/*
 * Sets up a player-class robot derived from ProtoMan that spawns hidden, in a pre-teleport state,
 * with no player control. Init builds its character controller and sprite, pins it to a Z plane
 * and generates a series of recoloured texture sets from colour-replacement maps. It then detaches
 * any player input bound to the robot and fills its per-weapon damage chart. The constructor only
 * sets gravity and jump speed, and Init copies the jump speed into the controller.
 */
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.MathExtensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace MM25D
{
    public class BadBoxArtMegaMan : ProtoMan
    {
        public bool[] SnakeReverse = new bool[2];

        public BadBoxArtMegaMan()
        {
            AdditionalGravity = new Vector3(0, 400, 0);//fuerza de gravedad adicional gravity
            JumpSpeed = 160f; //velocidad del salto 120f ok, velocidades de la física actual!
        }

        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            // Stored so later code can read the spawn parameters.
            Parameters = parameters;
            _className = "BadBoxArtMegaMan";
            _life = 28;
            Microsoft.Xna.Framework.Vector3 v = Microsoft.Xna.Framework.Vector3.Zero;
            // Only SpawnableParameters_Player supplies a position; any other parameter type spawns
            // the robot at the origin.
            if (parameters is MM25DContentLibBase.SpawnableParameters_Player)
                v = (parameters as MM25DContentLibBase.SpawnableParameters_Player).Position;
            _newbody = new CharacterController(v, 15, 8f, 4.5f, 1, 40, CollisionDefinitions.CollisionGroups.Player, this);//  radio coger :15 //"personaje original trapecio" ancho, alto, lado, masa (30 o 40)
            // Copies the 160 set in the constructor into the new controller.
            _newbody.JumpSpeed = JumpSpeed;
            MM25DGame.Instance.PhysicsSystem.Add(_newbody);

            _sprite = new SpriteObject(_newbody.Body);
            _sprite.CenterOffsetY = -36.5f;
            _sprite.TextureResizeFactor = 0.3f;//0.09 tamaño correcto
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.PlayerRobot;
            // Tagged as a player robot and placed in the Player collision group, so checks that
            // look for that group, such as the acid spawner's, treat it as a player.
            _newbody.Body.Tag = tag;

            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Player;
            _newbody.Body.Position = v;
            _sprite.AnimationSet = Globals.AnimationSets[_className];

            _sprite.AlwaysVisible = true;
            // Pins the body to the Z plane that passes through its spawn point.
            popjZ = new BEPUphysics.Constraints.TwoEntity.Joints.PointOnPlaneJoint(_newbody.Body, null, _newbody.Body.Position, new Vector3(0, 0, 1), _newbody.Body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            SetAxis(Orientation.HORIZONTAL);

            // Starts in PreTeleport with drawing off, so nothing is visible at spawn.
            State = EnemyStates.PreTeleport;
            _sprite.toDraw = false;

            // Each CreateTextures call receives the map's current contents. The first call passes
            // six colour replacements. After Clear the map holds two keys for the next eleven
            // calls. The last call, after another Clear, passes five.
            Dictionary<Color, Color> dict = new Dictionary<Color, Color>();
            dict.Add(new Color(5, 5, 5), new Color(112, 112, 112));
            dict.Add(new Color(0, 112, 232), new Color(0, 0, 0));
            dict.Add(new Color(56, 184, 248), new Color(0, 0, 0));
            dict.Add(new Color(240, 192, 0), new Color(0, 0, 0));
            dict.Add(new Color(255, 228, 164), new Color(0, 0, 0));
            dict.Add(new Color(192, 192, 192), new Color(0, 0, 0));

            _sprite.CreateTextures(dict);
            dict.Clear();

            dict.Add(new Color(0, 112, 232), new Color(191, 0, 191));
            dict.Add(new Color(56, 184, 248), new Color(255, 199, 255));

            _sprite.CreateTextures(dict);

            // The indexer replaces the two existing keys; Add would throw because those keys are
            // already present.
            dict[new Color(0, 112, 232)] = new Color(255, 255, 255);
            dict[new Color(56, 184, 248)] = new Color(0, 100, 0);

            _sprite.CreateTextures(dict);

            dict[new Color(0, 112, 232)] = new Color(255, 119, 183);
            dict[new Color(56, 184, 248)] = new Color(255, 199, 255);

            _sprite.CreateTextures(dict);

            dict[new Color(0, 112, 232)] = new Color(113, 130, 246);
            dict[new Color(56, 184, 248)] = new Color(255, 138, 0);

            _sprite.CreateTextures(dict);

            dict[new Color(0, 112, 232)] = new Color(255, 129, 112);
            dict[new Color(56, 184, 248)] = new Color(255, 204, 197);

            _sprite.CreateTextures(dict);

            dict[new Color(0, 112, 232)] = new Color(153, 78, 0);
            dict[new Color(56, 184, 248)] = new Color(188, 190, 0);

            _sprite.CreateTextures(dict);

            dict[new Color(0, 112, 232)] = new Color(102, 102, 102);
            dict[new Color(56, 184, 248)] = new Color(255, 255, 255);

            _sprite.CreateTextures(dict);

            dict[new Color(0, 112, 232)] = new Color(34, 120, 0);
            dict[new Color(56, 184, 248)] = new Color(255, 255, 255);

            _sprite.CreateTextures(dict);

            dict[new Color(0, 112, 232)] = new Color(0, 172, 26);
            dict[new Color(56, 184, 248)] = new Color(176, 252, 204);

            _sprite.CreateTextures(dict);

            dict[new Color(0, 112, 232)] = new Color(188, 0, 188);
            dict[new Color(56, 184, 248)] = new Color(252, 116, 180);

            _sprite.CreateTextures(dict);

            dict[new Color(0, 112, 232)] = new Color(216, 40, 0);
            dict[new Color(56, 184, 248)] = new Color(255, 255, 255);

            _sprite.CreateTextures(dict);
            dict.Clear();
            // These keys were cleared just above, so the indexer adds them fresh.
            dict[new Color(0, 112, 232)] = new Color(217, 252, 173);
            dict[new Color(56, 184, 248)] = new Color(255, 248, 173);
            dict[new Color(240, 192, 0)] = new Color(255, 248, 173);
            dict[new Color(5, 5, 5)] = new Color(183, 190, 174);
            dict[new Color(3, 3, 3)] = new Color(183, 190, 174);

            _sprite.CreateTextures(dict);
            MM25DGame.Instance.Components.Add(this);
            // Sprite and body both ignore time-stop and time-manipulation effects.
            _sprite.AffectedByTimeMan = false;
            _newbody.AffectedByTimeStop = false;
            start = false;
            justEntering = true;
            // The player that owns this robot has its control object removed and set to null, and
            // its quick menu hidden, so no input drives the robot.
            foreach (Player p in MM25DGame.Instance.Players)
            {
                if (p.Robot.Equals(this))
                {
                    if (p.Control != null)
                        p.Control.Remove();
                    p.Control = null;
                    p.HideQuickMenu();
                    break;
                }
            }

            // Damage values per weapon id range from 0.25 for TORNADOSHOT to 6 for SEARCHSNAKE.
            damageChart.Add(MM25D.damageID.MEGABUSTER, 2);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTM, 1.5f);
            damageChart.Add(MM25D.damageID.PHARAOHSHOTL, 2);
            damageChart.Add(MM25D.damageID.LASERTRIDENT, 2);
            damageChart.Add(MM25D.damageID.QUICKBOOMERANG, 3);
            damageChart.Add(MM25D.damageID.SEARCHSNAKE, 6);
            damageChart.Add(MM25D.damageID.SHADOWBLADE, 5);
            damageChart.Add(MM25D.damageID.STARCRASH, 5);
            damageChart.Add(MM25D.damageID.TIMEBUSTER, 2);
            damageChart.Add(MM25D.damageID.TORNADOSHOT, 0.25f);
        }

        
    }
}
