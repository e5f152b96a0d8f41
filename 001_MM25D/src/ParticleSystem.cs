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
