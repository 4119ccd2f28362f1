// Stand-in for Smart Localization: the files import its namespace and call none of its members, so it holds one type and
// no language table.
namespace SmartLocalization
{
    public class LanguageManager
    {
    }
}
