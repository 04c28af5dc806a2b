/*
 * Plays the game's music, one-off effects and spoken lines through XNA's SoundEffect API. Music
 * runs as one looping instance that CheckBackgroundFade fades out, swaps for the requested track
 * and fades back in, or eases toward a target volume; PlayBackground, ChangeVolume and
 * ReduceVolFor only set the fields it reads. Voices go through a short queue that CheckVoiceQueue
 * drains one line at a time, with a per-voice timer limiting repeats. LoadContent must run before
 * any playback, and Update must be called each frame for fades, voices and timed volume drops to
 * advance.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Tower
{
    public class SoundManager
    {
        /// <summary>
        /// Sizes the music array; PlayBackground and the methods calling it take 1-based track
        /// numbers, so track 7 is background[6].
        /// </summary>
        public const int NUM_BAC = 7;
        public const int NUM_SFX = 4;
        public const int SFX_CRASH = 0;
        public const int SFX_LOCKED = 1;
        public const int SFX_GO = 2;
        public const int SFX_TRIAL = 3;

        /// <summary>
        /// Slots 0–9 and 10–21 are filled from the Voice/B and Voice/H assets in LoadContent and
        /// 22–28 are the named lines below, so the count must stay one past the highest index.
        /// </summary>
        public const int NUM_VOICES = 29;
        public const int VOICE_FANFARE = 22;
        public const int VOICE_ONLINE = 23;
        public const int VOICE_ONLINENOBUY = 24;
        public const int VOICE_ONLINENOONE = 25;
        public const int VOICE_GREATEST = 26;
        public const int VOICE_TRIALEND = 27;
        public const int VOICE_ONLINENOACCOUNT = 28;


        /// <summary>
        /// At most three lines wait at once; RequestVoice drops any request made while the queue is
        /// full.
        /// </summary>
        public const int VOICE_QUEUE_LENGTH = 3;
        SoundEffect[] background = new SoundEffect[NUM_BAC];
		SoundEffect[] sfxs = new SoundEffect[NUM_SFX];
        SoundEffect[] voices = new SoundEffect[NUM_VOICES];
		
		/// <summary>
		/// voiceTimers counts down in Update while at or above zero; a voice can be queued only
		/// once its timer is below zero, and queuing resets it to that voice's entry in
		/// voiceDelays.
		/// </summary>
		float[] voiceDelays = new float[NUM_VOICES];
		float[] voiceTimers = new float[NUM_VOICES];
        
        int[] voiceQueue = new int[VOICE_QUEUE_LENGTH];
        int voiceQueueLength;
        /// <summary>
        /// Seconds left before the next queued voice may start; set to 5 whenever one begins.
        /// </summary>
        float voiceCountdown;

        public SoundEffect[] Sfxs
        {
            get { return sfxs; }
            set { sfxs = value; }
        }

        int playingBackIdx;
		SoundEffectInstance playingBackground;
        public int PlayingBackIdx
        {
            get { return playingBackIdx; }
        }
        public SoundEffectInstance PlayingBackground
        {
            get { return playingBackground; }
        }

        ContentManager soundContent;
		
		/// <summary>
		/// requestedBackIdx differing from playingBackIdx is what marks a track switch in progress.
		/// </summary>
		int requestedBackIdx;
		/// <summary>
		/// currFadetime counts down from totalFadeTime; a negative totalFadeTime means no fade-in
		/// is running.
		/// </summary>
		float currFadetime;
		float totalFadeTime;
		float requestedVolume;
		float playingVolume;
		/// <summary>
		/// Pending target for playingVolume, or -1 when none is pending.
		/// </summary>
		float changeVolume;
        float lowVolumeTime;
        public float LowVolumeTime
        {
            get { return lowVolumeTime; }
        }
		SoundEffectInstance playingVoice;
        public SoundManager()
        {
            voiceQueueLength = 0;
            voiceCountdown = 0;
            playingBackIdx = 0;
            requestedBackIdx = 0;
            currFadetime = -1;
            totalFadeTime = -1;
            playingVolume = 0.6f;
            requestedVolume = 0.6f;
            changeVolume = -1;
            lowVolumeTime = -1;
        }
        public void LoadContent()
        {
			soundContent = new ContentManager(G.TheGame.Services);
            soundContent.RootDirectory = "Content";

			background[0] = soundContent.Load<SoundEffect>("Music/EscapeToFreedom");
			background[1] = soundContent.Load<SoundEffect>("Music/PlaceWhereIBelong");
			background[2] = soundContent.Load<SoundEffect>("Music/GloryInBattle");
			background[3] = soundContent.Load<SoundEffect>("Music/DistantTales");
			background[4] = soundContent.Load<SoundEffect>("Music/WeWillStand");
			background[5] = soundContent.Load<SoundEffect>("Music/GloryAndGuts");
            background[6] = soundContent.Load<SoundEffect>("Music/FanfareVictor");

			// boss
			voices[0] = soundContent.Load<SoundEffect>("Voice/B1");
			voices[1] = soundContent.Load<SoundEffect>("Voice/B2");
			voices[2] = soundContent.Load<SoundEffect>("Voice/B3");
			voices[3] = soundContent.Load<SoundEffect>("Voice/B4");
			voices[4] = soundContent.Load<SoundEffect>("Voice/B5");
			voices[5] = soundContent.Load<SoundEffect>("Voice/B6");
			voices[6] = soundContent.Load<SoundEffect>("Voice/B7");
			voices[7] = soundContent.Load<SoundEffect>("Voice/B8");
			voices[8] = soundContent.Load<SoundEffect>("Voice/B9");
			voices[9] = soundContent.Load<SoundEffect>("Voice/B10");
			// hero
			voices[10] = soundContent.Load<SoundEffect>("Voice/H1");
			voices[11] = soundContent.Load<SoundEffect>("Voice/H2");
			voices[12] = soundContent.Load<SoundEffect>("Voice/H2B");
			voices[13] = soundContent.Load<SoundEffect>("Voice/H3");
			voices[14] = soundContent.Load<SoundEffect>("Voice/H4");
			voices[15] = soundContent.Load<SoundEffect>("Voice/H5");
			voices[16] = soundContent.Load<SoundEffect>("Voice/H6");
			voices[17] = soundContent.Load<SoundEffect>("Voice/H7");
			voices[18] = soundContent.Load<SoundEffect>("Voice/H8");
			voices[19] = soundContent.Load<SoundEffect>("Voice/H9");
			voices[20] = soundContent.Load<SoundEffect>("Voice/H10");
			voices[21] = soundContent.Load<SoundEffect>("Voice/H11");
            // extra
            
            
            voices[VOICE_FANFARE] = soundContent.Load<SoundEffect>("Voice/Fanfare");
            voices[VOICE_ONLINE] = soundContent.Load<SoundEffect>("Voice/Online");
            voices[VOICE_ONLINENOBUY] = soundContent.Load<SoundEffect>("Voice/OnlineNoBuy");
            voices[VOICE_ONLINENOONE] = soundContent.Load<SoundEffect>("Voice/OnlineNoOne");
            voices[VOICE_GREATEST] = soundContent.Load<SoundEffect>("Voice/GreatestEmpires");
            voices[VOICE_TRIALEND] = soundContent.Load<SoundEffect>("Voice/EndTrial");
            voices[VOICE_ONLINENOACCOUNT] = soundContent.Load<SoundEffect>("Voice/OnlineNoAcct");

		}

        public void ReduceVolFor(float seconds)
        {
            // ChangeVolume only sets a target, so the drop is eased in by CheckBackgroundFade;
            // Update restores MUSIC_VOL once the countdown passes zero.
            ChangeVolume(Defines.LOW_MUSIC_VOL); 
            lowVolumeTime = seconds;
        }
		// set the current volume to a specific value
        public void ChangeVolume(float vol)
        {
            // change volume gradually
            changeVolume = vol;
            // if requested volume is more than new vol, set requested vol to new vol
            if (requestedVolume > vol)
            {
                requestedVolume = vol;
            }
        }
		
        public void PlaySFX(int effect, float vol)
        {
            if(Defines.MUSIC_OFF)
            {
                return;
            }

            // LoadContent leaves sfxs untouched, so this plays whatever the Sfxs property holds;
            // effect is an index such as SFX_CRASH, and the zeros keep pitch and pan neutral.
            sfxs[effect].Play(vol, 0, 0);
        }
        // vol = the max volume of this background
		// idx is 1-based
		// fadetime is how long we should take to fade
        public void PlayBackground(int idx, float fadetime, float vol, bool loop)
        {
            if(Defines.MUSIC_OFF)
            {
                return;
            }
			// if we have something going on in the first place..
            if (playingBackground != null)
            {
				// if going to same thing as we are playing...
				if (idx == playingBackIdx)
				{				
					// if vol is different, go to it
                    if (playingVolume != vol)
                    {
                        changeVolume = vol; 
                    }
					totalFadeTime = -1;					
					// A switch still fading out is called off and the song is heard again.
					requestedBackIdx = idx;
					// Restores the full playingVolume at once, since a fade-out toward another
					// track may have left the instance quieter.
					playingBackground.Volume = playingVolume;
					return;
				}
				// otherwise..
                totalFadeTime = fadetime;
                // Nothing audible changes here yet; CheckBackgroundFade sees requestedBackIdx
                // differ from playingBackIdx and fades the current track out over fadetime seconds
                // before switching.
                currFadetime = fadetime;

                // in any case we want to go to requested song now
                requestedVolume = vol;
                requestedBackIdx = idx;
            }
            else // if not playing anything, just start it playing...
            {
				
				// With nothing playing, the track starts immediately at vol with no fade; idx 1
				// maps to background[0].
				playingBackground = background[idx-1].CreateInstance();
                playingBackground.IsLooped = loop; 
				playingBackground.Volume = vol;
                playingBackground.Play();
				requestedBackIdx = idx;
				playingBackIdx = idx;
				playingVolume = vol;
				totalFadeTime = -1;
            }
        }
        public void PlayNextBackground(float vol)
        {
            // Steps through tracks 1 to 6 in turn, saving the choice through G.Persist; e.g.
            // NextMusic 6 gives 7, which wraps to 1, so the victory track 7 is never picked here.
            int next = G.Persist.NextMusic + 1;
            if (next > 6)
            {
                next = 1;
            }
            G.Persist.NextMusic = next;
            G.Persist.Save();
            // If more than half a second of a ReduceVolFor drop remains, the new track starts at
            // the low level instead of vol.
            if (lowVolumeTime > 0.5f)
            {
                PlayBackground(next, 2, Defines.LOW_MUSIC_VOL, true);
            }
            else
            {
                PlayBackground(next, 2, vol, true);
            }
        }
        public void PlayFirstBackground(float vol)
        {
            PlayBackground(1, 2, vol, true);
        }

        public void PlayVictoryBackground(float vol)
        {
            if (lowVolumeTime > 0.5f)
            {
                PlayBackground(7, 0.8f, Defines.LOW_MUSIC_VOL, true);
            }
            else
            {
                PlayBackground(7, 0.8f, vol, true);
            }
        }

		public void PlayIntro(int idx)
		{
			
		}
		
        public void CheckVoiceQueue(GameTime gameTime)
        {
			float secs = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Keeps a 5-second gap after each line starts; the queue is read only once the
            // countdown reaches zero.
            if (voiceCountdown > 0)
            {
                voiceCountdown -= secs; 
                return;
            }
            if (voiceQueueLength == 0)
            {
                return;
            }
            if (playingVoice != null)
            {
                // The previous line is stopped and disposed before the next begins, so at most one
                // voice instance is kept.
                playingVoice.Stop();
                playingVoice.Dispose();
            }
            playingVoice = voices[voiceQueue[0]].CreateInstance();
            playingVoice.Volume = 0.6f;
            playingVoice.Play();
            // Pops the head by shifting the rest forward; e.g. queue 4,7,9 with length 3 plays 4
            // and leaves 7,9 with length 2.
            voiceQueueLength--;
            voiceCountdown = 5; 

            for (int i = 0; i < voiceQueueLength; i++)
            {
                voiceQueue[i] = voiceQueue[i+1];
            }
        }
		
		/// <summary>
		/// Background Management
		/// </summary>
		// check different management..
		public void CheckBackgroundFade(GameTime gameTime)
        {
            if(Defines.MUSIC_OFF)
            { 
                return; 
            }

			float secs = (float)gameTime.ElapsedGameTime.TotalSeconds;
			
			// first check if we are switching background
			if (requestedBackIdx != playingBackIdx)
			{
                // Fade-out phase of a switch: currFadetime falls toward zero each frame.
                currFadetime -= secs;
				
				// done
				if (currFadetime < 0)
				{
                // When the fade-out ends, the old instance is released and the requested track
                // starts near silence so the fade-in below ramps up from zero.
                playingBackground.Stop();
                playingBackground.Dispose();
					playingBackground = background[requestedBackIdx-1].CreateInstance();
                    playingBackground.IsLooped = true;
                    playingBackground.Volume = .00001f;
					playingBackground.Play();
					
					playingBackIdx = requestedBackIdx;
                    // A volume change asked for during the fade-out is where the new song goes.
                    playingVolume = changeVolume >= 0 ? changeVolume : requestedVolume;
					totalFadeTime = -1;
                    changeVolume = -1;
                    // The new track fades in over 2 seconds for track 1 and 0.5 seconds otherwise,
                    // handled by the same-music branch while totalFadeTime is positive.
                    if (requestedBackIdx == 1)// title screen
                    {
                        totalFadeTime = 2;
                    }
                    else
                    {
                        totalFadeTime = 0.5f;
                    }
					currFadetime = totalFadeTime;
						
				}
				else // transition
				{
					// fade from our old one
					float vol1 = playingVolume * currFadetime / totalFadeTime;
					// Volume scales with the fraction of the fade left; e.g. playingVolume 0.6,
					// totalFadeTime 2 and currFadetime 1 give 0.3. It is clamped to 0..1, the
					// range SoundEffectInstance.Volume accepts.
					if (vol1 > 1)
					{
						vol1 = 1;
					}
					if (vol1 < 0)
					{
						vol1 = 0;
					}
					playingBackground.Volume = vol1;					
				}
				
			}
			else // same music...
			{
				
				// check fade
				if (totalFadeTime > 0)
				{
					// Fade-in phase; a pending changeVolume waits until it ends, because this
					// branch returns first.
					currFadetime -= secs;
					
					// done
					if (currFadetime < 0)
					{
						float vol2 = playingVolume;
						if (vol2 > 1)
						{
							vol2 = 1;
						}
						if (vol2 < 0)
						{
							vol2 = 0;
						}
						
						playingBackground.Volume = vol2;						
						totalFadeTime = -1;
						return;
					}
					// e.g. playingVolume 0.6, totalFadeTime 0.5 and currFadetime 0.25 give 0.6 ×
					// 0.25 / 0.5 = 0.3.
					float vol = playingVolume * 
						(totalFadeTime - currFadetime) / totalFadeTime;
					if (vol > 1)
					{
						vol = 1;
					}
					if (vol < 0)
					{
						vol = 0;
					}
				
					playingBackground.Volume = vol;
					return;
				}
				// check volume
				if (changeVolume >= 0)
				{
					// Eases by at most 0.4 volume per second; e.g. from 0.6 toward 0.2 at 0.016 s
					// per frame each step is 0.0064, and the target is snapped to once it lies
					// within one step.
					float need = changeVolume - playingVolume;
                    float maxDif = 0.4f * secs;
					if (need < maxDif && need > -maxDif)
					{
						playingVolume = changeVolume;
						changeVolume = -1;
					}
					else 
					{
						if (need < 0)
						{
							need = -maxDif;
						}
						else
						{
                            need = maxDif;
						}
						playingVolume += need;
						
					}
					float vol = playingVolume;
					if (vol > 1)
					{
						vol = 1;
					}
					if (vol < 0)
					{
						vol = 0;
					}
					
					playingBackground.Volume = vol;					
				}			
						
			}
			
			
		}
        public void ClearBackGround()
        {
            // Nulling the instance makes the next PlayBackground start its track directly, with no
            // fade.
            if (playingBackground != null)
            {
                playingBackground.Stop();
                playingBackground.Dispose();
                playingBackground = null;
            }
        }

        public void Update(GameTime gameTime)
        {
            float secs = (float)gameTime.ElapsedGameTime.TotalSeconds;
            CheckVoiceQueue(gameTime);
                
			// Errors from the music fade and the low-volume countdown are caught and dropped, so
			// the voice timers below still tick every frame.
			try
			{
                CheckBackgroundFade(gameTime);
                if (lowVolumeTime > 0)
                {
                    lowVolumeTime -= secs;
                    // When the drop expires, music eases back up to MUSIC_VOL; lowVolumeTime stays
                    // negative afterwards, so this runs once.
                    if (lowVolumeTime < 0)
                    {
                        ChangeVolume(Defines.MUSIC_VOL); 
                    }
                }
            }
			catch
			{
			}
            for (int i = 0; i < NUM_VOICES; i++)
            {
                if (voiceTimers[i] >= 0)
                {
                    voiceTimers[i] -= secs;
                }
                
            }
        }
        public void RequestVoice(int idx)
        {
            if(Defines.VOICE_OFF)
            {
                return;
            }
            // A request is ignored while that voice's timer is still at or above zero or the queue
            // already holds three lines.
            if (voiceTimers[idx] < 0 && voiceQueueLength < VOICE_QUEUE_LENGTH)
            {
                voiceQueue[voiceQueueLength] = idx;
                voiceQueueLength++;
                voiceTimers[idx] = voiceDelays[idx];

            }
        }
	}
}
