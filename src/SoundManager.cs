/*
 * Wraps an XACT engine with one wave bank and one sound bank from fixed paths, tracking a single
 * background-music cue. Mute mode silences only music, because both sound-effect methods ignore
 * it.
 */
using Microsoft.Xna.Framework.Audio;



namespace MissionToDepths

{

    public class SoundManager

    {

        private GameMain Game;

        AudioEngine audioEngine;

        WaveBank waveBank;

        SoundBank soundBank;

        Cue CurrentBGM;



        bool MuteMode;



        public SoundManager(GameMain game, bool mute)

        {

            Game = game;

            audioEngine = new AudioEngine("Content\\Audio\\MissionToDepthsAudio.xgs");

            waveBank = new WaveBank(audioEngine, "Content\\Audio\\Wave Bank.xwb");

            soundBank = new SoundBank(audioEngine, "Content\\Audio\\Sound Bank.xsb");

            MuteMode = mute;

        }



        public void Update()

        {

            // XACT needs this once per frame for cues to advance.
            audioEngine.Update();

        }



        public void PlayBGM(string name)

        {

            if (MuteMode)

                return;



            if (CurrentBGM != null)

            {

                // Asking for the current track does nothing, so it is not restarted, and a paused
                // track stays paused.
                if (CurrentBGM.Name == name)

                    return;

                else

                    CurrentBGM.Stop(AudioStopOptions.Immediate);

            }

            // A new cue is fetched each time because a stopped XACT cue cannot be replayed.
            CurrentBGM = soundBank.GetCue(name);

            CurrentBGM.Play();

        }

        public void PauseBGM()

        {

            if (MuteMode)

                return;



            if (CurrentBGM == null)

                return;

            CurrentBGM.Pause();

        }

        public void ResumeBGM()

        {

            if (MuteMode)

                return;



            if (CurrentBGM == null)

                return;

            CurrentBGM.Resume();

        }

        public void StopBGM()

        {

            if (MuteMode)

                return;



            if (CurrentBGM == null)

                return;

            CurrentBGM.Stop(AudioStopOptions.Immediate);

            // Clearing the cue lets a later PlayBGM with the same name start the track again.
            CurrentBGM = null;

        }



        public void PlaySE(string name)

        {

            soundBank.PlayCue(name);

        }

        public Cue PlayAndGetSE(string name)

        {

            // The playing cue is returned so the caller can stop it later.
            Cue cue = soundBank.GetCue(name);

            cue.Play();

            return cue;

        }

    }

}
