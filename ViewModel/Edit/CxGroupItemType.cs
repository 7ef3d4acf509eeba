namespace ViewModel.Edit
{
    /// <summary>
    /// A kind of item that a group editor (e-mails, phones) can add, such as a work e-mail or a mobile phone.
    /// </summary>
    public class CxGroupItemType
    {
        /// <summary>
        /// The field that an item of this kind fills, such as <c>WorkEmail</c>.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The name shown to the user.
        /// </summary>
        public string Display { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            // Returns the display name, so list controls that show items via ToString show the
            // same text the user sees.
            return Display;
        }
    }
}
