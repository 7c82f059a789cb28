// Stand-in for the Unity engine (UnityEngine): the media part of EngineHost (sounds, movies, clips the host makes).
using System;
using System.Collections.Generic;
using UnityEngine.Video;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>Name of the clip of every AudioSource.Play, in order.</summary>
        public static readonly List<string> PlayedClips = new List<string>();

        /// <summary>Path of every Handheld.PlayFullScreenMovie, in order.</summary>
        public static readonly List<string> PlayedMovies = new List<string>();

        static partial void ResetMedia()
        {
            PlayedClips.Clear();
            PlayedMovies.Clear();
        }

        public static AudioClip MakeAudioClip(string name, float length)
        {
            return new AudioClip(name, length);
        }

        public static AnimationClip MakeAnimationClip(string name, float length)
        {
            AnimationClip clip = new AnimationClip();
            clip.name = name;
            clip.clipLength = length;
            return clip;
        }

        public static Sprite MakeSprite(string name)
        {
            Sprite sprite = new Sprite();
            sprite.name = name;
            return sprite;
        }

        /// <summary>Blocks (real time) until every WWW/UnityWebRequest request started so far has finished, so the
        /// next frame sees them done; false when maxSeconds pass first. Game time does not advance meanwhile.</summary>
        public static bool WaitForRequests(float maxSeconds = 10f)
        {
            return WebFetch.WaitAll(maxSeconds);
        }

        /// <summary>The video of this player reaches its end: playback stops.</summary>
        public static void EndVideo(VideoPlayer player)
        {
            player.EndPlayback();
        }

        /// <summary>The video of this player cannot be had: it stops preparing or playing and raises errorReceived.</summary>
        public static void FailVideo(VideoPlayer player, string message)
        {
            player.Fail(message);
        }
    }
}
