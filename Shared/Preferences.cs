/*
 * A language option: a display name and its code.
 */
namespace Shared
{
    public class LanguageSetting
    {
        public string Name { get; set; }
        public string Code { get; set; }
    }
}
