/*
 * Drives a segmented snake enemy: a sprite head with a box body leads a chain of kinematic mesh
 * segments that ends in a tail, all moved by setting velocities and positions directly. Init
 * builds the head, the segments and the action patterns from spawn parameters and lays the chain
 * out straight behind the head. Activate starts the first pattern; after that, Update runs a
 * fixed-tick step that advances the pattern, steers and orients the head, and moves every chain
 * entry. A turn made through SetDirection inserts a bend mesh into the chain and records the old
 * heading, and entries behind a bend keep that old heading until they pass it. When as many
 * patterns have finished as were defined, the whole snake removes itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using BEPUphysics;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.Constraints.TwoEntity.Joints;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.Collidables;
using BEPUphysics.MathExtensions;
using MM25DContentLibBase;
using static MM25D.CollisionDefinitions;
using Microsoft.Xna.Framework.Input;

namespace MM25D
{
    public class MegaSnakey : Robot
    {
        /// <summary>
        /// Builds one chain piece from the first mesh of a stage model and sizes its box collider
        /// from the bounding box stored in that mesh's Tag, so the model must carry that box. The
        /// body is made kinematic, so the physics engine moves it only by the velocities and
        /// positions this class sets, and contacts don't push it. The tag names the mesh itself as
        /// owner, unlike the head's tag, which points at the snake; callers can retag it, as
        /// AddBend does.
        /// </summary>
        private MeshObject SetupMesh(Stage.ModelInfo piece)
        {
            MeshObject mesh;
            Matrix modelWorld = piece.Model.Root.Transform;

            Matrix[] bonePositions = new Matrix[piece.Model.Bones.Count];
            piece.Model.CopyAbsoluteBoneTransformsTo(bonePositions);

            // Example: bounds from (-5,-5,-5) to (5,5,5) give a box 10 by 10 by 10, centred at the
            // origin until it is positioned.
            BoundingBox bb = (BoundingBox)piece.Model.Meshes[0].Tag;
            Vector3 size = bb.Max - bb.Min;
            mesh = new MeshObject(piece.Model.Meshes[0], new Box(Vector3.Zero, size.X, size.Y, size.Z), _s);
            mesh.Body.BecomeKinematic();
            PowerUp p = new PowerUp(Vector3.Zero);
            // Segments join the StageBlock collision group, while Init puts the head in NCEnemies.
            mesh.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.StageBlock;
            EntityTag tag = new EntityTag();
            tag.Owner = mesh;
            tag.Type = EntityTag.EntityType.MegaSnakey;
            mesh.Body.Tag = tag;
            // Every piece is added to the physics space here, so a piece dropped later must be
            // taken out through Body.Space, as Init and UpdateBody do for bends.
            MM25DGame.Instance.PhysicsSystem.Add(mesh.Body);
            return mesh;
        }

        public SpriteObject Head
        {
            get { return _Head; }
        }

        public MeshObject Tail
        {
            get { return _tail; }
        }

        /// <summary>
        /// The snake's position is the head's, since every chain entry is placed relative to it.
        /// </summary>
        public Vector3 Position
        {
            get { return _Head.Body.Position; }
        }

        private Vector3 _prevBodyPos = Vector3.Zero;
        public Vector3 PreviousLookDir = Vector3.Left;

        private SpriteObject _Head;

        /// <summary>
        /// Bend meshes, newest first; UpdateBody treats index k as the bend that entries following
        /// prevDirections[k] travel toward.
        /// </summary>
        private List<MeshObject> _bends = new List<MeshObject>();
        /// <summary>
        /// Chain behind the head, front to back: body segments with bends inserted among them, and
        /// the tail appended last by SetupPhysics.
        /// </summary>
        private List<MeshObject> _bodyParts = new List<MeshObject>();
        private MeshObject _tail = null;

        private int _currentPattern = 0;
        /// <summary>
        /// Scaled seconds gathered across frames; Update runs a step only once this passes
        /// MM25DGame.GameTick.
        /// </summary>
        private float _totalElapsed;

        /// <summary>
        /// Number of body segments created, not counting the tail, so the chain starts with 18
        /// entries.
        /// </summary>
        private const int _numTails = 17;
        private const float _maxDistance = 8.8f;
        private const float _bodyPartsSpacing = 10f;

        private List<Vector3> _directions = new List<Vector3>();
        private Vector3 _lastPos = Vector3.Zero;
        private List<MegaSnakeyPattern> _actionPatterns = new List<MegaSnakeyPattern>();
        private Vector3 originalDir;
        private float _speedFactor = 1;
        private Stage.ModelInfo modelInfoBody;
        private Stage.ModelInfo modelInfoTail;
        private Stage.ModelInfo modelInfoBend;
        private Stage _s;
        List<string> _triggersOnDefeat = new List<string>();

        /// <summary>
        /// Takes the stage from a StageScreen among the open screens, the last one found if there
        /// are several, so one must be open before construction; SetupMesh and Init read models
        /// through it. The damage value set here is what Update passes to MakeDamage for the head.
        /// </summary>
        public MegaSnakey()
        {
            _sprite = null;
            damageVal = 4;
            foreach (GameScreen screen in MM25DGame.ScreenManager.GetScreens())
            {
                if (screen is StageScreen)
                {
                    _s = (screen as StageScreen).stage;
                }
            }
        }

        /// <summary>
        /// Creates a bend piece from the bend model at the front of _bends and retags it, so the
        /// chain code can tell bends from segments by tag type. modelInfoBend must already be
        /// loaded, which Init does.
        /// </summary>
        public void AddBend()
        {
            _bends.Insert(0, SetupMesh(modelInfoBend));
            ((_bends[0].Body.Tag as EntityTag).Type) = EntityTag.EntityType.MegaSnakeyBend;
        }

        private MegaSnakeyPattern _actionPattern;
        MM25DContentLibBase.SpawnableParameters_MegaSnakey _parameters;
        public override void Init(MM25DContentLibBase.SpawnableParametersBase parameters)
        {
            // The cast throws InvalidCastException unless the parameters are of the snake type.
            _parameters = (MM25DContentLibBase.SpawnableParameters_MegaSnakey)parameters;

            // Registers the snake under its unique name, which lets the stage call Activate later.
            StageScreen.Instance.stage.SetActivatable(this, _parameters.UniqueName);


            // The head box is 50 wide, 25 high and 50 deep at the spawn point, which gives it a
            // HalfWidth of 25; UpdateBody and SetDirection use that value to space pieces from the
            // head.
            _Head = new SpriteObject(new Box(parameters.Position, 50, 25, 50));

            _Head.Body.CollisionInformation.CollisionRules.Group = CollisionGroups.NCEnemies;
            _Head.EnablePhysics(true);
            _sprite = _Head;
            _Head.AlwaysVisible = true;
            // The owner is the snake itself, not the head sprite, so contacts with the head
            // resolve to this object.
            EntityTag UV = new EntityTag();
            UV.Owner = this;
            UV.Type = EntityTag.EntityType.MegaSnakey;
            _Head.Body.Tag = UV;
            _Head.CenterOffsetY = -10;
            _Head.TextureResizeFactor = 0.3f;
            _Head.AnimationSet = Globals.AnimationSets[_parameters.HeadModel];

            _Head.SetBillboarding(false);
            _Head.setAnimationSequence(@"Idle", false, 0, 0.0f, -1, true);


            // A snake facing +Z draws its head sprite rotated to lie along Z.
            if (_parameters.Facing == Vector3.UnitZ)
            {
                _Head.RotateZ = true;
                _Head.MirrorHz = false;
            }

            // Order matters here: the tail is built before SetupPhysics so it can be appended as
            // the last chain entry, and the bend model is loaded before any turn needs it.
            modelInfoBody = _s.GetSingleModel(_parameters.BodyModel);
            modelInfoTail = _s.GetSingleModel(_parameters.TailModel);
            _tail = SetupMesh(modelInfoTail);
            modelInfoBend = _s.GetSingleModel(_parameters.BendModel);
            
            _uniqueName = parameters.UniqueName;
            // SetupPhysics fills the chain and SetupPatterns stacks every piece on the spawn
            // point, so the layout loop below starts from one position.
            SetupPhysics();
            SetupPatterns();
            direction = _parameters.Facing;
            // originalDir keeps the spawn heading; SwitchMesh and UpdateHead check whether it has
            // a Z component to choose rotations for vertical headings.
            originalDir = direction;

            // Any bend pieces already present are hidden and taken out of the physics space, so
            // the snake starts straight.
            foreach (MeshObject mesh in _bends)
            {
                mesh.ShouldBeVisible = false;
                mesh.Body.Space.Remove(mesh.Body);
            }

            if (_parameters.Facing == Vector3.UnitX || _parameters.Facing == -Vector3.UnitZ)
            {
                _Head.MirrorHz = true;
            }
            else if (_parameters.Facing == -Vector3.UnitX || _parameters.Facing == Vector3.UnitZ)
            {
                _Head.MirrorHz = false;
            }
            // Lays the chain out straight behind the head along the facing. Passing -1 as the bend
            // index skips bend checks, and because _activated is still false, no velocities are
            // set. Example: facing +X with the head at X=0 and segments of HalfWidth 5, the first
            // segment goes to X = -(25+5) = -30 and the next to -40.
            for (int k = 0; k < _bodyParts.Count; k++)
            {
                UpdateBody(_bodyParts[k], k - 1, _parameters.Facing, -1);
            }

            // Adding the snake to the game's components lets the game loop call Update each frame.
            MM25DGame.Instance.Components.Add(this);

        }

        /// <summary>
        /// Creates _numTails segments and then appends the tail. A zero inverse inertia tensor
        /// gives each body no response to torque, so contacts never spin a segment; its rotation
        /// comes only from SetRotation.
        /// </summary>
        private void SetupPhysics()
        {
            Vector3 centre = _parameters.Position;

            for (int i = 0; i < _numTails; i++)
            {
                MeshObject mesh = SetupMesh(modelInfoBody);
                mesh.Body.LocalInertiaTensorInverse = new Matrix3X3();
                _bodyParts.Add(mesh);

            }

            _bodyParts.Add(_tail);
            _tail.Body.LocalInertiaTensorInverse = new Matrix3X3();
        }


        /// <summary>
        /// Turns each content pattern into a MegaSnakeyPattern at that pattern's speed. Actions are
        /// mapped by exact runtime type, so a subclass of Move, Teleport, Roar or Wait, or any
        /// other action type, is skipped. With no patterns, _actionPattern stays null and Activate
        /// never activates the snake.
        /// </summary>
        private void SetupPatterns()
        {
            MM25DContentLibBase.SpawnableParameters_MegaSnakey p = _parameters;
            MoveAll(_parameters.Position);
            for (int i = 0; i < p.Patterns.Count; i++)
            {
                MM25DContentLibBase.SpawnableParameters_MegaSnakey.Pattern pattern = p.Patterns[i];
                MegaSnakeyPattern actions = new MegaSnakeyPattern(this, pattern.Speed);
                for (int i2 = 0; i2 < pattern.Actions.Count; i2++)
                {
                    if (typeof(MM25DContentLibBase.SpawnableParameters_MegaSnakey.Move) == pattern.Actions[i2].GetType())
                    {
                        SpawnableParameters_MegaSnakey.Move moveAct = (SpawnableParameters_MegaSnakey.Move)pattern.Actions[i2];
                        MegaSnakeyActionBase.Move m = new MegaSnakeyActionBase.Move(moveAct.Direction);
                        actions.AddAction(m);

                        // A Move gets the pattern speed and its target after it is added;
                        // UpdateHead later reads that target through GetMoveTo.
                        m.Init(pattern.Speed, moveAct.TargetPosition);
                    }

                    if (typeof(MM25DContentLibBase.SpawnableParameters_MegaSnakey.Teleport) == pattern.Actions[i2].GetType())
                    {
                        SpawnableParameters_MegaSnakey.Teleport tp = (SpawnableParameters_MegaSnakey.Teleport)pattern.Actions[i2];
                        MegaSnakeyActionBase.Teleport t = new MegaSnakeyActionBase.Teleport(tp.Position);
                        actions.AddAction(t);


                    }

                    if (typeof(MM25DContentLibBase.SpawnableParameters_MegaSnakey.Roar) == pattern.Actions[i2].GetType())
                    {
                        SpawnableParameters_MegaSnakey.Roar r = (SpawnableParameters_MegaSnakey.Roar)pattern.Actions[i2];
                        MegaSnakeyActionBase.Roar _r = new MegaSnakeyActionBase.Roar();
                        actions.AddAction(_r);
                    }

                    if (typeof(MM25DContentLibBase.SpawnableParameters_MegaSnakey.Wait) == pattern.Actions[i2].GetType())
                    {
                        SpawnableParameters_MegaSnakey.Wait w = (SpawnableParameters_MegaSnakey.Wait)pattern.Actions[i2];
                        MegaSnakeyActionBase.Wait _w = new MegaSnakeyActionBase.Wait(w.Duration);
                        actions.AddAction(_w);
                    }
                }

                _actionPatterns.Add(actions);
                // The first pattern is made the running one at the start. _currentPattern only counts
                // how many patterns have finished.
                _actionPattern = _actionPatterns[0];
            }
        }

        /// <summary>
        /// Current heading of the head and of the entries in front of the first bend; Init sets it
        /// to the spawn facing.
        /// </summary>
        Vector3 direction = Vector3.Zero;
        /// <summary>
        /// Headings the snake has left, newest first; UpdateBody drops the oldest one when a bend
        /// is retired.
        /// </summary>
        List<Vector3> prevDirections = new List<Vector3>();
        /// <summary>
        /// A change of heading inserts a bend at index 1 of the chain, halfway between the first
        /// two entries, and draws it above the front entry. The head is then moved to sit just past
        /// the bend in the new heading. While direction is still Zero, the call only records the
        /// heading and adds no bend. Every call made after that pushes the heading being left onto
        /// the front of prevDirections.
        /// </summary>
        public void SetDirection(Vector3 newdir)
        {
            if (direction != newdir && direction != Vector3.Zero)
            {
                AddBend();
                _bends[0].Body.LinearVelocity = newdir;
                _bodyParts.Insert(1, _bends[0]);
                _bodyParts[1].Body.Position = (_bodyParts[0].Body.Position + _bodyParts[2].Body.Position) / 2.0f;
                _bends[0].DrawOrder = _bodyParts[0].DrawOrder + 5;
 
                RotateBend(_bends[0], direction, newdir);
                // Example: turning from +X to +Y with a bend of HalfWidth 5 puts the head 5 + 25 =
                // 30 above the bend.
                _Head.Body.Position = _bends[0].Body.Position + newdir * (_bends[0].Body.HalfWidth + ((Box)_Head.Body).HalfWidth);
            }
            if (direction != Vector3.Zero)
            {
                prevDirections.Insert(0, direction);
            }
            direction = newdir;
        }



        /// <summary>
        /// Only a physics pause stops MakeDamage on the head, so it is called even before
        /// activation. The rest waits for Activate, then for the scaled time to pass GameTick, and
        /// is skipped while the game window is inactive.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (!MM25DGame.Instance.UpdatePhysics)
                return;

            MakeDamage(Head.Body, damageID, damageVal);
            if (!_activated)
                return;

            // Time is scaled by Globals.speedPlayer, the same factor applied to every velocity
            // this class sets.
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer;
            _totalElapsed += elapsed;
            int count = -1;
            if (_totalElapsed > MM25DGame.GameTick)
            {
                if (MM25DGame.Instance.IsActive)
                {
                    base.Update(gameTime);

                    UpdateHead(gameTime);

                    _totalElapsed -= elapsed;

                    // bendCount and count rise together at each bend. Entries before the first
                    // bend follow the current heading, and entries after the n-th bend from the
                    // head (counting from 0) follow prevDirections[n]. Bends themselves are not
                    // moved here, and UpdateBody may move an entry that has passed its bend to in
                    // front of it. Example: with one bend after the third segment, segments 0 to 2
                    // follow direction and the rest follow prevDirections[0].
                    int bendCount = -1;
                    for (int i = 0; i < _bodyParts.Count; i++)
                    {
                        //if bend
                        if (_bends.Count > 0 && (_bodyParts[i].Body.Tag as EntityTag).Type == EntityTag.EntityType.MegaSnakeyBend)
                        {
                            bendCount++;
                            count++;
                        }
                        else if (bendCount == -1)
                            UpdateBody(_bodyParts[i], i - 1, direction, bendCount);
                        else
                            UpdateBody(_bodyParts[i], i - 1, prevDirections[count], bendCount, count);
                        
                    }

                    // When the running pattern finishes, the finished count rises. Once that count
                    // reaches the number of patterns the snake is removed; otherwise a random
                    // pattern, possibly the same one, is restarted. Example: with 3 patterns the
                    // first runs, two random ones follow, and the end of the third removes the
                    // snake.
                    if (_actionPattern != null && _actionPattern.Done)
                    {
                        int a = Globals.Random.Next(0, _actionPatterns.Count);
                        _currentPattern = _currentPattern + 1;
                        if (_currentPattern >= _actionPatterns.Count)
                        {
                            Remove();
                        }
                        else
                        {
                            _actionPattern = _actionPatterns[a];
                            _actionPattern.Done = false;
                            _actionPattern.Start(_speedFactor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update only gets here after Activate, which needs a pattern, so _actionPattern is set.
        /// While a Move runs, the head is clamped to the move target on its heading's axis if it
        /// has gone past, and that clamp marks the whole pattern done. Example: heading +X toward
        /// X=100 with the head at 103 snaps it to 100 and ends the pattern. A heading off the six
        /// axes clamps nothing.
        /// </summary>
        private void UpdateHead(GameTime gameTime)
        {
            if (_actionPattern != null)
            {
                _actionPattern.Update(gameTime);
            }
            MegaSnakeyActionBase.Move m = _actionPattern.GetAction() as MegaSnakeyActionBase.Move;
            if (m != null)
            {
                Vector3 prevPos = _Head.Body.Position;
                if (direction == Vector3.UnitX)
                {
                    if (_Head.Body.Position.X > m.GetMoveTo.X)
                        _Head.Body.Position = new Vector3(m.GetMoveTo.X, _Head.Body.Position.Y, _Head.Body.Position.Z);
                }
                if (direction == -Vector3.UnitX)
                {
                    if (_Head.Body.Position.X < m.GetMoveTo.X)
                        _Head.Body.Position = new Vector3(m.GetMoveTo.X, _Head.Body.Position.Y, _Head.Body.Position.Z);
                }
                if (direction == Vector3.UnitY)
                {
                    if (_Head.Body.Position.Y > m.GetMoveTo.Y)
                        _Head.Body.Position = new Vector3(_Head.Body.Position.X, m.GetMoveTo.Y, _Head.Body.Position.Z);
                }
                if (direction == -Vector3.UnitY)
                {
                    if (_Head.Body.Position.Y < m.GetMoveTo.Y)
                        _Head.Body.Position = new Vector3(_Head.Body.Position.X, m.GetMoveTo.Y, _Head.Body.Position.Z);
                }
                if (direction == Vector3.UnitZ)
                {
                    if (_Head.Body.Position.Z > m.GetMoveTo.Z)
                        _Head.Body.Position = new Vector3(_Head.Body.Position.X, _Head.Body.Position.Y, m.GetMoveTo.Z);
                }
                if (direction == -Vector3.UnitZ)
                {
                    if (_Head.Body.Position.Z < m.GetMoveTo.Z)
                        _Head.Body.Position = new Vector3(_Head.Body.Position.X, _Head.Body.Position.Y, m.GetMoveTo.Z);
                }
                if (prevPos != _Head.Body.Position)
                    _actionPattern.Done = true;
            }
            // Sprite flags are reset each step and then set again from the heading, so no setting
            // from an earlier heading carries over.
            _Head.RotateUp = false;
            _Head.CenterOffsetY = -10;
            _Head.CenterOffsetX = -0;
            _Head.MirrorHz = false;
            _Head.Invert = false;
            // The head moves at the pattern speed times Globals.speedPlayer along the heading;
            // UpdateBody gives chain entries the same speed along their own headings.
            _Head.Body.LinearVelocity = direction * _actionPattern.Speed() * Globals.speedPlayer;
            if (direction == Vector3.UnitX || direction == -Vector3.UnitZ)
            {
                _Head.MirrorHz = true;
            }
            else if (direction == -Vector3.UnitX || direction == Vector3.UnitZ)
            {
                _Head.MirrorHz = false;
            }

            _Head.Rotations = Vector3.Zero;
            // Heading up, the head sprite is turned upright, mirrored and shifted 2 to the left.
            if (direction == Vector3.Up)
            {

                _Head.Invert = false;
                _Head.RotateUp = true;
                _Head.MirrorHz = true;
                _Head.CenterOffsetY = -10;
                _Head.CenterOffsetX = -2;
            }
            else if (direction == Vector3.Down)
            {


                // Heading down, a snake that spawned along Z turns its head with explicit
                // rotations of 180, 90 and -90 degrees, converted to radians; one that spawned
                // along X or Y uses the inverted sprite instead.
                if (originalDir.Z != 0)
                {
                    _Head.Rotations = new Vector3(MathHelper.ToRadians(180), MathHelper.ToRadians(90), MathHelper.ToRadians(-90));
                    _Head.RotateUp = true;
                    _Head.MirrorHz = true;
                    _Head.CenterOffsetY = -10;
                    _Head.CenterOffsetX = -2;
                }
                else
                {
                    _Head.RotateUp = true;
                    _Head.MirrorHz = false;
                    _Head.Invert = true;
                    _Head.CenterOffsetY = -10;
                    _Head.CenterOffsetX = -2;
                }
            }

        }

        /// <summary>
        /// Orients one chain mesh along a heading. For vertical headings, the rotation depends on
        /// whether the spawn heading had a Z component. Any other heading leaves the rotation
        /// unchanged.
        /// </summary>
        private void SwitchMesh(MeshObject mesh, Vector3 direction)
        {

            if (direction == Vector3.UnitY)
            {
                if (originalDir.Z != 0)
                    mesh.SetRotation(new Vector3(0, 90, 90));
                else
                    mesh.SetRotation(new Vector3(0, 0, 90));
            }
            if (direction == -Vector3.UnitY)
            {
                if (originalDir.Z != 0)
                    mesh.SetRotation(new Vector3(0, 90, -90));
                else
                    mesh.SetRotation(new Vector3(0, 0, -90));
            }
            if (direction == Vector3.UnitX)
            {
                mesh.SetRotation(new Vector3(0, 0, 0));
            }
            if (direction == -Vector3.UnitX)
            {
                mesh.SetRotation(new Vector3(0, 180, 0));
            }
            if (direction == Vector3.UnitZ)
            {
                mesh.SetRotation(new Vector3(0, -90, 0));
            }
            if (direction == -Vector3.UnitZ)
            {
                mesh.SetRotation(new Vector3(0, 90, 0));
            }

        }

        /// <summary>
        /// Picks the elbow rotation of a new bend from the heading left and the heading taken. Only
        /// the pairs listed are handled; any other pair, such as +X to +Z, leaves the bend with the
        /// rotation it already has.
        /// </summary>
        private void RotateBend(MeshObject mesh, Vector3 oldDir, Vector3 newDir)
        {
            if (newDir == Vector3.UnitX)
            {
                if (oldDir == Vector3.UnitY)
                    mesh.SetRotation(new Vector3(0, 0, -90));
                else if (oldDir == -Vector3.UnitY)
                    mesh.SetRotation(new Vector3(0, 0, 0));
            }
            if (newDir == Vector3.UnitZ)
            {
                if (oldDir == Vector3.UnitY)
                    mesh.SetRotation(new Vector3(-90, -90, 0));
                else if (oldDir == -Vector3.UnitY)
                    mesh.SetRotation(new Vector3(0, 90, 90));
            }
            if (newDir == -Vector3.UnitX)
            {
                if (oldDir == Vector3.UnitY)
                    mesh.SetRotation(new Vector3(0, 0, 180));
                else if (oldDir == -Vector3.UnitY)
                    mesh.SetRotation(new Vector3(0, 0, 0));
            }
            if (newDir == Vector3.UnitY)
            {
                if (oldDir == Vector3.UnitX)
                    mesh.SetRotation(new Vector3(0, 0, 90));
                else if (oldDir == -Vector3.UnitX)
                    mesh.SetRotation(new Vector3(0, 0, 0));
            }
            if (newDir == -Vector3.UnitY)
            {
                if (oldDir == Vector3.UnitX)
                    mesh.SetRotation(new Vector3(0, 0, -90));
                else if (oldDir == -Vector3.UnitX)
                    mesh.SetRotation(new Vector3(0, 0, -90));
                else if (oldDir == Vector3.UnitZ)
                    mesh.SetRotation(new Vector3(0, -90, 180));
                else if (oldDir == -Vector3.UnitZ)
                    mesh.SetRotation(new Vector3(90, 90, 0));
            }
        }

        /// <summary>
        /// Moves one chain entry for a step. tail is the entry, indexPrev is the entry in front of
        /// it (-1 means the head), direction is its heading, and k is the bend it travels toward,
        /// or -1 for none. An entry that has passed bend k on its axis is moved in the list to just
        /// before that bend and snapped to the bend on that axis, and its step ends there.
        /// Otherwise it sits right behind the entry in front, unless that entry is a bend; then
        /// only its velocity carries it.
        /// </summary>
        private int UpdateBody(MeshObject tail, int indexPrev, Vector3 direction, int k, int l = 0)
        {
            SwitchMesh(tail, direction);
            if (_activated)
                tail.Body.LinearVelocity = direction * _actionPattern.Speed() * Globals.speedPlayer;

            // Example: heading +X toward a bend at X=200, an entry at X=196 with HalfWidth 5 gives
            // 201 > 200, so it is moved ahead of the bend and set to X=200.
            if (k != -1)
            {
                if (direction == Vector3.UnitX && tail.Body.Position.X + tail.Body.HalfWidth > _bends[k].Body.Position.X)
                {
                    _bodyParts.Remove(tail);
                    _bodyParts.Insert(_bodyParts.IndexOf(_bends[k]), tail);
                    tail.Body.Position = new Vector3(_bends[k].Body.Position.X, tail.Body.Position.Y, tail.Body.Position.Z);
                    // Once the bend is the last chain entry, nothing follows it any more, so it is
                    // hidden, taken out of physics and dropped from the chain. The last entries of
                    // _bends and prevDirections are removed together, so the two lists stay the
                    // same length.
                    if ((_bodyParts[_bodyParts.Count - 1]).Equals(_bends[k]))
                    {
                        _bends[_bends.Count - 1].ShouldBeVisible = false;
                        _bends[_bends.Count - 1].Body.Space.Remove(_bends[_bends.Count - 1].Body);
                        _bodyParts.Remove(_bends[k]);
                        _bends.RemoveAt(_bends.Count - 1);
                        prevDirections.RemoveAt(prevDirections.Count - 1);
                    }
                        return 0;
                }
                else if (direction == -Vector3.UnitX && tail.Body.Position.X + tail.Body.HalfWidth < _bends[k].Body.Position.X)
                {
                    _bodyParts.Remove(tail);
                    _bodyParts.Insert(_bodyParts.IndexOf(_bends[k]), tail);
                    tail.Body.Position = new Vector3(_bends[k].Body.Position.X, tail.Body.Position.Y, tail.Body.Position.Z);
                    if ((_bodyParts[_bodyParts.Count - 1]).Equals(_bends[k]))
                    {
                        _bends[_bends.Count - 1].ShouldBeVisible = false;
                        _bends[_bends.Count - 1].Body.Space.Remove(_bends[_bends.Count - 1].Body);
                        _bodyParts.Remove(_bends[k]);
                        _bends.RemoveAt(_bends.Count - 1);
                        prevDirections.RemoveAt(prevDirections.Count - 1);
                    }
                    return 0;
                }
                else if (direction == Vector3.UnitZ && tail.Body.Position.Z + tail.Body.HalfWidth > _bends[k].Body.Position.Z)
                {
                    _bodyParts.Remove(tail);
                    _bodyParts.Insert(_bodyParts.IndexOf(_bends[k]), tail);
                    tail.Body.Position = new Vector3(tail.Body.Position.X, tail.Body.Position.Y, _bends[k].Body.Position.Z);
                    if ((_bodyParts[_bodyParts.Count - 1]).Equals(_bends[k]))
                    {
                        _bends[_bends.Count - 1].ShouldBeVisible = false;
                        _bends[_bends.Count - 1].Body.Space.Remove(_bends[_bends.Count - 1].Body);
                        _bodyParts.Remove(_bends[k]);
                        _bends.RemoveAt(_bends.Count - 1);
                        prevDirections.RemoveAt(prevDirections.Count - 1);
                    }
                    return 0;
                }
                else if (direction == -Vector3.UnitZ && tail.Body.Position.Z + tail.Body.HalfWidth < _bends[k].Body.Position.Z)
                {
                    _bodyParts.Remove(tail);
                    _bodyParts.Insert(_bodyParts.IndexOf(_bends[k]), tail);
                    tail.Body.Position = new Vector3(tail.Body.Position.X, tail.Body.Position.Y, _bends[k].Body.Position.Z);
                    if ((_bodyParts[_bodyParts.Count - 1]).Equals(_bends[k]))
                    {
                        _bends[_bends.Count - 1].ShouldBeVisible = false;
                        _bends[_bends.Count - 1].Body.Space.Remove(_bends[_bends.Count - 1].Body);
                        _bodyParts.Remove(_bends[k]);
                        _bends.RemoveAt(_bends.Count - 1);
                        prevDirections.RemoveAt(prevDirections.Count - 1);
                    }
                    return 0;
                }
                else if (direction == Vector3.UnitY && tail.Body.Position.Y + tail.Body.HalfWidth > _bends[k].Body.Position.Y)
                {
                    _bodyParts.Remove(tail);
                    _bodyParts.Insert(_bodyParts.IndexOf(_bends[k]), tail);
                    tail.Body.Position = new Vector3(tail.Body.Position.X, _bends[k].Body.Position.Y, tail.Body.Position.Z);
                    if ((_bodyParts[_bodyParts.Count - 1]).Equals(_bends[k]))
                    {
                        _bends[_bends.Count - 1].ShouldBeVisible = false;
                        _bends[_bends.Count - 1].Body.Space.Remove(_bends[_bends.Count - 1].Body);
                        _bodyParts.Remove(_bends[k]);
                        _bends.RemoveAt(_bends.Count - 1);
                        prevDirections.RemoveAt(prevDirections.Count - 1);
                    }
                    return 0;
                }
                else if (direction == -Vector3.UnitY && tail.Body.Position.Y + tail.Body.HalfWidth < _bends[k].Body.Position.Y)
                {
                    _bodyParts.Remove(tail);
                    _bodyParts.Insert(_bodyParts.IndexOf(_bends[k]), tail);
                    tail.Body.Position = new Vector3(tail.Body.Position.X, _bends[k].Body.Position.Y, tail.Body.Position.Z);
                    if ((_bodyParts[_bodyParts.Count - 1]).Equals(_bends[k]))
                    {
                        _bends[_bends.Count - 1].ShouldBeVisible = false;
                        _bends[_bends.Count - 1].Body.Space.Remove(_bends[_bends.Count - 1].Body);
                        _bodyParts.Remove(_bends[k]);
                        _bends.RemoveAt(_bends.Count - 1);
                        prevDirections.RemoveAt(prevDirections.Count - 1);
                    }
                    return 0;
                }
            }
            // The front entry keeps a gap of the head's HalfWidth plus its own behind the head,
            // opposite the heading.
            if (indexPrev < 0)
            {
                tail.Body.Position = _Head.Body.Position - direction * (((Box)_Head.Body).HalfWidth + tail.Body.HalfWidth);
                return 0;
            }
            // Example: heading +X, with the entry in front at X=100 and both HalfWidths 5, this
            // entry goes to X=90.
            if (_bends.Count == 0 || (_bodyParts[indexPrev].Body.Tag as EntityTag).Type != EntityTag.EntityType.MegaSnakeyBend)
            {
                tail.Body.Position = _bodyParts[indexPrev].Body.Position - direction * (_bodyParts[indexPrev].Body.HalfWidth + tail.Body.HalfWidth);
            }
            return 0;
        }

        /// <summary>
        /// Stacks the head and every chain entry on one point; the layout loop in Init then spreads
        /// them out.
        /// </summary>
        public void MoveAll(Vector3 pos)
        {
            _Head.Body.Position = pos;
            _tail.Body.Position = pos;
            for (int i = 0; i < _bodyParts.Count; i++)
            {
                _bodyParts[i].Body.Position = pos;
            }
        }

        /// <summary>
        /// Removes the robot, then every chain entry, including any bends still in the chain, then
        /// the tail and the head.
        /// </summary>
        public override void Remove()
        {
            base.Remove();

            for (int i = 0; i < _bodyParts.Count; i++)
            {
                for (int j = 0; j < 4; j++)
                {

                    _bodyParts[i].Remove();
                }
            }
            if (_tail != null)
                _tail.Remove();
            if (_Head != null)
                _Head.Remove();
        }

        /// <summary>
        /// Only PreviousLookDir is reset; the chain, the patterns and the activation state are left
        /// as they are.
        /// </summary>
        public void Reset()
        {
            PreviousLookDir = Vector3.Left;
        }

        /// <summary>
        /// Starts the first pattern at the speed factor and enables the per-tick step in Update;
        /// without any pattern the snake stays inactive.
        /// </summary>
        public override void Activate(object sender)
        {
            if (_actionPattern != null)
            {
                _actionPattern.Start(_speedFactor);
                _activated = true;
            }
        }

    }
}
