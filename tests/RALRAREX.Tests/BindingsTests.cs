using System.ComponentModel;
using RALRAREX.Application.UI.UIElemente.Bindings;
using Xunit;

namespace RALRAREX.Tests
{
    public class BindingsTests
    {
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

            binding.CurrentValue = "alt";
            binding.Commit();

            Assert.Equal("alt", wert.Text);
        }
    }
}
