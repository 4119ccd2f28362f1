using System;
using UniRx;

namespace Selririx.Pocoran.Model
{
    /// <summary>
    /// Observerable system effect activation
    /// </summary>
    [Serializable]
    public class SystemEffectActivationReactiveProperty : ReactiveProperty<SystemEffectActivation>
    {
        /// <summary>
        /// Instantiate an instance of SystemEffectActivationReactiveProperty class.
        /// </summary>
        public SystemEffectActivationReactiveProperty()
        {
        }

        /// <summary>
        /// Instantiate an instance of SystemEffectActivationReactiveProperty class with initialValue.
        /// </summary>
        /// <param name="initialValue">Initial value.</param>
        public SystemEffectActivationReactiveProperty(SystemEffectActivation initialValue)
            : base(initialValue)
        {
        }
    }
}
