/*
 * Edits one source through a copy of its values. LoadFromModel pulls the values from the IQuelle,
 * the bound properties hold the user's edits, and Commit sends each changed value as its own Set
 * call to the current project, then calls Finish. The shielding works differently: its dialog
 * writes straight to the model and finishes at once. The view only shows AbschirmungInfo, a text
 * refreshed on each load.
 */
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.Abschirmung;
using RALRAREX.Application.UI.ViewModel;

namespace RALRAREX.Application.UI.Quellen
{
    /// <summary>
    /// Row model for one source. Its values are copied from the model, edited here, and written
    /// back only by Commit.
    /// </summary>
    class QuelleViewModel : ViewModelBase<IQuelle>
    {
        public QuelleViewModel(IQuelle quelle, IEditable editable, int lfdNr = 0)
            : base(quelle, editable)
        {
            // Quelle must be set before LoadFromModel, which reads every value from it.
            Quelle = quelle;
            LoadFromModel(false);
            UpdateLfdNr(lfdNr, false);

            AbschirmungCommand = new GenericCommand(obj => SetAbschirmungFenster(), true);
        }

        private void SetAbschirmungFenster()
        {
            // Finish runs only when the dialog returns true. The two callbacks either set the
            // material and thickness, or clear the shielding with null and 0.
            if (AbschirmungUiHelper.OpenAbschirmungFenster(Quelle.Abschirmung,
                (mat, dicke) => App.CURRENT_PROJECT.Modify.Quellen.SetAbschirmung(Quelle, mat, dicke),
                () => App.CURRENT_PROJECT.Modify.Quellen.SetAbschirmung(Quelle, null, 0)))
                App.CURRENT_PROJECT.Modify.Finish(false);
        }

        public IQuelle Quelle { get; }

        public string Name { get; set; }
        /// <summary>
        /// Commit compares this by reference, so an equal but distinct nuclide object still counts
        /// as changed.
        /// </summary>
        public Nuklid Nuklid { get; set; }
        public double Aktivitaet { get; set; }
        public int AnzahlProTag { get; set; }
        public double RedFaktor { get; set; }

        public string AbschirmungInfo { get; private set; }

        public GenericCommand AbschirmungCommand { get; }

        public override string ToString()
        {
            return Name;
        }

        public override void Commit()
        {
            // Each value is compared and set on its own, so an unchanged value causes no Set call.
            if (Quelle.Name != Name)
            {
                App.LOG.Debug($"Modified Quelle Name from {Quelle.Name} to {Name}.");
                App.CURRENT_PROJECT.Modify.Quellen.SetName(Quelle, Name);
            }

            if (!ReferenceEquals(Quelle.Nuklid, Nuklid))
            {
                App.LOG.Debug($"Modified Quelle Nuklid from {Quelle.Nuklid} to {Nuklid}.");
                App.CURRENT_PROJECT.Modify.Quellen.SetNuklid(Quelle, Nuklid);
            }

            if (Quelle.Aktivitaet != Aktivitaet)
            {
                App.LOG.Debug($"Modified Quelle Aktivitaet from {Quelle.Aktivitaet} to {Aktivitaet}.");
                App.CURRENT_PROJECT.Modify.Quellen.SetAktivitaet(Quelle, Aktivitaet);
            }

            if (Quelle.AnzahlProTag != AnzahlProTag)
            {
                App.LOG.Debug($"Modified Quelle AnzahlProTag from {Quelle.AnzahlProTag} to {AnzahlProTag}.");
                App.CURRENT_PROJECT.Modify.Quellen.SetAnzahlProTag(Quelle, AnzahlProTag);
            }

            // Exact double comparison: a factor that differs only by rounding still counts as
            // changed.
            if (Quelle.RedFaktor != RedFaktor)
            {
                App.LOG.Debug($"Modified Quelle RedFaktor from {Quelle.RedFaktor} to {RedFaktor}.");
                App.CURRENT_PROJECT.Modify.Quellen.SetRedFaktor(Quelle, RedFaktor);
            }

            // Finish runs even when no Set call was made.
            App.CURRENT_PROJECT.Modify.Finish(false);
        }

        protected override void LoadFromModelInternal(IPropertyComparer notifier)
        {
            // Compare must run before the assignment; afterwards both values would be equal and no
            // change would be reported.
            notifier.Compare(nameof(Name), Name, Quelle.Name);
            Name = Quelle.Name;

            notifier.Compare(nameof(Nuklid), Nuklid, Quelle.Nuklid);
            Nuklid = Quelle.Nuklid;

            notifier.Compare(nameof(Aktivitaet), Aktivitaet, Quelle.Aktivitaet);
            Aktivitaet = Quelle.Aktivitaet;

            notifier.Compare(nameof(AnzahlProTag), AnzahlProTag, Quelle.AnzahlProTag);
            AnzahlProTag = Quelle.AnzahlProTag;

            notifier.Compare(nameof(RedFaktor), RedFaktor, Quelle.RedFaktor);
            RedFaktor = Quelle.RedFaktor;

            // The shielding is only described here, never edited; its text is worked out anew from
            // the model on every load.
            string abschirmungInfo = AbschirmungUiHelper.GetAbschirmungInfoString(Quelle.Abschirmung);
            notifier.Compare(nameof(AbschirmungInfo), AbschirmungInfo, abschirmungInfo);
            AbschirmungInfo = abschirmungInfo;
        }
    }
}
