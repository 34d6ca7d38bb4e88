/*
 * Presents one placement of a source at a position for editing, and derives shielding text,
 * activity and dose figures from the underlying model. The constructor takes the list of
 * selectable positions and loads the editable values from the model. Commit writes back only the
 * position or times that differ and then finishes the project modification. LoadFromModelInternal
 * reports each changed property to the comparer before assigning it. It computes a decay factor
 * once and feeds it, along with the shielding factor, into the chained dose values.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.Abschirmung;
using RALRAREX.Application.UI.ViewModel;

namespace RALRAREX.Application.UI.Quellen
{
    class QuellePositionViewModel : ViewModelBase<IQuellePosition>
    {
        public QuellePositionViewModel(IQuellePosition quellePosition, ObservableCollection<Positionen.SelectablePositionViewModel> positions, IEditable editable) : base(quellePosition, editable)
        {
            // LoadFromModelInternal looks up Position in this collection, so the collection has to
            // be set before any load.
            AvailablePositions = positions;

            LoadFromModel(false);

            AbschirmungCommand = new GenericCommand(obj =>
            {
                SetAbschirmungFenster();
            }, true);
        }

        /// <summary>
        /// The helper receives two callbacks: one stores the chosen material and thickness, and the
        /// other clears the shielding with null and 0. The modification is finished only when the
        /// helper returns true.
        /// </summary>
        private void SetAbschirmungFenster()
        {

            if (AbschirmungUiHelper.OpenAbschirmungFenster(ModelObject.Abschirmung, (mat, dicke) =>
            {
                App.CURRENT_PROJECT.Modify.Quellen.SetAbschirmung(ModelObject, mat, dicke);
            }, () =>
            {
                App.CURRENT_PROJECT.Modify.Quellen.SetAbschirmung(ModelObject, null, 0);
            }))
            {
                App.CURRENT_PROJECT.Modify.Finish(false);
            }
        }

        public Positionen.SelectablePositionViewModel Position { get; set; }
        public ObservableCollection<Positionen.SelectablePositionViewModel> AvailablePositions { get; }
        public string AbschirmungInfo { get; set; }
        public string AbschirmungInfoPosition { get; set; }
        public double AbschirmungFn { get; set; }

        public int VersatzzeitMin { get; set; }
        public int VerweilzeitMin { get; set; }

        /// <summary>
        /// With a null source or position, the concatenation treats that part as empty, which gives
        /// text such as " - Name".
        /// </summary>
        public string FullName => ModelObject.Quelle?.Name + " - " + Position?.Name;
        public Nuklid Nuklid => ModelObject.Quelle?.Nuklid;
       
        public double Aktivitaet { get; set; }

        public double KennDLx { get; set; }
        public double IntMittel { get; set; }
        public double KennDLxi { get; set; }
        public double DL_8hproTag { get; set; }
        public double DL_24hproTag { get; set; }
        

        public GenericCommand AbschirmungCommand { get; }

        public override string ToString()
        {
            return Position?.Name ?? "?";
        }

        /// <summary>
        /// Position is dereferenced here, so it must hold an entry. Both times are written together
        /// when either one differs. Finish runs even when nothing was changed.
        /// </summary>
        public override void Commit()
        {
            if (!ReferenceEquals(ModelObject.Position, Position.Position))
            {
                App.LOG.Debug($"Modified QuellePosition Position from {ModelObject.Position} to {Position.Position}.");
                App.CURRENT_PROJECT.Modify.Quellen.SetPosition(ModelObject, Position.Position);
            }

            if (ModelObject.VersatzzeitMin != VersatzzeitMin
                || ModelObject.AufenthaltszeitMin != VerweilzeitMin)
            {
                App.LOG.Debug($"Modified QuellePosition Versatzzeit from {ModelObject.VersatzzeitMin} to {VersatzzeitMin}.");
                App.CURRENT_PROJECT.Modify.Quellen.SetPositionsZeiten(ModelObject, VersatzzeitMin, VerweilzeitMin);
            }

            App.CURRENT_PROJECT.Modify.Finish(false);
        }

        protected override void LoadFromModelInternal(IPropertyComparer notifier)
        {
            string abschirmung = AbschirmungUiHelper.GetAbschirmungInfoString(ModelObject.Abschirmung);
            notifier.Compare(nameof(AbschirmungInfo), AbschirmungInfo, abschirmung);
            AbschirmungInfo = abschirmung;

            var posAbschirmung = ModelObject.Position?.Abschirmung;

            // Left empty when the position has no shielding. Otherwise the " + " prefix lets it
            // follow AbschirmungInfo directly.
            string posAbschirmungS = "";
            if (posAbschirmung != null)
            {
                posAbschirmungS = " + " + AbschirmungUiHelper.GetAbschirmungInfoString(posAbschirmung);
            }

            notifier.Compare(nameof(AbschirmungInfoPosition), AbschirmungInfoPosition, posAbschirmungS);
            AbschirmungInfoPosition = posAbschirmungS;

            // Single throws unless exactly one entry refers to the model's position. When both are
            // null, the entry with a null Position matches.
            var pos = AvailablePositions.Single(s => ReferenceEquals(s.Position, ModelObject.Position));

            notifier.Compare(nameof(Position), Position, pos);
            Position = pos;


            notifier.Compare(nameof(VersatzzeitMin), VersatzzeitMin, ModelObject.VersatzzeitMin);
            // Adding 0.5 before truncating rounds non-negative values half up: 12.5 gives 13 and
            // 12.4 gives 12.
            VersatzzeitMin = (int)(ModelObject.VersatzzeitMin + 0.5);

            notifier.Compare(nameof(VerweilzeitMin), VerweilzeitMin, ModelObject.AufenthaltszeitMin);
            VerweilzeitMin = (int)(ModelObject.AufenthaltszeitMin + 0.5);

            // Decay factor e^(−Tau·t), using the unrounded model time. For example, Tau 0.01 and t
            // 100 give e^−1 ≈ 0.368.
            double exp = Math.Exp(-ModelObject.Quelle.Nuklid.Tau * ModelObject.VersatzzeitMin);

            var aktivitaet = ModelObject.GetAktivitaet(exp) * 1000;

            notifier.Compare(nameof(Aktivitaet), aktivitaet, Aktivitaet);
            Aktivitaet = aktivitaet;

            // The factor must be assigned before GetKennDLx, which reads the AbschirmungFn
            // property.
            var abschirmungFn = AbschirmungUiHelper.GetAbschirmungFn(ModelObject.Abschirmung, ModelObject.Quelle.Nuklid);
            notifier.Compare(nameof(AbschirmungFn), AbschirmungFn, abschirmungFn);
            AbschirmungFn = abschirmungFn;

            var kennDLx = ModelObject.GetKennDLx(exp, AbschirmungFn);

            notifier.Compare(nameof(KennDLx), KennDLx, kennDLx);
            KennDLx = kennDLx;

            var intMittel = ModelObject.GetIntMittel();
            notifier.Compare(nameof(IntMittel), IntMittel, intMittel);
            IntMittel = intMittel;

            // Uses the values assigned just above, so for example KennDLx 2 and IntMittel 0.5 give
            // 1.
            var kennDLxi = KennDLx * IntMittel;
            notifier.Compare(nameof(KennDLxi), KennDLxi, kennDLxi);
            KennDLxi = kennDLxi;

            // The 8-hour and 24-hour daily values both start from the same KennDLxi and differ
            // only in the hours argument.
            var dl8hprotag = ModelObject.GetDL_h_pro_Tag(8, KennDLxi);
            notifier.Compare(nameof(DL_8hproTag), DL_8hproTag, dl8hprotag);
            DL_8hproTag = dl8hprotag;

            var dl24 = ModelObject.GetDL_h_pro_Tag(24, KennDLxi);
            notifier.Compare(nameof(DL_24hproTag), DL_24hproTag, dl24);
            DL_24hproTag = dl24;

        }
    }
}
