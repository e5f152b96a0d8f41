/*
 * Positions and aims a 2.5D game camera each frame and rebuilds its view matrix, projection matrix
 * and bounding frustum. Update first drops tracked robots whose Life is exactly zero. It then
 * branches on the camera mode: Scope follows the average position of the tracked robots, Automatic
 * scrolls along a direction inside MinPos/MaxPos, Halting combines following (without vertical
 * follow) with scrolling, Custom eases toward a set position and angles, and Manual uses free-look
 * yaw and pitch. The SetParams methods install new camera parameters and then call Update with a
 * fresh GameTime, so the matrices are rebuilt at once while the time-scaled easing steps move
 * nothing. Switch names are resolved to IActivatable game components, which are fired when
 * scrolling starts or reaches a bound.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MM25DContentLibBase;
using System.Diagnostics;

namespace MM25D
{
    /// <summary>
    /// Update returns at once when Enabled is false, so a disabled camera keeps its last view,
    /// projection and frustum.
    /// </summary>
    public class Camera : GameComponent
    {
        /// <summary>
        /// List.Remove drops only the first matching entry and does nothing if the robot is not
        /// tracked.
        /// </summary>
        public void RemoveRobot(Robot r)
        {
            _robots.Remove(r);
        }

        /// <summary>
        /// Duplicates are allowed, and a robot added twice counts twice in the follow average,
        /// pulling the camera toward it.
        /// </summary>
        public void AddRobot(Robot r)
        {
            _robots.Add(r);
        }
        /// <summary>
        /// Set from every SetParams call. When true, SetParams also switches the camera to the
        /// incoming parameters' Mode, which otherwise stays unchanged.
        /// </summary>
        private bool overwriteAutomaticScroll = false;
        /// <summary>
        /// Countdown in seconds that must run out before the camera zooms back in. It restarts at 2
        /// s whenever the target zoom is above the current zoom. At 60 frames per second that is
        /// about 120 frames of a steady or lower target before zooming in begins.
        /// </summary>
        private float zoomindelay = zoomindelaytime;
        private const float zoomindelaytime = 2f;

        // The camera's view matrix.
        private Matrix _view;
        // The camera's projection matrix.
        private Matrix _projection;
        // The camera's bounding frustum, which describes what is visible to the
        // camera's viewpoint.
        private BoundingFrustum _boundingFrustum;
        /// <summary>
        /// Point the smoothed position eases toward. The follow paths clamp it into MinPos/MaxPos.
        /// </summary>
        private Vector3 _targetposition;
        /// <summary>
        /// Names looked up among the game components. The matching activatables are fired once: the
        /// start switch on the first moving frame of an automatic scroll, and the end switch when
        /// that scroll hits a bound.
        /// </summary>
        private string _cameraSwitch;
        private string _cameraSwitchEnd;
        private IActivatable _camSwitchAct;
        private IActivatable _camSwitchActEnd;
        // Camera parameters.
        private CameraScopeParameters _params = new CameraScopeParameters();
        /// <summary>
        /// In Scope, Automatic and Halting this is the look-at point, and the eye sits _zoom units
        /// behind it. In Custom the eye is offset from it by _zoom along +Z.
        /// </summary>
        private Vector3 _position = new Vector3(0, 0, 10);
        /// <summary>
        /// Derived eye or look point written by UpdateView and UpdateCustomView.
        /// </summary>
        private Vector3 _transformedPosition = new Vector3(0, 0, 10);
        private Vector3 _angles = new Vector3(0, 0, 0);
        private Vector3 _targetangles = new Vector3(0, 0, 0);
        /// <summary>
        /// Distance between the eye and _position in UpdateView. A larger value pulls the camera
        /// back.
        /// </summary>
        private float _zoom = 24f ;
        private float _targetzoom = 24f;

        private int widthOver2;
        private int heightOver2;

        private List<Robot> _robots = new List<Robot>();
        
        /// <summary>
        /// Field of view, in radians.
        /// </summary>
        private float fieldOfView = MathHelper.ToRadians(45f);
        
        /// <summary>
        /// Aspect ratio (16:9).
        /// </summary>
        private const float aspectRatio = 16f / 9.0f;

        /// <summary>
        /// Near plane of the frustum.  Naturally, this is the distance that the near
        /// plane resides from the camera's location.
        /// </summary>
        private const float nearPlaneDistance = 10f;
        
        /// <summary>
        /// Far plane of the frustum.  Naturally, this is the distance that the far
        /// plane resides from the camera's location.
        /// </summary>
        private float farPlaneDistance = 2100f;

        /// <summary>
        /// If the automatic scrolling of the camera has been stopped
        /// </summary>
        private bool _automaticScrollStopped = false;
        /// <summary>
        /// Milliseconds accumulated since the scroll delay was last restarted by SetParams.
        /// </summary>
        private float _elapsedScroll = 0;

        /// <summary>
        /// The camera starts in Manual, so only the free-look fields below drive the view until
        /// parameters are set.
        /// </summary>
        private CameraMode _cameraMode = CameraMode.Manual;
        /// <summary>
        /// The direction in which the camera will be moving when its CameraMode set to Automatic
        /// </summary>
        private Vector3 _AutomaticScrollDirection = Vector3.Right;
        /// <summary>
        /// The speed with which the camera will be moving when its CameraMode set to Automatic
        /// </summary>
        private float _AutomaticScrollSpeed = 1f;
        /// <summary>
        /// Free-look state used only by Manual mode. The eye is cameraPosition, yaw is a Y rotation
        /// starting at Pi/2, and pitch is an X rotation starting at -Pi/10 (-18°). moveSpeed scales
        /// each manual move.
        /// </summary>
        public Vector3 cameraPosition;
        public float leftrightRot = MathHelper.PiOver2;
        public float updownRot = -MathHelper.Pi / 10.0f;
        public float rotationSpeed = 0.9f;
        public float moveSpeed = 3.0f;


        /// <summary>
        /// The projection is built here so Projection is valid before the first Update. View and
        /// BoundingFrustum stay at their defaults until Update runs.
        /// </summary>
        public Camera(Game game)
            : base(game)
        {
            // Integer division, so an odd client width or height drops the half pixel.
            widthOver2 = game.Window.ClientBounds.Width / 2;
            heightOver2 = game.Window.ClientBounds.Height / 2;
            UpdateProjection();
        }

        #region Properties

        /// <summary>
        /// Gets the camera's view matrix.
        /// </summary>
        public Matrix View { get { return _view; } }
        
        /// <summary>
        /// Gets or sets the camera's projection matrix.
        /// </summary>
        public Matrix Projection { get { return _projection; } set { _projection = value; } }

        /// <summary>
        /// Gets the camera's view/projection matrix.
        /// </summary>
        public Matrix ViewProjection { get { return _view * _projection; } }

        /// <summary>
        /// Gets or sets the camera's absolute position.
        /// </summary>
        public Vector3 AbsolutePosition { get { return _position; } set { _position = value; } }

        /// <summary>
        /// Gets or sets the camera's absolute orientation.
        /// </summary>
        public Vector3 AbsoluteAngle { get { return _angles; } set { _angles = value; } }

        /// <summary>
        /// Gets the position that the camera is pointing to.
        /// </summary>
        public Vector3 TransformedPosition { get { return _transformedPosition; } }

        /// <summary>
        /// Gets the right direction for the given robot, according to its ignored axis
        /// and whether its movement is inverted.
        /// </summary>
        public Vector3 Right(Robot r)
        {
            // When Z is the ignored axis, movement runs along X and right is +X, or -X if
            // inverted. Otherwise movement runs along Z and right is -Z, or +Z if inverted.
            if (r.CurrentIgnoredAxisISZ())
                if (r.InvertMovement())
                    return new Vector3(-1, 0, 0);
                else
                    return new Vector3(1, 0, 0);
            else
                if (r.InvertMovement())
                    return new Vector3(0, 0, 1);
                else
                    return new Vector3(0, 0, -1);
        }

        /// <summary>
        /// Gets/Sets the field of view.
        /// </summary>
        public float FieldOfView { get { return fieldOfView; } set { fieldOfView = value; UpdateProjection(); } }
        /// <summary>
        /// Gets the camera's aspect ratio.
        /// </summary>
        public float AspectRatio { get { return aspectRatio; } }
        /// <summary>
        /// Gets the near plane distance.
        /// </summary>
        public float NearPlaneDistance { get { return nearPlaneDistance; } }
        /// <summary>
        /// Gets/Sets the far plane distance.
        /// </summary>
        public float FarPlaneDistance { get { return farPlaneDistance; } set { farPlaneDistance = value; } }
        
        /// <summary>
        /// Gets the camera's bounding frustum, which describes its viewable area.
        /// </summary>
        public BoundingFrustum BoundingFrustum { get { return _boundingFrustum; } }

        /// <summary>
        /// Gets/Sets the camera's zoom factor, which is an offset from the current
        /// camera position to its current look at position.
        /// </summary>
        public float Zoom { get { return _zoom; } set { _zoom = value; } }
        /// <summary>
        /// Gets the target zoom of the camers
        /// </summary>
        public float TargetZoom { get { return _targetzoom; } }
        /// <summary>
        /// Gets/Sets the camera's orientation.
        /// </summary>
        public Vector3 Angles { get { return _angles; } set { _angles = value; } }
        /// <summary>
        /// Gets/Sets the camera's target orientation.
        /// </summary>
        public Vector3 TargetAngles { get { return _targetangles; } set { _targetangles = value; } }
        /// <summary>
        /// Gets/Sets the camera's target position.
        /// </summary>
        public Vector3 TargetPosition { get { return _targetposition; } set { _targetposition = value; } }


        /// <summary>
        /// Gets the camera's update mode.
        /// </summary>
        public CameraMode Mode
        {
            get { return _cameraMode; }
            set
            {
                // Scope can only be entered from Manual, and a request from any other mode is
                // ignored. UpdateAutomaticScrollCamera and the SetParams methods write _cameraMode
                // directly, so they are not bound by this rule.
                if (value == CameraMode.Scope && _cameraMode != CameraMode.Manual)
                    return;
                // On a real mode change the angles snap to their target, so the new mode does not
                // start with a leftover rotation ease.
                if (_cameraMode != value)
                    Angles = TargetAngles;
                _cameraMode = value;
                // The stopped flag is cleared even when the same mode is set again.
                AutomaticScrollStopped = false;
                // The manual eye starts at the current _position rather than at its last free-look
                // spot.
                if (_cameraMode == CameraMode.Manual)
                    cameraPosition = _position;
            }
        }

        public Vector3 AutomaticScrollDirection { get { return _AutomaticScrollDirection; } set { _AutomaticScrollDirection = value; } }
        public float AutomaticScrollSpeed { get { return _AutomaticScrollSpeed; } set { _AutomaticScrollSpeed = value; } }
        public bool AutomaticScrollStopped { get { return _automaticScrollStopped; } set { _automaticScrollStopped = value; } }

        /// <summary>
        /// A null name returns before the search and leaves the previously resolved activatable in
        /// place. If no component's UniqueName matches exactly, the old activatable is kept as
        /// well.
        /// </summary>
        public string CameraSwitch
        {
            get { return _cameraSwitch; }
            set
            {
                _cameraSwitch = value;
                if (_cameraSwitch == null)
                    return;
                // Only the first matching component is taken, because the loop breaks on a hit.
                foreach (GameComponent gc in MM25DGame.Instance.Components)
                    if (gc is IActivatable)
                    {
                        IActivatable ia = (IActivatable)gc;
                        if (_cameraSwitch.Equals(ia.UniqueName))
                        {
                             _camSwitchAct = gc as IActivatable;
                            break;
                        }
                    }
            }
        }

        /// <summary>
        /// Resolved the same way as CameraSwitch, with the same behaviour on null or no match.
        /// </summary>
        public string CameraSwitchEnd
        {
            get { return this._cameraSwitchEnd; }
            set
            {
                _cameraSwitchEnd = value;
                if (_cameraSwitchEnd == null)
                    return;
                foreach (GameComponent gc in MM25DGame.Instance.Components)
                    if (gc is IActivatable)
                    {
                        IActivatable ia = (IActivatable)gc;
                        if (_cameraSwitchEnd.Equals(ia.UniqueName))
                        {
                            _camSwitchActEnd = gc as IActivatable;
                            break;
                        }
                    }
            }
        }

        /// <summary>
        /// The setter stores the given object itself, while SetParams and SetParamsInstantly store
        /// a clone.
        /// </summary>
        public CameraScopeParameters Params { get { return _params; } set { _params = value; } }

        /// <summary>
        /// Identical to AddRobot.
        /// </summary>
        public void RegisterRobot(Robot robot)
        {
            _robots.Add(robot);
        }

        /// <summary>
        /// Only the tracked robots are cleared. Position, zoom, mode and parameters are left as
        /// they are.
        /// </summary>
        public void Reset()
        {
            _robots.Clear();
        }

        #endregion

        public override void Update(GameTime gameTime)
        {
            if (!Enabled) return;

            // After a RemoveAt, i is stepped back so the robot that shifted into slot i is checked
            // too. For example, with [A(0), B(0), C], A is removed, i returns to 0, and B is
            // removed next.
            for (int i = 0; i < _robots.Count; i++)
                if (_robots[i].Life == 0)
                {
                    _robots.RemoveAt(i);
                    i--;
                }

            //The camera is moved according to the CameraMode type
            switch (_cameraMode)
            {
                case CameraMode.Scope:
                    // UpdateFollowPlayer only moves _position, _zoom and _angles. UpdateView then
                    // turns them into the view matrix.
                    UpdateFollowPlayer(gameTime);
                    UpdateView();
                    break;
                case CameraMode.Custom:
                    // Custom mode uses its own view builder, which places the eye differently from
                    // UpdateView.
                    UpdateCustomCamera(gameTime);
                    UpdateCustomView();
                    break;
                case CameraMode.Manual:
                    // Manual builds _view from the free-look fields directly and ignores
                    // _position, _zoom and _angles.
                    UpdateManualView(gameTime);
                    break;
                case CameraMode.Automatic:
                    UpdateAutomaticScrollCamera(gameTime);
                    UpdateView();
                    break;
                case CameraMode.Halting:
                    // Halting keeps the follow result on X and Z but restores Y, so there is no
                    // vertical follow. The scroll step then moves the camera along the scroll
                    // direction.
                    float tempY = _position.Y;
                    UpdateFollowPlayer(gameTime);
                    _position = new Vector3(_position.X, tempY, _position.Z);
                    UpdateAutomaticScrollCamera(gameTime);
                    
                    UpdateView();
                    break;
            }
            // Rebuilt every frame, so a new FarPlaneDistance takes effect here and any matrix
            // assigned through Projection is overwritten.
            UpdateProjection();

            // Update bounding frustum with the new values.
            _boundingFrustum = new BoundingFrustum(_view * _projection);
        }

        /// <summary>
        /// Changes the current parameter object in place and leaves every other field of it as it
        /// was.
        /// </summary>
        public void SetParamsMinMaxPos(Vector3 minpos, Vector3 maxpos)
        {
            _params.MinPos = minpos;
            _params.MaxPos = maxpos;
        }

        #region Update Methods

        /// <summary>
        /// The end switch fires only while the game's main camera is in Automatic mode. It is
        /// cleared either way, so it fires at most once per assignment even if several axes stop
        /// the scroll in the same frame.
        /// </summary>
        private void stopAutomaticScroll()
        {
            AutomaticScrollStopped = true;
            if (_camSwitchActEnd != null && MM25DGame.Instance.Camera.Mode == CameraMode.Automatic)
                _camSwitchActEnd.DoActivate(this);
            _camSwitchActEnd = null;
        }

        /// <summary>
        /// elapsedtime is in seconds, since a tick is 100 ns. _elapsedScroll adds the Milliseconds
        /// component of the frame time, which matches the full frame time for frames shorter than
        /// one second.
        /// </summary>
        private void UpdateAutomaticScrollCamera(GameTime gameTime)
        {
            //Obtains the elapsedtime
            double elapsedtime = gameTime.ElapsedGameTime.Ticks / 10000000.0;

            _elapsedScroll += gameTime.ElapsedGameTime.Milliseconds;

            // Nothing moves until the accumulated milliseconds exceed DelayAutoScroll. Being
            // exactly equal still waits.
            if (_elapsedScroll <= _params.DelayAutoScroll)
                return;

            // For example, direction (1,0,0), speed 30 and a 0.5 s frame move the camera 15 units
            // along X.
            _position += _AutomaticScrollDirection * _AutomaticScrollSpeed * (float)elapsedtime;
            // The clamped result is held back until the end. The bound checks below use the
            // unclamped position, so crossing MaxPos or MinPos is detected before clamping hides
            // it.
            Vector3 finalposition = Vector3.Clamp(_position, _params.MinPos, _params.MaxPos);
            // The start switch fires on the first frame that actually moves and is then cleared.
            if (_camSwitchAct != null)
                _camSwitchAct.DoActivate(this);
            _camSwitchAct = null;

            // Cleared on every moving frame, so the X check always runs. stopAutomaticScroll sets
            // the flag again when a bound is reached.
            AutomaticScrollStopped = false;

            if (!AutomaticScrollStopped && _AutomaticScrollDirection.X != 0)
            {
                // Only axes with a nonzero direction component are checked, each against the bound
                // it is heading toward. Example: X direction 1 stops once position.X ≥ MaxPos.X.
                if (_AutomaticScrollDirection.X > 0 && _position.X >= _params.MaxPos.X)
                    stopAutomaticScroll();
                if (_AutomaticScrollDirection.X < 0 && _position.X <= _params.MinPos.X)
                    stopAutomaticScroll();
            }
            if (_AutomaticScrollDirection.Y != 0)
            {
                if (_AutomaticScrollDirection.Y > 0 && _position.Y >= _params.MaxPos.Y)
                    stopAutomaticScroll();
                if (_AutomaticScrollDirection.Y < 0 && _position.Y <= _params.MinPos.Y)
                    stopAutomaticScroll();
            }
            if (_AutomaticScrollDirection.Z != 0)
            {
                if (_AutomaticScrollDirection.Z > 0 && _position.Z >= _params.MaxPos.Z)
                    stopAutomaticScroll();
                if (_AutomaticScrollDirection.Z < 0 && _position.Z <= _params.MinPos.Z)
                    stopAutomaticScroll();
            } if (_AutomaticScrollDirection == Vector3.Zero)
            {
                // A zero scroll direction ends the scroll at once. The mode is written directly to
                // Scope, so the angles are not snapped and the stopped flag stays true.
                stopAutomaticScroll();
                _cameraMode = CameraMode.Scope;
            }

            // The position is clamped after the checks, so the camera ends at the bound rather
            // than past it.
            _position = finalposition;
        }

        /// <summary>
        /// Only in Automatic mode: the position is clamped into bounds and any pending start switch
        /// is fired. The position is not advanced.
        /// </summary>
        public void SpeedUpAutomaticScrollCamera()
        {
            if (_cameraMode == CameraMode.Automatic)
            {
                _position = Vector3.Clamp(_position, _params.MinPos, _params.MaxPos);
                if (_camSwitchAct != null)
                    _camSwitchAct.DoActivate(this);
                _camSwitchAct = null;
            }
        }
        /// <summary>
        /// Each frame the position closes a share of the remaining gap equal to elapsed seconds
        /// times 1. A 10-unit gap and a 0.1 s frame move the camera 1 unit, leaving 9.
        /// </summary>
        private void UpdateCustomCamera(GameTime gameTime)
        {
            //Obtains the elapsedtime
            double elapsedtime = gameTime.ElapsedGameTime.Ticks / 10000000.0;

            //Stablishes the camera's position to a custom one
            Vector3 lerpPos = _position - _targetposition;
            // The step is scaled by frame time, so a zero-length GameTime leaves the position
            // unchanged.
            lerpPos *= (float)elapsedtime * 1.0f;
            _position -= lerpPos;

            //Lerps the camera angles (rotation)
            Vector3 lerpAngles = _targetangles - _angles;
            // The angles ease toward their target at the same rate as the position.
            lerpAngles *= (float)elapsedtime * 1f;

            _angles += lerpAngles;
        }
        
        /// <summary>
        /// The input is rotated by pitch and then yaw, so it moves relative to where the free-look
        /// camera faces. For example, (0,0,-1) moves moveSpeed units along the view direction.
        /// </summary>
        public void AddToCameraPositionManual(Vector3 vectorToAdd)
        {
            Matrix cameraRotation = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot);
            Vector3 rotatedVector = Vector3.Transform(vectorToAdd, cameraRotation);
            cameraPosition += moveSpeed * rotatedVector;
        }
        
        /// <summary>
        /// The default forward direction (0,0,-1) and the up vector are both rotated by pitch and
        /// yaw. Rotating the up vector keeps the view tilted with the pitch. No frame-time factor
        /// is used.
        /// </summary>
        private void UpdateManualView(GameTime gameTime)
        {
            // Calculate the rotation matrix for the camera.
            Matrix cameraRotation = Matrix.CreateRotationX(updownRot) * Matrix.CreateRotationY(leftrightRot);

            // Calculate the camera's current position. each frame.
            Vector3 cameraOriginalTarget = new Vector3(0, 0, -1);
            Vector3 cameraRotatedTarget =
                            Vector3.Transform(cameraOriginalTarget, cameraRotation);
            Vector3 cameraFinalTarget = cameraPosition + cameraRotatedTarget;

            Vector3 cameraOriginalUpVector = new Vector3(0, 1, 0);
            Vector3 cameraRotatedUpVector =
                            Vector3.Transform(cameraOriginalUpVector, cameraRotation);


            _view = Matrix.CreateLookAt(cameraPosition, cameraFinalTarget, cameraRotatedUpVector);
        }

        /// <summary>
        /// Raises the lower X bound to the current X, so later target positions cannot be clamped
        /// back below it. The Y and Z bounds stay as they were.
        /// </summary>
        public void LockCamera()
        {
            _params.MinPos.X = _position.X;
        }
        
        /// <summary>
        /// Eases toward a given point the same way UpdateFollowPlayer eases toward the robot
        /// average. maxvel stays 0, so the target zoom works out to 0 and the clamp turns it into
        /// MinZoom.
        /// </summary>
        public void UpdateMeshPosition(Vector3 position, GameTime gameTime)
        {
            double elapsedtime = gameTime.ElapsedGameTime.Ticks / 10000000.0;

            Debug.Assert(float.IsNaN(_position.X) == false);
            Debug.Assert(float.IsNaN(_position.Y) == false);
            Debug.Assert(float.IsNaN(_position.Z) == false);

            Vector3 pos = Vector3.Zero;

            pos = position;

            float maxvel = 0;

            // The target sits Offset units above the given point along +Y.
            _targetposition = pos + Vector3.Up * _params.Offset;

            _targetposition.X = MathHelper.Clamp(_targetposition.X, _params.MinPos.X, _params.MaxPos.X);
            _targetposition.Y = MathHelper.Clamp(_targetposition.Y, _params.MinPos.Y, _params.MaxPos.Y);
            _targetposition.Z = MathHelper.Clamp(_targetposition.Z, _params.MinPos.Z, _params.MaxPos.Z);

            Debug.Assert(float.IsNaN(_position.X) == false);
            Debug.Assert(float.IsNaN(_position.Y) == false);
            Debug.Assert(float.IsNaN(_position.Z) == false);

            // Smooth move
            Vector3 lerpPos = _position - _targetposition;
            // The position closes five times the frame time of the gap. A 10-unit gap at 1/60 s
            // moves the camera about 0.83 units.
            lerpPos *= (float)elapsedtime * 5.0f;

            _position -= lerpPos;

            int earlyDistance = 200;

            if (maxvel > earlyDistance)
            {
                _targetzoom = (_params.MinZoom + maxvel - earlyDistance) * 2;
            }
            else
            {
                _targetzoom = _params.MinZoom;
            }

            // This assignment decides the target zoom, and the branch above has no effect on the
            // result.
            _targetzoom = maxvel  * 2;

            _targetzoom *= 2;

            _targetzoom = MathHelper.Clamp(_targetzoom, _params.MinZoom, _params.MaxZoom);

            float lerpZoom = _targetzoom - _zoom;
            // Zooming out follows at once at 2× frame time and restarts the delay. Zooming in only
            // begins once the delay has run down, then eases at 0.75× frame time. For a gap of 20
            // at 1/60 s, zoom out moves about 0.67 units.
            if (lerpZoom > 0)
            {
                zoomindelay = zoomindelaytime;
                lerpZoom *= (float)elapsedtime * 2;
                _zoom += lerpZoom;
            }
            else
            {
                zoomindelay -= (float)elapsedtime;
                if (zoomindelay <= 0)
                {
                    zoomindelay = 0f;
                    lerpZoom *= (float)elapsedtime * 0.75f;
                    _zoom += lerpZoom;
                }
            }

            //Lerps the camera angles (rotation)
            Vector3 lerpAngles = _targetangles - _angles;
            // Angles ease toward their target at 1× frame time, independent of zoom.
            lerpAngles *= (float)elapsedtime * 1f;

            _angles += lerpAngles;

            Debug.Assert(float.IsNaN(_position.X) == false);
            Debug.Assert(float.IsNaN(_position.Y) == false);
            Debug.Assert(float.IsNaN(_position.Z) == false);
        }

        /// <summary>
        /// Averages the positions of the tracked robots, measures how far the farthest one is from
        /// that average, and eases the position, zoom and angles toward targets built from those
        /// two values.
        /// </summary>
        private void UpdateFollowPlayer(GameTime gameTime)
        {
            //Obtains the elapsedtime
            double elapsedtime = gameTime.ElapsedGameTime.Ticks / 10000000.0;

            Debug.Assert(float.IsNaN(_position.X) == false);
            Debug.Assert(float.IsNaN(_position.Y) == false);
            Debug.Assert(float.IsNaN(_position.Z) == false);
            

            Vector3 pos = Vector3.Zero;

            int count = 0;

            foreach (Robot robot in _robots)
            {
                bool shouldignore = false;

                foreach (Player player in MM25DGame.Instance.Players)
                {
                    // On the stage named "Wily4", a ProtoMan player robot in the
                    // TeleportTeleporter state ends the whole method early. Position, zoom and
                    // angles then stay where they were this frame.
                    if (player.Robot != null && player.Robot.Equals(robot) && player.Robot is ProtoMan && (player.Robot as ProtoMan).State == EnemyStates.TeleportTeleporter
                        && StageScreen.Instance != null && StageScreen.Instance.GetStageName().Equals("Wily4"))
                        return;
                    // On "Wily4", a ProtoMan robot that belongs to a player with a non-null
                    // Control is left out of the average.
                    if (player.Robot != null && player.Robot.Equals(robot) && player.Robot is ProtoMan && player.Control != null
                        && StageScreen.Instance != null && StageScreen.Instance.GetStageName().Equals("Wily4"))
                    { 
                        shouldignore = true;
                        break;
                    }
                }
                if (shouldignore)
                    continue;
                pos.X += robot.Sprite.Body.Position.X;
                // For ProtoMan, the Y that counts depends on state: the Y from
                // TornadoPlatformInitialTouch on a tornado platform, or the body Y plus half of
                // NewBody's height while sliding.
                if (robot is ProtoMan && (robot as ProtoMan).State == EnemyStates.TornadoPlatform)
                    pos.Y += (robot as ProtoMan).TornadoPlatformInitialTouch().Y;
                else if (robot is ProtoMan && (robot as ProtoMan).State == EnemyStates.Sliding)
                    pos.Y += robot.Sprite.Body.Position.Y + (robot as ProtoMan).NewBody.Body.Height / 2;
                else
                    pos.Y += robot.Sprite.Body.Position.Y;
                pos.Z += robot.Sprite.Body.Position.Z;
                count++;
            }

            // With no counted robots the target stays at the current position. Otherwise the sum
            // is divided by the count, so robots at X 0 and 100 give an average X of 50.
            if (count == 0)
                pos = _position;
            else
                pos = pos / count;

            // Despite the name, this holds the largest distance from the average to a counted
            // robot.
            float maxvel = 0;

            foreach (Robot robot in _robots)
            {
                bool shouldignore = false;
                foreach (Player player in MM25DGame.Instance.Players)
                {
                    // The ignore rule here is broader than above: on "Wily4", any player robot
                    // with a Control is skipped, not only ProtoMan. Distances use the raw body
                    // position, without the ProtoMan Y adjustments.
                    if (player.Robot != null && player.Robot.Equals(robot) && player.Control != null
                        && StageScreen.Instance != null && StageScreen.Instance.GetStageName().Equals("Wily4"))
                    {
                        shouldignore = true;
                        break;
                    }
                }
                if (!shouldignore)
                {
                    // Store the maximum value of x to give enough zoom to see all robots.
                    Vector3 checkvel = (pos - robot.Sprite.Body.Position);
                    maxvel = MathHelper.Max(maxvel, checkvel.Length());
                }
            }

            // The target sits Offset units above the average along +Y, then each axis is clamped
            // to its bounds.
            _targetposition = pos  + Vector3.Up * _params.Offset;

            _targetposition.X = MathHelper.Clamp(_targetposition.X, _params.MinPos.X, _params.MaxPos.X);
            _targetposition.Y = MathHelper.Clamp(_targetposition.Y, _params.MinPos.Y, _params.MaxPos.Y);
            _targetposition.Z = MathHelper.Clamp(_targetposition.Z, _params.MinPos.Z, _params.MaxPos.Z);

            Debug.Assert(float.IsNaN(_position.X) == false);
            Debug.Assert(float.IsNaN(_position.Y) == false);
            Debug.Assert(float.IsNaN(_position.Z) == false);

            // Smooth move
            Vector3 lerpPos = _position - _targetposition;
            // Same easing as UpdateMeshPosition: five times the frame time of the gap is closed
            // each frame.
            lerpPos *= (float)elapsedtime * 5.0f;

            _position -= lerpPos;

            int earlyDistance = 200;

            if (maxvel > earlyDistance)
            {
                _targetzoom = (_params.MinZoom + maxvel - earlyDistance) * 2;
            }
            else
            {
                _targetzoom = _params.MinZoom;
            }

            // This value overrides the branch above. Two robots 100 apart on X give maxvel 50, so
            // the target zoom is 50 × 2 × 2 = 200 before clamping into [MinZoom, MaxZoom].
            _targetzoom = maxvel * 2;

            _targetzoom *= 2;

            _targetzoom = MathHelper.Clamp(_targetzoom, _params.MinZoom, _params.MaxZoom);

            // Zooming out is immediate. Zooming in waits for the delay to run down, then eases at
            // 0.75× frame time.
            float lerpZoom = _targetzoom - _zoom;
            if (lerpZoom > 0)
            {
                zoomindelay = zoomindelaytime;
                lerpZoom *= (float)elapsedtime * 2;
                _zoom += lerpZoom;
            }
            else
            {
                zoomindelay -= (float)elapsedtime;
                if (zoomindelay <= 0)
                {
                    zoomindelay = 0f;
                    lerpZoom *= (float)elapsedtime * 0.75f;
                    _zoom += lerpZoom;
                }
            }

            //Lerps the camera angles (rotation)
            Vector3 lerpAngles = _targetangles - _angles;
            // Angles ease at 1× frame time toward the target set by SetParams or
            // SetParamsInstantly.
            lerpAngles *= (float)elapsedtime * 1f;

            _angles += lerpAngles;

            Debug.Assert(float.IsNaN(_position.X) == false);
            Debug.Assert(float.IsNaN(_position.Y) == false);
            Debug.Assert(float.IsNaN(_position.Z) == false);
        }

        /// <summary>
        /// The eye is the look-at point plus (0,0,_zoom) rotated by X, then Y, then Z. With zero
        /// angles, zoom 24 and position (5,0,0), the eye is at (5,0,24) looking down -Z. The up
        /// vector stays world +Y.
        /// </summary>
        public void UpdateView()
        {
            Matrix rotation = Matrix.CreateRotationX(_angles.X) * Matrix.CreateRotationY(_angles.Y) * Matrix.CreateRotationZ(_angles.Z);

            // Translate the zoom vector according to the rotation
            Vector3 zoombytransform = Vector3.Transform(Vector3.Backward * _zoom, rotation);

            // Finish translating the view (so that it is infront of the camera)
            _transformedPosition = zoombytransform + _position;

            // Calculate the up vector for the Matrix.LookAt function later...
            Vector3 camUp = Vector3.Transform(Vector3.Up, Matrix.Identity);

            // Update the view matrix
            _view = Matrix.CreateLookAt(_transformedPosition, _position, camUp);
        }

        /// <summary>
        /// The look point is one unit along the rotated forward direction from _position. The eye
        /// sits at _position plus _zoom on Z and is not rotated, so the angles only turn the look
        /// direction.
        /// </summary>
        private void UpdateCustomView()
        {
            Matrix rotation = Matrix.CreateRotationX(_angles.X) * Matrix.CreateRotationY(_angles.Y) * Matrix.CreateRotationZ(_angles.Z);

            // Determine which way the camera is facing (the Z Axis)
            Vector3 cameraforward = Vector3.Transform(Vector3.Forward, rotation);

            // Finish translating the view (so that it is infront of the camera)
            _transformedPosition = cameraforward + _position;

            // Calculate the up vector for the Matrix.LookAt function later...
            Vector3 camUp = Vector3.Transform(Vector3.Up, Matrix.Identity);

            // Update the view matrix
            _view = Matrix.CreateLookAt(_position + new Vector3(0, 0, _zoom), _transformedPosition, camUp);
        }

        /// <summary>
        /// The aspect ratio is fixed at 16:9 whatever the window size. The near and far planes are
        /// 10 and 2100 unless FarPlaneDistance is changed.
        /// </summary>
        private void UpdateProjection()
        {
            _projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance);
        }

        #endregion

        /// <summary>
        /// Snaps zoom, position and angles at once, with angles converted from degrees, and enters
        /// Scope without the Mode setter's Manual-only rule. The switch names are taken from the
        /// current _params, not from param.
        /// </summary>
        public void SetParamsInstantly(CameraSetupParameters param)
        {
            _zoom = _targetzoom = param.Zoom;
            _position = _targetposition = param.Position;
            _angles = Vector3.Zero;
            _targetangles = new Vector3(MathHelper.ToRadians(param.TargetAngle.X), MathHelper.ToRadians(param.TargetAngle.Y), MathHelper.ToRadians(param.TargetAngle.Z));
            _angles = _targetangles;
            CameraSwitch = _params.CameraSwitch;
            CameraSwitchEnd = _params.CameraSwitchEnd;
            zoomindelay = zoomindelaytime;
            _cameraMode = CameraMode.Scope;
            // A new GameTime has zero elapsed time, so the easing steps leave the snapped values
            // alone while the view and frustum are rebuilt.
            Update(new GameTime());
        }

        /// <summary>
        /// Like the Scope version, except the camera enters Custom mode, so it then eases toward
        /// param.Position.
        /// </summary>
        public void SetCustomParamsInstantly(CameraSetupParameters param)
        {
            _zoom = _targetzoom = param.Zoom;
            _position = _targetposition = param.Position;
            _angles = Vector3.Zero;
            _targetangles = new Vector3(MathHelper.ToRadians(param.TargetAngle.X), MathHelper.ToRadians(param.TargetAngle.Y), MathHelper.ToRadians(param.TargetAngle.Z));
            _angles = _targetangles;
            CameraSwitch = _params.CameraSwitch;
            CameraSwitchEnd = _params.CameraSwitchEnd;
            zoomindelay = zoomindelaytime;
            _cameraMode = CameraMode.Custom;
            _targetposition = param.Position;
            Update(new GameTime());
        }

        /// <summary>
        /// Does nothing if the current parameters already have the same Name. Otherwise a clone is
        /// stored, so later changes to the caller's object do not reach the camera.
        /// </summary>
        public void SetParamsInstantly(CameraScopeParameters param)
        {
            if (this._params.Name.Equals(param.Name))
                return;
            _params = param.Clone();
            _zoom = _targetzoom = param.startZoom;
            _position = _targetposition = param.startPos;
            _angles = Vector3.Zero;
            CameraSwitch = _params.CameraSwitch;
            CameraSwitchEnd = _params.CameraSwitchEnd;
            _targetangles = new Vector3(MathHelper.ToRadians(param.TargetAngle.X), MathHelper.ToRadians(param.TargetAngle.Y), MathHelper.ToRadians(param.TargetAngle.Z));
            _angles = _targetangles;
            zoomindelay = zoomindelaytime;
            // The mode comes straight from the parameters and bypasses the Mode setter.
            _cameraMode = param.Mode;
            Update(new GameTime());
        }
        /// <summary>
        /// Applies the parameters only if they override automatic scroll, if the current parameters
        /// are Halting, or if the camera is not in Halting mode. For example, while halting under
        /// non-Halting parameters, a non-overriding set is skipped, but the camera is still
        /// updated.
        /// </summary>
        public void SetParams(CameraScopeParameters Params)
        {
            overwriteAutomaticScroll = Params.OverrideAutomaticScroll;
            if (overwriteAutomaticScroll || this._params.Mode == CameraMode.Halting || this._cameraMode != CameraMode.Halting)
            {
                // A zero delay lets a pending zoom-in start on the next follow frame, unless the
                // target zoom is higher and restarts it.
                zoomindelay = 0;
                AutomaticScrollSpeed = Params.Speed;
                // Entering "CameraTowerLock" from differently named parameters snaps Y and Z to
                // the new minimum, holds the target at that spot and zooms straight out to
                // MaxZoom.
                if (Params.Name.Equals("CameraTowerLock") && !_params.Name.Equals(Params.Name))
                {
                    _position.Y = Params.MinPos.Y;
                    _position.Z = Params.MinPos.Z;
                    TargetPosition = _position;
                    zoomindelay = zoomindelaytime;
                    Zoom =  Params.MaxZoom;
                }
                    
                
                _params = Params.Clone();
                // Angles are retargeted only when ConsiderRotation is set. Otherwise the previous
                // target angles stay.
                if (Params.ConsiderRotation)
                    TargetAngles = new Vector3(MathHelper.ToRadians(_params.TargetAngle.X), MathHelper.ToRadians(_params.TargetAngle.Y), MathHelper.ToRadians(_params.TargetAngle.Z));
                AutomaticScrollDirection = Params.AutomaticScrollDir;

                // A null switch name clears the pending activatable. A non-null name is resolved
                // again, and the old one is kept if nothing matches.
                if (_params.CameraSwitch != null)
                    CameraSwitch = _params.CameraSwitch;
                else
                    _camSwitchAct = null;

                if (_params.CameraSwitchEnd != null)
                    CameraSwitchEnd = _params.CameraSwitchEnd;
                else
                    _camSwitchActEnd = null;
                // The scroll delay restarts when the incoming mode is Automatic or Halting while
                // the camera is in neither, even when the mode itself is not changed below.
                if (_cameraMode != CameraMode.Automatic && _cameraMode != CameraMode.Halting)
                    if (Params.Mode == CameraMode.Automatic || Params.Mode == CameraMode.Halting)
                        _elapsedScroll = 0;
                // Without the override flag the camera keeps its current mode, and only the
                // bounds, speed, direction and switches change.
                if (overwriteAutomaticScroll)
                    _cameraMode = Params.Mode;
            }
            // Runs even when the parameters were rejected, with zero elapsed time, so the matrices
            // are refreshed without moving the camera.
            Update(new GameTime());
        }
        
        public bool CompareParams(CameraScopeParameters Params)
        {
            // The stored parameters are a clone, so the result depends on how
            // CameraScopeParameters.Equals compares.
            return _params.Equals(Params);
        }
    }
}
