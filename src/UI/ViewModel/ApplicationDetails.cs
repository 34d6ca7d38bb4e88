/*
 * Computes and caches, for a target position, how much each source and each of its source
 * positions contributes. It also supplies the view-model plumbing that refreshes UI rows from the
 * model. ViewModelCalculations builds a three-level result (PositionEinstrahlung, then per source,
 * then per source position) from the project's sources and a PunktBerechnungen instance. It caches
 * that result per target and active-source map until a calculation-relevant modification clears
 * the cache. ViewModelBase reloads its fields through LoadFromModelInternal, which reports each
 * property's old and new value to a PropertyChangedNotifier. The notifier collects the differing
 * names and raises the events only after the whole load has finished.
 */
using System;
using System.Collections.Generic;

using RALRAREX.Application.Model.Project;
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Utils;
using System.ComponentModel;
using System.Windows.Controls;
using RALRAREX.Application.UI.Abschirmung;
using System.Linq;
using RALRAREX.Application.UI.Window3D;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Configuration;

namespace RALRAREX.Application.UI.ViewModel
{
    public class PositionEinstrahlung
    {
        /// <summary>
        /// Sum of the per-source DL_Korr_Raumkorrigiert values, added up on the calling thread
        /// after all sources are computed.
        /// </summary>
        public double DL_Korr_Raumkorrigiert { get; set; }
        /// <summary>
        /// Sum of the non-null per-source DL_Max values; stays 0 when no source position has a
        /// maximum.
        /// </summary>
        public double DL_Max { get; set; }
        public List<PositionEinstrahlungQuelle> Quellen = new List<PositionEinstrahlungQuelle>();
    }
    
    public class PositionEinstrahlungQuelle
    {
        public int QuelleLfdNr { get; set; }
        public IQuelle Quelle { get; set; }
        /// <summary>
        /// Sum of DL_Korr over those positions of this source that pass the inclusion test in
        /// GetPositionEinstrahlung.
        /// </summary>
        public double DL_Korr_Raumkorrigiert { get; set; }
        /// <summary>
        /// Null until at least one of the source's positions has a DL_Max result, then the sum of
        /// those results.
        /// </summary>
        public double? DL_Max { get; set; }
        /// <summary>
        /// Sum of the rounded EinstrahlzeitMin of all positions of the source, whether they are
        /// included or not.
        /// </summary>
        public int EinstrahlzeitMin { get; set; }
        public List<PositionEinstrahlungQuellePosition> QuellePositionen = new List<PositionEinstrahlungQuellePosition>();
    }

    public class PositionEinstrahlungQuellePosition
    {
        public int QuellePosLfdNr { get; set; }
        public IQuellePosition QuellePos { get; set; }
        /// <summary>
        /// True when no component was hit and none of the four shielding references counted into
        /// WirksameAbschirmungen is set; such a position is left out of the room-corrected sum
        /// unless posAktiv decides explicitly.
        /// </summary>
        public bool EntferntBeiRaumkorrektur => GetroffeneBauteile == 0 && WirksameAbschirmungen == 0;
        public double Abstand { get; set; }
        public double DL_Korr { get; set; }
        public double? DL_Max { get; set; }
        public int GetroffeneBauteile { get; set; }
        public int WirksameAbschirmungen { get; set; }
        /// <summary>
        /// Factor reported by GetDLkorr for the hit components; null counts as 1 in FN_Gesamt.
        /// </summary>
        public double? FN_Bauteile { get; set; }
        public double FN_Gesamt { get; set; }
        public int EinstrahlzeitMin { get; set; }
    }

    /// <summary>
    /// To prevent unnecessary event handlers from being invoked, the PropertyChanged event is checked for the instance and if there are registered events
    /// the old and new value of every property declared in <see cref="IViewModel"/> is compared.
    /// </summary>
    internal class PropertyChangedNotifier : IPropertyComparer
    {
        /// <summary>
        /// Created only when a handler exists; a null list turns Compare and Notify into no-ops, so
        /// silent loads collect nothing.
        /// </summary>
        private readonly List<PropertyChangedEventArgs> mNotifications;
        private readonly PropertyChangedEventHandler mEventHandler;
        private readonly object mSender;
        /// <summary>
        /// The handler is the delegate value at construction time; handlers added later during the
        /// load are not called by this instance.
        /// </summary>
        public PropertyChangedNotifier(object sender, PropertyChangedEventHandler eventHandler)
        {
            mEventHandler = eventHandler;
            mSender = sender;
            if (mEventHandler != null)
            {
                mNotifications = new List<PropertyChangedEventArgs>();
            }
        }

