/*
 * Places a durable enemy with 99 life on an 8-unit box that is tagged, cannot rotate and is held
 * in Z by a plane joint, and registers it as a game component. Activation uses float.MaxValue
 * thresholds, so it succeeds on the first update for any finite distance. After activation, each
 * Update instead checks whether the player is far enough away to remove it.
 */
namespace MM25D
{
	using BEPUphysics;
	using BEPUphysics.CollisionShapes.ConvexShapes;
	using BEPUphysics.Constraints.TwoEntity.Joints;
	using BEPUphysics.Entities;
	using BEPUphysics.Entities.Prefabs;
	using MM25D;
	using MM25DContentLibBase;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using Microsoft.Xna.Framework.Media;
	
	public class MizzileSpawner : Robot
	{
		private Box _body;
		
		public MizzileSpawner()
		{
			_className = "MizzileSpawner";
			_life = 99;
		}
		
		public override void Init(SpawnableParametersBase parameters)
		{
			XdistanceActivate = float.MaxValue;
			YdistanceActivate = float.MaxValue;
			_body = new Box(parameters.Position, 8, 8, 8);
			_body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
			UniqueName = parameters.UniqueName;
			var col = new EntityTag();
			col.Owner = this;
			_body.Tag = col;
			_body.LocalInertiaTensorInverse = new BEPUphysics.MathExtensions.Matrix3X3();
			_sprite = new SpriteObject(_body);
			_sprite.CenterOffsetY = -54;
			_sprite.TextureResizeFactor = 0.3f;
			MM25DGame.Instance.Components.Add(this);
			popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0, 0, 1), _body.Position);
			MM25DGame.Instance.PhysicsSystem.Add(popjZ);
			if (parameters.XAxisBounded)
			{
				SetAxis(Orientation.DEPTH);
			}
			setInvertMovement(parameters.inverted);
			// Facing comes only from InvertMovement(): MirrorHz is true unless movement is
			// inverted.
			if (InvertMovement())
			{
				_sprite.MirrorHz = false;
			}
			else
			{
				_sprite.MirrorHz = true;
			}
		}
		
		public override void Activate(object sender)
		{
			if (CurrentIgnoredAxisISZ())
			{
				_activated = XdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;
			}
			else
			{
				_activated = ZdistanceToClosestPlayer() < XdistanceActivate && YdistanceToClosestPlayer() < YdistanceActivate;
			}
		}
		public override void Deactivate(object sender)
		{
			if (DistanceToClosestPlayer() > distanceDeActivate)
			{
				Remove();
			}
		}
		
		public override void Update(GameTime gameTime)
		{
			// Frames before activation test activation; activated frames test for removal beyond
			// distanceDeActivate.
			if (!_activated)
			{
				Activate(null);
			}
			else
			{
				Deactivate(null);
			}
			
			base.Update(gameTime);
			if (_life <= 0)
			{
				Kill();
			}
		}

		public override void Kill()
		{
			// The drop is spawned at the box position after base.Kill() runs.
			base.Kill();
			PowerUp.BasicRandomDrop(_body.Position,_sprite.RotateZ);
		}

	}
}
