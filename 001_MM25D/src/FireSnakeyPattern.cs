/*
 * Plays a list of FireSnakey actions in order. Start spreads the pattern's duration over its Move
 * actions by path length. Update steps the current action and starts the next once it reports
 * Done. After the last action, Done turns true, running stops and the snakey is Reset.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace MM25D
{
    public class FireSnakeyPattern
    {
        private FireSnakeyActionBase _action;
        private List<FireSnakeyActionBase> _actionPattern = new List<FireSnakeyActionBase>();
        private int _actionID = -1;
        private bool _running;
        private FireSnakey _snakey;
        private float _duration;
        private float _speedFactor = 1;

        private bool _done;
        public bool Done
        {
            get { return _done; }
            set { _done = value; }
        }

        public FireSnakeyPattern(FireSnakey snakey, float duration)
        {
            _snakey = snakey;
            _duration = duration;
        }

        public void AddAction(FireSnakeyActionBase action)
        {
            _actionPattern.Add(action);
        }

        /// <summary>
        /// Ignored while running; speedFactor scales the whole duration. Example: duration 2,
        /// factor 0.5 and moves of length 30 and 10 give travel 40 and speed 40 / 1 = 40. The move
        /// times are 1 / (40/30) = 0.75 and 1 / (40/10) = 0.25, which add up to duration times
        /// factor.
        /// </summary>
        public void Start(float speedFactor)
        {
            if (_running)
                return;

            _speedFactor = speedFactor;
            _done = false;
            _running = true;
            _actionID = -1;

            float travel = 0;

            for (int i = 0; i < _actionPattern.Count; i++)
            {
                _actionPattern[i].SetSnakey(_snakey);
                // The exact type comparison skips subclasses of Move, so only plain Move actions
                // count toward travel and get Init.
                if (_actionPattern[i].GetType() == typeof(FireSnakeyActionBase.Move))
                {
                    FireSnakeyActionBase.Move tm = (FireSnakeyActionBase.Move)_actionPattern[i];
                    travel += tm.GetMoveTo.Length();
                }
            }

            float speednormal = travel / _duration;
            float speedmod = travel / (_duration * _speedFactor);

            float targetFPS = MM25DGame.GameTick;

            for (int i = 0; i < _actionPattern.Count; i++)
            {
                if (_actionPattern[i].GetType() == typeof(FireSnakeyActionBase.Move))
                {
                    FireSnakeyActionBase.Move tm = (FireSnakeyActionBase.Move)_actionPattern[i];
                    tm.Init(speedmod, (_duration * _speedFactor) / (travel / tm.GetMoveTo.Length()));
                }
            }

            StartNextAction();
        }

        private void StartNextAction()
        {
            // _actionID starts at -1, so the first call selects action 0.
            _actionID++;
            if (_actionID >= _actionPattern.Count)
            {
                _done = true;
                _running = false;
                _actionID = -1;
                _snakey.Reset();
                return;
            }

            _action = _actionPattern[_actionID];
            _action.Start();
        }

        public void Update(GameTime gametime)
        {
            if (_action != null)
            {
                _action.Update(gametime);
                if (_action.Done)
                {
                    _action.End();
                    StartNextAction();
                }
            }
        }
    }
}
