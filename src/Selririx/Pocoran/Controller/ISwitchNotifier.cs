/*
 * Exposes on/off changes as an observable stream of booleans.
 */
using System;

namespace Selririx.Pocoran.Controller {
    /// <summary>
    /// オン・オフの切り替えを通知する
    /// </summary>
    public interface ISwitchNotifier {
        IObservable<bool> OnSwitchAsObservable { get; }
    }
}