        public void Compare(string name, object originalValue, object newValue)
        {
            if (mEventHandler == null || mNotifications == null) return;
            // Uses object.Equals, so boxed values compare by value and two nulls count as
            // unchanged; each differing call adds one entry, so a name compared twice is raised
            // twice.
            if (!Equals(originalValue, newValue))
            {
                mNotifications.Add(new PropertyChangedEventArgs(name));
            }
        }

        public void Notify()
        {
            if (mEventHandler == null || mNotifications == null || mNotifications.Count == 0) return;

            App.LOG.DebugFormat("NotifyPropertyChanged {0}: [{1}]", mSender, string.Join(", ", mNotifications.Select(e => e.PropertyName)));
            // Events are raised in the order Compare recorded them, and the list is then cleared
            // so a second Notify does nothing.
            foreach (var n in mNotifications)
            {
                mEventHandler(mSender, n);
            }
            mNotifications.Clear();
        }
    }

    /// <summary>
    /// This class resolves the double dependency inside the viewmodel classes to
    /// ModificateProperty and the callback LoadFromModel.
    /// From ModifyProperty, the event change has to be created as a return value, then,
    /// a change provider has to notify about the change to the model. The model code calls
    /// the callback LoadFromModel and the viewmodels update their fields to have a consistent state.
    /// </summary>
    /// <typeparam name="TModel"></typeparam>
    /// <remarks>
    /// Subclasses should no implement INotifyPropertyChanged as the "property changed" events
    /// are only raised by the callback LoadFromModel.
    /// </remarks>
    internal abstract class ViewModelBase<TModel> : IViewModel, INotifyPropertyChanged
    {
        public IEditable Editable { get; }
        protected ViewModelBase(TModel modelObject, IEditable editable)
        {
            ModelObject = modelObject;
            Editable = editable;
        }

        public abstract void Commit();

