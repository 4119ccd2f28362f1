namespace Selririx.Pocoran.Model
{
  /// <summary>
  /// ハンマー
  /// </summary>
  public class Hammer
  {
    /// <summary>
    /// 先端パーツID
    /// </summary>
    public int hammerId;

    /// <summary>
    /// 名前
    /// </summary>
    public string name;

    /// <summary>
    /// レベル
    /// </summary>
    public int level;

    /// <summary>
    /// バンドルID
    /// </summary>
    public string bundleId;

    /// <summary>
    /// 攻撃力
    /// </summary>
    public int attack;
  }
  
  
}
