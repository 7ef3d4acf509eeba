/*
 * Carries an element's id, layout metadata and field metadata together.
 */
using Shared.Metadata;

namespace ViewModel.Edit
{
    public class CxFormElementInfo
    {
        public string Id;

        public LayoutElement Layout;

        public FieldInfo Field;
    }
}
