/*
 * Extends BonusItem with the login bonus id, an ordering, a present id and an expiry duration.
 */
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Managers;
using System;

namespace Selririx.Pocoran.Model
{
    [Serializable]
    public class LoginBonusItem : BonusItem
    {
        public long loginBonusesId;
        // presentsのorderingとは異なる
        // presentsはordering順に並んでいるが、1日1選択で登場するrandomのアイテムデータは、randomのordering順に並んでオブジェクトを生成する
        public int ordering;
        public long presentId;
        public long expireDuration;
    }
}
