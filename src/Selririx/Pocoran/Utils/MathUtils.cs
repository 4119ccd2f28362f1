namespace Selririx.Pocoran.Utils
{
    /// <summary>
    /// 値の判定まわりの小さな関数.
    /// </summary>
    public static class MathUtils
    {
        /// <summary>
        /// 値が null でなければ true.
        /// </summary>
        public static bool Nonnull(object value)
        {
            // Takes object, so value types are boxed and always count as non-null.
            return value != null;
        }
    }
}
