/*
 * Base for footprint effects that start following a player once Initialize is called.
 */
using UnityEngine;

using UniRx;

namespace Selririx.Pocoran.Controllers
{
// フットプリント
public abstract class IFootPrint : Selririx.Framework.CustomMonoBehaviour
{
    public abstract void Initialize(OutingPlayerController player);
}
}
