/*
 * Keeps the game's settings in one static ConfigData instance that XmlSerializer reads from and
 * writes to an XML file. It also reads and writes numbered single- and multiplayer save files as
 * SaveFile objects. Load must run first: it deserializes the config, widens lists and progress
 * arrays that were stored with fewer entries, and on any failure builds defaults and writes them
 * back. Loading a save copies its fields into Data.Save and into game-wide state on
 * MM25DGame.Instance and Globals, and saving copies them the other way. Exceptions are swallowed,
 * so loaders return null or false and savers do nothing visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using System.IO;
using System.Xml.Serialization;

namespace MM25D
{
    //Static class because it only ever needs one instance
    public static class Configuration
    {
        /// <summary>
        /// A relative name, so the file is resolved against the process's current working
        /// directory.
        /// </summary>
        private const string _filename = "MM25DConfig.xml";
        /// <summary>
        /// Null until Load assigns it. The save loaders and savers below read it, so they depend on
        /// Load having run.
        /// </summary>
        public static ConfigData Data;

        #region Saving/Loading

        public static void Save()
        {
            try
            {
                // FileMode.Create replaces any existing config before writing. Any exception is
                // discarded without telling the caller.
                FileStream file = new FileStream(_filename, FileMode.Create);
                XmlSerializer serializer = new XmlSerializer(typeof(ConfigData));
                serializer.Serialize(file, Data);
                file.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads a single playe savefile
        /// </summary>
        /// <param name="which">the number of the savefile to load</param>
        /// <returns>SaveFile object loaded or null in case of any failure</returns>
        public static SaveFile LoadFileSingle(int which)
        {
            FileStream file = null;
            try
            {
                // The name is the prefix plus the slot number with no extension; for example, slot
                // 2 opens "saveS2" in the working directory.
                file = new FileStream("saveS" + which, FileMode.Open);
                XmlSerializer serializer = new XmlSerializer(typeof(SaveFile));
                SaveFile saveFile = (SaveFile)serializer.Deserialize(file);
                file.Close();
                return saveFile;
            }
            catch
            {
                // Reached with a live stream only when opening succeeded and deserialization
                // failed; file is still null if the open itself threw.
                if (file != null)
                {
                    file.Close();
                }
                return null;
            }
        }


        /// <summary>
        /// Loads a multiplayer savefile
        /// </summary>
        /// <param name="which">the number of the savefile to load</param>
        /// <returns>SaveFile object loaded or null in case of any failure</returns>
        public static SaveFile LoadFileMulti(int which)
        {
            FileStream file = null;
            try
            {
                // Same as LoadFileSingle but with the multiplayer prefix; for example, slot 3
                // opens "saveM3".
                file = new FileStream("saveM" + which, FileMode.Open);
                XmlSerializer serializer = new XmlSerializer(typeof(SaveFile));
                SaveFile saveFile = (SaveFile)serializer.Deserialize(file);
                file.Close();
                return saveFile;
            }
            catch
            {
                if (file != null)
                {
                    file.Close();
                }
                return null;
            }
        }

        /// <summary>
        /// Loads the config file
        /// </summary>
        public static void Load()
        {
            // Any earlier instance is dropped, so afterwards Data holds either the deserialized
            // config or, after a failure, fresh defaults.
            Data = null;
            FileStream file = null;
            try
            {
                file = new FileStream(_filename, FileMode.Open);
                XmlSerializer serializer = new XmlSerializer(typeof(ConfigData));
                Data = (ConfigData)serializer.Deserialize(file);

                // Pads each player's mapping to twelve entries, the same count as inputButtons, by
                // appending nulls, so a config stored with fewer bindings can still be indexed up
                // to 11. A Mapping with fewer than two lists throws at Mapping[1], which sends
                // Load into the default path.
                while (Data.Controls.Mapping[0].Count < 12)
                {
                    Data.Controls.Mapping[0].Add(null);
                }

                while (Data.Controls.Mapping[1].Count < 12)
                {
                    Data.Controls.Mapping[1].Add(null);
                }

                // An array stored shorter than the current size is replaced by a full-size array
                // with the old flags copied in. For example, a 5-entry defeatedTheGameWith becomes
                // 7 entries, with indices 5 and 6 false. Longer arrays are kept as they are.
                if (Data.Save.defeatedTheGameWith.Length < 7)
                {
                    bool[] temp = Data.Save.defeatedTheGameWith;
                    Data.Save.defeatedTheGameWith = new bool[7];
                    for (int i = 0; i < temp.Length; i++)
                    {
                        Data.Save.defeatedTheGameWith[i] = temp[i];
                    }
                }

                if (Data.Save.Achievements.Length < 20)
                {
                    bool[] temp = Data.Save.Achievements;
                    Data.Save.Achievements = new bool[20];
                    for (int i = 0; i < temp.Length; i++)
                    {
                        Data.Save.Achievements[i] = temp[i];
                    }
                }

                if (Data.Save.Unlockables.Length < 12)
                {
                    bool[] temp = Data.Save.Unlockables;
                    Data.Save.Unlockables = new bool[12];
                    for (int i = 0; i < temp.Length; i++)
                    {
                        Data.Save.Unlockables[i] = temp[i];
                    }
                }

                // Reached only when every step above succeeded; otherwise the catch closes the
                // stream.
                file.Close();
            }
            catch
            {
                if (file != null)
                {
                    file.Close();
                }
                // A missing file, a malformed document or a short Mapping all end here: defaults
                // are built and written to disk at once. Data must be assigned before Init,
                // because ConfigData.Init works through Configuration.Data rather than through its
                // own instance.
                Data = new ConfigData();
                Data.Init();
                Save();
            }
        }

        /// <summary>
        /// loads a singleplayer save file and applies the values to the current config
        /// </summary>
        /// <param name="which">the number of the save file to load</param>
        /// <returns>true if successful, false if file not found or in case of any other error</returns>
        public static bool LoadSaveFileSingle(int which)
        {
            try
            {
                FileStream file = new FileStream("saveS" + which, FileMode.Open);
                XmlSerializer serializer = new XmlSerializer(typeof(SaveFile));
                SaveFile save = (SaveFile)serializer.Deserialize(file);
                file.Close();

                // The float counts are cast to short, which truncates toward zero (3.7 becomes 3).
                // lives1 goes through its setter, which caps the value at 9 unless the game type
                // is VERSUS.
                Data.Save.etank1 = (short)save.etanks;
                Data.Save.etank2 = (short)save.etanks2;
                // The arrays are assigned by reference, so Data.Save takes the save's arrays along
                // with their lengths. If Data is still null, the exception lands in the catch and
                // the method returns false.
                Data.Save.defeatedStages = save.defeatedStages;
                Data.Save.Secrets = save.secrets;
                Data.Save.elapsedTime = save.gametime;
                Data.Save.lives1 = (short)save.lives;
                // Difficulty and busterOnly go to game-wide state rather than into Data.
                MM25DGame.Instance.Difficulty = save.difficulty;
                Globals.busteronly = save.busterOnly;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks if a savefile with the specified number exists
        /// </summary>
        /// <param name="which">Number of the file</param>
        /// <returns>returns true if the file was found</returns>
        public static bool FileExists(int which, StageSelectScreen.Mode stages)
        {
            try
            {
                FileStream file = null;

                // Any mode other than SINGLEPLAYER checks the multiplayer prefix.
                if (stages == StageSelectScreen.Mode.SINGLEPLAYER)
                {
                    if(File.Exists("saveS" + which))
                        file = new FileStream("saveS" + which, FileMode.Open);
                }
                else
                {
                    if(File.Exists("saveM" + which))
                        file = new FileStream("saveM" + which, FileMode.Open);
                }

                // file stays null when no such file exists. Otherwise the file is also opened
                // once, so a file that exists but cannot be opened returns false through the
                // catch.
                if (file == null)
                {
                    return false;
                }

                file.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// loads a savefile for multiplayer and applies the settings to the current config
        /// </summary>
        /// <param name="which">the number of the savefile to load</param>
        /// <returns>true if the file was loaded properly, false in any other case</returns>
        public static bool LoadSaveFileMulti(int which)
        {
            try
            {
                FileStream file = new FileStream("saveM" + which, FileMode.Open);
                XmlSerializer serializer = new XmlSerializer(typeof(SaveFile));
                SaveFile save = (SaveFile)serializer.Deserialize(file);
                file.Close();

                Data.Save.etank1 = (short)save.etanks;
                Data.Save.etank2 = (short)save.etanks2;
                // Both players' lives come from the single lives value in the file, and each
                // passes through its own setter and its cap.
                Data.Save.lives1 = (short)save.lives;
                Data.Save.lives2 = (short)save.lives;
                Data.Save.defeatedStages = save.defeatedStages;
                Data.Save.Secrets = save.secrets;
                Data.Save.elapsedTime = save.gametime;
                MM25DGame.Instance.Difficulty = save.difficulty;
                Globals.busteronly = save.busterOnly;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// saves the current config to a file for single player
        /// </summary>
        /// <param name="file">the number of the savefile</param>
        public static void SaveFileSinglePlayer(int file)
        {
            try
            {
                // The short counts widen exactly into the file's float fields; the loaders
                // truncate them back to short.
                SaveFile save = new SaveFile();
                save.defeatedStages = Data.Save.defeatedStages;
                save.etanks = Data.Save.etank1;
                save.gametime = Data.Save.elapsedTime;
                save.lives = Data.Save.lives1;
                save.secrets = Data.Save.Secrets;
                save.gametime = Data.Save.elapsedTime;
                save.difficulty = MM25DGame.Instance.Difficulty;
                save.busterOnly = Globals.busteronly;
                save.noetanks = Globals.noetanks;

                // FileMode.Create overwrites the slot; for example, slot 1 writes "saveS1". Any
                // failure while building or writing the save is swallowed.
                FileStream fs = new FileStream("saveS" + file, FileMode.Create);
                XmlSerializer serializer = new XmlSerializer(typeof(SaveFile));
                serializer.Serialize(fs, save);
                fs.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// saves the current config to a file for multiplayer
        /// </summary>
        /// <param name="file">the number of the savefile</param>
        public static void SaveFileMultiPlayer(int file)
        {
            try
            {
                SaveFile save = new SaveFile();
                save.defeatedStages = Data.Save.defeatedStages;
                save.etanks = Data.Save.etank1;
                save.etanks2 = Data.Save.etank2;
                save.lives = Data.Save.lives1;
                save.gametime = 0;
                save.busterOnly = Globals.busteronly;
                save.noetanks = Globals.noetanks;
                save.secrets = Data.Save.Secrets;
                save.gametime = Data.Save.elapsedTime;
                save.difficulty = MM25DGame.Instance.Difficulty;

                // For example, slot 4 writes "saveM4", replacing any earlier file in that slot.
                FileStream fs = new FileStream("saveM" + file, FileMode.Create);
                XmlSerializer serializer = new XmlSerializer(typeof(SaveFile));
                serializer.Serialize(fs, save);
                fs.Close();
            }
            catch
            {
            }
        }

        #endregion Saving/Loading

        /// <summary>
        /// Twelve control names, matching the twelve entries per player that
        /// ConfigData_Controls.Init creates and Load pads to.
        /// </summary>
        public enum inputButtons { UP, DOWN, LEFT, RIGHT, SHOOT, JUMP, QUICKMENU, NEXTWPN, PREVWPN, START, CANCEL, ETANK };
    }

    /// <summary>
    /// A plain data object whose public fields XmlSerializer writes and reads. The array sizes here
    /// are only defaults for a new instance, since the save methods assign Data's arrays and
    /// deserialization builds arrays from the file.
    /// </summary>
    public class SaveFile
    {
        public double gametime = 0.0;
        /// <summary>
        /// These counts are floats here but shorts in ConfigData_Save, and the loaders cast them
        /// back.
        /// </summary>
        public float lives = 0;
        public float etanks2 = 0;
        public float etanks = 0;
        public StageSelectScreen.Difficulty difficulty;
        public Boolean[] defeatedStages = new Boolean[9];
        public Boolean[] secrets = new Boolean[6];
        public Boolean[] busterOnly = new Boolean[8];
        public Boolean noetanks = true;
    }

    public class ConfigData
    {
        /// <summary>
        /// Must be called on the instance already stored in Configuration.Data, since it
        /// initializes that object's sections. Graphics, Audio, Misc and Debug rely only on their
        /// field initializers.
        /// </summary>
        public void Init()
        {
            Configuration.Data.Controls.Init();
            Configuration.Data.Network.Init();
            Configuration.Data.Save.Init();
        }

        public ConfigData_Graphics Graphics = new ConfigData_Graphics();
        public ConfigData_Audio Audio = new ConfigData_Audio();
        public ConfigData_Misc Misc = new ConfigData_Misc();
        public ConfigData_Controls Controls = new ConfigData_Controls();
        public ConfigData_Debug Debug = new ConfigData_Debug();
        public ConfigData_Network Network = new ConfigData_Network();
        public ConfigData_Save Save = new ConfigData_Save();

        public class ConfigData_Graphics
        {
            public bool FullScreen = false;

            /// <summary>
            /// the id of the display mode as listed in the current GraphicsDevices SupportedDisplayModes list
            /// </summary>
            public int DisplayModeID = -1;
        }

        public class ConfigData_Audio
        {
            public bool Remix = true;
            public float MusicVolume = 0.5F;
            public float SoundVolume = 0.5F;
        }

        public class ConfigData_Misc
        {
            public bool FriendlyFire = false;
            public bool QuickTank = false;
            public bool MegaBuster = false;
            public bool ProtoShield = false;
            public bool BassDash = false;
            public bool Equalizer = false;
            public int Filter;
        }

        /// <summary>
        /// XmlInclude lets XmlSerializer write and read the object-typed Mapping entries as these
        /// concrete types. A slot can therefore hold a keyboard key or a gamepad button, axis, POV
        /// or slider binding.
        /// </summary>
        [XmlInclude(typeof(PadKey))]
        [XmlInclude(typeof(Keys))]
        [XmlInclude(typeof(PadAxis))]
        [XmlInclude(typeof(PadPov))]
        [XmlInclude(typeof(PadSlider))]
        public class ConfigData_Controls
        {
            public void Init()
            {
                // Builds player 1's twelve default keyboard bindings. Init appends to Mapping
                // without clearing it, so a second call would leave four lists.
                List<Object> pl1 = new List<object>();
                pl1.Add((Keys)38);
                pl1.Add((Keys)40);
                pl1.Add((Keys)37);
                pl1.Add((Keys)39);
                pl1.Add((Keys)90);
                pl1.Add((Keys)88);
                pl1.Add((Keys)162); //left ctrl
                pl1.Add((Keys)67);
                pl1.Add((Keys)86);
                pl1.Add((Keys)13);
                pl1.Add((Keys)27);
                pl1.Add((Keys)32);
                this.Mapping.Add(pl1);

                // Player 2's list becomes Mapping[1] after player 1's at index 0; these are the
                // two lists that Load pads.
                List<Object> pl2 = new List<object>();
                pl2.Add((Keys)87);
                pl2.Add((Keys)83);
                pl2.Add((Keys)65);
                pl2.Add((Keys)68);
                pl2.Add((Keys)70);
                pl2.Add((Keys)71);
                pl2.Add((Keys)160); //left shift
                pl2.Add((Keys)69);
                pl2.Add((Keys)81);
                pl2.Add((Keys)49);
                pl2.Add((Keys)53);
                pl2.Add((Keys)52);
                this.Mapping.Add(pl2);
            }
            public List<List<object>> Mapping = new List<List<object>>(); //a list of joystick-input to game controls mappings
        }

        public class ConfigData_Network
        {
            //fill this with initial data
            public void Init()
            {
                PreferredHosts.Add("localhost");
            }

            public List<String> PreferredHosts = new List<string>();
        }
        
        public class ConfigData_Save
        {
            public short etank1;
            public short etank2;
            public bool remix;
            /// <summary>
            /// Outside VERSUS, values above 9 are stored as 9 (12 becomes 9), while negative values
            /// pass unchanged; in VERSUS, any value is stored. XmlSerializer sets this public
            /// property too, so loaded config values go through the same check.
            /// </summary>
            public short lives1 { get { return _lives1; } set { if(MM25DGame.Instance.Gametype == GameType.VERSUS) _lives1 = value; else { if(value > 9) value = 9; _lives1 = value; } } }
            private short _lives1;
            public short lives2 { get { return _lives2; } set { if(MM25DGame.Instance.Gametype == GameType.VERSUS) _lives2 = value; else { if(value > 9) value = 9; _lives2 = value; } } }
            private short _lives2;
            public short points;

            public bool[] defeatedTheGameWith = new bool[7];
            public bool[] defeatedStages = new bool[9];
            public bool[] Achievements = new bool[20];
            public bool[] Secrets = new bool[4];

            public bool[] Unlockables = new bool[12];

            /// <summary>
            /// Init adds to these lists without clearing them, so calling it again adds duplicate
            /// robot names.
            /// </summary>
            public List<string> availableRobots = new List<string>();
            public List<string> weapons = new List<string>();

            public double elapsedTime = 0.0;

            public void Init()
            {
                availableRobots.Add("MegaMan");
                availableRobots.Add("ProtoMan");

                for (int i = 1; i < defeatedStages.Length; i++)
                {
                    defeatedStages[i] = false;
                }

                for (int i = 0; i < Achievements.Length; i++)
                {
                    Achievements[i] = false;
                }

                for (int i = 0; i < Secrets.Length; i++)
                {
                    Secrets[i] = false;
                }

                etank1 = etank2 = 0;
                // Writes the backing fields directly, so the starting value of 4 skips the setters
                // and their game-type check.
                _lives1 = _lives2 = 4;
                elapsedTime = 0.0;
            }
        }

        public class ConfigData_Debug
        {
            public bool DrawStageWireframes = false;
            public bool DrawPlayerHitbox = false;
        }
    }

    public class PadKey
    {
        public short PadID;
        public short ButtonID;


        /// <summary>
        /// Returns the same instance after setting both fields, so a binding can be created and
        /// stored in one expression. The implicit parameterless constructor is the one
        /// XmlSerializer uses.
        /// </summary>
        public PadKey Init(short padid, short buttonid)
        {
            PadID = padid;
            ButtonID = buttonid;
            return this;
        }
    }

    public class PadAxis
    {
        public short PadID;
        public Int64 AxisId;
        public Boolean positive;

        /// <summary>
        /// The int axis id widens to the Int64 field without loss.
        /// </summary>
        public PadAxis Init(short padid, int axisid, Boolean positive)
        {
            this.PadID = padid;
            this.AxisId = axisid;
            this.positive = positive;
            return this;
        }
    }

    public class PadPov
    {
        public short PadID;
        public short value;
        public short pov;

        public PadPov Init(short padid, short value, short pov)
        {
            this.value = value;
            this.PadID = padid;
            this.pov = pov;

            return this;
        }
    }

    public class PadSlider
    {
        public short PadID;
        public short SliderID;
        public Boolean positive;

        public PadSlider Init(short padID, short sliderid, Boolean positive)
        {
            PadID = padID;
            SliderID = sliderid;
            this.positive = positive;

            return this;
        }
    }
}
