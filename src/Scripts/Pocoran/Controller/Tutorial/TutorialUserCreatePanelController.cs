using Selririx.Framework;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 最初のアバター選びでユーザーを作るパネル(中身はシーンに置かれる)
	/// </summary>
	public class TutorialUserCreatePanelController : UIMonoBehaviour
	{
	}
}
