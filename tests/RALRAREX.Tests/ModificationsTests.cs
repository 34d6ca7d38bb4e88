/*
 * Checks how ModificationCollector gathers change records. Repeated Modify calls for one target
 * share one record per batch. Finish hands the batch to ModificationFinished and starts an empty
 * one. CalculationRelevantChanges tells renames and distribution status changes apart from changes
 * to building parts.
 */
using System.Reflection;
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Views;
using Xunit;

namespace RALRAREX.Tests
{
    public class ModificationsTests
    {
        // A model element without behaviour: the collector only keys its records by the target.
        public class Element : DispatchProxy
        {
            /// <summary>
            /// Every member call returns null, so the proxy serves only as a distinct object
            /// identity for the collector.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => null;
        }

        /// <summary>
        /// Each call creates a new proxy, so two calls give two different targets.
        /// </summary>
        static IVerteilung NewVerteilung() => DispatchProxy.Create<IVerteilung, Element>();

        [Fact]
        public void FlagsOfOneTargetMergeIntoOneRecordPerBatch()
        {
            var collector = new ModificationCollector(null);
            var a = NewVerteilung();
            collector.Modify<VerteilungChanged>(a).NameChanged = true;
            collector.Modify<VerteilungChanged>(a).VisibilityChange = true;
            collector.Modify<VerteilungChanged>(NewVerteilung()).Added = true;

            var records = collector.GetSequence().GetType<VerteilungChanged>();
            // Two records: both flags on a share one record, and the second target gets its own,
            // in the order first touched.
            Assert.Equal(2, records.Length);
            Assert.Same(a, records[0].Target);
            Assert.True(records[0].NameChanged && records[0].VisibilityChange);
            Assert.False(records[1].NameChanged);
        }

        [Fact]
        public void FinishHandsTheBatchOnAndStartsANewOne()
        {
            var collector = new ModificationCollector(null);
            IModificationSequence finished = null;
            collector.ModificationFinished += s => finished = s;
            var v = NewVerteilung();
            collector.Modify<VerteilungChanged>(v).Added = true;
            // GetSequence returns a view that sees records added afterwards, as the next assertion
            // shows.
            var live = collector.GetSequence();
            collector.Add(new SichtbereichSelectionChanged());
            Assert.True(live.HasType<SichtbereichSelectionChanged>());

            collector.Finish();

            Assert.Equal(2, finished.Sequence.Length);
            Assert.Equal(0, collector.ModificationsCount);
            // After Finish, Modify creates a fresh record for v with Added false, and it does not
            // reach the finished batch.
            Assert.False(collector.Modify<VerteilungChanged>(v).Added);
            Assert.Equal(2, finished.Sequence.Length);
        }

        [Fact]
        public void RenamesAreNotCalculationRelevantButBuildingPartChangesAre()
        {
            var collector = new ModificationCollector(null);
            collector.Add(new BauteilChanged(null) { NameChanged = true });
            collector.Modify<QuelleChanged>(DispatchProxy.Create<IQuelle, Element>()).NameChanged = true;
            Assert.False(collector.GetSequence().CalculationRelevantChanges);

            collector.Add(new BauteilChanged(null) { DickeOrDichteChanged = true });
            Assert.True(collector.GetSequence().CalculationRelevantChanges);
        }

        [Fact]
        public void DistributionChangesAreNotCalculationRelevant()
        {
            var collector = new ModificationCollector(null);
            var change = collector.Modify<VerteilungChanged>(NewVerteilung());
            change.StatusChange = change.DatenChange = true;
            Assert.False(collector.GetSequence().CalculationRelevantChanges);
        }
    }
}
