// Stand-in for MinimalJson: the files import its namespace and call none of its members, so it holds one type and no parser.
namespace MinimalJson
{
    public class JsonValue
    {
    }
}
