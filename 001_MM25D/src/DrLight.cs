/*
 * Sets up a player-controlled robot that inherits its behaviour from ProtoMan and changes only its
 * tuning, physics body, sprite palettes and damage chart. The constructor sets movement values,
 * and Init later copies JumpSpeed into the new CharacterController. Init registers the body and a
 * plane joint with the physics system. It hides the sprite in the PreTeleport state, builds one
 * recoloured texture set per palette block, and adds the robot to the game components. It then
 * removes whatever control object the owning Player holds.
 */
using System;
using System.Collections.Generic;
using BEPUphysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Constraints.TwoEntity.Joints;
using MM25DContentLibBase;
using BEPUphysics.Collidables.MobileCollidables;

namespace MM25D
{
    public class DrLight : ProtoMan
    {
        /// <summary>
        /// These fields are read by Init, which runs after construction, so Init's controller gets
        /// a JumpSpeed of 170 unless something changes it in between.
        /// </summary>
        public DrLight()
        {
            AdditionalGravity = new Vector3(0, 400, 0);
            JumpSpeed = 170; // Poder saltar mas alto que el resto
            SlidingSpeed = 50;
            SlidingSpeedOnSand = 40; // No penalizar su movimiento en las arenas.
            SlidingTime = 800; // Duracion del slide despues de usar el dash
        } 

