/*
 * Plays one looping clip on a shared AudioSource, crossfading on changes: requests set newClip or
 * endSound, and Update lowers volume at fadeSpeed per second until zero, then swaps in the new
 * clip at maxVolume. init creates the single instance under ROOT and stores it in MANAGER. Mute
 * saves the pending or current clip in stopedClip so Unmute can restart it, and the static
 * muteSounds flag is raised while a started clip plays.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SoundManager : ObjBase
{
	public static SoundManager MANAGER;

	public static bool muteSounds;

	private AudioClip newClip;

	private AudioClip stopedClip;

	private bool endSound;

	private float fadeSpeed = 1f;

	private float maxVolume = 2f;

	private bool muteManager;

	private string onStartMessage;

	private AudioSource _audioSource;

	private AudioSource audioSource
	{
		get
		{
			if (_audioSource == null)
			{
				_audioSource = GetComponent<AudioSource>();
			}
			return _audioSource;
		}
	}

	public static void init()
	{
		// Only the first call creates the object; later calls leave MANAGER unchanged.
		if (MANAGER == null)
		{
			ROOT.initROOT();
			GameObject obj = new GameObject("SOUND MANAGER");
			obj.transform.parent = ROOT.Root.transform;
			MANAGER = obj.AddComponent<SoundManager>();
		}
	}

	private void Awake()
	{
		audioSource.rolloffMode = AudioRolloffMode.Linear;
		// Linear rolloff over a huge max distance with no doppler keeps the volume effectively
		// independent of listener position.
		audioSource.maxDistance = 1E+10f;
		audioSource.dopplerLevel = 0f;
		audioSource.loop = true;
	}

	private void Update()
	{
		if (newClip != null || endSound)
		{
			// The current clip fades out first; at fadeSpeed 1, a volume of 2 takes two seconds to
			// reach zero.
			if (audioSource.clip != null)
			{
				audioSource.volume = Mathf.Max(0f, audioSource.volume - fadeSpeed * Time.deltaTime);
				if (audioSource.volume <= 0f)
				{
					audioSource.clip = null;
				}
			}
			else
			{
				AudioClip audioClip = newClip;
				if (audioClip != null)
				{
					Object.Destroy(audioSource.clip);
					audioSource.clip = audioClip;
					audioSource.Play();
					// The new clip starts straight at maxVolume, with no fade-in.
					audioSource.volume = maxVolume;
					muteSounds = true;
				}
				newClip = null;
				// Once the old clip is gone, any stored onStartMessage is sent to this object and
				// cleared, whether or not a new clip started.
				SendMessage(onStartMessage);
				onStartMessage = null;
			}
		}
		else if (audioSource.clip != null && audioSource.volume < maxVolume)
		{
			// With nothing pending, volume climbs back toward maxVolume, so a fade-out cancelled
			// by requesting the same clip again recovers.
			audioSource.volume = Mathf.Min(maxVolume, audioSource.volume + fadeSpeed * Time.deltaTime);
		}
		// A clip that stopped playing is cleared, muteSounds drops, and DICTOR-OFF is sent up the
		// hierarchy.
		if (audioSource.clip != null && !audioSource.isPlaying)
		{
			audioSource.clip = null;
			muteSounds = false;
			SendMessageUpwards("MessageManager", "DICTOR-OFF", SendMessageOptions.DontRequireReceiver);
		}
	}

	public void startSound()
	{
		startSound(stopedClip);
		stopedClip = null;
	}

	public void startSound(AudioClip clip, string onStartMessage)
	{
		this.onStartMessage = onStartMessage;
		startSound(clip);
	}

	public void startSound(AudioClip clip)
	{
		if (!muteManager)
		{
			string clipName = null;
			if (clip != null)
			{
				clipName = clip.name;
				// A clip is queued only when nothing is loaded or its name differs from the
				// current or pending clip; asking for the playing clip again just cancels a
				// fade-out.
				if ((GetComponent<AudioSource>() != null && audioSource.clip == null) || (audioSource.clip.name != clipName || (newClip != null && newClip.name != clipName)))
				{
					newClip = clip;
				}
				endSound = false;
			}
			else
			{
				// A null clip asks Update to fade out and stop.
				endSound = true;
			}
			stopedClip = null;
		}
		else
		{
			// While muted, the clip is loaded without playing and remembered for Unmute.
			audioSource.clip = clip;
			stopedClip = clip;
		}
	}

	public void stopSound()
	{
		newClip = null;
		endSound = true;
		muteSounds = false;
	}

	public void setVolume(float volume)
	{
		maxVolume = volume;
		if (audioSource)
		{
			audioSource.volume = volume;
		}
	}

	public float GetVolume()
	{
		if (audioSource)
		{
			return audioSource.volume;
		}
		return -1f;
	}

	public void Mute()
	{
		// A pending clip takes priority over the loaded one, so Unmute restarts whatever was about
		// to play.
		if (newClip != null)
		{
			stopedClip = newClip;
		}
		else if (GetComponent<AudioSource>() != null)
		{
			stopedClip = audioSource.clip;
		}
		muteManager = true;
		stopSound();
	}

	public void Unmute()
	{
		muteManager = false;
		startSound(stopedClip);
	}

	public bool isMuted
	{
		get
		{
			return muteManager;
		}
		set
		{
			muteManager = value;
			if (muteManager)
			{
				Mute();
			}
			else
			{
				Unmute();
			}
		}
	}

	public bool IsMuted()
	{
		return muteManager;
	}
}
