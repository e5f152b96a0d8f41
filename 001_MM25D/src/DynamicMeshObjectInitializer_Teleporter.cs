/*
 * Runs each stage teleporter as a game component. The constructor adds it to the stage's
 * Teleporters list, and Initialize binds it to a mesh, reads Idx from the digits after the mesh
 * name's last underscore, picks the starting state and registers the component so Update runs.
 * Update animates the mesh by State, finds the core and destination meshes that share the name
 * suffix, and switches the core's collision rules so only an ENABLED core raises contacts. A
 * player touching the core is sent to the destination, and on first use Idx selects a boss intro,
 * camera switch or trigger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using BEPUphysics.Entities;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.Events;
using MM25DContentLibBase;

namespace MM25D
{
    public class DynamicMeshObjectInitializer_Teleporter : GameComponent
    {
        private Entity _body;

        /// <summary>
        /// _base is the mesh from Initialize. core and end are found later in Update by the suffix
        /// of _base's name, and they stay null until a matching mesh exists in the game's
        /// components.
        /// </summary>
        private MeshObject _base;
        private MeshObject core;
        private MeshObject end;

        /// <summary>
        /// These are filled only by the name scan in Update's hide branch, and the reveal branch
        /// uses them afterwards. While blocka2925 is null, that scan can still run.
        /// </summary>
        public MeshObject blocka3223;
        public MeshObject blocka3224;
        public MeshObject waterplane072;
        public MeshObject waterplane073;
        public MeshObject waterplane074;
        public MeshObject blocka2925;

        public void Remove()
        {
            MM25DGame.Instance.Components.Remove(this);
        }

        private TeleporterState _state;

        /// <summary>
        /// idx is 0 until Initialize parses it from the mesh name.
        /// </summary>
        private int idx;

        private DynamicMeshObjectInitializer_Teleporter wahwee;

        public int Idx
        {
            get { return idx; }
            set { idx = value; }
        }

        public TeleporterState State
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// Set on the first enabled player contact. Later contacts skip the intro switch and only
        /// fire the stage trigger.
        /// </summary>
        private bool used = false;

        public bool Used
        {
            get { return used; }
            set { used = value; }
        }

        /// <summary>
        /// Needs StageScreen.Instance and its stage to exist. The instance joins the Teleporters
        /// list here, before Initialize has set its index or mesh.
        /// </summary>
        public DynamicMeshObjectInitializer_Teleporter()
            : base(MM25DGame.Instance)
        {
            State = TeleporterState.ENABLED;
            StageScreen.Instance.stage.Teleporters.Add(this);
        }

        /// <summary>
        /// Shared by every teleporter instance and kept between calls. It holds the teleporters
        /// that were already DISABLED when a disable pass ran, so the matching enable pass leaves
        /// them disabled. Only an ENABLED pass clears it.
        /// </summary>
        public static List<DynamicMeshObjectInitializer_Teleporter> _disabledteleporters = new List<DynamicMeshObjectInitializer_Teleporter>();

        /// <summary>
        /// Sets every other non-BROKEN teleporter to state and leaves this one alone. Example: this
        /// A is ENABLED, B is DISABLED, C is ENABLED and D is BROKEN. Passing DISABLED records B,
        /// sets C to DISABLED and skips A and D. Passing ENABLED then skips B because it is listed,
        /// sets C back to ENABLED and clears the list.
        /// </summary>
        public void ChangeStateOtherTeleporters(TeleporterState state)
        {
            foreach (DynamicMeshObjectInitializer_Teleporter tele in StageScreen.Instance.stage.Teleporters)
            {
                // This test comes before the tele == this test, so an already disabled caller is
                // recorded too. The assignment it falls through to keeps DISABLED. A second
                // disable pass adds such a teleporter again.
                if (tele.State == TeleporterState.DISABLED && state == TeleporterState.DISABLED)
                {
                    _disabledteleporters.Add(tele);
                }
                else if (state == TeleporterState.ENABLED && _disabledteleporters.Contains(tele))
                {
                    continue;
                }
                else if (tele == this)
                {
                    continue;
                }
                else if (tele.State == TeleporterState.BROKEN)
                {
                    continue;
                }

                tele.State = state;
            }

            if (state == TeleporterState.ENABLED)
            {
                _disabledteleporters.Clear();
            }
        }

        /// <summary>
        /// Initialize must have run first, because _base is read below without a null check. The
        /// lookups here are lazy and repeat on each call until they succeed.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (StageScreen.Instance == null)
                return;

            // The hide branch needs the index 5 visible mesh, a DISABLED state and blocka2925
            // still unset. Initialize gives idx 5 the DISABLED state, so it runs on that
            // teleporter's first Update. Once the scan sets blocka2925 it never runs again.
            if (blocka2925 == null && _base.UniqueName.Contains("specialblock_visible_teleporter_000005") && this.State == TeleporterState.DISABLED)
            {
                // Matches stage meshes by exact unique name. The lines after the loop dereference
                // all six fields, so each name has to be present.
                foreach (DrawableGameComponent d in StageScreen.Instance.Meshes)
                {
                    MeshObject meshObject = d as MeshObject;
                    if (meshObject != null)
                    {
                        if (meshObject.UniqueName.Equals("block_a_0003223"))
                        {
                            blocka3223 = meshObject;
                        }
                        else if (meshObject.UniqueName.Equals("block_a_0003224"))
                        {
                            blocka3224 = meshObject;
                        }
                        else if (meshObject.UniqueName.Equals("specialblock_waterplane_0000000072"))
                        {
                            waterplane072 = meshObject;
                        }
                        else if (meshObject.UniqueName.Equals("specialblock_waterplane_0000000073"))
                        {
                            waterplane073 = meshObject;
                        }
                        else if (meshObject.UniqueName.Equals("specialblock_waterplane_0000000074"))
                        {
                            waterplane074 = meshObject;
                        }
                        else if (meshObject.UniqueName.Equals("block_a_0002925"))
                        {
                            blocka2925 = meshObject;
                        }
                    }
                }

                // Only _base, blocka2925 and blocka3223 also get Visible cleared. Four bodies
                // leave the physics space; the water planes keep theirs. The reveal branch below
                // re-adds the four bodies.
                _base.ShouldBeVisible = false;
                _base.Visible = false;
                blocka2925.ShouldBeVisible = false;
                blocka2925.Visible = false;
                blocka3223.ShouldBeVisible = false;
                blocka3223.Visible = false;
                blocka3224.ShouldBeVisible = false;
                waterplane072.ShouldBeVisible = false;
                waterplane073.ShouldBeVisible = false;
                waterplane074.ShouldBeVisible = false;

                MM25DGame.Instance.PhysicsSystem.Remove(_base.Body);
                MM25DGame.Instance.PhysicsSystem.Remove(blocka2925.Body);
                MM25DGame.Instance.PhysicsSystem.Remove(blocka3223.Body);
                MM25DGame.Instance.PhysicsSystem.Remove(blocka3224.Body);
                State = TeleporterState.DISABLED;
            }
            else
            {
                // Searched on each call until some teleporter has idx 5, then cached. The first
                // match in list order wins.
                if (wahwee == null)
                {
                    foreach (DynamicMeshObjectInitializer_Teleporter tele in StageScreen.Instance.stage.Teleporters)
                    {
                        if (tele.idx == 5)
                        {
                            wahwee = tele;
                            break;
                        }
                    }
                }

                if (wahwee != null)
                {
                    // The reveal is checked only while the idx 5 teleporter is not ENABLED, and
                    // only by the index 5 visible mesh's own component.
                    if (wahwee.State != TeleporterState.ENABLED)
                    {
                        if (_base.UniqueName.Contains("specialblock_visible_teleporter_000005"))
                        {
                            // shouldAppear stays true only if every teleporter with idx 2 to 10,
                            // other than 5, is BROKEN; with none in that range it stays true.
                            // Example: idx 2–4 and 6–10 all BROKEN reveals the group, but one of
                            // them DISABLED keeps it hidden.
                            bool shouldAppear = true;
                            foreach (DynamicMeshObjectInitializer_Teleporter tele in StageScreen.Instance.stage.Teleporters)
                            {
                                if (tele.idx <= 10 && tele.idx >= 2 && tele.idx != 5)
                                {
                                    if (tele.State != TeleporterState.BROKEN)
                                    {
                                        shouldAppear = false;
                                    }
                                }
                            }

                            if (shouldAppear)
                            {
                                // Mirrors the hide branch field by field, but the mesh made
                                // visible is the idx 5 teleporter's _base.
                                wahwee._base.ShouldBeVisible = true;
                                wahwee._base.Visible = true;
                                blocka2925.ShouldBeVisible = true;
                                blocka2925.Visible = true;
                                blocka3223.ShouldBeVisible = true;
                                blocka3223.Visible = true;
                                blocka3224.ShouldBeVisible = true;
                                waterplane072.ShouldBeVisible = true;
                                waterplane073.ShouldBeVisible = true;
                                waterplane074.ShouldBeVisible = true;

                                BEPUphysics.DataStructures.ReadOnlyList<Entity> entities = MM25DGame.Instance.PhysicsSystem.Entities;
                                // This branch runs again whenever the idx 5 teleporter leaves
                                // ENABLED. Testing _base.Body keeps the four bodies from being
                                // added twice.
                                if (!entities.Contains(_base.Body))
                                {
                                    MM25DGame.Instance.PhysicsSystem.Add(_base.Body);
                                    MM25DGame.Instance.PhysicsSystem.Add(blocka2925.Body);
                                    MM25DGame.Instance.PhysicsSystem.Add(blocka3223.Body);
                                    MM25DGame.Instance.PhysicsSystem.Add(blocka3224.Body);
                                }

                                wahwee.State = TeleporterState.ENABLED;
                            }
                        }
                    }
                }
            }

            if (_base != null)
            {
                switch (_state)
                {
                    case TeleporterState.ENABLED:
                        // Frames 2 and up are set back to 0 on the next call, so an enabled
                        // teleporter cycles through frames 0 and 1. Example: an advance from 1 to
                        // 2 is reset to 0 here.
                        foreach (MeshObjectAnimation meshObjectAnimation in _base.Animations)
                        {
                            if (meshObjectAnimation.CurrentFrame >= 2)
                            {
                                meshObjectAnimation.CurrentFrame = 0;
                            }

                            meshObjectAnimation.CurrentState = MeshObjectAnimation.State.Playing;
                        }
                        break;

                    case TeleporterState.DISABLED:
                        foreach (MeshObjectAnimation meshObjectAnimation in _base.Animations)
                        {
                            meshObjectAnimation.CurrentFrame = 0;
                            meshObjectAnimation.Stop();
                        }
                        break;

                    case TeleporterState.BROKEN:
                        foreach (MeshObjectAnimation meshObjectAnimation in _base.Animations)
                        {
                            // Stop resets the frame to 0, so frame 3 is set after it to stick.
                            // Stop also leaves the animation paused, so it stays on that frame.
                            meshObjectAnimation.Stop();
                            meshObjectAnimation.CurrentFrame = 3; // Last frame always contains error texture
                        }
                        break;
                }
            }

            if (core == null)
            {
                // number keeps the underscore. For a _base name ending in "_07" it is "_07", so
                // the core searched for is "teleporter_07" and the destination below is
                // "specialblock_destination_teleporter_07".
                string number = _base.UniqueName.Substring(_base.UniqueName.LastIndexOf("_"));

                foreach (GameComponent component in MM25DGame.Instance.Components)
                {
                    MeshObject meshObject = component as MeshObject;
                    if (meshObject != null)
                    {
                        // The loop has no break, so every component with this name is tagged and
                        // the last one stays as core. Unlike the tag Initialize puts on _base,
                        // this tag has no extra reference.
                        if (meshObject.UniqueName.Equals("teleporter" + number))
                        {
                            core = meshObject;
                            core.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.StageBlock;

                            EntityTag tagcore = new EntityTag();
                            tagcore.Owner = core;
                            tagcore.Type = EntityTag.EntityType.Teleporter;
                            core.Body.Tag = tagcore;
                        }
                    }
                }

                // The handler is attached once, because core is non-null on later calls and this
                // block is skipped.
                if (core != null)
                {
                    core.Body.CollisionInformation.Events.DetectingInitialCollision += new DetectingInitialCollisionEventHandler<EntityCollidable>(Events_DetectingInitialCollision);
                }
            }

            if (core != null)
            {
                // Rewritten on every call, so a state change reaches the core on the next Update.
                // NoBroadPhase stops a disabled or broken core from forming collision pairs. Defer
                // hands the decision back to the group rules under StageBlock.
                if (State != TeleporterState.ENABLED)
                {
                    core.Body.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.NoBroadPhase;
                    core.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Triggers;
                }
                else
                {
                    core.Body.CollisionInformation.CollisionRules.Personal = BEPUphysics.CollisionRuleManagement.CollisionRule.Defer;
                    core.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.StageBlock;
                }
            }

            // Found like the core but gets no handler. The contact handler moves players to end's
            // body position, so end must be found before a player enters an enabled core.
            if (end == null)
            {
                string number = _base.UniqueName.Substring(_base.UniqueName.LastIndexOf("_"));

                foreach (GameComponent component in MM25DGame.Instance.Components)
                {
                    MeshObject meshObject = component as MeshObject;
                    if (meshObject != null)
                    {
                        if (meshObject.UniqueName.Equals("specialblock_destination_teleporter" + number))
                        {
                            end = meshObject;
                            end.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.StageBlock;

                            EntityTag tag = new EntityTag();
                            tag.Owner = end;
                            tag.Type = EntityTag.EntityType.Teleporter;
                            end.Body.Tag = tag;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the Owner from the tag Initialize put on _base.Body, which is the same mesh, so
        /// the result equals _base.UniqueName.
        /// </summary>
        public string GetMeshName()
        {
            EntityTag tag = _base.Body.Tag as EntityTag;
            MeshObject owner = tag.Owner as MeshObject;
            return owner.UniqueName;
        }

        /// <summary>
        /// The state is decided from the name first. Parsed suffixes, for example: 3 stays ENABLED
        /// from the constructor, 5 and 12 become DISABLED, and 19 stays ENABLED. int.Parse throws
        /// FormatException when the text after the last underscore is not a number.
        /// </summary>
        public void Initialize(MeshObject meshObject)
        {
            if (meshObject.UniqueName.Contains("specialblock_teleporter_0000011"))
            {
                State = TeleporterState.DISABLED;
            }

            int layernumberstart = meshObject.UniqueName.LastIndexOf('_') + 1;

            int layernumber = int.Parse(meshObject.UniqueName.Substring(layernumberstart));
            if (layernumber >= 11 || layernumber == 5)
            {
                if (layernumber != 19) // WRY is accessible from the beginning
                {
                    State = TeleporterState.DISABLED;
                }
            }

            this.Idx = layernumber;

            _body = meshObject.Body;
            EntityTag tag = new EntityTag();
            tag.Owner = meshObject;
            tag.Type = EntityTag.EntityType.Teleporter;
            // extra holds this component next to the Owner mesh, so code that has only the body's
            // tag can reach the teleporter.
            tag.extra = this;
            meshObject.Body.Tag = tag;

            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.StageBlock;

            _base = meshObject;

            // Registering here starts the Update calls that look up the core and destination.
            MM25DGame.Instance.Components.Add(this);
        }

        /// <summary>
        /// Runs when the core's body starts touching another collidable. Only an ENABLED teleporter
        /// acts, and only on a Player-group EntityCollidable whose entity is some player's sprite
        /// body. That player's Robot is cast to ProtoMan, so it must be one.
        /// </summary>
        private void Events_DetectingInitialCollision(EntityCollidable sender, Collidable other, CollidablePairHandler pair)
        {
            if (State != TeleporterState.ENABLED)
            {
                return;
            }

            if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player && other is EntityCollidable)
            {
                // A copy: the refight started below adds the boss to Players.
                foreach (Player player in MM25DGame.Instance.Players.ToArray())
                {
                    if (player.Robot.Sprite.Body.Equals(((EntityCollidable)other).Entity))
                    {
                        // A player already in the TeleportTeleporter state makes the handler
                        // return without teleporting anyone.
                        if ((player.Robot as ProtoMan).State == EnemyStates.TeleportTeleporter)
                        {
                            return;
                        }

                        if (State != TeleporterState.ENABLED)
                        {
                            continue;
                        }

                        // wasControlNull stays true only when no player holds a Control. In
                        // multiplayer, a player who enters while some control is set lands 10
                        // units along X from the destination; every other case uses the
                        // destination itself. Each branch clears the new body's contacts.
                        bool wasControlNull = true;
                        foreach (Player control in MM25DGame.Instance.Players)
                        {
                            if (control.Control != null)
                            {
                                wasControlNull = false;
                            }
                        }

                        // Hacky Hack Hack code following

                        if (!wasControlNull && MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                        {
                            (player.Robot as ProtoMan).EnterTeleporter(this.end.Body.Position + Vector3.UnitX * 10);
                            (player.Robot as ProtoMan).NewBody.QueryManager.ClearContacts();
                        }
                        else if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER && wasControlNull)
                        {
                            (player.Robot as ProtoMan).EnterTeleporter(this.end.Body.Position);
                            (player.Robot as ProtoMan).NewBody.QueryManager.ClearContacts();
                        }
                        else
                        {
                            (player.Robot as ProtoMan).EnterTeleporter(this.end.Body.Position);
                            (player.Robot as ProtoMan).NewBody.QueryManager.ClearContacts();
                        }

                        player.Robot.Sprite.MirrorHz = true;

                        // In multiplayer, each arriving player is parked under an AIControl until
                        // all have one. With two players, the first gets a control, disables the
                        // other teleporters, and returns because the second has none. The second
                        // then arrives, the others are re-enabled, all controls are removed and
                        // cleared, and the Used logic runs once.
                        if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                        {
                            player.Control = new AIControl();
                            if (wasControlNull)
                            {
                                this.ChangeStateOtherTeleporters(TeleporterState.DISABLED);
                            }

                            foreach (Player control in MM25DGame.Instance.Players)
                            {
                                if (control.Control == null)
                                {
                                    return;
                                }
                            }

                            this.ChangeStateOtherTeleporters(TeleporterState.ENABLED);

                            foreach (Player control in MM25DGame.Instance.Players)
                            {
                                if (control.Control != null)
                                {
                                    control.Control.Remove();
                                }

                                control.Control = null;
                            }
                        }

                        // On a repeat use, only the stage trigger runs: if the stage name contains
                        // "1", every TriggerObject named "Trigger33" is activated. Case 1 below
                        // does the same on first use.
                        if (Used)
                        {
                            if (StageScreen.Instance.GetStageName().Contains("1"))
                            {
                                foreach (GameComponent control in MM25DGame.Instance.Components)
                                {
                                    if (control is TriggerObject)
                                    {
                                        TriggerObject t = control as TriggerObject;
                                        if (t.UniqueName.Equals("Trigger33"))
                                        {
                                            t.ActivateTarget();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Used is set before the switch, so one contact starts the intro and
                            // later contacts take the branch above.
                            Used = true;

                            AudioPlayer.PlaySfx("player_materialize");

                            // One intro object serves the boss cases. Each case sets a name and a
                            // start position, which differs between multiplayer and single player
                            // except for idx 19. It then bounds Z and wraps the intro in a
                            // BossIntroControl that is activated and then deactivated. Idx 5 and
                            // unlisted indexes do nothing.
                            AIControlBossRoom intro = new AIControlBossRoom();

                            switch (this.Idx)
                            {
                                case 1:
                                    if (StageScreen.Instance.GetStageName().Contains("1"))
                                    {
                                        foreach (GameComponent control in MM25DGame.Instance.Components)
                                        {
                                            if (control is TriggerObject)
                                            {
                                                TriggerObject t = control as TriggerObject;
                                                if (t.UniqueName.Equals("Trigger33"))
                                                {
                                                    t.ActivateTarget();
                                                }
                                            }
                                        }
                                    }
                                    break;

                                case 2:
                                    Player p = new Player();
                                    intro.Name = "QuickMan";
                                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                                    {
                                        intro.BossStartPosition = new Vector3(2615, -200, 0);
                                    }
                                    else
                                    {
                                        intro.BossStartPosition = new Vector3(1190, -230, 0);
                                    }

                                    intro.ZAxisBounded = true;

                                    BossIntroControl introcon_quick = new BossIntroControl(intro);
                                    introcon_quick.DoActivate(this);
                                    introcon_quick.DoDeactivate(this);
                                    break;

                                case 3:
                                    Player p1 = new Player();
                                    intro.Name = "SnakeMan";
                                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                                    {
                                        intro.BossStartPosition = new Vector3(2620, -485, 0);
                                    }
                                    else
                                    {
                                        intro.BossStartPosition = new Vector3(1195, -485, 0);
                                    }

                                    intro.ZAxisBounded = true;

                                    BossIntroControl introcon_snake = new BossIntroControl(intro);
                                    introcon_snake.DoActivate(this);
                                    introcon_snake.DoDeactivate(this);
                                    break;

                                case 4:
                                    Player p3 = new Player();
                                    intro.Name = "ShadowMan";
                                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                                    {
                                        intro.BossStartPosition = new Vector3(2605, -710, 0);
                                    }
                                    else
                                    {
                                        intro.BossStartPosition = new Vector3(1180, -710, 0);
                                    }

                                    intro.ZAxisBounded = true;

                                    BossIntroControl introcon_shadow = new BossIntroControl(intro);
                                    introcon_shadow.DoActivate(this);
                                    introcon_shadow.DoDeactivate(this);
                                    break;

                                case 6:
                                    Player p4 = new Player();
                                    intro.Name = "SplashWoman";
                                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                                    {
                                        intro.BossStartPosition = new Vector3(2615, -1055, 0);
                                    }
                                    else
                                    {
                                        intro.BossStartPosition = new Vector3(1190, -1055, 0);
                                    }

                                    intro.ZAxisBounded = true;

                                    BossIntroControl introcon_water = new BossIntroControl(intro);
                                    introcon_water.DoActivate(this);
                                    introcon_water.DoDeactivate(this);
                                    break;

                                case 7:
                                    Player p5 = new Player();
                                    intro.Name = "StarMan";
                                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                                    {
                                        intro.BossStartPosition = new Vector3(2930, -250, 0);
                                    }
                                    else
                                    {
                                        intro.BossStartPosition = new Vector3(1500, -250, 0);
                                    }

                                    intro.ZAxisBounded = true;

                                    BossIntroControl introcon_star = new BossIntroControl(intro);
                                    introcon_star.DoActivate(this);
                                    introcon_star.DoDeactivate(this);
                                    break;

                                case 8:
                                    Player p7 = new Player();
                                    intro.Name = "PharaohMan";
                                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                                    {
                                        intro.BossStartPosition = new Vector3(2905, -470, 0);
                                    }
                                    else
                                    {
                                        intro.BossStartPosition = new Vector3(1480, -470, 0);
                                    }

                                    intro.ZAxisBounded = true;

                                    BossIntroControl introcon_pharaoh = new BossIntroControl(intro);
                                    introcon_pharaoh.DoActivate(this);
                                    introcon_pharaoh.DoDeactivate(this);
                                    break;

                                case 9:
                                    Player p8 = new Player();
                                    intro.Name = "TornadoMan";
                                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                                    {
                                        intro.BossStartPosition = new Vector3(2915, -735, 0);
                                    }
                                    else
                                    {
                                        intro.BossStartPosition = new Vector3(1490, -735, 0);
                                    }

                                    intro.ZAxisBounded = true;

                                    BossIntroControl introcon_tornado = new BossIntroControl(intro);
                                    introcon_tornado.DoActivate(this);
                                    introcon_tornado.DoDeactivate(this);
                                    break;

                                case 10:
                                    Player p9 = new Player();
                                    intro.Name = "TimeMan";
                                    if (MM25DGame.Instance.MultiplayerMode == StageSelectScreen.Mode.MULTIPLAYER)
                                    {
                                        intro.BossStartPosition = new Vector3(2910, -960, 0);
                                    }
                                    else
                                    {
                                        intro.BossStartPosition = new Vector3(1485, -960, 0);
                                    }

                                    intro.ZAxisBounded = true;

                                    BossIntroControl introcon_time = new BossIntroControl(intro);
                                    introcon_time.DoActivate(this);
                                    introcon_time.DoDeactivate(this);
                                    break;

                                case 11:
                                case 12:
                                case 13:
                                case 14:
                                case 15:
                                case 16:
                                case 17:
                                case 18:
                                    {
                                        // Each CameraSwitch with this name gets setValues set to
                                        // true, and the last one found is kept. Only that one is
                                        // activated with a null argument and then reset to false.
                                        CameraSwitch cs = null;

                                        foreach (GameComponent component in MM25DGame.Instance.Components)
                                        {
                                            if (component is CameraSwitch)
                                            {
                                                CameraSwitch co = component as CameraSwitch;
                                                if (co.UniqueName.Equals("CameraBossHubFrame"))
                                                {
                                                    cs = co;
                                                    cs.Params.setValues = true;
                                                    GC.Collect();
                                                }
                                            }
                                        }

                                        if (cs != null)
                                        {
                                            cs.DoActivate(null);
                                            cs.Params.setValues = false;
                                        }

                                        StageScreen.Instance.ChangeMusic();
                                    }
                                    break;

                                case 19:
                                    Player p10 = new Player();
                                    intro.Name = "BondMan";
                                    intro.BossStartPosition = new Vector3(-1120, -565, 0);

                                    intro.ZAxisBounded = true;

                                    BossIntroControl introcon_bond = new BossIntroControl(intro);
                                    introcon_bond.DoActivate(this);
                                    introcon_bond.DoDeactivate(this);
                                    break;

                                case 20:
                                    StageScreen.Instance.ChangeMusic();
                                    break;

                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// BROKEN teleporters are skipped by ChangeStateOtherTeleporters and show animation frame
        /// 3. The idx 5 reveal waits for every teleporter with idx 2 to 10 to be BROKEN.
        /// </summary>
        public enum TeleporterState
        {
            ENABLED,
            DISABLED,
            BROKEN
        }
    }
}
