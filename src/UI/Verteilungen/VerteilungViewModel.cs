/*
 * Backs the details form of one Verteilung, where the area is edited as a minimum and a maximum
 * corner rather than as an origin plus extents. LoadFromModelInternal derives the maxima from the
 * origin and Dim1/Dim2 according to the plane, and marks the maximum of the flat axis read-only.
 * Commit reverses this: it rebuilds the origin and extents from the edited corners with
 * GetDim1And2. It then sends the name, the geometry and the calculation parameters as separate
 * modifications before calling Finish. Zeit is held as two flags rather than as a number.
 */
using RALRAREX.Application.Calculations.Verteilung;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.ViewModel;
using System;
using System.ComponentModel;

namespace RALRAREX.Application.UI.Verteilungen
{
    internal class VerteilungViewModel : ViewModelBase<Model.Views.IVerteilung>, INotifyPropertyChanged
    {
        public VerteilungViewModel(Model.Views.IVerteilung verteilung, IEditable editable) : base(verteilung, editable)
        {
            Verteilung = verteilung;
            LoadFromModel(false);
        }

        //### Override: ViewModelBase ###

        protected override void LoadFromModelInternal(IPropertyComparer notifier)
        {
            // As in the list row, each value goes through the comparer with the old property value
            // before the property is overwritten, so notifications follow real changes.
            notifier.Compare(nameof(Name), Name, Verteilung.Name);
            Name = Verteilung.Name;

            notifier.Compare(nameof(MinX), MinX, Verteilung.X);
            MinX = Verteilung.X;

            notifier.Compare(nameof(MinY), MinY, Verteilung.Y);
            MinY = Verteilung.Y;

            notifier.Compare(nameof(MinZ), MinZ, Verteilung.Z);
            MinZ = Verteilung.Z;

            notifier.Compare(nameof(Dimensionen), Dimensionen, Verteilung.Dimensionen);
            Dimensionen = Verteilung.Dimensionen;

            notifier.Compare(nameof(Aufloesung), Aufloesung, Verteilung.Aufloesung);
            Aufloesung = Verteilung.Aufloesung;

            double maxX;
            double maxY;
            double maxZ;

            bool maxXReadonly;
            bool maxYReadonly;
            bool maxZReadonly;

            // Example for XZ with X = 1, Dim1 = 3, Y = 2, Z = 0 and Dim2 = 4: MaxX = 4, MaxY = 2
            // (read-only), MaxZ = 4.
            if (Dimensionen == Ebene.XY)
            {
                maxX = Verteilung.X + Verteilung.Dim1;
                maxY = Verteilung.Y + Verteilung.Dim2;
                maxZ = Verteilung.Z;

                maxZReadonly = true;
                maxXReadonly = maxYReadonly = false;
            }
            else if (Dimensionen == Ebene.XZ)
            {
                maxX = Verteilung.X + Verteilung.Dim1;
                maxY = Verteilung.Y;
                maxZ = Verteilung.Z + Verteilung.Dim2;

                maxYReadonly = true;
                maxXReadonly = maxZReadonly = false;
            }else if (Dimensionen == Ebene.YZ)
            {
                maxX = Verteilung.X;
                maxY = Verteilung.Y + Verteilung.Dim1;
                maxZ = Verteilung.Z + Verteilung.Dim2;

                maxXReadonly = true;
                maxYReadonly = maxZReadonly = false;
            }
            else
            {
                throw new InvalidOperationException();
            }

            notifier.Compare(nameof(MaxX), MaxX, maxX);
            MaxX = maxX;

            notifier.Compare(nameof(MaxY), MaxY, maxY);
            MaxY = maxY;

            notifier.Compare(nameof(MaxZ), MaxZ, maxZ);
            MaxZ = maxZ;

            notifier.Compare(nameof(MaxXIsReadonly), MaxXIsReadonly, maxXReadonly);
            MaxXIsReadonly = maxXReadonly;

            notifier.Compare(nameof(MaxYIsReadonly), MaxYIsReadonly, maxYReadonly);
            MaxYIsReadonly = maxYReadonly;

            notifier.Compare(nameof(MaxZIsReadonly), MaxZIsReadonly, maxZReadonly);
            MaxZIsReadonly = maxZReadonly;

            notifier.Compare(nameof(Raumkorrektur), Raumkorrektur, Verteilung.Raumkorrektur);
            Raumkorrektur = Verteilung.Raumkorrektur;

            notifier.Compare(nameof(Adaptiv), Adaptiv, Verteilung.Adaptiv);
            Adaptiv = Verteilung.Adaptiv;

            // Zeit has no field of its own and its setter rewrites both flags, so their old values
            // are captured first and compared afterwards.
            var wasSelected8h = Zeit8hSelected;
            var wasSelected24h = Zeit24hSelected;
            notifier.Compare(nameof(Zeit), Zeit, Verteilung.Zeit);
            Zeit = Verteilung.Zeit;
            notifier.Compare(nameof(Zeit8hSelected), wasSelected8h, Zeit8hSelected);
            notifier.Compare(nameof(Zeit24hSelected), wasSelected24h, Zeit24hSelected);

            string text = "";

            // Same rule as in the list row: Bildpunkte stays empty unless both extents and the
            // resolution are positive.
            if (Verteilung.Dim1 > 0 && Verteilung.Dim2 > 0 && Aufloesung > 0)
            {
                VerteilungsBerechnung.GetTextureDimensions(Verteilung.Dim1, Verteilung.Dim2, Aufloesung, out var textureWidth, out var textureHeight);
                text = textureWidth.ToString() + "x" + textureHeight.ToString();
            }
            notifier.Compare(nameof(Bildpunkte), Bildpunkte, text);
            Bildpunkte = text;

        }

