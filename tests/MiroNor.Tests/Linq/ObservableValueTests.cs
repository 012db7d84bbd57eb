/*
 * Checks that derived ObservableValues follow their sources: Zip recomputes from either input and
 * Select builds on Zip, raising ValueChanged once per source change, while Track raises when a
 * property read by its selector changes or when the source value is replaced, and its Value stays
 * the source's value.
 */
using System.Collections.Generic;
using System.ComponentModel;
using MiroNor.Linq;
using Xunit;

namespace MiroNor.Tests.Linq
{
    public class ObservableValueTests
    {
        /// <summary>
        /// Raises PropertyChanged for Name on every set.
        /// </summary>
        private sealed class Person : INotifyPropertyChanged
        {
            private string _name;
            public string Name
            {
                get { return _name; }
                set { _name = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name))); }
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }

        [Fact]
        public void SelectAndZipFollowTheirSources()
        {
            var width = new ObservableValue<int> { Value = 2 };
            var height = new ObservableValue<int> { Value = 3 };
            var area = ObservableValue.Zip(width, height, (w, h) => w * h);
            var label = area.Select(a => "area " + a);
            var seen = new List<object>();
            // The handler is subscribed after construction, so only the two edits below are
            // recorded.
            label.ValueChanged += (s, e) => seen.Add(e.NewValue);

            // 5 * 3 = 15, then 5 * 4 = 20, and each step raises label once.
            width.Value = 5;
            height.Value = 4;

            Assert.Equal(20, area.Value);
            Assert.Equal("area 20", label.Value);
            Assert.Equal(new object[] { "area 15", "area 20" }, seen);
        }

        [Fact]
        public void TrackRaisesWhenATrackedPropertyChangesAndKeepsTheSourceValue()
        {
            var person = new Person { Name = "Ann" };
            var selected = new ObservableValue<Person> { Value = person };
            // The selector reads the captured person, not selected.Value, so it watches the first
            // person's Name.
            var tracked = selected.Track(() => person.Name);
            var raised = 0;
            tracked.ValueChanged += (s, e) => raised++;

            // Changing the tracked property raises once while Value stays the same Person.
            person.Name = "Bea";

            Assert.Equal(1, raised);
            Assert.Same(person, tracked.Value);

            var other = new Person { Name = "Cid" };
            // Replacing the source value raises again, and Value follows it.
            selected.Value = other;
            Assert.Equal(2, raised);
            Assert.Same(other, tracked.Value);
        }
    }
}
