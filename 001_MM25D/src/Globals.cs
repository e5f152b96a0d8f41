/*
 * Holds process-wide settings and state as static members shared by the rest of the game:
 * constants, cheat and challenge flags, two energy arrays, animation sets, a shared random source
 * and the fixed tick. The helper methods read the eight-entry flag arrays and the save data and
 * report whether all, or enough, entries are set.
 */
using System;
using System.Collections.Generic;
using MM25DContentLibBase;
using Microsoft.Xna.Framework;


namespace MM25D
{
    public static class Globals
    {
        /// <summary>
        /// Width over height, 16/9 or about 1.778.
        /// </summary>
        public const float AspectRatio = 16.0f / 9.0f;
        public const float TextureResizeFactor = .025f;
        public const string shader1 = "MultipleLights";
        public const string shader2 = "BlackAndWhite";
        public const string shader3 = "Sepia";
        public const string shader4 = "Tilt";
        public static TextureParameters TextureParams;


        public static bool paused = false;
        public static float timeInStage = 0;
        public static bool ShesezMesh = false;
        public static int ShakeIntensity = 2;
        public static bool ScreenShake = false;




        public const int EnergyHealthMax = 28;
        public const int EnergyWeaponMax = 28;
        public const int CellSize = 20;

        /// <summary>
        /// Eight flags each; BusterOnly and OneShotMan return true only when all eight are set, and
        /// the Reset methods clear all eight.
        /// </summary>
        public static bool[] busteronly = new bool[8];
        public static bool[] oneshotman = new bool[8];
        public static bool noetanks = true;
        public static bool nowahwee = true;
        public static int robotp1 = 0; //Used for Rush Coil warp.
        public static int robotp2 = 1;

        public static float[] TempEnergyP1 = new float[20];
        public static float[] TempEnergyP2 = new float[20];
        
        public static float RumbleLeftMotor = 1;
        public static float RumbleRightMotor = 1;

        public static bool FriendlyFire = false;
        public static bool QuickTank = false;
        public static bool MegaBuster = false;
        public static bool ProtoShield = false;
        public static bool BassDash = false;
        public static bool Equalizer = false;
        public static bool[] KhatCheats = new bool[7];
        /// <summary>
        /// Indices into KhatCheats: Supermode is title code 4.
        /// </summary>
        public enum CheatCodes { Supermode = 4 }
        public static bool[] DaltalixCheats = new bool[1];
        /// <summary>
        /// Stops at the first false entry, so an unset flag anywhere gives false.
        /// </summary>
        public static bool BusterOnly() {
            for (int a = 0; a < 8; a++)
                if (!busteronly[a])
                    return false;
            return true;
        }
        public static void ResetBusterOnly() {
            for (int a = 0; a < 8; a++)
                busteronly[a] = false;
        }
        public static bool OneShotMan() {
            for (int a = 0; a < 8; a++)
                if (!oneshotman[a])
                    return false;
            return true;
        }
        public static void ResetOneShotMan() {
            for (int a = 0; a < 8; a++)
                oneshotman[a] = false;
        }
        /// <summary>
        /// Counts set entries among indices 0 to 6, never counting index 1, and needs more than
        /// four, so five of the six eligible entries are enough: entries 0, 2, 3, 4 and 5 give a
        /// count of 5 and return true.
        /// </summary>
        public static bool AllTogether() {
            int count = 0;
            for (int a = 0; a < 7; a++)
                if (Configuration.Data.Save.defeatedTheGameWith[a] && a != 1)
                    count++;
            if (count > 4)
                return true;
            else
                return false;
        }
        public static TimeAttackSettings _TimeAttackSettings = new TimeAttackSettings();
        public static bool InvFlicker = true;
        public static string[] AIBUTTONS = new string[] { "I r Baboon." };

        public static string shaderUsed = "MultipleLights";

        public static Dictionary<String, AnimationSet> AnimationSets = new Dictionary<string, AnimationSet>();
        public static string DebugOutput = "";
        /// <summary>
        /// Seeded from the current millisecond component, so only seeds 0 to 999 occur.
        /// </summary>
        public static System.Random Random = new System.Random(DateTime.Now.Millisecond);
        public static bool loaded = false;
        public static float speedPlayer = 1;
        public static float speedEnemy = 1;
        /// <summary>
        /// A fixed step of one sixtieth of a second, about 0.0167.
        /// </summary>
        public static float GameTick = 1.0f / 60.0f;
    }
}
