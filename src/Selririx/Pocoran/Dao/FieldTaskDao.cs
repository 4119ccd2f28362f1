/*
 * Ends a field task through one authorized POST endpoint that has two path slots: the task code
 * and an action word. The three public methods differ only in which of the three action strings
 * they put in the second slot.
 */
using System;
using System.Collections.Generic;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Models;

namespace Selririx.Pocoran.Dao
{
    /// <summary>
    /// ライブクエストの終了
    /// </summary>
    public class FieldTaskDao : DaoBase<FieldTaskResponse>
    {
        protected override string ApiEndpointUrl
        {
            get
            {
                return "/api/users/@me/field-tasks/{0}/{1}";
            }
        }

        protected override bool IsGetMethod
        {
            get
            {
                return false;
            }
        }

        public override bool ReqireAuthorization
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// These strings are the action segments; for example, taskCode 7 with ACCOMPLISHED formats
        /// to .../field-tasks/7/accomplish.
        /// </summary>
        readonly string ACCOMPLISHED = "accomplish";
        readonly string FILED = "fail";
        readonly string ABORT = "abort";

        /// <summary>
        /// フィールドトスクを成功として処理する
        /// </summary>
        public void GetAccomplishedResult(long taskCode, Action<FieldTaskResponse> onNext, Action<Exception> onError, Action onComplete)
        {
            var param = new Dictionary<string, string>();
            Download(string.Format(GetUrl(), taskCode, ACCOMPLISHED), param, onNext, onError, onComplete);

        }

        /// <summary>
        /// フィールドトスクを失敗として処理する
        /// </summary>
        public void GetFailedResult(long taskCode, Action<FieldTaskResponse> onNext, Action<Exception> onError, Action onComplete)
        {
            var param = new Dictionary<string, string>();
            // Same request as the accomplish path, with the fail segment in the second slot.
            Download(string.Format(GetUrl(), taskCode, FILED), param, onNext, onError, onComplete);
        }

        /// <summary>
        /// クエストを中断
        /// </summary>
        public void GetAbortResult(long taskCode, Action<FieldTaskResponse> onNext, Action<Exception> onError, Action onComplete)
        {
            var param = new Dictionary<string, string>();
            // Same request again, with the abort segment.
            Download(string.Format(GetUrl(), taskCode, ABORT), param, onNext, onError, onComplete);
        }

    }
}
