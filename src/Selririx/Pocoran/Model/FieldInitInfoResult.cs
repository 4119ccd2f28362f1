/*
 * Wraps one FieldInitInfo in a field named result.
 */
namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// フィールド初期化情報の結果
    /// </summary>
    public class FieldInitInfoResult
    {
        public FieldInitInfo result;
    }
}
