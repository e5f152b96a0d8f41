/*
 * Serialized parameters for objects spawned or placed in a stage, all sharing
 * SpawnableParametersBase's position, names and optional flags. Each subclass adds the fields one
 * kind of object needs; JunkBlock extends Acid and so also carries its delay. Fields marked
 * Optional may be absent from the content and then keep their C# default or initializer, while
 * every other field must be present.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace MM25DContentLibBase
{
	public abstract class SpawnableParametersBase
	{
		public Vector3 Position;
		public string ClassName;
		public string UniqueName;

		/// <summary>
		/// The optional fields keep their defaults when absent: false for the flags, 0 for
		/// spriteset, and null, not an empty list, for TriggersWhenKilled.
		/// </summary>
		[ContentSerializerAttribute(Optional = true)]
		public bool XAxisBounded;

		[ContentSerializerAttribute(Optional = true)]
		public bool inverted;

		[ContentSerializerAttribute(Optional = true)]
		public bool mirrored;

		[ContentSerializerAttribute(Optional = true)]
		public List<string> TriggersWhenKilled;
		
		[ContentSerializerAttribute(Optional = true)]
		public int spriteset;
	}

	public class SpawnableParameters_Acid : SpawnableParametersBase
	{
		public float delay;
	}
	public class SpawnableParameters_JunkBlock : SpawnableParameters_Acid
	{
		public float offset;
	}
	public class SpawnableParameters_Spaceship : SpawnableParametersBase
	{
		public Vector3 MinPos;
		public Vector3 MaxPos;
		public string CameraSwitch;
	}
	public class SpawnableParameters_Player : SpawnableParametersBase
	{
	}
	public class SpawnableParameters_Default : SpawnableParametersBase
	{
	}
	public class SpawnableParameters_PowerUpSpawner : SpawnableParametersBase
	{
		public Vector3 spawnPoint1;
		public Vector3 spawnPoint2;
		public Vector3 spawnPoint3;
		public Vector3 spawnPoint4;
	}
	public class SpawnableParameters_Enemies : SpawnableParametersBase
	{
		public int maxAmount;

		/// <summary>
		/// When the element is absent this keeps -1 rather than 0, so an omitted distance can be
		/// told apart from an explicit zero.
		/// </summary>
		[ContentSerializerAttribute(Optional = true)]
		public int deActivateDistance = -1;
	}
	public class SpawnableParameters_PetitSnakey : SpawnableParametersBase
	{
		public bool facingRight;
		public bool inversed;
	}
	public class SpawnableParameters_Nombrellan : SpawnableParametersBase
	{
		public Vector3 direction;
		public float respawnTime;
	}
	public class SpawnableParameters_BigSnakey : SpawnableParametersBase
	{
		public bool facingRight;
		public bool inversed;

		public List<string> tail;
		public List<string> body;
	}
	public class SpawnableParameters_BigOctopus : SpawnableParametersBase
	{
		public Vector3 startPos;
		public Vector3 endPos;

		public List<string> triggersOnDefeat;
	}
	public class SpawnableParameters_Jamacy : SpawnableParametersBase
	{
		public Vector3 startPos;
		public Vector3 endPos;

		[ContentSerializerAttribute(Optional = true)]
		public int height;
	}
	public class SpawnableParameters_GutsManPlatform : SpawnableParametersBase
	{
		public Vector3 startPos;
		public Vector3 endPos;

		public Vector3 startGap;
		public Vector3 endGap;
	}
	public class SpawnableParameters_WalkingBomb : SpawnableParametersBase
	{
		public int maxAmount;
		public Vector3 walkDir;
	}
	public class SpawnableParameters_FireSnakey : SpawnableParametersBase
	{
		public List<string> TriggersOnDefeat;

		/// <summary>
		/// Inside this class the name Action means the nested type below, not System.Action, so
		/// List&lt;Action&gt; holds these pattern steps.
		/// </summary>
		public class Pattern
		{
			public float Duration;

			public List<Action> Actions;
		}

		/// <summary>
		/// Empty base for the pattern steps; the concrete step type of each list entry comes from
		/// the content, and Roar and Spit carry no data.
		/// </summary>
		public class Action
		{
		}

		public class Move : Action
		{
			public Vector3 Position;
			public Boolean RotateHead;
		}

		public class Teleport : Action
		{
			public Vector3 Position;
		}

		public class Wait : Action
		{
			public float Duration;
		}

		public class Roar : Action
		{
		}
		
		public class Spit : Action
		{
		}
		
		public List<Pattern> Patterns;
	}	
	
	public class SpawnableParameters_MegaSnakey : SpawnableParametersBase
	{
		public Vector3 Facing;
		public string HeadModel;
		public string BodyModel;
		public string TailModel;
		public string BendModel;
		/// <summary>
		/// Same pattern shape as FireSnakey's but separate nested types, with Speed in place of
		/// Duration and no Spit step.
		/// </summary>
		public class Pattern
		{
			public float Speed;

			public List<Action> Actions;
		}

		public class Action
		{
		}

		public class Move : Action
		{
			public Vector3 Direction;
			public Vector3 TargetPosition;
		}

		public class Teleport : Action
		{
			public Vector3 Position;
		}

		public class Wait : Action
		{
			public float Duration;
		}

		public class Roar : Action
		{
		}
		
		public List<Pattern> Patterns;
	}
}
