/*
 * Edits one Bauteil through a view model: loading copies the model's values in, the user changes
 * the public properties, and Commit writes back only the values that differ through the current
 * project's modification API, then calls Finish once. Thickness is shown as the model value times
 * 100, e.g. 0.02 becomes 2, and is divided by 100 again on commit. ErmittelteDicke, RefDicke,
 * UnterbauteileInfo and FN for a chosen test nuklid are recomputed on each load. Every loaded
 * value is compared with its previous one through the given property comparer before it is
 * overwritten.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.ViewModel;

namespace RALRAREX.Application.UI.Bauteile
{
    internal class BauteilViewModel : ViewModelBase<IBauteilBase>, INotifyPropertyChanged
    {
        /// <summary>
        /// Null until UpdateTestNuklid sets one; while it is null, FN stays null.
        /// </summary>
        private Nuklid mTestNuklid = null;

        public BauteilViewModel(IBauteilBase bauteil, IEditable editable, int lfdNr = 0) : base(bauteil, editable)
        {
            Bauteil = bauteil;
            LoadFromModel(notify: false);

            UpdateLfdNr(lfdNr, false);
        }

        public IBauteilBase Bauteil { get; private set; }

        public string Name { get; set; }

        public Material Material { get; set; }

        public double? Dicke { get; set; }

        public double? Dichte { get; set; }

        public double ErmittelteDicke { get; private set; }

        public double BasisDichte { get; private set; }

        public double RefDicke { get; private set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public double dX { get; set; }

        public double dY { get; set; }

        public double dZ { get; set; }

        public string UnterbauteileInfo { get; private set; }

        public double? FN { get; set; }

        public void UpdateTestNuklid(Nuklid testNuklid, bool notify)
        {
            // The same nuklid reference skips the recomputation.
            if (mTestNuklid != testNuklid)
            {
                mTestNuklid = testNuklid;
                UpdateFN(notify, null);
            }
        }
        public void UpdateFN(bool directNotify, IPropertyComparer propertyComparer)
        {
            double? fn = null;

            if (mTestNuklid != null)
            {
                double dicke = Bauteil.GetDicke();
                // The thickness from GetDicke is multiplied by 100 for the lookup, and FN is the
                // reciprocal of the RPSF, e.g. RPSF 0.5 gives FN 2.
                fn = 1.0 / Bauteil.GetNuklidRPSFs(mTestNuklid.Name).GetRPSF(dicke * 100.0);
            }
            if (propertyComparer != null)
            {
                // The comparer sees the old and new FN before FN is overwritten, so it learns of
                // the change even when directNotify is false.
                propertyComparer.Compare("FN", FN, fn);
            }
            if (FN != fn)
            {
                FN = fn;
                if (directNotify)
                {
                    Notify(nameof(FN));
                }
            }
        }
        private static double? ConvertDicke(double? dickeM)
        {
            if (!dickeM.HasValue) return null;
            return dickeM * 100;
        }

        public override string ToString()
        {
            return Name;
        }

        public override void Commit()
        {
            // Read before any setter runs, so the density comparison below uses this earlier value
            // and not Bauteil.Dichte after the other changes.
            double? dichte0 = Bauteil.Dichte;

            // Exact comparison; a change in any one coordinate sets the whole vector.
            if (Bauteil.X != X || Bauteil.Y != Y || Bauteil.Z != Z)
            {
                App.LOG.Debug("Modified Bauteil position.");
                App.CURRENT_PROJECT.Modify.Bauteile.SetPosition(Bauteil, new Vector(X, Y, Z));
            }
            if (Bauteil.dX != dX || Bauteil.dY != dY || Bauteil.dZ != dZ)
            {
                App.LOG.Debug("Modified Bauteil dimensions.");
                App.CURRENT_PROJECT.Modify.Bauteile.SetAusdehnung(Bauteil, new Vector(dX, dY, dZ));
            }
            if (Bauteil.Name != Name)
            {
                App.LOG.Debug("Modified Bauteil Name.");
                App.CURRENT_PROJECT.Modify.Bauteile.SetName(Bauteil, Name);
            }
            if (Bauteil.Material != Material)
            {
                App.LOG.Debug("Modified Bauteil Material.");
                App.CURRENT_PROJECT.Modify.Bauteile.SetMaterial(Bauteil, Material);
            }
            // Compared in display units; the model receives the value divided by 100, and a null
            // Dicke clears it.
            if (ConvertDicke(Bauteil.Dicke) != Dicke)
            {
                App.LOG.Debug("Modified Bauteil Dicke.");
                App.CURRENT_PROJECT.Modify.Bauteile.SetDicke(Bauteil, Dicke.HasValue ? Dicke.Value / 100.0 : (double?)null);
            }
            if (dichte0 != Dichte)
            {
                App.LOG.Debug("Modified Bauteil Dichte.");
                App.CURRENT_PROJECT.Modify.Bauteile.SetDichte(Bauteil, Dichte);
            }

            App.CURRENT_PROJECT.Modify.Finish(false);
        }

        protected override void LoadFromModelInternal(IPropertyComparer notifier)
        {
            // The smallest extent times 100, e.g. dX 0.3, dY 0.1, dZ 2 gives 10; it stands in for
            // Dicke when that is null.
            double ed = Math.Min(Math.Min(Bauteil.dX, Bauteil.dY), Bauteil.dZ) * 100;
            notifier.Compare("ErmittelteDicke", ErmittelteDicke, ed);
            ErmittelteDicke = ed;

            double? dicke = ConvertDicke(Bauteil.Dicke);
            notifier.Compare("Dicke", Dicke, dicke);
            Dicke = dicke;

            notifier.Compare("BasisDichte", BasisDichte, Bauteil.Material.Dichte);
            BasisDichte = Bauteil.Material.Dichte;

            notifier.Compare("Dichte", Dichte, Bauteil.Dichte);
            Dichte = Bauteil.Dichte;

            notifier.Compare("Name", Name, Bauteil.Name);
            Name = Bauteil.Name;

            notifier.Compare("Material", Material, Bauteil.Material);
            Material = Bauteil.Material;

            notifier.Compare("X", X, Bauteil.X);
            X = Bauteil.X;

            notifier.Compare("Y", Y, Bauteil.Y);
            Y = Bauteil.Y;

            notifier.Compare("Z", Z, Bauteil.Z);
            Z = Bauteil.Z;

            notifier.Compare("dX", dX, Bauteil.dX);
            dX = Bauteil.dX;

            notifier.Compare("dY", dY, Bauteil.dY);
            dY = Bauteil.dY;

            notifier.Compare("dZ", dZ, Bauteil.dZ);
            dZ = Bauteil.dZ;

            // Must come after Dicke, Dichte and Material are loaded: the thickness is scaled by
            // its density over the table's density, e.g. thickness 10, density 1.2 and RPSFDichte
            // 2.4 give 5, with a null Dicke or Dichte falling back to ErmittelteDicke or the
            // material density.
            double refDicke = ((Dicke ?? ErmittelteDicke) * (Dichte ?? Material.Dichte)) / Material.RPSFs.RPSFDichte;
            notifier.Compare("RefDicke", RefDicke, refDicke);
            RefDicke = refDicke;

            // FN is recomputed last from the loaded values and reported to the same comparer,
            // without a direct notification.
            UpdateFN(false, notifier);

            string unterbauteile = "";
            // Only an IBauteil has Unterbauteile; other kinds, and one with none, get an empty
            // string, otherwise the count as text.
            if (Bauteil is IBauteil bauteil)
            {
                if (bauteil.Unterbauteile != null
                    && System.Linq.Enumerable.Any(bauteil.Unterbauteile))
                {
                    unterbauteile = System.Linq.Enumerable.Count(bauteil.Unterbauteile).ToString();
                }
            }
            notifier.Compare("UnterbauteileInfo", UnterbauteileInfo, unterbauteile);
            UnterbauteileInfo = unterbauteile;
        }
    }
}
