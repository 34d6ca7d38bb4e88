/*
 * Holds a named set of edit permission flags and raises PropertyChanged when a flag changes. Two
 * static presets give common flag combinations, and SetRights copies all five flags from another
 * instance, so only the flags that differ notify subscribers.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RALRAREX.Application.License
{
    class Rights : INotifyPropertyChanged
    {
        public static readonly Rights EDITOR = new Rights("Editor") { EditAufpunkte = true, EditBauteile = true, EditQuellen = true, EditVerteilungen = true, EditPositionen = true };
        /// <summary>
        /// Same as EDITOR except that EditBauteile and EditQuellen stay false.
        /// </summary>
        public static readonly Rights BEHOERDE = new Rights("Behoerde") { EditAufpunkte = true, EditVerteilungen = true, EditPositionen = true };

        public Rights(string name)
        {
            Name = name;
        }
        /// <summary>
        /// Name is not copied, so the target keeps its own name; each assignment goes through its
        /// setter and notifies on its own.
        /// </summary>
        public void SetRights(Rights copyFrom)
        {
            EditAufpunkte = copyFrom.EditAufpunkte;
            EditBauteile = copyFrom.EditBauteile;
            EditQuellen = copyFrom.EditQuellen;
            EditVerteilungen = copyFrom.EditVerteilungen;
            EditPositionen = copyFrom.EditPositionen;
        }

        /// <summary>
        /// Viewing is always allowed; there is no setter and no notification.
        /// </summary>
        public bool View { get { return true; } }

        bool mEditAufpunkte;
        public bool EditAufpunkte { get { return mEditAufpunkte; } set { ChangeAndNotify(ref mEditAufpunkte, value); } }

        bool mEditBauteile;
        public bool EditBauteile { get { return mEditBauteile; } set { ChangeAndNotify(ref mEditBauteile, value); } }

        bool mEditQuellen;
        public bool EditQuellen { get { return mEditQuellen; } set { ChangeAndNotify(ref mEditQuellen, value); } }

        bool mEditPositionen;
        public bool EditPositionen { get { return mEditPositionen; } set { ChangeAndNotify(ref mEditPositionen, value); } }

        bool mEditVerteilungen;
        public bool EditVerteilungen { get { return mEditVerteilungen; } set { ChangeAndNotify(ref mEditVerteilungen, value); } }

        public string Name { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling setter's name, e.g. EditQuellen.
        /// </summary>
        void ChangeAndNotify(ref bool variable, bool newValue, [CallerMemberName] string propertyName = null)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }

            // Equal values return early, so setting EditAufpunkte to true twice fires only one
            // event.
            if (variable == newValue)
            {
                return;
            }

            variable = newValue;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