        /// <summary>
        /// Order matters here: the controller must exist and be in the physics system before the
        /// sprite is built from its Body, and before the joint that pins that body.
        /// </summary>
        public override void Init(SpawnableParametersBase parameters)
        {
            Parameters = parameters;
            _className = "DrLight";
            _life = 28;
            Vector3 initialPos = Vector3.Zero;
            // Only player spawn parameters carry a position for this robot; any other parameter
            // type leaves it spawning at the world origin.
            if (parameters is SpawnableParameters_Player)
                initialPos = (parameters as SpawnableParameters_Player).Position;

            _newbody = new CharacterController(initialPos, 15, 8, 4.5f,1, 40, CollisionDefinitions.CollisionGroups.Player, this);
            _newbody.JumpSpeed = JumpSpeed;
            MM25DGame.Instance.PhysicsSystem.Add(_newbody);
            _sprite = new SpriteObject(_newbody.Body);
             _sprite.CenterOffsetY = -36.5f;
            _sprite.TextureResizeFactor = 0.30f;
            _sprite.AffectedByTimeMan = false;
            _newbody.AffectedByTimeStop = false;
            // The tag lets code that only holds the physics body reach this robot and know it is a
            // PlayerRobot.
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.PlayerRobot;
            _newbody.Body.Tag = tag;
            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Player;
            // Re-applies the spawn position after the tag and collision group are set, so the
            // joint below is anchored at that point.
            _newbody.Body.Position = initialPos;
            // Animaciones
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.AlwaysVisible = true;

            // With no second entity, BEPU anchors this joint to the world: the body's anchor point
            // is held on the plane through the spawn position with normal (0,0,1), so the body
            // keeps its spawn Z.
            popjZ = new PointOnPlaneJoint(_newbody.Body, null, _newbody.Body.Position, new Vector3(0, 0, 1), _newbody.Body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);

            SetAxis(Orientation.HORIZONTAL);

            // Starts in PreTeleport with nothing drawn; the sprite only appears once later state
            // handling sets toDraw again.
            this.State = EnemyStates.PreTeleport;
            _sprite.toDraw = false;

            //Colores Dr. Light:
            Dictionary<Color, Color> ChangesColors = new Dictionary<Color, Color>();
            //protoman5
            ChangesColors.Add(new Color(5, 5, 5), new Color(112, 112, 112));
            // The first palette is built with Add, which throws if a key is already present; every
            // later block uses the indexer, which inserts or overwrites.
            ChangesColors.Add(new Color(255, 255, 255), new Color(0, 0, 0));
            ChangesColors.Add(new Color(255, 216, 160), new Color(0, 0, 0));
            ChangesColors.Add(new Color(0, 115, 247), new Color(0, 0, 0));
            ChangesColors.Add(new Color(229, 229, 229), new Color(0, 0, 0));
            // Each CreateTextures call builds a texture set from the map as it stands at that
            // moment. The same dictionary is reused, so any key a later block does not assign
            // keeps the value from the block before it.
            _sprite.CreateTextures(ChangesColors);
            //protoman 0
            ChangesColors[new Color(0, 115, 247)] = new Color(191, 0, 191);
            // Key (0,255,255) enters the map only here, so the first texture set had no mapping
            // for it.
            ChangesColors[new Color(0, 255, 255)] = new Color(255, 199, 255);
            ChangesColors[new Color(255, 255, 255)] = new Color(255, 255, 255);
            ChangesColors[new Color(255, 216, 160)] = new Color(255, 216, 160);
            ChangesColors[new Color(229, 229, 229)] = new Color(229, 229, 229);
            ChangesColors[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(ChangesColors);
            //Protoman 1
            ChangesColors[new Color(0, 115, 247)] = new Color(0, 100, 0);
            ChangesColors[new Color(0, 255, 255)] = new Color(255, 255, 255);
            ChangesColors[new Color(255, 255, 255)] = new Color(255, 255, 255);
            ChangesColors[new Color(255, 216, 160)] = new Color(255, 216, 160);
            ChangesColors[new Color(229, 229, 229)] = new Color(229, 229, 229);
            ChangesColors[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(ChangesColors);
            //protoman 2
            ChangesColors[new Color(0, 115, 247)] =new Color(255, 119, 183);
            ChangesColors[new Color(0, 255, 255)] = new Color(255, 199, 255);
            ChangesColors[new Color(255, 255, 255)] = new Color(255, 255, 255);
            ChangesColors[new Color(255, 216, 160)] = new Color(255, 216, 160);
            ChangesColors[new Color(229, 229, 229)] = new Color(229, 229, 229);
            ChangesColors[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(ChangesColors);
            //protoman 3
            ChangesColors[new Color(0, 115, 247)] = new Color(113, 130, 246);
            ChangesColors[new Color(0, 255, 255)] = new Color(255, 199, 255);
            ChangesColors[new Color(255, 255, 255)] = new Color(255, 255, 255);
            ChangesColors[new Color(255, 216, 160)] = new Color(255, 216, 160);
            ChangesColors[new Color(229, 229, 229)] = new Color(229, 229, 229);
            ChangesColors[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(ChangesColors);
            //protoman 4
            ChangesColors[new Color(0, 115, 247)] = new Color(255, 129, 112);
            ChangesColors[new Color(0, 255, 255)] =new Color(255, 199, 255);
            ChangesColors[new Color(255, 255, 255)] = new Color(255, 255, 255);
            ChangesColors[new Color(255, 216, 160)] = new Color(255, 216, 160);
            ChangesColors[new Color(229, 229, 229)] = new Color(229, 229, 229);
            ChangesColors[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(ChangesColors);
            //Protoman 6
            ChangesColors[new Color(0, 115, 247)] = new Color(153, 78, 0);
            ChangesColors[new Color(0, 255, 255)] = new Color(255, 199, 255);
            ChangesColors[new Color(255, 255, 255)] = new Color(255, 255, 255);
            ChangesColors[new Color(255, 216, 160)] = new Color(255, 216, 160);
            ChangesColors[new Color(229, 229, 229)] = new Color(229, 229, 229);
            ChangesColors[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(ChangesColors);
            //Protoman 7
            ChangesColors[new Color(0, 115, 247)] = new Color(102, 102, 102);
            ChangesColors[new Color(0, 255, 255)] = new Color(255, 199, 255);
            ChangesColors[new Color(255, 255, 255)] = new Color(255, 255, 255);
            ChangesColors[new Color(255, 216, 160)] = new Color(255, 216, 160);
            ChangesColors[new Color(229, 229, 229)] = new Color(229, 229, 229);
            ChangesColors[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(ChangesColors);
            //Protoman 8
            ChangesColors[new Color(0, 115, 247)] = new Color(34, 120, 0);
            ChangesColors[new Color(0, 255, 255)] = new Color(255, 199, 255);
            ChangesColors[new Color(255, 255, 255)] = new Color(255, 255, 255);
            ChangesColors[new Color(255, 216, 160)] = new Color(255, 216, 160);
            ChangesColors[new Color(229, 229, 229)] = new Color(229, 229, 229);
            ChangesColors[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(ChangesColors);
            //protoman 1
            ChangesColors[new Color(0, 115, 247)] = new Color(0, 172, 26);
            ChangesColors[new Color(0, 255, 255)] = new Color(176, 252, 204);
            ChangesColors[new Color(255, 255, 255)] = new Color(255, 255, 255);
            ChangesColors[new Color(255, 216, 160)] = new Color(255, 216, 160);
            ChangesColors[new Color(229, 229, 229)] = new Color(229, 229, 229);
            ChangesColors[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(ChangesColors);
            //protoman 2
            ChangesColors[new Color(0, 115, 247)] = new Color(188, 0, 188);
            ChangesColors[new Color(0, 255, 255)] = new Color(252, 116, 180);
            ChangesColors[new Color(255, 255, 255)] = new Color(255, 255, 255);
            ChangesColors[new Color(255, 216, 160)] = new Color(255, 216, 160);
            ChangesColors[new Color(229, 229, 229)] = new Color(229, 229, 229);
            ChangesColors[new Color(5, 5, 5)] = new Color(5, 5, 5);
            _sprite.CreateTextures(ChangesColors);
            //protoman 3
            ChangesColors[new Color(0, 115, 247)] = new Color(216, 40, 0);
            ChangesColors[new Color(0, 255, 255)] =new Color(252, 116, 180);
            ChangesColors[new Color(255, 255, 255)] = new Color(255, 255, 255);
            ChangesColors[new Color(255, 216, 160)] = new Color(255, 216, 160);
            ChangesColors[new Color(229, 229, 229)] = new Color(229, 229, 229);
            ChangesColors[new Color(5, 5, 5)] = new Color(5, 5, 5);
            // Thirteen CreateTextures calls are made in all, one after each palette block, ending
            // with the block below.
            _sprite.CreateTextures(ChangesColors);
            //Reset P
            ChangesColors[new Color(0, 115, 247)] = new Color(217, 252, 173);
            ChangesColors[new Color(255, 255, 255)] =new Color(255, 248, 173);
            ChangesColors[new Color(3, 3, 3)] = new Color(183, 190, 174);
            ChangesColors[new Color(5, 5, 5)] = new Color(183, 190, 174);
            _sprite.CreateTextures(ChangesColors);

            // Registering as a game component is what makes the framework call this robot's update
            // and draw methods each frame.
            MM25DGame.Instance.Components.Add(this);



            #region Control

            // Both flags are reset on every Init, so a re-initialised robot starts its entry
            // sequence again.
            start = false;
            justEntering = true;

            // Finds the one Player whose Robot is this instance; if no player owns it, nothing
            // here changes.
            foreach (Player P in MM25DGame.Instance.Players)
            {
                if (P.Robot.Equals(this))
                {
                    // Remove is only called on an existing control object. The reference is then
                    // cleared either way, so this robot ends up with no Player control attached.
                    if (P.Control != null)
                        P.Control.Remove();
                    P.Control = null;
                    P.HideQuickMenu();
                    // Stops at the first matching player, so a second player pointing at the same
                    // robot would keep its control.
                    break;
                }
            }
            #endregion

            #region Damage chart

            // Each damageID is added once. Dictionary Add throws if damageChart already holds that
            // key, so this block relies on the chart not already holding any of these ids.
            this.damageChart.Add(damageID.MEGABUSTER, 2);
            this.damageChart.Add(damageID.PHARAOHSHOTM, 1.5f);
            this.damageChart.Add(damageID.PHARAOHSHOTL, 2);
            this.damageChart.Add(damageID.LASERTRIDENT, 2);
            this.damageChart.Add(damageID.QUICKBOOMERANG, 3);
            this.damageChart.Add(damageID.SEARCHSNAKE, 6);
            this.damageChart.Add(damageID.SHADOWBLADE, 5);
            this.damageChart.Add(damageID.STARCRASH, 5);
            this.damageChart.Add(damageID.TIMEBUSTER, 2);
            this.damageChart.Add(damageID.TORNADOSHOT, 0.25f);

            #endregion
        }
    }
}
