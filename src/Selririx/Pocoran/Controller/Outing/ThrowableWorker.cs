/*
 * Provides a debug panel that shows the throw controller's flick tuning values in input fields.
 * When the close button is pressed, it parses the fields back into the controller and destroys
 * itself.
 */
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers.Common;

namespace Selririx.Pocoran.Controller.Outing {

    public class ThrowableWorker : MonoBehaviour {

        [SerializeField] UICommonButton closeButton;
        [SerializeField] InputField maxFlickDistanse;
        [SerializeField] InputField minFlickPower;
        [SerializeField] InputField maxFlickPower;
        [SerializeField] InputField flickLimitTime;

        public void Init(ThrowableObjectController c) {
            maxFlickDistanse.text = c.MaxFlickDistanse.ToString();
            minFlickPower.text = c.MinFlickPower.ToString();
            maxFlickPower.text = c.MaxFlickPower.ToString();
            flickLimitTime.text = c.FlickLimitTime.ToString();
            closeButton.SetAction((UICommonButton button) => {
                // Values are parsed in order. If one fails, the values before it are kept, the
                // rest stay unchanged, and the panel still closes.
                try {
                    c.MaxFlickDistanse = float.Parse(maxFlickDistanse.text);
                    c.MinFlickPower = float.Parse(minFlickPower.text);
                    c.MaxFlickPower = float.Parse(maxFlickPower.text);
                    c.FlickLimitTime = float.Parse(flickLimitTime.text);
                } catch { }
                Destroy(gameObject);
            });
        }
    }
}
