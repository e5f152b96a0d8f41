/*
 * Runs a one-hit swimming enemy. Each frame it bobs vertically around its spawn height and is
 * pushed along the camera's negated right vector at a fixed speed. Init builds its box, sprite and
 * plane joint. SetPosition can offset the bob phase. Once five seconds have passed, the fish
 * removes itself on the first frame its sprite is not visible.
 */
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics.BroadPhaseEntries;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.MathExtensions;
using BEPUphysics.CollisionShapes.ConvexShapes;
using BEPUphysics.Constraints.TwoEntity.Joints;
using MM25DContentLibBase;

namespace MM25D
{
    public class SplashFish : Robot
    {
        /// <summary>
        /// Small 10x8x10 box in the NABSEnemies group that carries the sprite.
        /// </summary>
        private BEPUphysics.Entities.Prefabs.Box _body;
        /// <summary>
        /// Spawn point; the bob swings HOVERHEIGHT above and below its Y.
        /// </summary>
        private Vector3 originalPos;
        
        private float elapsedlifetime = 0F;
        /// <summary>
        /// In milliseconds; before this age the fish is kept even while invisible.
        /// </summary>
        private float minimumlifetime = 5000F;
        
        /// <summary>
        /// HOVERSPEED is a per-frame step, not scaled by time, so a full 2.4-unit swing takes 8
        /// frames.
        /// </summary>
        private float HOVERHEIGHT = 1.2f, HOVERSPEED = 0.3f, speed = 185;
        private bool goingUp = true;

        public SplashFish()
        {
            _className = "SplashFish";
            _life = 1;
            damageID = damageID.SPLASHFISH;
            damageVal = 2;
        }
        
        public override void Init(SpawnableParametersBase parameters)
        {
        	_body = new BEPUphysics.Entities.Prefabs.Box(parameters.Position, 10, 8, 10);
            _body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.NABSEnemies;
            
            UniqueName = parameters.UniqueName;
            
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            _body.Tag = tag;
            
            originalPos = parameters.Position;
            
            _sprite = new SpriteObject(_body);
            
            _sprite.CenterOffsetY = -42f;
            _sprite.TextureResizeFactor = 0.3F;
            _sprite.AnimationSet = Globals.AnimationSets[_className];
            _sprite.setAnimationSequence("Swim", false, 0, 0f, -1, true);
            MM25DGame.Instance.PhysicsSystem.Add(_body);
            MM25DGame.Instance.Components.Add(this);
        
            popjZ = new PointOnPlaneJoint(_body, null, _body.Position, new Vector3(0,0,1), _body.Position);
            MM25DGame.Instance.PhysicsSystem.Add(popjZ);
            
            if(parameters.XAxisBounded)
            {
            	SetAxis(Orientation.DEPTH);
            }
            
            setInvertMovement(parameters.inverted);
            
            Sprite.MirrorHz = parameters.mirrored;
        }
        
        /// <summary>
        /// Starts the fish half a swing above (0) or below (1) its spawn and sets the bob
        /// direction. Other pos values change only the direction.
        /// </summary>
        public void SetPosition(int pos, bool goingUp)
        {
            this.goingUp = goingUp;
            
            switch (pos)
            {
                case 0: _body.Position += new Vector3(0,HOVERHEIGHT/2,0);
                break;
                
                case 1: _body.Position += new Vector3(0,-HOVERHEIGHT/2,0);
                break;
            }
        }
        
        public override void Update(GameTime gameTime)
        {
            // Unlike the Sphinx timers, this one is not scaled by Globals.speedPlayer.
            elapsedlifetime += gameTime.ElapsedGameTime.Milliseconds;
            
            if (!_sprite.Visible && elapsedlifetime >= minimumlifetime)
            {
                Remove();
            }
            
            // While goingUp is true the body steps down until 1.2 below originalPos.Y, then the
            // flag flips and it steps up until 1.2 above.
            if (goingUp)
            {
                _body.Position -= new Vector3(0,HOVERSPEED,0);
                
                if (_body.Position.Y <= originalPos.Y - HOVERHEIGHT)
                    goingUp = false;
            }
            else
            {
                _body.Position += new Vector3(0,HOVERSPEED,0);
                
                if (_body.Position.Y >= originalPos.Y + HOVERHEIGHT)
                    goingUp = true;
            }

            MakeDamage();
            
            // Velocity is set again every frame; the bob moves Position directly on top of it.
            _body.LinearVelocity = -(MM25DGame.Instance.Camera.Right(this)) * speed ;

            if(_life <= 0)
                Kill();
            
            base.Update(gameTime);
        }
        
        public override void Kill()
        {
            base.Kill();
        }
    }
}
