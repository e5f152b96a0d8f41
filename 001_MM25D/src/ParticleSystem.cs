using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using MM25DContentLibBase;

namespace MM25D
{
    /// <summary>
    /// Tuning values for one particle system, filled in through InitializeSettings.
    /// </summary>
    public class ParticleSettings
    {
        /// <summary>
        /// Name of the texture used by this particle system.
        /// </summary>
        public string TextureName;

        /// <summary>
        /// Maximum number of particles that can be displayed at one time.
        /// </summary>
        public int MaxParticles = 100;

        /// <summary>
        /// How long these particles will last.
        /// </summary>
        public TimeSpan Duration = TimeSpan.FromSeconds( 1 );

        /// <summary>
        /// If greater than zero, some particles will last a shorter time than others.
        /// </summary>
        public float DurationRandomness;

        /// <summary>
        /// Controls how much particles are influenced by the velocity of the object
        /// which created them.
        /// </summary>
        public float EmitterVelocitySensitivity = 1;

        /// <summary>
        /// Range of values controlling the horizontal and vertical velocity of
        /// particles. Values for individual particles are randomly chosen from
        /// somewhere between these limits.
        /// </summary>
        public float MinHorizontalVelocity;
        public float MaxHorizontalVelocity;


        public float MinVerticalVelocity;
        public float MaxVerticalVelocity;

        /// <summary>
        /// Gravity or wind effects affecting the particles.
        /// </summary>
        public Vector3 Gravity = Vector3.Zero;

        /// <summary>
        /// Controls how the particle velocity will change during their lifetime. If
        /// set to 1, particles will keep going at the same speed as when they were
        /// created. If set to 0, particles will slow down as they animate. If set
        /// to 2, particles will speed up as they animate.
        /// </summary>
        public float EndVelocity = 1;

        /// <summary>
        /// Range of values controlling how fast the particles rotate. Values for
        /// individual particles are randomly chosen from somewhere between these limits.
        /// </summary>
        public float MinRotateSpeed;
        public float MaxRotateSpeed;


        /// <summary>
        /// Range of values controlling the particle color and alpha, followed by
        /// the ranges for the particle size at creation and at the end of its life.
        /// Values for individual particles are randomly chosen from somewhere
        /// between these limits.
        /// </summary>
        public Color MinColor = Color.White;

        public Color MaxColor = Color.White;

        public float MinStartSize = 100;

        public float MaxStartSize = 100;

        public float MinEndSize = 100;

        public float MaxEndSize = 100;


        public BlendState BlendState = BlendState.NonPremultiplied;
    }

    /// <summary>
    /// Particles drawn as camera-facing textured quads. A subclass fills in its settings; AddParticle
    /// starts one particle, which moves, grows and fades until its duration has passed.
    /// </summary>
    public abstract class ParticleSystem : DrawableGameComponent
    {
        private struct Particle
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public Color Color;
            public float StartSize, EndSize, Age, Duration;
        }

        private readonly ParticleSettings _settings = new ParticleSettings();
        private readonly ContentManager _content;
        private readonly Random _random = new Random();
        private Particle[] _particles;
        private int _count;
        private Texture2D _texture;
        private BasicEffect _effect;
        private VertexPositionColorTexture[] _vertices;
        private Matrix _view = Matrix.Identity, _projection = Matrix.Identity;

        protected ParticleSystem( Game game, ContentManager content ) : base( game )
        {
            _content = content;
        }

        protected abstract void InitializeSettings( ParticleSettings settings );

        public override void Initialize()
        {
            InitializeSettings( _settings );
            _particles = new Particle[_settings.MaxParticles];
            _vertices = new VertexPositionColorTexture[_settings.MaxParticles * 6];
            base.Initialize();
        }

        protected override void LoadContent()
        {
            _texture = _content.Load<Texture2D>( _settings.TextureName );
            _effect = new BasicEffect( GraphicsDevice ) { TextureEnabled = true, VertexColorEnabled = true, Texture = _texture };
        }

        public void SetCamera( Matrix view, Matrix projection )
        {
            _view = view;
            _projection = projection;
        }

