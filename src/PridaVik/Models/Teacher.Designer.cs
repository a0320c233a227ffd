using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace PridaVik.Models {
    /// <summary>
    /// Teacher的增强型数据传输对象，用于在客户端和服务器之间传输数据。
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [KnownType(typeof(TeacherProfile))]
    [KnownType(typeof(TeacherSemesterProfile))]
    [KnownType(typeof(Subject))]
    public class Teacher : IObjectWithChangeTracker, INotifyPropertyChanged {
        private int _iD;
        private int _subjectID;
        private string _name;
        private Subject _subject;
        private TrackableCollection<TeacherProfile> _teacherProfiles;
        private TrackableCollection<TeacherSemesterProfile> _teacherSemesterProfiles;
        // 当属性值发生更改时发生。
        private event global::System.ComponentModel.PropertyChangedEventHandler _propertyChanged;
        private ObjectChangeTracker _changeTracker;
    /// <summary>
    /// 教师编号
    /// </summary>
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public int ID {
        get {
            return this._iD;
        }
        set {
            if ((this._iD != value)) {
                if ((this.ChangeTracker.ChangeTrackingEnabled && (this.ChangeTracker.State != ObjectState.Added))) {
                    throw new InvalidOperationException("The property \'ID\' is part of the object\'s key and cannot be changed. " +
                            "Changes to key properties can only be made when the object is not being tracked o" +
                            "r is in the Added state.");
                }
                this._iD = value;
                this.OnPropertyChanged("ID");
            }
        }
    }
    /// <summary>
    /// 学科编号
    /// </summary>
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public int SubjectID {
        get {
            return this._subjectID;
        }
        set {
            if ((this._subjectID != value)) {
                this.ChangeTracker.RecordOriginalValue("SubjectID", this._subjectID);
                if ((this.IsDeserializing == false)) {
                    if (((this.Subject != null) 
                                && (this.Subject.ID != value))) {
                        this.Subject = null;
                    }
                }
                this._subjectID = value;
                this.OnPropertyChanged("SubjectID");
            }
        }
    }
    /// <summary>
    /// 教师姓名
    /// </summary>
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public string Name {
        get {
            return this._name;
        }
        set {
            if ((this._name != value)) {
                this._name = value;
                this.OnPropertyChanged("Name");
            }
        }
    }

    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public Subject Subject {
        get {
            return this._subject;
        }
        set {
            if ((ReferenceEquals(this._subject, value) == false)) {
                Subject previousValue = this._subject;
                this._subject = value;
                this.FixupSubject(previousValue);
                this.OnNavigationPropertyChanged("Subject");
            }
        }
    }
    
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public TrackableCollection<TeacherProfile> TeacherProfiles {
        get {
            if ((this._teacherProfiles == null)) {
                this._teacherProfiles = new TrackableCollection<TeacherProfile>();
                this._teacherProfiles.CollectionChanged += FixupTeacherProfiles;
            }
            return this._teacherProfiles;
        }
        set {
            if ((ReferenceEquals(this._teacherProfiles, value) == false)) {
                if (this.ChangeTracker.ChangeTrackingEnabled) {
                    throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                }
                if ((this._teacherProfiles != null)) {
                    this._teacherProfiles.CollectionChanged -= FixupTeacherProfiles;
                }
                this._teacherProfiles = value;
                if ((this._teacherProfiles != null)) {
                    this._teacherProfiles.CollectionChanged += FixupTeacherProfiles;
                }
                this.OnNavigationPropertyChanged("TeacherProfiles");
            }
        }
    }
    
    [global::System.Runtime.Serialization.DataMemberAttribute()]
    public TrackableCollection<TeacherSemesterProfile> TeacherSemesterProfiles {
        get {
            if ((this._teacherSemesterProfiles == null)) {
                this._teacherSemesterProfiles = new TrackableCollection<TeacherSemesterProfile>();
                this._teacherSemesterProfiles.CollectionChanged += FixupTeacherSemesterProfiles;
            }
            return this._teacherSemesterProfiles;
        }
        set {
            if ((ReferenceEquals(this._teacherSemesterProfiles, value) == false)) {
                if (this.ChangeTracker.ChangeTrackingEnabled) {
                    throw new InvalidOperationException("Cannot set the FixupChangeTrackingCollection when ChangeTracking is enabled");
                }
                if ((this._teacherSemesterProfiles != null)) {
                    this._teacherSemesterProfiles.CollectionChanged -= FixupTeacherSemesterProfiles;
                }
                this._teacherSemesterProfiles = value;
                if ((this._teacherSemesterProfiles != null)) {
                    this._teacherSemesterProfiles.CollectionChanged += FixupTeacherSemesterProfiles;
                }
                this.OnNavigationPropertyChanged("TeacherSemesterProfiles");
            }
        }
    }

        protected virtual void OnPropertyChanged(String propertyName) {
            if ((this.ChangeTracker.State != ObjectState.Added) 
                        && (this.ChangeTracker.State != ObjectState.Deleted)) {
                this.ChangeTracker.State = ObjectState.Modified;
            }
            if ((this._propertyChanged != null)) {
                this._propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        protected virtual void OnNavigationPropertyChanged(String propertyName) {
            if ((this._propertyChanged != null)) {
                this._propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        event global::System.ComponentModel.PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged {
            add {
                this._propertyChanged += value;
            }
            remove {
                this._propertyChanged -= value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public ObjectChangeTracker ChangeTracker {
            get {
                if ((this._changeTracker == null)) {
                    this._changeTracker = new ObjectChangeTracker();
                    this._changeTracker.ObjectStateChanging += HandleObjectStateChanging;
                }
                return this._changeTracker;
            }
            set {
                if ((this._changeTracker != null)) {
                    this._changeTracker.ObjectStateChanging -= HandleObjectStateChanging;
                }
                this._changeTracker = value;
                if ((this._changeTracker != null)) {
                    this._changeTracker.ObjectStateChanging += HandleObjectStateChanging;
                }
            }
        }
        
        private void HandleObjectStateChanging(object sender, ObjectStateChangingEventArgs e) {
            if ((e.NewState == ObjectState.Deleted)) {
                this.ClearNavigationProperties();
            }
        }
        
        bool _isDeserializing = false;
        protected bool IsDeserializing {
          get { return _isDeserializing; }
          private set { _isDeserializing = value; }
        }
        
        [OnDeserializing]
        public void OnDeserializingMethod(StreamingContext context) {
          IsDeserializing = true;
        }
        
        [OnDeserialized]
        public void OnDeserializedMethod(StreamingContext context) {
          IsDeserializing = false;
          ChangeTracker.ChangeTrackingEnabled = true;
        }
        
        protected virtual void ClearNavigationProperties() {
            this.Subject = null;
            this.TeacherProfiles.Clear();
            this.TeacherSemesterProfiles.Clear();
        }

        private void FixupSubject(Subject previousValue) {
            if (this.IsDeserializing) {
                return;
            }
            if ((previousValue != null)
                        && previousValue.Teachers.Contains(this)) {
                previousValue.Teachers.Remove(this);
            }
            
            if ((this.Subject != null)) {
                if ((this.Subject.Teachers.Contains(this) == false)) {
                    this.Subject.Teachers.Add(this);
                }
                if ((this.SubjectID != this.Subject.ID)) {
                    this.SubjectID = this.Subject.ID;
                }
            }
            if (ChangeTracker.ChangeTrackingEnabled) {
                if (ChangeTracker.OriginalValues.ContainsKey("Subject")
                            && ReferenceEquals(ChangeTracker.OriginalValues["Subject"], this.Subject)) {
                    // This isn't an error, the only way Subject can change is for both the old and new Subject to be fixed up with each other,
                    // in that case we would have already recorded the original value of Subject when it was set to null while changes were being made.
                    // Therefore we simply need to remove the original value that was recorded when the property was set to null.
                    ChangeTracker.OriginalValues.Remove("Subject");
                }
                else {
                    ChangeTracker.RecordOriginalValue("Subject", previousValue);
                }
                if (((this.Subject != null) 
                            && (this.Subject.ChangeTracker.ChangeTrackingEnabled == false))) {
                    this.Subject.StartTracking();
                }
            }
        }
        
        private void FixupTeacherProfiles(object sender, NotifyCollectionChangedEventArgs e) {
            if (this.IsDeserializing) {
                return;
            }
            if ((e.NewItems != null)) {
                foreach (TeacherProfile item in e.NewItems) {
                    item.Teacher = this;
                    if (ChangeTracker.ChangeTrackingEnabled) {
                        if (item.ChangeTracker.ChangeTrackingEnabled == false) {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("TeacherProfiles", item);
                    }
                }
            }
            if ((e.OldItems != null)) {
                foreach (TeacherProfile item in e.OldItems) {
                    if (ReferenceEquals(item.Teacher, this)) {
                        item.Teacher = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled) {
                        ChangeTracker.RecordRemovalFromCollectionProperties("TeacherProfiles", item);
                    }
                }
            }
        }
        
        private void FixupTeacherSemesterProfiles(object sender, NotifyCollectionChangedEventArgs e) {
            if (this.IsDeserializing) {
                return;
            }
            if ((e.NewItems != null)) {
                foreach (TeacherSemesterProfile item in e.NewItems) {
                    item.Teacher = this;
                    if (ChangeTracker.ChangeTrackingEnabled) {
                        if (item.ChangeTracker.ChangeTrackingEnabled == false) {
                            item.StartTracking();
                        }
                        ChangeTracker.RecordAdditionToCollectionProperties("TeacherSemesterProfiles", item);
                    }
                }
            }
            if ((e.OldItems != null)) {
                foreach (TeacherSemesterProfile item in e.OldItems) {
                    if (ReferenceEquals(item.Teacher, this)) {
                        item.Teacher = null;
                    }
                    if (ChangeTracker.ChangeTrackingEnabled) {
                        ChangeTracker.RecordRemovalFromCollectionProperties("TeacherSemesterProfiles", item);
                    }
                }
            }
        }
    }

}
