/*
 * Edits a Sichtbereich in a form: the constructor copies the model's name and box corners into
 * editable properties, and Commit writes back only what differs. Corner changes go through the
 * current project's modifier as one min/max update and a name change goes separately, then
 * Finish(false) is called every time, even when nothing changed. LoadFromModelInternal reports
 * each property to the comparer before it overwrites it.
 */
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.ViewModel;

namespace RALRAREX.Application.UI.Window3D
{
    internal class SichtbereichViewModel : ViewModelBase<ISichtbereich>
    {
        public SichtbereichViewModel(ISichtbereich sichtbereich, IEditable editable)
            : base(sichtbereich, editable)
        {
            LoadFromModel(false);
        }

        public string Name { get; set; }

        public double MinX { get; set; }
        public double MinY { get; set; }
        public double MinZ { get; set; }

        public double MaxX { get; set; }
        public double MaxY { get; set; }
        public double MaxZ { get; set; }

        public override void Commit()
        {
            // If any one of the six coordinates differs, both corners are sent together; changing
            // only MaxZ from 5 to 6 still rewrites the unchanged Min.
            if (
                MinX != ModelObject.Min.X ||
                MinY != ModelObject.Min.Y ||
                MinZ != ModelObject.Min.Z ||
                MaxX != ModelObject.Max.X ||
                MaxY != ModelObject.Max.Y ||
                MaxZ != ModelObject.Max.Z)
            {
                App.LOG.DebugFormat("Sichtbereichsgrenzen für {0} geändert.", ModelObject.Name);
                App.CURRENT_PROJECT.Modify.Sichtbereiche.SetMinMax(
                    ModelObject,
                    new Vector(MinX, MinY, MinZ),
                    new Vector(MaxX, MaxY, MaxZ));
            }

            // The model name is still the old one here, so the log line shows both the old and the
            // new name.
            if (Name != ModelObject.Name)
            {
                App.LOG.DebugFormat("Sichtbereichsname von {0} auf {1} geändert.", ModelObject.Name, Name);
                App.CURRENT_PROJECT.Modify.Sichtbereiche.SetName(ModelObject, Name);
            }

            App.CURRENT_PROJECT.Modify.Finish(false);
        }

        protected override void LoadFromModelInternal(IPropertyComparer notifier)
        {
            notifier.Compare("Name", Name, ModelObject.Name);
            Name = ModelObject.Name;

            // All six comparisons run before any coordinate is overwritten, so each one sees the
            // previous view-model value.
            notifier.Compare("MinX", ModelObject.Min.X, MinX);
            notifier.Compare("MinY", ModelObject.Min.Y, MinY);
            notifier.Compare("MinZ", ModelObject.Min.Z, MinZ);
            notifier.Compare("MaxX", ModelObject.Max.X, MaxX);
            notifier.Compare("MaxY", ModelObject.Max.Y, MaxY);
            notifier.Compare("MaxZ", ModelObject.Max.Z, MaxZ);
            MinX = ModelObject.Min.X;
            MinY = ModelObject.Min.Y;
            MinZ = ModelObject.Min.Z;
            MaxX = ModelObject.Max.X;
            MaxY = ModelObject.Max.Y;
            MaxZ = ModelObject.Max.Z;
        }
    }
}
