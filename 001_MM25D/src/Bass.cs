/*
 * Sets up a player-controlled robot derived from ProtoMan and handles its shooting. Init builds a
 * character-controller body and registers it with the physics system. It also binds a sprite to
 * the body, adds a Z-plane joint, builds a series of recolored textures and fills the damage
 * table, leaving the robot hidden in the PreTeleport state. shoot handles four weapon kinds itself
 * and passes every other weapon to the base class. From the held directions and current state it
 * picks an animation and an arm offset, then either fires (start false) or only starts the
 * shooting-animation timer (start true).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MM25DContentLibBase;
using BEPUphysics.CollisionTests;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.MathExtensions;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Constraints.TwoEntity.Joints;

using Microsoft.Xna.Framework;

namespace MM25D
{
    public class Bass : ProtoMan
    {
        public Bass()
        {
            // Movement tuning is set in the constructor so it is already in place when Init copies
            // JumpSpeed onto the character controller.
            AdditionalGravity = new Vector3(0,400,0);
            JumpSpeed = 160f;
            MAXJUMPS = 0;
        }

        public override void Init(SpawnableParametersBase parameters)
        {
            _className = "Bass";
            Parameters = parameters;
            _life = 28;
            // Player spawn parameters supply the start position; any other parameter type leaves
            // the robot at the origin.
            Vector3 initPosition = Vector3.Zero;
            if (parameters is SpawnableParameters_Player)
                initPosition = (parameters as SpawnableParameters_Player).Position;

            _newbody = new CharacterController(initPosition, 15.0f, 8f, 4.5f, 1, 40f, CollisionDefinitions.CollisionGroups.Player, this);
            _newbody.JumpSpeed = JumpSpeed;
            MM25DGame.Instance.PhysicsSystem.Add(_newbody);
            _sprite = new SpriteObject(_newbody.Body);
            _sprite.CenterOffsetY = -36.5f;
            _sprite.TextureResizeFactor = 0.3f;

            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.PlayerRobot;
            _newbody.Body.Tag = tag;
            _newbody.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Player;
            _newbody.Body.Position = initPosition;

            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.AlwaysVisible = true;

            // The joint keeps the body on the plane through its spawn point with normal +Z, so the
            // body stays at its starting depth. Like the controller, it only acts once added to
            // the physics system.
            popjZ = new PointOnPlaneJoint(_newbody.Body, null, _newbody.Body.Position, new Vector3(0, 0, 1), _newbody.Body.Position);

            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            SetAxis(Orientation.HORIZONTAL);

            // The robot begins in PreTeleport with its sprite not drawn, rather than appearing
            // immediately at the spawn point.
            State = EnemyStates.PreTeleport;
            _sprite.toDraw = false;

            #region sprite texture changing
            // Each CreateTextures call receives the dictionary as it stands at that moment,
            // mapping source colors to replacement colors. The dictionary is edited between calls
            // rather than rebuilt, so entries that are not overwritten carry over. The two keys
            // removed after the first call stay absent afterwards, and the keys (0,115,247) and
            // (0,255,255) added before the third call remain in every later call.
            Dictionary<Color, Color> colorDictionary = new Dictionary<Color, Color>();

            colorDictionary.Add(new Color(5, 5, 5), new Color(112, 112, 112));
            colorDictionary.Add(new Color(248, 152, 56), new Color(0, 0, 0));
            colorDictionary.Add(new Color(248, 248, 248), new Color(0, 0, 0));
            colorDictionary.Add(new Color(112, 112, 112), new Color(0, 0, 0));
            colorDictionary.Add(new Color(248, 224, 160), new Color(0, 0, 0));

            _sprite.CreateTextures(colorDictionary);

            colorDictionary.Remove(new Color(248, 224, 160)); // 1
            colorDictionary.Remove(new Color(248, 248, 248)); // 2
            colorDictionary[new Color(112, 112, 112)] = new Color(191, 0, 191); // 3
            colorDictionary[new Color(248, 152, 56)] = new Color(255, 199, 255); // 4

            colorDictionary[new Color(255, 228, 164)] = new Color(255, 228, 164); // white skin color
            colorDictionary[new Color(5, 5, 5)] = new Color(5, 5, 5); // outline
            _sprite.CreateTextures(colorDictionary);

            colorDictionary[new Color(0, 115, 247)] = new Color(0, 100, 0); // 2
            colorDictionary[new Color(0, 255, 255)] = new Color(255, 255, 255); // 2
            colorDictionary[new Color(255, 228, 164)] = new Color(255, 228, 164); // 3
            colorDictionary[new Color(5, 5, 5)] = new Color(5, 5, 5); // outline
            _sprite.CreateTextures(colorDictionary);

            colorDictionary[new Color(112, 112, 112)] = new Color(255, 119, 183); // 4
            colorDictionary[new Color(248, 152, 56)] = new Color(255, 199, 255); // 5
            colorDictionary[new Color(255, 228, 164)] = new Color(255, 228, 164); // white skin color
            colorDictionary[new Color(5, 5, 5)] = new Color(5, 5, 5); // outline
            _sprite.CreateTextures(colorDictionary);

            colorDictionary[new Color(112, 112, 112)] = new Color(113, 130, 246); // 4
            colorDictionary[new Color(248, 152, 56)] = new Color(231, 191, 60); // 5
            colorDictionary[new Color(255, 228, 164)] = new Color(255, 228, 164); // white skin color
            colorDictionary[new Color(5, 5, 5)] = new Color(5, 5, 5); // outline
            _sprite.CreateTextures(colorDictionary);

            colorDictionary[new Color(112, 112, 112)] = new Color(255, 129, 112); // 6
            colorDictionary[new Color(248, 152, 56)] = new Color(255, 204, 197); // 7
            colorDictionary[new Color(255, 228, 164)] = new Color(255, 228, 164); // white skin color
            colorDictionary[new Color(5, 5, 5)] = new Color(5, 5, 5); // outline
            _sprite.CreateTextures(colorDictionary);

            colorDictionary[new Color(112, 112, 112)] = new Color(153, 78, 0); // 8
            colorDictionary[new Color(248, 152, 56)] = new Color(188, 190, 0); // 9
            colorDictionary[new Color(255, 228, 164)] = new Color(255, 228, 164); // white skin color
            colorDictionary[new Color(5, 5, 5)] = new Color(5, 5, 5); // outline
            _sprite.CreateTextures(colorDictionary);

            colorDictionary[new Color(112, 112, 112)] = new Color(102, 102, 102); // 10
            colorDictionary[new Color(248, 152, 56)] = new Color(255, 255, 255); //11
            colorDictionary[new Color(255, 228, 164)] = new Color(255, 228, 164); // white skin color
            colorDictionary[new Color(5, 5, 5)] = new Color(5, 5, 5); // outline
            _sprite.CreateTextures(colorDictionary);

            colorDictionary[new Color(112, 112, 112)] = new Color(34, 120, 0); // 12
            colorDictionary[new Color(248, 152, 56)] = new Color(255, 255, 255); //13
            colorDictionary[new Color(255, 228, 164)] = new Color(255, 228, 164); // white skin color
            colorDictionary[new Color(5, 5, 5)] = new Color(5, 5, 5); // outline
            _sprite.CreateTextures(colorDictionary);

            colorDictionary[new Color(112, 112, 112)] = new Color(0, 172, 26); // 14
            colorDictionary[new Color(248, 152, 56)] = new Color(176, 252, 204); // 15
            colorDictionary[new Color(255, 228, 164)] = new Color(255, 228, 164); // white skin color
            colorDictionary[new Color(5, 5, 5)] = new Color(5, 5, 5); // outline
            _sprite.CreateTextures(colorDictionary);

            colorDictionary[new Color(112, 112, 112)] = new Color(188, 0, 188); // 16
            colorDictionary[new Color(248, 152, 56)] = new Color(252, 116, 180); //17
            colorDictionary[new Color(255, 228, 164)] = new Color(255, 228, 164); // white skin color
            colorDictionary[new Color(5, 5, 5)] = new Color(5, 5, 5); // outline
            _sprite.CreateTextures(colorDictionary);

            colorDictionary[new Color(112, 112, 112)] = new Color(112, 112, 112); // 18
            colorDictionary[new Color(248, 152, 56)] = new Color(216, 40, 0); //19
            colorDictionary[new Color(255, 228, 164)] = new Color(255, 228, 164); // white skin color
            colorDictionary[new Color(5, 5, 5)] = new Color(5, 5, 5); // outline
            _sprite.CreateTextures(colorDictionary);

            colorDictionary[new Color(112, 112, 112)] = new Color(255, 248, 173); // 20
            colorDictionary[new Color(248, 152, 56)] = new Color(217, 252, 173); //21
            // This last set adds the key (3,3,3) and remaps the outline key (5,5,5) to a new
            // color, where every earlier set mapped (5,5,5) to itself.
            colorDictionary[new Color(3, 3, 3)] = new Color(183, 190, 174); // not white skin color
            colorDictionary[new Color(5, 5, 5)] = new Color(183, 190, 174); // outline
            _sprite.CreateTextures(colorDictionary);
            #endregion

            MM25DGame.Instance.Components.Add(this);

            _sprite.SetBillboarding(false);
            _sprite.AffectedByTimeMan = false;
            _newbody.AffectedByTimeStop = false;

            this.start = false;
            this.justEntering = true;

            // Finds the first player whose Robot is this instance, detaches and clears its Control
            // and hides its quick menu. The loop stops after that match, so later players are not
            // checked.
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
            // Add throws on a duplicate key, so these ten entries assume the base class has not
            // already put any of these IDs into damageChart.
            damageChart.Add(damageID.MEGABUSTER, 2);
            damageChart.Add(damageID.PHARAOHSHOTM, 1.5f);
            damageChart.Add(damageID.PHARAOHSHOTL, 2);
            damageChart.Add(damageID.LASERTRIDENT, 2);
            damageChart.Add(damageID.QUICKBOOMERANG, 3);
            damageChart.Add(damageID.SEARCHSNAKE, 6);
            damageChart.Add(damageID.SHADOWBLADE, 5);
            damageChart.Add(damageID.STARCRASH, 5);
            damageChart.Add(damageID.TIMEBUSTER, 2);
            damageChart.Add(damageID.TORNADOSHOT, 0.25f);

        }

        /// <summary>
        /// Returns whatever the base shoot or the weapon's Shoot returns. It returns false when
        /// there is no weapon, the robot is sliding, or the weapon cannot shoot yet, and true when
        /// start only begins the animation.
        /// </summary>
        public override bool shoot(bool start)
        {
            // Only BassBuster, RushCoilBuster, RushJetBuster and a TimeSlow that is currently
            // Active are aimed here; any other weapon, including an inactive TimeSlow, uses
            // ProtoMan's shoot.
            if (!((Weapon is BassBuster) || (Weapon is TimeSlow && (Weapon as TimeSlow).Active) || Weapon is RushCoilBuster || Weapon is RushJetBuster))
            {
                return base.shoot(start);
            }
            if (_weapon == null)
                return false;
            if (State == EnemyStates.Sliding)
                return false;
            if (!_weapon.CanShoot())
                return false;
            Vector3 dir = Vector3.Zero;
            Vector3 arm = Vector3.Zero;
            // Each axis is read with Pressed or Down counting as held. Left is checked after
            // Right, so Left wins when both are held; likewise Down wins over Up.
            if (playerinput.Right == ButtonStatePlus.Pressed || playerinput.Right == ButtonStatePlus.Down)
                arm.X = 1;
            if (playerinput.Left == ButtonStatePlus.Pressed || playerinput.Left == ButtonStatePlus.Down)
                arm.X = -1;
            if (playerinput.Up == ButtonStatePlus.Pressed || playerinput.Up == ButtonStatePlus.Down)
                arm.Y = 1;
            if (playerinput.Down == ButtonStatePlus.Pressed || playerinput.Down == ButtonStatePlus.Down)
                arm.Y = -1;

            Vector3 armPosition = Vector3.Zero;
            Vector3 workaround = new Vector3(0, 0, 0);
            if (InvertMovement() ? !_sprite.MirrorHz : _sprite.MirrorHz)
                dir = MM25DGame.Instance.Camera.Right(this);
            else
                dir = -MM25DGame.Instance.Camera.Right(this);

            // Held Up without a horizontal direction means straight up. Up with a horizontal
            // direction means up-diagonal, and Down always means down-diagonal. Each case sets an
            // animation and arm offset only for Idle/Walk, Ladder or Jump; any other state keeps
            // armPosition at zero and changes no animation.
            if (arm.Y > 0)
            {
                if (arm.X == 0)
                {
                    dir = Vector3.Up;
                    if (state == EnemyStates.Idle || state == EnemyStates.Walk)
                    {
                        Sprite.setAnimationSequence("StandShootUp", false);
                        armPosition = new Vector3(2.5f, 8, 0);
                    }
                    if (state == EnemyStates.Ladder)
                    {
                        Sprite.setAnimationSequence("LadderShootUp", false);
                        armPosition = new Vector3(3f, 11, 0);
                    }
                    if (state == EnemyStates.Jump)
                    {
                        Sprite.setAnimationSequence("JumpShootUp", false);
                        armPosition = new Vector3(3f, 11, 0);
                    }
                }
                else
                {
                    dir += Vector3.Up;
                    if (state == EnemyStates.Idle || state == EnemyStates.Walk)
                    {
                        Sprite.setAnimationSequence("StandShootUpDiagonal", false);
                        armPosition = new Vector3(9, 5, 0);
                    }
                    if (state == EnemyStates.Ladder)
                    {
                        Sprite.setAnimationSequence("LadderShootUpDiagonal", false);
                        armPosition = new Vector3(7, 7, 0);
                    }
                    if (state == EnemyStates.Jump)
                    {
                        Sprite.setAnimationSequence("JumpShootUpDiagonal", false);
                        armPosition = new Vector3(7, 7, 0);
                    }
                }
            }
            else if (arm.Y < 0)
            {
                dir += Vector3.Down;
                if (state == EnemyStates.Idle || state == EnemyStates.Walk)
                {
                    Sprite.setAnimationSequence("StandShootDownDiagonal", false);
                    armPosition = new Vector3(9, -5, 0);
                }
                if (state == EnemyStates.Ladder)
                {
                    Sprite.setAnimationSequence("LadderShootDownDiagonal", false);
                    armPosition = new Vector3(7, -2, 0);
                }
                if (state == EnemyStates.Jump)
                {
                    Sprite.setAnimationSequence("JumpShootDownDiagonal", false);
                    armPosition = new Vector3(9, -2, 0);
                }
            }
            else
            {
                // A level shot sets no animation here and only picks the arm offset for the state.
                if (state == EnemyStates.Idle || state == EnemyStates.Walk)
                {
                    armPosition = new Vector3(12, 0, 0);
                }
                if (state == EnemyStates.Ladder)
                {
                    armPosition = new Vector3(9, 3, 0);
                }
                if (state == EnemyStates.Jump)
                {
                    armPosition = new Vector3(9, 4, 0);
                }
                Attacking = true;
            }

            // On a ladder, facing comes from the last horizontal direction and movement inversion:
            // MirrorHz ends up true exactly when lastDirWasLeft equals InvertMovement().
            if (this.State == EnemyStates.Ladder)
            {
                if (!lastDirWasLeft && !InvertMovement())
                    _sprite.MirrorHz = true;
                else if (InvertMovement() && !lastDirWasLeft)
                    _sprite.MirrorHz = false;
                else if (InvertMovement())
                    _sprite.MirrorHz = true;
                else
                    _sprite.MirrorHz = false;
            }
            if (arm == Vector3.Zero)
            {
                Attacking = true;
            }

            // Arm offsets above are given for the mirrored facing (inverted when movement is
            // inverted). For the other facing, X and Z are negated, e.g. a standing offset of
            // (12,0,0) becomes (-12,0,0).
            if (!(InvertMovement() ? !_sprite.MirrorHz : _sprite.MirrorHz)) armPosition = new Vector3(armPosition.X * -1, armPosition.Y, armPosition.Z * -1);
            // The horizontal firing direction is recomputed here from facing. Without inverted
            // movement, a dir field equal to DIR.LEFT or a set right flag also selects
            // Camera.Right.
            if (InvertMovement() ? !_sprite.MirrorHz : (_sprite.MirrorHz || this.dir == (int)DIR.LEFT || right))
                dir = MM25DGame.Instance.Camera.Right(this);
            else
                dir = -MM25DGame.Instance.Camera.Right(this);

            // On a ladder, a last direction of left always fires along -Camera.Right, overriding
            // the facing test above.
            if (state == EnemyStates.Ladder && lastDirWasLeft)
            {
                dir = -MM25DGame.Instance.Camera.Right(this);
            }

            // With FullRotateZ set, raw MirrorHz alone decides the direction, ignoring movement
            // inversion.
            if (Sprite.FullRotateZ)
            {
                if (_sprite.MirrorHz)
                    dir = MM25DGame.Instance.Camera.Right(this);
                else
                    dir = -MM25DGame.Instance.Camera.Right(this);
            }
            // In depth orientation the horizontal arm offset moves to Z and is negated unless
            // movement is inverted. For example, a standing (12,0,0) becomes (0,0,-12) without
            // inversion.
            if (GetOrientation() == Orientation.DEPTH)
            {
                armPosition.Z = armPosition.X;
                armPosition.X = 0;
                if (!InvertMovement())
                    armPosition.Z *= -1;
            }
            Vector3 actualPos = _sprite.Body.Position;
            // When start is false the shot is actually fired; when start is true only the shooting
            // pose timer and Attacking flag are set.
            if (!start)
            {
                if (AIControlled)
                {
                    // AI-controlled shots use DirtoShoot from the body position with no arm
                    // offset, so none of the input-based aiming above affects them.
                    return _weapon.Shoot(actualPos, DirtoShoot);
                }
                // The vertical part comes from the current animation name. A name with "Up" adds
                // Up, so a facing of Camera.Right becomes Right+Up for StandShootUpDiagonal. A
                // name with "Down" subtracts Up, and a name with "Up" but not "Diagonal" is
                // replaced by straight Up.
                if (Sprite.GetAnimSequence().Contains("Up"))
                    dir += Vector3.Up;
                if (Sprite.GetAnimSequence().Contains("Down"))
                    dir -= Vector3.Up;
                if (Sprite.GetAnimSequence().Contains("Up") && !Sprite.GetAnimSequence().Contains("Diagonal"))
                    dir = Vector3.Up;
                return _weapon.Shoot(actualPos + workaround + armPosition, dir);
            }
            else
            {
                // The pose timer is seeded from one of three durations: on the ground, on a ladder
                // (which also re-applies the ladder facing rule), or in the air.
                if (_newbody.isTouchingGround())
                    _shootTimeSoFar = _shootTimeShotPressed;
                else if (this.State == EnemyStates.Ladder)
                {
                    _shootTimeSoFar = _shootTimeLadderAnim;

                    if (!lastDirWasLeft && !InvertMovement())
                        _sprite.MirrorHz = true;
                    else if (InvertMovement() && !lastDirWasLeft)
                        _sprite.MirrorHz = false;
                    else if (InvertMovement())
                        _sprite.MirrorHz = true;
                    else
                        _sprite.MirrorHz = false;
                }
                else
                    _shootTimeSoFar = _shootTimeAirAnim;

                Attacking = true;
                return true;
            }

        }
        

    }
}
