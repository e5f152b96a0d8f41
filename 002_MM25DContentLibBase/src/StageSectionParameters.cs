/*
 * Describes one stage section and the objects placed in it, as data read from content.
 * StageSectionParameters gathers the player starts, camera scope and setup, and lists of dynamic
 * meshes, buttons, doors, bomb rows, rafts, disappearing blocks, bubbles, asteroids, steam, water
 * platforms, player rotations, spawners and power-ups; the classes below are the element types of
 * those lists. Optional fields left out of the content keep their initializers, and several use
 * Single.MaxValue or float.MinValue there as defaults far outside ordinary values. Trigger also
 * has fields the serializer skips.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace MM25DContentLibBase
{
	public class StageSectionParameters
	{
		public Vector3 PlayerStart;
		/// <summary>
		/// Left out, PlayerStart2 has every component at Single.MaxValue, a value no ordinary
		/// position uses, so it can be tested for to see that no second start was given.
		/// </summary>
		[ContentSerializerAttribute(Optional = true)]
		public Vector3 PlayerStart2 = new Vector3(Single.MaxValue);

		[ContentSerializerAttribute(Optional = true)]
		public bool Reverse;
		[ContentSerializerAttribute(Optional = true)]
		public List<Vector3> PlayerStarts;

		public CameraScopeParameters CameraScope;
		public CameraSetupParameters CameraSetup;

		/// <summary>
		/// These optional lists stay null, not empty, when the section leaves them out; Doors,
		/// Spawner and PowerUps have no Optional marker and must be present.
		/// </summary>
		[ContentSerializerAttribute(Optional = true)]
		public List<DynamicMeshParameters> DynamicMeshes;

		[ContentSerializerAttribute(Optional = true)]
		public List<ButtonParameters> Buttons;

		[ContentSerializerAttribute(Optional = true)]
		public List<DoubleButtonParameters> DoubleButtons;
		public List<DoorParameters> Doors;
		[ContentSerializerAttribute(Optional = true)]
		public List<BombRowParameters> BombRows;

		[ContentSerializerAttribute(Optional = true)]
		public List<RaftParameters> Rafts;

		[ContentSerializerAttribute(Optional = true)]
		public List <DisappearingBlockGroupParameters> DisappearingBlocks;

		[ContentSerializerAttribute(Optional = true)]
		public List<BubblesParameters> Bubbles;

		[ContentSerializerAttribute(Optional = true)]
		public List<AsteroidParameters> Asteroids;

		[ContentSerializerAttribute(Optional = true)]
		public List<SteamGroupParameters> Steams;
		
		[ContentSerializerAttribute(Optional = true)]
		public List<WaterPlatformParameters> WaterPlatforms;

		[ContentSerializerAttribute(Optional = true)]
		public List<PlayerRotationParameters> PlayerRotations;
		
		public List<SpawnerParameters> Spawner;

		public List<PowerUpParameters> PowerUps;
	}

	public class DynamicMeshParameters
	{
		public string Name;
		public string ModelName;
		public Vector3 Position;
		public Vector3 Rotation;
		public Vector3 Scale;

		/// <summary>
		/// The controller wrapper's Params field holds the concrete DynamicMeshControllerParameters
		/// subclass for this mesh.
		/// </summary>
		public DynamicMeshControllerParameters Controller;
		public string InitializerName;
		[ContentSerializerAttribute(Optional = true)]
		public bool StartsDeActivated;
	}

	public class ButtonParameters
	{
		public string Name;
		public string Sfx;

		public string ModelName;
		public Vector3 Position;
		public Vector3 Rotation;

		public Vector3 TriggerRotation;

		public Vector3 Scale;
		
		public bool StayPressed;

		public float ReleaseDelay;

		public List<Trigger> Triggers;
	}
	/// <summary>
	/// Inherits every ButtonParameters field, so the content must also supply the base button's
	/// position, triggers and other non-optional fields.
	/// </summary>
	public class DoubleButtonParameters : ButtonParameters
	{
		public List<string> Light;
		public Vector3 Position2;
		public Vector3 Rotation2;
		public string ButtonLightMesh1Name;
		public string ButtonLightMesh2Name;
		public float Timer;
		public float ActivationTime;
	}

	public class BossRoomParameters
	{
		public string Name;
		public bool Inverted;
	}

	public class Trigger
	{
		/// <summary>
		/// Target and TimesTriggered are not read from content: both are null and 0 after loading,
		/// and only code can set or count them.
		/// </summary>
		[ContentSerializerIgnoreAttribute]
		public Object Target;
		public string TargetName;

		public List<TriggeringBody> TriggeringBodies;

		public bool Inverse;

		public int TimesThatCanBeTriggered;

		[ContentSerializerIgnoreAttribute]
		public int TimesTriggered;
	}

	/// <summary>
	/// Used as StageParameters.BossRoom; only RightEntrance is optional.
	/// </summary>
	public class AIControlBossRoom
	{
		public string Name;
		public Vector3 BossStartPosition;
		public bool ZAxisBounded;
		[ContentSerializerAttribute(Optional = true)]
		public bool RightEntrance;
	}
	public class TriggerObjectParameters
	{
		public string Name;
		public Vector3 BBoxPosition;
		public Vector3 BBoxSize;
		public bool Enabled;
		public List<Trigger> Triggers;
	}

	public class TriggeringBody
	{
		public int BodyType;
		public int MinCollisions;
	}

	public class DoorParameters
	{
		public string Name;
		public string ModelName;
		
		public Vector3 Position;
		public Vector3 Rotation;
		public Vector3 Scale;

		public bool StartCompressed;
		public float CompressSpeed;
		/// <summary>
		/// KeepOpenClosed defaults to false when left out.
		/// </summary>
		[ContentSerializerAttribute(Optional = true)]
		public Boolean KeepOpenClosed;
	}
	public class BombRowParameters
	{
		public string Name;
		/// <summary>
		/// The bomb row's trigger is a full ButtonParameters, read with all of that class's
		/// required fields.
		/// </summary>
		public ButtonParameters Trigger;
		[ContentSerializerAttribute(Optional = true)]
		public List<DynamicMeshParameters> Bombs;
		public int Countdown;
		public string CountdownTexture;
		public float Delay;
		public bool XAxis;
		public bool Inverted;
	}

	/// <summary>
	/// Derives from SpawnableParametersBase, so a raft also carries Position, ClassName, UniqueName
	/// and the optional spawnable flags alongside its own Name.
	/// </summary>
	public class RaftParameters : SpawnableParametersBase
	{
		public string Name;
		public string ModelName;

		public Vector3 FirstMeshPosition;
		public int PartsCount;
		public float Spacing;

		public Vector3 Alignment;

		public bool DisableZAxis;
		public Vector3 Speed;
		[ContentSerializerAttribute(Optional = true)]
		public bool StaticBeforeStart;
	}

	/// <summary>
	/// Blocks, BlockStart, BlockEnd and PlaySfx are separate lists; nothing here makes their
	/// lengths match.
	/// </summary>
	public class DisappearingBlockGroupParameters
	{
		public string Name;
		public List<DynamicMeshParameters> Blocks;

		public List<Single> BlockStart;
		public List<Single> BlockEnd;
		public List<Boolean> PlaySfx;

		/// <summary>
		/// Left out, ActivateDistance stays at Single.MaxValue, larger than any finite distance it
		/// could be compared against; the bubble, asteroid, steam and water platform classes use
		/// the same default.
		/// </summary>
		[ContentSerializerAttribute(Optional = true)]
		public Single ActivateDistance = Single.MaxValue;

		public Single TimeLine;
	}

	public class AsteroidParameters
	{
		public string Name;

		public Vector3 MinPos;
		public Vector3 MaxPos;

		public Single frequency;

		[ContentSerializerAttribute(Optional = true)]
		public bool XAxisAligned;
		
		[ContentSerializerAttribute(Optional = true)]
		public Single ActivateDistance = Single.MaxValue;
	}

	public class BubblesParameters
	{
		public string Name;
		public List<Vector3> Positions;

		public List<Single> BubbleAppear;
		public List<Boolean> BigBubble;

		[ContentSerializerAttribute(Optional = true)]
		public bool XAxisAligned;
		[ContentSerializerAttribute(Optional = true)]
		public Single ActivateDistance = Single.MaxValue;

		public Single TimeLine;
	}

	/// <summary>
	/// The seven lists are independent, and nothing here checks that they hold the same number of
	/// entries.
	/// </summary>
	public class WaterPlatformParameters
	{
		public string Name;
		public List<string> MeshNames;
		public List<Vector3> Positions;
		public List<Vector3> Directions;
		public List<Vector3> Rotations;
		public List<Single>  PlatformAppear;
		public List<Single> Duration;
		public List<Single> Speed;

		[ContentSerializerAttribute(Optional = true)]
		public Single ActivateDistance = Single.MaxValue;

		public Single TimeLine;
	}

	public class SteamGroupParameters
	{
		public string Name;
		public List<Vector3> Position;

		public List<Single> SteamStart;
		public List<Single> SteamEnd;

		[ContentSerializerAttribute(Optional = true)]
		public bool XAxisAligned;
		[ContentSerializerAttribute(Optional = true)]
		public Single ActivateDistance = Single.MaxValue;

		public Single TimeLine;
	}

	public class SectionSwitcherParameters
	{
		public string Name;
		public int SectionID;
	}

	public class PlayerRotationParameters
	{
		public string Name;
		public bool DisableZAxis;
		public bool InversedControls;
		public bool AffectBothPlayers;
		/// <summary>
		/// Left out, TeleportPos stays at Single.MaxValue, a value no ordinary coordinate uses.
		/// </summary>
		[ContentSerializerAttribute(Optional = true)]
		public Single TeleportPos = Single.MaxValue;
	}

	/// <summary>
	/// Camera modes named in content. Several names share a value, so parsing any alias gives the
	/// same mode, while turning such a value back into text may yield any of its names. No member
	/// has the value 1.
	/// </summary>
	public enum CameraMode
	{
		Custom = 0,
		Manual = 2,
		FollowPlayer = 3,
		AutomaticScroll = 4,
		AutomaticScrollDynamic = 5,
		FollowMesh = 6,
		// The names the game's code uses for these modes.
		Scope = FollowPlayer,
		PLAYER = FollowPlayer,
		Automatic = AutomaticScroll,
		AUTOMATIC = AutomaticScroll,
		SPACESHIP = AutomaticScroll,
		SCROLLRIGHTTUTORIAL = AutomaticScroll,
		UPWARD = AutomaticScroll,
		DOWNWARD = AutomaticScroll,
		Halting = AutomaticScrollDynamic,
		CINEMATIC_FOLLOW_PLAYER_FIXEDHEIGHT = AutomaticScrollDynamic,
		LOCK_MESH = FollowMesh,
		CINEMATIC_FOLLOW_MESH = FollowMesh,
		LOCKED = 8,
		EDGE = 7
	};

	/// <summary>
	/// Used both for a section's CameraScope and for the stage's CameraSwitches list.
	/// </summary>
	public class CameraScopeParameters
	{
		public string Name;
		/// <summary>
		/// startZoom and startPos default to float.MinValue when left out, a value no ordinary zoom
		/// or position uses.
		/// </summary>
		[ContentSerializerAttribute(Optional = true)]
		public float startZoom = float.MinValue;
		public float MinZoom;
		public float MaxZoom;
		public Vector3 MinPos;
		public Vector3 MaxPos;

		[ContentSerializerAttribute(Optional = true)]
		public bool ConsiderRotation;
		[ContentSerializerAttribute(Optional = true)]
		public Vector3 startPos = new Vector3(float.MinValue, float.MinValue,float.MinValue);
		[ContentSerializerAttribute(Optional = true)]
		public Vector3 TargetAngle;
		[ContentSerializerAttribute(Optional = true)]
		public float Speed;
		/// <summary>
		/// Left out, Mode defaults to FollowPlayer, the value Scope and PLAYER alias.
		/// </summary>
		[ContentSerializerAttribute(Optional = true)]
		public CameraMode Mode = CameraMode.FollowPlayer;
		[ContentSerializerAttribute(Optional = true)]
		public float DelayAutoScroll;

		[ContentSerializerAttribute(Optional = true)]
		public String CameraSwitch;
		[ContentSerializerAttribute(Optional = true)]
		public String CameraSwitchEnd;

		[ContentSerializerAttribute(Optional = true)]
		public bool KillWhenOutOfBounds;

		[ContentSerializerAttribute(Optional = true)]
		public Boolean setValues;

		[ContentSerializerAttribute(Optional = true)]
		public float Offset;

		[ContentSerializerAttribute(Optional = true)]
		public Vector3 AutomaticScrollDir;

		[ContentSerializerAttribute(Optional = true)]
		public Boolean OverrideAutomaticScroll;

		[ContentSerializerAttribute(Optional = true)]
		public Boolean blockLeft;

		[ContentSerializerAttribute(Optional = true)]
		public Boolean blockRight;

		[ContentSerializerAttribute(Optional = true)]
		public Boolean blockUp;

		/// <summary>
		/// Returns a new object with fields copied one by one; Vector3 is a struct and strings and
		/// enums are immutable, so no deeper copy is needed. startZoom and startPos are not copied,
		/// so the clone holds their float.MinValue defaults, and any field added to the class must
		/// be added here to be copied.
		/// </summary>
		public CameraScopeParameters Clone()
		{
			return new CameraScopeParameters()
			{
				Name = this.Name,
				MinZoom = this.MinZoom,
				MaxZoom = this.MaxZoom,
				MinPos = this.MinPos,
				MaxPos = this.MaxPos,
				ConsiderRotation = this.ConsiderRotation,
				TargetAngle = this.TargetAngle,
				Speed = this.Speed,
				Mode = this.Mode,
				setValues = this.setValues,
				Offset = this.Offset,
				DelayAutoScroll = this.DelayAutoScroll,
				KillWhenOutOfBounds = this.KillWhenOutOfBounds,
				CameraSwitch = this.CameraSwitch,
				CameraSwitchEnd = this.CameraSwitchEnd,
				blockUp = this.blockUp,
				blockRight = this.blockRight,
				blockLeft = this.blockLeft,
				AutomaticScrollDir = this.AutomaticScrollDir,
				OverrideAutomaticScroll = this.OverrideAutomaticScroll,
			};
		}
	}

	public class CameraSetupParameters
	{
		public float Zoom;
		public Vector3 Position;
		/// <summary>
		/// Optional: TargetAngle stays Vector3.Zero when absent.
		/// </summary>
		[ContentSerializerAttribute(Optional = true)]
		public Vector3 TargetAngle;
	}

	public class PowerUpParameters
	{
		public int Type;
		public Vector3 Position;

		/// <summary>
		/// The optional flags default to false and name to null when left out.
		/// </summary>
		[ContentSerializerAttribute(Optional = true)]
		public Boolean XAxis;
		[ContentSerializerAttribute(Optional = true)]
		public String name;
		[ContentSerializerAttribute(Optional = true)]
		public Boolean mirrored;
	}
}
