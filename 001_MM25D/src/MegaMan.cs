/*
 * Sets up the MegaMan player character on top of the behaviour it inherits from ProtoMan: a
 * character-controller body, a sprite with a series of recoloured texture variants, and damage
 * entries for versus games. Init builds the physics body, ties the sprite to it and adds a plane
 * joint. It starts the robot hidden in the pre-teleport state, then detaches any player Control
 * bound to this robot and, in versus mode only, fills the damage chart.
 */
using System;
using System.Collections.Generic;
using BEPUphysics.UpdateableSystems;
using BEPUphysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MM25DContentLibBase;
using BEPUphysics.Constraints.TwoEntity.Joints;
using MM25D;

namespace MM25D
{
    public class MegaMan : ProtoMan
    {



        /// <summary>
        /// The gravity and jump speed set here are read later, when Init copies JumpSpeed into the
        /// character controller.
        /// </summary>
        public MegaMan() : base()
        {


            AdditionalGravity = new Vector3(0, 400, 0);
            JumpSpeed = 160;
        }

        public override void Init(SpawnableParametersBase parameters)
        {

            glueIndex = 18;
            Parameters = parameters;
            _className = "MegaMan";
            _life = 28;
            
            Vector3 position = Vector3.Zero;
            // Only player spawn parameters supply a position; any other parameter type spawns the
            // body at the origin.
            if (parameters is SpawnableParameters_Player)
            {
                position = (parameters as SpawnableParameters_Player).Position;

            }
            _newbody = new CharacterController(position, 15, 8, 4.5f, 1, 40, CollisionDefinitions.CollisionGroups.Player, this);
            _newbody.JumpSpeed = JumpSpeed;
            MM25DGame.Instance.PhysicsSystem.Add(_newbody);
            _sprite = new SpriteObject(_newbody.Body);

            _sprite.CenterOffsetY = -36.5f;
            _sprite.TextureResizeFactor = 0.3f;

           

            // The tag links the physics body back to this robot and marks it as a player robot.
            _newbody.Body.Tag = new EntityTag()
            {
                Owner = this,
                Type = EntityTag.EntityType.PlayerRobot

            };

            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Player;
            _newbody.Body.Position = position;
            _sprite.AnimationSet = Globals.AnimationSets[_className];


            _sprite.AlwaysVisible = true;

            // Joins the body to the world with a point-on-plane joint whose plane, with normal +Z,
            // and whose point both start at the spawn position. The joint is added to physics
            // before SetAxis runs.
            popjZ = new PointOnPlaneJoint(_newbody.Body, null, _newbody.Body.Position, new Vector3(0, 0, 1), _newbody.Body.Position);

            MM25DGame.Instance.PhysicsSystem.Add(popjZ);


            SetAxis(MM25D.Orientation.HORIZONTAL);


            _newbody.AffectedByTimeStop = false;

            // The robot begins in the pre-teleport state with its sprite not drawn.
            this.State = EnemyStates.PreTeleport;
            _sprite.toDraw = false;

            // One colour map is reused for every texture variant. Each CreateTextures call
            // receives its current contents, so a key that is not reassigned keeps its earlier
            // value. The first set maps (5,5,5) to (112,112,112) and the other three source
            // colours to black. Every following set reassigns all four keys and keeps
            // (255,228,164) and (5,5,5) mapped to themselves.
            Dictionary<Color, Color> test = new Dictionary<Color, Color>();
            test.Add(new Color(5, 5, 5), new Color(112, 112, 112));
            test.Add(new Color(0, 115, 247), new Color(0, 0, 0));
            test.Add(new Color(0, 255, 255), new Color(0, 0, 0));
            test.Add(new Color(255, 228, 164), new Color(0, 0, 0));

            _sprite.CreateTextures(test);

            test[new Color(0, 115, 247)] = new Color(191, 0, 191);
            test[new Color(0, 255, 255)] = new Color(255, 199, 255);
            test[new Color(255, 228, 164)] = new Color(255, 228, 164);
            test[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(test);

            test[new Color(0, 115, 247)] = new Color(0, 100, 0);
            test[new Color(0, 255, 255)] = new Color(255, 255, 255);
            test[new Color(255, 228, 164)] = new Color(255, 228, 164);
            test[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(test);


            test[new Color(0, 115, 247)] = new Color(255, 119, 183);
            test[new Color(0, 255, 255)] = new Color(255, 199, 255);
            test[new Color(255, 228, 164)] = new Color(255, 228, 164);
            test[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(test);


            test[new Color(0, 115, 247)] = new Color(113, 130, 246);
            test[new Color(0, 255, 255)] = new Color(231, 191, 60);
            test[new Color(255, 228, 164)] = new Color(255, 228, 164);
            test[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(test);

            test[new Color(0, 115, 247)] = new Color(255, 129, 112);
            test[new Color(0, 255, 255)] = new Color(255, 204, 197);
            test[new Color(255, 228, 164)] = new Color(255, 228, 164);
            test[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(test);


            test[new Color(0, 115, 247)] = new Color(153, 78, 0);
            test[new Color(0, 255, 255)] = new Color(188, 190, 0);
            test[new Color(255, 228, 164)] = new Color(255, 228, 164);
            test[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(test);


            test[new Color(0, 115, 247)] = new Color(102, 102, 102);
            test[new Color(0, 255, 255)] = new Color(255, 255, 255);
            test[new Color(255, 228, 164)] = new Color(255, 228, 164);
            test[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(test);

            test[new Color(0, 115, 247)] = new Color(34, 120, 0);
            test[new Color(0, 255, 255)] = new Color(255, 255, 255);
            test[new Color(255, 228, 164)] = new Color(255, 228, 164);
            test[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(test);

            test[new Color(0, 115, 247)] = new Color(0, 172, 26);
            test[new Color(0, 255, 255)] = new Color(176, 252, 204);
            test[new Color(255, 228, 164)] = new Color(255, 228, 164);
            test[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(test);

            test[new Color(0, 115, 247)] = new Color(188, 0, 188);
            test[new Color(0, 255, 255)] = new Color(252, 116, 180);
            test[new Color(255, 228, 164)] = new Color(255, 228, 164);
            test[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(test);

            test[new Color(0, 115, 247)] = new Color(216, 40, 0);
            test[new Color(0, 255, 255)] = new Color(255, 255, 255);
            test[new Color(255, 228, 164)] = new Color(255, 228, 164);
            test[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(test);





            // From here the map is cleared before each set, so these three variants each carry a
            // single entry, for (5,5,5).
            test.Clear();
            test[new Color(5, 5, 5)] = new Color(110, 0, 64);
            _sprite.CreateTextures(test);

            test.Clear();
            test[new Color(5, 5, 5)] = new Color(183, 30, 123);
            _sprite.CreateTextures(test);

            test.Clear();
            test[new Color(5, 5, 5)] = new Color(255, 110, 204);
            _sprite.CreateTextures(test);

            // The next two sets rotate the same three source colours in opposite directions. The
            // first sends (5,5,5) to (0,255,255), (0,255,255) to (0,115,247), and (0,115,247) back
            // to (5,5,5); the second reverses that cycle.
            test.Clear();
            //top
            test[new Color(5, 5, 5)] = new Color(0, 255, 255);
            test[new Color(0, 255, 255)] = new Color(0, 115, 247);
            test[new Color(0, 115, 247)] = new Color(5, 5, 5);

            _sprite.CreateTextures(test);

            test.Clear();
            //bottom
            test[new Color(5, 5, 5)] = new Color(0, 115, 247);
            test[new Color(0, 255, 255)] = new Color(5, 5, 5);
            test[new Color(0, 115, 247)] = new Color(0, 255, 255);

            _sprite.CreateTextures(test);

            // No Clear comes before this set. It overwrites the three keys left by the previous
            // set and adds (3,3,3), giving four entries.
            test[new Color(0, 115, 247)] = new Color(217, 252, 173);
            test[new Color(0, 255, 255)] = new Color(255, 248, 173);
            test[new Color(5, 5, 5)] = new Color(183, 190, 174);
            test[new Color(3, 3, 3)] = new Color(183, 190, 174);

            _sprite.CreateTextures(test);




            MM25DGame.Instance.Components.Add(this);
            // Billboarding is turned off, the sprite opts out of AffectedByTimeMan, and the body's
            // AffectedByTimeStop opt-out is repeated.
            _sprite.SetBillboarding(false);
            _sprite.AffectedByTimeMan = false;
            _newbody.AffectedByTimeStop = false;
            justEntering = true;

            // Any player whose Robot is this instance has its Control removed and set to null.
            // Players without a robot are skipped by the null check.
            foreach (Player player in MM25DGame.Instance.Players)
            {
                if (player.Robot != null && player.Robot.Equals(this))
                {
                    if (player.Control != null)
                        player.Control.Remove();
                    player.Control = null;
                }

            }
            // Only versus games add these per-weapon entries to damageChart; other game types
            // leave it unchanged here.
            if (MM25DGame.Instance.Gametype == GameType.VERSUS)
            {
                damageChart.Add(damageID.MEGABUSTER, 2.0f);
                damageChart.Add(damageID.PHARAOHSHOTM, 1.5f);
                damageChart.Add(damageID.PHARAOHSHOTL, 2.0f);
                damageChart.Add(damageID.LASERTRIDENT, 2.0f);
                damageChart.Add(damageID.QUICKBOOMERANG, 3.0f);
                damageChart.Add(damageID.SEARCHSNAKE, 6.0f);
                damageChart.Add(damageID.SHADOWBLADE, 5.0f);
                damageChart.Add(damageID.STARCRASH, 5.0f);
                damageChart.Add(damageID.TIMEBUSTER, 2.0f);
                damageChart.Add(damageID.TORNADOSHOT, 0.25f);
            }

           

        }
    }
}