        /// <summary>
        /// Starts a particle at the position; the emitter's velocity counts by EmitterVelocitySensitivity.
        /// When the system is full the particle is dropped.
        /// </summary>
        public void AddParticle( Vector3 position, Vector3 velocity )
        {
            if ( _particles == null || _count == _particles.Length )
                return;
            float horizontal = MathHelper.Lerp( _settings.MinHorizontalVelocity, _settings.MaxHorizontalVelocity, (float)_random.NextDouble() );
            double angle = _random.NextDouble() * MathHelper.TwoPi;
            velocity *= _settings.EmitterVelocitySensitivity;
            velocity += new Vector3( horizontal * (float)Math.Cos( angle ),
                MathHelper.Lerp( _settings.MinVerticalVelocity, _settings.MaxVerticalVelocity, (float)_random.NextDouble() ),
                horizontal * (float)Math.Sin( angle ) );
            float duration = (float)_settings.Duration.TotalSeconds;
            _particles[_count++] = new Particle
            {
                Position = position,
                Velocity = velocity,
                Color = Color.Lerp( _settings.MinColor, _settings.MaxColor, (float)_random.NextDouble() ),
                StartSize = MathHelper.Lerp( _settings.MinStartSize, _settings.MaxStartSize, (float)_random.NextDouble() ),
                EndSize = MathHelper.Lerp( _settings.MinEndSize, _settings.MaxEndSize, (float)_random.NextDouble() ),
                Duration = duration / ( 1 + _settings.DurationRandomness * (float)_random.NextDouble() )
            };
        }

        /// <summary>
        /// Ages and moves the particles: velocity eases from its start to EndVelocity times it, plus gravity.
        /// </summary>
        public override void Update( GameTime gameTime )
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            for ( int i = 0; i < _count; i++ )
            {
                Particle p = _particles[i];
                p.Age += dt;
                if ( p.Age >= p.Duration )
                {
                    _particles[i--] = _particles[--_count];
                    continue;
                }
                float speed = MathHelper.Lerp( 1, _settings.EndVelocity, p.Age / p.Duration );
                p.Position += ( p.Velocity * speed + _settings.Gravity * p.Age ) * dt;
                _particles[i] = p;
            }
            base.Update( gameTime );
        }

        public override void Draw( GameTime gameTime )
        {
            if ( _count == 0 || _effect == null )
                return;
            Matrix invView = Matrix.Invert( _view );
            for ( int i = 0; i < _count; i++ )
            {
                Particle p = _particles[i];
                float life = p.Age / p.Duration;
                float half = MathHelper.Lerp( p.StartSize, p.EndSize, life ) / 2;
                Vector3 right = invView.Right * half, up = invView.Up * half;
                Color color = p.Color * ( 1 - life );
                int v = i * 6;
                _vertices[v] = new VertexPositionColorTexture( p.Position - right + up, color, Vector2.Zero );
                _vertices[v + 1] = new VertexPositionColorTexture( p.Position + right + up, color, Vector2.UnitX );
                _vertices[v + 2] = new VertexPositionColorTexture( p.Position - right - up, color, Vector2.UnitY );
                _vertices[v + 3] = _vertices[v + 2];
                _vertices[v + 4] = _vertices[v + 1];
                _vertices[v + 5] = new VertexPositionColorTexture( p.Position + right - up, color, Vector2.One );
            }
            _effect.View = _view;
            _effect.Projection = _projection;
            GraphicsDevice.BlendState = _settings.BlendState;
            GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            foreach ( EffectPass pass in _effect.CurrentTechnique.Passes )
            {
                pass.Apply();
                GraphicsDevice.DrawUserPrimitives( PrimitiveType.TriangleList, _vertices, 0, _count * 2 );
            }
        }
    }

    /// <summary>
    /// Star particles lasting 8 seconds, with a randomised duration and growing from size 2 to size
    /// 5. They have no vertical drift, gravity or spin.
    /// </summary>
    internal class BigStarParticleSystem : ParticleSystem
    {

        public BigStarParticleSystem( Game game, ContentManager content ) : base( game, content )
        {

        }

        protected override void InitializeSettings( ParticleSettings settings )
        {
            settings.TextureName = "Content/sprites/Effects/hologram_big_star";

            settings.MaxParticles = 300;

            // This is above zero, so lifetimes vary per particle.
            settings.DurationRandomness = 2;
            settings.Duration = TimeSpan.FromSeconds( 8 );

            settings.MinHorizontalVelocity = -1f;
            settings.MaxHorizontalVelocity = -3f;

            settings.MinVerticalVelocity = 0f;
            settings.MaxVerticalVelocity = 0f;

            settings.Gravity = new Vector3( 0, 0, 0 );
            // A value below 1 means the particles slow down over their life.
            settings.EndVelocity = .75f;
            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            settings.MinStartSize = 2;
            settings.MaxStartSize = 2;

            settings.MinEndSize = 5;
            settings.MaxEndSize = 5;

        }

    }
    


}
