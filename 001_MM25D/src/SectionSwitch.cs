/*
 * A one-shot section switch that registers itself as a game component. The first activation makes
 * its SectionID the stage's current section, unloads the section two behind it and loads the next
 * one. Later activations do nothing. Triggers reach it through IActivatable.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MM25D
{
    public class SectionSwitch : GameComponent, IActivatable
    {
        bool _activated;
        MM25DContentLibBase.SectionSwitcherParameters _params;

        public string UniqueName
        {
            get { return _params.Name; }
        }

        public SectionSwitch(MM25DContentLibBase.SectionSwitcherParameters sectionswitchparams)
            : base(MM25DGame.Instance)
        {
            _params = sectionswitchparams;
            MM25DGame.Instance.Components.Add(this);
        }

        public void DoActivate(object sender)
        {
            // _activated is set at the end of this method, so repeated trigger hits cannot unload
            // or load sections twice.
            if (_activated)
                return;

            if (sender is TriggerObject)
                if ((sender as TriggerObject).UniqueName.Equals("Trigger20") && StageScreen.Instance.stage.StageParameters.ModelAsset.Contains("Wily1_singleplayer") || (sender as TriggerObject).UniqueName.Equals("Trigger36") && StageScreen.Instance.stage.StageParameters.ModelAsset.Contains("Wily1"))
                    AudioPlayer.FadeOutCurrentSong(6000);
            // For SectionID 5, section 5 becomes current, section 3 is removed and section 6 is
            // loaded.
            StageScreen.Instance.CurrentSection = _params.SectionID;
            StageScreen.Instance.stage.RemoveSection(_params.SectionID-2);
            StageScreen.Instance.stage.LoadSection(_params.SectionID+1);
            _activated = true;
        }

        public void Remove()
        {
            MM25DGame.Instance.Components.Remove(this);
        }

        public void DoDeactivate(object sender)
        {
        }
    }
}