        public TModel ModelObject { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With notify false the notifier gets no handler and values load silently; with true,
        /// events fire only after LoadFromModelInternal has set every field, so handlers see a
        /// consistent state.
        /// </summary>
        public void LoadFromModel(bool notify)
        {
            var notifier = new PropertyChangedNotifier(this, notify ? PropertyChanged : null);
            LoadFromModelInternal(notifier);
            notifier.Notify();
        }

        protected abstract void LoadFromModelInternal(IPropertyComparer notifier);

        protected void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region IViewModel

        public int LfdNr { get; private set; }

        object IViewModel.ModelObject => ModelObject;

        public void UpdateLfdNr(int newLfdNr, bool notify)
        {
            // The event is raised only when requested and the number actually changes.
            notify &= LfdNr != newLfdNr;
            LfdNr = newLfdNr;
            if (notify)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LfdNr)));
            }
        }
        #endregion // IViewModel
    }

    public class ViewModelCalculations
    {
        private readonly Project mProject;
        private Project.PunktBerechnungen mPunktBerechnungen;
        /// <summary>
        /// Two-level cache: first by target (coordinates, shielding reference, stay time,
        /// adaptiveFn), then by the active-source map compared by content; every access is under
        /// lock(mCache).
        /// </summary>
        private readonly Dictionary<TargetPosition, Dictionary<Dictionary<IQuellePosition, bool>, PositionEinstrahlung>> mCache = new Dictionary<TargetPosition, Dictionary<Dictionary<IQuellePosition, bool>, PositionEinstrahlung>>(new TargetPositionEqualityComparer());
        private static readonly DictionaryEqualityComparer<IQuellePosition, bool> AKTIVE_QUELLEN_COMPARER = new DictionaryEqualityComparer<IQuellePosition, bool>();
        /// <summary>
        /// Shared inner key that stands in for a null active-source map, so calls without a map are
        /// cached under this empty dictionary.
        /// </summary>
        private static readonly Dictionary<IQuellePosition, bool> EMPTY_AKTIVE_QUELLEN = new Dictionary<IQuellePosition, bool>();

        /// <summary>
        /// Copies the coordinates into a Vector, so the key does not depend on the IPosition
        /// instance.
        /// </summary>
        private readonly struct TargetPosition
        {
            public readonly Vector Position;
            public readonly IAbschirmung PositionAbschirmung;
            public readonly int? Aufenthaltszeit;
            public readonly bool AdaptiveFn;
            public TargetPosition(IPosition position, int? aufenthaltszeit, bool adaptiveFn)
            {
                Position = new Vector(position.X, position.Y, position.Z);
                PositionAbschirmung = position.Abschirmung;
                Aufenthaltszeit = aufenthaltszeit;
                AdaptiveFn = adaptiveFn;
            }
        }
        private class TargetPositionEqualityComparer : IEqualityComparer<TargetPosition>
        {
            public bool Equals(TargetPosition x, TargetPosition y)
            {
                // Shielding is compared by reference; the hash leaves it out, which still gives
                // equal keys equal hashes.
                return x.Position.Equals(y.Position) && ReferenceEquals(x.PositionAbschirmung, y.PositionAbschirmung)
                    && x.Aufenthaltszeit == y.Aufenthaltszeit && x.AdaptiveFn == y.AdaptiveFn;
            }
            public int GetHashCode(TargetPosition obj)
            {
                return obj.Position.GetHashCode() * 7 + obj.Aufenthaltszeit.GetHashCode() * 3 + obj.AdaptiveFn.GetHashCode();
            }
        }
        private class DictionaryEqualityComparer<TK, TV> : IEqualityComparer<Dictionary<TK, TV>>
        {
            /// <summary>
            /// Equal when both hold the same number of entries and every key of x maps to an equal
            /// value in y.
            /// </summary>
            public bool Equals(Dictionary<TK, TV> x, Dictionary<TK, TV> y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (x.Count != y.Count) return false;
                foreach (var kv in x)
                {
                    if (!y.TryGetValue(kv.Key, out TV valueInY) || !Equals(kv.Value, valueInY))
                        return false;
                }
                return true;
            }
            public int GetHashCode(Dictionary<TK, TV> obj)
            {
                int hash = 0;
                foreach (var kv in obj)
                {
                    hash = hash * 13 + kv.Key.GetHashCode();
                    hash = hash * 7 + kv.Value.GetHashCode();
                }
                return hash;
            }
        }

        private PositionEinstrahlung TryGetCache(IPosition position, Dictionary<IQuellePosition, bool> aktiveQuellePositionen, int? aufenthaltszeit, bool adaptiveFn)
        {
            lock (mCache)
            {
                // A miss on either level returns null, which the caller treats as not yet
                // computed.
                if (!mCache.TryGetValue(new TargetPosition(position, aufenthaltszeit, adaptiveFn),
                    out Dictionary<Dictionary<IQuellePosition, bool>, PositionEinstrahlung> cache))
                {
                    return null;
                }
                if (!cache.TryGetValue(aktiveQuellePositionen ?? EMPTY_AKTIVE_QUELLEN, out PositionEinstrahlung pos))
                {
                    return null;
                }
                return pos;
            }
        }

        private void SetCache(IPosition position, Dictionary<IQuellePosition, bool> aktiveQuellePositionen, int? aufenthaltszeit, bool adaptiveFn, PositionEinstrahlung value)
        {
            var key = new TargetPosition(position, aufenthaltszeit, adaptiveFn);
            lock (mCache)
            {
                // The inner dictionary is created with the content comparer on first use for a
                // target.
                if (!mCache.TryGetValue(key, out Dictionary<Dictionary<IQuellePosition, bool>, PositionEinstrahlung> dict))
                {
                    mCache[key] = dict = new Dictionary<Dictionary<IQuellePosition, bool>, PositionEinstrahlung>(AKTIVE_QUELLEN_COMPARER);
                }
                dict[aktiveQuellePositionen ?? EMPTY_AKTIVE_QUELLEN] = value;
            }
        }
        
        public ViewModelCalculations(Project project)
        {
            mProject = project;
            mPunktBerechnungen = new Project.PunktBerechnungen(mProject);
            mProject.ModificationFinished += OnProjectModificationFinished;
        }

        private void OnProjectModificationFinished(IModificationSequence modifications)
        {
            // Only modifications flagged as calculation-relevant drop cached results.
            if (modifications.CalculationRelevantChanges)
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Clears all cached results and builds a fresh PunktBerechnungen for the project's current
        /// state; later requests recompute on demand.
        /// </summary>
        public void Invalidate()
        {
            lock (mCache)
            {
                mCache.Clear();
            }
            mPunktBerechnungen = new Project.PunktBerechnungen(mProject);
        }

        /// <summary>
        /// Returns a cached result if present; otherwise gets DL max values for all source
        /// positions in one call, computes every source in parallel, sums the per-source values and
        /// caches the result.
        /// </summary>
        public PositionEinstrahlung GetPositionEinstrahlung(IPosition position, int? aufenthaltszeitMin, bool adaptiveFn, Dictionary<IQuellePosition, bool> aktiveQuellen = null)
        {
            var e = TryGetCache(position, aktiveQuellen, aufenthaltszeitMin, adaptiveFn);
            if (e != null) return e;

            var target = new Vector(position.X, position.Y, position.Z);
            mPunktBerechnungen.GetDLmax(target, position.Abschirmung,aktiveQuellen, out Dictionary<IQuellePosition, double> dlMaxResults);

            var quellenTmp = mProject.Quellen.ToList();
            // One slot per source, written only by its own iteration, so parallel workers never
            // share a result object; totals across sources are summed afterwards.
            var results = new PositionEinstrahlungQuelle[quellenTmp.Count];
            System.Threading.Tasks.Parallel.For(0, quellenTmp.Count, (int i) =>
            {
                var q = quellenTmp[i];
                var fnTarget = AbschirmungUiHelper.GetAbschirmungFn(position.Abschirmung, q.Nuklid);
                var fnQuelle = AbschirmungUiHelper.GetAbschirmungFn(q.Abschirmung, q.Nuklid);
                var ergQuelle = results[i] = new PositionEinstrahlungQuelle();
                // Numbers are 1-based and follow the order of mProject.Quellen; positions are
                // numbered the same way within a source.
                ergQuelle.QuelleLfdNr = i + 1;
                ergQuelle.Quelle = q;
                int lfdNrQuellePos = 1;
                foreach (var pos in q.Positionen)
                {
                    var ergPos = new PositionEinstrahlungQuellePosition();
                    ergPos.QuellePosLfdNr = lfdNrQuellePos++;
                    ergPos.QuellePos = pos;
                    // Counts the set shielding references: of the source position's position, the
                    // source position, the source and the target.
                    if (pos.Position.Abschirmung != null) ergPos.WirksameAbschirmungen++;
                    if (pos.Abschirmung != null) ergPos.WirksameAbschirmungen++;
                    if (q.Abschirmung != null) ergPos.WirksameAbschirmungen++;
                    if (position.Abschirmung != null) ergPos.WirksameAbschirmungen++;
                    var fnQuellePos = AbschirmungUiHelper.GetAbschirmungFn(pos.Abschirmung, q.Nuklid);
                    var quellePosition = new Vector(pos.Position.X, pos.Position.Y, pos.Position.Z);
                    ergPos.Abstand = (quellePosition - target).GetLength();
                    // Null when no active-source map was passed.
                    bool? posAktiv = aktiveQuellen?.TryGetValue(pos);
                    // The result is divided by the target's shielding factor; the third argument
                    // is true when posAktiv is null or false.
                    ergPos.DL_Korr = mPunktBerechnungen.GetDLkorr(pos, target, !posAktiv.GetValueOrDefault(), out double? bauteilFn, out int getroffeneBauteile) / fnTarget;
                    ergPos.GetroffeneBauteile = getroffeneBauteile;
                    ergPos.FN_Bauteile = bauteilFn;
                    if (dlMaxResults.TryGetValue(pos, out double dlmax))
                    {
                        ergPos.DL_Max = dlmax;
                        // Starts from the first value instead of 0, so a source without any
                        // maximum stays null.
                        ergQuelle.DL_Max = ergQuelle.DL_Max == null ? dlmax : ergQuelle.DL_Max + dlmax;
                    }
                    // Product of all factors, with a missing component factor counted as 1; e.g.
                    // fnTarget 2, fnQuelle 3, fnQuellePos 1 and no components gives 6.
                    ergPos.FN_Gesamt = (bauteilFn ?? 1) * fnTarget * fnQuelle * fnQuellePos;
                    // Rounds to the nearest minute with halves going up for non-negative products;
                    // e.g. a product of 7.5 becomes 8.
                    ergPos.EinstrahlzeitMin = (int)(pos.AufenthaltszeitMin * q.AnzahlProTag + 0.5);

                    ergQuelle.EinstrahlzeitMin += ergPos.EinstrahlzeitMin;
                    // A non-null posAktiv decides inclusion; when it is null, the position counts
                    // unless EntferntBeiRaumkorrektur is true.
                    if (posAktiv ?? !ergPos.EntferntBeiRaumkorrektur)
                    {
                        // Only explicitly active positions whose exposure time is shorter than the
                        // stay time are scaled pro rata; e.g. 30 of 60 minutes halves DL_Korr.
                        if (posAktiv.GetValueOrDefault() && aufenthaltszeitMin != null && ergPos.EinstrahlzeitMin < aufenthaltszeitMin)
                            ergPos.DL_Korr *= (double)ergPos.EinstrahlzeitMin / aufenthaltszeitMin.Value;

                        ergQuelle.DL_Korr_Raumkorrigiert += ergPos.DL_Korr;
                    }

                    ergQuelle.QuellePositionen.Add(ergPos);
                }
            });

            e = new PositionEinstrahlung();
            e.Quellen.AddRange(results);

            foreach (var ergQuelle in results)
            {
                if (ergQuelle.DL_Max != null)
                    e.DL_Max += ergQuelle.DL_Max.Value;
                e.DL_Korr_Raumkorrigiert += ergQuelle.DL_Korr_Raumkorrigiert;
            }

            // Stored under the same keys TryGetCache reads, with the caller's map reference kept
            // as the inner key.
            SetCache(position, aktiveQuellen, aufenthaltszeitMin, adaptiveFn, e);
            return e;
        }
    }
}
