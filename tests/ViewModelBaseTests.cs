/*
 * Checks ViewModelBase's notification path. The sample view model's Title setter calls the string
 * overload of OnPropertyChanged, and its override of the args overload records each name before
 * passing it on. This lets the tests see that the string overload goes through the overridable
 * args overload, which raises PropertyChanged, and that raising with no subscriber throws nothing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using TheNewEcMaintenanceSuite.ViewModel.Helpers;
using Xunit;

namespace Tests
{
    public class ViewModelBaseTests
    {
        private class SampleViewModel : ViewModelBase
        {
            public readonly List<string> Seen = new List<string>();

            private string title;

            public string Title
            {
                get { return title; }
                set { title = value; OnPropertyChanged("Title"); }
            }

            protected override void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                Seen.Add(e.PropertyName);
                // Calling the base raises the event; without it, subscribers would hear nothing
                // while Seen still filled.
                base.OnPropertyChanged(e);
            }
        }

        [Fact]
        public void RaisesTheChangedNameThroughTheArgsOverload()
        {
            var viewModel = new SampleViewModel();
            var raised = new List<string>();
            viewModel.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            viewModel.Title = "Fans";

            Assert.Equal(new[] { "Title" }, raised);
            Assert.Equal(new[] { "Title" }, viewModel.Seen);
        }

        [Fact]
        public void RaisingWithNoSubscriberThrowsNothing()
        {
            var viewModel = new SampleViewModel();

            viewModel.Title = "Fans";

            Assert.Equal(new[] { "Title" }, viewModel.Seen);
        }
    }
}
