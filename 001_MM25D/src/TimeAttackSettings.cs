/*
 * Holds the options for a time-attack run: the weapon flags, an e-tank count capped at 9, and an
 * integer IsTimeAttack. The eight weapon properties each test one bit of WeaponFlags, and
 * WeaponEnabled maps a weapon slot index onto those properties.
 */
using Microsoft.Xna.Framework;

namespace MM25D
{
    public class TimeAttackSettings
    {


        /// <summary>
        /// Indices 0 to 7 map in the order of the cases, so index 3 returns the PharaohShot bit; a
        /// negative index or one above 7 returns false.
        /// </summary>
        public bool WeaponEnabled(int index)
        {
            switch (index)
            {
                case 0:
                    return ShadowBladeEnabled;
                case 1:
                    return SearchSnakeEnabled;
                case 2:
                    return TimeSlowEnabled;
                case 3:
                    return PharaoShotEnabled;
                case 4:
                    return StarCrashEnabled;
                case 5:
                    return QuickBoomerangEnabled;
                case 6:
                    return TornadoBlowEnabled;
                case 7:
                    return LaserTridentEnabled;
                default:
                    return false;
            }
        }
        public int IsTimeAttack {get; set;}
        public WeaponModifierFlags WeaponFlags { get; set; }
        private int _etankCount;
        public int ETankCount
        {
            get { return _etankCount; }
            // Only the upper bound is enforced: setting 12 stores 9, while a negative value is
            // stored unchanged.
            set
            {
                _etankCount = value;
                if (_etankCount > 9)
                    _etankCount = 9;
            }
        }
        /// <summary>
        /// HasFlag is true only when every bit of the tested flag is set in WeaponFlags.
        /// </summary>
        public bool ShadowBladeEnabled { get {return WeaponFlags.HasFlag(WeaponModifierFlags.ShadowBlade);} }
        public bool SearchSnakeEnabled { get { return WeaponFlags.HasFlag(WeaponModifierFlags.SearchSnake); } }
        public bool TimeSlowEnabled { get { return WeaponFlags.HasFlag(WeaponModifierFlags.TimeSlow); } }
        public bool PharaoShotEnabled { get { return WeaponFlags.HasFlag(WeaponModifierFlags.PharaohShot); } }
        public bool StarCrashEnabled { get { return WeaponFlags.HasFlag(WeaponModifierFlags.StarCrash); } }
        public bool QuickBoomerangEnabled { get { return WeaponFlags.HasFlag(WeaponModifierFlags.QuickBoomerang); } }
        public bool TornadoBlowEnabled { get { return WeaponFlags.HasFlag(WeaponModifierFlags.TornadoBlow); } }
        public bool LaserTridentEnabled { get { return WeaponFlags.HasFlag(WeaponModifierFlags.LaserTrident); } }
    }
}
