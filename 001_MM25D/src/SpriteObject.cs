/*
 * Draws physics-backed 2D sprites as textured quads in a 3D scene and steps their frame
 * animations. Each sequence's texture is a horizontal strip of NumFrames frames. SpriteObject
 * keeps a list of AnimationSets, the first given plus palette-swapped or outlined copies of the
 * current one, and an index choosing the live set. setAnimationSequence builds the quad through
 * CalcVertices and sets the frame range; Update then advances frames by elapsed time and can chain
 * to a queued sequence, and Draw places the quad at the physics body's position with the current
 * frame's texture offset. Update and Draw both cull against the camera frustum and share the
 * onScreen and Visible state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;

using MM25DContentLibBase;

namespace MM25D
{
	/// <summary>
	/// Maps sequence names to sequences; SpriteObject keeps several of these and picks one by
	/// index.
	/// </summary>
	public class AnimationSet
	{
		public Dictionary<String, AnimationSequence> Animations = new Dictionary<string, AnimationSequence>();

		/// <summary>
		/// Deep copy: each sequence is cloned with its own texture, so pixel edits on the copy, as
		/// in CreateTextures, leave this set's textures untouched.
		/// </summary>
		public AnimationSet clone()
		{
			AnimationSet animationSet = new AnimationSet();
			foreach (string key in Animations.Keys)
			{
				animationSet.Animations.Add(key, Animations[key].clone());
			}
			return animationSet;
		}

		public void Remove()
		{
			foreach (KeyValuePair<string, AnimationSequence> value in this.Animations)
			{
				value.Value.Remove();
			}
			Animations.Clear();
		}
	}

	public class AnimationSequence
	{
		public Texture2D Texture;
		/// <summary>
		/// Number of equal-width frames laid side by side in Texture; quad width and texture
		/// offsets divide by it, so it must be above zero.
		/// </summary>
		public int NumFrames;
		/// <summary>
		/// Seconds each frame stays up, indexed by frame; Update wraps to frame 0 when the frame
		/// index reaches its length.
		/// </summary>
		public float[] FrameDurations;

		/// <summary>
		/// Copies the pixels into a new texture of the same size on the same device. FrameDurations
		/// is assigned by reference, so both sequences share one durations array and a change to an
		/// element shows in both.
		/// </summary>
		public AnimationSequence clone()
		{
			AnimationSequence animationSequence = new AnimationSequence
			{
				Texture = new Texture2D(Texture.GraphicsDevice, Texture.Width, Texture.Height)
			};
			Color[] array = new Color[Texture.Width * Texture.Height];
			Texture.GetData(array);
			animationSequence.Texture.SetData(array);
			animationSequence.FrameDurations = FrameDurations;
			animationSequence.NumFrames = NumFrames;
			return animationSequence;
		}

		public void Remove()
		{
		}
	}

	public class SpriteObject : DrawableGameComponent
	{
		/// <summary>
		/// Radius of the sphere around the body's position used for frustum culling in Update, Draw
		/// and OnScreen.
		/// </summary>
		protected float _size;

		/// <summary>
		/// Passed to the shader as AlphaBW, and also scales the ambient colour of AlwaysVisible
		/// sprites.
		/// </summary>
		public float TransValue = 1f;

		/// <summary>
		/// Multiplier on the animation clock in Update; 2 plays frames twice as fast, 0 stops frame
		/// advance.
		/// </summary>
		protected float _intSpeed = 1f;

		private bool _flicker;

		private bool _flickerVisible = true;

		/// <summary>
		/// Seconds between visibility toggles; _flickerDuration below is the total flicker time,
		/// both counted in unscaled game time.
		/// </summary>
		private float _flickerInterval;

		private float _flickerIntervalElapsed;

		private float _flickerTotalElapsed;

		private float _flickerDuration;

		private Entity _body;

		/// <summary>
		/// Offsets of the drawn quad from the body position; Draw scales Y by TextureResizeFactor
		/// but uses X and Z as given, and negates X and Z when mirrored.
		/// </summary>
		private float _centerOffsetY;

		private float _centerOffsetX;

		private float _centerOffsetZ;

		private bool _alwaysVisible;

		private int _drawpriority;

		/// <summary>
		/// Pivot in the XY plane for the Rotation angle; Draw also adds it to the final
		/// translation.
		/// </summary>
		public Vector2 _rotationcenter = Vector2.Zero;

		/// <summary>
		/// Degrees, kept within (-360, 360) by the Rotation setter.
		/// </summary>
		private float _rotation;

		private VertexPositionNormalTexture[] _vertices;

		private short[] _indices;

		/// <summary>
		/// Result of the last frustum test in Update or Draw, read through Onscreen.
		/// </summary>
		private bool onScreen = true;

		/// <summary>
		/// World units per texture pixel; with 0.025 a 40-pixel-tall frame is 1 unit tall.
		/// </summary>
		private float _textureResizeFactor = 0.025f;

		protected AnimationSet _animationSet;

		protected List<AnimationSet> _animationSets = new List<AnimationSet>();

		/// <summary>
		/// Index into _animationSets of the live set.
		/// </summary>
		protected int currentASet;

		protected Matrix _spriteRotation = Matrix.Identity;

		/// <summary>
		/// Name of the playing sequence; empty means none, and Update and Draw then do nothing.
		/// </summary>
		private string currentanimSeq = "";

		/// <summary>
		/// Sequence to switch to once the current one has passed lastFrame enough times; see
		/// repetitions in Update.
		/// </summary>
		private string _next;

		private int repetitions;

		/// <summary>
		/// U offset of the current frame, frame / NumFrames, passed to the shader as
		/// xTextureAnimationOffset.
		/// </summary>
		private float _textureOffset;

		/// <summary>
		/// Highest frame index played before wrapping to 0; set by setAnimationSequence.
		/// </summary>
		public int lastFrame = 4;

		/// <summary>
		/// True from setAnimationSequence until the first frame advance in Update.
		/// </summary>
		public bool firstFrame = true;

		private int _frame;

		/// <summary>
		/// Time in seconds spent on the current frame, scaled by IntSpeed and possibly
		/// Globals.speedPlayer.
		/// </summary>
		public float _totalElapsed;

		private bool _doBillboarding;

		private bool _mirrorHz;

		private bool _invert;

		private bool _rotateZ;

		private bool _rotateX;

		private bool _fullrotateZ;

		private bool _rotateUp;

		public bool dissapearOneFrame;

		private bool _loop = true;

		private bool todraw = true;

		private bool animate = true;

		public bool AffectedByTimeMan = true;

		/// <summary>
		/// Only Y is filled in, by CalcVertices, as the quad's world height.
		/// </summary>
		private Vector3 _sizeInWorld = Vector3.Zero;

		/// <summary>
		/// V coordinate given to the bottom vertices, so the quad spans V from 0 to this value.
		/// </summary>
		private int yrepeatClamp = 1;

		/// <summary>
		/// Scales the quad's height in CalcVertices.
		/// </summary>
		private float quadHeightMultiplier = 1f;

		private float quadWidthMultiplier = 1f;

		/// <summary>
		/// Extra rotations in radians that Draw applies after billboarding, in X, Y, Z order.
		/// </summary>
		public Vector3 Rotations = Vector3.Zero;

		/// <summary>
		/// Builds a new texture on the game's graphics device with every pixel whose colour is a
		/// key in palleteswap replaced by its value; other pixels and the source texture keep their
		/// colours. Matching is exact, alpha included.
		/// </summary>
		public static Texture2D PalleteSwap(Texture2D source, Dictionary<Color, Color> palleteswap)
		{
			Texture2D texture2D = new Texture2D(MM25DGame.Instance.GraphicsDevice, source.Width, source.Height);
			Color[] array = new Color[source.Width * source.Height];
			source.GetData(array);
			for (int i = 0; i < array.Length; i++)
			{
				if (palleteswap.ContainsKey(array[i]))
				{
					array[i] = palleteswap[array[i]];
				}
			}
			texture2D.SetData(array);
			return texture2D;
		}

		public float Size
		{
			get
			{
				return _size;
			}
			set
			{
				_size = value;
			}
		}

		public float IntSpeed
		{
			get
			{
				return _intSpeed;
			}
			set
			{
				_intSpeed = value;
			}
		}

		public bool Flicker()
		{
			return _flicker;
		}

		public float TotalElapsed()
		{
			return _totalElapsed;
		}

		public bool AlwaysVisible
		{
			get
			{
				return _alwaysVisible;
			}
			set
			{
				_alwaysVisible = value;
			}
		}

		public int DrawPriority
		{
			get
			{
				return _drawpriority;
			}
			set
			{
				_drawpriority = value;
			}
		}

		public float Rotation
		{
			get
			{
				return _rotation;
			}
			set
			{
				// The float remainder keeps the sign of the dividend, so 450 becomes 90 and -450
				// becomes -90.
				_rotation = value % 360f;
			}
		}

		/// <summary>
		/// Returns the value cached by the last Update or Draw; OnScreen() recomputes it without
		/// storing it.
		/// </summary>
		public bool Onscreen
		{
			get
			{
				if (this == null)
				{
					return false;
				}
				return onScreen;
			}
		}

		public float CenterOffsetY
		{
			get
			{
				return _centerOffsetY;
			}
			set
			{
				_centerOffsetY = value;
			}
		}

		public float CenterOffsetX
		{
			get
			{
				return _centerOffsetX;
			}
			set
			{
				_centerOffsetX = value;
			}
		}

		public float CenterOffsetZ
		{
			get
			{
				return _centerOffsetZ;
			}
			set
			{
				_centerOffsetZ = value;
			}
		}

		public float TextureResizeFactor
		{
			get
			{
				return _textureResizeFactor;
			}
			set
			{
				_textureResizeFactor = value;
			}
		}

		public Entity Body => _body;

		public int CurrentAnimacionSet
		{
			get
			{
				return currentASet;
			}
		}

		public Matrix SpriteRotation
		{
			get
			{
				return _spriteRotation;
			}
			set
			{
				_spriteRotation = value;
			}
		}

		/// <summary>
		/// Restarts both flicker clocks, so calling it mid-flicker runs the full duration again
		/// from now, starting in the visible phase.
		/// </summary>
		public void StartFlicker(float duration, float interval)
		{
			_flicker = true;
			_flickerVisible = true;
			_flickerDuration = duration;
			_flickerInterval = interval;
			_flickerTotalElapsed = (_flickerIntervalElapsed = 0f);
		}

		public void StopFlicker()
		{
			_flicker = false;
		}

		public int CurrentSet
		{
			get
			{
				return currentASet;
			}
			set
			{
				// Only values below Count are accepted, so the index stays within the list.
				if (_animationSets.Count > value)
				{
					currentASet = value;
				}
			}
		}

		/// <summary>
		/// Clones the current set, palette-swaps each sequence's texture in the copy and appends
		/// the copy as a new set at index Count; the live set and its textures keep their pixels,
		/// and CurrentSet can then select the copy.
		/// </summary>
		public void CreateTextures(Dictionary<Color, Color> palleteswap)
		{
			AnimationSet animationSet = AnimationSet.clone();
			// The clone holds the same keys, since clone adds every one, so they can index both
			// sets.
			List<string> list = new List<string>(AnimationSet.Animations.Keys);
			foreach (string item in list)
			{
				Color[] array = new Color[animationSet.Animations[item].Texture.Width * animationSet.Animations[item].Texture.Height];
				animationSet.Animations[item].Texture.GetData(array);
				for (int i = 0; i < array.Length; i++)
				{
					if (palleteswap.ContainsKey(array[i]))
					{
						array[i] = palleteswap[array[i]];
					}
				}
				animationSet.Animations[item].Texture.SetData(array);
			}
			addAnimationSet(animationSet);
		}

		/// <summary>
		/// True when any of the four direct neighbours is fully transparent; neighbours outside the
		/// texture do not count.
		/// </summary>
		private bool IsPixelAlphaAround(Color[] source, int width, int height, int i, int j)
		{
			if (IsPixelAlpha(source, width, height, i - 1, j) || IsPixelAlpha(source, width, height, i + 1, j) || IsPixelAlpha(source, width, height, i, j + 1) || IsPixelAlpha(source, width, height, i, j - 1))
			{
				return true;
			}
			return false;
		}

		private bool IsPixelAlpha(Color[] source, int width, int height, int i, int j)
		{
			if (i < 0 || i >= width)
			{
				return false;
			}
			if (j < 0 || j >= height)
			{
				return false;
			}
			// A is a byte, so against 0.2 only alpha 0 passes; an alpha of 1 already fails.
			if (source[width * j + i].A <= 0.2f)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Works like CreateTextures, but after the swap each visible pixel (alpha above 0)
		/// touching a fully transparent pixel left, right, above or below is painted greyoutline,
		/// outlining the sprite along its inner edge. For example, an opaque pixel with a
		/// transparent one to its left turns grey. Pixels change in place while scanning column by
		/// column, so later tests see earlier replacements.
		/// </summary>
		public void CreateGreyOutline(Dictionary<Color, Color> palleteswap, Color greyoutline)
		{
			AnimationSet animationSet = AnimationSet.clone();
			List<string> list = new List<string>(AnimationSet.Animations.Keys);
			foreach (string item in list)
			{
				Color[] array = new Color[animationSet.Animations[item].Texture.Width * animationSet.Animations[item].Texture.Height];
				animationSet.Animations[item].Texture.GetData(array);
				for (int i = 0; i < array.Length; i++)
				{
					if (palleteswap.ContainsKey(array[i]))
					{
						array[i] = palleteswap[array[i]];
					}
				}
				for (int j = 0; j < animationSet.Animations[item].Texture.Width; j++)
				{
					for (int k = 0; k < animationSet.Animations[item].Texture.Height; k++)
					{
						// Pixels are stored row by row, so column j of row k is at k * width + j.
						if (IsPixelAlphaAround(array, animationSet.Animations[item].Texture.Width, animationSet.Animations[item].Texture.Height, j, k) && array[k * animationSet.Animations[item].Texture.Width + j].A > 0)
						{
							array[k * animationSet.Animations[item].Texture.Width + j] = greyoutline;
						}
					}
				}
				animationSet.Animations[item].Texture.SetData(array);
			}
			addAnimationSet(animationSet);
		}

		public void addAnimationSet(AnimationSet aset)
		{
			_animationSets.Add(aset);
		}

		public void enableXYConstraint()
		{
		}

		public void enableYZConstraint()
		{
		}

		/// <summary>
		/// The getter throws when the list is empty; the setter only fills an empty list and
		/// ignores the value otherwise, so it sets the first set once.
		/// </summary>
		public AnimationSet AnimationSet
		{
			get
			{
				return _animationSets[currentASet];
			}
			set
			{
				if (_animationSets.Count == 0)
				{
					_animationSets.Add(value);
				}
			}
		}

		public void SwitchAnimationSet(AnimationSet set)
		{
			// This drops every other set, including palette-swapped and outlined copies, and
			// currentASet is reset to the new set.
			_animationSets.Clear();
			_animationSets.Add(set);
			currentASet = 0;
		}

		/// <summary>
		/// Returns null when no sequence is playing.
		/// </summary>
		public AnimationSequence getAnimationSequence()
		{
			if (currentanimSeq == "")
			{
				return null;
			}
			return _animationSets[currentASet].Animations[currentanimSeq];
		}

		public string GetAnimSequence()
		{
			return currentanimSeq;
		}

		public int Repetitions
		{
			set
			{
				repetitions = value;
			}
		}

		public float Elapsed
		{
			get
			{
				return _totalElapsed;
			}
		}

		/// <summary>
		/// Starts animSeq in the live set at startframe with the clock at _totalElapsed. Unless
		/// overwrite, asking for the playing sequence changes nothing, and an unknown name is
		/// ignored. With _lastFrame given, lastFrame = (startframe + _lastFrame) % NumFrames + 1:
		/// with 8 frames, start 2 and _lastFrame 3 it is 6; left at -1 it is the final index, 7.
		/// The quad is rebuilt here.
		/// </summary>
		public void setAnimationSequence(string animSeq, bool overwrite = false, int startframe = 0, float _totalElapsed = 0f, int _lastFrame = -1, bool loop = true)
		{
			if (currentanimSeq == animSeq && !overwrite)
			{
				return;
			}
			if (!_animationSets[currentASet].Animations.ContainsKey(animSeq))
			{
				return;
			}
			currentanimSeq = animSeq;
			_loop = loop;
			_frame = startframe;
			firstFrame = true;
			AnimationSequence animationSequence = _animationSets[currentASet].Animations[currentanimSeq];
			if (_lastFrame != -1)
			{
				lastFrame = (startframe + _lastFrame) % animationSequence.NumFrames + 1;
			}
			else
			{
				lastFrame = animationSequence.NumFrames - 1;
			}
			// The parameter shadows the field, hence this.
			this._totalElapsed = _totalElapsed;
			// Frame 2 of 8 gives 0.25, the left edge of the third frame in the strip.
			_textureOffset = 1f / animationSequence.NumFrames * _frame;
			CalcVertices();
		}

		/// <summary>
		/// Changes only the name: frame, lastFrame, texture offset and the quad stay from the
		/// previous sequence, and the name is not checked against the set.
		/// </summary>
		public void SwapAnimationSequence(string animSeq)
		{
			currentanimSeq = animSeq;
		}

		/// <summary>
		/// Update switches to it after lastFrame once repetitions runs out.
		/// </summary>
		public void setNextAnimationSequence(string aseq)
		{
			_next = aseq;
		}

		public void cancelNextAnimationSequence()
		{
			_next = null;
		}

		public bool toDraw
		{
			get
			{
				return todraw;
			}
			set
			{
				todraw = value;
			}
		}

		public int currentFrame
		{
			get
			{
				return _frame;
			}
			// Jumping to a frame also restarts the frame clock and recomputes the texture offset
			// when a sequence is playing; lastFrame stays as it was.
			set
			{
				_frame = value;
				_totalElapsed = 0f;
				if (getAnimationSequence() != null)
				{
					_textureOffset = 1f / getAnimationSequence().NumFrames * _frame;
				}
			}
		}

		public void SetBillboarding(bool billboard)
		{
			_doBillboarding = billboard;
		}

		public bool MirrorHz
		{
			get
			{
				return _mirrorHz;
			}
			set
			{
				_mirrorHz = value;
			}
		}

		public bool Animate
		{
			get
			{
				return animate;
			}
			set
			{
				animate = value;
			}
		}

		public int YrepeatClamp
		{
			get
			{
				return yrepeatClamp;
			}
			set
			{
				yrepeatClamp = value;
			}
		}

		public bool Invert
		{
			get
			{
				return _invert;
			}
			set
			{
				_invert = value;
			}
		}

		public bool RotateZ
		{
			get
			{
				return _rotateZ;
			}
			set
			{
				_rotateZ = value;
			}
		}

		public bool RotateX
		{
			get
			{
				return _rotateX;
			}
			set
			{
				_rotateX = value;
			}
		}

		public bool FullRotateZ
		{
			get
			{
				return _fullrotateZ;
			}
			set
			{
				_fullrotateZ = value;
			}
		}

		public bool RotateUp
		{
			get
			{
				return _rotateUp;
			}
			set
			{
				_rotateUp = value;
				// Turns the physics body 90 degrees about Z, or back to none; Body has to be a
				// Box, since the as cast gives null for other shapes. Draw applies the matching
				// turn to the quad.
				if (value)
				{
					(Body as Box).Orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, (float)Math.PI / 2f);
				}
				else
				{
					(Body as Box).Orientation = Quaternion.CreateFromAxisAngle(Vector3.UnitZ, 0f);
				}
			}
		}

		public float QuadHeightMultiplier
		{
			get
			{
				return quadHeightMultiplier;
			}
			set
			{
				quadHeightMultiplier = value;
			}
		}

		public float QuadWidthMultiplier
		{
			get
			{
				return quadWidthMultiplier;
			}
			set
			{
				quadWidthMultiplier = value;
			}
		}

		/// <summary>
		/// Switches the BEPU entity to dynamic with a mass of 4.
		/// </summary>
		public void makeDynamic()
		{
			_body.BecomeDynamic(4f);
		}

		/// <summary>
		/// Registers with the game's components so the game loop calls Update and Draw; the body
		/// joins the physics simulation only through EnablePhysics(true).
		/// </summary>
		public SpriteObject(Entity body)
			: base(MM25DGame.Instance)
		{
			_body = body;
			MM25DGame.Instance.Components.Add(this);
		}

		public void EnablePhysics(bool enable)
		{
			if (enable)
			{
				MM25DGame.Instance.PhysicsSystem.Add(_body);
			}
			else
			{
				MM25DGame.Instance.PhysicsSystem.Remove(_body);
			}
		}

		/// <summary>
		/// Builds a quad centred on the origin, one frame wide and the texture's height times
		/// QuadHeightMultiplier tall, then scales it to world units. A 256x64 strip of 8 frames
		/// with factor 0.025 gives 32x64 pixels, 0.8 by 1.6 units. Only setAnimationSequence calls
		/// it, so changes to TextureResizeFactor, QuadHeightMultiplier or YrepeatClamp show after
		/// the next such call.
		/// </summary>
		private void CalcVertices()
		{
			AnimationSequence animationSequence = _animationSets[currentASet].Animations[currentanimSeq];
			if (animationSequence == null)
			{
				return;
			}
			_vertices = new VertexPositionNormalTexture[4];
			_vertices[0].Position = new Vector3(-0.5f * animationSequence.Texture.Width / animationSequence.NumFrames, -0.5f * animationSequence.Texture.Height * QuadHeightMultiplier, 0f);
			_vertices[1].Position = new Vector3(-0.5f * animationSequence.Texture.Width / animationSequence.NumFrames, 0.5f * animationSequence.Texture.Height * QuadHeightMultiplier, 0f);
			_vertices[2].Position = new Vector3(0.5f * animationSequence.Texture.Width / animationSequence.NumFrames, 0.5f * animationSequence.Texture.Height * QuadHeightMultiplier, 0f);
			_vertices[3].Position = new Vector3(0.5f * animationSequence.Texture.Width / animationSequence.NumFrames, -0.5f * animationSequence.Texture.Height * QuadHeightMultiplier, 0f);
			_indices = new short[6];
			// Two triangles, 0-1-3 and 3-1-2, cover the quad from bottom-left (0) through
			// top-left, top-right to bottom-right (3).
			_indices[0] = 0;
			_indices[1] = 1;
			_indices[2] = 3;
			_indices[3] = 3;
			_indices[4] = 1;
			_indices[5] = 2;
			for (int i = 0; i < _vertices.Length; i++)
			{
				_vertices[i].Position *= _textureResizeFactor;
			}
			// U spans one frame's width, 1 / NumFrames, and Draw passes _textureOffset with it; V
			// is 0 at the top.
			_vertices[0].TextureCoordinate = new Vector2(0f, YrepeatClamp);
			_vertices[1].TextureCoordinate = new Vector2(0f, 0f);
			_vertices[2].TextureCoordinate = new Vector2(1f / animationSequence.NumFrames, 0f);
			_vertices[3].TextureCoordinate = new Vector2(1f / animationSequence.NumFrames, YrepeatClamp);
			_sizeInWorld.Y = _vertices[2].Position.Y - _vertices[0].Position.Y;
		}

		/// <summary>
		/// Same test as in Update and Draw, without changing onScreen or Visible.
		/// </summary>
		public bool OnScreen()
		{
			BoundingSphere boundingSphere = new BoundingSphere(_body.Position, Size);
			return MM25DGame.Instance.Camera.BoundingFrustum.Contains(boundingSphere) != ContainmentType.Disjoint;
		}

		/// <summary>
		/// Culls against the frustum, then, unless physics updates are off, advances the flicker
		/// and animation clocks and steps at most one frame per call.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			if (currentanimSeq == "")
			{
				return;
			}
			AnimationSequence animationSequence = _animationSets[currentASet].Animations[currentanimSeq];
			if (animationSequence == null)
			{
				return;
			}
			BoundingSphere boundingSphere = new BoundingSphere(_body.Position, Size);
			if (MM25DGame.Instance.Camera.BoundingFrustum.Contains(boundingSphere) == ContainmentType.Disjoint)
			{
				onScreen = false;
				if (!AlwaysVisible)
				{
					base.Visible = false;
				}
				// In vertical camera modes with KillWhenOutOfBounds, a player-group body out of
				// view is tested again with the sphere moved to the camera's height, and killed if
				// it is below the camera or still outside the frustum. The tag's owner must be a
				// ProtoMan.
				if (MM25DGame.Instance.Camera.Mode == CameraMode.UPWARD || MM25DGame.Instance.Camera.Mode == CameraMode.DOWNWARD)
				{
					if (MM25DGame.Instance.Camera.Params.KillWhenOutOfBounds && Body != null && Body.CollisionInformation.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Player)
					{
						boundingSphere.Center = new Vector3(boundingSphere.Center.X, MM25DGame.Instance.Camera.AbsolutePosition.Y, boundingSphere.Center.Z);
						if (_body.Position.Y < boundingSphere.Center.Y || MM25DGame.Instance.Camera.BoundingFrustum.Contains(boundingSphere) == ContainmentType.Disjoint)
						{
							((Body.Tag as EntityTag).Owner as ProtoMan).KillNoExplotion();
						}
					}
				}
			}
			else
			{
				onScreen = true;
				base.Visible = true;
			}
			// While physics updates are off the clocks stand still and the sprite stays in its
			// visible flicker phase.
			if (!MM25DGame.Instance.UpdatePhysics)
			{
				_flickerVisible = true;
				return;
			}
			// With AffectedByTimeMan set, animation time is also scaled by Globals.speedPlayer;
			// flicker timing below uses unscaled game time.
			if (AffectedByTimeMan)
			{
				_totalElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds * Globals.speedPlayer * IntSpeed;
			}
			else
			{
				_totalElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds * IntSpeed;
			}
			if (_flicker)
			{
				_flickerIntervalElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
				_flickerTotalElapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
				if (_flickerTotalElapsed >= _flickerDuration)
				{
					_flicker = false;
				}
				else if (_flickerIntervalElapsed >= _flickerInterval)
				{
					_flickerVisible = !_flickerVisible;
					// Restarting at minus the interval puts two intervals between later toggles:
					// with 0.1 s, toggles fall at 0.1, 0.3, 0.5 s.
					_flickerIntervalElapsed = -_flickerInterval;
				}
			}
			// With animation off the clock is held at 0, so no frame advance happens.
			if (!animate)
			{
				_totalElapsed = 0f;
			}
			// Resets a start frame that lies beyond the durations array.
			if (_frame >= animationSequence.FrameDurations.Length)
			{
				_frame = 0;
			}
			// Advances only one frame per Update even when the clock exceeds several durations.
			if (_totalElapsed > animationSequence.FrameDurations[_frame] && animate)
			{
				firstFrame = false;
				int frame = _frame;
				_frame++;
				// The frame just finished was lastFrame and a sequence is queued. repetitions
				// drops once here and, without a switch, once more below, so Repetitions 0
				// switches on the first pass through lastFrame, 1 or 2 on the second, 3 or 4 on
				// the third. Switching does not reset repetitions, so it stays negative for the
				// next queue unless Repetitions is set again.
				if (_frame - 1 == lastFrame && _next != null)
				{
					repetitions--;
					if (repetitions < 0)
					{
						setAnimationSequence(_next, overwrite: true, 0, 0f, -1);
						_next = null;
						return;
					}
					repetitions--;
					if (lastFrame == animationSequence.NumFrames - 1)
					{
						_frame = 0;
					}
					else
					{
						_frame = (short)(_frame % (lastFrame + 1));
					}
				}
				else if (_frame - 1 == lastFrame && !_loop)
				{
					// A non-looping sequence ends after lastFrame: clearing the name stops Update
					// and Draw for this sprite until a sequence is set.
					currentanimSeq = "";
					return;
				}
				// Frames 0 to lastFrame loop; with lastFrame 6 of 8 frames, the step after 6 wraps
				// to 0, not to the start frame.
				if (lastFrame == animationSequence.NumFrames - 1)
				{
					_frame = (short)(_frame % animationSequence.NumFrames);
				}
				else
				{
					_frame = (short)(_frame % (lastFrame + 1));
				}
				_textureOffset = 1f / animationSequence.NumFrames * _frame;
				// Subtracting the finished frame's duration carries the leftover time into the
				// next frame.
				_totalElapsed -= animationSequence.FrameDurations[frame];
			}
			base.Update(gameTime);
		}

		/// <summary>
		/// Rotates point counterclockwise about the origin; (1, 0) by pi/2 gives (0, 1).
		/// </summary>
		public Vector2 RotateVector2(Vector2 point, float radians)
		{
			float num = (float)Math.Cos(radians);
			float num2 = (float)Math.Sin(radians);
			return new Vector2
			{
				X = point.X * num - point.Y * num2,
				Y = point.X * num2 + point.Y * num
			};
		}

		/// <summary>
		/// Same rotation about pivot: shift so pivot is the origin, rotate, shift back.
		/// </summary>
		public Vector2 RotateVector2(Vector2 point, float radians, Vector2 pivot)
		{
			float num = (float)Math.Cos(radians);
			float num2 = (float)Math.Sin(radians);
			Vector2 vector = default(Vector2);
			vector.X = point.X - pivot.X;
			vector.Y = point.Y - pivot.Y;
			return new Vector2
			{
				X = vector.X * num - vector.Y * num2 + pivot.X,
				Y = vector.X * num2 + vector.Y * num + pivot.Y
			};
		}

		/// <summary>
		/// Skips drawing in the hidden flicker phase, for one call after dissapearOneFrame is set,
		/// with no sequence, and when hidden unless AlwaysVisible.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			if (_flicker && !_flickerVisible)
			{
				return;
			}
			if (dissapearOneFrame)
			{
				dissapearOneFrame = false;
				return;
			}
			if ("" == currentanimSeq || !todraw || (!base.Visible && !AlwaysVisible))
			{
				return;
			}
			BoundingSphere boundingSphere = new BoundingSphere(_body.Position, Size);
			if (MM25DGame.Instance.Camera.BoundingFrustum.Contains(boundingSphere) == ContainmentType.Disjoint)
			{
				onScreen = false;
				if (!AlwaysVisible)
				{
					base.Visible = false;
				}
			}
			else
			{
				MM25DGame.Instance.Set3dRenderstates(true);
				Matrix matrix = Matrix.Identity;
				// XNA multiplies row vectors, so transforms apply in the order multiplied:
				// SpriteRotation first, then the flips, billboarding, Rotations and finally the
				// translation.
				matrix *= _spriteRotation;
				if (_mirrorHz)
				{
					matrix *= Matrix.CreateRotationY((float)Math.PI);
					// A flip shows the quad's back face, so culling is turned off; these
					// rasterizer states stay on the device after Draw returns, as Draw never
					// restores them.
					RasterizerState rasterizerState = new RasterizerState();
					rasterizerState.CullMode = CullMode.None;
					MM25DGame.Instance.GraphicsDevice.RasterizerState = rasterizerState;
				}
				if (_invert)
				{
					matrix *= Matrix.CreateRotationX((float)Math.PI);
					RasterizerState rasterizerState2 = new RasterizerState();
					rasterizerState2.CullMode = CullMode.None;
					rasterizerState2.FillMode = FillMode.Solid;
					MM25DGame.Instance.GraphicsDevice.RasterizerState = rasterizerState2;
				}
				if (_rotateZ)
				{
					matrix *= Matrix.CreateRotationY((float)Math.PI / 2f);
					RasterizerState rasterizerState3 = new RasterizerState();
					rasterizerState3.CullMode = CullMode.None;
					rasterizerState3.FillMode = FillMode.Solid;
					MM25DGame.Instance.GraphicsDevice.RasterizerState = rasterizerState3;
				}
				if (_fullrotateZ)
				{
					matrix *= Matrix.CreateRotationY((float)Math.PI);
					RasterizerState rasterizerState4 = new RasterizerState();
					rasterizerState4.CullMode = CullMode.None;
					rasterizerState4.FillMode = FillMode.Solid;
					MM25DGame.Instance.GraphicsDevice.RasterizerState = rasterizerState4;
				}
				if (_rotateUp)
				{
					matrix *= Matrix.CreateRotationZ((float)Math.PI / 2f);
					RasterizerState rasterizerState5 = new RasterizerState();
					rasterizerState5.CullMode = CullMode.None;
					rasterizerState5.FillMode = FillMode.Solid;
					MM25DGame.Instance.GraphicsDevice.RasterizerState = rasterizerState5;
				}
				if (_doBillboarding)
				{
					// Turns the quad by the camera's angles so it faces the camera.
					matrix *= Matrix.CreateRotationX(MM25DGame.Instance.Camera.Angles.X) * Matrix.CreateRotationY(MM25DGame.Instance.Camera.Angles.Y) * Matrix.CreateRotationZ(MM25DGame.Instance.Camera.Angles.Z);
				}
				matrix *= Matrix.CreateRotationX(Rotations.X);
				matrix *= Matrix.CreateRotationY(Rotations.Y);
				matrix *= Matrix.CreateRotationZ(Rotations.Z);
				// Y is scaled to world units, X used as given; the offset is rotated by Rotation
				// degrees about _rotationcenter and added to the body position. With a zero
				// _rotationcenter and no rotation, CenterOffsetY 20 at factor 0.025 lowers the
				// quad by 0.5 units.
				Vector2 point = new Vector2(-_centerOffsetX, -_centerOffsetY * _textureResizeFactor);
				Vector2 vector = RotateVector2(point, MathHelper.ToRadians(_rotation), _rotationcenter);
				matrix *= Matrix.CreateTranslation(_body.Position + new Vector3(_mirrorHz ? (-vector.X) : vector.X, vector.Y, _mirrorHz ? CenterOffsetZ : (-CenterOffsetZ)) + new Vector3(_rotationcenter.X, _rotationcenter.Y, 0f));
				MM25DGame.Instance._defaultEffect.CurrentTechnique = MM25DGame.Instance._defaultEffect.Techniques[Globals.shaderUsed];
				MM25DGame.Instance._defaultEffect.Parameters["AlphaBW"].SetValue(TransValue);
				MM25DGame.Instance._defaultEffect.Parameters["materialColor"].SetValue(new Vector4(1f, 1f, 1f, 1f));
				MM25DGame.Instance._defaultEffect.Parameters["numLights"].SetValue(LightsManager.lights.Count);
				LightsManager.setLights(MM25DGame.Instance._defaultEffect);
				// AlwaysVisible sprites ignore the scene's ambient light and use white scaled by
				// TransValue.
				if (_alwaysVisible)
				{
					MM25DGame.Instance._defaultEffect.Parameters["ambientLightColor"].SetValue(Vector4.One * TransValue);
				}
				else
				{
					MM25DGame.Instance._defaultEffect.Parameters["ambientLightColor"].SetValue(LightsManager.ambientLight);
				}
				MM25DGame.Instance._defaultEffect.Parameters["specularIntensity"].SetValue(1f);
				MM25DGame.Instance._defaultEffect.Parameters["view"].SetValue(MM25DGame.Instance.Camera.View);
				MM25DGame.Instance._defaultEffect.Parameters["projection"].SetValue(MM25DGame.Instance.Camera.Projection);
				MM25DGame.Instance._defaultEffect.Parameters["world"].SetValue(matrix);
				// An exception while binding the texture or drawing is caught and dropped;
				// base.Draw runs in every case.
				try
				{
					MM25DGame.Instance._defaultEffect.Parameters["xTexture"].SetValue(_animationSets[currentASet].Animations[currentanimSeq].Texture);
					MM25DGame.Instance._defaultEffect.Parameters["xTextureAnimationOffset"].SetValue(_textureOffset);
					EffectPassCollection passes = MM25DGame.Instance._defaultEffect.CurrentTechnique.Passes;
					foreach (EffectPass item in passes)
					{
						item.Apply();
						MM25DGame.Instance.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, _vertices, 0, _vertices.Length, _indices, 0, _indices.Length / 3);
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					base.Draw(gameTime);
				}
			}
		}

		/// <summary>
		/// Takes the body out of its physics space if it is in one, clears the current sequence so
		/// Update and Draw do nothing, and unregisters from the game's components.
		/// </summary>
		public virtual void Remove()
		{
			if (_body != null && _body.Space != null)
			{
				_body.Space.Remove(_body);
			}
			for (int i = 1; i < _animationSets.Count; i++)
			{
				_animationSets[i].Remove();
			}
			currentanimSeq = "";
			MM25DGame.Instance.Components.Remove(this);
		}

		/// <summary>
		/// As in XNA, a disposed component leaves the game's components.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Game.Components.Remove(this);
			base.Dispose(disposing);
		}
	}
}
