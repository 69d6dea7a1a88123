/*
 * Selects between the two supported languages, Chinese and English.
 */
namespace Calrebex.AuthCollection.Enums
{
    public enum LanguageType
    {
        Chinese, English
    }
}
