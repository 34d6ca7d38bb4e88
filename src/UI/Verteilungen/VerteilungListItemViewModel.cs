/*
 * Turns one Verteilung into a row of the distribution list. LoadFromModelInternal copies name,
 * coordinate ranges, resolution, texture size, progress, status and visibility into flat
 * properties. Before each assignment it passes the old and new value to the comparer. Commit
 * writes back only name and visibility, and then closes the modification with Finish.
 */
using RALRAREX.Application.Calculations.Verteilung;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.ViewModel;
using System;
using System.Windows;

namespace RALRAREX.Application.UI.Verteilungen
{
    class VerteilungListItemViewModel : ViewModelBase<Model.Views.IVerteilung>
    {
        public VerteilungListItemViewModel(Model.Views.IVerteilung verteilung, IEditable editable) : base(verteilung, editable)
        {
            Verteilung = verteilung;
            LoadFromModel(false);
        }

        //### Override: ViewModelBase ###

        protected override void LoadFromModelInternal(IPropertyComparer notifier)
        {
            notifier.Compare(nameof(Name), Name, Verteilung.Name);
            Name = Verteilung.Name;

            string xRange;
            string yRange;
            string zRange;

            // The plane decides which two axes get a range from Dim1 and Dim2; the third axis is
            // flat and shows only its coordinate. Example for XY with X = 1, Dim1 = 2.5 and Z = 4:
            // XRange is 1.00 - 3.50 and ZRange is 4.00, using the decimal separator of
            // App.CULTURE.
            if (Verteilung.Dimensionen == Ebene.XY)
            {
                xRange = ToRange(Verteilung.X, Verteilung.Dim1);
                yRange = ToRange(Verteilung.Y, Verteilung.Dim2);
                zRange = DimToStr(Verteilung.Z);
            }
            else if (Verteilung.Dimensionen == Ebene.XZ)
            {
                xRange = ToRange(Verteilung.X, Verteilung.Dim1);
                yRange = DimToStr(Verteilung.Y);
                zRange = ToRange(Verteilung.Z, Verteilung.Dim2);
            }
            else if (Verteilung.Dimensionen == Ebene.YZ)
            {
                xRange = DimToStr(Verteilung.X);
                yRange = ToRange(Verteilung.Y, Verteilung.Dim1);
                zRange = ToRange(Verteilung.Z, Verteilung.Dim2);
            }
            else
            {
                // Planes other than XY, XZ and YZ are not handled and stop the load with an
                // exception.
                throw new InvalidOperationException();
            }

            notifier.Compare(nameof(XRange), XRange, xRange);
            XRange = xRange;

            notifier.Compare(nameof(YRange), YRange, yRange);
            YRange = yRange;

            notifier.Compare(nameof(ZRange), ZRange, zRange);
            ZRange = zRange;

            notifier.Compare(nameof(Aufloesung), Aufloesung, Verteilung.Aufloesung);
            Aufloesung = Verteilung.Aufloesung;

            notifier.Compare(nameof(Dimensionen), Dimensionen, Verteilung.Dimensionen);
            Dimensionen = Verteilung.Dimensionen;

            string text = "";

            // The texture size is computed only when both extents and the resolution are positive;
            // otherwise Bildpunkte stays empty. Aufloesung here is the property set just above, so
            // that assignment must come first.
            if (Verteilung.Dim1 > 0 && Verteilung.Dim2 > 0 && Aufloesung > 0)
            {
                VerteilungsBerechnung.GetTextureDimensions(Verteilung.Dim1, Verteilung.Dim2, Aufloesung, out var textureWidth, out var textureHeight);
                text = $"{textureWidth}x{textureHeight}";
            }

            notifier.Compare(nameof(Bildpunkte), Bildpunkte, text);
            Bildpunkte = text;

            Visibility visible;
            // Progress is refreshed only while the status is Calculating. In any other status it
            // keeps its last value and the bar is hidden; Hidden still reserves the bar's layout
            // space.
            if(Verteilung.Status == VerteilungStatus.Calculating)
            {
                notifier.Compare(nameof(Progress), Progress, Verteilung.Progress);
                Progress = Verteilung.Progress;
                visible = Visibility.Visible;
            }
            else
            {
                visible = Visibility.Hidden;
            }
            notifier.Compare(nameof(ProgressBarVisibility), ProgressBarVisibility, visible);
            ProgressBarVisibility = visible;

            notifier.Compare(nameof(Status), Status, Verteilung.Status);
            Status = Verteilung.Status;

            notifier.Compare(nameof(IsVisible), IsVisible, Verteilung.Visible);
            IsVisible = Verteilung.Visible;
        }

        private static string ToRange(double start, double length)
        {
            // Joins the start and end of one axis; for example, start 2 and length 0.5 give 2.00 -
            // 2.50.
            return DimToStr(start) + " - " + DimToStr(start + length);
        }

        private static string DimToStr(double d)
        {
            return d.ToString("0.00", App.CULTURE);
        }

        //### Properties ###

        public IVerteilung Verteilung { get; private set; }

        //### Properties: ViewModelListConnector ###

        public string Name { get; set; }
        public string XRange { get; set; }
        public string YRange { get; set; }
        public string ZRange { get; set; }
        public double Aufloesung { get; set; }
        public string Bildpunkte { get; set; }
        public Ebene Dimensionen { get; set; }
        public double Progress { get; set; }
        public Visibility ProgressBarVisibility { get; set; }
        public VerteilungStatus Status { get; set; }
        public bool IsVisible { get; set; }

        //### Override: ViewModelBase ###

        public override void Commit()
        {
            // Each field is sent only when it differs from the model, so an unchanged row produces
            // no modification.
            if (Verteilung.Name != Name)
            {

                App.LOG.Debug("Modified Verteilung Name from " + Verteilung.Name + " to " + Name + ".");
                App.CURRENT_PROJECT.Modify.Verteilungen.SetName(Verteilung, Name);
            }

            if (Verteilung.Visible != IsVisible)
            {
                App.LOG.Debug($"Modified Verteilung Visible from {Verteilung.Visible} to {IsVisible}.");
                App.CURRENT_PROJECT.Modify.Verteilungen.SetVisible(Verteilung, IsVisible);
            }

            // Finish is called even when neither value changed.
            App.CURRENT_PROJECT.Modify.Finish();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
