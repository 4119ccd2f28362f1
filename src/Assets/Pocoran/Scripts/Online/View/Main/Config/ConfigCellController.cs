using Selririx.Pocoran.Controllers.Common;
using UnityEngine.Events;

namespace Selririx.Pocoran.Controller
{
    public class ConfigCellController : UICommonButton
    {

        public UnityEvent method;
    }
}
