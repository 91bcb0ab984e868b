// Replaces the MvvmCross plugins AppCore calls: Location (the watcher's contract and its values;
// the platform supplies the watcher) and PhoneCall (the task's contract), and MvvmCross.WeakSubscription
// (property change subscriptions that don't keep their handler's owner alive).
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace MvvmCross.Plugin.Location
{
    public class MvxCoordinates
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
    }

    public class MvxGeoLocation
    {
        public MvxGeoLocation() => Coordinates = new MvxCoordinates();

        public MvxCoordinates Coordinates { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public enum MvxLocationAccuracy
    {
        Fine,
        Coarse
    }

    public enum MvxLocationTrackingMode
    {
        Foreground,
        Background
    }

    public class MvxLocationOptions
    {
        public MvxLocationAccuracy Accuracy { get; set; }
        public TimeSpan TimeBetweenUpdates { get; set; }
        public MvxLocationTrackingMode TrackingMode { get; set; }
    }

    public enum MvxLocationErrorCode
    {
        ServiceUnavailable,
        PermissionDenied,
        PositionUnavailable,
        Timeout
    }

    public class MvxLocationError
    {
        public MvxLocationError(MvxLocationErrorCode code) => Code = code;

        public MvxLocationErrorCode Code { get; }
    }

    public interface IMvxLocationWatcher
    {
        void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error);
        void Stop();
        bool Started { get; }
        MvxGeoLocation CurrentLocation { get; }
    }
}

namespace MvvmCross.Plugin.PhoneCall
{
    public interface IMvxPhoneCallTask
    {
        void MakePhoneCall(string name, string number);
    }
}

namespace MvvmCross.WeakSubscription
{
    /// <summary>
    /// The source holds the subscription, and the subscription holds the handler's owner weakly;
    /// once the owner is collected or the subscription disposed, nothing more is delivered.
    /// </summary>
    public class MvxNamedNotifyPropertyChangedEventSubscription<T> : IDisposable
    {
        private readonly WeakReference<INotifyPropertyChanged> _source;
        private readonly string _propertyName;
        private readonly WeakReference _target;
        private readonly MethodInfo _method;
        private readonly bool _isStatic;

        public MvxNamedNotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, Expression<Func<T>> property,
            EventHandler<PropertyChangedEventArgs> handler)
        {
            _source = new WeakReference<INotifyPropertyChanged>(source);
            _propertyName = ((MemberExpression)property.Body).Member.Name;
            _target = new WeakReference(handler.Target);
            _isStatic = handler.Target == null;
            _method = handler.Method;
            source.PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != _propertyName)
                return;
            var target = _target.Target;
            if (target == null && !_isStatic)
            {
                Dispose();
                return;
            }
            _method.Invoke(target, new[] { sender, e });
        }

        public void Dispose()
        {
            if (_source.TryGetTarget(out var source))
                source.PropertyChanged -= OnPropertyChanged;
        }
    }

    public static class MvxWeakSubscriptionExtensions
    {
        public static MvxNamedNotifyPropertyChangedEventSubscription<T> WeakSubscribe<TSource, T>(this TSource source,
            Expression<Func<T>> property, EventHandler<PropertyChangedEventArgs> eventHandler)
            where TSource : INotifyPropertyChanged
            => new MvxNamedNotifyPropertyChangedEventSubscription<T>(source, property, eventHandler);
    }
}
