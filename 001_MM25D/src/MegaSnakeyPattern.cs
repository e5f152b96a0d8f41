/*
 * Runs a list of MegaSnakey steps in order. Start resets the index and begins the first step;
 * Update forwards each frame to the current step and, once it reports Done, ends that step and
 * starts the next. Past the last step the pattern stops running and calls the snakey's Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public class MegaSnakeyPattern
    {

        private MegaSnakeyActionBase _action;
        private List<MegaSnakeyActionBase> _actionPattern = new List<MegaSnakeyActionBase>();
        /// <summary>
        /// A value of -1 means no step has been started.
        /// </summary>
        private int _actionID = -1;
        private bool _running;
        private float _speedFactor = 1f;
        private MegaSnakey _snakey;
        private bool _done;
        private float _speed;

        public MegaSnakeyActionBase GetAction()
        {
            return _action;
        }

        public float Speed()
        {
            return _speed;
        }

        public bool Done
        {
            get { return _done; }
            // Setting true ends the current step and starts the next one, so a step must already
            // have been started.
            set 
            {
                _done = value;
                if (_done)
                {
                    _action.End();
                    StartNextAction();
                }
            }
        }

        public MegaSnakeyPattern(MegaSnakey snakey, float Speed)
        {
            _snakey = snakey;
            _speed = Speed;
        }

        public void AddAction(MegaSnakeyActionBase action)
        {
            _actionPattern.Add(action);
        }

        public void Start(float speedFactor)
        {
            // Calls made while the pattern is running are ignored.
            if(_running)
            {
                return;
            }

            _speedFactor = speedFactor;
            _done = false;
            _running = true;
            _actionID = -1;
            StartNextAction();
        }

        private void StartNextAction()
        {
            _actionID++;

            // An empty list finishes at once and still resets the snakey.
            if (_actionID >= _actionPattern.Count)
            {
                _done = true;
                _running = false;
                _actionID = -1;
                _snakey.Reset();
                return;
            }

            _done = false;
            _action = _actionPattern[_actionID];
            _action.SetSnakey(_snakey);
            _action.Start();
        }

       public void Update(GameTime gametime)
       {
           if (_done && !_running)
           {
               return;
           }

           if (_action != null)
           {
               _action.Update(gametime);


               if (_action.Done)
               {
                   _action.End();
                   StartNextAction();
               }
           }
           else
           {
               // No step exists yet, so the first one is started here.
               StartNextAction();
           }
          
       }


    }
}
