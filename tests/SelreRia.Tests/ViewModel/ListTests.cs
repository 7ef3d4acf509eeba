/*
 * Checks that CxObservableList raises CollectionChanged once for each removal, whether the item is
 * removed by value or by index.
 */
using System.Linq;
using global::ViewModel.Lists;
using Xunit;

namespace SelreRia.Tests.ViewModel
{
    public class ListTests
    {
        [Fact]
        public void RemovingItemsTellsTheObservers()
        {
            var list = new CxObservableList<string>(new[] { "a", "b", "c" });
            var changes = 0;
            list.CollectionChanged += (sender, e) => changes++;

            list.Remove("a");
            // Removing "a" shifts "b" to index 0, so this call removes "b" and leaves only "c".
            list.RemoveAt(0);

            Assert.Equal(2, changes);
            Assert.Equal(new[] { "c" }, list.Cast<string>());
        }
    }
}
