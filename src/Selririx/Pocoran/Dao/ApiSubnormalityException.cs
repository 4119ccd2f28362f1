/*
 * Exception for server states such as maintenance, carrying only a message.
 */
using System;

namespace Selririx.Pocoran.Dao
{
    /// <summary>
    /// サーバーが正常でない状態(メンテナンス・強制アップデート等)を返した時のエラー.
    /// 知らせる画面は通信側で出しているので、受け取った側は独自のエラー表示をしない
    /// </summary>
    public class ApiSubnormalityException : Exception
    {
        public ApiSubnormalityException(string message) : base(message)
        {
        }
    }
}
