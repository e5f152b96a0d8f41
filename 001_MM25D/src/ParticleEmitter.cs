/*
 * Spawns particles into a ParticleSystem at a fixed rate, however long each frame is. Time not
 * used for a spawn is carried into the next Update. Each particle is placed by interpolating along
 * the emitter's path between its previous and new positions, which spreads particles out along
 * fast movement.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using MM25DContentLibBase;
using MM25D;

namespace MM25D
{
    public class ParticleEmitter
    {
        /// <summary>
        /// Constructs a new particle emitter object.
        /// </summary>
        public ParticleEmitter( ParticleSystem particleSystem,
                                float particlesPerSecond, Vector3 initialPosition )
        {
            this.particleSystem = particleSystem;
            // Turns a rate into a spawn interval. For example, 20 per second gives 0.05 s.
            this.timeBetweenParticles = 1.0f / particlesPerSecond;
            this.previousPosition = initialPosition;
        }


        /// <summary>
        /// Updates the emitter. This should be called once per frame, and will
        /// add particles to the particle system based on how much time has elapsed.
        /// </summary>
        public void Update( GameTime gameTime, Vector3 newPosition )
        {
            if ( gameTime == null )
                throw new ArgumentNullException( "gameTime" );

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // A zero-length frame spawns nothing, but the previous position is still updated
            // below.
            if ( dt > 0 )
            {
                // The emitter's speed over this frame is passed to every particle spawned in it.
                Vector3 velocity = ( newPosition - previousPosition ) / dt;

                float timeToSpend = timeLeftOver + dt;
                // Trace with leftover 0.02, dt 0.1 and interval 0.05: timeToSpend is 0.12 and
                // currentTime starts at -0.02. Spawns happen at 0.03 (mu 0.3) and 0.08 (mu 0.8),
                // and 0.02 is carried over. The strict comparison means an exact interval is left
                // for the next frame.
                float currentTime = -timeLeftOver;

                while ( timeToSpend > timeBetweenParticles )
                {
                    currentTime += timeBetweenParticles;
                    timeToSpend -= timeBetweenParticles;

                    float mu = currentTime / dt;

                    Vector3 pos = Vector3.Lerp( previousPosition, newPosition, mu );

                    particleSystem.AddParticle( pos, velocity );
                }

                timeLeftOver = timeToSpend;
            }

            previousPosition = newPosition;
        }


        ParticleSystem particleSystem;
        float timeBetweenParticles;
        Vector3 previousPosition;
        float timeLeftOver;

    }

}
