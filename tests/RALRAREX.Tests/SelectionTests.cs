/*
 * Tests how SelectionManager batches selection changes. Selections requested from inside an
 * OnSelectionChanged callback must be reported in one batch, and a callback that throws must leave
 * nothing queued behind. Abhaengigkeiten forwards every OnSelectionChanged to a replaceable
 * delegate, so each test can react to particular types.
 */
using System;
using System.Collections.Generic;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.UI.Selection;
using Xunit;

namespace RALRAREX.Tests
{
    public class SelectionTests
    {
        class Abhaengigkeiten : ISelectionDependencies
        {
            /// <summary>
            /// The default does nothing, so the manager can be constructed before a test assigns
            /// its reaction.
            /// </summary>
            public Action<Type, SelectionManager> Geaendert = (type, manager) => { };

            public void OnItemDeselected(Type type, object item, SelectionManager selectionManager)
            {
            }

            public void OnSelectionChanged(Type type, IReadOnlyCollection<object> items, SelectionManager selectionManager)
            {
                Geaendert(type, selectionManager);
            }
        }

        [Fact]
        public void ChangesADependencyRequestsRunAfterTheFirstAndTheBatchIsReportedOnce()
        {
            var abhaengigkeiten = new Abhaengigkeiten();
            var manager = new SelectionManager(abhaengigkeiten);
            // The delegate receives the manager, so it can select further types while a change is
            // being processed.
            abhaengigkeiten.Geaendert = (type, m) =>
            {
                if (type == typeof(IQuelle))
                {
                    m.SetSingleSelection(this, typeof(IPosition), "P");
                    m.SetSingleSelection(this, typeof(IAufpunkt), "A");
                }
            };
            var gemeldet = new List<object[]>();
            // Each array raised by SelectionChanged is appended to the list.
            manager.SelectionChanged += gemeldet.Add;

            manager.SetSingleSelection(this, typeof(IQuelle), "Q");

            // Assert.Single requires exactly one report, and its items must be Q, P and A in the
            // order they were requested.
            Assert.Equal(new object[] { "Q", "P", "A" }, Assert.Single(gemeldet));
        }

        [Fact]
        public void AFailingChangeLeavesNothingQueuedForTheNextOne()
        {
            var abhaengigkeiten = new Abhaengigkeiten();
            var manager = new SelectionManager(abhaengigkeiten);
            abhaengigkeiten.Geaendert = (type, m) =>
            {
                if (type == typeof(IQuelle))
                    m.SetSingleSelection(this, typeof(IPosition), "P");
                if (type == typeof(IPosition))
                    throw new InvalidOperationException();
            };
            // Selecting Q selects P, and P's callback throws; the exception must reach the caller.
            Assert.Throws<InvalidOperationException>(() => manager.SetSingleSelection(this, typeof(IQuelle), "Q"));

            manager.SetSingleSelection(this, typeof(IAufpunkt), "A");

            // After the failed call, only "A" may be selected for IAufpunkt.
            Assert.Equal(new object[] { "A" }, manager.GetSelectedItemsArray(typeof(IAufpunkt)));
        }
    }
}
