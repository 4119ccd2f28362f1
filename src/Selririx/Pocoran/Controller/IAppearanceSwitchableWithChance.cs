using UnityEngine;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// 確率で出たり消えたりするもの
	/// </summary>
	public interface IAppearanceSwitchableWithChance : IAppearanceSwitchable
	{
		/// <summary>抽選一回あたりの出る確率(0..1)</summary>
		double ChanceToAppear { get; set; }

		/// <summary>出ている秒数</summary>
		float AppearingDuration { get; set; }

		/// <summary>出る向き</summary>
		Vector3 AppearanceDirection { get; }

		/// <summary>今回出ている間にタスクが終わったか</summary>
		bool IsFinishTaskDuringCurrentAppearance { get; }
	}
}
