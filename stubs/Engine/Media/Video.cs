// Stand-in for the Unity engine (UnityEngine.Video, UnityEngine.Handheld): video playback as state only (no decoding).
using System;
using System.Collections.Generic;
using UnityEngine.Video;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    /// <summary>Prepare completes on a later frame (isPrepared, prepareCompleted); Play/Pause/Stop drive isPlaying;
    /// time advances with game time while playing; the host ends playback with EngineHost.EndVideo, or fails the video
    /// (errorReceived, as Unity on a URL it cannot open) with EngineHost.FailVideo.</summary>
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        string m_Url;
        VideoSource m_Source = VideoSource.VideoClip;

        [NonSerialized] bool preparing;
        [NonSerialized] int prepareFrame;
        [NonSerialized] bool prepared;
        [NonSerialized] bool playing;
        [NonSerialized] bool playWhenPrepared;
        [NonSerialized] int playFrame;
        [NonSerialized] double playTime;

        [field: NonSerialized]
        public event EventHandler prepareCompleted;

        [field: NonSerialized]
        public event ErrorEventHandler errorReceived;

        public string url { get { return m_Url; } set { m_Url = value; } }
        public VideoSource source { get { return m_Source; } set { m_Source = value; } }
        public bool isPrepared { get { return prepared; } }
        public bool isPlaying { get { return playing; } }
        public double time { get { return playTime; } set { playTime = value; } }

        public void Prepare()
        {
            if (preparing) return;
            preparing = true;
            prepareFrame = Time.frameCount;
        }

        /// <summary>Plays at once when prepared, else prepares first and plays when that completes.</summary>
        public void Play()
        {
            if (prepared)
            {
                StartPlaying();
            }
            else
            {
                playWhenPrepared = true;
                Prepare();
            }
        }

        public void Pause()
        {
            playing = false;
            playWhenPrepared = false;
        }

        /// <summary>Stops, rewinds to 0 and releases the prepared state (as in Unity).</summary>
        public void Stop()
        {
            playing = false;
            playWhenPrepared = false;
            preparing = false;
            prepared = false;
            playTime = 0;
        }

        internal void EndPlayback()
        {
            playing = false;
            playWhenPrepared = false;
        }

        internal void Fail(string message)
        {
            preparing = false;
            EndPlayback();
            ErrorEventHandler handler = errorReceived;
            if (handler != null) handler(this, message);
        }

        void StartPlaying()
        {
            playing = true;
            playFrame = Time.frameCount;
        }

        internal override void EngineFrame()
        {
            if (preparing && Time.frameCount > prepareFrame)
            {
                preparing = false;
                prepared = true;
                if (playWhenPrepared)
                {
                    playWhenPrepared = false;
                    StartPlaying();
                }
                EventHandler handler = prepareCompleted;
                if (handler != null) handler(this);
            }
            else if (playing && Time.frameCount > playFrame)
            {
                playTime += Time.deltaTime;
            }
        }
    }
}

namespace UnityEngine
{
    public enum FullScreenMovieControlMode { Hidden }

    public enum FullScreenMovieScalingMode { AspectFill }

    public static class Handheld
    {
        /// <summary>Records the path in EngineHost.PlayedMovies; the movie counts as played at once.</summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            EngineHost.PlayedMovies.Add(path);
            return true;
        }
    }
}
