// Stand-in for the Windows Runtime (not the real one): a media player that keeps time but makes no sound.
// Opening, the end of playback and CurrentStateChanged run through the dispatcher (see CoreDispatcher), as
// XAML raises them after the call returns. The duration comes from a RIFF WAVE header (byte rate at offset 28,
// size of the "data" chunk); it is zero when unknown, and then MediaEnded is never raised.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Media;

namespace Windows.UI.Xaml.Controls
{
    public sealed class MediaElement : FrameworkElement
    {
        private IRandomAccessStream _source;
        private MediaElementState _state = MediaElementState.Closed;
        private bool _isLooping;
        private bool _playWhenOpened;
        private TimeSpan _position;
        private long _playStarted;
        private int _playId;
        private TimeSpan _duration;

        public bool AutoPlay { get; set; } = true;
        public double Volume { get; set; } = 0.5;
        public MediaElementState CurrentState => _state;

        public bool IsLooping
        {
            get => _isLooping;
            set
            {
                _position = Position;
                _playStarted = Stopwatch.GetTimestamp();
                _isLooping = value;
                ScheduleEnd();
            }
        }

        public TimeSpan Position
        {
            get
            {
                if (_state != MediaElementState.Playing || _duration <= TimeSpan.Zero)
                {
                    return _position;
                }
                var position = _position + Stopwatch.GetElapsedTime(_playStarted);
                return _isLooping ? TimeSpan.FromTicks(position.Ticks % _duration.Ticks) : (position < _duration ? position : _duration);
            }
            set
            {
                _position = value;
                _playStarted = Stopwatch.GetTimestamp();
                ScheduleEnd();
            }
        }

        public event EventHandler<RoutedEventArgs> MediaOpened;
        public event EventHandler<RoutedEventArgs> MediaEnded;
        public event EventHandler<RoutedEventArgs> CurrentStateChanged;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        /// <summary>
        /// The mimeType argument is ignored here, while the Windows Runtime takes it as a hint to
        /// the format. The stream must be one of this stub's managed streams, or the cast below
        /// throws.
        /// </summary>
        public void SetSource(IRandomAccessStream stream, string mimeType)
        {
            _source = stream;
            _playId++;
            _playWhenOpened = false;
            _position = TimeSpan.Zero;
            _duration = WaveDuration(((IManagedStream)stream).Stream);
            SetState(MediaElementState.Opening);
            Dispatcher.Post(() => Open(stream));
        }

        public void Play()
        {
            if (_state == MediaElementState.Opening)
            {
                _playWhenOpened = true;
                return;
            }
            if (_source == null || _state == MediaElementState.Playing)
            {
                return;
            }
            if (_duration > TimeSpan.Zero && _position >= _duration)
            {
                _position = TimeSpan.Zero;
            }
            _playStarted = Stopwatch.GetTimestamp();
            SetState(MediaElementState.Playing);
            ScheduleEnd();
        }

        public void Pause()
        {
            if (_state != MediaElementState.Playing)
            {
                return;
            }
            _position = Position;
            _playId++;
            SetState(MediaElementState.Paused);
        }

        public void Stop()
        {
            if (_source == null)
            {
                return;
            }
            _playId++;
            _playWhenOpened = false;
            _position = TimeSpan.Zero;
            SetState(MediaElementState.Stopped);
        }

        private void Open(IRandomAccessStream stream)
        {
            if (stream != _source || _state != MediaElementState.Opening)
            {
                return;
            }
            if (((IManagedStream)stream).Stream.Length == 0)
            {
                SetState(MediaElementState.Closed);
                MediaFailed?.Invoke(this, new ExceptionRoutedEventArgs("The media source is empty."));
                return;
            }
            // Any nonempty stream opens here, whatever its bytes. The real element decodes the
            // media and raises MediaFailed when it cannot.
            MediaOpened?.Invoke(this, new RoutedEventArgs());
            if (_state != MediaElementState.Opening)
            {
                return;
            }
            _state = MediaElementState.Stopped;
            if (AutoPlay || _playWhenOpened)
            {
                Play();
            }
            else
            {
                CurrentStateChanged?.Invoke(this, new RoutedEventArgs());
            }
        }

        private void ScheduleEnd()
        {
            var id = ++_playId;
            var remaining = _duration - _position;
            if (_state != MediaElementState.Playing || _isLooping || _duration <= TimeSpan.Zero)
            {
                return;
            }
            Task.Delay(remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero)
                .ContinueWith(_ => Dispatcher.Post(() =>
                {
                    if (id == _playId)
                    {
                        End();
                    }
                }));
        }

        // Playback reached the end: the element is Stopped at the end of the media, then MediaEnded is raised.
        private void End()
        {
            _position = _duration;
            _playId++;
            SetState(MediaElementState.Stopped);
            MediaEnded?.Invoke(this, new RoutedEventArgs());
        }

        private void SetState(MediaElementState state)
        {
            if (_state == state)
            {
                return;
            }
            _state = state;
            Dispatcher.Post(() => CurrentStateChanged?.Invoke(this, new RoutedEventArgs()));
        }

        private static TimeSpan WaveDuration(Stream stream)
        {
            var start = stream.Position;
            try
            {
                var reader = new BinaryReader(stream, Encoding.ASCII, true);
                stream.Position = 0;
                if (stream.Length < 44 || ReadId(reader) != "RIFF")
                {
                    return TimeSpan.Zero;
                }
                stream.Position = 8;
                if (ReadId(reader) != "WAVE")
                {
                    return TimeSpan.Zero;
                }
                stream.Position = 28;
                var byteRate = reader.ReadUInt32();
                stream.Position = 12;
                while (byteRate > 0 && stream.Position + 8 <= stream.Length)
                {
                    var id = ReadId(reader);
                    long size = reader.ReadUInt32();
                    if (id == "data")
                    {
                        return TimeSpan.FromSeconds((double)Math.Min(size, stream.Length - stream.Position) / byteRate);
                    }
                    stream.Position += size + (size & 1);
                }
                return TimeSpan.Zero;
            }
            finally
            {
                stream.Position = start;
            }
        }

        private static string ReadId(BinaryReader reader) => Encoding.ASCII.GetString(reader.ReadBytes(4));
    }
}