        //### Properties ###

        public IVerteilung Verteilung { get; private set; }

        //### Properties: ViewModelListConnector ###
        public string Name { get; set; }
        public double MinX { get; set; }
        public double MinY { get; set; }
        public double MinZ { get; set; }
        public double MaxX { get; set; }
        public double MaxY { get; set; }
        public double MaxZ { get; set; }
        /// <summary>
        /// True only for the axis outside the plane, whose maximum equals its minimum after a load.
        /// </summary>
        public bool MaxXIsReadonly { get; set; }
        public bool MaxYIsReadonly { get; set; }
        public bool MaxZIsReadonly { get; set; }
        public double Aufloesung { get; set; }
        public Ebene Dimensionen { get; set; }
        public string Bildpunkte { get; set; }
        public bool Raumkorrektur { get; set; }
        public bool Adaptiv { get; set; }
        public int Zeit
        {
            get
            {
                // Any flag state other than 8h reads as 24, so setting 12 clears both flags and
                // yet returns 24.
                return Zeit8hSelected ? 8 : 24;
            }
            set
            {
                Zeit8hSelected = (value == 8);
                Zeit24hSelected = (value == 24);
            }
        }
        /// <summary>
        /// Exactly one of the two flags is true after Zeit is set to 8 or 24.
        /// </summary>
        public bool Zeit8hSelected { get; set; }
        public bool Zeit24hSelected { get; set; }

        /// <summary>
        /// Extents are the absolute differences of the plane's two edited axes, so a maximum below
        /// its minimum still gives a positive size; for example, MinX = 5 and MaxX = 2 give dim1 =
        /// 3.
        /// </summary>
        private void GetDim1And2(out double dim1, out double dim2)
        {
            if (Dimensionen == Ebene.XY)
            {
                dim1 = Math.Abs(MaxX - MinX);
                dim2 = Math.Abs(MaxY - MinY);
            }
            else if (Dimensionen == Ebene.XZ)
            {
                dim1 = Math.Abs(MaxX - MinX);
                dim2 = Math.Abs(MaxZ - MinZ);
            }
            else if (Dimensionen == Ebene.YZ)
            {
                dim1 = Math.Abs(MaxY - MinY);
                dim2 = Math.Abs(MaxZ - MinZ);
            }
            else
            {
                throw new InvalidOperationException();
            }
        }

        //### Override: ViewModelBase ###

        public override void Commit()
        {
            if (Verteilung.Name != Name)
            {

                App.LOG.Debug("Modified Verteilung Name from " + Verteilung.Name + " to " + Name + ".");
                App.CURRENT_PROJECT.Modify.Verteilungen.SetName(Verteilung, Name);
            }

            // Taking the smaller value of each pair makes the lower corner the origin, which
            // matches the absolute extents from GetDim1And2.
            double minX = Math.Min(MinX, MaxX);
            double minY = Math.Min(MinY, MaxY);
            double minZ = Math.Min(MinZ, MaxZ);

           
            // For the flat axis, the entered minimum is kept as it is and its maximum is ignored.
            if (Dimensionen == Ebene.XY)
            {
                minZ = MinZ;
            }
            else if (Dimensionen == Ebene.XZ)
            {
                minY = MinY;

            }
            else if (Dimensionen == Ebene.YZ)
            {
                minX = MinX;
            }
            else
            {
                throw new InvalidOperationException();
            }


            GetDim1And2(out double dim1, out double dim2);

            // The geometry is sent as one SetDimensions call whenever the plane, the origin, an
            // extent or the resolution differs; the doubles are compared exactly.
            if (Verteilung.Dimensionen != Dimensionen ||
                Verteilung.X != minX || Verteilung.Y != minY || Verteilung.Z != minZ || Verteilung.Dim1 != dim1 || Verteilung.Dim2 != dim2 ||
                Verteilung.Aufloesung != Aufloesung)
            {
                App.LOG.Debug($"Modified Verteilung Dimensionen from {Verteilung.Dimensionen} to {Dimensionen}.");
                App.CURRENT_PROJECT.Modify.Verteilungen.SetDimensions(Verteilung, new Vector(minX, minY, minZ), Dimensionen, dim1, dim2, Aufloesung);
            }

            // Raumkorrektur, Zeit and Adaptiv go together in one SetParameter call when any of
            // them changed.
            if (Verteilung.Raumkorrektur != Raumkorrektur ||
                Verteilung.Zeit != Zeit ||
                Verteilung.Adaptiv != Adaptiv)
            {
                App.LOG.Debug("Modified Verteilung Parameters.");
                App.CURRENT_PROJECT.Modify.Verteilungen.SetParameter(Verteilung, Raumkorrektur, Adaptiv, Zeit);
            }

            // Finish runs after all the possible modifications, even when none was sent.
            App.CURRENT_PROJECT.Modify.Finish();
        }
        public override string ToString()
        {
            return Name;
        }
    }
}
