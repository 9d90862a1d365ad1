/*
 * Wraps a Media Foundation media engine, created through SharpDX in audio-only mode, to load,
 * play, pause, stop and close one audio source at a time. Loading wraps the data in a ByteStream
 * and hands it to the engine on a thread-pool task. That task then polls every 100 ms until
 * isClose or isError is set, clears the engine source and signals waitHandle. CloseMedia and the
 * error path set those flags and wait up to 3.5 seconds on waitHandle before MediaInit releases
 * the stream. Engine events are re-raised through a scheduler captured in the constructor, so the
 * player must be built on a thread with a synchronization context.
 */
using SharpDX.MediaFoundation;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SymeVia.ViewModels
{
    internal class MFPlayer : IDisposable
    {
        private MediaEngineEx engineEX;
        /// <summary>
        /// Reset by the loading task when polling starts and set when polling ends;
        /// WaitEngineFinish blocks on it.
        /// </summary>
        private ManualResetEvent waitHandle;
        /// <summary>
        /// Set by CloseMedia and read by the polling loop on another thread; it ends the loop and
        /// clears the engine source.
        /// </summary>
        private bool isClose;
        /// <summary>
        /// Set by the Error event handler; it ends the polling loop just as isClose does.
        /// </summary>
        private bool isError;
        /// <summary>
        /// Captured from the constructing thread; TaskScheduler.FromCurrentSynchronizationContext
        /// throws if that thread has no context.
        /// </summary>
        private TaskScheduler thScheduler;

        public event EventHandler MediaOpened;
        protected virtual void OnMediaOpened()
        {
            MediaOpened?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<FailedEventArgs> MediaFailed;
        protected virtual void OnMediaFailed(FailedEventArgs e)
        {
            MediaFailed?.Invoke(this, e);
        }

        public event EventHandler MediaEnded;
        protected virtual void OnMediaEnded()
        {
            MediaEnded?.Invoke(this, EventArgs.Empty);
        }

        private enum PlayState
        {
            None,
            Playing,
            Pause,
            Stop,
            End
        }
        /// <summary>
        /// Set by Play, Pause and Stop, set to End by the Ended event, and reset to None when the
        /// polling loop exits.
        /// </summary>
        private PlayState State { get; set; }

        public bool IsPlaying { get => State == PlayState.Playing; }
        public bool IsPause { get => State == PlayState.Pause; }
        public bool IsEnded { get => State == PlayState.End; }
        public ByteStream MediaSource { get; private set; }
        public string MediaName { get; private set; } = string.Empty;
        public bool HasAudio { get => engineEX.HasAudio(); }

        public TimeSpan Position
        {
            // Before audio is loaded, reads return zero and writes are ignored.
            get => HasAudio ? TimeSpan.FromSeconds(engineEX.CurrentTime) : TimeSpan.Zero;
            set
            {
                if (HasAudio)
                {
                    engineEX.CurrentTime = value.TotalSeconds;
                }
            }
        }
        public TimeSpan Duration { get => HasAudio ? TimeSpan.FromSeconds(engineEX.Duration) : TimeSpan.Zero; }

        public double SpeedRate
        {
            // Setting writes both the default and the current rate, so a rate chosen before
            // loading is still reported by the getter.
            get => HasAudio ? engineEX.PlaybackRate : engineEX.DefaultPlaybackRate;
            set
            {
                engineEX.DefaultPlaybackRate = value;
                engineEX.PlaybackRate = value;
            }
        }

        public double Volume
        {
            get => engineEX.Volume;
            set => engineEX.Volume = value;
        }

        public bool IsMute
        {
            get => engineEX.Muted;
            set => engineEX.Muted = value;
        }

        public MFPlayer()
        {
            isClose = false;
            isError = false;
            waitHandle = new ManualResetEvent(false);
            thScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            // Each player starts Media Foundation once and shuts it down once: in Dispose, or in
            // the finalizer if Dispose is never called, since Dispose suppresses finalization.
            MediaManager.Startup(false);
            var factory = new MediaEngineClassFactory();
            var engine = new MediaEngine(factory, null, MediaEngineCreateFlags.AudioOnly, null);
            engine.PlaybackEvent -= MediaEngine_PlaybackEvent;
            engine.PlaybackEvent += MediaEngine_PlaybackEvent;
            engineEX = engine.QueryInterface<MediaEngineEx>();
            // The engine's periodic time-update events are turned off; position is read on demand
            // through Position.
            engineEX.EnableTimeUpdateTimer(false);
        }

        ~MFPlayer()
        {
            MediaManager.Shutdown();
        }

        private void MediaEngine_PlaybackEvent(MediaEngineEvent mediaEvent, long param1, int param2)
        {
            // docs https://msdn.microsoft.com/en-us/library/windows/desktop/bb969402(v=vs.85).aspx
            switch (mediaEvent)
            {
                case MediaEngineEvent.CanPlay:
                    // Posted to the captured scheduler so MediaOpened handlers run on the
                    // constructing thread, not the engine's event thread.
                    Task.Factory.StartNew(() => { OnMediaOpened(); }, CancellationToken.None, TaskCreationOptions.None, thScheduler);
                    break;
                case MediaEngineEvent.Error:
                    // A zero second parameter is ignored; a nonzero one becomes
                    // FailedEventArgs.ErrorCode.
                    if (param2 != 0)
                    {
                        try
                        {
                            // Setting isError ends the polling loop; a wait timeout is swallowed,
                            // and finally still releases the stream and raises MediaFailed.
                            isError = true;
                            WaitEngineFinish();
                        }
                        catch (Exception) { }
                        finally
                        {
                            MediaInit();
                            Task.Factory.StartNew(() => { OnMediaFailed(new FailedEventArgs(param2)); }, CancellationToken.None, TaskCreationOptions.None, thScheduler);
                        }
                    }
                    break;
                case MediaEngineEvent.Ended:
                    State = PlayState.End;
                    // Pausing at the end leaves the position at the duration, and Play then
                    // detects this and rewinds to zero.
                    engineEX.Pause();
                    Task.Factory.StartNew(() => { OnMediaEnded(); }, CancellationToken.None, TaskCreationOptions.None, thScheduler);
                    break;
            }
        }

        private void MediaInit()
        {
            // Only a source that is not yet disposed is closed, so calling MediaInit repeatedly is
            // harmless.
            if (MediaSource != null && !MediaSource.IsDisposed)
            {
                MediaSource.Close();
                MediaSource.Dispose();
            }
            MediaSource = null;
            MediaName = string.Empty;
        }

        public void LoadMedia(string mediapath)
        {
            // Reads the whole file into memory; for a path ending in music\a.mp3 the name passed
            // on is a.mp3.
            LoadMedia(File.ReadAllBytes(mediapath), Path.GetFileName(mediapath));
        }

        public void LoadMedia(byte[] mediadata, string medianame)
        {
            LoadMediaTask(new MemoryStream(mediadata), medianame);
        }

        public void LoadMedia(Stream mediastream, string medianame)
        {
            LoadMediaTask(mediastream, medianame);
        }

        public void CloseMedia()
        {
            try
            {
                // Nothing is closed when no media is loaded, and the stream is still released by
                // finally. A loaded source without audio still has its polling loop ended below.
                if (engineEX.IsDisposed)
                {
                    return;
                }
                if (!engineEX.HasAudio() && MediaSource == null)
                {
                    return;
                }
                // Pause comes before the flag, then the caller blocks until the polling loop
                // clears the source; a timeout throws, the catch returns, and finally still runs
                // MediaInit.
                engineEX.Pause();
                isClose = true;
                WaitEngineFinish();
            }
            catch
            {
                return;
            }
            finally
            {
                MediaInit();
            }
        }

        private void LoadMediaTask(Stream mediastream, string medianame)
        {
            // A media still loaded is closed first, so its stream and polling loop end.
            CloseMedia();
            // Cleared after the close so the new polling loop does not exit at once on the old
            // flags.
            isClose = false;
            isError = false;
            // This ByteStream is owned here until MediaInit disposes it on the next close or
            // error.
            MediaSource = new ByteStream(mediastream);
            MediaName = medianame;
            // The loop occupies a thread-pool thread for as long as the media stays loaded.
            Task.Run(() => {
                engineEX.SetSourceFromByteStream(MediaSource, medianame);
                waitHandle.Reset();
                do
                {
                    Thread.Sleep(100);
                }
                while (!isClose && !isError);
                // On close the source is cleared before the handle is set, so CloseMedia returns
                // only afterwards; on error the handle is set first and the source is cleared
                // after.
                State = PlayState.None;
                if (isClose)
                {
                    engineEX.Source = null;
                }
                waitHandle.Set();
                if (isError)
                {
                    engineEX.Source = null;
                }
            });
        }

        private void WaitEngineFinish()
        {
            // A timeout of 3500 ms throws; both callers catch the exception and carry on with
            // MediaInit.
            if (!waitHandle.WaitOne(3500))
            {
                throw new Exception("The media cannot be closed.");
            }
        }

        public void Play()
        {
            if (HasAudio)
            {
                // After the end of the media, Play seeks to 0 and starts again from the beginning.
                if (engineEX.IsEnded || engineEX.CurrentTime == engineEX.Duration)
                {
                    engineEX.CurrentTime = 0;
                }
                engineEX.Play();
                State = PlayState.Playing;
            }
        }

        public void Pause()
        {
            if (HasAudio)
            {
                engineEX.Pause();
                State = PlayState.Pause;
            }
        }

        public void Stop()
        {
            if (HasAudio)
            {
                // A stop is a pause followed by a seek to 0.
                engineEX.Pause();
                engineEX.CurrentTime = 0;
                State = PlayState.Stop;
            }
        }

        /// <summary>
        /// Makes repeated Dispose calls do nothing after the first.
        /// </summary>
        private bool disposed = false;
        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                // Each step has its own try, so one failure does not skip the later steps; the
                // media is closed while the engine is still alive.
                try { CloseMedia(); } catch (Exception) { }
                try { engineEX.Shutdown(); engineEX.Dispose(); } catch (Exception) { }
                try { waitHandle.Close(); waitHandle.Dispose(); } catch (Exception) { }
                MediaManager.Shutdown();
            }
            disposed = true;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Carries the nonzero second parameter of the engine's Error event to MediaFailed handlers.
    /// </summary>
    internal class FailedEventArgs : EventArgs
    {
        public int ErrorCode { get; private set; }

        public FailedEventArgs(int errcode)
        {
            ErrorCode = errcode;
        }
    }
}
