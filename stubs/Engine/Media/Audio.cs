// Stand-in for the Unity engine (UnityEngine): AudioClip and AudioSource (no sound; playing is timed on game time).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear }

    public enum AudioType { OGGVORBIS, WAV }

    public sealed class AudioClip : Object
    {
        internal float clipLength;

        internal AudioClip(string name, float length)
        {
            this.name = name;
            clipLength = length;
        }

        public float length { get { return clipLength; } }

        /// <summary>Length in seconds read from a WAV (RIFF) or Ogg Vorbis header; 0 when unreadable.</summary>
        internal static float LengthOf(byte[] d)
        {
            if (d == null || d.Length < 12) return 0f;
            if (Tag(d, 0, "RIFF") && Tag(d, 8, "WAVE")) return WavLength(d);
            if (Tag(d, 0, "OggS")) return OggLength(d);
            return 0f;
        }

        static float WavLength(byte[] d)
        {
            long pos = 12;
            long byteRate = 0;
            while (pos + 8 <= d.Length)
            {
                long size = (uint)BitConverter.ToInt32(d, (int)pos + 4);
                if (Tag(d, pos, "fmt ") && pos + 20 <= d.Length)
                {
                    byteRate = (uint)BitConverter.ToInt32(d, (int)pos + 16);
                }
                else if (Tag(d, pos, "data"))
                {
                    long n = Math.Min(size, d.Length - pos - 8);
                    return byteRate > 0 ? (float)((double)n / byteRate) : 0f;
                }
                pos += 8 + size + (size & 1);
            }
            return 0f;
        }

        static float OggLength(byte[] d)
        {
            long pos = 0;
            long rate = 0;
            long granule = -1;
            while (pos + 27 <= d.Length && Tag(d, pos, "OggS"))
            {
                int segments = d[pos + 26];
                if (pos + 27 + segments > d.Length) break;
                long body = 0;
                for (int i = 0; i < segments; i++) body += d[pos + 27 + i];
                long start = pos + 27 + segments;
                if (rate == 0 && start + 16 <= d.Length && d[start] == 1 && Tag(d, start + 1, "vorbis"))
                {
                    rate = (uint)BitConverter.ToInt32(d, (int)start + 12);
                }
                long g = BitConverter.ToInt64(d, (int)pos + 6);
                if (g != -1) granule = g;
                pos = start + body;
            }
            return rate > 0 && granule > 0 ? (float)((double)granule / rate) : 0f;
        }

        static bool Tag(byte[] d, long pos, string tag)
        {
            if (pos + tag.Length > d.Length) return false;
            for (int i = 0; i < tag.Length; i++)
            {
                if (d[pos + i] != tag[i]) return false;
            }
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        float m_Volume = 1f;
        bool m_Loop;
        bool m_PlayOnAwake = true;
        AudioRolloffMode m_RolloffMode = AudioRolloffMode.Logarithmic;
        float m_DopplerLevel = 1f;
        float m_MaxDistance = 500f;

        [NonSerialized] bool playing;
        [NonSerialized] float startTime;

        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                // A different clip stops what was playing.
                if (!ReferenceEquals(value, m_Clip)) playing = false;
                m_Clip = value;
            }
        }

        /// <summary>Clamped to 0..1 as in Unity.</summary>
        public float volume { get { return m_Volume; } set { m_Volume = Math.Max(0f, Math.Min(1f, value)); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public AudioRolloffMode rolloffMode { get { return m_RolloffMode; } set { m_RolloffMode = value; } }
        public float dopplerLevel { get { return m_DopplerLevel; } set { m_DopplerLevel = value; } }
        public float maxDistance { get { return m_MaxDistance; } set { m_MaxDistance = value; } }

        /// <summary>True from Play until clip.length seconds of game time have passed (forever when loop), or Stop.</summary>
        public bool isPlaying
        {
            get
            {
                if (!playing || m_Clip == null) return false;
                // Unity reports the real playback, but here isPlaying is timed on Time.time. So a
                // clip whose header gave length 0 reads as stopped right after Play, and while
                // Time.time stays still a started clip never ends.
                return m_Loop || Time.time - startTime < m_Clip.length;
            }
        }

        public void Play()
        {
            if (m_Clip == null) return;
            playing = true;
            startTime = Time.time;
            // Unlike Unity, each Play also adds the clip's name to EngineHost.PlayedClips, even
            // when it restarts a clip that is already playing.
            EngineHost.PlayedClips.Add(m_Clip.name);
        }

        public void Stop()
        {
            playing = false;
        }
    }
}
