namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// レイドの移動状態. 先頭の3つは状態の重み (stateWeight) の並び
    /// </summary>
    public enum RaidMovementState
    {
        /// <summary>
        /// Only the first three are chosen by SetMovementInfoSync. Appear is the initial state
        /// only.
        /// </summary>
        Stop = 0,
        Walk = 1,
        Run = 2,
        Appear = 3,
    }
}
