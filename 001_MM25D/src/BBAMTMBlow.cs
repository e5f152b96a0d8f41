/*
 * Drives the tornado blow projectile fired by the tornado weapon. The constructor builds an 8-unit
 * physics box in the Weapons collision group, tagged as a TornadoBlow. Shoot records the sideways
 * drift direction and copies facing from the owner's sprite. Each Update then speeds the box
 * upward while it drifts sideways. The projectile removes itself once it is deactivated, or once
 * it has outlived its lifetime and left the screen.
 */
using System;
using System.Collections.Generic;
using BEPUphysics.Entities.Prefabs;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public class BBAMTMBlow : Projectile
    {
        /// <summary>
        /// Set by Shoot and added, scaled by 20, to the velocity on every Update, so Shoot must run
        /// before the first Update.
        /// </summary>
        Vector3 InitialDir;

        /// <summary>
        /// Milliseconds since the first Update; it drives both the speed ramp and the removal
        /// check.
        /// </summary>
        float _lifetime = 0;
        BBAMTornadoBuster parent;
        float LIFETIME = 1000;
        float FINALSPEED = 200;
        float TIMETOSPEEDUP = 1000; // Tiempo en milisegundos que se necesita para alcanzar la velocidad final.
        Dictionary<Robot, float> enemiesHit;

        public BBAMTMBlow(Vector3 position, bool xaxis, BBAMTornadoBuster p, Robot owner)
            : base(new Box(position, 8f, 8f, 8f), damageID.TORNADOSHOT, xaxis, owner)
        {
            this._size = 20;
            parent = p;
            this.Damage = 4;
            this.enemiesHit = new Dictionary<Robot, float>();
            this.TextureResizeFactor = 0.3f;
            CenterOffsetY = -15f;
            this.AnimationSet = Globals.AnimationSets["TornadoBlow"];
            this.setAnimationSequence("AirMan", false, 0, 0, -1, true);
            this.owner = owner;
            this.Body.Position = position;
            this.Body.CollisionInformation.CollisionRules.Group = CollisionDefinitions.CollisionGroups.Weapons;
            EntityTag tag = new EntityTag();
            tag.Owner = this;
            tag.Type = EntityTag.EntityType.TornadoBlow;
            tag.extra = "Blow";
            this.Body.Tag = tag;
        }
        public override void Shoot(Vector3 Position, Vector3 Direction)
        {
            this.InitialDir = Direction;
            // The condition reduces to !owner.Sprite.MirrorHz. When MirrorHz is true, both terms
            // would need InvertMovement to be true and false at once, so the result is false
            // whatever InvertMovement returns.
            this.MirrorHz = (!owner.Sprite.MirrorHz || owner.InvertMovement()) && (!owner.Sprite.MirrorHz || !owner.InvertMovement());
            this.FullRotateZ = owner.Sprite.FullRotateZ;
        }
        public override void Update(GameTime gameTime)
        {
            // An inactive blow removes itself and returns before base.Update runs.
            if (!isActive)
            {
                Remove();
                return;
            }
            this._lifetime += gameTime.ElapsedGameTime.Milliseconds;
            if (_lifetime < TIMETOSPEEDUP)
            {
                // Upward speed rises linearly from 0 to FINALSPEED; at 250 ms it is 200 * 250 /
                // 1000 = 50, plus the fixed sideways drift.
                this.Body.LinearVelocity = Vector3.Up * MathHelper.Lerp(0, FINALSPEED, (_lifetime / TIMETOSPEEDUP)) + this.InitialDir * 20f;
            }
            else
            {
                this.Body.LinearVelocity = Vector3.Up * FINALSPEED + this.InitialDir * 20f;
            }

            this.TextureResizeFactor = 0.3f;
            // Both conditions must hold, so a blow still on screen keeps rising past LIFETIME.
            if (_lifetime > LIFETIME && !OnScreen())
            {
                this.Remove();
            }
            base.Update(gameTime);
        }
    }
}
