/*
 * Checks that a PropertyBinding writes an edit back even when it equals the value it first read.
 * It also checks that renumbering a position entry raises exactly one change notice, for its Name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using RALRAREX.Application.UI.Positionen;
using RALRAREX.Application.UI.UIElemente.Bindings;
using Xunit;
using static RALRAREX.Tests.Modell;

namespace RALRAREX.Tests
{
    public class BindingsTests
    {
        /// <summary>
        /// Minimal INotifyPropertyChanged source; every set raises PropertyChanged, even with an
        /// unchanged value.
        /// </summary>
        class Wert : INotifyPropertyChanged
        {
            private string mText;

            public string Text
            {
                get { return mText; }
                set { mText = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text))); }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        [Fact]
        public void AnEditBackToTheEarlierValueIsWrittenAfterAnOutsideChange()
        {
            var wert = new Wert { Text = "alt" };
            var binding = new PropertyBinding(() => { });
            binding.UpdateBinding(wert, nameof(Wert.Text));
            wert.Text = "außen";

            // The edit equals the value read at binding time but differs from the source's current
            // "außen", so Commit must still write it.
            binding.CurrentValue = "alt";
            binding.Commit();

            Assert.Equal("alt", wert.Text);
        }

        [Fact]
        public void ARenumberedPositionLabelTellsTheListsShowingIt()
        {
            var ort = new Ort { Name = "Tür" };
            var eintrag = new SelectablePositionViewModel(ort, 2);
            var gemeldet = new List<string>();
            eintrag.PropertyChanged += (sender, e) => gemeldet.Add(e.PropertyName);

            ort.Name = "Tor";
            eintrag.Update(1);

            Assert.Equal("1: Tor", eintrag.Name);
            Assert.Equal(new[] { nameof(SelectablePositionViewModel.Name) }, gemeldet);
        }
    }
}
