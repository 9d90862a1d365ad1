// Stand-in for the SharpDX.MediaFoundation package (Windows' Media Foundation engine), which the
// package registry here does not serve. It holds only what SymeVia.ViewModels.MFPlayer calls: it
// keeps the source, time, rate, volume and mute that MFPlayer reads and writes, and raises CanPlay
// when a source is set. It decodes nothing, plays no sound and knows no duration. On Windows the
// real SharpDX.MediaFoundation 4.0.1 package replaces this project.
using System;
using System.IO;

namespace SharpDX.MediaFoundation
{
    public enum MediaEngineCreateFlags
    {
        None = 0,
        AudioOnly = 1
    }

    public enum MediaEngineEvent
    {
        CanPlay,
        Error,
        Ended
    }

    public delegate void MediaEngineNotifyDelegate(MediaEngineEvent mediaEvent, long param1, int param2);

    public static class MediaManager
    {
        /// <summary>
        /// Empty in this stub, whereas SharpDX starts Media Foundation here (and Shutdown stops
        /// it).
        /// </summary>
        public static void Startup(bool useLightVersion) { }

        public static void Shutdown() { }
    }

    public class MediaEngineClassFactory
    {
    }

    public class ByteStream : IDisposable
    {
        private Stream stream;

        public ByteStream(Stream sourceStream)
        {
            stream = sourceStream;
        }

        public bool IsDisposed { get; private set; }

        public void Close()
        {
            stream.Close();
        }

        public void Dispose()
        {
            stream.Dispose();
            IsDisposed = true;
        }
    }

    public class MediaEngine
    {
        private readonly MediaEngineEx engineEx;

        /// <summary>
        /// This stub ignores playbackCallback; only PlaybackEvent subscribers are notified.
        /// </summary>
        public MediaEngine(MediaEngineClassFactory factory, object attributes, MediaEngineCreateFlags createFlags, MediaEngineNotifyDelegate playbackCallback)
        {
            engineEx = new MediaEngineEx(this);
        }

        public event MediaEngineNotifyDelegate PlaybackEvent;

        public T QueryInterface<T>() where T : class
        {
            return engineEx as T;
        }

        internal void OnPlaybackEvent(MediaEngineEvent mediaEvent)
        {
            PlaybackEvent?.Invoke(mediaEvent, 0, 0);
        }
    }

    public class MediaEngineEx : IDisposable
    {
        private readonly MediaEngine engine;
        private ByteStream byteStream;

        internal MediaEngineEx(MediaEngine owner)
        {
            engine = owner;
            DefaultPlaybackRate = 1.0;
            PlaybackRate = 1.0;
            Volume = 1.0;
        }

        public double CurrentTime { get; set; }

        /// <summary>
        /// Always 0 here, unlike the real engine, which reports the loaded media's length.
        /// </summary>
        public double Duration { get { return 0; } }

        public double PlaybackRate { get; set; }

        public double DefaultPlaybackRate { get; set; }

        public double Volume { get; set; }

        public bool Muted { get; set; }

        public bool IsEnded { get { return false; } }

        public bool IsDisposed { get; private set; }

        public string Source
        {
            set { if (value == null) byteStream = null; }
        }

        public bool HasAudio()
        {
            return byteStream != null;
        }

        public void EnableTimeUpdateTimer(bool fEnableTimer) { }

        public void SetSourceFromByteStream(ByteStream byteStreamRef, string uRLRef)
        {
            byteStream = byteStreamRef;
            CurrentTime = 0;
            engine.OnPlaybackEvent(MediaEngineEvent.CanPlay);
        }

        /// <summary>
        /// Play and Pause do nothing in this stub, whereas the real engine starts and pauses
        /// playback.
        /// </summary>
        public void Play() { }

        public void Pause() { }

        public void Shutdown()
        {
            byteStream = null;
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
