/*
 * Exposes one static LanguageResource through an instance property, so XAML bindings can reach
 * localized strings.
 */
namespace dratania
{
    public class LocalizedStrings
    {
        private static LanguageResource localizedResources = new LanguageResource();

        public LanguageResource LanguageResource
        {
            get
            {
                return localizedResources;
            }
        }
    }
}
