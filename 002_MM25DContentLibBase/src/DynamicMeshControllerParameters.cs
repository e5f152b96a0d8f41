/*
 * Holds controller settings for dynamic meshes as serialized content: the wrapper's Params field
 * is typed as the base class, so the concrete subclass read from the data decides whether it is a
 * constant move, a laser beam or the empty dynamic block.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace MM25DContentLibBase
{
	public class DynamicMeshControllerParameters
	{
		public DynamicMeshControllerParametersBase Params;
	}

	public class DynamicMeshControllerParametersBase
	{
		public string ClassName;
		public string UniqueName;
	}

	public class DynamicMeshControllerParameters_ConstMove : DynamicMeshControllerParametersBase
	{
		public Vector3 Direction;
		public float Speed;
		public Vector3 FinalPos;
		public string Trigger;

		/// <summary>
		/// Optional, so a missing Delay stays 0.
		/// </summary>
		[ContentSerializerAttribute(Optional = true)]
		public float Delay;
	}
	
	public class DynamicMeshControllerParameters_LaserBeam : DynamicMeshControllerParametersBase
	{
		public float Rotation;
		public Vector3 Direction;
		public float Speed;

		[ContentSerializerAttribute(Optional = true)]
		public bool PlaySfx;

		[ContentSerializerAttribute(Optional = true)]
		public float Delay;
	}
	
	public class DynamicMeshControllerParameters_DynamicBlock : DynamicMeshControllerParametersBase
	{
	}
}
