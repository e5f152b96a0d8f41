/*
 * Holds the data attached to physics entities, so collision code can tell which object an entity
 * belongs to and what kind it is.
 */
using System;

namespace MM25D
{
    public class EntityTag
    {
        /// <summary>
        /// The game object behind the entity; the elevator controller casts it to DynamicMeshObject
        /// to see which mesh a player stands on.
        /// </summary>
        public object Owner = null;
        public EntityType Type = EntityType.Undefined;
        public object extra = null;

        /// <summary>
        /// Members without a value count up from the one before: PushableBlockGhost through
        /// WeaponAux are 7 to 13, CameraBlock through QuickSand are 100 to 121, and Lava through
        /// TornadoBlow are 200 to 212; values 4 and 5 are unused.
        /// </summary>
        public enum EntityType
        {
            Undefined,

            PlayerRobot,
            EnemyRobot,
            WaterSurface,
            FallingPlatform = 6,
            PushableBlockGhost,
            PushableBlock,
            PushableBlockStop,
            GroundCheck,
            Ladder,
            WeaponProjectile,
            WeaponAux,
            PowerUp = 20,
            Invincible = 99,

            CameraBlock = 100,
            StageBlock,
            TriggerBlock,
            LaserBeam,
            DoubleButton,
            Button,
            Door,
            DisappearingBlock,
            Raft,
            MegaSnakey,
            MegaSnakeyHead,
            MegaSnakeyBend,
            BigOctopus,
            DestroyableBlock,
            BigBubble,
            SmallBubble,
            WaterPlatform,
            StageBlockEnemies,
            SpaceShipLanding,
            DestroyableSpaceBlock,
            UnDestroyableBlock,
            QuickSand,

            Lava = 200,
            Spike,
            Pit,
            Water,
            Wind,
            Time,
            Pendulum,
            Gravity,
            Teleporter,
            TornadoPlatform,
            Asteroid,
            Conveyor,
            TornadoBlow,
        }
    }
}
