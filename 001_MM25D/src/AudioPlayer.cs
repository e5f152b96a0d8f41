/*
 * Plays game audio from one static place. Sound effects are loaded on first use into a cache keyed
 * by name, and each name is throttled. Music runs through a single current SoundEffectInstance.
 * Update starts songs added with addSongToQueue one after another whenever the current instance
 * has stopped. Each frame it also applies a fade-out and bends the music's pitch to
 * Globals.speedPlayer. Init must run before any sound-effect call, since it creates the throttle
 * table, and Play must come before addSongToQueue, because Play empties the queue.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace MM25D
{
    public static class AudioPlayer
    {
        /// <summary>
        /// Cache of loaded effects keyed by the name given to PlaySfx; entries are never removed
        /// here.
        /// </summary>
        private static Dictionary<string, SoundEffect> _soundsBank;
        private static List<SoundEffect> _songQueue;
        private static List<bool> _songQueueLoop;
        private static SoundEffect _se;
        private static SoundEffectInstance _sei;
        /// <summary>
        /// Last accepted start time per effect name, in Environment.TickCount milliseconds, read by
        /// the throttle.
        /// </summary>
        private static Dictionary<string, long> sfxplaying;
        private static bool _fadingout;
        private static float _fadingmilisecs;
        private static float _fadingelapsed;
        private static float _originalVolume;

        public static void Init()
        {
            // Recreated on every call, so throttle times reset, while an existing bank and queue
            // are kept.
            sfxplaying = new Dictionary<string, long>();
            if (_soundsBank == null)
            {
                _soundsBank = new Dictionary<string, SoundEffect>();
            }
            if (_songQueue == null)
            {
                _songQueue = new List<SoundEffect>();
                _songQueueLoop = new List<bool>();
            }

        }

        private static void LoadSFX(string name)
        {
            if (_soundsBank.ContainsKey(name))
            {
                return;
            }
            SoundEffect se;

            // Effects load through BaseContent, with the name appended to the Sfx folder path.
            se = MM25DGame.Instance.BaseContent.Load<SoundEffect>(_sfxDir + name);
            _soundsBank.Add(name, se);
        }
        /// <summary>
        /// Minimum gap in milliseconds between two starts of the same effect name.
        /// </summary>
        public static long PLAYINGTIME = 150; 
        public static void PlaySfx(string name)
        {

            SoundEffect se;

            long tick = Environment.TickCount;
            // Example: a start accepted at tick 1000 makes a call at 1100 return (100 < 150),
            // while one at 1160 plays and moves the stored time to 1160; rejected calls never
            // update the time.
            if (sfxplaying.ContainsKey(name))
            {
                if ((tick - sfxplaying[name]) < PLAYINGTIME)
                {
                    return;
                }
                sfxplaying[name] = tick;
            }
            else
            {
                sfxplaying.Add(name, tick);
            }

            if (_soundsBank.ContainsKey(name))
            {
                se = _soundsBank[name];
            }
            else
            {
                LoadSFX(name);
                se = _soundsBank[name];

            }
            if (!se.IsDisposed)
            {
                // Pitch follows Globals.speedPlayer in steps: above 2 gives 1, above 1 gives 0.5,
                // below 0.5 gives -0.75, below 1 gives -0.5, and exactly 1 keeps 0; e.g. speed 1.5
                // plays at pitch 0.5.
                float pitch = 0;
                if (Globals.speedPlayer > 2f)
                {
                    pitch = 1f;
                }
                else if (Globals.speedPlayer > 1f)
                {
                    pitch = .5f;
                }
                else if(Globals.speedPlayer < .5){
                    pitch = -.75f;
                }
                else if (Globals.speedPlayer < 1f)
                {
                    pitch = -.5f;
                }
                se.Play(Configuration.Data.Audio.SoundVolume, pitch, 0f);
            }
        }

        /// <summary>
        /// Same throttle as PlaySfx, but returns null when throttled, so callers must check; the
        /// instance plays at default pitch and belongs to the caller.
        /// </summary>
        public static SoundEffectInstance PlayNonLoopedSfx(string name)
        {

            SoundEffect se;

            long tick = Environment.TickCount;
            if (sfxplaying.ContainsKey(name))
            {
                if ((tick - sfxplaying[name]) < PLAYINGTIME)
                {
                    return null;
                }
                sfxplaying[name] = tick;
            }
            else
            {
                sfxplaying.Add(name, tick);
            }

            if (_soundsBank.ContainsKey(name))
            {
                se = _soundsBank[name];
            }
            else
            {
                LoadSFX(name);
                se = _soundsBank[name];
            }
            SoundEffectInstance sei = se.CreateInstance();
            sei.Volume = Configuration.Data.Audio.SoundVolume;
            sei.Play();
            return sei;

        }


        /// <summary>
        /// Not throttled; the returned instance loops until the caller stops or disposes it.
        /// </summary>
        public static SoundEffectInstance PlayLoopedSfx(string name)
        {
            SoundEffect se;
            if (_soundsBank.ContainsKey(name))
            {
                se = _soundsBank[name];
            }
            else
            {
                LoadSFX(name);
                se = _soundsBank[name];
            }
            SoundEffectInstance sei2 = se.CreateInstance();
            sei2.IsLooped = (true);
            sei2.Volume = Configuration.Data.Audio.SoundVolume;
            sei2.Play();
            return sei2;

        }

       

        /// <summary>
        /// Exceptions from stopping the current song are swallowed, and the queue is emptied so
        /// Update will not start a queued song afterwards.
        /// </summary>
        public static void Stop()
        {
            if (_sei != null)
            {
                try
                {
                    _sei.Stop();
                }
                catch
                {
                }
            }
            clearQueue();
            
            
        }
        /// <summary>
        /// _songsinqueue counts queued songs and _currentsong is the index of the next one Update
        /// will start.
        /// </summary>
        private static int _songsinqueue = 0;
        private static int _currentsong = 0;
       private static void clearQueue()
        {
            _songsinqueue = 0;
            _currentsong = 0;
            _songQueue.Clear();
            _songQueueLoop.Clear();
        }
        /// <summary>
        /// Songs load through Content, not BaseContent; the loop flag is kept at the same index in
        /// the parallel list.
        /// </summary>
        public static void addSongToQueue(string name, bool loop = false)
        {
            SoundEffect se = MM25DGame.Instance.Content.Load<SoundEffect>(_musicDir + name);
            _songQueue.Add(se);
            _songQueueLoop.Add(loop);
            _songsinqueue++;
        }

        private static string _sfxDir = "Content\\Sfx\\";
        private static string _musicDir = "Content\\Music\\";

        private enum PlayBackType
        {
            Default,
            Loop,
            Next,
            Previous
        };

        /// <summary>
        /// Cancels any fade and restores the saved volume before clearing the queue, then replaces
        /// the current instance.
        /// </summary>
        public static void Play(string filename, bool loop = false)
        {
           
            StopFadeOut();
            clearQueue();

            _se = MM25DGame.Instance.Content.Load<SoundEffect>(_musicDir + filename);
            // The old instance is disposed only while it is still playing.
            if (_sei != null && !_sei.IsDisposed)
            {
                if(_sei.State == SoundState.Playing){
                    _sei.Dispose();
                }
                
            }
            _sei = _se.CreateInstance();
            _sei.IsLooped = loop;
            _sei.Volume = Configuration.Data.Audio.MusicVolume;
            _sei.Play();

            // Also mirrors the loop flag onto MediaPlayer.IsRepeating, which does not affect the
            // SoundEffectInstance.
            MediaPlayer.IsRepeating = loop;
        }

        /// <summary>
        /// Changes only the current instance; the next Play or queued song starts again at the
        /// configured MusicVolume.
        /// </summary>
        public static void ChangeVolume(float newvolume)
        {
            if (_sei != null && !_sei.IsDisposed)
            {
                _sei.Volume = newvolume;
            }
           
        }
        
        /// <summary>
        /// Only records the start volume and duration, and Update does the ramp; nothing happens
        /// when no song is active.
        /// </summary>
        public static void FadeOutCurrentSong(float miliseconds)
        {
            if (_sei != null && !_sei.IsDisposed && _sei.State != SoundState.Stopped)
            {
                _fadingmilisecs = miliseconds;
                _fadingout = true;
                _fadingelapsed = 0;
                _originalVolume = _sei.Volume;
            }
        }

        public static void StopFadeOut()
        {
            _fadingout = false;
            _fadingelapsed = 0;
            if (_sei != null && !_sei.IsDisposed && _sei.State != SoundState.Stopped)
            {
                // Puts back the volume saved by the last FadeOutCurrentSong.
                _sei.Volume = _originalVolume;
            }
        }
        
        public static void Update(GameTime gt)
        {
            if (_sei != null && !_sei.IsDisposed && _sei.State != SoundState.Stopped)
            {
                // Same speed-to-pitch steps as PlaySfx, reapplied every frame so the music follows
                // speed changes.
                if (Globals.speedPlayer > 2f)
                {
                    
                    _sei.Pitch = 1f;
                }
                else if (Globals.speedPlayer > 1f)
                {
                    _sei.Pitch = .5f;
                }
                else if (Globals.speedPlayer < .5)
                {
                    _sei.Pitch = -.75f;
                }
                else if (Globals.speedPlayer < 1f)
                {
                    _sei.Pitch = -.5f;
                }
                else
                {
                    _sei.Pitch = 0;
                }

                if (_fadingout)
                {

                    // Example: start volume 0.8 over 1000 ms; after 250 ms the lerp factor is 0.25
                    // and the volume 0.6. Elapsed time is clamped at the duration, so the song
                    // keeps playing at volume 0 until it is stopped or replaced.
                    _fadingelapsed += gt.ElapsedGameTime.Milliseconds;

                    if (_fadingelapsed >= _fadingmilisecs)
                    {
                        _fadingelapsed = _fadingmilisecs;
                    }

                    _sei.Volume = MathHelper.Lerp(_originalVolume, 0, _fadingelapsed / _fadingmilisecs);
                }

            }
            
                // The queue only advances once some song has been started, since a null current
                // instance skips this. A queued song with loop set never reaches Stopped and so
                // ends the chain; e.g. "Boss" followed by a looped "Boss_loop" plays the intro
                // once, then the loop forever.
                if (_sei != null && !_sei.IsDisposed && _sei.State == SoundState.Stopped && _songsinqueue > _currentsong)
                {
                        _se = _songQueue[_currentsong];
                        // A disposed queued effect holds the queue at this index, checked again
                        // every frame.
                        if(_se.IsDisposed){
                            return;
                        }
                        if (_sei.State == SoundState.Playing)
                        {
                            _sei.Dispose();
                        }
                        _sei = _se.CreateInstance();
                        _sei.IsLooped = _songQueueLoop[_currentsong];
                        _sei.Volume = Configuration.Data.Audio.MusicVolume;
                        _sei.Play();

                        _currentsong++;
                }
           

           
        }
        

        public static string CurrentSong()
        {
            return null;
        }
        

        /// <summary>
        /// Paused songs count as not playing.
        /// </summary>
        public static bool IsMusicPlaying(){
            return _sei != null && !_sei.IsDisposed &&_sei.State == SoundState.Playing;
        }
    }
}
