/*
 * Camera trigger that, on activation, passes its CameraScopeParameters to the game camera, either
 * applied at once or through SetParams. It skips everything while the camera is in EDGE mode and
 * does nothing on deactivation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MM25DContentLibBase;


namespace MM25D
{
    /// <summary>
    /// Holds the method the designer will use later to place camera animations trigger points
    /// </summary>
    public class CameraSwitch : GameComponent, IActivatable
    {
        private CameraScopeParameters _params;
        public string UniqueName
        {
            get
            {
                return Params.Name;
            }
        }

        public CameraScopeParameters Params
        {
            get
            {
                return _params;
            }
            set
            {
                _params = value;
            }
        }

        public CameraSwitch(CameraScopeParameters cameraparams)
            : base(MM25DGame.Instance)
        {
            Params = cameraparams;
            MM25DGame.Instance.Components.Add(this);
        }

        public void Remove()
        {
            MM25DGame.Instance.Components.Remove(this);
        }

        public  void DoActivate(Object sender)
        {
            if (MM25DGame.Instance.Camera.Mode == CameraMode.EDGE)
            {
                return;
            }
            // The CameraAxisChange2 trigger on Wily5 stages mirrors player one's sprite, which
            // must belong to a ProtoMan.
            if (UniqueName.Equals("CameraAxisChange2") && StageScreen.Instance != null && StageScreen.Instance.GetStageName().Contains("Wily5"))
            {
                (MM25DGame.Instance.Players[0].Robot as ProtoMan).Sprite.MirrorHz = true;
            }
            if (UniqueName.Contains("achievement"))
            {
                // Names containing "achievement" carry the index after the colon, e.g.
                // "achievement:5" gives 5; a non-numeric tail makes int.Parse throw.
                int i = int.Parse(UniqueName.Substring(UniqueName.IndexOf(":") + 1));
                if (!Configuration.Data.Save.Achievements[i])
                {
                    AchievementNotification.ShowNotification(i);
                }
            }
            // setValues chooses instant application over SetParams.
            if (Params.setValues)
            {
                MM25DGame.Instance.Camera.SetParamsInstantly(Params);
            }
            else
            {
			    MM25DGame.Instance.Camera.SetParams(Params);
            }
        }

        public void DoDeactivate(Object sender)
        { }

        
    }
}
