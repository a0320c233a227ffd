/*
 * Supports self-tracking entities: each entity lazily owns an ObjectChangeTracker that records its
 * state, the first original value of each scalar property, and the members added to or removed
 * from each collection property. Nothing is recorded until ChangeTrackingEnabled is set, which
 * StartTracking does. Before that, state assignments and record calls are silently ignored. A new
 * tracker starts in Added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PridaVik.Models
{
    public enum ObjectState
    {
        Unchanged = 0x1,
        Added = 0x2,
        Modified = 0x4,
        Deleted = 0x8
    }

    public class ObjectStateChangingEventArgs : EventArgs
    {
        public ObjectState NewState { get; set; }
    }

    public interface IObjectWithChangeTracker
    {
        ObjectChangeTracker ChangeTracker { get; }
    }

    /// <summary>Records the state, the original values and the collection changes of a self-tracking entity.</summary>
    public class ObjectChangeTracker
    {
        /// <summary>
        /// Starting in Added means an entity never marked otherwise counts as new, and
        /// RecordOriginalValue keeps nothing while this holds.
        /// </summary>
        private ObjectState _objectState = ObjectState.Added;
        private Dictionary<string, object> _originalValues = new Dictionary<string, object>();
        /// <summary>
        /// Both dictionaries are keyed by collection property name. They never hold the same value
        /// for one property: each Put happens only after Take has failed to find the value in the
        /// other dictionary.
        /// </summary>
        private Dictionary<string, List<object>> _added = new Dictionary<string, List<object>>();
        private Dictionary<string, List<object>> _removed = new Dictionary<string, List<object>>();

        public event EventHandler<ObjectStateChangingEventArgs> ObjectStateChanging;

        public bool ChangeTrackingEnabled { get; set; }

        public ObjectState State
        {
            get { return _objectState; }
            set
            {
                // Nothing happens while tracking is off or the value is unchanged. Otherwise
                // ObjectStateChanging is raised before the field is written, so handlers still
                // read the old State and get the new one in NewState.
                if (ChangeTrackingEnabled && _objectState != value)
                {
                    if (ObjectStateChanging != null) ObjectStateChanging(this, new ObjectStateChangingEventArgs { NewState = value });
                    _objectState = value;
                }
            }
        }

        public Dictionary<string, object> OriginalValues
        {
            get { return _originalValues; }
        }

        public void RecordOriginalValue(string propertyName, object value)
        {
            // Only the first value per property is kept. If the caller records before each change,
            // setting Name from A to B to C leaves A.
            if (ChangeTrackingEnabled && _objectState != ObjectState.Added && !_originalValues.ContainsKey(propertyName))
                _originalValues[propertyName] = value;
        }

        public void RecordAdditionToCollectionProperties(string propertyName, object value)
        {
            // Example: remove x, then add x. Take finds x in the removed list and drops it, so
            // afterwards neither list holds x.
            if (ChangeTrackingEnabled && !Take(_removed, propertyName, value)) Put(_added, propertyName, value);
        }

        public void RecordRemovalFromCollectionProperties(string propertyName, object value)
        {
            if (ChangeTrackingEnabled && !Take(_added, propertyName, value)) Put(_removed, propertyName, value);
        }

        private static bool Take(Dictionary<string, List<object>> changes, string propertyName, object value)
        {
            // The && skips the lookup when the key is absent, so an unknown property gives false
            // instead of throwing. List.Remove drops only the first equal entry.
            return changes.ContainsKey(propertyName) && changes[propertyName].Remove(value);
        }

        private static void Put(Dictionary<string, List<object>> changes, string propertyName, object value)
        {
            if (!changes.ContainsKey(propertyName)) changes[propertyName] = new List<object>();
            changes[propertyName].Add(value);
        }
    }

    /// <summary>A collection whose Clear removes items one by one, so that each removal is fixed up.</summary>
    public class TrackableCollection<T> : ObservableCollection<T>
    {
        protected override void ClearItems()
        {
            // The copy is needed because removing items while enumerating the collection itself
            // would throw. Each Remove raises its own Remove notification, instead of the single
            // Reset that the base ClearItems raises.
            new List<T>(this).ForEach(t => Remove(t));
        }
    }

    public static class ObjectWithChangeTrackerExtensions
    {
        public static T StartTracking<T>(this T trackingItem) where T : IObjectWithChangeTracker
        {
            // Reading ChangeTracker creates the tracker if there is none yet. The item is returned
            // so the call can be chained, as in new Subject().StartTracking().
            trackingItem.ChangeTracker.ChangeTrackingEnabled = true;
            return trackingItem;
        }
    }

    public class Subject : IObjectWithChangeTracker
    {
        private ObjectChangeTracker _changeTracker;
        private TrackableCollection<Teacher> _teachers;
        public int ID { get; set; }
        public TrackableCollection<Teacher> Teachers
        {
            get { return _teachers ?? (_teachers = new TrackableCollection<Teacher>()); }
        }
        public ObjectChangeTracker ChangeTracker
        {
            get { return _changeTracker ?? (_changeTracker = new ObjectChangeTracker()); }
        }
    }

    public class TeacherProfile : IObjectWithChangeTracker
    {
        private ObjectChangeTracker _changeTracker;
        public Teacher Teacher { get; set; }
        public ObjectChangeTracker ChangeTracker
        {
            get { return _changeTracker ?? (_changeTracker = new ObjectChangeTracker()); }
        }
    }

    public class TeacherSemesterProfile : IObjectWithChangeTracker
    {
        private ObjectChangeTracker _changeTracker;
        public Teacher Teacher { get; set; }
        public ObjectChangeTracker ChangeTracker
        {
            get { return _changeTracker ?? (_changeTracker = new ObjectChangeTracker()); }
        }
    }
}
