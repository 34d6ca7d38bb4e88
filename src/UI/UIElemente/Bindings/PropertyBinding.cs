using System;
using System.ComponentModel;
using System.Reflection;
using RALRAREX.Application.UI.ViewModel;

namespace RALRAREX.Application.UI.UIElemente.Bindings {
    /// <summary>
    /// Links one property of one object to an editor: OriginalValue is the last read or committed
    /// value, CurrentValue the edited one, and the object is written only by Commit.
    /// </summary>
    class PropertyBinding {
        private object mBoundObject;
        private string mPropertyName;
        private PropertyInfo mBoundProperty;
        private readonly Action mDisplayValue;

        public object OriginalValue { get; private set; }
        public object CurrentValue { get; set; }
        public Type PropertyType { get { return mBoundProperty?.PropertyType; } }

        public PropertyBinding(Action displayValue) {
            if (displayValue == null) { throw new ArgumentNullException("displayValue"); }
            mDisplayValue = displayValue;
        }

        public void UpdateBinding(object boundObject, string propertyName) {
            // Re-binding the same pair keeps an uncommitted CurrentValue.
            if (mBoundObject == boundObject && mPropertyName == propertyName) {
                return;
            }

            // The PropertyChanged subscription moves only when the object changes; a new property
            // name alone reuses the existing handler.
            if (mBoundObject != boundObject) {
                //die können sich im lauf der Zeit ändern.
                //PropertyChanged muß man abmelden, sonst wird diese Klasse bis der PropChanged kommt am Leben erhalten
                if (mBoundObject != null && mBoundObject is INotifyPropertyChanged) {
                    (mBoundObject as INotifyPropertyChanged).PropertyChanged -= HandleNotifyPropertyChanged;
                }

                mBoundObject = boundObject;

                //PropertyChanged anmelden
                if (mBoundObject != null && mBoundObject is INotifyPropertyChanged) {
                    (mBoundObject as INotifyPropertyChanged).PropertyChanged += HandleNotifyPropertyChanged;
                }
            }
            mPropertyName = propertyName;

            //finde PropertyInfo von boundObject
            if (mBoundObject != null && !string.IsNullOrEmpty(mPropertyName)) {
                mBoundProperty = mBoundObject.GetType().GetProperty(mPropertyName);
                if (mBoundProperty == null) {
                    //kein Fehler!, da ui bindings auf elemente möglich sind, die vorübergehend nicht existieren
                    //ist so wegen der Programmierung des UI nicht möglich --> Debug Message ausreichend
                    App.LOG.DebugFormat("Unable to bind to property '{0}' of class '{1}'.", mPropertyName, mBoundObject.GetType().Name);
                }
            } else {   //es gibt kein bound object oder, property kann nicht angebunden werden
                mBoundProperty = null;
            }

            // Any uncommitted edit is discarded when the binding changes.
            OriginalValue = GetBoundValue();
            CurrentValue = OriginalValue;
        }

        public bool PropertyIsNullable {
            get {
                // Only valid while IsActive; otherwise throws.
                if (PropertyType == null) { throw new InvalidOperationException("PropertyIsNullable is not supported. Binding to property '" + mPropertyName + "' is currently not active."); }

                return PropertyType.IsClass
                    || (PropertyType.IsGenericType && PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>));
            }
        }

        private void HandleNotifyPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only changes of the bound property are taken. They become the new baseline and
            // overwrite any uncommitted edit in CurrentValue.
            if (e.PropertyName == mPropertyName) {
                OriginalValue = CurrentValue = GetBoundValue();
                mDisplayValue();
            }
        }

        private object GetBoundValue() {
            if (mBoundObject != null && mBoundProperty != null) {
                return mBoundProperty.GetValue(mBoundObject, null);
            } else {
                return null;
            }
        }

        private void SetBoundValue(object value) {
            if (mBoundObject != null && mBoundProperty != null) {
                mBoundProperty.SetValue(mBoundObject, value, null);
            }
        }

        public bool IsActive { get { return mBoundProperty != null; } }

        public void Reset() {
            //Workingaround: this should eliminate the CurrentValue.GetValue problem after the dialog has
            //been closed and somebody will ask for IsModified. (Exception: Object is currently in use elsewhere.)
            CurrentValue = OriginalValue;
        }

        public void Commit() {
            // object.Equals compares null and boxed values by value, so an unchanged value skips
            // both the setter and the view model commit.
            if (object.Equals(OriginalValue, CurrentValue)) {
                return;
            }
            // Does nothing while inactive, yet the view model commit and the new baseline below
            // still happen.
            SetBoundValue(CurrentValue);
            if (mBoundObject is IViewModel) {
                App.LOG.DebugFormat("Committing changes to '{0}'.", mBoundObject);
                (mBoundObject as IViewModel).Commit();
            }
            // The committed value becomes the new baseline, so a second Commit without an edit
            // writes nothing.
            OriginalValue = CurrentValue;
        }
    }
}
