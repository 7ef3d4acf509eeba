/*
 * Plain settable data for a contact header: name, title, initials, photo, favorite flag and a
 * favorite-change command.
 */
namespace ViewModel.Detail
{
    public class AbstractContactHeader
    {
        public string Name { get; set; }

        public bool IsFavorite { get; set; }

        public string Title { get; set; }

        public object PhotoUrl { get; set; }

        public string NameInitials { get; set; }

        public RelayCommand FavChangedCmd { get; set; }
    }
}
