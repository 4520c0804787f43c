using System;
using System.Linq.Expressions;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.ComponentModel;
using System.Xml.Serialization;

namespace PointMap.Wpf
{
    /// <summary>
    /// The <strong>ObservableObject</strong> class acts as a base class for the <see cref="ViewModelBase"/>
    /// and the <see cref="ModelBase"/> classes, and needs to remain abstract. It
    /// implements INotifyPropertyChanged, provides a few helper methods to raise
    /// PropertyChanged events and also defines a method that will allow the detection
    /// of undesired property names in Debug builds only.
    /// </summary>
    [XmlTypeAttribute(Namespace = "PointMap.Wpf")]
    [Serializable()]
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise PropertyChanged event.
        /// </summary>
        /// <param name="e">The event-args</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // get a copy of the event
            PropertyChangedEventHandler eventCopy = this.PropertyChanged;
            // test intialization
            if (eventCopy != null)
                // raise it if possible
                eventCopy(this, e);
        }


        /// <summary>
        /// Raise PropertyChanged event.
        /// </summary>
        /// <typeparam name="T">Property containing class for any actions required.</typeparam>
        /// <param name="propertyExpresssion">The lambda expression for the property.</param>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpresssion)
        {
            // The property name is taken from the lambda rather than passed as a string, so the
            // raised name follows the property it refers to.
            string propertyName = PropertySupport.ExtractPropertyName<T>(propertyExpresssion);
            // This binds to this class's non-virtual string overload. A derived class that hides
            // RaisePropertyChanged(string), as Countdown does, is therefore not reached from here.
            // Only the PropertyChanged event declared in this class is raised, so derived-class
            // handlers on a hiding event receive nothing from this path.
            this.RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Raise PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1030:UseEventsWhereAppropriate",
            Justification = "Care needs to be exercised when employing events within the MVVM framework, namely leaked listeners.  PropertyChanged is a potential candidate but not within the scope of this implementation.")]
        protected void RaisePropertyChanged(string propertyName)
        {
            // pass the event to a virtual member (Open/Closed principle)
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Warns the disveloper if we're raising the PropertyChanged event for a property that does not exist.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <remarks>
        /// This method will only execute during the execution of the Debug/DEBUG build configuration.
        ///
        /// This <em>will</em> throw a debugging Exception, however the application may handle the managed Exception higher up the
        /// call stack, within WPF itself.  In Silverlight, the Exception may be handled to alert the user that something terrible is
        /// happening (which is the desired behavior anyway).
        /// </remarks>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real, 
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
                Debug.Fail($"Invalid property name: {propertyName}");
        }
    }
}
