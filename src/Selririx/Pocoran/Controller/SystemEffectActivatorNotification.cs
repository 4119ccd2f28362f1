/*
 * Writes activation messages to the left panel of the common menu, but only for players whose
 * level was at least requiredLevel when Start ran. Each change to a true result, skipping the
 * value present at subscription, shows activatingMessage in AlwaysDisplay mode. After each such
 * start, the next false result shows endMessage in ForceDisplay mode. Switch keeps only the watch
 * begun by the latest activation.
 */
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using UniRx;

namespace Selririx.Pocoran.Controller
{
		public class SystemEffectActivatorNotification : CustomMonoBehaviour
		{

				[SerializeField] int requiredLevel = 10;
				[SerializeField] string activatingMessage;
				[SerializeField] string endMessage;

				// Use this for initialization
				void Start ()
				{

			var activator = GetComponent<SystemEffectActivator>();
						if (activator == null)
								return;

						var level = ApplicationMonoBehaviour<UserDataManager>.Instance.GetCurrentLevel ();
						if (requiredLevel > level.level)
								return;


						var begin = activator.CurrentState.SkipLatestValueOnSubscribe ().Where (x => x.result);
						begin.Subscribe (x => {
								var menu = SingletonMonoBehaviour<Selririx.Pocoran.Controllers.Common.Menu>.Instance.
										leftMenu;
								menu.MessageMode = Selririx.Pocoran.Controllers.Common.MenuMessageMode.AlwaysDisplay;

								// activatingMessage is a format string, and its {0} receives the
								// time of day taken from effectEndAt.
								menu.SetText (string.Format (activatingMessage, x.effectEndAt.TimeOfDay));
						})
								.AddTo (this.gameObject);

						begin.Select (_ => activator.CurrentState.Skip (1).Where (x => !x.result)).Switch ()
								.Subscribe (_ => {
										var menu = SingletonMonoBehaviour<Selririx.Pocoran.Controllers.Common.Menu>.Instance.
												leftMenu;
										menu.MessageMode = Selririx.Pocoran.Controllers.Common.MenuMessageMode.ForceDisplay;
										menu.SetText (endMessage);
								}).AddTo (this.gameObject);
				}
		
		}
}
