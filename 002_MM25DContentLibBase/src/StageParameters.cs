/*
 * Top-level settings for one stage, read as content: the model assets, music with remix variants,
 * enemy names, the boss room, and lists of power-ups, camera switches, trigger objects, section
 * switchers and sections.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace MM25DContentLibBase
{
	public class StageParameters
	{
		public string ModelAsset;
		public List<string> SingleModels;

		public List<string> BGMusic;
		public string BGMusicLoop;

		public List<string> BGMusicRemix;
		public string BGMusicLoopRemix;
		
		//Enemies
		public List<string> Enemies;


		/// <summary>
		/// Optional: DeactivatedMeshes stays null and CameraFarPlaneDistance 0 when absent.
		/// </summary>
		[ContentSerializerAttribute(Optional = true)]
		public List<string> DeactivatedMeshes;

		[ContentSerializerAttribute(Optional = true)]
		public float CameraFarPlaneDistance;

		public AIControlBossRoom BossRoom;

		public List<PowerUpParameters> PowerUps;
		public List<CameraScopeParameters> CameraSwitches;
		public List<TriggerObjectParameters> TriggerObjects;
		public List<SectionSwitcherParameters> SectionSwitchers;
		public List<StageSectionParameters> StageSections;
	}
}
